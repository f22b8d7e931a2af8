/*
 * When the window initializes, it reads the record for the current delivery document from a data
 * file, shows the recipient's name, DNI, date, time and notes, and decodes a base64 signature into
 * an image. Escape or the cancel button closes the window.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Microsoft.VisualBasic;

namespace RepartosNet
{
    public partial class ViewSign : System.Windows.Window
    {
        public ViewSign()
        {
            InitializeComponent();
        }

        private void Botcancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            BuscarFirma();
        }

        /// <summary>
        /// Labels are filled only when a matching record exists; otherwise they keep their XAML
        /// defaults, firma stays empty and no image is shown.
        /// </summary>
        private void BuscarFirma()
        {
            NSNFileControL.NSFile numdoc = new NSNFileControL.NSFile();
            // The record is read and the file closed before any image decoding, so a decoding
            // failure cannot leave the file open.
            numdoc.OpenFile(GB.Direc + @"\repa2" + GB.Comun + GB.DBformat, GB.Direc);
            numdoc.Filter(@"\2\" + GBpr.NumeroDocReparto);
            numdoc.MoveFirst();
            string firma = "";
            if (numdoc.RecordCount > 0)
            {
                LblName.Content = Strings.Trim(numdoc.get_Fields("nombre recibi"));
                LblDni.Content = "DNI: " + Strings.Trim(numdoc.get_Fields("dni recibi"));
                LblFecha.Content = "Fecha y Hora: " + Strings.Trim(numdoc.get_Fields("fecha recibi")) + "  " + Strings.Trim(numdoc.get_Fields("hora recibi"));
                Lblobs.Content = Strings.Trim(numdoc.get_Fields("obs recibi"));
                firma = numdoc.get_Fields("firma");
            }
            numdoc.CloseDB();

            // A null signature field leaves ImgFirma empty.
            if (firma == null) return;
            // Any exception during decoding, such as a FormatException for invalid base64, is
            // caught and ignored, so the text still shows without a signature.
            try
            {
                if (firma.ToString().Trim().Length > 0)
                {
                    byte[] imageBytes = Convert.FromBase64String(firma);
                    BitmapImage bitmapImage = new BitmapImage();
                    // StreamSource must be set between BeginInit and EndInit.
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imageBytes);
                    bitmapImage.EndInit();
                    ImgFirma.Source = bitmapImage;
                }

            }
            catch
            {

            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }
    }
}
