/*
 * Lets the user edit one delivery route: its code, name, weekdays and linked zones. Route rows
 * live in repzo<GB.Comun>.nsd and route-zone links in rutaz<GB.Comun>.nsd, both under GB.Direc.
 * Zone names come from zona.con. Leaving the code box runs Cargar_Rutas, which fills the form from
 * the stored route and then adds the remaining zones unchecked. Save writes the route and rebuilds
 * its zone links from the checked boxes. Delete asks for confirmation through the shared GB
 * message fields. Each data method opens its files, works through Filter, and closes them again
 * before returning.
 */
using Microsoft.VisualBasic;
using NSGUTIL;
using NSNFileControL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace RepartosNet
{
    public partial class ConfigRuta : Page
    {
        /// <summary>
        /// Set to true only while Cargar_Rutas is adding the route's own linked zones, and reset to
        /// false before the unchecked fill; nothing else in this class reads or writes it.
        /// </summary>
        public Boolean CheckZona = false;

        public ConfigRuta()
        {
            InitializeComponent();
            Limpiar_Fichas();
            // Starts the form with every zone code from 01 to 99 that has an entry in zona.con,
            // all unchecked.
            SetCargarZonas(1, 99, false);

        }

        /// <summary>
        /// Adds zones whose codes run from dzona to hzona inclusive, with their checkbox state set
        /// to check. Cargar_Rutas calls it once per linked zone with check true, and then for 1..99
        /// with check false.
        /// </summary>
        private void SetCargarZonas(int dzona, int hzona, Boolean check)
        {
            Util util = new Util();

            for (int i = dzona; i <= hzona; i++)
            {
                String linea = "";
                String Codigo = i.ToString("00");
                // OpenConceptos fills linea by reference; an empty result means zona.con has no
                // entry for this code, so the code is skipped.
                util.OpenConceptos(GB.Direc + @"\zona.con", Codigo, 2, false, ref linea, false, "", true, false);
                if (linea != String.Empty)
                {
                    Boolean existe = false;
                    List<Zonas> lista = new List<Zonas>();
                    // Scans the items already in the list so that a zone added earlier, checked or
                    // not, is never duplicated.
                    for (int m = 0; m < lstZonas.Items.Count; m++)
                    {
                        lista = lstZonas.Items.Cast<Zonas>().ToList();
                        if (lista[m].Nombre.StartsWith(Codigo)) { existe = true; break; };
                    }
                    if (!existe)
                    {
                        // A zone is added only when zona.con returns a non-empty line and no
                        // item's Nombre already starts with the two-digit code, so calling this again
                        // for 1..99 keeps the checked items from Cargar_Rutas and fills in the
                        // rest unchecked. The item text starts with the code, e.g. zone 7 gives
                        // "07  " followed by the line, which Grabar_Rutas reads back with
                        // Substring(0, 2).
                        lstZonas.Items.Add(new Zonas { Nombre = Codigo + "  " + linea, Activ = check });
                    }
                }
            }
        }

        private void Cargar_Rutas()
        {
            NSFile filezonas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            NSFile filerutas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            filerutas.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
            filezonas.OpenFile(GB.Direc + "\\rutaz" + GB.Comun + ".nsd", GB.Direc);

            int i = 0;
            // Looks up the route by the code typed in the box; the filter is built by joining the
            // raw text onto the field name.
            filerutas.Filter("codigo = " + clCodigoRuta.Text);
            if (filerutas.RecordCount > 0)
            {
                // Clears the form so checks from a previous route don't carry over. This also
                // empties the code box, which is why it is restored from the record right after
                // the buttons are re-enabled.
                Limpiar_Fichas();
                Cambiar_Boton(Botborrar, true);
                Cambiar_Boton(Botgrabar, true);
                clCodigoRuta.Text = Strings.Trim(filerutas.get_Fields("codigo"));
                clNombreRuta.Text = Strings.Trim(filerutas.get_Fields("nombre"));
                // Weekdays are stored as a string of letters, one per day, as written by
                // Grabar_Rutas; for example "LV" ticks Monday and Friday.
                String dreparto = Strings.Trim(filerutas.get_Fields("dias reparto"));
                if (dreparto.Contains("L")) { OptLunes.IsChecked = true; };
                if (dreparto.Contains("M")) { OptMartes.IsChecked = true; };
                if (dreparto.Contains("X")) { OptMiercoles.IsChecked = true; };
                if (dreparto.Contains("J")) { OptJueves.IsChecked = true; };
                if (dreparto.Contains("V")) { OptViernes.IsChecked = true; };
                if (dreparto.Contains("S")) { OptSabado.IsChecked = true; };
                if (dreparto.Contains("D")) { OptDomingo.IsChecked = true; };
                CheckZona = true;
                filezonas.Filter("codigo ruta = " + clCodigoRuta.Text);
                filezonas.MoveFirst();
                if (filezonas.RecordCount > 0)
                {
                    // i counts visited records up to RecordCount while MoveNext advances through
                    // the filtered set.
                    while (i < filezonas.RecordCount)
                    {
                        i++;
                        if (filezonas.get_Fields("codigo zona") != null)
                        {
                            // int.Parse throws if the trimmed field isn't numeric. A stored "07"
                            // becomes 7, so SetCargarZonas(7, 7, true) adds zone 07 checked,
                            // provided zona.con still has it.
                            int Codigo = int.Parse(Strings.Trim(filezonas.get_Fields("codigo zona")));
                            SetCargarZonas(Codigo, Codigo, true);
                        }
                        filezonas.MoveNext();
                    }
                }
            }
            else
            { Cambiar_Boton(Botborrar, false); }

            filerutas.CloseDB();
            filezonas.CloseDB();

            CheckZona = false;
            // Runs after the files are closed and fills in every zone not yet listed as unchecked;
            // existing items keep their state.
            SetCargarZonas(1, 99, false);
        }

        private void Grabar_Rutas()
        {
            NSFile filezonas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            NSFile filerutas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            filezonas.OpenFile(GB.Direc + "\\rutaz" + GB.Comun + ".nsd", GB.Direc);
            filerutas.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);

            int Nreg;
            string dreparto;
            filerutas.Filter("codigo = " + clCodigoRuta.Text);
            // An existing route is edited in place; otherwise a new record is created, and the
            // same field writes and Update serve both cases.
            if (filerutas.RecordCount > 0)
            {
                filerutas.Edit();
            }
            else
            {
                filerutas.AddNew();
            }
            filerutas.set_Fields("codigo", clCodigoRuta.Text);
            filerutas.set_Fields("nombre", clNombreRuta.Text);
            dreparto = "";
            // Letters are appended in the fixed order L M X J V S D. Monday plus Saturday gives
            // "LS", which Cargar_Rutas decodes with Contains.
            if (OptLunes.IsChecked == true) { dreparto = dreparto + "L"; };
            if (OptMartes.IsChecked == true) { dreparto = dreparto + "M"; };
            if (OptMiercoles.IsChecked == true) { dreparto = dreparto + "X"; };
            if (OptJueves.IsChecked == true) { dreparto = dreparto + "J"; };
            if (OptViernes.IsChecked == true) { dreparto = dreparto + "V"; };
            if (OptSabado.IsChecked == true) { dreparto = dreparto + "S"; };
            if (OptDomingo.IsChecked == true) { dreparto = dreparto + "D"; };

            filerutas.set_Fields("dias reparto", dreparto);

            filerutas.Update();

            // Removes all current zone links for the route before writing them again, so zones
            // that are now unchecked drop out.
            filezonas.Filter("codigo ruta = " + clCodigoRuta.Text);
            filezonas.MoveFirst();
            Nreg = -1;
            if (filezonas.RecordCount > 0)
            {
                filezonas.Delete(ref Nreg);
            }

            for (int i = 0; i < lstZonas.Items.Count; i++)
            {
                // The checked state is read from the "chZona" CheckBox inside each item's
                // template, not from the Zonas object. Its content begins with the two-digit code,
                // so "07  ..." stores zone "07".
                ListBoxItem lbi = (ListBoxItem)lstZonas.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox chTemp = (CheckBox)lbi.Template.FindName("chZona", lbi);
                if (chTemp.IsChecked == true)
                {
                    filezonas.AddNew();
                    filezonas.set_Fields("codigo ruta", clCodigoRuta.Text);
                    String zona = chTemp.Content.ToString().Substring(0, 2);
                    filezonas.set_Fields("codigo zona", zona);
                    filezonas.Update();
                }
                
            }


            filerutas.CloseDB();
            filezonas.CloseDB();
        }

        private void Borrar_Rutas()
        {
            NSFile filezonas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            NSFile filerutas = new NSNFileControL.NSFile(NSNFileControL.TypeFileVersion.INTRAY2017);
            filerutas.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
            filezonas.OpenFile(GB.Direc + "\\rutaz" + GB.Comun + ".nsd", GB.Direc);


            // Deletes the route row and then all of its zone links; each Delete runs only when its
            // filter found records.
            filerutas.Filter("codigo = " + clCodigoRuta.Text);
            int Nreg = -1;
            if (filerutas.RecordCount > 0)
            {
                filerutas.Delete(ref Nreg);
            }

            filezonas.Filter("codigo ruta = " + clCodigoRuta.Text);
            if (filezonas.RecordCount > 0)
            {
                filezonas.Delete(ref Nreg);
            }

            filezonas.CloseDB();
            filerutas.CloseDB();

        }

        /// <summary>
        /// Resets the form and disables both buttons. The zone list is emptied here and is refilled
        /// in this class only by the constructor and Cargar_Rutas, so after save, delete or cancel
        /// it stays empty until the code box loses focus.
        /// </summary>
        private void Limpiar_Fichas()
        {
            clCodigoRuta.Text = ""; clNombreRuta.Text = "";
            lstZonas.Items.Clear();
            OptLunes.IsChecked = false; OptMartes.IsChecked = false; OptMiercoles.IsChecked = false;
            OptJueves.IsChecked = false; OptViernes.IsChecked = false; OptSabado.IsChecked = false; OptDomingo.IsChecked = false;
            Cambiar_Boton(Botborrar, false); Cambiar_Boton(Botgrabar, false);
        }

        /// <summary>
        /// Disabled buttons are also shown at half opacity.
        /// </summary>
        private void Cambiar_Boton(Button boton, Boolean estadoactivo)
        {
            if (estadoactivo) { boton.Opacity = 1; boton.IsEnabled = true; } else { boton.Opacity = 0.50; boton.IsEnabled = false; }
        }

        /// <summary>
        /// Handles navigation keys for a row of TextBoxes; sender must be a TextBox. It returns 1
        /// when it handled the key, 100 for Return on the last control, and 0 for any other key,
        /// which is left unhandled. Tab, or Return/Down on any box but the last, moves focus to the
        /// next element. Down on the last box or Up on the first is swallowed, and focus stays.
        /// </summary>
        public static int Mueve_Cursor(object sender, KeyEventArgs e, string firstcontrol, string lastcontrol)
        {
            TextBox textBox = sender as TextBox;
            if ((e.Key == Key.Return || e.Key == Key.Down) || e.Key == Key.Tab) //enter intro
            {
                if (textBox.Name == lastcontrol && e.Key == Key.Down)
                {
                    e.Handled = true;
                    return 1;
                }
                else if (textBox.Name == lastcontrol && e.Key == Key.Return)
                {
                    e.Handled = true;
                    return 100;
                }
                else
                {
                    FrameworkElement fe = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return 1;
                }
            }
            else if (e.Key == Key.Up) //cursor arriba
            {
                if (textBox.Name == firstcontrol)
                {
                    e.Handled = true;
                    return 1;
                }
                else
                {
                    FrameworkElement fe = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    return 1;
                }
            }
            else
            { return 0; }
        }

        private void Botgrabar_Click(object sender, RoutedEventArgs e)
        {
            Grabar_Rutas();
            // Clearing after save leaves an empty form, ready for the next code.
            Limpiar_Fichas();
        }

        private void Cl_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Tabulaciones

            int tipo = 0, lgth=0;
            switch (textBox.Name)
            {
                case "clCodigoRuta":
                    // lgth is the length passed to PantX for this field: 10 for the code and 50 for
                    // the name.
                    tipo = 0; lgth = 10;
                    break;
                case "clNombreRuta":
                    tipo = 0; lgth = 50;
                    break;
                default:
                    break;
            }

            // Only a result of 0 means the key was not a navigation key and falls through to PantX
            // below.
            int valor = Mueve_Cursor(sender, e, "clCodigoRuta", "clNombreRuta"); // poner primer y ultimo control
            switch (valor)
            {
                case -1:
                    return;
                case 1:
                    return;
                case 3:
                    FrameworkElement fe = e.OriginalSource as FrameworkElement;
                    fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return;
                case 100:
                    return;
                default:
                    break;
            }

            if (valor == 0)
            {
                // The key's name loses any "NumPad" prefix, so keypad 5 arrives as "5" like the
                // top-row digit; when PantX returns true the key is swallowed.
                String numero = new System.Windows.Input.KeyConverter().ConvertToString(e.Key).Replace("NumPad", "");
                Lkutil t_tabulaciones = new Lkutil();
                Boolean bloquear = t_tabulaciones.PantX(textBox, tipo, lgth, numero);
                if (bloquear) { e.Handled = true; } else { return; }
            }
        }

        private void ClCodigoRuta_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textcod = sender as TextBox;
            // An empty code disables both buttons; a non-empty code enables only save, while
            // delete is enabled by Cargar_Rutas when the route exists.
            if (textcod.Text == "")
            {
                Cambiar_Boton(Botborrar, false);
                Cambiar_Boton(Botgrabar, false);
            }
            else
            {
                Cambiar_Boton(Botgrabar, true);
            }
        }

        private void ClCodigoRuta_LostFocus(object sender, RoutedEventArgs e)
        {
            // Every loss of focus reloads from the files, so unsaved edits to the name, days or
            // zones of a stored route are replaced by the stored values.
            Cargar_Rutas();
        }

        private void Botborrar_Click(object sender, RoutedEventArgs e)
        {
            // The page is dimmed while the modal Msg window is open. Msg reads its text from
            // GB.MsgError and GB.MsgError2 and returns the choice in GB.MsgAnswer, where only 1
            // goes on to delete.
            Opacity = 0.20;
            GB.MsgError = "¿SEGURO QUE DESEA ELIMINAR LA RUTA?";
            GB.MsgError2 = "Se borrarán todos los datos de ruta con la zona enlazada";
            Windows.Msg msg = new RepartosNet.Windows.Msg();
            msg.ShowDialog();
            Opacity = 1;
            if (GB.MsgAnswer == 1)
            {
                Borrar_Rutas();
                Limpiar_Fichas();
            }

        }

        private void Botcancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards the form without writing anything.
            Limpiar_Fichas();
        }
    }


}
