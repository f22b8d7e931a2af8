using MahApps.Metro.IconPacks;
using MySql.Data.MySqlClient;
using NSNFileControL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static RepartosNet.ClassPDF;
using Uri = System.Uri;

#pragma warning disable CS0618
#pragma warning disable CS1998

namespace RepartosNet
{
    public partial class TramitarReparto : Page, System.Windows.Markup.IComponentConnector
    {
        internal Popup PopupAccion;
        internal ListBox PopupList;
        internal ListBoxItem List_Completar;
        internal ListBoxItem List_PasarFinalizados;
        internal Popup PopupAccionCompletos;
        internal ListBox PopupListC;
        internal ListBoxItem ListVerFirma;
        internal ListBoxItem ListRetrocederaPendientes;
        internal ListBoxItem ListPasarARepartos;
        internal ListBoxItem ListPasaraCompletos;
        internal ListBoxItem ListConvertirEnFinalizados;
        internal ListBoxItem ListEliminarFinalizados;
        internal FontAwesome.WPF.ImageAwesome SpinRueda;
        internal Button Botbuscar;
        internal Button BotInforme;
        internal Button Botprint;
        internal Button Botmoverpendiente;
        internal Button Botmoverlisto;
        internal Button BotSyncSQL;
        internal StackPanel panelPendiente;
        internal TabControl TabControlReparto;
        internal TabItem Listpendientes;
        internal Border BordePendiente;
        internal DataGrid Clgrid0;
        internal TabItem ListListos;
        internal ToggleButton OptEnRuta;
        internal ToggleButton OptPendientes;
        internal ToggleButton OptTerminados;
        internal ToggleButton OptCerrados;
        internal Border BordeListos;
        internal DataGrid Clgrid1;
        private bool _contentLoaded;

        public PackIconMaterialDesign IconoIncompleto
        {
            // A new icon is built on every read. A WPF element can have only one parent, so each
            // place that shows it needs its own instance.
            get => new PackIconMaterialDesign() { Kind = (PackIconMaterialDesignKind)671, Height = 16d, Width = 16d };
        }

        /// <summary>
        /// The COM class is created from its CLSID as a field initializer, so it runs before the
        /// constructor body. If that class is not registered, building the page throws.
        /// </summary>
        public NSFile RepartoDB = (NSFile)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("242E2B4E-1A41-4DE1-9809-E37D9B444E08")));
        public bool stopSync = false;
        public int PreviousTabIndex = 0;
        public int PosDG = 0;
        private readonly OpcionFiltros OptFil = new OpcionFiltros();
        public DispatcherTimer crono = new DispatcherTimer();
        public Dictionary<string, object> controles = new Dictionary<string, object>();
        private readonly string DbHost = "db-server.example";
        private readonly string DbName = "ldroid";
        private readonly string DbUser = "<DB_USER>";
        private readonly string DbPass = "<DB_PASSWORD>";
        private string FoldertosavePDF = "";
        public double BorderHeight = 0d;
        public double Frameheight = 0d;
        private FRMProcesando VisuWinProcesando = new FRMProcesando();

        public TramitarReparto()
        {
            // The control fields above stay null until InitializeComponent connects them, so
            // nothing may use them before this call.
            InitializeComponent();
            Configuracion_general();
        }
        private void Configuracion_general()
        {
            // Both filter collections are emptied each time a page is built, so a new page starts
            // without entries left over from earlier.
            GBpr.Filterdat.Clear();
            GBpr.Filtercomplete.Clear();
        }
    }
}
