/*
 * Holds one image together with its file name, resource name, lower-cased extension and a size
 * caption. The constructor derives the extension and the caption from its arguments. All
 * properties stay publicly settable afterwards.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace melnolin.Wpf.Apps
{
    internal class ImageData
    {
        public BitmapImage BitmapImage { get; set; }
        public string FileName { get; set; }
        public string Caption {get;set;}
        public string ResourceName {get;set;}
        public string Extension {get; set;}

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <param name="fileName"></param>
        /// <param name="resourceName"></param>
        public ImageData(BitmapImage bitmapImage, string fileName, string resourceName)
        {
            this.BitmapImage = bitmapImage;
            this.FileName = fileName;
            this.ResourceName = resourceName;

            // Path.GetExtension keeps the leading dot, so "Photo.PNG" gives ".png". A name without
            // an extension gives an empty string.
            this.Extension = Path.GetExtension(fileName).ToLower();

            // With a null bitmap the caption stays null.
            if (this.BitmapImage != null)
            {
                // Width and Height are device-independent sizes truncated to int; a 96-dpi, 640 by
                // 480, 32-bit image gives "640 x 480, 32 bpp".
                this.Caption = string.Format("{0} x {1}, {2} bpp",
                    (int)bitmapImage.Width,
                    (int)bitmapImage.Height,
                    bitmapImage.Format.BitsPerPixel);
            }
        }

    }

}
