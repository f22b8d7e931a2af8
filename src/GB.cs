/*
 * Holds process-wide static settings and two file-picking helpers. Direc and Comun are read by the
 * assignment window to build data-file paths, and the other values are plain shared slots. Both
 * helpers open a modal dialog and return the chosen path as text.
 */
using System;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace RepartosNet
{
    internal class GB
    {
        public static string MsgError { get; set; }
        public static string MsgError2 { get; set; }
        public static int MsgAnswer { get; set; }
        public static string LicenciaZalterio { get; set; }

        public static string DBformat = ".nsd";
        /// <summary>
        /// The backing fields are public, so writing _direc or Direc has the same effect; each
        /// string field starts as an empty string, not null.
        /// </summary>
        public static string _direc = String.Empty;
        public static string Direc
        {
            get { return _direc; }
            set { _direc = value; }
        }


        public static string _comun = String.Empty;

        public static string Comun
        {
            get { return _comun; }

            set { _comun = value; }
        }
        public static string _direx = String.Empty;

        public static string Direx
        {
            get { return _direx; }
            set { _direx = value; }
        }

        public static string _namem = String.Empty;

        public static string Namem
        {
            get { return _namem; }
            set { _namem = value; }
        }
        public static int _doit = 0;

        public static int Doit
        {
            get { return _doit; }
            set { _doit = value; }
        }

        //funciones
        public static string SetBuscarCarpeta()
        {
            FolderBrowserDialog fbox = new FolderBrowserDialog();
            // The dialog result isn't checked, so the path is returned whether the user accepts or
            // cancels.
            fbox.ShowDialog();
            return fbox.SelectedPath;

        }
        public static string SetBuscarFicheros(string extFile = "Todos los Ficheros (*.*)|*.*")
        {
            string path = "";
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = extFile;
            fileDialog.Title = "Zalterio-Selección";
            fileDialog.FileName = "Seleccione el fichero";

            // Only OK yields a path; Cancel or closing the dialog returns an empty string.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = fileDialog.FileName;
            }
            else { path = ""; }
            return path;

        }
    }
}
