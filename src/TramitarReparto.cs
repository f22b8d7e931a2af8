using MahApps.Metro.IconPacks;
using NSNFileControL;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RepartosNet
{
    public partial class TramitarReparto : Page
    {
        public PackIconMaterialDesign IconoIncompleto
        {
            // A new icon is built on every read. A WPF element can have only one parent, so each
            // place that shows it needs its own instance.
            get => new PackIconMaterialDesign() { Kind = (PackIconMaterialDesignKind)671, Height = 16d, Width = 16d };
        }

        public NSFile RepartoDB = new NSFile();
        public bool stopSync = false;
        // True while SincronizarAsync runs: a timer tick, or another call, then starts no second sync
        // beside it (the two would share FoldertosavePDF).
        private bool sincronizando = false;
        public int PreviousTabIndex = 0;
        public int PosDG = 0;
        private readonly OpcionFiltros OptFil = new OpcionFiltros();
        public DispatcherTimer crono = new DispatcherTimer();
        public Dictionary<string, object> controles = new Dictionary<string, object>();
        private string DbHost = "db-server.example";
        private string DbName = "ldroid";
        private string DbUser = "<DB_USER>";
        private string DbPass = "<DB_PASSWORD>";
        private string FoldertosavePDF = "";
        public double BorderHeight = 0d;
        public double Frameheight = 0d;
        private FRMProcesando VisuWinProcesando = new FRMProcesando();

        public TramitarReparto()
        {
            // The control fields generated from the XAML stay null until InitializeComponent
            // connects them, so nothing may use them before this call.
            InitializeComponent();
            Configuracion_general();
        }
        private void Configuracion_general()
        {
            // Both filter collections are emptied each time a page is built, so a new page starts
            // without entries left over from earlier.
            GBpr.Filterdat.Clear();
            GBpr.Filtercomplete.Clear();
            // The app sync settings come from the same [RepartosAPP] section that SincronizarAsync
            // reads "emailautomatico" from; "1" turns a flag on.
            var appfile = new IniFile(GB.Direc + "\\ges00net" + GB.Comun + ".ini");
            GBpr.ActivSyncAPP = appfile.Read("RepartosAPP", "activsyncapp").Equals("1");
            GBpr.ActivSincroAPP = appfile.Read("RepartosAPP", "activsincroapp").Equals("1");
            GBpr.ActivREpartoValorado = appfile.Read("RepartosAPP", "activrepartovalorado").Equals("1");
            DbHost = appfile.Read("RepartosAPP", "dbhost");
            DbName = appfile.Read("RepartosAPP", "dbname");
            DbUser = appfile.Read("RepartosAPP", "dbuser");
            DbPass = appfile.Read("RepartosAPP", "dbpass");
        }
    }
}
