/*
 * Startup page: once its XAML is loaded, it copies company details from the util into the shared
 * fields on GB and shows the trimmed company name. It then reads a license value from the current
 * user's registry and displays it in a label.
 */
using Microsoft.Win32;
using System;

namespace RepartosNet
{
    public partial class Inicio : System.Windows.Controls.Page
    {
        public Inicio()
        {
            InitializeComponent();            
            // This runs after InitializeComponent because it writes to NameEmp and LblLicencia,
            // which exist only once the XAML has been loaded.
            ConfiguracionGeneral();
            
        }
        private void ConfiguracionGeneral()
        {
            NSGUTIL.Util util = new NSGUTIL.Util();

            string direccion = null;
            string comunidad = null;
            string direccion_ex = null;
            string nombreempresa = null;      
            short empresa = 0;
            // The five locals are filled by reference, and the values the util leaves in them are
            // then copied to GB.
            util.LocalizaEMpresa(ref empresa, ref direccion, ref direccion_ex, ref comunidad, ref nombreempresa);

            GB.Direc = direccion;
            GB.Comun = comunidad;
            GB.Direx = direccion_ex;
            GB.Namem = nombreempresa;


            NameEmp.Content = GB.Namem.Trim();
            try
            {              

                RegistryKey rk;
                rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TELROLIA\ContaNet_Gestion\Settings");
                // OpenSubKey returns null when the key is absent, leaving GB.LicenciaZalterio
                // unchanged.
                if (rk != null)
                {
                    var value = rk.GetValue("Register");
                    if (value != null)
                    {
                        
                        GB.LicenciaZalterio = value.ToString();
                        
                    }
                }
            }
            catch
            {
            
            }

            // If no license was ever set, concatenating null yields just the fixed text.
            LblLicencia.Content    = "Zalterio Registrado @2008 concede licencia número: " + GB.LicenciaZalterio;

            
        }
    }
}
