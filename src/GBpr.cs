/*
 * Holds application-wide static state that any code can read and write: single-letter process
 * codes, each paired with an image path, plus the current document number, process type, filter
 * lists and flags.
 */
using System.Collections.Generic;

namespace RepartosNet
{
    class GBpr
    {


        public static string procesoEnReparto = "E";
        public static string imagenEnReparto = "/Imagenes/enreparto.png";


        public static string procesoCompletos = "C";
        public static string imagenCompletos= "/Imagenes/circuloazul.png";

        public static string procesoFinalizados = "F";
        public static string imagenFinalizados = "/Imagenes/circulofirmado.png";
        /// <summary>
        /// A second image kept alongside the plain one for the "F" code.
        /// </summary>
        public static string imagenFinalizadosErrorFirma = "/Imagenes/circulofirmadoconError.png";

        public static string procesosCerrados = "T";
        public static string imagenCerrados = "/Imagenes/candado.png";

        public static string NumeroDocReparto { get; set; }
        public static string TipoProcesoReparto { get; set; }

        public static bool LeerFinalizados { get; set; } = false;

        /// <summary>
        /// The field is public like its property, so both names reach one list, and assigning a new
        /// list leaves earlier-held references on the old one.
        /// </summary>
        public static List<string> _Filterdat = new List<string> {  };

        public static List<string> Filterdat
        {
            get { return _Filterdat; }
            set { _Filterdat = value; }
        }

        public static List<string> _Filtercomplete = new List<string> { };

        public static List<string> Filtercomplete
        {
            get { return _Filtercomplete; }
            set { _Filtercomplete = value; }
        }


        /// <summary>
        /// All three flags start false until a caller sets them.
        /// </summary>
        public static bool ActivSyncAPP = false;
        public static bool ActivSincroAPP = false;
        public static bool ActivREpartoValorado = false;

    }

}
