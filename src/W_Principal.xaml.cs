using System.Windows;

namespace RepartosNet
{
    /// <summary>
    /// Main window: the start page (Inicio) fills the company settings in GB first, then each
    /// button opens its page in the frame, or the e-mail settings window.
    /// </summary>
    public partial class Principal : Window
    {
        public Principal()
        {
            InitializeComponent();
            FramePrincipal.Navigate(new Inicio());
        }

        private void BotRutas_Click(object sender, RoutedEventArgs e)
        {
            FramePrincipal.Navigate(new ConfigRuta());
        }

        private void BotRepartos_Click(object sender, RoutedEventArgs e)
        {
            FramePrincipal.Navigate(new TramitarReparto());
        }

        private void BotEmail_Click(object sender, RoutedEventArgs e)
        {
            ConfigEmail formEmail = new ConfigEmail();
            formEmail.ShowDialog();
        }
    }
}
