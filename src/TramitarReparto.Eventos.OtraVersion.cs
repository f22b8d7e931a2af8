/*
 * Handles the delivery page's grid, popup-menu, tab and timer events. Right-clicking the completed
 * grid enables or disables popup entries from the process codes of the selected rows, and each
 * entry passes one code to Pasar_Procesos. SincronizarAsync runs Pasar_DatosMYSQL and, if the ini
 * file asks for it, Pasar_EMAILS on pool threads while the main window is disabled. Selecting tab
 * 1 starts a 60-second timer that repeats the sync, and the sincronizando flag keeps ticks from
 * overlapping a running sync.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.IO;
using System.Net.Mail;
using Microsoft.VisualBasic;
using MySql;
using MySql.Data;
using MySql.Data.MySqlClient;

namespace RepartosNet
{
    public partial class TramitarReparto : Page
    {
        /// <summary>
        /// Acts only for "popupcompletos". All five entries start enabled and each selected row can
        /// only disable some, so an entry stays on only if no selected row blocks it. With one "C"
        /// row and one "E" row selected, only ListConvertirEnFinalizados stays enabled. With
        /// nothing selected, all five stay enabled.
        /// </summary>
        private void TestProcesos(string proceso)
        {

            if (proceso == "popupcompletos")
            {
                ListPasarARepartos.IsEnabled = true;
                ListRetrocederaPendientes.IsEnabled = true;
                ListEliminarFinalizados.IsEnabled = true;
                ListConvertirEnFinalizados.IsEnabled = true;
                ListPasaraCompletos.IsEnabled = true;
                DataRowView item;

                foreach (DataRowView tempLoopVar_item in Clgrid1.SelectedItems)
                {
                    item = tempLoopVar_item;
                    var pproceso = item.Row["procesoid"].ToString();
                    // Any row not in "C" disables this entry, so it stays enabled only when every
                    // selected row is in "C".
                    if (pproceso != "C")
                    {
                        ListPasarARepartos.IsEnabled = false;
                    }

                    if (pproceso == "C")
                    {
                        ListEliminarFinalizados.IsEnabled = false;
                        ListPasaraCompletos.IsEnabled = false;
                    }

                    if (pproceso == "E")
                    {
                        ListRetrocederaPendientes.IsEnabled = false;
                        ListEliminarFinalizados.IsEnabled = false;
                    }

                    if (pproceso == "F")
                    {
                        ListConvertirEnFinalizados.IsEnabled = false;
                        ListPasarARepartos.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Disabling also dims the button to half opacity. The control passed must be a Button for
        /// the cast to yield a usable reference.
        /// </summary>
        public void LockButton(Control boton, bool action)
        {
            Button bot = boton as Button;
            if (!action)
            {
                bot.IsEnabled = false;
                bot.Opacity = 0.5d;
            }
            else
            {
                bot.IsEnabled = true;
                bot.Opacity = 1d;
            }
        }

        /// <summary>
        /// The folder name is the current time with ':', ' ', '/' and '-' removed, plus a random
        /// number from 0 to 99998, placed under GB.Direc\tmp. The time text follows the current
        /// culture's format.
        /// </summary>
        private string CrearTmpEmail()
        {
            string tempupdate = DateAndTime.Now.ToString();
            tempupdate = tempupdate.Replace(":", "");
            tempupdate = tempupdate.Replace(" ", "");
            tempupdate = tempupdate.Replace("/", "");
            tempupdate = tempupdate.Replace("-", "");
            Random numeroaleatorio = new Random();
            int numeroentero = numeroaleatorio.Next(99999);
            tempupdate = GB.Direc + "\\tmp\\" + tempupdate + Convert.ToString(numeroentero);
            // A failure to create the folder is ignored and the path is still returned.
            try
            {
                if (!Directory.Exists(tempupdate))
                {
                    Directory.CreateDirectory(tempupdate);
                }
            }
            catch 
            {
                
            }
            return tempupdate;
        }

        /// <summary>
        /// Deletes the folder and its contents. Any error, such as a missing folder, is swallowed.
        /// </summary>
        private void BorrarTmpEmail(string foldertokill)
        {
            try
            {
                Directory.Delete(foldertokill, true);
            }
            catch 
            {
                 
            }
        }

        /// <summary>
        /// ShowDialog blocks until the filter window closes, so both lists reload afterwards.
        /// </summary>
        private void BotBuscar_Click(object sender, RoutedEventArgs e)
        {
            Filtro f = new Filtro();
            f.ShowDialog();
            Buscar_Pendientes();
            Buscar_Completos();
        }

        /// <summary>
        /// If the pre-check fails, the click is marked handled and nothing is moved or reloaded.
        /// </summary>
        private void BotListo_Click(object sender, RoutedEventArgs e)
        {
            var test = RevisarAntesDeFinalizar();

            if (test == false)
            {
                e.Handled = true;
                return;
            }

            EnviaraCompletados();
            Buscar_Pendientes();
        }

        /// <summary>
        /// The popup selection is cleared before the modal dialog opens. After it closes, the data
        /// is completed and re-checked.
        /// </summary>
        private void PopCompletarRegistros_Click(object sender, MouseButtonEventArgs e)
        {
            Asigna f = new Asigna();
            PopupList.SelectedItem = null;
            f.ShowDialog();
            Completar_datos();
            RevisarAntesDeFinalizar();
        }

        private void PopupAccion_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PopupAccion.IsOpen = true;
        }

        private void PopupAccionCompletos_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TestProcesos("popupcompletos");
            PopupAccionCompletos.IsOpen = true;
        }

        /// <summary>
        /// Rows missing any of delivery date, route or delivery number are painted red, and
        /// complete rows are painted black. Items that are not DataRowView are left unchanged.
        /// </summary>
        private void Clgrid0_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (!(e.Row.Item is DataRowView row))
            {
                return;
            }

            var tmpfechae = row.Row["fentrega"].ToString().Trim();
            var tmpruta = row.Row["ruta"].ToString().Trim();
            var tmprep = row.Row["reparto"].ToString().Trim();
            if (tmpfechae != string.Empty && tmpruta != string.Empty && tmprep != string.Empty)
            {
                e.Row.Foreground = Brushes.Black;
            }
            else
            {
                e.Row.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Re-runs the pre-finalisation check on every cell-selection change in the pending grid.
        /// </summary>
        private void Clgrid0_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            RevisarAntesDeFinalizar();
        }

        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from selectors inside the tabs.
        /// Comparing with PreviousTabIndex makes only a real tab switch run this code.
        /// </summary>
        private async void TabControlReparto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fetching the control.
            var tab = sender as TabControl;
            if (PreviousTabIndex != tab.SelectedIndex)
            {
                var selected = tab.SelectedIndex;  // SelectedIndex of the tabcontrol.
                                                   // Some special handling for the different tabpages.

                switch (selected)
                {
                    // Leaving the completed tab stops the auto-sync timer.
                    case 0:
                        {
                            crono.Stop();
                            Buscar_Pendientes();
                            break;
                        }

                    case 1:
                        {
                            // ActivSincroAPP decides whether the sync runs here. SincronizarAsync
                            // then returns 0 at once unless GBpr.ActivSyncAPP is also set.
                            if (GBpr.ActivSincroAPP)
                            {
                                await SincronizarAsync();
                            }

                            Buscar_Completos();
                            if (GBpr.ActivSincroAPP)
                            {
                                this.crono.Interval = TimeSpan.FromSeconds(60.0);
                                // The handler is removed before it is added, so repeat visits to
                                // this tab leave a single subscription and one sync per tick.
                                this.crono.Tick -= Timer_Tick;
                                this.crono.Tick += Timer_Tick;
                                this.crono.Start();
                            }

                            break;
                        }
                }

                PreviousTabIndex = tab.SelectedIndex;
            }
        }

        /// <summary>
        /// Moves the selected rows to process "E".
        /// </summary>
        private void ListPasarARepartos_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Pasar_Procesos("E");
        }

        /// <summary>
        /// Moves the selected rows back to process "0" and reloads the completed list.
        /// </summary>
        private void ListRetrocederaPendientes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Pasar_Procesos("0");
            Buscar_Completos();
        }

        /// <summary>
        /// The document number is stored in GBpr.NumeroDocReparto even when it is empty. The
        /// signature window opens only for a non-empty number.
        /// </summary>
        private void ListVerFirmas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupList.SelectedItem = null;
            var row = Clgrid1.SelectedItem as DataRowView;
            if (row == null) return;
            string numerodoc = row.Row["documento"].ToString().Trim();
            GBpr.NumeroDocReparto = numerodoc;
            if (numerodoc.Equals(string.Empty)) return;
            ViewSign f = new ViewSign();
            f.ShowDialog();
        }


        private void ListPasaraCompletos_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Pasar_Procesos("C");
        }

        private void ListConvertirEnFinalizados_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Pasar_Procesos("F");
        }

        private async void BotSyncSQL_Click(object sender, RoutedEventArgs e)
        {
            await SincronizarAsync();
            Buscar_Completos();
        }

        private void SincronizarFinalizado()
        {
        }

        /// <summary>
        /// Skips this tick while a sync (manual, tab-triggered or an earlier tick) is still
        /// running.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
        {
            if (sincronizando) return;
            await SincronizarAsync();
            Buscar_Completos();
        }

        private void OptClickFiltros(object sender, RoutedEventArgs e)
        {
            Buscar_Completos();
        }

        /// <summary>
        /// Copies the three filter radio states into OptFil. IsChecked.Value needs each IsChecked
        /// to be non-null.
        /// </summary>
        private void AjustarOPTFiltros()
        {
            OptFil.Verptes = OptPendientes.IsChecked.Value;
            OptFil.Verfdos = OptTerminados.IsChecked.Value;
            OptFil.Verruta = OptEnRuta.IsChecked.Value;
        }

        /// <summary>
        /// Returns 0 without doing anything when ActivSyncAPP is off, and 1 after a full run. The
        /// main window stays disabled and the progress window stays open until both steps finish.
        /// </summary>
        private async Task<int> SincronizarAsync()
        {
            if (!GBpr.ActivSyncAPP)
            {
                return 0;
            }
            sincronizando = true;

            FRMProcesando winpr = new FRMProcesando();
            winpr.Owner = Application.Current.MainWindow;
            Application.Current.MainWindow.IsEnabled = false;
            winpr.Show();

            // Swaps the sync button for the in-progress indicator until the end of the method.
            BotSyncSQL.Visibility = Visibility.Hidden;
            BotSyncProceso.Visibility = Visibility.Visible;
            try
            {
                // The sync work runs on a pool thread so the UI stays responsive; the catch
                // reports and lets the next sync run, and the e-mail step still runs after a
                // failed sync.
                await Task.Run(() => Pasar_DatosMYSQL());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Sincronizando: " + ex.ToString());
                // Resets stopSync after a failed sync so the next sync is not blocked.
                stopSync = false;
            }

            // Reads key "emailautomatico" of section "RepartosAPP" in
            // GB.Direc\ges00net{GB.Comun}.ini. E-mailing runs only when the value is exactly "1".
            var ini = new IniFile($"{GB.Direc}\\ges00net{GB.Comun}.ini");
            var emailauto = ini.Read("RepartosAPP", "emailautomatico");
            if (emailauto.Equals("1"))
            {
                // A fresh temporary folder is stored in FoldertosavePDF before Pasar_EMAILS runs.
                // It is deleted afterwards whether or not sending failed, because the catch only
                // shows the message.
                FoldertosavePDF = CrearTmpEmail();
                try
                {
                    await Task.Run(() => Pasar_EMAILS());
                }
                catch (Exception exemail)
                {
                    MessageBox.Show("Error Enviando email : " + exemail.Message);
                }
                BorrarTmpEmail(FoldertosavePDF);
            }

            // Restores the buttons, re-enables the main window and clears the flag, so timer ticks
            // can sync again.
            BotSyncSQL.Visibility = Visibility.Visible;
            BotSyncProceso.Visibility = Visibility.Hidden;
            Application.Current.MainWindow.IsEnabled = true;
            winpr.Close();
            sincronizando = false;
            return 1;
        }

        /// <summary>
        /// Runs the delete-and-send step for finished rows, then reloads the completed list.
        /// </summary>
        private void ListEliminarFinalizados_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            BorrarYMandaraFinalizados();
            Buscar_Completos();
        }
    }
}
