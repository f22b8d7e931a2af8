/*
 * Handles the events of the delivery page's two tabs: Clgrid0 shows the pending rows and Clgrid1
 * the rows of the second tab, each with a procesoid code such as "C", "E", "F" or "0". Popup
 * entries move the selected Clgrid1 rows between those codes through Pasar_Procesos, blocking
 * until it ends, and the lists are then reloaded with Buscar_Completos and Buscar_Finalizados. The
 * second tab also syncs through SincronizarAsync, started by a button and by a 60-second crono
 * timer, and the shared sincronizando flag keeps these runs from overlapping. Settings and dialog
 * answers pass through the static GB and GBpr fields, and checkbox state is copied into OptFil
 * before each reload.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para P_TramitarReparto.xaml
    /// </summary>
    /// 
    public partial class TramitarReparto : Page
    {
        /// <summary>
        /// Enables all five popup entries, then disables every entry that does not fit at least one
        /// selected Clgrid1 row, so an entry stays on only if it fits the whole selection. For
        /// example, a selection with one "C" row and one "F" row leaves only
        /// ListRetrocederaPendientes enabled. An empty selection leaves all five enabled, and any
        /// other proceso value changes nothing.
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

                foreach (DataRowView dr in Clgrid1.SelectedItems)
                {
                    string testproc = dr.Row["procesoid"].ToString();
                    // ListPasarARepartos, which sends "E", stays enabled only when every selected
                    // row is "C".
                    if (testproc != "C")
                    {
                        ListPasarARepartos.IsEnabled = false;
                    }
                    if (testproc == "C")
                    {
                        ListEliminarFinalizados.IsEnabled = false;
                        ListPasaraCompletos.IsEnabled = false;
                    }
                    if (testproc == "E")
                    {
                        ListRetrocederaPendientes.IsEnabled = false;
                        ListEliminarFinalizados.IsEnabled = false;
                    }
                    if (testproc == "F")
                    {
                        ListConvertirEnFinalizados.IsEnabled = false;
                        ListPasarARepartos.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Always prints Clgrid1, whichever tab is showing.
        /// </summary>
        private void ImprimirReporte()
        {
            printDG(Clgrid1, "Impresión");
        }

        /// <summary>
        /// boton must actually be a Button, because the as cast gives null for any other control
        /// and the next assignment then throws NullReferenceException. Dimming to half opacity is
        /// the visual sign that the button is locked.
        /// </summary>
        public void LockButton(Control boton, bool action)
        {

            var clickedButton = boton as Button;

            if (!action)
            {
                clickedButton.IsEnabled = false;
                clickedButton.Opacity = .5;
            }
            else
            {
                clickedButton.IsEnabled = true;
                clickedButton.Opacity = 1;
            }
        }

        /// <summary>
        /// Builds a folder name under GB.Direc\tmp from the current time, formatted by the current
        /// culture with ':', ' ', '/' and '-' removed, and adds a random number from 0 to 99998 so
        /// that two calls within the same second are unlikely to collide.
        /// </summary>
        private string CrearTmpEmail()
        {
            string date1 = DateTime.Now.ToString();
            date1 = date1.Replace(":", "");
            date1 = date1.Replace(" ", "");
            date1 = date1.Replace("/", "");
            date1 = date1.Replace("-", "");
            var rdn = new Random();
            int rnn = rdn.Next(99999);

            date1 = GB.Direc + "\\tmp\\" + date1 + Convert.ToString(rnn);
            // Any failure to create the folder is swallowed, so the caller gets the path even when
            // the folder does not exist.
            try
            {
                if (!Directory.Exists(date1))
                {
                    Directory.CreateDirectory(date1);
                }
            }
            catch { }

            return date1;
        }

        /// <summary>
        /// Deletes the folder and everything in it. Any error, such as a missing folder or a file
        /// still in use, is ignored and can leave the folder behind.
        /// </summary>
        private void BorrarTmpEmail(string foldertokill)
        {
            try
            {
                Directory.Delete(foldertokill, true);
            }
            catch { }
        }

        /// <summary>
        /// Collapses every column whose header is not on the list, prints only the visible columns
        /// as a FlowDocument table, and then sets every column back to Visible. That last step also
        /// shows any column that was collapsed before the call.
        /// </summary>
        public void printDG(DataGrid dgGrid, string title)
        {
            //Creacion del documento e inicializacion
            #region
            foreach (DataGridColumn column in dgGrid.Columns)
            {
                // Lowercasing makes the match case-insensitive, so a header written as "F.Entrega"
                // still keeps its column.
                var clm = column.Header.ToString().ToLower();
                switch (clm)
                {
                    case "rep":
                    case "nombre":
                    case "desc. ruta":
                    case "documento":
                    case "f.entrega":
                    case "comentario":
                    case "direccion":
                        {
                            continue;
                        }
                    default:
                        break;
                }

                column.Visibility = Visibility.Collapsed;
            }

            var printDlg = new PrintDialog();
            // ShowDialog returns bool?, so only an explicit true prints. A cancelled dialog still
            // reaches the loop at the end that restores the columns.
            if (printDlg.ShowDialog() == true)
            {
                var flowDoc = new FlowDocument();
                var docHdr = new Paragraph(new Run(title));
                docHdr.FontStyle = dgGrid.FontStyle;
                docHdr.FontFamily = dgGrid.FontFamily;
                docHdr.FontSize = 18;
                flowDoc.Blocks.Add(docHdr);
                var table = new Table();
                var theader = new TableRowGroup();
                var headerRow = new TableRow();
                flowDoc.PageWidth = printDlg.PrintableAreaWidth;
                flowDoc.PageHeight = printDlg.PrintableAreaHeight;
                flowDoc.BringIntoView();
                flowDoc.TextAlignment = TextAlignment.Center;
                flowDoc.ColumnWidth = 793;
                table.CellSpacing = 0;
                var headerValues = dgGrid.Columns.Select(e => e.Header.ToString()).ToList();

                //Cabecera con el nombre de las columnas del DataGrid
                var cellAdded = -1;
                // k indexes the grid columns, while cellAdded counts only the cells already added.
                // For example, with only columns 0 and 2 visible, k=2 writes cell 1.
                for (var k = 0; k < headerValues.Count; k++)
                {
                    if (dgGrid.Columns[k].Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    cellAdded++;
                    headerRow.Cells.Add(new TableCell(new Paragraph(new Run(headerValues[k]))));
                    // Header and body cells share the same ColumnSpan and Padding, so the printed
                    // columns line up.
                    headerRow.Cells[cellAdded].ColumnSpan = 2;
                    headerRow.Cells[cellAdded].Padding = new Thickness(4);
                    headerRow.Cells[cellAdded].BorderBrush = Brushes.Black;
                    headerRow.Cells[cellAdded].FontWeight = FontWeights.Bold;
                    headerRow.Cells[cellAdded].Background = Brushes.DarkGray;
                    headerRow.Cells[cellAdded].Foreground = Brushes.White;
                    headerRow.Cells[cellAdded].BorderThickness = new Thickness(1, 1, 1, 1);
                }
                theader.Rows.Add(headerRow);
                table.RowGroups.Add(theader);

                //Creación del contenido del body con los datos del DataGrid
                for (var i = 0; i < dgGrid.Items.Count; i++)
                {
                    // Every grid item must be a DataRowView for this cast to succeed.
                    var rowContents = (DataRowView)dgGrid.Items.GetItemAt(i);

                    table.BorderBrush = Brushes.Gray;
                    table.BorderThickness = new Thickness(1, 1, 0, 0);
                    table.FontStyle = dgGrid.FontStyle;
                    table.FontFamily = dgGrid.FontFamily;
                    table.FontSize = 13;

                    // Each data row goes into its own TableRowGroup.
                    var tbody = new TableRowGroup();
                    var newRow = new TableRow();
                    cellAdded = -1;
                    // The j-th value of the row is paired with the j-th grid column. This works
                    // only while the DataTable has no more columns than the grid and keeps the
                    // same order.
                    for (var j = 0; j < rowContents.Row.ItemArray.Count(); j++)
                    {
                        if (dgGrid.Columns[j].Visibility != Visibility.Visible)
                        {
                            continue;
                        }

                        cellAdded++;
                        newRow.Cells.Add(new TableCell(new Paragraph(new Run(rowContents.Row.ItemArray[j].ToString()))));
                        newRow.Cells[cellAdded].ColumnSpan = 2;
                        newRow.Cells[cellAdded].Padding = new Thickness(4);
                        newRow.Cells[cellAdded].BorderBrush = Brushes.DarkGray;
                        newRow.Cells[cellAdded].BorderThickness = new Thickness(0, 0, 1, 1);
                    }
                    tbody.Rows.Add(newRow);
                    table.RowGroups.Add(tbody);

                }

                //Adición de la tabla al documento
                flowDoc.Blocks.Add(table);

                //Impresión del documento
                printDlg.PrintDocument(((IDocumentPaginatorSource)flowDoc).DocumentPaginator, "");
            }
            foreach (DataGridColumn column in dgGrid.Columns)
            {
                column.Visibility = Visibility.Visible;
            }
            #endregion
        }

        /// <summary>
        /// Opens the modal Filtro dialog and, after it closes, shows or hides OptCerrados according
        /// to GBpr.LeerFinalizados before reloading all three lists.
        /// </summary>
        private void BotBuscar_Click(object sender, RoutedEventArgs e)
        {
            Filtro formFiltro = new Filtro();
            formFiltro.ShowDialog();

            if (GBpr.LeerFinalizados)
            {
                OptCerrados.Visibility = Visibility.Visible;
                OptCerrados.IsChecked = true;
            }
            else
            {
                OptCerrados.Visibility = Visibility.Collapsed;
                OptCerrados.IsChecked = false;
            }

            Buscar_Pendientes();
            // Runs before the second-tab searches, so OptFil already holds the new OptCerrados
            // state when they run.
            AjustarOPTFiltros();
            Buscar_Completos();
            Buscar_Finalizados();
        }

        private void BotPrint_Click(object sender, RoutedEventArgs e)
        {
            ImprimirReporte();
        }

        /// <summary>
        /// When the check fails, e.Handled stops the routed Click from bubbling further, and
        /// nothing is sent or reloaded.
        /// </summary>
        private void BotListo_Click(object sender, RoutedEventArgs e)
        {
            bool resultfinal = RevisarAntesDeFinalizar();
            if (!resultfinal)
            {
                e.Handled = true;
                return;
            }
            else
            {
                EnviaraCompletados();
                Buscar_Pendientes();
            }
        }

        /// <summary>
        /// Once the modal Asigna dialog closes, the data is completed and checked again. The
        /// check's result is discarded here.
        /// </summary>
        private void PopCompletarRegistros_Click(object sender, MouseButtonEventArgs e)
        {
            Asigna formAsigna = new Asigna();
            PopupList.SelectedItem = null;
            formAsigna.ShowDialog();
            Completar_datos();
            RevisarAntesDeFinalizar();
        }

        private void PopupAccion_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PopupAccion.IsOpen = true;
        }

        private void PopupAccionCompletos_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Must run before the popup opens so that its entries match the current selection.
            TestProcesos("popupcompletos");
            PopupAccionCompletos.IsOpen = true;
        }

        /// <summary>
        /// Colours the row red when fentrega, ruta or reparto is empty after trimming (a DBNull
        /// value prints as empty). Both branches set a colour, so a row container reused by
        /// virtualization never keeps the previous row's colour.
        /// </summary>
        private void Clgrid0_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataRowView dr = e.Row.Item as DataRowView;

            if (dr == null)
            {
                return;
            }
            string tedatofecha = dr["fentrega"].ToString().Trim();
            string tedatoruta = dr["ruta"].ToString().Trim();
            string tedatoreparto = dr["reparto"].ToString().Trim();

            if ((tedatofecha != string.Empty && tedatoruta != string.Empty && tedatoreparto != string.Empty))
            {
                e.Row.Foreground = Brushes.Black;
            }
            else
            {
                e.Row.Foreground = Brushes.Red;
            }
        }

        private void Clgrid0_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            RevisarAntesDeFinalizar();
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes in grids inside the
        /// tabs also reach this handler. The PreviousTabIndex check ignores every event that does
        /// not change the tab.
        /// </summary>
        private void TabControlReparto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var bc = new BrushConverter();
            var isc = (SolidColorBrush)bc.ConvertFrom("#FFB284F1");
            var tc = sender as TabControl;
            var ti = tc.SelectedIndex;

            if (PreviousTabIndex == tc.SelectedIndex)
            {
                return;
            }

            switch (ti)
            {
                case 0:
                    Listpendientes.Opacity = 1;
                    Listpendientes.Background = isc;
                    ListListos.Opacity = 0.2;
                    ListListos.Background = Brushes.Gray;
                    // Stopping crono here means the timed sync runs only while the second tab is
                    // open.
                    crono.Stop();
                    Buscar_Pendientes();
                    break;
                case 1:
                    ListListos.Opacity = 1;
                    ListListos.Background = isc;
                    Listpendientes.Opacity = 0.2;
                    Listpendientes.Background = Brushes.Gray;

                    // ActivSyncAPP and ActivSincroAPP are separate flags. When ActivSincroAPP is
                    // true, the sync button ends up enabled whatever ActivSyncAPP says.
                    if (!GBpr.ActivSyncAPP)
                    {
                        BotSyncSQL.Opacity = 0.1;
                        BotSyncSQL.IsEnabled = false;
                    }
                    if (GBpr.ActivSincroAPP)
                    {
                        BotSyncSQL.IsEnabled = true;
                        BotSyncSQL.Opacity = 1;
                        // This call is not awaited: it returns at its first await, so the searches
                        // that follow run while the sync is still working on a pool thread.
                        SincronizarAsync();
                        Buscar_Completos();
                        Buscar_Finalizados();
                    }
                    AjustarOPTFiltros();
                    Buscar_Completos();
                    Buscar_Finalizados();

                    if (GBpr.ActivSincroAPP)
                    {
                        crono.Interval = TimeSpan.FromSeconds(60);
                        // Removing the handler before adding it keeps repeated visits to this tab
                        // from attaching Timer_Tick twice. Removing a handler that is not attached
                        // does nothing.
                        crono.Tick -= Timer_Tick;
                        crono.Tick += Timer_Tick;
                        crono.Start();
                    }
                    break;
            }
            // Recorded for every index, including tabs other than 0 and 1.
            PreviousTabIndex = tc.SelectedIndex;
        }

        private void ListPasarARepartos_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Blocks the UI thread until the rows are moved to "E". Unlike the move back to
            // pending, this handler does not reload the lists.
            Task.WaitAll(Pasar_Procesos("E"));
        }

        private void ListRetrocederaPendientes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // "0" moves the rows back to pending, and then both lists of this tab are reloaded.
            Task.WaitAll(Pasar_Procesos("0"));
            Buscar_Completos();
            Buscar_Finalizados();
        }

        private void ListVerFirmas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupList.SelectedItem = null;

            // Uses only SelectedItem, the first selected row, even when several rows are selected.
            DataRowView dr = Clgrid1.SelectedItem as DataRowView;
            if (dr == null)
            {
                return;
            }
            string docnumero = dr.Row["documento"].ToString().Trim();
            string proceso = dr.Row["procesoid"].ToString().Trim();
            // The GBpr values are stored before the empty check, so they change even when ViewSign
            // is not shown.
            GBpr.NumeroDocReparto = docnumero;
            GBpr.TipoProcesoReparto = proceso;

            if (docnumero.Equals(string.Empty))
            {
                return;
            }

            ViewSign formSign = new ViewSign();
            formSign.ShowDialog();
        }

        private void ListPasaraCompletos_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Task.WaitAll(Pasar_Procesos("C"));
        }

        private void ListConvertirEnFinalizados_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Task.WaitAll(Pasar_Procesos("F"));
        }

        /// <summary>
        /// SincronizarAsync already turns Trabajando off when it finishes, so this outer call keeps
        /// it on through the reloads as well. If a sync is already running, the await returns at
        /// once and the lists are reloaded anyway.
        /// </summary>
        private async void BotSyncSQL_Click(object sender, RoutedEventArgs e)
        {
            Trabajando(true);
            await SincronizarAsync();
            AjustarOPTFiltros();
            Buscar_Completos();
            Buscar_Finalizados();
            Trabajando(false);
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // A tick that arrives while a sync is running is skipped rather than queued.
            if (sincronizando) return;
            await SincronizarAsync();
            AjustarOPTFiltros();
            Buscar_Completos();
            Buscar_Finalizados();
        }

        private void OptClickFiltros(object sender, RoutedEventArgs e)
        {
            AjustarOPTFiltros();
            Buscar_Completos();
            Buscar_Finalizados();
        }

        /// <summary>
        /// Each option must be checked or unchecked, because reading .Value from a null
        /// (indeterminate) IsChecked throws InvalidOperationException.
        /// </summary>
        private void AjustarOPTFiltros()
        {
            OptFil.Verptes = OptPendientes.IsChecked.Value;
            OptFil.Verfdos = OptTerminados.IsChecked.Value;
            OptFil.Verruta = OptEnRuta.IsChecked.Value;
            OptFil.VerCerrados = OptCerrados.IsChecked.Value;
        }

        private async Task SincronizarAsync()
        {
            // The flag is set before the first await, so any later call made before this run ends
            // returns at the guard.
            if (sincronizando) return;
            sincronizando = true;
           Trabajando(true);

            await Task.Run(() =>
            {
                try
                {
                    // An error here is shown in a message box, and the sync still goes on to the
                    // e-mail step.
                    Pasar_DatosMYSQL();
                }
                catch (Exception ep)
                {
                    System.Windows.MessageBox.Show("Error Sincronizando: " + ep.ToString());
                    stopSync = false;
                }

                // The ini file is read again on every sync. A missing file, section or key gives
                // an empty string, so e-mails are sent only when the value is exactly "1".
                var appfile = new IniFile(GB.Direc + "\\ges00net" + GB.Comun + ".ini");
                var xEmailAuto = appfile.Read("RepartosAPP", "emailautomatico");

                if (xEmailAuto.Equals("1"))
                {
                    // Each run gets its own temporary folder, stored in FoldertosavePDF, which is
                    // deleted after sending whether or not sending failed.
                    FoldertosavePDF = CrearTmpEmail();
                    try
                    {
                        Task.WaitAll(Pasar_EMAILS());
                    }
                    catch (Exception exds)
                    {
                        // Task.WaitAll wraps failures in an AggregateException, so Message here is
                        // the aggregate's general text, not the inner error.
                        System.Windows.MessageBox.Show("Error Enviando email : " + exds.Message);			
                    }
                    BorrarTmpEmail(FoldertosavePDF);
                }
            });
            Trabajando(false);
            sincronizando = false;
        }

        private void ListEliminarFinalizados_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both confirmations share the static GB message fields and GB.MsgAnswer, where 0
            // cancels. The page is dimmed while each modal dialog is open.
            GB.MsgError = "¿QUIERE CERRAR DEFINITIVAMENTE ESTAS ORDENES DE REPARTO?";
            GB.MsgError2 = "Nota: Una vez cerrado por completo no podrá recuperar estos repartos";
            this.Opacity = 0.2;
            var formMsg = new Windows.Msg();
            formMsg.ShowDialog();
            this.Opacity = 1;
            if (GB.MsgAnswer == 0)
            {
                return;
            }

            //comprobar si son completos o finalizados o pendientes
            bool noesfirmado = false;
            // The second warning appears only when at least one selected row is not "F".
            foreach (DataRowView dr in Clgrid1.SelectedItems)
            {
                string proceso = dr.Row["procesoid"].ToString();
                if (proceso != "F")
                {
                    noesfirmado = true;
                }
            }
            if (noesfirmado)
            {
                GB.MsgError = "HAY REPARTOS QUE NO ESTÁN FINALIZADOS";
                GB.MsgError2 = "Nota:Tiene repartos seleccionados sin Firmar ni finalizados. No podrá recuperarlos. ¿SEGURO?";
                this.Opacity = 0.2;
                var formMsgs = new Windows.Msg();
                formMsgs.ShowDialog();
                this.Opacity = 1;
                if (GB.MsgAnswer == 0)
                {
                    return;
                }
            }

            Task.WaitAll(BorrarYMandaraFinalizados());

            Buscar_Completos();
            Buscar_Finalizados();
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes resize the grids, each with a fixed margin; for example, a
            // height of 700 gives Clgrid0 600 and Clgrid1 550.
            if (e.HeightChanged)
            {
                Clgrid0.Height = e.NewSize.Height - 100;
                BordePendiente.Height = e.NewSize.Height - 100;
                Clgrid1.Height = e.NewSize.Height - 150;
                BordeListos.Height = e.NewSize.Height - 150;
            }
        }

        /// <summary>
        /// Opens the modal Informe dialog and reloads nothing after it closes.
        /// </summary>
        private void BotInforme_Click(object sender, RoutedEventArgs e)
        {
            Informe formInforme = new Informe();
            formInforme.ShowDialog();
        }
    }
}
