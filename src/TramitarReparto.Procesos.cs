using NSNFileControL;
using RepartosNet.Windows;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.VisualBasic;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para TramitarReparto.xaml
    /// </summary>
    public partial class TramitarReparto : Page
    {
        #region Procesador de visualizacion
        // Deshabilita Visualmente el analizador, y enciende la rueda giratoria.
        private void Trabajando(bool activrueda)
        {
            // activo el deshabilitado
            if(activrueda==false)
            {
                this.SpinRueda.Visibility = System.Windows.Visibility.Hidden;
                SpinRueda.Spin= false;
                Application.Current.MainWindow.IsEnabled=true;
                if (VisuWinProcesando.ShowActivated == true) { VisuWinProcesando.Close(); }
            }
            else //desactivo el deshabilitado
            {
                this.SpinRueda.Visibility = System.Windows.Visibility.Visible;
                SpinRueda.Spin= true;                
                // The main window stays disabled until Trabajando(false) enables it again.
                Application.Current.MainWindow.IsEnabled = false;
                if (VisuWinProcesando.ShowActivated == true) { VisuWinProcesando.Close(); }
                // A closed WPF window cannot be shown again, so a new one is created each time.
                VisuWinProcesando=new FRMProcesando();
                VisuWinProcesando.Show();

            }
        }
        #endregion

        #region Envia_Repartos_a Estados
        // Enviar los repartos a los distintos estados
        private Task Pasar_Procesos(string aProceso="")
        {
            
            string imagen = ""; string codproceso = "";string numdocum;

            // Aquí todo lo relacionado a modificar los repartos de pendientes a otro estado
            switch (aProceso)
                {
                    // Any code not listed here, including "0", leaves both values empty, so the
                    // grid row gets empty stage text and image.
                    case "E": // En Reparto
                        codproceso = GBpr.procesoEnReparto; imagen = GBpr.imagenEnReparto;
                        break;
                    case "C": //Completados
                        codproceso = GBpr.procesoCompletos;imagen = GBpr.imagenCompletos;
                        break;
                    case "F": // Finalizados
                        codproceso = GBpr.procesoFinalizados; imagen = GBpr.imagenFinalizados;
                        break;
                
                }
            //Detecta si hay reparto en pendientes para comunicar con el repartidor.
            bool hayreparto = false;
            foreach (DataRowView drv in Clgrid1.SelectedItems)
            {
                string procesoid = drv.Row["procesoid"].ToString();
                // Confirmation is asked only when at least one selected row is currently "E" and
                // is being moved to "C", "F" or "0". One match is enough, so the loop stops there.
                if (procesoid == "E") { if ((aProceso == "C") || (aProceso == "F") || (aProceso == "0")) { hayreparto = true; break; } }
            }
            //Aquí hay repartos aun así se puede sobreescribir (cambiar lo que leyó por lo que se indica en una barra de texto.
            if (hayreparto == true)
            {
                GB.MsgError = "¿SEGURO QUE DESEA HACER ESTOS CAMBIOS?";
                GB.MsgError2 = "HAY ENTRE LA SELECCIÓN CLIENTES EN RUTA";
                // The page is dimmed while the modal dialog is open and restored whatever the
                // answer.
                this.Opacity = 0.2;

                Msg msg = new Msg();
                msg.ShowDialog();
                this.Opacity = 1;
                // An answer of 0 cancels before any row or record has changed.
                if (GB.MsgAnswer == 0) { return Task.FromResult(0); }
            }

            //Hago el cambio a los estados/procesos/reparto
            NSFile rep = new NSFile();
               rep.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);            

            foreach (DataRowView itemSelected in Clgrid1.SelectedItems)
            {
             
                //se cambia el reparto en el dataview en el campo proceso1 y proceso
                itemSelected.Row["procesoid"] = codproceso; 
                itemSelected.Row["proceso"] = imagen;                

                //se cambia el reparto en el campo proceso en la db
                numdocum = itemSelected.Row["documento"].ToString();
                // The first character of "documento" is the type and the rest is the number, so
                // "A123" becomes "tipo = A and documento = 123". An empty "documento" throws here.
                rep.Filter("tipo = " + numdocum.Substring(0,1) + " and documento = "+ numdocum.Substring(1));

                if (rep.RecordCount > 0)
                {
                    rep.Edit();
                    rep.set_Fields("proceso",aProceso);
                    rep.Update();
                }        
            }

            rep.CloseDB();
            rep = null;

            // All the work above has already run on the calling thread. The returned task is
            // already complete.
            return Task.FromResult(0);
        }
        #endregion

        #region Funciones de la parte Completar Datos Envios

        //Muy importante
        // Aquí se rellenan los datos tomados del filtrado de la seccion de envios buscando coincidencias...

        private void Completar_datos()
        {
            //Se simplifican los nombres de las variables solo mejor visualización.
            
            if (GBpr.Filtercomplete.Count == 0) { return; } // no hay nada que rellenar
            
            String strvalor;            
            String strfecha="";String strhora="";String strruta="";string strtransp="";string strcome="";
            bool envioscompletar = false;
            foreach (string campovalores in GBpr.Filtercomplete)
            {
                int inicioigual = 0;
                // InStr is 1-based and points at the space before "=". For "ruta = 5" it returns
                // 5, and Substring(6) gives " 5", which trims to "5".
                inicioigual = Strings.InStr(campovalores, " = ", CompareMethod.Binary);
                if (inicioigual > 0)
                {
                    strvalor = campovalores.Substring(inicioigual + 1).Trim();
                    // Keys are matched case-sensitively at the start of the entry, so a value
                    // holding a key's word sets nothing else. A later entry for the same field
                    // overwrites an earlier one.
                    if (Strings.InStr(campovalores, "fecha", CompareMethod.Binary) == 1) { strfecha = strvalor; envioscompletar = true; }
                    if (Strings.InStr(campovalores, "hora", CompareMethod.Binary) == 1) { strhora = strvalor; envioscompletar = true; }
                    if (Strings.InStr(campovalores, "ruta", CompareMethod.Binary) == 1) { strruta = strvalor; envioscompletar = true; }
                    if (Strings.InStr(campovalores, "transportista", CompareMethod.Binary) == 1) { strtransp = strvalor; envioscompletar = true; }
                    if (Strings.InStr(campovalores, "comentario", CompareMethod.Binary) == 1) { strcome = strvalor; envioscompletar = true; }
                }
            }
            // Nothing is written unless at least one entry had " = " and a known key.
            if (envioscompletar == false) { return; } // no hay nada que se haya filtrado para completar


            // Compara que datos se van añadir con las posibles columnas.
            foreach (DataRowView NumeroDocu in Clgrid0.SelectedItems)
            {
             string numdoc= NumeroDocu.Row["documento"].ToString();
             NSFile repalistar = new NSFile();
                {
                    repalistar.OpenFile(GB.Direc + "\\repa2" + GB.Comun+".nsd", GB.Direc);
                    repalistar.Filter("\\2\\" + numdoc);

                    //para cada campo que se haya encontrado coincidencias                 
                    // Se actualiza en la lista repalistar
                    if (repalistar.RecordCount > 0)
                    {
                        repalistar.MoveFirst();
                        repalistar.Edit();

                        if (strtransp != "") {
                            repalistar.set_Fields("transportista", strtransp);
                            // The grid "reparto" column receives the carrier code. The name goes
                            // to "desreparto".
                            NumeroDocu.Row["reparto"] = strtransp;

                            NSFile translistar = new NSFile();
                            {
                                translistar.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                                translistar.Filter("");
                                translistar.Filter("codigo = " + strtransp);
                                //si existe transportista codigo se actualiza el nombre en repalistar
                                if (translistar.RecordCount > 0)
                                {
                                    string tr=Strings.Trim(translistar.get_Fields("nombre").ToString());
                                    NumeroDocu.Row["desreparto"] = tr;
                                    repalistar.set_Fields("nombre transp", tr);
                                }
                                else
                                {
                                    // si no existe se deja el nombre del transportista vacío.
                                    NumeroDocu.Row["desreparto"] = "";
                                    // An unknown carrier code is still stored, with an empty name.
                                    repalistar.set_Fields("nombre transp", "");
                                }
                                translistar.CloseDB();
                            }

                        }
                        if (strfecha != "") { repalistar.set_Fields("fecha entrega",strfecha);NumeroDocu.Row["fentrega"] = strfecha; }
                        if (strhora != "") { repalistar.set_Fields("hora entrega",strhora);NumeroDocu.Row["hentrega"] = strhora; }
                        if (strruta != "") {
                            repalistar.set_Fields("ruta", strruta);
                            NumeroDocu.Row["ruta"] = strruta;

                            NSFile rutalistar = new NSFile();
                            {
                                rutalistar.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                                rutalistar.Filter("");
                                rutalistar.Filter("codigo = " + strruta);
                                
                                if (rutalistar.RecordCount > 0)
                                {
                                    NumeroDocu.Row["desruta"] = rutalistar.get_Fields("nombre").ToString().Trim();
                                    repalistar.set_Fields("nombre ruta", rutalistar.get_Fields("nombre").ToString().Trim());  
                                }
                                else
                                {
                                    // An unknown route code is still stored, with an empty name.
                                    NumeroDocu.Row["desruta"] = "";
                                    repalistar.set_Fields("nombre ruta", "");
                                }
                                rutalistar.CloseDB();
                            }
                        }
                        if (strcome != "")
                        {
                            repalistar.set_Fields("comentario", strcome);
                            NumeroDocu.Row["comentario"] = strcome;
                        }

                        // The record is saved before the grid row is looked up, so it is stored
                        // even if no row is found.
                        repalistar.Update();

                        //creando una referencia más comoda al datagrid de fuente o emisor
                        // aquí en vez de como antes el recorrido se hace directamente por las referencias a los items en el 
                        // datagrid donde estan cargados. así actualizo los datos en cada fila y así reflejo los cambios
                        // solo en aquellas filas del datagrid que hemos seleccionado para cambiar con el filtrado
                        //Aquí comprobamos si el reparto tiene coherencia, si está bien formado antes de ser movido 
                        //a la cola del siguiente estado para ello lo pintamos en color red si está incompleto y black si todo ok.
                        DataGridRow rowrecibida;
                        rowrecibida = Clgrid0.ItemContainerGenerator.ContainerFromItem(NumeroDocu) as DataGridRow;
                        // ContainerFromItem returns null when the row has no generated container
                        // (scrolled out of view). Its record is already written; the loop goes on
                        // with the remaining selected rows, and this one is coloured when drawn.
                        if (rowrecibida == null) { repalistar.CloseDB();continue; } // Si no localiza la fila pasar a la siguiente
                        // Trimmed as in RevisarAntesDeFinalizar, so a value of only spaces counts as
                        // empty here too.
                        string ruta= NumeroDocu.Row["ruta"].ToString().Trim();string fentre=NumeroDocu.Row["fentrega"].ToString().Trim();string repa = NumeroDocu.Row["reparto"].ToString().Trim();
                        // Si tiene todos los datos y coherencia cambiamos el color del registro a black and si no a red
                        if (ruta==String.Empty || fentre==String.Empty || repa==String.Empty)
                        {
                            rowrecibida.Foreground = Brushes.Red;                            
                        }
                        else
                        {
                            rowrecibida.Foreground=Brushes.Black;           
                        }
                    }
                    repalistar.CloseDB();
                }
            }
        }
        #endregion

        #region Funcion antes de movernos a completar

        /// <summary>
        /// Stops at the first selected row missing carrier, route or delivery date and disables
        /// Botmoverlisto. With no selection it returns true and enables the button.
        /// </summary>
        public bool RevisarAntesDeFinalizar()
        {
            foreach (DataRowView NumeroDocu in Clgrid0.SelectedItems)
            {
                String strrepar = NumeroDocu.Row["reparto"].ToString().Trim();String strruta = NumeroDocu.Row["ruta"].ToString().Trim();String strfenvio = NumeroDocu.Row["fentrega"].ToString().Trim();
                if (strrepar == String.Empty || strruta == String.Empty || strfenvio == String.Empty)
                {
                    //Esta función que va a ser llamada desde una subventana o pagina podria ser la propia pagina
                    // que contiene el relleno, creo que esta función que va en el formulario que llama debería de estar 
                    // en la llamada no en la función misma...
                    LockButton(this.Botmoverlisto, false);
                    return false;
                }
            }
            LockButton(this.Botmoverlisto, true);
            return true;
        }
        #endregion

        #region Funciones de la tabla de Completados

        
        /// <summary>
        /// Only the stored records get "C". The grid rows keep their current stage.
        /// </summary>
        public void EnviaraCompletados()
        {
            NSFile rep = new NSFile();
                rep.OpenFile(GB.Direc + "\\repa2" + GB.Comun + ".nsd", GB.Direc);
           
            string numdoc;            
            foreach (DataRowView itemSelected in Clgrid0.SelectedItems)
            {
                numdoc = itemSelected.Row["documento"].ToString();                                               

                rep.Filter("\\2\\" + numdoc);
                if (rep.RecordCount > 0)
                {
                    rep.Edit();
                    rep.set_Fields("proceso", "C");
                    rep.Update();
                }
            }
            rep.CloseDB();
        }

        /// <summary>
        /// Each matched record is copied into the repaf file and then deleted from repa2. The copy
        /// is saved before the delete, so a failure in between leaves a duplicate rather than a
        /// lost record. The method has no await and runs synchronously.
        /// </summary>
        private async Task BorrarYMandaraFinalizados()
        {
            NSFile rep = new NSFile();
            NSFile repfin = new NSFile();
                rep.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);
                repfin.OpenFile(GB.Direc + "\\repaf" + GB.Comun + GB.DBformat, GB.Direc);
            

            string numdoc;
            string tipo;
            foreach (DataRowView itemSelected in Clgrid1.SelectedItems)
            {
                numdoc = itemSelected["documento"].ToString().Substring(1);
                tipo = itemSelected["documento"].ToString().Substring(0, 1);


                rep.Filter("tipo = " + tipo + " and documento = " + numdoc);
                int cantcampos = rep.FieldCount;
                if (rep.RecordCount > 0)
                {
                    repfin.Filter("");repfin.AddNew();
                    // Copying starts at field 1, so field 0 is never copied. Fields are matched by
                    // position, so both files must have the same field layout.
                    for (int z = 1; z < cantcampos; z++)
                    {
                        int tipoc=rep.get_FieldType(Convert.ToInt16(z));
                        string strvarvalor="";
                        switch(tipoc)
                        {
                            // Fields of type 82 are copied as they are. All other fields are
                            // trimmed.
                            case 82:
                                strvarvalor= Convert.ToString(rep.get_Fields(z));
                                repfin.set_Fields(z, strvarvalor);
                                break;
                            default:
                                strvarvalor = Strings.Trim(rep.get_Fields(z));
                                repfin.set_Fields(z, strvarvalor);
                                break;

                        }

                    }
                    repfin.Update();                    
                    // Only the record at the current position is copied and deleted, even if the
                    // filter matched more than one.
                    rep.Delete(rep.get_BookMark());
                }
            }
            rep.CloseDB();
            repfin.CloseDB();

        }
        #endregion
    }
}
