/*
 * Loads the grid Clgrid1 with delivery orders read from the repa2 data file whose proceso is above
 * '0' and which meet every condition in GBpr.Filterdat, sorted by transportista, ruta and orden
 * grid. Each record's proceso code C, E or F selects an image and label, and OptFil can hide each
 * of those groups. The route name is looked up in repzo and the carrier name in trans. If
 * Filterdat is empty, nothing is read and the grid stays empty.
 */
using System.Data;

namespace RepartosNet {
    
    
    /// <summary>
    /// Clase TramitarReparto
    /// </summary>
    public partial class TramitarReparto : System.Windows.Controls.Page {
        
        private void Buscar_Completos()
        {
            // Both buttons are locked before the search, so they stay disabled if nothing loads.
            // Only Botprint is unlocked later, and Botmoverlisto stays locked.
            LockButton(Botmoverlisto, false);
            LockButton(Botprint, false);
            AjustarOPTFiltros();
            // The grid is cleared first, so an empty search never leaves the previous result on
            // screen.
            Clgrid1.ItemsSource = null;
            string filtro = "proceso > '0'";
            // With no filter conditions the whole search is skipped.
            if (GBpr.Filterdat.Count > 0)
            {
                foreach (string filtdat in GBpr.Filterdat)
                {
                    // Each condition is joined with "and". For example, ["ruta = 3"] gives
                    // "proceso > '0' and ruta = 3".
                    filtro = filtro + " and " + filtdat;
                }
                NSNFileControL.NSFile FPEDI = new NSNFileControL.NSFile();
                NSNFileControL.NSFile FTRAN = new NSNFileControL.NSFile();
                NSNFileControL.NSFile FPEDIRUTA = new NSNFileControL.NSFile();
                
                FPEDI.OpenFile(GB.Direc + "\\repa2" + GB.Comun + ".nsd", GB.Direc);
                FPEDI.Filter(filtro);
                FPEDI.Sort("transportista + ruta + orden grid");
                FPEDI.MoveFirst();
                // RecordCount counts the filtered records. So Botprint is unlocked even when
                // OptFil later excludes every row.
                if (FPEDI.RecordCount > 0)
                {
                    int z = 0;
                    System.Data.DataTable Table = new System.Data.DataTable();
                    Table.Columns.Add("proceso");
                    Table.Columns.Add("procesoid");
                    Table.Columns.Add("orden");
                    Table.Columns.Add("codigo");
                    Table.Columns.Add("nombre");
                    Table.Columns.Add("direccion");
                    Table.Columns.Add("telefonos");
                    Table.Columns.Add("documento");
                    Table.Columns.Add("fdoc");
                    Table.Columns.Add("fentrega");
                    Table.Columns.Add("hentrega");
                    Table.Columns.Add("comentario");
                    Table.Columns.Add("ruta");
                    Table.Columns.Add("desruta");
                    Table.Columns.Add("reparto");
                    Table.Columns.Add("desreparto");
                    string imagepro = "";
                    string Proceso = "";
                    FTRAN.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                    FTRAN.Filter("");
                    FPEDIRUTA.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                    FPEDIRUTA.Filter("");
                    // z counts records, not rows. It is incremented before the include check, so
                    // orden is the 1-based position among all filtered records. If record 2 is
                    // hidden, the grid shows 1 and 3.
                    while( z < FPEDI.RecordCount )
                    {
                        string codproceso = FPEDI.get_Fields("proceso");
                        switch(codproceso.ToUpper())
                        {
                            case "C":
                                imagepro = GBpr.imagenCompletos;
                                Proceso = GBpr.procesoCompletos;
                                break;
                            
                            case "E":
                                imagepro = GBpr.imagenEnReparto;
                                Proceso = GBpr.procesoEnReparto;
                                break;
                            
                            case "F":
                                imagepro = GBpr.imagenFinalizados;
                                Proceso = GBpr.procesoFinalizados;
                                break;
                        }
                        z++;
                        bool INCLUIR = true;
                        // Only C, E and F can be excluded. Any other code is always included.
                        if ((codproceso == "C"))
                        {
                            if ((OptFil.Verptes == false))
                                INCLUIR = false;
                        } else {
                            if ((codproceso == "E"))
                            {
                                if ((OptFil.Verruta == false))
                                    INCLUIR = false;
                            } else {
                                if ((codproceso == "F"))
                                {
                                    if ((OptFil.Verfdos == false))
                                        INCLUIR = false;
                                }
                            }
                        }
                        if (INCLUIR == true)
                        {
                            string nombreruta = "";
                            // The route file is refiltered for each record. nombreruta stays empty
                            // when no route matches.
                            FPEDIRUTA.Filter("codigo = " + FPEDI.get_Fields("ruta"));
                            FPEDIRUTA.MoveFirst();
                            if ((FPEDIRUTA.RecordCount > 0))
                            {
                                nombreruta = FPEDIRUTA.get_Fields("nombre");
                            }
                            string nombretransp = "";
                            // nombretransp stays empty when no carrier has this code.
                            FTRAN.Filter("codigo = " + FPEDI.get_Fields("transportista"));
                            if ((FTRAN.RecordCount > 0))
                            {
                                nombretransp = FTRAN.get_Fields("nombre");
                            }
                            // Each part is trimmed and joined with commas. For example, "Calle 1
                            // ", "Toledo", "Toledo" becomes "Calle 1,Toledo,Toledo".
                            string DIRECCION = Microsoft.VisualBasic.Strings.Trim(FPEDI.get_Fields("direccion")) + "," + Microsoft.VisualBasic.Strings.Trim(FPEDI.get_Fields("poblacion")) + "," + Microsoft.VisualBasic.Strings.Trim(FPEDI.get_Fields("provincia"));
                            // Values follow the column order added above. The documento column
                            // joins tipo and documento, and reparto and desreparto hold the
                            // carrier code and name.
                            Table.Rows.Add(imagepro, Proceso, z, FPEDI.get_Fields("cuenta cliente"), FPEDI.get_Fields("nombre cliente"), DIRECCION, Microsoft.VisualBasic.Strings.Trim(FPEDI.get_Fields("telefonos")), FPEDI.get_Fields("tipo") + FPEDI.get_Fields("documento"), FPEDI.get_Fields("fecha documento"), FPEDI.get_Fields("fecha entrega"), FPEDI.get_Fields("hora entrega"), FPEDI.get_Fields("comentario"), FPEDI.get_Fields("ruta"), nombreruta, FPEDI.get_Fields("transportista"), nombretransp);
                        }
                        FPEDI.MoveNext();
                    }
                    // The lookup files are only opened when records exist, so they are closed
                    // here. FPEDI is closed below in every case.
                    FTRAN.CloseDB();
                    FPEDIRUTA.CloseDB();
                    // The table is bound through a DataView.
                    Clgrid1.ItemsSource = Table.AsDataView();
                    LockButton(Botprint, true);
                }
                FPEDI.CloseDB();
            }
        }
    }
}
