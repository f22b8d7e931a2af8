using System.Windows.Controls;
using static RepartosNet.GB;
using NSNFileControL;
using NSGUTIL;
using System;
using System.Security.Cryptography;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;
using System.Windows;
using System.Data;
using System.Threading.Tasks;
using System.Dynamic;
using Microsoft.VisualBasic;

namespace RepartosNet
{
    public partial class TramitarReparto : Page
    {
        private async void Buscar_Finalizados()
        {
            if (!OptFil.VerCerrados) return;

            Trabajando(true);
            DataTable datost = new DataTable();

            await Task.Run(() =>
            {
                NSFile repaf = new NSFile();
                NSFile trans = new NSFile();
                NSFile repzo = new NSFile();

                repaf.OpenFile(GB.Direc + "\\repaf" + GB.Comun + ".nsd", GB.Direc);
                trans.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                repzo.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);

                Util util = new NSGUTIL.Util();
                int j = 0;

                // Each filter entry is ANDed onto the base condition, e.g. ["ruta = 5"] gives
                // "proceso > '0' and ruta = 5".
                string where = "proceso > '0'";
                // With no filter entries nothing is read, and the grid gets a view of a table with
                // no columns.
                if (GBpr.Filterdat.Count > 0)
                {

                    foreach (string i in GBpr.Filterdat)
                    {
                        where = where + " and " + i;
                        j++;
                    }
                    repaf.Filter(where);
                    // This sort order is the order the rows appear in the grid.
                    string index = "transportista + ruta + orden grid";
                    repaf.Sort(ref index);
                    repaf.MoveFirst();

                    if (repaf.RecordCount > 0)
                    {
                        int i = 0;
                        string trant = "";
                        var tran = repaf.get_Fields("transportista");
                        if (trant == "" || trant != tran)
                        {
                            i = 0;
                        }
                        trant = (string)tran;

                        // Columns are added only when records exist, and their order must match
                        // the values passed to Rows.Add below.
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

                        // The loop runs exactly RecordCount times, and i doubles as the displayed
                        // "orden", so rows are numbered 1 to RecordCount in sorted order.
                        while (i < repaf.RecordCount)
                        {
                            i++;
                            if(true)
                            {
                                string rutat = "";
                                // The route and carrier codes are concatenated into the filter as
                                // they are, without quotes.
                                repzo.Filter("codigo = " + repaf.get_Fields("ruta"));
                                repzo.MoveFirst();
                                if (repzo.RecordCount > 0)
                                {
                                    rutat = (String)(repzo.get_Fields("nombre"));
                                }

                                string trant2 = "";

                                trans.Filter("codigo = " + repaf.get_Fields("transportista"));
                                if (trans.RecordCount > 0)
                                {
                                    trant2 = (string)trans.get_Fields("nombre");
                                }
                                // Address, town and province are each trimmed and joined with
                                // commas, and the document shown is the type followed by the
                                // number.
                                datost.Rows.Add(
                                   GBpr.imagenCerrados, GBpr.procesosCerrados, i, repaf.get_Fields("cuenta cliente"), repaf.get_Fields("nombre cliente"),
                                   Strings.Trim(repaf.get_Fields("direccion")) + "," + Strings.Trim(repaf.get_Fields("poblacion")) + "," + Strings.Trim(repaf.get_Fields("provincia")),
                                   Strings.Trim(repaf.get_Fields("telefonos")),repaf.get_Fields("tipo") + repaf.get_Fields("documento"), repaf.get_Fields("fecha documento"),
                                   repaf.get_Fields("fecha entrega"), repaf.get_Fields("hora entrega"), repaf.get_Fields("comentario"),
                                   repaf.get_Fields("ruta"),rutat,repaf.get_Fields("transportista"),trant2 
                                   );
                            }
                            repaf.MoveNext();
                        }
                    }
                }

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
            // This runs after the await, back on the calling context.
            Trabajando(false);
        }
    }
}
