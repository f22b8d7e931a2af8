/*
 * Shows and edits the recipient details and signature image stored for one delivery document. On
 * initialization BuscarFirma picks a table from the process type, reads the record for the current
 * document number into locked, dimmed fields, and decodes its Base64 signature into ImgFirma. The
 * edit buttons either unlock the fields or load an image file, and both reveal the save button.
 * Saving re-encodes the shown image, writes everything back, then locks the fields again.
 * NameTablaFound is set only by BuscarFirma, so saving depends on that load having run first.
 */
namespace RepartosNet;

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.VisualBasic;
using NSNFileControL;

public partial class ViewSign : Window
{
	/// <summary>
	/// Holds the table name chosen in BuscarFirma, so the save writes to the same table the data
	/// was read from.
	/// </summary>
	private string NameTablaFound { get; set; }

	private bool modifFirma { get; set; } = false;

	public ViewSign()
	{
		InitializeComponent();
	}

	private void Window_Initialized(object sender, EventArgs e)
	{
		BuscarFirma();
	}

	private void SetEditarDatosFirma()
	{
		BotSaveSign.Visibility = Visibility.Visible;
		clFecha.IsEnabled = true;
		clName.IsEnabled = true;
		clDNI.IsEnabled = true;
		clNotas.IsEnabled = true;
		clFecha.Opacity = 1.0;
		clName.Opacity = 1.0;
		clDNI.Opacity = 1.0;
		clNotas.Opacity = 1.0;
	}

	private void SetEditarFirma()
	{
		// An empty or null path, as from a cancelled dialog, leaves the image and the save button
		// unchanged.
		string ruta = GBbas.SetBuscarFicheros("Ficheros Imagen(*.jpg;*.png|*.jpg;*.png");
		if (string.IsNullOrEmpty(ruta)) {
			return;
		}
		BotSaveSign.Visibility = Visibility.Visible;
		BitmapImage bitmapImage = new BitmapImage();
		bitmapImage.BeginInit();
		bitmapImage.UriSource = new Uri(ruta, UriKind.RelativeOrAbsolute);
		bitmapImage.EndInit();
		ImgFirma.Source = bitmapImage;
		// Uniform scaling keeps the aspect ratio of the loaded image inside the control.
		ImgFirma.Stretch = Stretch.Uniform;
	}

