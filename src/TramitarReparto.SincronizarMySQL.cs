/*
 * Pushes the local delivery records (repartos) to the MySQL table repartos_ptes and pulls delivery
 * confirmations back, all keyed by document id and licence. One pass walks the filtered local
 * file. It inserts documents the server lacks and copies the receiver data of finished remote rows
 * into a second handle on the same file. A second pass deletes remote rows whose local record is
 * missing or no longer in state E or F. The stopSync flag guards the whole run, and both file
 * handles stay open until the end of the method.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using Microsoft.VisualBasic;

namespace RepartosNet {
    public partial class TramitarReparto : Page {

        public void Pasar_DatosMYSQL()
        {
            // Blocks a second run while one is in progress; the flag is set just below and cleared
            // when the method finishes, or by the caller's catch when it throws.
            if (stopSync)
            {

                return;
            }
            stopSync = true;
            // RepartoDB is opened here and closed only at the end of the method, so both passes
            // below read the same file through it.
            this.RepartoDB.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);

            string myConnectionString = "Server=" + DbHost + "; Database=" + DbName + "; Uid=" + DbUser + "; Pwd=" + DbPass + "";
            MySqlConnection conn = new MySqlConnection();
            conn.ConnectionString = myConnectionString;
            bool existe = false;
            // Only records left by this proceso filter are walked and uploaded. The cleanup pass
            // later replaces the filter with per-document filters on the same handle.
            this.RepartoDB.Filter("proceso => 'E' and proceso <= 'F'");
            this.RepartoDB.MoveFirst();
            // This is a second handle on the same file, so that filtering it by document to write
            // results back happens outside RepartoDB, whose filtered cursor drives the walk.
            NSNFileControL.NSFile StateDB = new NSNFileControL.NSFile();
            StateDB.OpenFile(GB.Direc + "\\repa2" + GB.Comun + GB.DBformat, GB.Direc);
            // borrarde collects remote docids to delete. The deletes run only after the reader
            // that finds them is done.
            List<string> borrarde = new List<string>();
            List<string> editarde = new List<string>();
            conn.Open();
            int clinea = 0;
            while (!this.RepartoDB.Eof)
            {
                // The document key is the trimmed type plus the trimmed number. For example, tipo
                // "A " and documento " 123" give "A123".
                string docid = Strings.Trim(this.RepartoDB.get_Fields("tipo")) + Strings.Trim(this.RepartoDB.get_Fields("documento"));
                string importe = "";
                // When valued deliveries are off, importe is sent as an empty string.
                if (GBpr.ActivREpartoValorado)
                {
                    importe = this.RepartoDB.get_Fields("importe");
                }
                try
                {
                    // Closing and reopening releases any reader left open from the previous
                    // record. MySqlConnection allows only one open reader per connection, so the
                    // next command would fail otherwise.
                    conn.Close();
                    conn.Open();

                    // Matching on licence as well as docid keeps documents of other licences that
                    // share the same docid apart.
                    string sql = $"SELECT COUNT(*) FROM repartos_ptes WHERE docid=?docid AND licencia =?licencia";
                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    cmd.Parameters.AddWithValue("?docid", docid);
                    cmd.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);

                    int result = Convert.ToInt32(cmd.ExecuteScalar());
                    MySqlDataReader ld = cmd.ExecuteReader();

                    if (result > 0)
                    {

                        existe = true;
                    }
                    else
                    {
                        existe = false;

                    }

                    // A new document is inserted with its delivery fields empty. It is then
                    // updated from the server on later runs once those fields are filled remotely.
                    if (existe == false)
                    {
                        // This reopen releases the reader opened just above before the INSERT is
                        // run on the same connection.
                        conn.Close();
                        conn.Open();
                        string cad = "INSERT INTO repartos_ptes (docid, licencia, procesoid, rutaid, ruta, zonaid, zona, repartidorid, repartidor, fdocumento, fentrega, hentrega, comentario, codcliente, nomcliente, dircliente, pobcliente, procliente, paicliente, cpocliente, telcliente, emacliente, contacto, fentregado, hentregado, nomentregado, nifentregado, obsentregado, firma, ordenentrega, importe) VALUES (?docid, ?licencia, ?procesoid, ?rutaid, ?ruta, ?zonaid, ?zona, ?repartidorid, ?repartidor, ?fdocumento, ?fentrega, ?hentrega, ?comentario, ?codcliente, ?nomcliente, ?dircliente, ?pobcliente, ?procliente, ?paicliente, ?cpocliente, ?telcliente, ?emacliente, ?contacto, ?fentregado, ?hentregado, ?nomentregado, ?nifentregado, ?obsentregado, ?firma, ?ordenentrega, ?importe)";
                        MySqlCommand cmd2 = new MySqlCommand(cad, conn);

                        cmd2.Parameters.AddWithValue("?docid", docid);
                        cmd2.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);

                        cmd2.Parameters.AddWithValue("?procesoid", this.RepartoDB.get_Fields("proceso"));

                        cmd2.Parameters.AddWithValue("?fdocumento", this.RepartoDB.get_Fields("fecha documento"));

                        cmd2.Parameters.AddWithValue("?fentrega", this.RepartoDB.get_Fields("fecha entrega"));

                        cmd2.Parameters.AddWithValue("?hentrega", this.RepartoDB.get_Fields("hora entrega"));

                        cmd2.Parameters.AddWithValue("?comentario", this.RepartoDB.get_Fields("comentario"));
                        cmd2.Parameters.AddWithValue("?rutaid", this.RepartoDB.get_Fields("ruta"));

                        cmd2.Parameters.AddWithValue("?ruta", this.RepartoDB.get_Fields("nombre ruta"));

                        cmd2.Parameters.AddWithValue("?zonaid", this.RepartoDB.get_Fields("zona"));

                        cmd2.Parameters.AddWithValue("?zona", this.RepartoDB.get_Fields("nombre zona"));

                        cmd2.Parameters.AddWithValue("?repartidorid", this.RepartoDB.get_Fields("transportista"));

                        cmd2.Parameters.AddWithValue("?repartidor", this.RepartoDB.get_Fields("nombre transp"));

                        cmd2.Parameters.AddWithValue("?codcliente", this.RepartoDB.get_Fields("cuenta cliente"));

                        cmd2.Parameters.AddWithValue("?nomcliente", this.RepartoDB.get_Fields("nombre cliente"));

                        cmd2.Parameters.AddWithValue("?dircliente", this.RepartoDB.get_Fields("direccion"));

                        cmd2.Parameters.AddWithValue("?pobcliente", this.RepartoDB.get_Fields("poblacion"));

                        cmd2.Parameters.AddWithValue("?procliente", this.RepartoDB.get_Fields("provincia"));

                        cmd2.Parameters.AddWithValue("?paicliente", this.RepartoDB.get_Fields("pais"));

                        cmd2.Parameters.AddWithValue("?cpocliente", this.RepartoDB.get_Fields("c.postal"));

                        cmd2.Parameters.AddWithValue("?telcliente", this.RepartoDB.get_Fields("telefonos"));

                        cmd2.Parameters.AddWithValue("?emacliente", this.RepartoDB.get_Fields("email"));

                        cmd2.Parameters.AddWithValue("?contacto", this.RepartoDB.get_Fields("contacto"));

                        // These fields start empty. The else branch treats a non-empty
                        // nomentregado as the sign that a state-E document was delivered.
                        cmd2.Parameters.AddWithValue("?fentregado", "");
                        cmd2.Parameters.AddWithValue("?hentregado", "");
                        cmd2.Parameters.AddWithValue("?nomentregado", "");
                        cmd2.Parameters.AddWithValue("?nifentregado", "");
                        cmd2.Parameters.AddWithValue("?obsentregado", "");
                        cmd2.Parameters.AddWithValue("?firma", "");
                        cmd2.Parameters.AddWithValue("?ordenentrega", clinea);
                        cmd2.Parameters.AddWithValue("?importe", importe);
                        cmd2.ExecuteNonQuery();

                    }
                    else
                    {
                        // This branch handles a document the server already has. Its remote row is
                        // read back and may overwrite the local delivery data.
                        conn.Close();
                        conn.Open();
                        string cad = "SELECT * FROM repartos_ptes WHERE docid=?docid AND licencia =?licencia";
                        MySqlCommand cmd2 = new MySqlCommand(cad, conn);
                        cmd2.Parameters.AddWithValue("?docid", docid);
                        cmd2.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);
                        MySqlDataReader rd = cmd2.ExecuteReader();
                        string entrega = "";
                        string procid = "";
                        while (rd.Read())
                        {
                            // A remote row is copied back when its process is F, or when it is E
                            // and a receiver name was recorded. For example, procid "E" with
                            // nomentregado "" is not copied, while procid "F" is copied even with
                            // no name.
                            bool copiar = false;
                            entrega = rd.GetString("nomentregado").Trim();
                            procid = rd.GetString("procesoid").Trim();
                            if (procid.Equals("F"))
                            {
                                copiar = true;
                            }
                            if (entrega != "" && procid.Equals("E"))
                            {
                                copiar = true;
                            }

                            if (copiar)
                            {
                                // The write-back happens only if the filter finds the local
                                // record. If the local record is missing, the remote data is
                                // dropped.
                                StateDB.Filter("\\2\\" + docid);
                                if (StateDB.RecordCount > 0)
                                {
                                    StateDB.Edit();
                                    StateDB.set_Fields("fecha recibi", rd.GetString("fentregado").Trim());
                                    StateDB.set_Fields("hora recibi", rd.GetString("hentregado").Trim());
                                    StateDB.set_Fields("nombre recibi", rd.GetString("nomentregado").Trim());
                                    StateDB.set_Fields("dni recibi", rd.GetString("nifentregado").Trim());
                                    StateDB.set_Fields("obs recibi", rd.GetString("obsentregado").Trim());
                                    StateDB.set_Fields("firma", rd.GetString("firma").Trim());
                                    // Writing proceso back can move the local record to the remote
                                    // state. The ordenentrega value is read as a string.
                                    StateDB.set_Fields("proceso", rd.GetString("procesoid").Trim());
                                    StateDB.set_Fields("orden grid", rd.GetString("ordenentrega").Trim());
                                    StateDB.Update();
                                }
                            }
                        }
                    }



                }
                catch (Exception ex)
                {
                    // The first failing record ends the walk; records after it are not uploaded or
                    // updated in this run. Both files stay open for the cleanup pass below, and
                    // are closed at the end of the method.
                    MessageBox.Show("Contacte con su servicio técnico del grupo Zalterio. Proceso 01. " + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;

                }
                finally
                {
                    conn.Dispose();
                }
                // The cursor advances only after a record finishes without error. The catch above
                // leaves the loop instead.
                this.RepartoDB.MoveNext();
            }
            // This reopen gives the cleanup pass a connection with no reader left over from the
            // walk.
            conn.Close();
            conn.Open();
            try
            {
                // Every remote row for this licence is checked against the local file, not only
                // the rows uploaded in this run.
                string sqldocids = $"SELECT docid FROM repartos_ptes WHERE licencia=?licencia";
                MySqlCommand cmddocids = new MySqlCommand(sqldocids, conn);
                cmddocids.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);
                MySqlDataReader rd2 = cmddocids.ExecuteReader();
                while (rd2.Read())
                {
                    // The remote docid is space-padded or cut to exactly 11 characters to form the
                    // local lookup key. For example, "A1234" becomes "A1234" followed by six
                    // spaces, and a 13-character id loses its last two characters.
                    string docid = (rd2.GetString("docid") + "          ").Substring(0, 11);
                    // This per-document filter replaces the proceso range filter set before the
                    // walk.
                    this.RepartoDB.Filter("\\2\\" + docid);
                    if (this.RepartoDB.RecordCount > 0)
                    {
                        string estadofd = this.RepartoDB.get_Fields("proceso");

                        // A remote row is kept only while its local record is still in state E or
                        // F. Any other state adds it to the delete list.
                        if (estadofd.Equals("E") || estadofd.Equals("F"))
                        {

                        }
                        else
                        {
                            borrarde.Add(docid);
                        }

                    }
                    else
                    {
                        // A remote row with no local record is also scheduled for deletion.
                        borrarde.Add(docid);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Contacte con su servicio técnico del grupo Zalterio. Proceso 02. " + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                conn.Dispose();
            }

            conn.Close();
            // The deletes run here on a fresh open, after the reader over docids is finished. Each
            // DELETE is a separate command, and this loop has no catch of its own.
            if (borrarde.Count > 0)
            {
                conn.Open();
                for (int i = 0; i < borrarde.Count; i++)
                {
                    string sqlborrar = $"DELETE FROM repartos_ptes WHERE licencia=?licencia AND docid=?docid";
                    MySqlCommand cmdborrar = new MySqlCommand(sqlborrar, conn);
                    cmdborrar.Parameters.AddWithValue("?licencia", GB.LicenciaZalterio);
                    // Trimming removes the padding added for the local lookup, so the key matches
                    // the docid stored remotely.
                    cmdborrar.Parameters.AddWithValue("?docid", borrarde[i].Trim());
                    cmdborrar.ExecuteNonQuery();
                }
            }

            conn.Close();
            // Clearing the flag here lets the next call run. This line is reached only when no
            // exception escapes the method.
            stopSync = false;

            // Both handles on the file are closed only after the cleanup pass, which needed
            // RepartoDB for its lookups.
            this.RepartoDB.CloseDB();
            StateDB.CloseDB();
        }  
    }
}
