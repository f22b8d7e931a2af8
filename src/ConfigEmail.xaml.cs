/*
 * Edits one email-sending configuration record per company, kept in a file whose path joins
 * GB.Direc, "\\REPEM", GB.Comun and GB.DBformat, and selected by filtering the empresa field on
 * GB.Comun. The constructor clears the form, then loads any existing record; as a result, the
 * delete and save buttons are enabled only when a record exists. One click handler dispatches
 * save, delete, cancel and the HTML file picker by button name. Key handling moves focus between
 * text boxes and passes other keys to Lkutil. The password is stored with each character code
 * shifted by 10 and shifted back on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using RepartosNet.Windows;

namespace RepartosNet
{
    /// <summary>
    /// Interaction logic for w_configemail.xaml
    /// </summary>
    public partial class ConfigEmail : Window
    {
        public bool CheckZona = false;
        public ConfigEmail()
        {
            // Order matters: Limpiar_Fichas disables both buttons first, and CargarDatos
            // re-enables them only when a record for GB.Comun is found.
            InitializeComponent();
            Limpiar_Fichas();
            CargarDatos();
        }
        /// <summary>
        /// Shifts every character code by +10 when converttopass is true and by -10 otherwise, so
        /// the two modes reverse each other. For example, "ab" (97, 98) becomes "kl" (107, 108),
        /// and decoding "kl" gives back "ab". An empty input returns an empty string.
        /// </summary>
        string ConvertToPassword(string valorsinpass, bool converttopass)
        {
            string valorconpass = "";
            string caracterdespass = "";
            int valorascii;
            for (int i = 0; i < valorsinpass.Length; i++)
            {
                caracterdespass = valorsinpass.Substring(i, 1);
                valorascii = Convert.ToChar(caracterdespass);
                if (converttopass)
                {
                    valorascii = valorascii + 10;
                }
                else
                {
                    valorascii = valorascii -10;
                }
                valorconpass += Convert.ToChar(valorascii).ToString();
            }
            return valorconpass;
        }
        private void Grabar()
        {
            // Opening the same file with the same filter makes this method, Consultar, CargarDatos
            // and Borrar all act on the same company's record.
            NSNFileControL.NSFile DbfReparto = new NSNFileControL.NSFile();
            DbfReparto.OpenFile(GB.Direc + "\\REPEM" + GB.Comun + GB.DBformat, GB.Direc);
            DbfReparto.Filter("empresa = " + GB.Comun);
            // Reuses the matching record when one exists and appends a new one otherwise, so
            // saving repeatedly keeps updating that record.
            if (DbfReparto.RecordCount > 0)
            {
                DbfReparto.Edit();
            }
            else
            {
                DbfReparto.AddNew();
            }
            string clave = "";
            string clavecodificada = "";
            // The ssl field stays empty unless the checkbox is ticked. CargarDatos treats anything
            // other than "S" as unchecked.
            string ssl = "";
            clave = clClave.Password.ToString();
            // The password is shifted before it is stored and is not trimmed, unlike the text
            // fields below.
            clavecodificada = ConvertToPassword(clave,true);
            if (botSSL.IsChecked==true)
            {
                ssl = "S";
            }
            
            DbfReparto.set_Fields("empresa", GB.Comun);
            DbfReparto.set_Fields("email", clEmail.Text.Trim());
            DbfReparto.set_Fields("usuario", clUsuario.Text.Trim());
            DbfReparto.set_Fields("asunto", clAsunto.Text.Trim());
            DbfReparto.set_Fields("host", clHost.Text.Trim());
            DbfReparto.set_Fields("puerto", clPuerto.Text.Trim());
            DbfReparto.set_Fields("clave", clavecodificada);
            DbfReparto.set_Fields("cuerpo", clCuerpo.Text.Trim());
            DbfReparto.set_Fields("ssl", ssl);
            // Update writes the edited or new row, and only then is the file closed.
            DbfReparto.Update();
            DbfReparto.CloseDB();
        }
        /// <summary>
        /// Reports only whether a record exists for GB.Comun. It never looks at what has been typed
        /// in the form.
        /// </summary>
        private bool Consultar()
        {
            NSNFileControL.NSFile DbfReparto = new NSNFileControL.NSFile();
            DbfReparto.OpenFile(GB.Direc + "\\REPEM" + GB.Comun + GB.DBformat, GB.Direc);
            DbfReparto.Filter("empresa= " + GB.Comun);
            bool Existe;
            Existe = false;
            if (DbfReparto.RecordCount > 0)
            {
                Existe = true;
            }
            else
            {
                Existe = false;
            }
            DbfReparto.CloseDB();
            return Existe;
        }
        /// <summary>
        /// Copies the stored fields into the controls, trimming each one, and turns the stored "S"
        /// into the SSL checkbox state. Both buttons are enabled only inside the found branch, so
        /// with no record they stay as Limpiar_Fichas left them.
        /// </summary>
        private void CargarDatos()
        {
            NSNFileControL.NSFile DbfReparto = new NSNFileControL.NSFile();
            DbfReparto.OpenFile(GB.Direc + "\\REPEM" + GB.Comun + GB.DBformat, GB.Direc);
            DbfReparto.Filter("empresa= " + GB.Comun);
            if (DbfReparto.RecordCount > 0)
            {
                clEmail.Text = Strings.Trim(DbfReparto.get_Fields("email"));
                clUsuario.Text = Strings.Trim(DbfReparto.get_Fields("usuario"));
                clHost.Text = Strings.Trim(DbfReparto.get_Fields("host"));
                clPuerto.Text = Strings.Trim(DbfReparto.get_Fields("puerto"));
                clAsunto.Text = Strings.Trim(DbfReparto.get_Fields("asunto"));
                clCuerpo.Text = Strings.Trim(DbfReparto.get_Fields("cuerpo"));
                string ssl;
                ssl = Strings.Trim(DbfReparto.get_Fields("ssl"));
                //leer password;
                string passwordconvert, passwordconvert2;
                passwordconvert = Strings.Trim(DbfReparto.get_Fields("clave"));
                // The stored value is trimmed first and then shifted down by 10 to restore what
                // was typed.
                passwordconvert2 = ConvertToPassword(passwordconvert,false);
                clClave.Password = passwordconvert2;
                if (ssl.Equals("S"))
                {
                    botSSL.IsChecked = true;
                }
                else
                {
                    botSSL.IsChecked = false;
                }
                Cambiar_Boton(botBorrar, true);
                Cambiar_Boton(botGrabar, true);
            }
            DbfReparto.CloseDB();
        }
        private void Cancelar()
        {
            Limpiar_Fichas();
        }

        private void Borrar()
        {

            // Dims this window while the modal Msg dialog is open. The text to show goes through
            // GB.MsgError and GB.MsgError2, and the answer comes back in GB.MsgAnswer.
            this.Opacity = 0.2;
            GB.MsgError = "¿SEGURO QUE DESEA ELIMINAR?";
            GB.MsgError2 = "Se borrarán todos los datos del email";
            Msg w = new Msg();
            w.ShowDialog();
            this.Opacity = 1.0;
            // Only an answer of 1 deletes. Any other answer leaves the file untouched and the form
            // as it is.
            if (GB.MsgAnswer == 1)
            {
                NSNFileControL.NSFile DbfReparto = new NSNFileControL.NSFile();
                DbfReparto.OpenFile(GB.Direc + "\\repem" + GB.Comun + GB.DBformat, GB.Direc);
                DbfReparto.Filter("empresa = " + GB.Comun);
                if (DbfReparto.RecordCount > 0)
                {
                    // Removes the record positioned by MoveFirst among the rows matching the
                    // filter, then clears the form, which also disables both buttons.
                    DbfReparto.MoveFirst();
                    DbfReparto.Delete(-1);
                }
                DbfReparto.CloseDB();
                Limpiar_Fichas();
            }
        }
        private void BuscarHTML()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            // The filter pattern "*.htm*" lists both .htm and .html files.
            dlg.DefaultExt = "*.htm|*.html";
            dlg.Filter = "Documentos HTML o HTM|*.htm*";

            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results
            if (result == true)
            {
                // clCuerpo receives the chosen file's full path, not its contents. Cancelling the
                // dialog empties it.
                clCuerpo.Text = dlg.FileName;
            }
            else
            {
                clCuerpo.Text = "";
            }
        }
        private void Limpiar_Fichas()
        {
            Cambiar_Boton(botBorrar, false);
            Cambiar_Boton(botGrabar, false);
            // Only elements whose exact type name is TextBox are cleared. Elements of any other
            // type in panel1 are skipped.
            foreach (UIElement rowControl in panel1.Children)
            {
                if (rowControl.GetType().Name.ToLower() == "textbox")
                {
                    TextBox txtnum;
                    txtnum = (TextBox)rowControl;
                    txtnum.Text = "";
                }
            }
            // These controls are reset separately. clClave is a password control rather than a
            // TextBox, so the loop above never reaches it.
            clCuerpo.Text = "";
            clClave.Clear();
            clAsunto.Text = "";
            botSSL.IsChecked = false;
        }
        /// <summary>
        /// A disabled button is both dimmed to half opacity and made unclickable. An enabled one is
        /// restored to full opacity.
        /// </summary>
        private void Cambiar_Boton(Button boton, bool estadoactivo)
        {
            if (estadoactivo)
            {
                boton.Opacity = 1.0;
                boton.IsEnabled = true;
            }
            else
            {
                boton.Opacity = 0.5;
                boton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Returns 0 when the key is not a navigation key, so the caller can process it further. It
        /// returns 100 for Return on lastcontrol and 1 for every other handled navigation. Return,
        /// Down and Tab move focus forward, and Up moves it back. Down on lastcontrol and Up on
        /// firstcontrol are swallowed, so focus stays put, while Tab on lastcontrol still moves on.
        /// </summary>
        public static int Mueve_Cursor(object sender, KeyEventArgs e,string firstcontrol, string lastcontrol)
        {
            TextBox txt;
            txt = sender as TextBox;
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Tab)
            {
                if (txt.Name == lastcontrol && e.Key == System.Windows.Input.Key.Down)
                {
                    e.Handled = true;
                    return 1;
                }
                else if (txt.Name == lastcontrol && e.Key == System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    return 100;
                }
                else
                {
                    var focusedElement = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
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
                    var focusedElement = e.OriginalSource as FrameworkElement;
                    e.Handled = true;
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    return 1;
                }
            }
            return 0;
        }
        private void Cl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt;
            txt = sender as TextBox;
            int tipo = 0, lgth = 0;
            string Nombre;
            // Names that match none of the cases keep tipo and lgth at 0. The port field gets
            // length 10 and the other listed fields get 90.
            Nombre = txt.Name.ToLower();
            switch (Nombre)
            {
                case "clemail":
                case "clusuario":
                case "clclave":
                case "clhost":
                case "clasunto":
                    tipo = 0;
                    lgth = 90;
                    break;
                case "clpuerto":
                    tipo = 0;
                    lgth = 10;
                    break;
            }
            int ret;
            // clEmail and clAsunto mark the ends of the Up/Down navigation. For example, Return in
            // clAsunto returns 100, and because ret is not 0 the key is marked handled without
            // reaching PantX.
            ret = Mueve_Cursor(sender, e, "clEmail", "clAsunto");
            switch (ret)
            {
                case -1:
                    return;
                case 1:
                    return;
                case 3:
                    var focusedElement = e.OriginalSource as FrameworkElement;
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return;
                case 100:
                    break;
                case 0:
                    break;
                case 2:
                    break;
            }
            // Only non-navigation keys reach Lkutil.PantX. The NumPad prefix is stripped from the
            // key name first, so keypad digits are passed like main-row digits. A true result
            // suppresses the key.
            if (ret == 0)
            {
                string KeyPressed = new KeyConverter().ConvertToString(e.Key).Replace("NumPad","");
                Lkutil u1 = new Lkutil();
                bool value = false;
                value = u1.PantX(txt, tipo, lgth, KeyPressed);
                if (value)
                {
                    e.Handled = true;
                }
            }
        }
        private void Cl_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
        }
        private void Cl_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            string name = txt.Name.ToLower();
            // When the email box loses focus with text in it, saving is always enabled, while
            // deleting is enabled only if a record already exists for the company.
            if (name == "clemail")
            {
                if (txt.Text.Length > 0)
                {
                    bool encontrado = Consultar();
                    if (encontrado)
                    {
                        Cambiar_Boton(botBorrar, true);
                        Cambiar_Boton(botGrabar, true);
                    }
                    else
                    {
                        Cambiar_Boton(botBorrar, false);
                        Cambiar_Boton(botGrabar, true);
                    }
                }
            }
            
        }

        private void Bot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button boton = (Button)sender;
            // Buttons are matched by lower-cased name, so a button whose name matches none of
            // these cases does nothing.
            switch (boton.Name.ToLower())
            {
                case "botgrabar":
                    Grabar();
                    break;
                case "botborrar":
                    Borrar();
                    break;
                case "botcancelar":
                    Limpiar_Fichas();
                    break;
                case "botbuscarhtml":
                    BuscarHTML();
                    break;

            }
        }

        private void Cl_ClaveKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }


        /// <summary>
        /// Because this is a preview (tunnelling) handler on the window, Escape closes the window
        /// whichever child has focus, before that child sees the key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }
    }
}
