/*
 * Emails generated PDF documents for delivery records that have not been mailed yet, using the
 * company's SMTP settings. Pasar_EMAILS opens six data files through the same COM class and reads
 * the sender, server and message settings from the one filtered on the company. It then walks the
 * delivery rows with proceso 'F' and an empty email mark, collects each customer's recipients and
 * chooses a document model. An external doitPDF.exe writes the PDF into FoldertosavePDF. The PDF
 * is mailed, the row is marked, and the folder is emptied so that the next delivery finds only its
 * own file.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using Microsoft.VisualBasic;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para TramitarReparto.xaml
    /// </summary>
    public partial class TramitarReparto : System.Windows.Controls.Page

    {

        public void Pasar_EMAILS()
        {
            Type NSType;
            object objNSFile;

            // objNSFile is created from the same CLSID as the five objects below. Each object
            // opens its own file, so every table keeps its own filter and cursor.
            NSType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08"));
            objNSFile = Activator.CreateInstance(NSType);

            NSNFileControL.NSFile rsltd = (NSNFileControL.NSFile)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));

            NSNFileControL.NSFile rsltc = (NSNFileControL.NSFile)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));

            NSNFileControL.NSFile rsltn = (NSNFileControL.NSFile)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));

            NSNFileControL.NSFile rsltco = (NSNFileControL.NSFile)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));

            NSNFileControL.NSFile rsltpp = (NSNFileControL.NSFile)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));


            // The casts only rename the objects. rs is objNSFile, nsa is rsltd, nse0 is rsltpp,
            // nsc is rsltn, nsy is rsltco and nsz is rsltc, so a Filter or CloseDB on either name
            // acts on the same open file.
            NSNFileControL.NSFile rs = ((NSNFileControL.NSFile)(objNSFile));

            ((NSNFileControL._NSFile)(rs)).OpenFile(GB.Direc + @"\ges10" + GB.Comun + GB.DBformat, GB.Direc);
            NSNFileControL.NSFile nsa = ((NSNFileControL.NSFile)(rsltd));
            ((NSNFileControL._NSFile)(nsa)).OpenFile(GB.Direc + @"\repcl" + GB.Comun + GB.DBformat, GB.Direc);
            NSNFileControL.NSFile nse0 = ((NSNFileControL.NSFile)(rsltpp));
            ((NSNFileControL._NSFile)(nse0)).OpenFile(GB.Direc + @"\repem" + GB.Comun + GB.DBformat, GB.Direc);
            NSNFileControL.NSFile nsc = ((NSNFileControL.NSFile)(rsltn));
            ((NSNFileControL._NSFile)(nsc)).OpenFile(GB.Direc + @"\repa2" + GB.Comun + GB.DBformat, GB.Direc);
            NSNFileControL.NSFile nsy = ((NSNFileControL.NSFile)(rsltco));
            ((NSNFileControL._NSFile)(nsy)).OpenFile(GB.Direc + @"\ppagv" + GB.Comun + GB.DBformat, GB.Direc);
            NSNFileControL.NSFile nsz = ((NSNFileControL.NSFile)(rsltc));
            ((NSNFileControL._NSFile)(nsz)).OpenFile(GB.Direc + @"\cltfn" + GB.Comun + GB.DBformat, GB.Direc);
            Boolean sw_pdf = false;
            String modelofradirecta = "", modelofraalbaran = "", mensajefra = "", fromemail = "", host = "", ssl = "", puerto = "", usuario = "", contraseña = "", asunto = "", cuerpo = "";
            // Only the first row matching the company is read. Without a row no email can be
            // built, so the method closes all six files and returns before touching any delivery.
            rsltpp.Filter("empresa = " + GB.Comun);
            if (rsltpp.RecordCount > 0)
            {
                fromemail = Convert.ToString(rsltpp.get_Fields("email")).Trim();
                usuario = Convert.ToString(rsltpp.get_Fields("usuario")).Trim();
                host = Convert.ToString(rsltpp.get_Fields("host")).Trim();
                puerto = Convert.ToString(rsltpp.get_Fields("puerto")).Trim();
                ssl = Convert.ToString(rsltpp.get_Fields("ssl")).Trim();
                asunto = Convert.ToString(rsltpp.get_Fields("asunto")).Trim();
                cuerpo = Convert.ToString(rsltpp.get_Fields("cuerpo")).Trim();
                string claveemail = Convert.ToString(rsltpp.get_Fields("clave")).Trim();
                // The stored clave goes through ConvertToPassword with false before it becomes the
                // SMTP credential.
                contraseña = ConvertToPassword(claveemail, false);
                try
                {
                    // cuerpo holds the path of the file with the message body, not the body text.
                    // If the file cannot be read, the catch leaves mensajefra empty and mails are
                    // still sent with an empty body.
                    using var oEmail = new System.IO.StreamReader(cuerpo, Encoding.Default, false);
                    mensajefra = "";
                    mensajefra = oEmail.ReadToEnd();
                }
                catch
                {
                }
            }
            else
            {
                rs.CloseDB();
                rsltd.CloseDB();
                nse0.CloseDB();
                nsc.CloseDB();
                nsy.CloseDB();
                nsz.CloseDB();
                System.Windows.MessageBox.Show("NO SE PUEDEN ENVIAR EMAILS SIN CONFIGURAR. ACUDA A LA OPCIÓN CONFIGURACION Y PARAMETRICE SU EMAIL DE SALIDA");
                return;
            }
            // The loop visits every delivery with proceso 'F', but only rows whose "marca email"
            // is empty are processed. Marked rows are skipped by the check below, so running the
            // method again does not resend them.
            nsc.Filter("proceso = 'F'");
            nsc.MoveFirst();
            while (nsc.Eof == false)
            {
                string toemail = "", tipo = "", documentoe = "";
                // Reset for each delivery, so a customer without a repcl row is not mailed with
                // the decision and models of the delivery before it.
                sw_pdf = false; modelofradirecta = ""; modelofraalbaran = "";
                string envioemail_ = Convert.ToString(nsc.get_Fields("marca email")).Trim();
                string tipo_ = Convert.ToString(nsc.get_Fields("tipo")).Trim();
                string documento_ = Convert.ToString(nsc.get_Fields("documento")).Trim();
                if (string.IsNullOrEmpty(envioemail_))
                {
                    string codcliente = Convert.ToString(nsc.get_Fields("cuenta cliente")).Trim();
                    // Without a repcl row sw_pdf stays false, so no PDF or email is produced for
                    // that delivery.
                    nsa.Filter("codigo cliente = " + codcliente);
                    if (nsa.RecordCount > 0)
                    {
                        // Only an explicit "n" turns the PDF off. Any other value, including
                        // blank, turns it on.
                        string enviopdf = Convert.ToString(nsa.get_Fields("pdf automatico")).Trim();
                        if (enviopdf.ToLower() == "n")
                        {
                            sw_pdf = false;
                        }
                        else
                        {
                            string formafrapdf = Convert.ToString(nsa.get_Fields("firma fradirecta")).Trim();
                            string formaalbpdf = Convert.ToString(nsa.get_Fields("firma fraalbaran")).Trim();
                            modelofradirecta = Convert.ToString(nsa.get_Fields("modelo fradirecta")).Trim();
                            modelofraalbaran = Convert.ToString(nsa.get_Fields("modelo fraalbaran")).Trim();
                            sw_pdf = true;
                        }
                    }
                    nsz.Filter("codigo = " + codcliente);
                    nsz.MoveFirst();
                    while (nsz.Eof == false)
                    {
                        string tipocontacto = Convert.ToString(nsz.get_Fields("tipo")).Trim();
                        // Only contacts of type "email" whose department contains "reparto", in
                        // any letter case, become recipients. Several are joined with "; ".
                        if (tipocontacto.Equals("email"))
                        {
                            string dpto = Convert.ToString(nsz.get_Fields("departamento")).Trim();
                            dpto = dpto.ToLower();
                            string puntoycoma = ";";
                            if (dpto.Contains("reparto"))
                            {
                                if (string.IsNullOrEmpty(toemail))
                                {
                                    puntoycoma = "";
                                }
                                else
                                {
                                    puntoycoma = "; ";
                                }
                                toemail = toemail + puntoycoma + Convert.ToString(nsz.get_Fields("EMAIL TFNO ETC")).Trim();
                            }
                        }
                        nsz.MoveNext();
                    }

                    // The address in ges10 is used only when no contact qualified. It may itself
                    // hold several addresses separated by ";".
                    if (string.IsNullOrEmpty(toemail))
                    {
                        rs.Filter("codigo = " + codcliente);
                        if (rs.RecordCount > 0)
                        {
                            toemail = Convert.ToString(rs.get_Fields("email")).Trim();
                        }
                    }
                    toemail = toemail.Replace(" ", "");
                    toemail = toemail.Replace(";", "; ");
                    if (string.IsNullOrEmpty(toemail))
                    {
                        sw_pdf = false;
                    }
                    // The model is chosen in priority order. modelo fraalbaran applies when ppagv
                    // has a row for this tipo and factura. Otherwise modelo fradirecta applies
                    // when tipo is F or G. Otherwise "01" is used. For example, tipo G with no
                    // ppagv row and modelo fradirecta "03" gives "03".
                    if (sw_pdf)
                    {
                        if (!string.IsNullOrEmpty(modelofraalbaran))
                        {
                            nsy.Filter("tipo = " + tipo_ + " and factura = " + documento_);
                            if (nsy.RecordCount > 0)
                            {
                                tipo = modelofraalbaran;
                            }
                        }
                        if (string.IsNullOrEmpty(tipo))
                        {
                            if (tipo_.Equals("F") | tipo_.Equals("G"))
                            {
                                if (!string.IsNullOrEmpty(modelofradirecta))
                                {
                                    tipo = modelofradirecta;
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(tipo))
                        {
                            tipo = "01";
                        }
                        string carpeta = FoldertosavePDF;
                        // Spaces become "%" so the folder path does not split the argument string
                        // given to doitPDF.exe. The arguments are pipe-separated: action, model,
                        // folder, and tipo joined with documento.
                        carpeta = carpeta.Replace(" ", "%");

                        // ejectucion de proceso local doit
                        var proceso_auto_gendocsig = System.Diagnostics.Process.Start(GB.Direx + "\\doitPDF.exe", "grabarsignreparto|" + tipo + "|" + carpeta + "|" + tipo_ + documento_);
                        // Waiting for the process to exit ensures that the PDF is already written
                        // before the folder is scanned.
                        proceso_auto_gendocsig.WaitForInputIdle();
                        proceso_auto_gendocsig.WaitForExit();

                        // nombre del fichero PDF
                        bool fichpdf = false;
                        var folder = new System.IO.DirectoryInfo(FoldertosavePDF);
                        // If several files exist, the name of the last one listed wins. Emptying
                        // the folder after each delivery keeps it down to the file just generated.
                        foreach (var file in folder.GetFiles())
                        {
                            fichpdf = true;
                            documentoe = file.Name;
                        }

                        // enviar email 
                        if (fichpdf)
                        {
                            String fichero;

                            try
                            {
                                fichero = FoldertosavePDF + "\\" + documentoe;
                                using SmtpClient smtpClient = new SmtpClient();
                                // Convert.ToInt32 throws on a blank or non-numeric port. That
                                // exception, like any SMTP failure, lands in the catch below.
                                smtpClient.Port = Convert.ToInt32(puerto);
                                smtpClient.Host = host;
                                // Only "s", in either case, enables SSL. The timeout is 10000 ms,
                                // so each send waits at most 10 seconds.
                                if (ssl.ToLower().Equals("s"))
                                {
                                    smtpClient.EnableSsl = true;
                                }
                                else
                                {
                                    smtpClient.EnableSsl = false;
                                }
                                smtpClient.Timeout = 10000;
                                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                                smtpClient.UseDefaultCredentials = false;
                                smtpClient.Credentials = new System.Net.NetworkCredential(usuario, contraseña);
                                using MailMessage mail = new MailMessage();
                                mail.From = new System.Net.Mail.MailAddress(fromemail);
                                string[] oemailrep = toemail.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string emailrep in oemailrep)
                                {
                                    mail.To.Add(emailrep.Trim());
                                }
                                mail.Body = mensajefra;
                                mail.Subject = asunto;
                                // The body is sent as ISO-8859-1 and treated as HTML, so the body
                                // file is expected to contain HTML markup.
                                mail.BodyEncoding = Encoding.GetEncoding("iso-8859-1");
                                mail.IsBodyHtml = true;
                                mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                                // The PDF is attached with a generic binary content type, and the
                                // attachment name is the file name.
                                Attachment AddFile = new Attachment(fichero, "application/octet-stream");
                                mail.Attachments.Add(AddFile);
                                smtpClient.Send(mail);
                                mail.Dispose();
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show("Problema al Enviar Email. Cliente : " + codcliente + ". " + ex.Message);
                                // The first failure ends the whole delivery loop. The failing row
                                // keeps an empty mark, and the folder is not emptied for that
                                // delivery. Later deliveries wait for the next run.
                                break;
                            }
                            /// Incorpora una marca para no repetir su envio y quien ha sido
                            nsc.Edit();
                            // The "X" mark is what excludes this row on later runs. "envio email"
                            // records the sender address used.
                            nsc.set_Fields("marca email", "X");
                            nsc.set_Fields("envio email", fromemail);
                            nsc.Update();
                        }
                        // The folder is emptied whether or not a PDF was found, so leftover files
                        // cannot be mailed with the next delivery.
                        foreach (var file in folder.GetFiles())
                        {
                            System.IO.File.Delete(file.FullName);
                        }
                    }
                }
                nsc.MoveNext();
            }
            // The files are closed at the normal end and after a failed send, because break exits
            // to this point. An exception thrown elsewhere in the loop skips these calls.
            rs.CloseDB();
            rsltd.CloseDB();
            nse0.CloseDB();
            nsc.CloseDB();
            nsy.CloseDB();
            nsz.CloseDB();
        }
    }
}
