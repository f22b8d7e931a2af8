/*
 * Code-behind for a XAML window; the constructor only loads the markup-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Input;
using System.Media;

namespace RepartosNet
{
    public partial class FRMProcesando : System.Windows.Window
    {
        public FRMProcesando()
        {
            InitializeComponent();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
