/*
 * Dialog that gathers optional filter criteria and leaves them in GBpr.Filtercomplete as "field =
 * value" strings. Zone and delivery-person codes can be typed or picked through the two lookup
 * buttons. Leaving one of those boxes looks the code up in the repzo or trans data file under
 * GB.Direc and shows its name. Keys go first through Mueve_Cursor for navigation and then through
 * Lkutil.PantX for masking. The list is cleared on load and on Escape, and only
 * Bot_Siguiente_Click fills it, so a dialog closed any other way leaves it empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualBasic;
using NSNFileControL;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para asigna.xaml
    /// </summary>
    public partial class Asigna : Window
    {

        public Asigna()
        {
            InitializeComponent();
        }

        private void Configuracion_General()
        {
            // The list starts empty, so closing the dialog with its X applies nothing.
            GBpr.Filtercomplete.Clear();
        }

        private void Bot_click(object sender, RoutedEventArgs e)
        {
            Busca_Datos_Bot(sender, e);
        }

        private void Cl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            int tipo = 0, lgth = 0;
            switch(txt.Name)
            {
                case "Clfecha": tipo = 5; lgth = 8; break;
                case "Clhora": tipo = 90; lgth = 8; break;
                case "Clrepartidor": tipo = 0; lgth = 10; break;
                case "Clzona": tipo = 0; lgth = 2; break;
                case "Clcliente": tipo = 0; lgth = 10; break;
                case "Clcomentario": tipo = 0; lgth = 90; break;
            }

            int num = Mueve_Cursor(sender, e, "Clfecha", "Clcomentario");
            if (num == -1) { return; }
            if (num == 1) { return; }
            if (num == 3)
            {
                FrameworkElement element = e.OriginalSource as FrameworkElement;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }

            if(num==100)
            {
                BotAceptar.Focus();
            }
            if(num==0)
            {
                // KeyConverter gives the key's name, and dropping "NumPad" turns a keypad key such
                // as NumPad7 into "7".
                string KeyAsci = new KeyConverter().ConvertToString(e.Key).Replace("NumPad", "");
                Lkutil lkutil = new Lkutil();
                bool bloquear = lkutil.PantX(txt, tipo, lgth, KeyAsci);
                if (bloquear)
                {
                    e.Handled = true;
                }
            }
        }

        private void Cl_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Selecting all on entry sets up the clearing in Mueve_Cursor, so the first key typed
            // replaces the old value.
            txt.SelectAll();
        }

        private void Cl_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Busca_Datos_Cl(sender, e);
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Clfecha.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Configuracion_General();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window before the box's KeyDown, so Escape is caught
            // here, and marking it handled keeps it from reaching the boxes.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                GBpr.Filtercomplete.Clear();
                Close();
            }
        }

        private void Busca_Datos_Bot(object sender, RoutedEventArgs e)
        {
            Button txt = (Button)sender;
            if(txt.Name== "Botzona")
            {
                LnKUtil12.Util12 NetVar = new();
                int ret = 0;
                // Only a positive return is taken as a choice; it is passed to set_BookMark before
                // codigo and nombre are read.
                ret = NetVar.VisualizaAV(GB.Direc, "repzo", GB.Comun, "codigo|nombre|formabusqueda=2");
                if (ret > 0)
                {
                    NSFile fil = new();
                    // The path joins the folder, the base name, the GB.Comun suffix and ".nsd": a
                    // folder "dir" with suffix "01" gives "dir\repzo01.nsd".
                    fil.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                    fil.Filter("");
                    
                    fil.set_BookMark(ref ret);
                    Clzona.Text = fil.get_Fields("codigo");
                    Lblzona.Content = fil.get_Fields("nombre");
                    fil.CloseDB();
                }
                else
                {
                    Lblzona.Content = "";
                }
            }
            if (txt.Name == "Botrepartidor")
            {
                LnKUtil12.Util12 NetVar = new();
                int ret = 0;
                ret = NetVar.VisualizaAV(GB.Direc, "trans", GB.Comun, "codigo|nombre|formabusqueda=2");
                if (ret > 0)
                {
                    NSFile fil = new();
                    fil.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                    fil.Filter("");
                    
                    fil.set_BookMark(ref ret);
                    Clrepartidor.Text = fil.get_Fields("codigo");
                    Lblrepartidor.Content = fil.get_Fields("nombre");
                    fil.CloseDB();
                }
                else
                {
                    Lblrepartidor.Content = "";
                }
            }
        }
        private void Busca_Datos_Cl(object sender, RoutedEventArgs e)
        {
            Control txt = (Control)sender;
            TextBox text = sender as TextBox;
            // InStr returns a position above 0 when the name contains the text, and the match is
            // case-sensitive under Binary. So Clzona takes this branch and Clrepartidor takes the
            // next.
            if (Strings.InStr(txt.Name, "zona", Microsoft.VisualBasic.CompareMethod.Binary)>0)
            {
                string num = text.Text;
                NSFile fil = new();
                fil.OpenFile(GB.Direc + "\\repzo" + GB.Comun + ".nsd", GB.Direc);
                fil.Filter("");
                // The typed code goes straight into the filter text, so "5" gives "codigo = 5".
                // The name shows only when at least one record matches.
                fil.Filter("codigo = " + num);
                if (fil.RecordCount > 0)
                {
                    Lblzona.Content = Strings.Trim(fil.get_Fields("nombre"));
                }
                else
                {
                    Lblzona.Content = "";
                }
                fil.CloseDB();
            }
            if (Strings.InStr(txt.Name, "repartidor", Microsoft.VisualBasic.CompareMethod.Binary) > 0)
            {
                NSFile fil = new();
                fil.OpenFile(GB.Direc + "\\trans" + GB.Comun + ".nsd", GB.Direc);
                fil.Filter("codigo = "+ text.Text);
                if (fil.RecordCount > 0)
                {
                    Lblrepartidor.Content = fil.get_Fields("nombre");
                }
                else
                {
                    Lblrepartidor.Content = "";
                }
                fil.CloseDB();
            }
        }

        private void Botdfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker combo = sender as DatePicker;
            // A cleared picker has no date to copy, and the box keeps what it holds.
            if (combo.SelectedDate == null) { return; }
            string fecha = combo.SelectedDate.ToString();
            // This keeps characters 0-5 and 8-9 of the culture's date text, so a "dd/MM/yyyy"
            // format becomes "dd/MM/yy", the 8-character form the date mask expects.
            fecha = fecha.Substring(0, 6) + fecha.Substring(8, 2);
            Clfecha.Text = fecha;
        }

        private void Bot_Siguiente_Click(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt from scratch. Each non-empty box adds one entry, with the zone
            // stored as "ruta" and the delivery person as "transportista", and a time box still
            // showing "Hora" is skipped.
            GBpr.Filtercomplete.Clear();
            if (Clfecha.Text!=string.Empty) { GBpr.Filtercomplete.Add("fecha = " + Clfecha.Text); };
            if (Clhora.Text != string.Empty && Clhora.Text != "Hora") { GBpr.Filtercomplete.Add("hora = " + Clhora.Text); };
            if (Clzona.Text != string.Empty) { GBpr.Filtercomplete.Add("ruta = " + Clzona.Text); };
            if (Clrepartidor.Text != string.Empty) { GBpr.Filtercomplete.Add("transportista = " + Clrepartidor.Text); };
            if (Clcomentario.Text != string.Empty) { GBpr.Filtercomplete.Add("comentario = " + Clcomentario.Text); };

            Close();
        }

        /// <summary>
        /// Return codes: 1 means the key was dealt with here or should go to the box untouched, 100
        /// is Enter on lastcontrol, and 0 is an ordinary key for the caller to filter.
        /// </summary>
        public static int Mueve_Cursor(object sender, System.Windows.Input.KeyEventArgs e, string firstcontrol, string lastcontrol)
        {
            TextBox txt = sender as TextBox;
            if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Tab)
            {
                // Down on the last box stays put and Enter there reports 100. Tab on the last box,
                // like every other forward key, moves focus to the next element.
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
                    FrameworkElement element = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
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
                    FrameworkElement element = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    return 1;
                }
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Next || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Next || e.Key == Key.Prior)
            { return 1; }
            else if (e.Key == Key.End)
            {
                // End and Home move the caret here without marking the key handled, so the TextBox
                // also gets them.
                txt.SelectionStart = txt.Text.Length;
                return 1;
            }
            else if (e.Key == Key.Home)
            {
                txt.SelectionStart = 0;
                return 1;
            }
            else
            {
                // With an active selection and the caret at 0, as right after Cl_GotFocus selects
                // all, the text is emptied before the key is typed.
                if (txt.IsSelectionActive)
                {
                    if (txt.SelectionStart == 0)
                    {
                        txt.Text = "";
                    }
                }
                return 0;
            }
        }
    }
}
