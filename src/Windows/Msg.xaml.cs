using System.Windows;
using System.Windows.Input;

namespace RepartosNet.Windows
{
    /// <summary>
    /// Modal confirmation showing GB.MsgError and GB.MsgError2. Yes sets GB.MsgAnswer to 1; No,
    /// Escape or closing the window leave it at 0.
    /// </summary>
    public partial class Msg : Window
    {
        public Msg()
        {
            InitializeComponent();
            GB.MsgAnswer = 0;
            LblMsgError.Text = GB.MsgError;
            LblMsgError2.Text = GB.MsgError2;
        }

        private void BotSi_Click(object sender, RoutedEventArgs e)
        {
            GB.MsgAnswer = 1;
            Close();
        }

        private void BotNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
