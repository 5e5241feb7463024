using System.Windows;

namespace pl.elmetix.MyDeskViewerIns
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent so the title follows the language that App chose.
            Title = InstallerLocalization.T("SetupTitle");
        }
    }
}
