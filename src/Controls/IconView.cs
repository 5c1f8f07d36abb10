/*
 * ListView view that lays items out as icons. It shares WrapPanel's ItemWidth property and points
 * the list and its items at styles found under component resource keys.
 */
using System.Windows;
using System.Windows.Controls;

namespace melnolin.Wpf.Controls
{
    /// <summary>
    /// アイコン表示形式のリストビュー
    /// </summary>
    /// <remarks>XAMLで使用する場合はネームスペースにmelnolin.Wpf.Controlsを追加する</remarks>
    public class IconView : ViewBase
    {
        /// <summary>
        /// AddOwner reuses WrapPanel's property and its metadata, so a template can bind a panel's
        /// ItemWidth to this value.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty
            = WrapPanel.ItemWidthProperty.AddOwner(typeof(IconView));

        public double ItemWidth { get { return (double)GetValue(ItemWidthProperty); } set { SetValue(ItemWidthProperty, value); } }

        protected override object DefaultStyleKey
        {
            // The key pairs this type with a name, so the style is looked up in theme resources by
            // that key rather than by element type.
            get { return new ComponentResourceKey(typeof(IconView), "IconViewStyle"); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(typeof(IconView), "IconViewItemStyle"); }
        }
    }
}
