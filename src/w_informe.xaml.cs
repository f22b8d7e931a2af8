/*
 * Loads records from two data files into the window's GridInf grid and lets the user print it or
 * copy its selected rows. The constructor calls CargarDatos once per file. Each call reads the
 * filtered records into a DataTable, then either binds it to GridInf or merges it into the table
 * the grid already shows. Bot_Click sends clicks to printDG or CopyGrid by button name. Both read
 * GridInf's rows as DataRowView, so they depend on the DataView binding set up in CargarDatos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para Informe.xaml
    /// </summary>
    public partial class Informe : Window
    {
        public Informe()
        {
            // This has to run before ConfiguracionGeneral, because CargarDatos reads and binds
            // GridInf.
            InitializeComponent();

            ConfiguracionGeneral();
        }

        private void ConfiguracionGeneral()
        {
            // Each call adds the records of its file to the rows the grid already shows.
            CargarDatos(0);// estaban cargados en este orden
            CargarDatos(1); // estaban cargados en este orden
        }

        /// <summary>
        /// Reads one file through an NSFile cursor into seven named columns. NumFichero 0 or any
        /// negative value opens "repa2", and any positive value opens "repaf". The file is opened,
        /// filtered, walked with MoveNext until Eof, and closed, all inside one Dispatcher.Invoke.
        /// </summary>
        private async void CargarDatos(int NumFichero=0)
        {
            // This stays a detached grid unless records are found. With no filter entries or no
            // matching records, the ItemsSource assignment below lands on this throwaway grid and
            // GridInf is left as it was.
            DataGrid dg = new DataGrid();
            DataTable datost = new DataTable();
            string fileToopen = "repa2";
            if (NumFichero >0 )
                fileToopen = "repaf";
            await Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {

                    NSNFileControL.NSFile afichero = new NSNFileControL.NSFile();
                    // The path is built from GB.Direc, a backslash, the file name, GB.Comun and
                    // GB.DBformat, and GB.Direc is also passed as the second argument.
                    afichero.OpenFile(GB.Direc + "\\" + fileToopen + GB.Comun + GB.DBformat, (GB.Direc));
                    string where = "proceso > '0'";
                    // Records are read only when GBpr.Filterdat has entries. Each entry is joined
                    // with " and ", so the entries "a='1'" and "b='2'" give "proceso > '0' and
                    // a='1' and b='2'".
                    if (GBpr.Filterdat.Count >0)
                    {
                        foreach (string item in GBpr.Filterdat)
                        {
                            where += " and " + item;
                        }

                        afichero.Filter(where);
                        // The cursor is moved to the first record after filtering, so the loop
                        // below starts at the top of the filtered set.
                        afichero.MoveFirst();


                        if (afichero.RecordCount > 0)
                        {
                            dg = GridInf;
                            // The columns are added only when records exist. Both files get the
                            // same column names, which lets Merge line up their columns.
                            datost.Columns.Add("codigo");
                            datost.Columns.Add("nombre");
                            datost.Columns.Add("documento");
                            datost.Columns.Add("fdoc");
                            datost.Columns.Add("fentrega");
                            datost.Columns.Add("transportista");
                            datost.Columns.Add("comentario");
                            while (!(afichero.Eof))
                            {
                                // The documento column holds tipo and documento joined into one
                                // value, and comentario comes from the "obs recibi" field.
                                datost.Rows.Add(afichero.Fields["cuenta cliente"], afichero.Fields["nombre cliente"],afichero.Fields["tipo"]+ afichero.Fields["documento"], afichero.Fields["fecha documento"],
                                afichero.Fields["fecha entrega"], afichero.Fields["transportista"],afichero.Fields["obs recibi"]);
                                afichero.MoveNext();
                            }

                        }
                    }

                    afichero.CloseDB();
                    // The table has no primary key, so Merge appends the second file's rows after
                    // the first file's rows instead of matching them.
                    if (dg.ItemsSource is DataView shown) { shown.Table.Merge(datost); }
                    else { dg.ItemsSource = datost.AsDataView(); }

                    afichero = null;
                    dg = null;
                });
            });
        }
        /// <summary>
        /// Builds a FlowDocument holding the title and a table of the grid's visible columns, then
        /// sends it to the printer chosen in the dialog.
        /// </summary>
        private void printDG(DataGrid dtg, string title)
        {
            string header;

            // Esconder columnas que no se ven
            foreach (DataGridColumn column in dtg.Columns)
            {
                // Of the columns CargarDatos creates, only nombre, documento and comentario match
                // this list. The columns hidden here are shown again in the on-screen grid after
                // printing.
                header = column.Header.ToString().ToLower();
                switch (header)
                {
                    case ("nombre"):
                    case ("rep"):
                    case ("direccion"):
                    case ("desc. ruta"):
                    case ("comentario"):
                    case ("f.entrega"):
                    case ("documento"):
                        break;


                    default:
                        column.Visibility = Visibility.Hidden;
                        break;
                }
            }


            PrintDialog printDialog = new PrintDialog();
            // The document is built and printed only when the user confirms the dialog.
            if (printDialog.ShowDialog() == true)
            {
                FlowDocument fd = new FlowDocument();

                #region Añadir cabecera
                //title
                Paragraph pg = new Paragraph(new Run(title));
                pg.FontStyle = dtg.FontStyle;
                pg.FontFamily = dtg.FontFamily;
                pg.FontSize = 18;
                fd.Blocks.Add(pg);
                #endregion

                Table tbl = new Table();
                TableRowGroup trg = new TableRowGroup();
                TableRow tr = new TableRow(); // header row
                // The page is as wide as the printable area, so the table stays on the paper.
                fd.PageWidth = printDialog.PrintableAreaWidth; 
               
                fd.PageHeight = printDialog.PrintableAreaHeight;
                fd.BringIntoView();
                fd.TextAlignment = TextAlignment.Center;
                fd.ColumnWidth = 793;

                tbl.CellSpacing = 0;
                // printco counts only the cells actually added, so tr.Cells[printco] is always the
                // cell just created even when hidden columns are skipped.
                int printco = -1;
                List<string> headersList = dtg.Columns.Select(e => e.Header.ToString()).ToList();
                // Add Header 

                for (int i = 0; i < headersList.Count; i++)
                {
                    if ((dtg.Columns[i].Visibility)==Visibility.Visible )
                    {
                        printco++;
                        tr.Cells.Add(new TableCell(new Paragraph(new Run(headersList[i]))));
                        tr.Cells[printco].ColumnSpan = 2;
                        tr.Cells[printco].Padding = new Thickness(4);
                        tr.Cells[printco].BorderBrush = Brushes.Black;
                        tr.Cells[printco].FontWeight = FontWeights.Bold;
                        tr.Cells[printco].Background = Brushes.DarkGray;
                        tr.Cells[printco].Foreground = Brushes.White;
                        tr.Cells[printco].BorderThickness = new Thickness(1, 1, 1, 1);
                    }


                }
                // add Body
                trg.Rows.Add(tr);
                tbl.RowGroups.Add(trg);
                for (int i = 0; i < dtg.Items.Count; i++)
                {
                    DataRowView rowObj = (DataRowView)dtg.Items.GetItemAt(i);
                    tbl.BorderBrush = Brushes.Gray;
                    tbl.BorderThickness = new Thickness(1, 1, 0, 0);
                    tbl.FontStyle = dtg.FontStyle;
                    tbl.FontFamily = dtg.FontFamily;
                    tbl.FontSize = 13;
                    //group 
                    trg = new TableRowGroup();
                    tr = new TableRow();

                    printco = -1;
                    // Value j of the row is paired with grid column j, so this relies on the
                    // grid's columns being in the same order as the DataTable's columns.
                    for (int j = 0; j < rowObj.Row.ItemArray.Count(); j++)
                    {
                        if ((dtg.Columns[j].Visibility) == Visibility.Visible)
                        {
                            printco++;
                            tr.Cells.Add(new TableCell(new Paragraph(new Run(rowObj.Row.ItemArray[j].ToString()))));
                            tr.Cells[printco].ColumnSpan = 2;
                            tr.Cells[printco].Padding = new Thickness(4);
                            tr.Cells[printco].BorderBrush = Brushes.DarkGray;
                            tr.Cells[printco].BorderThickness = new Thickness(0, 0, 1, 1);
                        }  
                    }
                    trg.Rows.Add(tr);

                    tbl.RowGroups.Add(trg);
                }
                fd.Blocks.Add(tbl);

                // Pagination comes from the document's own paginator, using the page size set from
                // the printable area.
                printDialog.PrintDocument(((IDocumentPaginatorSource)fd).DocumentPaginator, "");
            }
            // This runs whether the print was confirmed or cancelled, and it makes every column
            // visible, including any that were hidden before printing.
            foreach (DataGridColumn column in dtg.Columns)
            {
                column.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds tab-separated text with one header line of all column headers, then one line for
        /// each selected row. Every value, the last one included, is followed by a tab, and every
        /// line ends in CRLF. Two selected rows give three lines. Row values are read by index up
        /// to the grid's column count.
        /// </summary>
        private void CopyGrid(DataGrid dtg, string title)
        {
            string ColCabecera ="";
            int NumCol = dtg.Columns.Count;

            foreach (System.Windows.Controls.DataGridColumn col  in dtg.Columns)
            {
                ColCabecera +=  col.Header.ToString() + "\t"; ;
            }
            ColCabecera += "\r\n";


            foreach (DataRowView row in dtg.SelectedItems)
            {
                for(int i =0; i< NumCol; i++)
                    ColCabecera +=  row.Row[i].ToString()+"\t"; ;
                ColCabecera += "\r\n";
            }  

            // The Windows Forms clipboard is used to place the text, so it can be pasted into
            // other applications.
            System.Windows.Forms.Clipboard.SetText(ColCabecera);
            MessageBox.Show("La selección ha sido Copiada. \r\nAhora puede pegarlo en cualquier aplicación Office", "Nota", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Buttons are told apart by their lowercased Name. A button with any other name does
        /// nothing.
        /// </summary>
        private void Bot_Click(object sender, RoutedEventArgs e)
        {
            Button boton = (Button)sender;
            switch (boton.Name.ToLower())
            {
               
               
                case ("botprint"):
                    printDG(GridInf, "Impresión");
                    break;
                case ("botcopy"):

                    CopyGrid(GridInf, "Impresión");
                    break;
              
               
            }
        }
    }
}
