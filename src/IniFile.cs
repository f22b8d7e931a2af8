using System;
using System.IO;

namespace RepartosNet
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an .ini file. Section and key names
    /// ignore case, as in Windows .ini files.
    /// </summary>
    internal class IniFile
    {
        private readonly string Path;

        public IniFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Returns the trimmed value, or "" when the file, the section or the key is absent.
        /// </summary>
        public string Read(string section, string key)
        {
            if (!File.Exists(Path)) { return ""; }
            string seccion = "";
            foreach (string linea in File.ReadAllLines(Path))
            {
                string texto = linea.Trim();
                if (texto.StartsWith("[") && texto.EndsWith("]"))
                {
                    seccion = texto.Substring(1, texto.Length - 2).Trim();
                    continue;
                }
                int igual = texto.IndexOf('=');
                if (igual > 0 && seccion.Equals(section, StringComparison.OrdinalIgnoreCase)
                    && texto.Substring(0, igual).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return texto.Substring(igual + 1).Trim();
                }
            }
            return "";
        }
    }
}
