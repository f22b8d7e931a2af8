// SUSTITUTO (stand-in) de NSNFileControL, la librería COM del fabricante que abre las tablas del ERP,
// que aquí no se puede tener. Solo lleva lo que RepartosNet llama, y hace el trabajo de verdad sobre
// una tabla en texto plano que se puede leer y editar a mano:
//   campo|nombre|tipo|ancho     tipo C (texto), N (número), D (fecha dd/MM/yy) o R (texto largo, sin ancho)
//   indice|N|campo+campo        índice N para Filter("\N\valor")
//   datos                       a partir de aquí, un registro por línea, valores separados por '|'
// Los valores se guardan rellenos a su ancho (los textos a la derecha, los números a la izquierda);
// '\' escapa '|', '\' y los saltos de línea. El campo 0 está reservado; los de datos son 1..FieldCount-1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NSNFileControL
{
    public enum TypeFileVersion { INTRAY2017 }

    /// <summary>
    /// Estado de la tabla abierta y los métodos del marcador: C# reserva get_X/set_X para la
    /// propiedad X, así que get_BookMark/set_BookMark viven aquí y BookMark en NSFile.
    /// </summary>
    public class NSFileBase
    {
        protected class Campo
        {
            public string Nombre; public char Tipo; public int Ancho;
        }

        protected string Ruta;
        protected readonly List<string> Cabecera = new List<string>();
        protected readonly List<Campo> Campos = new List<Campo>();
        protected readonly Dictionary<int, int[]> Indices = new Dictionary<int, int[]>();
        protected List<string[]> Registros = new List<string[]>();
        /// <summary>Posiciones (desde 0) en Registros de los registros del filtro, en su orden.</summary>
        protected List<int> Seleccion = new List<int>();
        protected int Cursor;

        protected int Actual => Cursor < Seleccion.Count ? Seleccion[Cursor] : -1;

        /// <summary>Número de registro (desde 1) del registro actual.</summary>
        public int get_BookMark() => Actual + 1;

        public void set_BookMark(ref int marca)
        {
            Cursor = Seleccion.IndexOf(marca - 1);
            if (Cursor < 0) Cursor = Seleccion.Count;
        }
    }

    public class NSFile : NSFileBase
    {
        private string[] Buffer;
        private int BufferRegistro = -1;

        public NSFile() { }
        public NSFile(TypeFileVersion version) { }

        public int BookMark { get => get_BookMark(); set => set_BookMark(ref value); }
        public int RecordCount => Seleccion.Count;
        public int FieldCount => Campos.Count;
        public bool Eof => Cursor >= Seleccion.Count;
        public NSFields Fields => new NSFields(this);

        public bool OpenFile(string fichero, string directorio)
        {
            Ruta = fichero;
            Filter("");
            return true;
        }

        /// <summary>
        /// Relee el fichero y deja el cursor en el primer registro que cumple: "" = todos;
        /// "\N\valor" = clave del índice N igual a valor (sin blancos finales); si no, condiciones
        /// "campo op valor" unidas por " and ", con op =, =&gt;, &lt;=, &gt; o &lt;.
        /// </summary>
        public void Filter(string filtro)
        {
            Leer();
            filtro = filtro.Trim();
            Func<string[], bool> cumple = r => true;
            if (filtro.StartsWith("\\"))
            {
                int fin = filtro.IndexOf('\\', 1);
                int[] clave = Indices[int.Parse(filtro.Substring(1, fin - 1))];
                string valor = filtro.Substring(fin + 1).TrimEnd();
                cumple = r => string.Concat(clave.Select(c => r[c])).TrimEnd() == valor;
            }
            else if (filtro != "")
            {
                var condiciones = Regex.Split(filtro, " and ", RegexOptions.IgnoreCase).Select(Condicion).ToList();
                cumple = r => condiciones.All(c => c(r));
            }
            Seleccion = Enumerable.Range(0, Registros.Count).Where(i => cumple(Registros[i])).ToList();
            Cursor = 0;
        }

        /// <summary>Ordena el filtro actual por los valores unidos de "campo + campo + ...".</summary>
        public void Sort(string campos)
        {
            int[] orden = campos.Split('+').Select(c => Posicion(c)).ToArray();
            Seleccion = Seleccion.OrderBy(i => string.Concat(orden.Select(c => Registros[i][c])), StringComparer.Ordinal).ToList();
            Cursor = 0;
        }

        public void MoveFirst() => Cursor = 0;

        public void MoveNext()
        {
            if (Cursor < Seleccion.Count) Cursor++;
        }

        /// <summary>Valor del campo (nombre o posición) en el registro actual; "" sin registro actual.</summary>
        public string get_Fields(object campo)
        {
            int posicion = Posicion(campo);
            return Actual < 0 ? "" : Registros[Actual][posicion];
        }

        public int get_FieldType(short campo) => Campos[campo].Tipo;

        public void Edit()
        {
            BufferRegistro = Actual;
            Buffer = (string[])Registros[Actual].Clone();
        }

        public void AddNew()
        {
            BufferRegistro = -1;
            Buffer = Campos.Select((c, i) => Formatear(i, "")).ToArray();
        }

        public void set_Fields(object campo, object valor)
        {
            int posicion = Posicion(campo);
            Buffer[posicion] = Formatear(posicion, Convert.ToString(valor));
        }

        /// <summary>Graba el registro de Edit o AddNew, releyendo antes el fichero.</summary>
        public void Update()
        {
            Leer();
            if (BufferRegistro < 0) Registros.Add(Buffer); else Registros[BufferRegistro] = Buffer;
            Escribir();
            Buffer = null;
        }

        /// <summary>-1 borra todos los registros del filtro; n, el registro número n.</summary>
        public void Delete(int registro)
        {
            Leer();
            var borrar = new HashSet<int>(registro == -1 ? Seleccion : new List<int> { registro - 1 });
            Registros = Registros.Where((r, i) => !borrar.Contains(i)).ToList();
            Escribir();
            Seleccion = Seleccion.Where(i => !borrar.Contains(i)).Select(i => i - borrar.Count(b => b < i)).ToList();
            Cursor = Math.Min(Cursor, Seleccion.Count);
        }

        public void Delete(ref int registro) => Delete(registro);

        public void CloseDB()
        {
            Registros = new List<string[]>();
            Seleccion = new List<int>();
            Buffer = null;
        }

        private int Posicion(object campo)
        {
            if (!(campo is string nombre)) return Convert.ToInt32(campo);
            int posicion = Campos.FindIndex(c => c.Nombre.Equals(nombre.Trim(), StringComparison.OrdinalIgnoreCase));
            if (posicion < 1) throw new ArgumentException("Campo desconocido en " + Path.GetFileName(Ruta) + ": " + nombre);
            return posicion;
        }

        private string Formatear(int posicion, string valor)
        {
            Campo campo = Campos[posicion];
            valor = valor ?? "";
            if (campo.Tipo == 'R') return valor;
            if (campo.Tipo == 'N') valor = valor.Trim().PadLeft(campo.Ancho);
            return valor.PadRight(campo.Ancho).Substring(0, campo.Ancho);
        }

        /// <summary>"campo op valor": el campo se reconoce por su nombre declarado (puede tener espacios).</summary>
        private Func<string[], bool> Condicion(string texto)
        {
            foreach (int posicion in Enumerable.Range(1, Campos.Count - 1).OrderByDescending(i => Campos[i].Nombre.Length))
            {
                if (!texto.StartsWith(Campos[posicion].Nombre, StringComparison.OrdinalIgnoreCase)) continue;
                string resto = texto.Substring(Campos[posicion].Nombre.Length).TrimStart();
                string op = new[] { "=>", "<=", "=", ">", "<" }.FirstOrDefault(resto.StartsWith);
                if (op == null) continue;
                string valor = resto.Substring(op.Length).Trim().Trim('\'', '"');
                return r =>
                {
                    int c = Comparar(Campos[posicion].Tipo, r[posicion].Trim(), valor);
                    return op == "=" ? c == 0 : op == "=>" ? c >= 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c < 0;
                };
            }
            throw new ArgumentException("Campo desconocido en el filtro de " + Path.GetFileName(Ruta) + ": " + texto);
        }

        private static int Comparar(char tipo, string a, string b)
        {
            string[] formatos = { "dd/MM/yy", "dd/MM/yyyy" };
            if (tipo == 'D'
                && DateTime.TryParseExact(a, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fa)
                && DateTime.TryParseExact(b, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fb))
                return fa.CompareTo(fb);
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal na)
                && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal nb))
                return na.CompareTo(nb);
            return string.CompareOrdinal(a, b);
        }

        private void Leer()
        {
            Cabecera.Clear(); Campos.Clear(); Indices.Clear();
            Campos.Add(new Campo { Nombre = "", Tipo = 'C' });
            Registros = new List<string[]>();
            bool datos = false;
            foreach (string linea in File.ReadAllLines(Ruta))
            {
                if (datos)
                {
                    if (linea.Length == 0) continue;
                    List<string> valores = Partir(linea);
                    Registros.Add(Campos.Select((c, i) => Formatear(i, i == 0 || i > valores.Count ? "" : valores[i - 1])).ToArray());
                    continue;
                }
                Cabecera.Add(linea);
                string[] partes = linea.Split('|');
                switch (partes[0].Trim().ToLowerInvariant())
                {
                    case "campo":
                        Campos.Add(new Campo { Nombre = partes[1].Trim(), Tipo = char.ToUpperInvariant(partes[2].Trim()[0]), Ancho = partes.Length > 3 ? int.Parse(partes[3]) : 0 });
                        break;
                    case "indice":
                        Indices[int.Parse(partes[1])] = partes[2].Split('+').Select(c => Posicion(c)).ToArray();
                        break;
                    case "datos":
                        datos = true;
                        break;
                }
            }
        }

        private void Escribir()
        {
            var lineas = new List<string>(Cabecera);
            foreach (string[] registro in Registros)
            {
                lineas.Add(string.Join("|", registro.Skip(1).Select(v => v.Replace("\\", "\\\\").Replace("|", "\\|").Replace("\r", "\\r").Replace("\n", "\\n"))));
            }
            File.WriteAllLines(Ruta, lineas);
        }

        private static List<string> Partir(string linea)
        {
            var valores = new List<string>();
            var valor = new StringBuilder();
            for (int i = 0; i < linea.Length; i++)
            {
                char c = linea[i];
                if (c == '|') { valores.Add(valor.ToString()); valor.Clear(); continue; }
                if (c == '\\' && i + 1 < linea.Length)
                {
                    c = linea[++i];
                    if (c == 'n') c = '\n'; else if (c == 'r') c = '\r';
                }
                valor.Append(c);
            }
            valores.Add(valor.ToString());
            return valores;
        }
    }

    /// <summary>Acceso fichero.Fields["campo"] al valor del registro actual.</summary>
    public class NSFields
    {
        private readonly NSFile Fichero;
        public NSFields(NSFile fichero) { Fichero = fichero; }
        public string this[object campo] => Fichero.get_Fields(campo);
    }
}
