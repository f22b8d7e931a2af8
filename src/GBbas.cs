using System;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace RepartosNet
{
    internal class GBbas
    {
       /// <summary>
       /// Builds a 10-character code: "43", zeros, then the digits with the dots removed. For
       /// example "12.345" becomes "12345", then "4300012345". A full 10-character code is kept as
       /// it is. Otherwise the input must have at most 8 characters after the dots go, or PadLeft
       /// gets a negative width and throws.
       /// </summary>
       public static string Rellena_CodigoCliente(string datoscliente)
        {
            if (datoscliente == null) { return ""; }
            if (datoscliente.Length == 10) { return datoscliente; }
            datoscliente = Strings.Replace(datoscliente, ".", "");
            if (datoscliente == null) { return ""; }
            if (datoscliente.Length > 0)
            {
                char oRepx = '0';
                string datoscliente_out = "";
                datoscliente_out = ("43" + datoscliente_out.PadLeft(8 - datoscliente.Length, oRepx)) + datoscliente;
                return datoscliente_out;
            }
            return datoscliente;
        }

        //funciones
        public static string SetBuscarCarpeta()
        {
            // Returns SelectedPath whichever button closes the dialog. With no preset path, a
            // cancel gives an empty string.
            FolderBrowserDialog fbox = new FolderBrowserDialog();
            fbox.ShowDialog();
            return fbox.SelectedPath;

        }
        /// <summary>
        /// extFile uses the Windows Forms "label|pattern" filter syntax. Cancel returns an empty
        /// string.
        /// </summary>
        public static string SetBuscarFicheros(string extFile = "Todos los Ficheros (*.*)|*.*")
        {
            string path = "";
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = extFile;
            fileDialog.Title = "Zalterio-Selección";
            fileDialog.FileName = "Seleccione el fichero";

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = fileDialog.FileName;
            }
            else { path = ""; }
            return path;

        }
    }
}
