/*
 * Window that shows a spinning FontAwesome wheel; its mouse-down handler is empty.
 */
using FontAwesome.WPF;
using System.Windows;
using System.Windows.Input;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para W_Procesando.xaml
    /// </summary>
    public partial class FRMProcesando : Window
    {
        public FRMProcesando()
        {
            InitializeComponent();           
            // Set after InitializeComponent, because SpinRueda exists only once the XAML has
            // loaded.
            SpinRueda.Spin = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
       
        }
    }
}
