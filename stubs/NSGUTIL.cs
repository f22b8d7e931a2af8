// SUSTITUTO (stand-in) de NSGUTIL, la librería COM de utilidades del fabricante, que aquí no se puede
// tener. Solo lleva lo que RepartosNet llama: la empresa instalada, leída de los ajustes de App.config
// (empresa, datos, comun, nombre), y la búsqueda de un concepto en un fichero de texto (zona.con).
using System;
using System.Configuration;
using System.IO;

namespace NSGUTIL
{
    public class Util
    {
        /// <summary>
        /// Empresa, carpeta de datos (relativa a la carpeta del programa), sufijo de las tablas y
        /// nombre de la empresa; direccionEx es la carpeta del programa.
        /// </summary>
        public void LocalizaEMpresa(ref short empresa, ref string direccion, ref string direccionEx, ref string comun, ref string nombre)
        {
            var ajustes = ConfigurationManager.AppSettings;
            direccionEx = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            direccion = Path.GetFullPath(Path.Combine(direccionEx, ajustes["datos"])).TrimEnd('\\', '/');
            empresa = short.Parse(ajustes["empresa"]);
            comun = ajustes["comun"];
            nombre = ajustes["nombre"];
        }

        /// <summary>
        /// Busca en el fichero la línea cuyos primeros "longitud" caracteres son el código; deja el
        /// resto, sin blancos, en linea y lo devuelve ("" si no hay).
        /// </summary>
        public string OpenConceptos(string fichero, string codigo, int longitud, bool opcion4, ref string linea, bool opcion6, string opcion7, bool opcion8, bool opcion9)
        {
            linea = "";
            if (!File.Exists(fichero)) return linea;
            foreach (string texto in File.ReadAllLines(fichero))
            {
                if (texto.Length >= longitud && texto.Substring(0, longitud) == codigo)
                {
                    linea = texto.Substring(longitud).Trim();
                    break;
                }
            }
            return linea;
        }
    }
}
