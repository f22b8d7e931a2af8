/*
 * Emails each selected delivery document to its customer as a PDF attachment. It opens six tables,
 * reads the outgoing mail settings for company GB.Comun from repem, and stops with a warning if
 * there are none. Otherwise it walks the repar records, and for each one not yet emailed it
 * decides from repcl whether to send and builds the recipient list from cltfn, falling back to
 * ges10. It then picks a print model, runs doitPDF.exe to write the PDF into FoldertosavePDF,
 * sends it over SMTP and marks the record. FoldertosavePDF is shared scratch space that is emptied
 * after each send attempt, so every search in it finds only the current PDF.
 */
using System;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RepartosNet
{
/// <summary>
/// Lógica de interacción para TramitarReparto.xaml
/// </summary>
    public partial class TramitarReparto : Page {
        public async Task Pasar_EMAILS()
        {
            // Each table is opened from GB.Direc under a name built from a prefix, GB.Comun and
            // GB.DBformat, and all six are closed on both exit paths: the early return and the end
            // of the method.
            var ges10 = new NSNFileControL.NSFile();
            var repcl = new NSNFileControL.NSFile();
            var repem = new NSNFileControL.NSFile();
            var repar = new NSNFileControL.NSFile();
            var ppagv = new NSNFileControL.NSFile();
            var cltfn = new NSNFileControL.NSFile();
            ges10.OpenFile(GB.Direc + @"\ges10" + GB.Comun + GB.DBformat, GB.Direc);
            repcl.OpenFile(GB.Direc + @"\repcl" + GB.Comun + GB.DBformat, GB.Direc);
            repem.OpenFile(GB.Direc + @"\repem" + GB.Comun + GB.DBformat, GB.Direc);
            repar.OpenFile(GB.Direc + @"\repa2" + GB.Comun + GB.DBformat, GB.Direc);
            ppagv.OpenFile(GB.Direc + @"\ppagv" + GB.Comun + GB.DBformat, GB.Direc);
            cltfn.OpenFile(GB.Direc + @"\cltfn" + GB.Comun + GB.DBformat, GB.Direc);

            // parametrosEmail (Parametros del correo saliente)
            string clemail = "", clusuario = "", clclave = "", clhost = "", clpuerto = "", clssl = "", clasunto = "", clcuerpo = "";
            // Only the current record after this filter supplies the settings, even if several
            // records match the company.
            repem.Filter("empresa = " + GB.Comun);
            if ((repem.RecordCount > 0))
            {
                clemail = Strings.Trim(repem.get_Fields(@"email"));
                clusuario = Strings.Trim(repem.get_Fields(@"usuario"));
                clhost = Strings.Trim(repem.get_Fields(@"host"));
                clpuerto = Strings.Trim(repem.get_Fields(@"puerto"));
                clssl = Strings.Trim(repem.get_Fields(@"ssl"));
                clasunto = Strings.Trim(repem.get_Fields(@"asunto"));
                string filehtml = Strings.Trim(repem.get_Fields(@"cuerpo"));
                string valorclave = Strings.Trim(repem.get_Fields(@"clave"));
                // The stored key goes through ConvertToPassword with false before it is used as
                // the SMTP password.
                clclave = ConvertToPassword(valorclave, false);
                // If the template file named in cuerpo cannot be read, the exception is swallowed
                // and clcuerpo stays empty, so mails are still sent, with an empty body.
                try
                {
                    // Carga en fichero seleccionado cuerpo de email
                    using var objreader = new System.IO.StreamReader(filehtml, System.Text.Encoding.Default, false);
                    clcuerpo = objreader.ReadToEnd();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Without mail settings the method returns early and skips the cleanup at the end,
                // so every table is closed here first.
                ges10.CloseDB();
                repcl.CloseDB();
                repem.CloseDB();
                repar.CloseDB();
                ppagv.CloseDB();
                cltfn.CloseDB();
                MessageBox.Show(@"NO SE PUEDEN ENVIAR EMAILS SIN CONFIGURAR. ACUDA A LA OPCIÓN CONFIGURACION Y PARAMETRICE SU EMAIL DE SALIDA");
                ges10 = null;
                repar = null;
                repem = null;
                repcl = null;
                ppagv = null;
                cltfn = null;
                return;
            }

            // Only delivery records with proceso 'F' are processed.
            repar.Filter("proceso = 'F'");
            repar.MoveFirst();

            // Pasamos por los repartodores seleccionados
            while (!(repar.Eof))
            {
                // Reset for each delivery so the send decision, models, recipients, template and
                // PDF name from the previous one are not reused.
                bool mandoEmail = false;
                string modelofradirecta = "";
                string modelofrapendientes = "";
                string mailtoSend = "";
                string modelotoPrintPDF = "";
                string nameFicheroPDF = "";

                // A non-empty "marca email" means the document was already sent, because this
                // method writes X there after a successful send, so running it again does not
                // resend.
                string doemail = Strings.Trim(repar.get_Fields(@"marca email"));
                string tipo = Strings.Trim(repar.get_Fields(@"tipo"));
                string doc = Strings.Trim(repar.get_Fields(@"documento"));

                if (string.IsNullOrEmpty(doemail))
                {
                    string codigocliente = Strings.Trim(repar.get_Fields(@"cuenta cliente"));

                    // If the customer has no repcl record, mandoEmail stays false and nothing is
                    // sent, although recipients are still collected.
                    repcl.Filter("codigo cliente = " + codigocliente);
                    if ((repcl.RecordCount > 0))
                    {
                        string mandaremailalcliente = Strings.Trim(repcl.get_Fields(@"pdf automatico"));

                        // Only an explicit "n", in any case, turns sending off; any other value,
                        // including empty, turns it on.
                        if (mandaremailalcliente.ToLower() == "n")
                        {
                            mandoEmail = false;
                        }
                        else
                        {
                            string emailfradirecta = Strings.Trim(repcl.get_Fields(@"firma fradirecta"));
                            string emailfraalbaran = Strings.Trim(repcl.get_Fields(@"firma fraalbaran"));

                            modelofradirecta = Strings.Trim(repcl.get_Fields(@"modelo fradirecta"));
                            modelofrapendientes = Strings.Trim(repcl.get_Fields(@"modelo fraalbaran"));

                            mandoEmail = true;
                        }
                    }

                    // Buscamos email de cliente y mandamos
                    cltfn.Filter("codigo = " + codigocliente);
                    cltfn.MoveFirst();
                    // Each contact of type "email" whose department contains "reparto" in any case
                    // is appended. For example, contacts a@x in "Reparto" and b@y in "Reparto
                    // Norte" give "a@x; b@y".
                    while (!(cltfn.Eof))
                    {
                        string tipocontacto = Strings.Trim(cltfn.get_Fields(@"tipo"));
                        if (tipocontacto.Equals("email"))
                        {
                            string departamento = Strings.Trim(cltfn.get_Fields(@"departamento"));
                            departamento = departamento.ToLower();
                            string sep = ";";
                            if (departamento.Contains(@"reparto"))
                            {
                                if (string.IsNullOrEmpty(mailtoSend))
                                {
                                    sep = "";
                                }

                                else
                                {
                                    sep = "; ";
                                }

                                mailtoSend = mailtoSend + sep + Strings.Trim(cltfn.get_Fields(@"EMAIL TFNO ETC"));
                            }
                        }

                        cltfn.MoveNext();
                    }

                    // The customer's general email in ges10 is used only when no delivery contact
                    // was found.
                    if (string.IsNullOrEmpty(mailtoSend))
                    {
                        ges10.Filter("codigo = " + codigocliente);
                        if ((ges10.RecordCount > 0))
                        {
                            mailtoSend = Strings.Trim(ges10.get_Fields(@"email"));
                        }
                    }

                    // All spaces are removed and then one is put back after each separator. For
                    // example, "a@x ;b@y" becomes "a@x;b@y" and then "a@x; b@y".
                    mailtoSend = mailtoSend.Replace(" ", "");
                    mailtoSend = mailtoSend.Replace(";", "; ");
                    if (string.IsNullOrEmpty(mailtoSend))
                        mandoEmail = false;

                    if (mandoEmail)
                    {

                        // Comprobamos hay facturas o albaranes pendientes
                        if (!string.IsNullOrEmpty(modelofrapendientes))
                        {
                            ppagv.Filter("tipo = " + tipo + " and factura = " + doc);
                            if ((ppagv.RecordCount > 0))
                            {
                                modelotoPrintPDF = modelofrapendientes;
                            }
                        }

                        if (string.IsNullOrEmpty(modelotoPrintPDF))
                        {
                            if ((tipo.Equals(@"F") | tipo.Equals(@"G")))
                            {
                                if (!string.IsNullOrEmpty(modelofradirecta))
                                {
                                    modelotoPrintPDF = modelofradirecta;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(modelotoPrintPDF))
                        {
                            modelotoPrintPDF = "01";
                        }

                        // generar pdf
                        // pasar folder con "%" en blancos
                        var directoriopdf = FoldertosavePDF;
                        // A space in the path would split the argument string passed to the
                        // program, so spaces are swapped for %.
                        directoriopdf = directoriopdf.Replace(" ", "%");

                        // grabarpdf + modelo + directorio salida
                        var p = Process.Start(GB.Direx + @"\doitPDF.exe", @"grabarsignreparto|" + modelotoPrintPDF + "|" + directoriopdf + "|" + tipo + doc);
                        p.WaitForInputIdle();
                        p.WaitForExit();

                        // buscar el pdf generado
                        bool tenemospdf = false;
                        // Any file in the folder counts as the PDF, and if there are several, the
                        // last one listed wins. The clearing loop below keeps only one file there
                        // per record.
                        var folder = new System.IO.DirectoryInfo(FoldertosavePDF);
                        foreach (System.IO.FileInfo fi in folder.GetFiles())
                        {
                            tenemospdf = true;
                            nameFicheroPDF = fi.Name;
                        }

                        if (tenemospdf)
                        {
                            try
                            {
                                string file = FoldertosavePDF + @"\" + nameFicheroPDF;
                                using var client = new SmtpClient();
                                // An empty or non-numeric port makes Convert.ToInt32 throw, which
                                // is caught below and reported like any send failure.
                                client.Port = Convert.ToInt32(clpuerto);
                                client.Host = clhost;
                                // SSL is turned on only when the ssl setting is "s", in any case.
                                if (clssl.ToLower().Equals(@"s"))
                                {
                                    client.EnableSsl = true;
                                }

                                else
                                {
                                    client.EnableSsl = false;
                                }

                                // Send gives up after 10000 ms, that is 10 seconds.
                                client.Timeout = 10000;
                                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                                client.UseDefaultCredentials = false;
                                client.Credentials = new NetworkCredential(clusuario, clclave);
                                using var mm = new MailMessage();
                                mm.From = new MailAddress(clemail);
    // any string, but must be of the type (i.e user1;user2;user3)
                                string[] emails = mailtoSend.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string address in emails)
                                {
                                    mm.To.Add(address.Trim());
                                }

                                mm.Body = clcuerpo;
                                mm.Subject = clasunto;
                                // The HTML body is encoded with the fixed code page 28591.
                                mm.BodyEncoding = System.Text.Encoding.GetEncoding(28591);
                                mm.IsBodyHtml = true;
                                // The server is asked to notify the sender only when delivery
                                // fails.
                                mm.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                                Attachment data = new Attachment(file, System.Net.Mime.MediaTypeNames.Application.Octet);
                                mm.Attachments.Add(data);
                                client.Send(mm);
                                mm.Dispose();
                            }

                            catch (Exception e)
                            {
                                MessageBox.Show("Problema al Enviar Email. Cliente : " + codigocliente + ". " + e.Message);
                                break;
                            }

                            // The record is marked only after Send returns, with X and the sender
                            // address that was used.
                            repar.Edit();
                            repar.set_Fields("marca email", "X");
                            repar.set_Fields(@"envio email", clemail);
                            repar.Update();
                        }

                        // Every file in the PDF folder is deleted whether or not a mail was sent,
                        // so the next record's search finds only its own PDF.
                        foreach (System.IO.FileInfo fi in folder.GetFiles())
                        {
                            System.IO.File.Delete(fi.FullName);
                        }
                    }
                }

                // Records skipped because they were already marked or had no sending also advance
                // here, so the loop always ends at Eof.
                repar.MoveNext();
            }

            // The normal exit closes the same six tables as the early return.
            ges10.CloseDB();
            repcl.CloseDB();
            repem.CloseDB();
            repar.CloseDB();
            ppagv.CloseDB();
            cltfn.CloseDB();
        }
    }
}
