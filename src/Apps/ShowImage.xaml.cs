/*
 * Window that displays a single bitmap at its own size. The caller must assign the BitmapImage
 * field before the window loads, because Window_Loaded reads it. Escape closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace melnolin.Wpf.Apps
{
    /// <summary>
    /// ShowImage.xaml の相互作用ロジック
    /// </summary>
    public partial class ShowImage : Window
    {
        public BitmapImage BitmapImage;

        public ShowImage()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizing the control to the bitmap's device-independent width and height keeps the
            // picture from being stretched to fit the window.
            image.Width = BitmapImage.Width;
            image.Height = BitmapImage.Height;
            image.Source = BitmapImage;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Escape is seen even when a child element has focus.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
