namespace RepartosNet;

using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FontAwesome.WPF;
using MahApps.Metro.IconPacks;
using MySql.Data.MySqlClient;
using Microsoft.VisualBasic;
using NSNFileControL;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

public partial class ViewSign : Window, System.Windows.Markup.IComponentConnector
{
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
		string sz = GBbas.SetBuscarFicheros("Ficheros Imagen(*.jpg;*.png|*.jpg;*.png");
		// Cancelling the file dialog leaves the current image and the Save button unchanged.
		if (string.IsNullOrEmpty(sz)) {
			return;
		}
		BotSaveSign.Visibility = Visibility.Visible;
		BitmapImage bitmapImage = new BitmapImage();
		bitmapImage.BeginInit();
		bitmapImage.UriSource = new Uri(sz, UriKind.RelativeOrAbsolute);
		bitmapImage.EndInit();
		ImgFirma.Source = bitmapImage;
		ImgFirma.Stretch = Stretch.Uniform;
	}

	private void SetGrabarDatosFirma()
	{
		BitmapImage bitmapImage = new BitmapImage();
		string text = "";
		// The signature is re-encoded as BMP before Base64, so the stored field holds BMP bytes
		// whether the picked file was JPG or PNG.
		BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
		if (ImgFirma.Source != null) {
			byte[] array = ImageSourceToBytes(bmpBitmapEncoder, ImgFirma.Source);
			text = System.Convert.ToBase64String(array);
		}
		NSFile nSFile = new NSFile();
		// NameTablaFound is set only by BuscarFirma during Initialized, so saving writes to the
		// same table the record was read from.
		string text2 = GB.Direc + "\\" + NameTablaFound + GB.Comun + GB.DBformat;
		string text3 = GB.Direc;
		nSFile.OpenFile(ref text2, ref text3);
		nSFile.Filter("\\2\\" + GBpr.NumeroDocReparto);
		// With no matching record nothing is written: the user is told so, and the data stays
		// on screen to be saved again.
		if (nSFile.RecordCount > 0) {
			nSFile.Edit();
			object fieldName = "nombre recibi";
			object fieldValue = clName.Text.Trim();
			nSFile.set_Fields(ref fieldName, ref fieldValue);
			fieldName = "dni recibi";
			fieldValue = clDNI.Text.Trim();
			nSFile.set_Fields(ref fieldName, ref fieldValue);
			fieldName = "obs recibi";
			fieldValue = clNotas.Text.Trim();
			nSFile.set_Fields(ref fieldName, ref fieldValue);
			fieldName = "firma";
			fieldValue = text;
			nSFile.set_Fields(ref fieldName, ref fieldValue);
			nSFile.Update();
		} else {
			nSFile.CloseDB();
			MessageBox.Show("No se ha encontrado el reparto " + GBpr.NumeroDocReparto + ". No se ha grabado.", "Nota", MessageBoxButton.OK, MessageBoxImage.Hand);
			return;
		}
		nSFile.CloseDB();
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
		if (GBpr.TipoProcesoReparto.Equals("T")) 
		{
			NameTablaFound = "repaf";
		} 
		else {
			NameTablaFound = "repa2";
		}
		NSFile nSFile = new NSFile();
		string text2 = GB.Direc + "\\" + NameTablaFound + GB.Comun + GB.DBformat;
		string text3 = GB.Direc;
		nSFile.OpenFile(ref text2, ref text3);
		nSFile.Filter("\\2\\" + GBpr.NumeroDocReparto);
		nSFile.MoveFirst();
		string text = "";
		if (nSFile.RecordCount > 0) {
			object fieldName = "nombre recibi";
			clName.Text = Strings.Trim(nSFile.get_Fields(ref fieldName));
			fieldName = "dni recibi";
			clDNI.Text = Strings.Trim(nSFile.get_Fields(ref fieldName));
			fieldName = "fecha recibi";
			// Date and time share one box separated by two spaces, e.g. "date  time".
			dynamic fecha = Strings.Trim(nSFile.get_Fields(ref fieldName)) + "  ";
			fieldName = "hora recibi";
			clFecha.Text = fecha + Strings.Trim(nSFile.get_Fields(ref fieldName));
			fieldName = "obs recibi";
			clNotas.Text = Strings.Trim(nSFile.get_Fields(ref fieldName));
			// Fields are locked only when a record exists; otherwise they stay editable.
			clFecha.IsEnabled = false;
			clName.IsEnabled = false;
			clDNI.IsEnabled = false;
			clNotas.IsEnabled = false;
			clFecha.Opacity = 0.5;
			clName.Opacity = 0.5;
			clDNI.Opacity = 0.5;
			clNotas.Opacity = 0.5;
			fieldName = "firma";
			text = nSFile.get_Fields(ref fieldName);
		}
		nSFile.CloseDB();
		// Text stays empty when no record matched, and the length check below then skips decoding.
		if ((text == null)) {
			return;
		}
		try {
			if (text.Trim().Length > 0) {
				byte[] buffer = System.Convert.FromBase64String(text);
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				// The stream is decoded here; if the stored Base64 is malformed or not an image,
				// the catch below leaves the signature area blank without reporting it.
				bitmapImage.StreamSource = new MemoryStream(buffer);
				bitmapImage.EndInit();
				ImgFirma.Source = bitmapImage;
			}
		} catch {
		}
	}

	public byte[] ImageSourceToBytes(BitmapEncoder encoder, ImageSource imageSource)
	{
		byte[] result = null;
		BitmapSource bitmapSource = imageSource as BitmapSource;
		if (bitmapSource != null) {
			// Frames accumulate on the encoder, so each call needs a new encoder or the output
			// gains extra frames.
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
		// Buttons are matched by their lowercased x:Name, so renaming one in the XAML silently
		// disconnects it.
		switch (button.Name.ToLower()) {
			case "botnewsign":
				string text = GB.SetBuscarFicheros("Imagen, Firma o Foto|*.jpg;*.png;*.gif");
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

	private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == System.Windows.Input.Key.Escape) {
			Close();
		}
	}
}
