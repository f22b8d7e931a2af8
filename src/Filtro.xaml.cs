/*
 * A WPF dialog that collects from/to ranges for date, zona, repartidor and cliente and turns them
 * into text conditions in GBpr.Filterdat, plus the GBpr.LeerFinalizados flag. Cl_KeyDown handles
 * Enter and the arrow keys through Mueve_Cursor and passes other keys to Lkutil.PantX for input
 * handling. When a box loses focus, Busca_Datos_Cl looks up its code in an .nsd file and shows the
 * matching name in the paired label. The search buttons open a lookup through Util12.VisualizaAV,
 * and the date pickers write their date into the date boxes. All file paths are built from
 * GB.Direc and GB.Comun.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LnKUtil12;
using Microsoft.VisualBasic;
using NSNFileControL;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para Filtro.xaml
    /// </summary>
    public partial class Filtro : Window
    {
        public Filtro()
        {
            InitializeComponent();
        }

        private void Configuracion_General()
        {
        }
        




        /// <summary>
        /// Every search button shares this handler; Busca_Datos_Bot uses the sender's Name to pick
        /// the file and the box pair to fill.
        /// </summary>
        private void Bot_click(object sender, RoutedEventArgs e)
        {
            Busca_Datos_Bot(sender, e);
        }
        /// <summary>
        /// Each d/h box pair gets the same tipo and lgth for PantX. For example, the date boxes get
        /// tipo 5 and length 8, and the zona boxes get tipo 0 and length 2. A box whose name
        /// matches no case is left with 0 and 0.
        /// </summary>
        private void Cl_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            int tipo = 0;
            int lgth = 0;
            string nom = txt.Name;
            switch (nom)
            {
                case "Cldfecha":
                case "Clhfecha":
                    tipo = 5;
                    lgth = 8;
                    break;
                case "Cldrepartidor":
                case "Clhrepartidor":
                    tipo = 0;
                    lgth = 10;
                    break;
                case "Cldzona":
                case "Clhzona":
                    tipo = 0;
                    lgth = 2;
                    break;
                case "Cldcliente":
                case "Clhcliente":
                    tipo = 0;
                    lgth = 10;
                    break;
            }
            int result;
            // Cldfecha and Clhcliente are the first and last boxes of the form. Mueve_Cursor
            // returns 1 for keys it has already dealt with, 100 for Enter in Clhcliente, and 0 for
            // an ordinary key.
            result = Filtro.Mueve_Cursor(sender, e, "Cldfecha", "Clhcliente");
            switch (result)
            {
                case -1:
                    return;
                case 1:
                    return;
                case 2:
                    return;
                case 3:
                    FrameworkElement fe = e.OriginalSource as FrameworkElement;
                    fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return;
                case 100:
                    // Enter in the last box sends focus to the accept button instead of moving
                    // through the tab order.
                    BotAceptar.Focus();
                    return;
                case 0:
                    break;
            }
            if (result == 0)
            {
                // Only keys that Mueve_Cursor did not consume get here. The "NumPad" prefix is
                // removed, so "NumPad5" is passed to PantX as "5". When PantX returns true the key
                // is marked handled and the TextBox does not insert it.
                String s1 = new KeyConverter().ConvertToString(e.Key).Replace("NumPad", "");
                Lkutil ob = new Lkutil();
                bool rs = ob.PantX(txt, tipo, lgth, s1);
                if (rs) { e.Handled = true; }
            }
        }

        private void Cl_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Selecting everything on entry sets up the case in Mueve_Cursor where an active
            // selection starting at 0 makes the next ordinary key clear the box first.
            txt.SelectAll();
        }



        private void Bot_Siguiente_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared first, so only what the boxes hold now is kept. Each non-empty d
            // box adds a lower bound with "=>" and each non-empty h box adds an upper bound with
            // "<=". For example, Cldzona "03" with Clhzona empty gives the single entry "ruta =>
            // 03".
            GBpr.Filterdat.Clear();
            if (Cldfecha.Text != String.Empty) { GBpr.Filterdat.Add("fecha documento => " + Cldfecha.Text); }
            if (Clhfecha.Text != String.Empty) { GBpr.Filterdat.Add("fecha documento <= " + Clhfecha.Text); }
            if (Cldzona.Text != String.Empty) { GBpr.Filterdat.Add("ruta => " + Cldzona.Text); }
            if (Clhzona.Text != String.Empty) { GBpr.Filterdat.Add("ruta <= " + Clhzona.Text); }
            if (Cldrepartidor.Text != String.Empty) { GBpr.Filterdat.Add("transportista => " + Cldrepartidor.Text); }
            if (Clhrepartidor.Text != String.Empty) { GBpr.Filterdat.Add("transportista <= " + Clhrepartidor.Text); }
            if (Cldcliente.Text != String.Empty) { GBpr.Filterdat.Add("cuenta cliente => " + Cldcliente.Text); }
            if (Clhcliente.Text != String.Empty) { GBpr.Filterdat.Add("cuenta cliente <= " + Clhcliente.Text); }
            // An unset (null) IsChecked counts as false here.
            if (OptVerCerrados.IsChecked == true) { GBpr.LeerFinalizados = true; } else { GBpr.LeerFinalizados = false; }
            this.Close();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Cldfecha.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Configuracion_General();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without touching GBpr.Filterdat or GBpr.LeerFinalizados, so
            // they keep their earlier values.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
        private void Botfechas_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker boton = sender as DatePicker;
            // Clearing the picker returns here and leaves the box text as it was.
            if (boton.SelectedDate == null) { return; }
            string fec = (boton.SelectedDate).ToString();
            // The first six characters and the two at index 8 are kept. With a
            // day/month/four-digit-year culture, "25/03/2024 0:00:00" becomes "25/03/24", which
            // fits the 8-character limit Cl_KeyDown sets for date boxes. The result depends on how
            // the current culture formats DateTime.
            fec = fec.Substring(0, 6) + fec.Substring(8, 2);
            switch (boton.Name)
            {
                case "Botdfecha":
                    Cldfecha.Text = fec;
                    break;
                case "Bothfecha":
                    Clhfecha.Text = fec;
                    break;
            }

        }
        private void Cl_LostFocus(object sender, RoutedEventArgs e)
        {
            // This fills or clears the name label for whatever code was typed or pasted into the
            // box.
            Busca_Datos_Cl(sender, e);
        }


        /// <summary>
        /// Each block calls VisualizaAV with a file base name and the field list "codigo|nombre". A
        /// positive result is used as the record position: the matching .nsd file is opened and
        /// BookMark is set to it. The empty Filter call runs before BookMark so that the position
        /// is applied with no filter condition. The codigo and nombre fields are then copied to the
        /// box and label named by the button.
        /// </summary>
        private void Busca_Datos_Bot(object sender, RoutedEventArgs e)
        {
            Control boton = (Control)sender;
            if (boton.Name == "Botdzona" || boton.Name == "Bothzona")
            {
                LnKUtil12.Util12 Bus = new LnKUtil12.Util12();
                int res = 0;
                res = Bus.VisualizaAV(GB.Direc, "repzo", GB.Comun, "codigo|nombre|formabusqueda=2", 2, "", "");
                // For zona and repartidor a non-positive result changes nothing. Only the cliente
                // block below clears its label in that case.
                if (res > 0)
                {
                    NSFile auto = new NSFile();
                    auto.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                    auto.Filter("");
                    auto.BookMark = res;
                    if (boton.Name == "Botdzona")
                    {
                        Cldzona.Text = auto.Fields["codigo"];
                        Lbldzona.Content = auto.Fields["nombre"];
                    }
                    if (boton.Name == "Bothzona")
                    {
                        Clhzona.Text = auto.Fields["codigo"];
                        Lblhzona.Content = auto.Fields["nombre"];
                    }
                }
            }
            if (boton.Name == "Botdrepartidor" || boton.Name == "Bothrepartidor")
            {
                LnKUtil12.Util12 Bus = new LnKUtil12.Util12();
                int res = 0;
                res = Bus.VisualizaAV(GB.Direc, "trans", GB.Comun, "codigo|nombre|formabusqueda=2", 2, "", "");
                if (res > 0)
                {
                    NSFile auto = new NSFile();
                    auto.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                    auto.Filter("");
                    auto.BookMark = res;
                    if (boton.Name == "Botdrepartidor")
                    {
                        Cldrepartidor.Text = auto.Fields["codigo"];
                        Lbldrepartidor.Content = auto.Fields["nombre"];
                    }
                    if (boton.Name == "Bothrepartidor")
                    {
                        Clhrepartidor.Text = auto.Fields["codigo"];
                        Lblhrepartidor.Content = auto.Fields["nombre"];
                    }
                }
            }
            if (boton.Name == "Botdcliente" || boton.Name == "Bothcliente")
            {
                LnKUtil12.Util12 Bus = new LnKUtil12.Util12();
                int res = 0;
                res = Bus.VisualizaAV(GB.Direc, "ges10", GB.Comun, "codigo|nombre|formabusqueda=2", 2, "", "");
                if (res > 0)
                {
                    NSFile auto = new NSFile();
                    auto.OpenFile(GB.Direc + "\\ges10" + GB.Comun + ".nsd", GB.Direc);
                    auto.Filter("");
                    auto.BookMark = res;
                    if (boton.Name == "Botdcliente")
                    {
                        Cldcliente.Text = auto.Fields["codigo"];
                        Lbldcliente.Content = auto.Fields["nombre"];
                    }
                    if (boton.Name == "Bothcliente")
                    {
                        Clhcliente.Text = auto.Fields["codigo"];
                        Lblhcliente.Content = auto.Fields["nombre"];
                    }
                }
                else
                {
                    if (boton.Name == "Botdcliente")
                    {
                        Lbldcliente.Content = "";
                    }
                    if (boton.Name == "Bothcliente")
                    {
                        Lblhcliente.Content = "";
                    }
                }

            }
        }
        private void Busca_Datos_Cl(object sender, RoutedEventArgs e)
        {
            // The file to search is chosen by a case-sensitive substring of the control name.
            // InStr is 1-based, so any match gives a value greater than 0. The three checks are
            // independent ifs.
            Control boton = (Control)sender;
            TextBox txt_valor = sender as TextBox;
            NSFile c;
            if (Strings.InStr(boton.Name, "zona", CompareMethod.Binary) > 0)
            {
                c = new NSFile();
                c.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                // The typed text is added to the filter as written; an empty box gives "codigo =
                // ". A non-empty RecordCount puts that record's nombre in the label, and an empty
                // result clears the label.
                c.Filter("codigo = " + txt_valor.Text);
                if (c.RecordCount > 0)
                {
                    if (boton.Name == "Cldzona") { Lbldzona.Content = c.Fields["nombre"]; }
                    if (boton.Name == "Clhzona") { Lblhzona.Content = c.Fields["nombre"]; }
                }
                else
                {
                    if (boton.Name == "Cldzona") { Lbldzona.Content = ""; }
                    if (boton.Name == "Clhzona") { Lblhzona.Content = ""; }
                }
            }
            if (Strings.InStr(boton.Name, "repartidor", CompareMethod.Binary) > 0)
            {
                c = new NSFile();
                c.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                c.Filter("codigo = " + txt_valor.Text);
                if (c.RecordCount > 0)
                {
                    if (boton.Name == "Cldrepartidor") { Lbldrepartidor.Content = c.Fields["nombre"]; }
                    if (boton.Name == "Clhrepartidor") { Lblhrepartidor.Content = c.Fields["nombre"]; }
                }
                else
                {
                    if (boton.Name == "Cldrepartidor") { Lbldrepartidor.Content = ""; }
                    if (boton.Name == "Clhrepartidor") { Lblhrepartidor.Content = ""; }
                }
            }
            if (Strings.InStr(boton.Name, "cliente", CompareMethod.Binary) > 0)
            {
                // The cliente code goes through GBpr... GBbas.Rellena_CodigoCliente and is written
                // back into the box before filtering, so the box shows the same code that is
                // searched for.
                txt_valor.Text = GBbas.Rellena_CodigoCliente(txt_valor.Text);
                c = new NSFile();
                c.OpenFile(GB.Direc + "\\ges10" + GB.Comun + ".nsd", GB.Direc);
                c.Filter("codigo = " + txt_valor.Text);
                if (c.RecordCount > 0)
                {
                    if (boton.Name == "Cldcliente") { Lbldcliente.Content = c.Fields["nombre"]; }
                    if (boton.Name == "Clhcliente") { Lblhcliente.Content = c.Fields["nombre"]; }
                }
                else
                {
                    if (boton.Name == "Cldcliente") { Lbldcliente.Content = ""; }
                    if (boton.Name == "Clhcliente") { Lblhcliente.Content = ""; }
                }
            }

        }

        /// <summary>
        /// This is a static helper, so the same key logic can serve any form with a first and last
        /// box name. Enter, Down and Tab move focus to the next element. Down in lastcontrol and Up
        /// in firstcontrol are swallowed so focus stays put. Tab in lastcontrol still moves on, and
        /// Enter there returns 100 for the caller to handle.
        /// </summary>
        public static int Mueve_Cursor(object sender, KeyEventArgs e, String firstcontrol, String lastcontrol)
        {
            TextBox txt = sender as TextBox;
            if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Tab)
            {
                if (txt.Name == lastcontrol && e.Key == Key.Down)
                {
                    e.Handled = true;
                    return 1;
                }
                else if (txt.Name == lastcontrol && e.Key == Key.Return)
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
            else if (e.Key == Key.Up)
            {
                if (txt.Name == firstcontrol)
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
            else if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Next || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Next || e.Key == Key.Prior)
            {
                return 1;
            }
            else if (e.Key == Key.End)
            {
                // End and Home only set the caret position. Handled stays false.
                txt.SelectionStart = (txt.Text.Length);
                return 1;
            }
            else if (e.Key == Key.Home)
            {
                txt.SelectionStart = 0;
                return 1;
            }
            else
            {
                // When the selection is active and starts at 0, for example right after
                // Cl_GotFocus, the text is cleared so the key about to be formatted starts a new
                // value. Returning 0 tells the caller to pass the key on to PantX.
                if (txt.IsSelectionActive)
                { if (txt.SelectionStart == 0) { txt.Text = ""; } }
                return 0;
            }
        }
    }
}
