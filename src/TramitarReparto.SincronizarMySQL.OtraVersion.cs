/*
 * Copies in-progress delivery records from a local file to the MySQL table repartos_ptes, and
 * brings delivery confirmations made on the server back into the local file. The work runs on a
 * thread-pool task, guarded by the stopSync flag. First, each local record whose proceso passes
 * the filter is checked on the server by docid plus the license value. It is inserted when absent.
 * When present, it is read back, and the recipient, signature and process fields are copied
 * locally once the server shows it as delivered. A second pass then deletes the server rows for
 * that license whose local record is gone or no longer in process E or F.
 */
using FontAwesome.WPF;
using MahApps.Metro.IconPacks;
using Microsoft.VisualBasic;
using MySql.Data.MySqlClient;
using NSNFileControL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RepartosNet
{
    public partial class TramitarReparto : Page
    {
        /// <summary>
        /// Being async void, the method returns to its caller at the first await, so callers cannot
        /// wait for it or catch its errors. stopSync is set before the task starts, so a second
        /// call made while one is running returns at once.
        /// </summary>
        public async void Pasar_DatosMYSQL()
        {
            // evitar ejecución simultánea
            if (stopSync) return;
            // The catch blocks and the normal end of the task set this back to false. That lets a
            // later call run again.
            stopSync = true;

            // The connection is only configured here. It is first opened inside the loop, on the
            // background task.
            string StrConnString = "Server=" +
                                   DbHost + "; Database=" +
                                   DbName + "; Uid=" +
                                   DbUser + "; Pwd=" + DbPass;

            MySqlConnection ConSql = new MySqlConnection(); 
            ConSql.ConnectionString = StrConnString;

            await Task.Run(() =>
            {
                // Abrir tabla local con repartos en proceso 'E' o 'F'
                RepartoDB.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);
                // This filter sets which local records are pushed in the first pass. The later
                // pass replaces it on the same handle.
                RepartoDB.Filter("proceso => 'E' and proceso <= 'F'");
                RepartoDB.MoveFirst();

                // A second handle on the same file. It is refiltered per document for editing, so
                // RepartoDB keeps its own filter and current record while the loop walks it.
                var RecibidosDB = new NSFile();
                RecibidosDB.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);

                List<string> UniTipoDoc = new List<string>();
                List<string> repartosEliminar = new List<string>();
                bool existe = false;
                // Never changed, so every inserted row gets "0" as its ordenentrega.
                string ordenentrega = "0";
                int numreg = RepartoDB.RecordCount;

                while (!RepartoDB.Eof)
                {
                    string tipo = Strings.Trim((string)RepartoDB.get_Fields("tipo"));
                    string docu = Strings.Trim((string)RepartoDB.get_Fields("documento"));

                    // The server key is type followed by document. For example, tipo "A" and
                    // documento "123" give docid "A123".
                    string docid = tipo + docu;
                    string importe = "";

                    // Without this flag the importe sent on insert is the empty string.
                    if (GBpr.ActivREpartoValorado == true)
                        importe = (string)RepartoDB.get_Fields("importe");

                    try
                    {
                        // Conectar a MySQL
                        ConSql.Close();
                        // Closing and reopening before each command drops any reader still open on
                        // the connection. A MySQL connection serves one open reader at a time.
                        ConSql.Open();
                        String Query = "SELECT COUNT(*) FROM repartos_ptes WHERE docid=?docid AND licencia =?licencia";
                        MySqlCommand mycom = new MySqlCommand(Query, ConSql);
                        mycom.Parameters.AddWithValue("?docid", docid);
                        mycom.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);

                        // COUNT(*) comes back as a numeric object, so it is converted before the
                        // comparison below.
                        var countCamps = Convert.ToInt32(mycom.ExecuteScalar());
                        var reader = mycom.ExecuteReader();

                        if (countCamps > 0)
                        {
                            existe = true;
                        }
                        else
                        {
                            existe = false;
                        }

                        if (!existe)
                        {
                            // Insertar en tabla PENDIENTES del lado del server
                            ConSql.Close();
                            // Reopened because the reader from the count query would otherwise
                            // block this command.
                            ConSql.Open();

                            String RepPendientes = "INSERT INTO repartos_ptes (docid, licencia, procesoid, rutaid, ruta, zonaid, zona, repartidorid, repartidor, fdocumento, fentrega, hentrega, comentario, codcliente, nomcliente, dircliente, pobcliente, procliente, paicliente, cpocliente, telcliente, emacliente, contacto, fentregado, hentregado, nomentregado, nifentregado, obsentregado, firma, ordenentrega, importe) VALUES (?docid, ?licencia, ?procesoid, ?rutaid, ?ruta, ?zonaid, ?zona, ?repartidorid, ?repartidor, ?fdocumento, ?fentrega, ?hentrega, ?comentario, ?codcliente, ?nomcliente, ?dircliente, ?pobcliente, ?procliente, ?paicliente, ?cpocliente, ?telcliente, ?emacliente, ?contacto, ?fentregado, ?hentregado, ?nomentregado, ?nifentregado, ?obsentregado, ?firma, ?ordenentrega, ?importe)";
                            MySqlCommand mycom2 = new MySqlCommand(RepPendientes, ConSql);

                            mycom2.Parameters.AddWithValue("?docid", docid);
                            mycom2.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);
                            mycom2.Parameters.AddWithValue("?procesoid", RepartoDB.get_Fields("proceso"));
                            mycom2.Parameters.AddWithValue("?fdocumento", RepartoDB.get_Fields("fecha documento"));
                            mycom2.Parameters.AddWithValue("?fentrega", RepartoDB.get_Fields("fecha entrega"));
                            mycom2.Parameters.AddWithValue("?hentrega", RepartoDB.get_Fields("fecha entrega"));
                            mycom2.Parameters.AddWithValue("?comentario", RepartoDB.get_Fields("comentario"));
                            mycom2.Parameters.AddWithValue("?rutaid", RepartoDB.get_Fields("ruta"));
                            mycom2.Parameters.AddWithValue("?ruta", RepartoDB.get_Fields("nombre ruta"));
                            mycom2.Parameters.AddWithValue("?zonaid", RepartoDB.get_Fields("zona"));
                            mycom2.Parameters.AddWithValue("?zona", RepartoDB.get_Fields("nombre zona"));
                            mycom2.Parameters.AddWithValue("?repartidorid", RepartoDB.get_Fields("transportista"));
                            mycom2.Parameters.AddWithValue("?repartidor", RepartoDB.get_Fields("nombre transp"));
                            mycom2.Parameters.AddWithValue("?codcliente", RepartoDB.get_Fields("cuenta cliente"));
                            mycom2.Parameters.AddWithValue("?nomcliente", RepartoDB.get_Fields("nombre cliente"));
                            mycom2.Parameters.AddWithValue("?dircliente", RepartoDB.get_Fields("direccion"));
                            mycom2.Parameters.AddWithValue("?pobcliente", RepartoDB.get_Fields("poblacion"));
                            mycom2.Parameters.AddWithValue("?procliente", RepartoDB.get_Fields("provincia"));
                            mycom2.Parameters.AddWithValue("?paicliente", RepartoDB.get_Fields("pais"));
                            mycom2.Parameters.AddWithValue("?cpocliente", RepartoDB.get_Fields("c.postal"));
                            mycom2.Parameters.AddWithValue("?telcliente", RepartoDB.get_Fields("telefonos"));
                            mycom2.Parameters.AddWithValue("?emacliente", RepartoDB.get_Fields("email"));
                            mycom2.Parameters.AddWithValue("?contacto", RepartoDB.get_Fields("contacto"));
                            // A new row starts with empty delivery fields. They are filled on the
                            // server side and pulled back by the else branch on a later run.
                            mycom2.Parameters.AddWithValue("?fentregado", "");
                            mycom2.Parameters.AddWithValue("?hentregado", "");
                            mycom2.Parameters.AddWithValue("?nomentregado", "");
                            mycom2.Parameters.AddWithValue("?nifentregado", "");
                            mycom2.Parameters.AddWithValue("?obsentregado", "");
                            mycom2.Parameters.AddWithValue("?firma", "");
                            mycom2.Parameters.AddWithValue("?ordenentrega", ordenentrega);
                            mycom2.Parameters.AddWithValue("?importe", importe);

                            mycom2.ExecuteNonQuery();
                        }
                        else
                        {
                            // Consultar si se ha gestionado en Destino. Si es así actualizar la DB local
                            ConSql.Close();
                            ConSql.Open();
                            string GestioEnDestino = "SELECT * FROM repartos_ptes WHERE docid=?docid AND licencia =?licencia";

                            MySqlCommand mycom3 = new MySqlCommand(GestioEnDestino, ConSql);
                            mycom3.Parameters.AddWithValue("?docid", docid);
                            mycom3.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);

                            var reader2 = mycom3.ExecuteReader();

                            string nomentregado = "";
                            string procesoid = "";

                            // Each server row for this docid and license is examined, and any that
                            // qualifies overwrites the local record.
                            while (reader2.Read())
                            {
                                bool exec = false;
                                nomentregado = reader2.GetString("nomentregado").Trim();
                                procesoid = reader2.GetString("procesoid").Trim();

                                // For example, procesoid "F" always updates. "E" with nomentregado
                                // "Ana" updates. "E" with an empty name is left alone.
                                if (procesoid.Equals("F"))
                                {
                                    // Si proceso F lo actualizamos.
                                    exec = true;
                                }
                                if (nomentregado != "" && procesoid.Equals("E"))
                                {
                                    // Si proceso E y tiene nombre de receptor lo actualizamos.
                                    exec = true;
                                }
                                if (exec.Equals(true))
                                {
                                    // Narrows the second handle to this document. Nothing is
                                    // written unless the local file still holds it.
                                    RecibidosDB.Filter("tipo = " + tipo + " and documento = " + docu);

                                    if (RecibidosDB.RecordCount > 0)
                                    {
                                        string nrec = reader2.GetString("nomentregado").Trim();
                                        string obrec = reader2.GetString("obsentregado").Trim();
                                        RecibidosDB.Edit();
                                        RecibidosDB.set_Fields("fecha recibi", reader2.GetString("fentregado").Trim());
                                        RecibidosDB.set_Fields("hora recibi", reader2.GetString("hentregado").Trim());
                                        RecibidosDB.set_Fields("nombre recibi", nrec);
                                        RecibidosDB.set_Fields("dni recibi", reader2.GetString("nifentregado").Trim());
                                        RecibidosDB.set_Fields("obs recibi", obrec);
                                        // La firma es un tipo blob en el servidor...
                                        byte[] data = (byte[])reader2["firma"];
                                        string firma = System.Text.Encoding.UTF8.GetString(data);
                                        RecibidosDB.set_Fields("firma", firma);
                                        // The local proceso takes the server's value. A record
                                        // that moves on past F drops out of the next run's filter.
                                        RecibidosDB.set_Fields("proceso", reader2.GetString("procesoid").Trim());
                                        RecibidosDB.set_Fields("orden grid", reader2.GetString("ordenentrega").Trim());
                                        // Commits the edit started above to the local file.
                                        RecibidosDB.Update();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception Err)
                    {
                        // Any failure on a record, opening the connection included, ends the whole
                        // run here. Rows already inserted or updated before the failure stay as they
                        // are, and the next call runs again.
                        MessageBox.Show("Contacte con su servicio técnico del grupo Zalterio. Proceso 01. " + Err.Message.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        RecibidosDB.CloseDB();
                        RepartoDB.CloseDB();
                        ConSql.Close();
                        stopSync = false;
                        return;
                    }

                    // Only reached when the record's server work succeeded, because the catch
                    // returns before advancing.
                    RepartoDB.MoveNext();
                }

                try
                {
                    ConSql.Close();
                    ConSql.Open();
                    // Second pass, over every server row for this license.
                    String Repdel = "SELECT docid FROM repartos_ptes WHERE licencia=?licencia";
                    MySqlCommand mycom4 = new MySqlCommand(Repdel, ConSql);
                    mycom4.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);

                    var reader = mycom4.ExecuteReader();
                    while (reader.Read())
                    {
                        // The docid is padded with ten spaces and cut to 11 characters. For
                        // example, "A123" becomes "A123" plus seven spaces, giving tipo "A" and
                        // documento "123" plus seven spaces. A docid longer than 11 characters
                        // keeps only its first 11.
                        string documento = (reader.GetString("docid") + "          ").Substring(0, 11);
                        // Reuses RepartoDB with a new filter, so the lookup covers records in any
                        // process, not only E and F.
                        RepartoDB.Filter("tipo = " + documento.Substring(0, 1) + " and documento = " + documento.Substring(1));
                        if (RepartoDB.RecordCount > 0)
                        {
                            // A local record still in E or F keeps its server row. Any other
                            // process, or no local record at all, marks the row for deletion.
                            if (((string)RepartoDB.get_Fields("proceso")).Equals("E") || ((string)RepartoDB.get_Fields("proceso")).Equals("F"))
                            {
                                // Conservar si son E o F.
                            }
                            else
                            {
                                UniTipoDoc.Add(documento);
                            }
                        }
                        else
                        {
                            UniTipoDoc.Add(documento);
                        }
                    }
                    // Reopened so the DELETE commands do not run while the SELECT reader is still
                    // open.
                    ConSql.Close();
                    ConSql.Open();

                    if (UniTipoDoc.Count > 0)
                    {
                        for (int rep = 0; rep < UniTipoDoc.Count; rep++)
                        {
                            String RepDelpend = "DELETE FROM repartos_ptes WHERE licencia=?licencia AND docid=?docid";
                            MySqlCommand mycom5 = new MySqlCommand(RepDelpend, ConSql);
                            mycom5.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);
                            // The padding added when the docid was read is trimmed off, so the
                            // delete matches the stored docid.
                            mycom5.Parameters.AddWithValue("?docid", UniTipoDoc[rep].Trim());
                            mycom5.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception Err)
                {
                    // Deletes that already ran before the failure stay done. The local files and
                    // connection are closed and the flag is cleared, so a later call can run
                    // again.
                    MessageBox.Show("Contacte con su servicio técnico del grupo Zalterio. Proceso 02. " + Err.Message.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    RecibidosDB.CloseDB();
                    RepartoDB.CloseDB();
                    ConSql.Close();
                    stopSync = false;
                    return;
                }

                // Normal end. The connection and both file handles are closed, and the flag is
                // cleared for the next call.
                ConSql.Close();
                RepartoDB.CloseDB();
                RecibidosDB.CloseDB();
                stopSync = false;
            }); // fin Task.Run
        }
    }
}
