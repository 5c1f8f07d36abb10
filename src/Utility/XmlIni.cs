/*
 * Keeps settings as XML: a root element, one child per section and one grandchild per key, held as
 * an XDocument that only the constructor loads. Values are written as invariant-culture strings
 * and read back converted to the type of the caller's default, so numbers keep their value in any
 * culture. WriteValue and WriteFormPositionAndSize save the whole in-memory document each time, so
 * an instance saving later replaces what another instance on the same file saved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace melnolin.Wpf.Utility
{
    /// <summary>
    /// XML 形式の設定ファイル（セクションごとの要素の下にキーごとの要素を置く）
    /// </summary>
    public class XmlIni
    {
        private const string ROOT_ELEMENT = "XmlIni";
        private string FFileName;
        private XDocument FDocument;

        /// <summary>
        /// コンストラクタ（ファイルが無い場合は空の設定として扱う）
        /// </summary>
        /// <param name="fileName"></param>
        public XmlIni(string fileName)
        {
            FFileName = fileName;
            if (File.Exists(fileName)) {
                FDocument = XDocument.Load(fileName);
            } else {
                // Only the root element exists in memory, and no file is created until a write
                // saves.
                FDocument = new XDocument(new XElement(ROOT_ELEMENT));
            }
        }

        /// <summary>値を読み込む（セクション、キーが無い場合は既定値を返す）</summary>
        public object ReadValue(string section, string key, object defaultValue)
        {
            // Section and key become element names, so they must be valid XML names.
            XElement sec = FDocument.Root.Element(section);
            XElement elem = (sec != null) ? sec.Element(key) : null;
            if (elem == null) {
                return defaultValue;
            }
            // 既定値と同じ型に変換して返す（数値はインバリアントカルチャで読む）
            if (defaultValue == null) {
                // With a null default the stored text comes back unconverted.
                return elem.Value;
            }
            // Stored "612.5" with default 600.0 returns the double 612.5; text that cannot be
            // converted throws rather than giving the default.
            return Convert.ChangeType(elem.Value, defaultValue.GetType(), CultureInfo.InvariantCulture);
        }

        /// <summary>値を書き込み、ファイルに保存する</summary>
        public void WriteValue(string section, string key, object value)
        {
            SetValue(section, key, value);
            FDocument.Save(FFileName);
        }

        /// <summary>値を設定する（保存はしない）</summary>
        private void SetValue(string section, string key, object value)
        {
            XElement sec = FDocument.Root.Element(section);
            if (sec == null) {
                sec = new XElement(section);
                FDocument.Root.Add(sec);
            }
            // SetElementValue replaces an existing key element or adds a new one; a null value is
            // stored as an empty string.
            sec.SetElementValue(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>記録されたウィンドウの位置、サイズを設定（記録が無い場合は指定の値）</summary>
        public void SetFormPositionAndSize(Window window, string section, string key,
            double left, double top, double width, double height)
        {
            // The casts hold because each default is a double, so ReadValue converts to double.
            window.Left = (double)ReadValue(section, key + "Left", left);
            window.Top = (double)ReadValue(section, key + "Top", top);
            window.Width = (double)ReadValue(section, key + "Width", width);
            window.Height = (double)ReadValue(section, key + "Height", height);
        }

        /// <summary>ウィンドウの位置、サイズを記録</summary>
        public void WriteFormPositionAndSize(Window window, string section, string key)
        {
            // SetValue is used so that the file is saved once, after all four values are set.
            SetValue(section, key + "Left", window.Left);
            SetValue(section, key + "Top", window.Top);
            SetValue(section, key + "Width", window.Width);
            SetValue(section, key + "Height", window.Height);
            FDocument.Save(FFileName);
        }
    }
}
