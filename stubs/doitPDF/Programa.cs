// SUSTITUTO (stand-in) de doitPDF.exe, la herramienta del fabricante que genera el PDF firmado de un
// reparto, que aquí no se puede tener. Argumento: "grabarsignreparto|modelo|carpeta|documento" ('%' en
// la carpeta = blanco); escribe carpeta\documento.pdf, una página que nombra el documento y el modelo.
// Es un programa de Windows con bucle de mensajes, porque quien lo llama espera con WaitForInputIdle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

static class Programa
{
    [STAThread]
    static void Main(string[] args)
    {
        string[] partes = string.Join(" ", args).Split('|');
        void Generar(object sender, EventArgs e)
        {
            Application.Idle -= Generar;
            if (partes.Length >= 4 && partes[0] == "grabarsignreparto")
            {
                string fichero = Path.Combine(partes[2].Replace('%', ' '), partes[3] + ".pdf");
                File.WriteAllBytes(fichero, Pdf("Documento " + partes[3] + "   Modelo " + partes[1]));
            }
            Application.ExitThread();
        }
        Application.Idle += Generar;
        Application.Run();
    }

    /// <summary>PDF de una página A4 con una línea de texto en Helvetica.</summary>
    static byte[] Pdf(string texto)
    {
        texto = texto.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        string contenido = "BT /F1 14 Tf 72 770 Td (" + texto + ") Tj ET";
        string[] objetos =
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            "<< /Length " + contenido.Length + " >>\nstream\n" + contenido + "\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var posiciones = new List<int>();
        for (int i = 0; i < objetos.Length; i++)
        {
            posiciones.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f\r\n");
        foreach (int posicion in posiciones) pdf.Append(posicion.ToString("D10")).Append(" 00000 n\r\n");
        pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        return Encoding.GetEncoding(1252).GetBytes(pdf.ToString());
    }
}
