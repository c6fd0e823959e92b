/*
 * Code-behind for the main window: it binds a new MainViewModel as the data context and opens
 * clicked hyperlinks outside the application.
 */
using System.Windows;
using System.Windows.Navigation;
using SCORM_Multi_Language_Wrapper.ViewModels;

namespace SCORM_Multi_Language_Wrapper
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system's default handler open the URL instead of starting
            // it as a program; setting Handled stops the window from navigating itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
