/*
 * Code-behind for an about window. On load it fills one text box with the entry assembly's file
 * version and another with fixed multi-line credit text. The OK button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;

namespace melnolin.Wpf.Apps
{
    /// <summary>
    /// About.xaml の相互作用ロジック
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the version resource of the entry assembly (the process's startup executable)
            // rather than that of the assembly holding this class.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            txtVersion.Text = "ver." + versionInfo.FileVersion;

            // Lines are joined with CRLF so that the text box shows them on separate lines.
            string about = "2012/11/06\r\n"
                         + "sample author\r\n"
                         + "author@mail.example\r\n"
                         + "http://www.site.example/index.html";
            txtInfo.Text = about;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
