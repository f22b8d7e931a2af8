/*
 * Loads the pending delivery records (proceso '0'), narrowed by the extra conditions in
 * GBpr.Filterdat, into the grid Clgrid0. It adds to each row the route and carrier names looked up
 * in two companion data files. Buscar_Pendientes clears the grid, builds one filter string, walks
 * the matching records into a DataTable and binds it. The three files are opened with paths built
 * from GB.Direc and GB.Comun and closed after use.
 */
namespace RepartosNet {
    using System;
    
    
    
    public partial class TramitarReparto {
        
        private void Buscar_Pendientes() {
            // The action buttons are locked here; Botmoverpendiente is unlocked once rows are loaded.
            LockButton(Botmoverlisto, false);
            LockButton(Botprint, false);
            LockButton(Botmoverpendiente, false);
            Clgrid0.ItemsSource = null;
            // Each Filterdat entry is appended after " and ", so the entries "ruta = 3" and "tipo
            // = 'A'" give "proceso = '0' and ruta = 3 and tipo = 'A'"; each entry must be a
            // complete filter expression.
            string filtro = "proceso = '0'";
            // With no extra conditions nothing is queried: the grid stays empty and all three
            // buttons stay locked.
            if (GBpr.Filterdat.Count > 0) {
                foreach (string filtdat in GBpr.Filterdat) {
                    filtro = filtro + " and " + filtdat;
                }
                NSNFileControL.NSFile repartos = new NSNFileControL.NSFile();
                NSNFileControL.NSFile trasdescrip = new NSNFileControL.NSFile();
                NSNFileControL.NSFile rutdescrip = new NSNFileControL.NSFile();
                repartos.OpenFile(GB.Direc + @"\repa2" + GB.Comun + @".nsd", GB.Direc);
                repartos.Filter(filtro);
                // With no matching records the table is never built, the grid stays null and
                // Botmoverpendiente stays locked; only repartos has been opened in that case.
                if (repartos.RecordCount > 0) {
                    repartos.MoveFirst();
                    int i = 0;
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Columns.Add("orden");
                    dt.Columns.Add("codigo");
                    dt.Columns.Add("nombre");
                    dt.Columns.Add("direccion");
                    dt.Columns.Add("telefonos");
                    dt.Columns.Add("documento");
                    dt.Columns.Add("fdoc");
                    dt.Columns.Add("fentrega");
                    dt.Columns.Add("hentrega");
                    dt.Columns.Add("comentario");
                    dt.Columns.Add("ruta");
                    dt.Columns.Add("desruta");
                    dt.Columns.Add("reparto");
                    dt.Columns.Add("desreparto");
                    trasdescrip.OpenFile(GB.Direc + @"\trans" + GB.Comun + @".nsd", GB.Direc);
                    trasdescrip.Filter("");
                    rutdescrip.OpenFile(GB.Direc + @"\repzo" + GB.Comun + @".nsd", GB.Direc);
                    rutdescrip.Filter("");
                    // The loop walks by count, so repartos must not be refiltered inside it; i
                    // also becomes the 1-based "orden" value shown in the grid.
                    while (i < repartos.RecordCount) {
                        i = i + 1;
                        string rutdes = "";
                        // Each name comes from refiltering a lookup file on the current record's
                        // code; when nothing matches, the name stays empty and the row is still
                        // added.
                        rutdescrip.Filter("codigo = " + repartos.get_Fields("ruta"));
                        rutdescrip.MoveFirst();
                        if (rutdescrip.RecordCount > 0) {
                            rutdes = rutdescrip.get_Fields("nombre");
                        }
                        string repdes = "";
                        trasdescrip.Filter("codigo = " + repartos.get_Fields("transportista"));
                        if (trasdescrip.RecordCount > 0) {
                            repdes = trasdescrip.get_Fields("nombre");
                        }
                        // Address, town and province are trimmed and joined with commas, so an
                        // empty part leaves two adjacent commas.
                        string direccion = Microsoft.VisualBasic.Strings.Trim(repartos.get_Fields("direccion")) + "," + Microsoft.VisualBasic.Strings.Trim(repartos.get_Fields("poblacion")) + "," + Microsoft.VisualBasic.Strings.Trim(repartos.get_Fields("provincia"));
                        // Values must follow the column order added above; the document column
                        // joins tipo and documento with no separator.
                        dt.Rows.Add(i, repartos.get_Fields("cuenta cliente"), repartos.get_Fields("nombre cliente"), direccion, Microsoft.VisualBasic.Strings.Trim(repartos.get_Fields("telefonos")), repartos.get_Fields("tipo") + repartos.get_Fields("documento"), repartos.get_Fields("fecha documento"), repartos.get_Fields("fecha entrega"), repartos.get_Fields("hora entrega"), repartos.get_Fields("comentario"), repartos.get_Fields("ruta"), rutdes, repartos.get_Fields("transportista"), repdes);
                        repartos.MoveNext();
                    }
                    // The lookup files are closed before binding, while repartos is closed below
                    // whether or not any rows matched.
                    trasdescrip.CloseDB();
                    rutdescrip.CloseDB();
                    Clgrid0.ItemsSource = System.Data.DataTableExtensions.AsDataView(dt);
                    LockButton(Botmoverpendiente, true);
                }
                repartos.CloseDB();
            }
        }
    }
}
