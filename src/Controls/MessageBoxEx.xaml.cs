/*
 * Shows a message with an optional system icon in a WPF window. Callers set Message and Image
 * before the window loads, Window_Loaded copies them into the text and image controls, and the OK
 * button closes the window.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace melnolin.Wpf.Controls
{
    /// <summary>
    /// システムアイコン付きのメッセージボックス
    /// </summary>
    public partial class MessageBoxEx : Window
    {
        /// <summary>表示するメッセージ（表示前に設定する）</summary>
        public string Message { get; set; }

        /// <summary>メッセージの横に表示するシステムアイコンの種類</summary>
        public MessageBoxImage Image { get; set; }

        public MessageBoxEx()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Message is read only here, so changing it after the window has loaded does not
            // change the text shown.
            txtMessage.Text = Message;

            // MessageBoxImage に対応するシステムアイコンを取得
            System.Drawing.Icon icon = null;
            // Hand, Stop, Exclamation and Asterisk share values with these four cases and so map
            // the same way, while None leaves icon null and the image empty.
            switch (Image) {
                case MessageBoxImage.Error:
                    icon = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxImage.Warning:
                    icon = System.Drawing.SystemIcons.Warning;
                    break;
                case MessageBoxImage.Information:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            if (icon != null) {
                // The GDI icon handle is turned into a WPF BitmapSource, and Int32Rect.Empty takes
                // the whole icon.
                image.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
