/*
 * Changes the process state of selected delivery orders, fills in delivery details for them,
 * checks that required details are present, and moves orders from the repa2 data file to repaf.
 * Each method reads the selected rows of Clgrid0 or Clgrid1 and updates both the grid's
 * DataRowView rows and the matching NSFile records. Every NSFile handle is opened with the
 * GB.Direc folder and GB.Comun suffix and closed when the method or row is finished. Confirmations
 * put their text in GB.MsgError and GB.MsgError2, dim the window while the modal Msg dialog is
 * open, and read GB.MsgAnswer afterwards, where 0 cancels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NSNFileControL;
using System.Data;
using Microsoft.VisualBasic;
using RepartosNet.Windows;

/// <summary>
/// TramitarReparto.parte.xaml.cs
/// </summary>
namespace RepartosNet
{
    public partial class TramitarReparto
    {
        private void Pasar_Procesos(string aProceso = "")
        {
            string W;
            string V;
            string U;

            W = "";
            V = "";
            U = "";
            // Only "E", "C" and "F" set a process id V and image U from GBpr; any other code,
            // including the default "" and "0", leaves both empty, so the grid rows get blank
            // values while the file still receives aProceso itself.
            switch (aProceso)
            {
                case "E":
                    V = GBpr.procesoEnReparto;
                    U = GBpr.imagenEnReparto;
                    break;

                case "C":
                    V = GBpr.procesoCompletos;
                    U = GBpr.imagenCompletos;
                    break;

                case "F":
                    V = GBpr.procesoFinalizados;
                    U = GBpr.imagenFinalizados;
                    break;
            }

            bool Hay;
            Hay = false;
             NSFile Q;
             string R;

            // The warning is needed only when at least one selected row is currently "E" and the
            // target is "C", "F" or "0"; the loop stops at the first such row.
            foreach (DataRowView I in Clgrid1.SelectedItems)
            {
                R = I.Row["procesoid"].ToString();
                if (R == "E")
                {
                    if (aProceso == "C" || aProceso == "F" || aProceso == "0")
                    {
                        Hay = true;
                        break;
                    }
                }
            }

            if (Hay)
            {
                GB.MsgError = "¿SEGURO QUE DESEA HACER ESTOS CAMBIOS?";
                GB.MsgError2 = "HAY ENTRE LA SELECCIÓN CLIENTES EN RUTA";
                this.Opacity = 0.2;
                RepartosNet.Windows.Msg msg = new RepartosNet.Windows.Msg();
                msg.ShowDialog();
                this.Opacity = 1;
                // A cancel here returns before any row or record is touched.
                if (GB.MsgAnswer == 0) { return; }
            }

            /*conectar a orden reparto*/
            Q = new NSFile();

            // One handle serves the whole loop, and the file name ends with GB.DBformat rather
            // than a fixed extension.
            string fichero = GB.Direc + @"\repa2" + GB.Comun + GB.DBformat;
            string directorio = GB.Direc;
            ((_NSFile)Q).OpenFile(ref fichero, ref directorio);

            foreach (DataRowView I in Clgrid1.SelectedItems)
            {
                // The grid row is changed before the lookup, so it shows the new state even when
                // no record in the file matches its document.
                I.Row["procesoid"] = V;
                I.Row["proceso"] = U;
                W = I.Row["documento"].ToString();
                // Each row re-filters the same handle; only when the filter finds a record is the
                // current one edited, so unmatched documents are skipped in the file.
                Q.Filter(@"\2\" + W);

                if (Q.RecordCount > 0)
                {
                    Q.Edit();
                    object campo = "proceso";
                    object valor = aProceso;
                    Q.set_Fields(ref campo, ref valor);
                    Q.Update();
                }
            }

            Q.CloseDB();

        }


        private void Completar_datos() 
        {
            // An empty GBpr.Filtercomplete means nothing to apply, so no file is opened.
            if (GBpr.Filtercomplete.Count == 0) 
            {
                return;
            }
            string R;
            string transportista;
            string fecha;
            string hora;
            string ruta;
            string comentario;
            bool envia;

            R = "";
            transportista = "";
            fecha = "";
            hora = "";
            ruta = "";
            comentario = "";
            envia = false;

            // Each entry is a "key = value" string; entries without " = " are ignored, and a later
            // entry with the same key overwrites an earlier one.
            foreach (string ITEM in GBpr.Filtercomplete)
            {
                int IndexComa;
                // InStr is 1-based while Substring is 0-based, so IndexComa + 1 lands on the space
                // after "=". For "ruta = 12", InStr returns 5, Substring(6) gives " 12", and Trim
                // leaves "12".
                IndexComa = Strings.InStr(ITEM, " = ", CompareMethod.Binary);
                if (IndexComa > 0)
                {
                    R = ITEM.Substring(IndexComa + 1).Trim();
                    // Keys are matched at the start of the item, so a value holding a key's word
                    // sets nothing else.
                    if (Strings.InStr(ITEM, "fecha", CompareMethod.Binary) == 1) 
                    {
                        fecha = R;
                        envia = true;
                    }
                    if (Strings.InStr(ITEM, "hora", CompareMethod.Binary) == 1)
                    {
                        hora = R;
                        envia = true;
                    }
                    if (Strings.InStr(ITEM, "ruta", CompareMethod.Binary) == 1)
                    {
                        ruta = R;
                        envia = true;
                    }
                    if (Strings.InStr(ITEM, "transportista", CompareMethod.Binary) == 1)
                    {
                        transportista = R;
                        envia = true;
                    }
                    if (Strings.InStr(ITEM, "comentario", CompareMethod.Binary) == 1)
                    {
                        comentario = R;
                        envia = true;
                    }
                }
            }

            // If no entry carried a known key, no record is opened or edited.
            if (!envia) { return; }

            //abrir tabla y hacer el filtro

            foreach (DataRowView I in Clgrid0.SelectedItems) 
            {
                string serie;

                serie = I.Row["documento"].ToString();
                // Each selected Clgrid0 row opens its own handle on the ".nsd" file, and it is
                // closed at the end of the row whether or not a record matched.
                NSFile B = new NSFile();
                string fichero = GB.Direc + @"\repa2" + GB.Comun + ".nsd";
                string directorio = GB.Direc;
                ((_NSFile)B).OpenFile(ref fichero, ref directorio);
                B.Filter(@"\2\" + serie);
                if (B.RecordCount > 0)
                {
                    B.MoveFirst();
                    var Bk = B.get_BookMark();

                    B.Edit();
                    object campo;
                    object valor;
                    // Only non-empty values are written, so an empty value leaves the field
                    // unchanged and cannot clear it.
                    if (transportista != "")
                    {
                        campo = "transportista";
                        valor = transportista;
                        B.set_Fields(ref campo, ref valor);
                        // The grid's "reparto" column holds the carrier code; its name is looked
                        // up in the trans file, and an unknown code clears the name in both the
                        // row and the record.
                        I.Row["reparto"] = transportista;

                        NSFile Tr;
                        Tr = new NSFile();
                        fichero = GB.Direc + @"\trans" + GB.Comun + ".nsd";
                        directorio = GB.Direc;
                        ((_NSFile)Tr).OpenFile(ref fichero, ref directorio);
                        // The filter is cleared before the code filter is applied to the freshly
                        // opened handle.
                        Tr.Filter("");
                        Tr.Filter("codigo = " + transportista);
                        if (Tr.RecordCount > 0) 
                        {
                            campo = "nombre";
                            string nombre = Strings.Trim(Tr.get_Fields(ref campo));
                            I.Row["desreparto"] = nombre;
                            campo = "nombre transp";
                            valor = nombre;
                            B.set_Fields(ref campo, ref valor);
                        }
                        else 
                        {
                            I.Row["desreparto"] = "";
                            campo = "nombre transp";
                            valor = "";
                            B.set_Fields(ref campo, ref valor);
                        }
                        Tr.CloseDB();
                    }

                    if (fecha != "")
                    {
                        campo = "fecha entrega";
                        valor = fecha;
                        B.set_Fields(ref campo, ref valor);
                        I.Row["fentrega"] = fecha;
                    }

                    if (hora != "")
                    {
                        campo = "hora entrega";
                        valor = hora;
                        B.set_Fields(ref campo, ref valor);
                        I.Row["hentrega"] = hora;
                    }

                    // The route code is handled like the carrier code: its name comes from the
                    // repzo file, and an unknown code stores an empty name.
                    if (ruta != "")
                    {
                        campo = "ruta";
                        valor = ruta;
                        B.set_Fields(ref campo, ref valor);
                        I.Row["ruta"] = ruta;

                        NSFile Rt;
                        Rt = new NSFile();
                        fichero = GB.Direc + @"\repzo" + GB.Comun + ".nsd";
                        directorio = GB.Direc;
                        ((_NSFile)Rt).OpenFile(ref fichero, ref directorio);
                        Rt.Filter("");
                        Rt.Filter("codigo = " + ruta);
                        if (Rt.RecordCount > 0)
                        {
                            campo = "nombre";
                            string nombreRuta = Strings.Trim(Rt.get_Fields(ref campo));
                            I.Row["desruta"] = nombreRuta;
                            campo = "nombre ruta";
                            valor = nombreRuta;
                            B.set_Fields(ref campo, ref valor);
                        }
                        else
                        {
                            I.Row["desruta"] = "";
                            campo = "nombre ruta";
                            valor = "";
                            B.set_Fields(ref campo, ref valor);
                        }
                        Rt.CloseDB();
                    }

                    if (comentario != "")
                    {
                        campo = "comentario";
                        valor = comentario;
                        B.set_Fields(ref campo, ref valor);
                        I.Row["comentario"] = comentario;
                    }

                    // This commits every field set since the Edit call above in one update.
                    B.Update();
                    DataGridRow la_filae;

                    // ContainerFromItem returns null when no container has been generated for the
                    // item, so only realized rows are recoloured.
                    la_filae = Clgrid0.ItemContainerGenerator.ContainerFromItem(I) as DataGridRow;

                    if (la_filae == null) { B.CloseDB(); continue; }  //Si la fila a carga no es visible

                    string A5;
                    string A6;
                    string A7;
                    A5 = I.Row["ruta"].ToString();
                    A6 = I.Row["fentrega"].ToString();
                    A7 = I.Row["reparto"].ToString();

                    // A row turns red if ruta, fentrega or reparto is empty. These values are not
                    // trimmed, so a value of only spaces shows black here but still fails
                    // RevisarAntesDeFinalizar.
                    if (A5 == string.Empty || A6 == string.Empty || A7 == string.Empty) 
                    {
                        la_filae.Foreground = Brushes.Red;
                    }
                    else
                    {
                        la_filae.Foreground = Brushes.Black;
                    }
                }
                B.CloseDB();
            }
        }



        /// <summary>
        /// Returns false at the first selected Clgrid0 row lacking a carrier, route or delivery
        /// date, and enables Botmoverlisto only when all rows pass; with no selection it returns
        /// true and enables the button.
        /// </summary>
        public bool RevisarAntesDeFinalizar() 
        {
            foreach (DataRowView I in Clgrid0.SelectedItems)
            {
                string A5;
                string A6;
                string A7;
                A5 = I.Row["reparto"].ToString().Trim();
                A6 = I.Row["ruta"].ToString().Trim();
                A7 = I.Row["fentrega"].ToString().Trim();

                if (A5 == string.Empty || A6 == string.Empty || A7 == string.Empty)
                {
                    LockButton(Botmoverlisto, false);
                    return false;
                }
            }
            LockButton(Botmoverlisto, true);
            return true;
        }

        /// <summary>
        /// Marks the repa2 record of each selected Clgrid0 row as "C" in the file only; the grid
        /// rows are not changed.
        /// </summary>
        public void EnviaraCompletados() 
        {
            NSFile Q;

            Q = new NSFile();
            string fichero = GB.Direc + @"\repa2" + GB.Comun + ".nsd";
            string directorio = GB.Direc;
            ((_NSFile)Q).OpenFile(ref fichero, ref directorio);

            foreach (DataRowView I in Clgrid0.SelectedItems)
            {
                
                string serie;
                serie = I.Row["documento"].ToString();

                Q.Filter(@"\2\" + serie);
                if (Q.RecordCount > 0)
                {
                    Q.Edit();
                    object campo = "proceso";
                    object valor = "C";
                    Q.set_Fields(ref campo, ref valor);
                    Q.Update();
                }
            }
            Q.CloseDB();
        }

        public void BorrarYMandaraFinalizados() 
        {
            GB.MsgError = "¿QUIERE CERRAR DEFINITIVAMENTE ESTAS ORDENES DE REPARTO?";
            GB.MsgError2 = "Nota: Una vez cerrado por completo no podrá recuperar estos repartos";
            this.Opacity = 0.2;
            RepartosNet.Windows.Msg msg = new RepartosNet.Windows.Msg();
            msg.ShowDialog();
            this.Opacity = 1;
            // The first confirmation covers the whole operation; a cancel leaves both files
            // untouched.
            if (GB.MsgAnswer == 0) { return; }

            //Paso2 Revisar que todos los procesos sean F
            bool Hay;
            Hay = false;
            NSFile D;
            NSFile S;

            // Every selected row is checked without breaking, and any state other than "F"
            // triggers a second confirmation.
            foreach (DataRowView I in Clgrid1.SelectedItems)
            {
                string estado;
                estado = I.Row["procesoid"].ToString();
                if (estado != "F")
                {
                    Hay = true;
                }
            }

            if (Hay)
            {
                GB.MsgError = "HAY REPARTOS QUE NO ESTÁN FINALIZADOS";
                GB.MsgError2 = "Nota:Tiene repartos seleccionados sin Firmar ni finalizados. No podrá recuperarlos. ¿SEGURO?";
                this.Opacity = 0.2;
                RepartosNet.Windows.Msg aviso = new RepartosNet.Windows.Msg();
                aviso.ShowDialog();
                this.Opacity = 1;
                if (GB.MsgAnswer == 0) { return; }
            }

            // The two handles are created once but opened and closed again for each row.
            S = new NSFile();
            D = new NSFile();

            foreach (DataRowView I in Clgrid1.SelectedItems)
            {
                string numerodoc;
                string tipodoc;
                // The first character of documento is the document type and the rest is the
                // number, so "A123" gives type "A" and number "123"; documento needs at least one
                // character for these Substring calls.
                numerodoc = I.Row["documento"].ToString().Substring(1);
                tipodoc = I.Row["documento"].ToString().Substring(0, 1);

                string fichero = GB.Direc + @"\repa2" + GB.Comun + GB.DBformat;
                string directorio = GB.Direc;
                ((_NSFile)S).OpenFile(ref fichero, ref directorio);
                fichero = GB.Direc + @"\repaf" + GB.Comun + GB.DBformat;
                directorio = GB.Direc;
                ((_NSFile)D).OpenFile(ref fichero, ref directorio);

                // Unlike the key filter used elsewhere, this lookup filters on the separate tipo
                // and documento fields.
                S.Filter("tipo = " + tipodoc + " and documento = " + numerodoc);
                int campos;
                campos = S.FieldCount;
                if (S.RecordCount > 0)
                {
                    D.Filter("");
                    D.AddNew();
                    // Fields are copied by position from index 1 to FieldCount - 1, so repaf must
                    // have the same field order as repa2, and field 0 is not copied.
                    for (int n = 1; n < campos; n++)
                    {
                        short indice;
                        int tipo;
                        object campo;
                        object valor;
                        indice = Convert.ToInt16(n);
                        tipo = S.get_FieldType(ref indice);
                        campo = n;
                        // Fields of type 82 are copied as strings without trimming; all other
                        // types are trimmed with Strings.Trim first.
                        if (tipo == 82)
                        {
                            string texto = Convert.ToString(S.get_Fields(ref campo));
                            campo = n;
                            valor = texto;
                            D.set_Fields(ref campo, ref valor);
                        }
                        else
                        {
                            string recortado = Strings.Trim(S.get_Fields(ref campo));
                            campo = n;
                            valor = recortado;
                            D.set_Fields(ref campo, ref valor);
                        }
                    }
                    // The new repaf record is saved before the source is deleted, so a record
                    // leaves repa2 only after its copy is written; one record is moved per
                    // selected row.
                    D.Update();
                    int marca;
                    marca = S.get_BookMark();
                    // The bookmark identifies the current filtered record in S as the one to
                    // delete, and the Clgrid1 rows themselves are not removed here.
                    S.Delete(ref marca);
                }
                S.CloseDB();
                D.CloseDB();
            }
        }
    }
}
