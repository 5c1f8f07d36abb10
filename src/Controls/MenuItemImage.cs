/*
 * Image that shows its picture greyed out while disabled. A static constructor hooks changes to
 * IsEnabled. On disable, the callback swaps the source for a grayscale conversion and keeps the
 * original as an image-brush opacity mask, so transparent areas stay transparent. On re-enable it
 * restores the original from that mask and clears the mask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace melnolin.Wpf.Controls
{
    /// <summary>
    /// 無効時のリソースをAlpha変換する
    /// </summary>
    internal class MenuItemImage : Image
    {
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static MenuItemImage()
        {
            // Overriding the metadata for this type only adds the callback without touching other
            // Image elements; the default value stays true.
            IsEnabledProperty.OverrideMetadata(typeof(MenuItemImage), new FrameworkPropertyMetadata(
                true, new PropertyChangedCallback(OnIsEnabledChanged)
                ));
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MenuItemImage()
        {
        }

        /// <summary>
        /// 属性変更イベントハンドラ
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MenuItemImage image = obj as MenuItemImage;
            // An image without a Source has nothing to convert, so a change made before Source is
            // set leaves it unchanged.
            if (image == null || image.Source == null)
            {
                return;
            }

            bool enabled = Convert.ToBoolean(args.NewValue);
            // The clone is the copy that gets converted and kept as the mask, or reused on enable
            // if no mask exists.
            ImageSource source = image.Source.Clone();
            if (image != null)
            {
                if (!enabled)
                {
                    // Gray32Float has no alpha channel, which is why the original is set as an
                    // opacity mask on the next line.
                    image.Source = new FormatConvertedBitmap(
                        (BitmapSource)source,
                        PixelFormats.Gray32Float,        // 画像のフォーマット
                        null,   // パレット
                        0);   // 変換に使われる閾値
                    image.OpacityMask = new ImageBrush(source);
                }
                else
                {
                    // The mask set on disable holds the original source; without such a mask, the
                    // clone of the current source is assigned instead.
                    ImageBrush mask = image.OpacityMask as ImageBrush;
                    if (mask != null && mask.ImageSource != null)
                    {
                        source = mask.ImageSource;
                        image.OpacityMask = null;
                    }
                    image.Source = source;
                }
            }
        }
    }
}
