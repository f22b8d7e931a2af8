// SUSTITUTO (stand-in) de LnKUtil12, la librería COM del fabricante con las listas de búsqueda, que
// aquí no se puede tener. VisualizaAV muestra una lista modal con los registros de la tabla y devuelve
// el marcador (número de registro) del elegido, o 0 si se cancela.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NSNFileControL;

namespace LnKUtil12
{
    public class Util12
    {
        /// <summary>
        /// campos: los campos a mostrar separados por '|', antes de las opciones "nombre=valor"
        /// (por ejemplo "codigo|nombre|formabusqueda=2").
        /// </summary>
        public int VisualizaAV(string directorio, string tabla, string comun, string campos, int forma = 2, string opcion6 = "", string opcion7 = "")
        {
            string[] nombres = campos.Split('|').TakeWhile(c => !c.Contains("=")).ToArray();
            var fichero = new NSFile();
            fichero.OpenFile(directorio + "\\" + tabla + comun + ".nsd", directorio);
            var lista = new ListBox();
            var marcas = new List<int>();
            while (!fichero.Eof)
            {
                lista.Items.Add(string.Join("   ", nombres.Select(n => fichero.get_Fields(n).Trim())));
                marcas.Add(fichero.get_BookMark());
                fichero.MoveNext();
            }
            fichero.CloseDB();

            int elegido = 0;
            var ventana = new Window { Title = tabla, Width = 480, Height = 400, Content = lista, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            void Aceptar()
            {
                if (lista.SelectedIndex < 0) return;
                elegido = marcas[lista.SelectedIndex];
                ventana.Close();
            }
            lista.MouseDoubleClick += (s, e) => Aceptar();
            ventana.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Return) Aceptar();
                if (e.Key == Key.Escape) ventana.Close();
            };
            ventana.ShowDialog();
            return elegido;
        }
    }
}