	private void SetGrabarDatosFirma()
	{
		string firma = "";
		// The image is re-encoded as BMP whatever its source format, so a loaded JPG or PNG is
		// stored as Base64 BMP bytes. With no image the signature field is written as an empty
		// string.
		BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
		if (ImgFirma.Source != null) {
			byte[] array = ImageSourceToBytes(bmpBitmapEncoder, ImgFirma.Source);
			firma = System.Convert.ToBase64String(array);
		}
		NSFile fichero = new NSFile();
		fichero.OpenFile(GB.Direc + "\\" + NameTablaFound + GB.Comun + GB.DBformat, GB.Direc);
		fichero.Filter("\\2\\" + GBpr.NumeroDocReparto);
		// With no matching record nothing is written: the user is told so, and the data stays
		// on screen to be saved again.
		if (fichero.RecordCount > 0) {
			fichero.Edit();
			fichero.set_Fields("nombre recibi", clName.Text.Trim());
			fichero.set_Fields("dni recibi", clDNI.Text.Trim());
			fichero.set_Fields("obs recibi", clNotas.Text.Trim());
			fichero.set_Fields("firma", firma);
			fichero.Update();
		} else {
			fichero.CloseDB();
			MessageBox.Show("No se ha encontrado el reparto " + GBpr.NumeroDocReparto + ". No se ha grabado.", "Nota", MessageBoxButton.OK, MessageBoxImage.Hand);
			return;
		}
		fichero.CloseDB();
		// After a successful write, the fields return to the same locked, half-transparent state
		// that BuscarFirma sets.
		BotSaveSign.Visibility = Visibility.Collapsed;
		MessageBox.Show("Firma y Edición corregida", "Nota", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		clFecha.IsEnabled = false;
		clName.IsEnabled = false;
		clDNI.IsEnabled = false;
		clNotas.IsEnabled = false;
		clFecha.Opacity = 0.5;
		clName.Opacity = 0.5;
		clDNI.Opacity = 0.5;
		clNotas.Opacity = 0.5;
	}

	private void BuscarFirma()
	{
		// Equals is case-sensitive, so only an exact "T" selects repaf and every other value
		// selects repa2.
		if (GBpr.TipoProcesoReparto.Equals("T")) 
		{
			NameTablaFound = "repaf";
		} 
		else {
			NameTablaFound = "repa2";
		}
		NSFile fichero = new NSFile();
		fichero.OpenFile(GB.Direc + "\\" + NameTablaFound + GB.Comun + GB.DBformat, GB.Direc);
		fichero.Filter("\\2\\" + GBpr.NumeroDocReparto);
		fichero.MoveFirst();
		string firma = "";
		if (fichero.RecordCount > 0) {
			clName.Text = Strings.Trim(fichero.get_Fields("nombre recibi"));
			clDNI.Text = Strings.Trim(fichero.get_Fields("dni recibi"));
			// The date and the hour are trimmed and joined with two spaces into one display field.
			string fecha = Strings.Trim(fichero.get_Fields("fecha recibi")) + "  ";
			clFecha.Text = fecha + Strings.Trim(fichero.get_Fields("hora recibi"));
			clNotas.Text = Strings.Trim(fichero.get_Fields("obs recibi"));
			clFecha.IsEnabled = false;
			clName.IsEnabled = false;
			clDNI.IsEnabled = false;
			clNotas.IsEnabled = false;
			clFecha.Opacity = 0.5;
			clName.Opacity = 0.5;
			clDNI.Opacity = 0.5;
			clNotas.Opacity = 0.5;
			firma = fichero.get_Fields("firma");
		}
		fichero.CloseDB();
		// The signature stays empty when no record matched, and the length check below then skips
		// decoding.
		if ((firma == null)) {
			return;
		}
		// A bad Base64 string or bytes that cannot be decoded as an image are swallowed, and
		// ImgFirma keeps whatever it showed before.
		try {
			if (firma.Trim().Length > 0) {
				byte[] buffer = System.Convert.FromBase64String(firma);
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = new MemoryStream(buffer);
				bitmapImage.EndInit();
				ImgFirma.Source = bitmapImage;
			}
		} catch {
		}
	}

	/// <summary>
	/// Returns null when the source is not a BitmapSource. Otherwise it adds one frame to the given
	/// encoder and saves it. An encoder can be saved only once, so each call needs a fresh encoder.
	/// </summary>
	public byte[] ImageSourceToBytes(BitmapEncoder encoder, ImageSource imageSource)
	{
		byte[] result = null;
		BitmapSource bitmapSource = imageSource as BitmapSource;
		if (bitmapSource != null) {
			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			using var memoryStream = new MemoryStream();
			encoder.Save(memoryStream);
			result = memoryStream.ToArray();
		}
		return result;
	}

	private void Bot_Click(object sender, RoutedEventArgs e)
	{
		Button button = (Button)sender;
		// Lower-casing the control name lets the cases match regardless of the capitalization used
		// in the markup.
		switch (button.Name.ToLower()) {
			case "botnewsign":
				GB.SetBuscarFicheros("Imagen, Firma o Foto|*.jpg;*.png;*.gif");
				break;
			case "botsavesign":
				SetGrabarDatosFirma();
				break;
			case "botcancelar":
				Close();
				break;
			case "botedit":
				SetEditarDatosFirma();
				break;
			case "boteditsign":
				SetEditarFirma();
				break;
		}
	}

	/// <summary>
	/// The preview event tunnels down before child controls handle the key, so Escape closes the
	/// window even while a text box has focus.
	/// </summary>
	private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == System.Windows.Input.Key.Escape) {
			Close();
		}
	}
}
