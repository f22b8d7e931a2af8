/*
 * Loads closed records into the Clgrid1 grid, only when OptFil.VerCerrados is set. A background
 * task reads the repaf file for records with proceso above '0' plus each condition in
 * GBpr.Filterdat. For each record it looks up the route name in repzo and the carrier name in
 * trans, and builds a DataTable from these values. Inside that task, Dispatcher.Invoke hands the
 * table to the UI thread, which either merges it into the rows already shown or binds it to the
 * grid.
 */
using System.Windows.Controls;
using NSNFileControL;
using System.Data;
using System.Threading.Tasks;
using Microsoft.VisualBasic;

namespace RepartosNet
{
    public partial class TramitarReparto : Page
    {
        /// <summary>
        /// Being async void, callers cannot await it; Trabajando(false) runs only after the
        /// background task, including its grid update, has finished.
        /// </summary>
        private async void Buscar_Finalizados()
        {
            if (!OptFil.VerCerrados) return;

            Trabajando(true);
            DataTable datost = new DataTable();

            // File access and table building run off the UI thread; datost is filled here and read
            // afterwards inside Dispatcher.Invoke.
            await Task.Run(() =>
            {
                NSFile repaf = new NSFile();
                NSFile trans = new NSFile();
                NSFile repzo = new NSFile();

                repaf.OpenFile(GB.Direc + "\\repaf" + GB.Comun + ".nsd", GB.Direc);
                trans.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                repzo.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);

                // Each Filterdat entry is appended with " and ", e.g. one entry "ruta = 5" gives
                // "proceso > '0' and ruta = 5". With no entries, nothing is filtered, sorted or
                // read, and datost stays without columns or rows.
                string where = "proceso > '0'";
                if (GBpr.Filterdat.Count > 0)
                {

                    foreach (string filtdat in GBpr.Filterdat)
                    {
                        where = where + " and " + filtdat;
                    }
                    repaf.Filter(where);
                    repaf.Sort("transportista + ruta + orden grid");
                    repaf.MoveFirst();

                    if (repaf.RecordCount > 0)
                    {
                        int i = 0;

                        // The column order must match the positional values in Rows.Add below;
                        // reparto and desreparto receive the carrier code and name.
                        datost.Columns.Add("proceso");
                        datost.Columns.Add("procesoid");
                        datost.Columns.Add("orden");
                        datost.Columns.Add("codigo");
                        datost.Columns.Add("nombre");
                        datost.Columns.Add("direccion");
                        datost.Columns.Add("telefonos");
                        datost.Columns.Add("documento");
                        datost.Columns.Add("fdoc");
                        datost.Columns.Add("fentrega");
                        datost.Columns.Add("hentrega");
                        datost.Columns.Add("comentario");
                        datost.Columns.Add("ruta");
                        datost.Columns.Add("desruta");
                        datost.Columns.Add("reparto");
                        datost.Columns.Add("desreparto");

                        // The loop runs RecordCount times, moving forward with MoveNext. Because i
                        // is incremented before the row is added, orden is 1-based: the third
                        // record gets 3.
                        while (i < repaf.RecordCount)
                        {
                            i++;
                            string nombreruta = "";
                            // This is the route name lookup; when no repzo record matches,
                            // nombreruta stays empty.
                            repzo.Filter("codigo = " + repaf.get_Fields("ruta"));
                            repzo.MoveFirst();
                            if (repzo.RecordCount > 0)
                            {
                                nombreruta = repzo.get_Fields("nombre");
                            }

                            string nombretransp = "";

                            // The carrier name is looked up the same way and stays empty when no
                            // trans record matches.
                            trans.Filter("codigo = " + repaf.get_Fields("transportista"));
                            if (trans.RecordCount > 0)
                            {
                                nombretransp = trans.get_Fields("nombre");
                            }
                            // The address joins the trimmed direccion, poblacion and provincia
                            // with commas, e.g. "Mayor 3", "Lugo", "Lugo" gives "Mayor
                            // 3,Lugo,Lugo". The document value is tipo followed by documento, e.g.
                            // "F" and "120" give "F120". Each row starts with the same
                            // imagenCerrados and procesosCerrados values.
                            datost.Rows.Add(
                               GBpr.imagenCerrados, GBpr.procesosCerrados, i, repaf.get_Fields("cuenta cliente"), repaf.get_Fields("nombre cliente"),
                               Strings.Trim(repaf.get_Fields("direccion")) + "," + Strings.Trim(repaf.get_Fields("poblacion")) + "," + Strings.Trim(repaf.get_Fields("provincia")),
                               Strings.Trim(repaf.get_Fields("telefonos")),repaf.get_Fields("tipo") + repaf.get_Fields("documento"), repaf.get_Fields("fecha documento"),
                               repaf.get_Fields("fecha entrega"), repaf.get_Fields("hora entrega"), repaf.get_Fields("comentario"),
                               repaf.get_Fields("ruta"),nombreruta,repaf.get_Fields("transportista"),nombretransp
                               );
                            repaf.MoveNext();
                        }
                    }
                }

                // All three files are closed once every row has been built, before the grid is
                // updated.
                trans.CloseDB();
                repzo.CloseDB();
                repaf.CloseDB();


                // The grid belongs to the UI thread, so it is changed through the Dispatcher
                // from inside the background task. The closed rows are added to the rows that
                // Buscar_Completos has already bound; when it bound none, Imprimir is enabled
                // only if there are closed rows to print.
                Dispatcher.Invoke(() =>
                {
                    if (Clgrid1.ItemsSource is DataView shown) { shown.Table.Merge(datost); }
                    else { Clgrid1.ItemsSource = datost.AsDataView(); LockButton(Botprint, datost.Rows.Count > 0); }
                });
                trans = null;
                repzo = null;
                repaf = null;
            });
            Trabajando(false);
        }
    }
}
