/*
 * Loads a chosen .exe or .dll with Assembly.LoadFile, lists its manifest resources in a tree and
 * shows the images among them in a list, then saves, enlarges or plays the selected resource.
 * ConstructTreeAndListViewItem builds one tree item per manifest resource, each tagged with a
 * ResourceData. It expands .g.resources containers into child entries read with ResourceReader and
 * adds the images it finds by extension to FImageList, which the list view binds to. Selection
 * handlers keep FCurrentImageData and FCurrentResourceData in step with the views, and the command
 * handlers read those fields and FModuleAssembly. Window_Loaded must run first, because it makes
 * the settings path absolute and creates FImageList; the XmlIni file then remembers window
 * placement and the last folder of each dialog. Audio and video are played by writing them to a
 * file and opening it through the shell, and Window_Closing deletes those files.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;

using melnolin.Wpf.Controls;
using melnolin.Wpf.Utility;
using Forms = System.Windows.Forms;
using System.Collections.ObjectModel;

namespace melnolin.Wpf.Apps
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region フィールド
        /// <summary>
        /// Section and key names in the XmlIni settings file: the window placement and the last
        /// folder chosen in the open dialog and in each save dialog are stored under the General
        /// section.
        /// </summary>
        private const string GENERAL_SEC = "General";
        private const string FORM_POS_KEY = "FormPosition";
        private const string OPEN_FOLDER_KEY = "OpenFolder";
        private const string SAVE_IMAGE_FOLDER_KEY = "SaveImageFolder";
        private const string SAVE_AUDIO_FOLDER_KEY = "SaveAudioFolder";
        private const string SAVE_VIDEO_FOLDER_KEY = "SaveVideoFolder";
        private const string SAVEALL_FOLDER_KEY = "SaveAllFolder";

        /// <summary>
        /// Starts as a bare file name and is replaced in Window_Loaded by the same name in the
        /// entry assembly's folder, so the settings file does not follow the current directory;
        /// every handler that reads settings relies on Loaded having run first.
        /// </summary>
        private string INI_FILE = "ResourceExtract.xmlini";
        /// <summary>
        /// Path of the last opened file, assigned only when the open dialog succeeds and then
        /// passed to ConstructTreeAndListViewItem.
        /// </summary>
        private string FModuleFileName;
        /// <summary>
        /// Assembly whose manifest resources are listed; GetResourceStream and both Setup methods
        /// read from it. A failed load leaves the previously loaded assembly in place while both
        /// views are emptied.
        /// </summary>
        private Assembly FModuleAssembly;
        /// <summary>
        /// Images found in the loaded assembly, both top-level image resources and image entries
        /// inside .g.resources containers; created in Window_Loaded, cleared on each open and bound
        /// to listView.
        /// </summary>
        private ObservableCollection<ImageData> FImageList;
        /// <summary>
        /// Lowercase extensions matched by IsImageFile, IsAudioFile and IsVideoFile against the end
        /// of a name; they decide which resources enter the image list and which tree selections
        /// enable the audio and video commands.
        /// </summary>
        private string[] FImageFiles = new string[] { ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".gif", ".tif", ".tiff", ".exif" };
        private string[] FAudioFiles = new string[] { ".wav", ".wma", ".wax", ".aiff", ".mp3", ".mid", ".midi", 
            ".aac", ".adt", ".adts", ".aif", ".aifc", ".aiff", ".au", ".m3u", ".m4a", ".mp2", ".rmi", ".snd" };
        /// <summary>
        /// A name matching neither the audio nor the video list is never made the current resource,
        /// so the video commands, which only test that the resource is not audio, act on video
        /// matches.
        /// </summary>
        private string[] FVideoFiles = new string[] { ".wmv", ".mpe", ".mpg", ".mpeg", ".asf", ".wvx", ".asx", ".avi", ".dvr-ms",
            ".3g2", ".3gp", ".3gp2", ".3gpp", ".ismv", ".m1v", ".m2t", ".mt2s", ".m2v", ".m4v", ".mod", ".mov", ".mp2v", ".mp4", ".mp4v", ".mpa", 
            ".mpv2", ".mts", ".ts", ".tts", ".wm", ".wmx", ".wtv", ".wvx"};
        /// <summary>
        /// Resource selected in the tree, kept only when its name is an audio or video file and
        /// null otherwise; the audio commands require IsAudio and the video commands require it to
        /// be false.
        /// </summary>
        private ResourceData FCurrentResourceData;
        /// <summary>
        /// Image selected in the list view, set by listView_SelectionChanged and read by the zoom
        /// command.
        /// </summary>
        private ImageData FCurrentImageData;
        /// <summary>
        /// Full paths of files written for playback, collected so Window_Closing can try to delete
        /// each of them.
        /// </summary>
        private List<string> FPlayFiles = new List<string>();
        #endregion

        #region コマンド
        /// <summary>
        /// The first argument is the displayed menu text with its access key, the second the
        /// command name; only SaveAll (Ctrl+Shift+S) and FileQuit (Alt+F4) are given key gestures.
        /// </summary>
        public static readonly RoutedUICommand SaveAll = new RoutedUICommand("すべての画像を保存(_A)",
            "SaveAllCommand", typeof(MainWindow), new InputGestureCollection() {
                new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)});
        public static readonly RoutedUICommand SaveAudio = new RoutedUICommand("指定の音声リソースを保存(_D)",
            "SaveAudioCommand", typeof(MainWindow));
        public static readonly RoutedUICommand SaveVideo = new RoutedUICommand("指定の動画リソースを保存(_V)",
            "SaveVideoCommand", typeof(MainWindow));
        public static readonly RoutedUICommand FileQuit = new RoutedUICommand("終了(_X)",
            "FileQuitCommand", typeof(MainWindow), new InputGestureCollection() { new KeyGesture(Key.F4, ModifierKeys.Alt) });
        public static readonly RoutedUICommand ShowZoomUp = new RoutedUICommand("指定の画像の実寸表示(_Z)",
            "ShowZoomUpCommand", typeof(MainWindow));
        public static readonly RoutedUICommand ShowAudio = new RoutedUICommand("指定の音声の再生(_A)",
            "ShowAudioCommand", typeof(MainWindow));
        public static readonly RoutedUICommand ShowVideo = new RoutedUICommand("指定の動画の再生(_V)",
            "ShowVideoCommand", typeof(MainWindow));
        public static readonly RoutedUICommand HelpAbout = new RoutedUICommand("バージョン情報(_V)",
            "HelpAboutCommand", typeof(MainWindow));
        #endregion

        public MainWindow()
        {
            InitializeComponent();
        }

        #region イベントハンドラ
        /// <summary>
        /// Fixes the settings path and creates the image collection that
        /// ConstructTreeAndListViewItem later clears and fills.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // INI ファイルのパスを設定
            string path = Assembly.GetEntryAssembly().Location;
            // For example, an entry assembly in folder D gives D\ResourceExtract.xmlini.
            INI_FILE = Path.Combine(Path.GetDirectoryName(path), INI_FILE);

            // フォームのサイズ、位置の記録
            XmlIni ini = new XmlIni(INI_FILE);
            ini.SetFormPositionAndSize(this, GENERAL_SEC, FORM_POS_KEY, 100, 100, 600, 400);

            FImageList = new ObservableCollection<ImageData>();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ウィンドウの位置、サイズを記録
            XmlIni ini = new XmlIni(INI_FILE);
            // Writes the same section and key that Window_Loaded reads, so the next start restores
            // this placement.
            ini.WriteFormPositionAndSize(this, GENERAL_SEC, FORM_POS_KEY);

            // 再生用に書き出したファイルを削除（再生中で削除できないファイルは残す）
            foreach (string fileName in FPlayFiles) {
                // Only IOException is caught, which covers a file still held open by the player;
                // such files stay on disk. A path listed twice is harmless because File.Delete
                // does nothing for a missing file.
                try {
                    File.Delete(fileName);
                } catch (IOException) {
                }
            }
        }

        private void openCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Opening is allowed even while a file is loaded; a new open replaces the previous
            // tree and list.
            e.CanExecute = true;
        }

        private void openCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 予めリソースを抽出する実行ファイル（exe）または Dll ファイル（*.dll）を指定
            XmlIni ini = new XmlIni(INI_FILE);
            // The empty default means no folder has been recorded yet, and the dialog then keeps
            // its own starting folder.
            string initDir = (string)ini.ReadValue(GENERAL_SEC, OPEN_FOLDER_KEY, string.Empty);

            // initDirが空文字列のため、OpenFileDialogインスタンスにinitDirプロパティをセットしない
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = @"EXE/DLL ファイル|*.exe;*.dll";

            if (initDir != string.Empty) {
                dialog.InitialDirectory = initDir;
            }

            // ShowDialog returns a nullable bool, so only an explicit true continues; cancelling
            // leaves the current tree and list untouched.
            if (dialog.ShowDialog() == true) {
                statusLabel.Text = dialog.FileName;
                FModuleFileName = dialog.FileName;

                // ツリービュイとリストビューのアイテムを作成
                ConstructTreeAndListViewItem(FModuleFileName);

                // Rebinds the list after ConstructTreeAndListViewItem set ItemsSource to null, so
                // the view shows the refilled collection.
                listView.ItemsSource = FImageList;

                // INI ファイルに開いたファイルのフォルダを記録
                ini.WriteValue(GENERAL_SEC, OPEN_FOLDER_KEY, Path.GetDirectoryName(dialog.FileName));
            }
        }

        /// <summary>
        /// Enables saving only while the list selection is an ImageData; the early return for a
        /// null listView leaves CanExecute at its default of false.
        /// </summary>
        private void saveImageCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // listView が null の場合は何もしない
            if (listView == null) return;

            ImageData imagedata = listView.SelectedItem as ImageData;
            if (imagedata != null) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void saveImageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImageData imagedata = listView.SelectedItem as ImageData;
            // Re-checks the selection because Executed can be invoked without a preceding
            // CanExecute.
            if (imagedata == null) return;

            // INI ファイルに設定された保存フォルダを読み込む
            XmlIni ini = new XmlIni(INI_FILE);
            string initDir = (string)ini.ReadValue(GENERAL_SEC, SAVE_IMAGE_FOLDER_KEY, string.Empty);

            // 保存先のファイルを指定
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = @"画像ファイル|" +
                "*.bmp;*.jpg;*.png;*.gif;*.tif;*.exif";
            // The resource name with / and \ turned into dots is offered as the file name, e.g.
            // images/logo.png becomes images.logo.png.
            dialog.FileName = NormalizeFileName(imagedata.FileName);
            if(initDir != string.Empty) {
                dialog.InitialDirectory = initDir;
            }

            if (dialog.ShowDialog() == true) {
                // Saves the encoded bytes kept in StreamSource as they are, not a re-encoded
                // bitmap, so the file keeps the resource's own format whatever extension is typed.
                OutputImageResourceToFile(imagedata.BitmapImage.StreamSource, dialog.FileName);
                // The folder is recorded after any confirmed dialog, even when the write failed
                // and showed an error, because OutputImageResourceToFile does not rethrow.
                ini.WriteValue(GENERAL_SEC, SAVE_IMAGE_FOLDER_KEY, Path.GetDirectoryName(dialog.FileName));
            }
        }

        /// <summary>
        /// Follows the tree selection through FCurrentResourceData, so it changes only when
        /// treeView_SelectedItemChanged runs.
        /// </summary>
        private void saveAudioCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (FCurrentResourceData != null && FCurrentResourceData.IsAudio) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void saveAudioCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both guards repeat the CanExecute test, so a direct invocation neither uses a null
            // selection nor saves a video through the audio command.
            if (FCurrentResourceData == null) return;
            if (!FCurrentResourceData.IsAudio) return;

            // INI ファイルに設定された保存フォルダを読み込む
            XmlIni ini = new XmlIni(INI_FILE);
            string initDir = (string)ini.ReadValue(GENERAL_SEC, SAVE_AUDIO_FOLDER_KEY, string.Empty);

            // 保存先のファイルを指定
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = @"音声ファイル|" +
                "*.wav;*.wma;*.wax;*.aiff;*.mp3;*.mid;*.midi;" +
                "*.aac;*.adt;*.adts;*.aif;*.aifc;*.aiff;*.au;*.m3u;*.m4a;*.mp2;*.rmi;*.snd";
            dialog.FileName = NormalizeFileName(FCurrentResourceData.FileName);
            if (initDir != string.Empty) {
                dialog.InitialDirectory = initDir;
            }

            if (dialog.ShowDialog() == true) {
                // Returns the bytes of a top-level manifest resource or of an entry inside its
                // container; on null nothing is written, but the folder is still recorded.
                Stream stream = GetResourceStream(FCurrentResourceData);
                if (stream != null) {
                    // Rewinds because OutputAVResourceToFile reads from the current position; the
                    // stream is closed right after the write.
                    stream.Position = 0L;
                    OutputAVResourceToFile(stream, dialog.FileName);
                    stream.Close();
                }
                ini.WriteValue(GENERAL_SEC, SAVE_AUDIO_FOLDER_KEY, Path.GetDirectoryName(dialog.FileName));
            }
        }

        private void saveVideoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Testing for not audio is enough because FCurrentResourceData only holds resources
            // whose names matched the audio or video lists.
            if (FCurrentResourceData != null && !FCurrentResourceData.IsAudio) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void saveVideoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FCurrentResourceData == null) return;
            if (FCurrentResourceData.IsAudio) return;

            // INI ファイルに設定された保存フォルダを読み込む
            XmlIni ini = new XmlIni(INI_FILE);
            string initDir = (string)ini.ReadValue(GENERAL_SEC, SAVE_VIDEO_FOLDER_KEY, string.Empty);

            // 保存先のファイルを指定
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = @"動画ファイル|" +
                "*.wmv;*.mpe;*.mpg;*.mpeg;*.asf;*.wvx;*.asx;*.avi;*.dvr-ms;*.3g2;*.3gp;*.3gp2"+
                ";*.3gpp;*.ismv;*.m1v;*.m2t;*.mt2s;*.m2v;*.m4v;*.mod;*.mov;*.mp2v;*.mp4;*.mp4v;*.mpa"+
                ";*.mpv2;*.mts;*.ts;*.tts;*.wm;*.wmx;*.wtv;*.wvx";

            dialog.FileName = NormalizeFileName(FCurrentResourceData.FileName);
            if (initDir != string.Empty) {
                dialog.InitialDirectory = initDir;
            }

            if (dialog.ShowDialog() == true) {
                // Same sequence as the audio save: look up, rewind, write and close, then remember
                // the folder under the video key.
                Stream stream = GetResourceStream(FCurrentResourceData);
                if (stream != null) {
                    stream.Position = 0L;
                    OutputAVResourceToFile(stream, dialog.FileName);
                    stream.Close();
                }
                ini.WriteValue(GENERAL_SEC, SAVE_VIDEO_FOLDER_KEY, Path.GetDirectoryName(dialog.FileName));
            }
        }

        /// <summary>
        /// Enabled while either view has items; the early return for a null listView leaves the
        /// command disabled.
        /// </summary>
        private void saveAllCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // listView が null の場合は何もしない
            if (listView == null) return;

            if (listView.Items.Count > 0 || treeView.Items.Count > 0) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void saveAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The same emptiness test as CanExecute, repeated because Executed can run on its own.
            if (listView.Items.Count < 1 && treeView.Items.Count < 1) return;

            // INI ファイルに設定された保存フォルダを読み込む
            XmlIni ini = new XmlIni(INI_FILE);
            string initDir = (string)ini.ReadValue(GENERAL_SEC, SAVEALL_FOLDER_KEY, string.Empty);

            // 保存先のファイルを指定
            Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();
            if (initDir != string.Empty) {
                dialog.SelectedPath = initDir;
            }

            // Uses the Windows Forms folder dialog, whose result is compared with DialogResult.OK
            // instead of a nullable bool.
            Forms.DialogResult result = dialog.ShowDialog();
            if (result == Forms.DialogResult.OK) {
                string path = dialog.SelectedPath;

                // INI ファイルに保存先フォルダを記録
                ini.WriteValue(GENERAL_SEC, SAVEALL_FOLDER_KEY, dialog.SelectedPath);
                // Each image in the list is written under its normalized name in the chosen
                // folder; names that normalize to the same string overwrite each other because the
                // file is created with FileMode.Create.
                for (int i = 0; i < listView.Items.Count; ++i) {
                    // Items come from FImageList, so each one is an ImageData.
                    ImageData id = listView.Items[i] as ImageData;
                    string fileName = id.FileName;
                    fileName = NormalizeFileName(fileName);
                    fileName = Path.Combine(path, fileName);
                    Stream stream = id.BitmapImage.StreamSource;
                    OutputImageResourceToFile(stream, fileName);
                }

                // Only top-level tree items are examined, so entries nested under a .g.resources
                // container are not written by this loop; the images among them were already
                // written by the list loop.
                for (int i = 0; i < treeView.Items.Count; i++) {
                    TreeViewItem tvItem = treeView.Items[i] as TreeViewItem;
                    if (tvItem != null) {
                        // The Tag holds the ResourceData set in ConstructTreeAndListViewItem, the
                        // only place tree items are created.
                        ResourceData rData = (ResourceData)tvItem.Tag;
                        // The same extension tests as the tree selection decide which resources
                        // are written, so images and other resources are skipped.
                        if (IsAudioFile(rData.FileName) || IsVideoFile(rData.FileName)) {
                            Stream stream = GetResourceStream(rData);
                            if (stream != null) {
                                string fileName = rData.FileName;
                                fileName = NormalizeFileName(fileName);
                                fileName = Path.Combine(path, fileName);
                                stream.Position = 0L;
                                OutputAVResourceToFile(stream, fileName);
                                stream.Close();
                            }
                        }
                    }
                }
            }
        }

        private void fileQuitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Close raises Window_Closing, which saves the placement and deletes the playback
            // files.
            Close();
        }

        /// <summary>
        /// Tests listView.SelectedItem while Executed uses FCurrentImageData; both follow the same
        /// selection through listView_SelectionChanged.
        /// </summary>
        private void showZoomUpCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // listView が null の場合は何もしない
            if (listView == null) return;

            if (listView.SelectedItem != null) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void showZoomUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FCurrentImageData != null) {
                ShowImage dlg = new ShowImage();
                dlg.BitmapImage = FCurrentImageData.BitmapImage;
                // The preview is placed 30 units right of and 50 units below this window's
                // top-left corner, e.g. a window at (200, 100) puts it at (230, 150).
                dlg.Left = Left + 30;
                dlg.Top = Top + 50;
                // ShowDialog keeps the preview modal until it is closed.
                dlg.ShowDialog();
            }
        }
        
        private void showAudioCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (FCurrentResourceData != null && FCurrentResourceData.IsAudio) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Plays by extracting the resource to a file and handing that file to the shell; the
        /// resource stream is closed whether or not the file was written.
        /// </summary>
        private void showAudioCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FCurrentResourceData != null && FCurrentResourceData.IsAudio) {
                // Media player を呼び出し
                Stream stream = GetResourceStream(FCurrentResourceData);
                if (stream != null) {
                    stream.Position = 0L;
                    // The file is written under the resource's normalized FileName, relative to the
                    // current directory, so that the shell can open it with the associated player.
                    string fileName = OutputAVResourceToFile(stream, NormalizeFileName(FCurrentResourceData.FileName));

                    // The file is opened through the shell's file association, so playback depends
                    // on the program registered for that extension. A file that could not be
                    // written is not opened.
                    if (File.Exists(fileName)) {
                        ProcessStartInfo info = new ProcessStartInfo(fileName);
                        // Process.Start returns once the program is launched, so the file can
                        // still be in use when this window closes.
                        System.Diagnostics.Process.Start(info);

                        // 再生中のファイルは削除できないため、ウィンドウを閉じるときに削除する
                        FPlayFiles.Add(Path.GetFullPath(fileName));
                    }
                    stream.Close();
                }
            }
        }

        private void showVideoCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (FCurrentResourceData != null && !FCurrentResourceData.IsAudio) {
                e.CanExecute = true;
            } else {
                e.CanExecute = false;
            }
        }

        private void showVideoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FCurrentResourceData != null && !FCurrentResourceData.IsAudio) {
                // Media player を呼び出し
                Stream stream = GetResourceStream(FCurrentResourceData);
                if (stream != null) {
                    stream.Position = 0L;
                    // Same steps as audio playback: the video is written relative to the current
                    // directory, opened through its file association and recorded for deletion.
                    string fileName = OutputAVResourceToFile(stream, NormalizeFileName(FCurrentResourceData.FileName));

                    if (File.Exists(fileName)) {
                        ProcessStartInfo info = new ProcessStartInfo(fileName);
                        System.Diagnostics.Process.Start(info);

                        // 再生中のファイルは削除できないため、ウィンドウを閉じるときに削除する
                        FPlayFiles.Add(Path.GetFullPath(fileName));
                    }
                    stream.Close();
                }
            }
        }

        private void helpAboutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Owner and CenterOwner center the dialog over this window, and ShowDialog keeps it
            // modal.
            About about = new About();
            about.Owner = this;
            about.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            about.ShowDialog();
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null for an empty selection, which leaves the zoom command with nothing to show.
            ImageData imageData = listView.SelectedItem as ImageData;
            if (imageData != null) {
                FCurrentImageData = imageData;
            }
            else {
                FCurrentImageData = null;
            }
        }

        /// <summary>
        /// Holds only audio or video resources in FCurrentResourceData, so the save and play
        /// commands never act on images, containers or other data.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = e.NewValue as TreeViewItem;
            if (tvi == null) {
                FCurrentResourceData = null;
                return;
            }

            ResourceData resData = (ResourceData)tvi.Tag;

            // Tests the name instead of IsAudio, since IsAudio alone cannot tell video from any
            // other resource that is not audio.
            if (IsAudioFile(resData.FileName) || IsVideoFile(resData.FileName)) {
                FCurrentResourceData = resData;
            } else {
                FCurrentResourceData = null;
            }
        }
        #endregion

        #region 各種メソッド
        /// <summary>ファイル名を正規化（/ と \ を . に置き換える）</summary>
        private string NormalizeFileName(string fileName)
        {
            // Flattens path separators so a container entry such as media/intro.wav becomes
            // media.intro.wav, a single file name in the target folder; names without separators
            // pass through unchanged.
            string s = fileName;
            if (s.Contains("/")) {
                s = s.Replace('/', '.');
            }
            if (s.Contains(@"\")) {
                s = s.Replace('\\', '.');
            }
            return s;
        }

        /// <summary>ResourceData のストリームを取得（*.g.resources の項目はその中から読み出す）</summary>
        private Stream GetResourceStream(ResourceData resData)
        {
            // An empty ResourceName marks a top-level manifest resource, so FileName is passed
            // straight to GetManifestResourceStream.
            if (resData.ResourceName == string.Empty) {
                return FModuleAssembly.GetManifestResourceStream(resData.FileName);
            }
            Stream stream = FModuleAssembly.GetManifestResourceStream(resData.ResourceName);
            // GetManifestResourceStream returns null for an unknown name, which the callers treat
            // as nothing to write or play.
            if (stream == null) return null;

            // Disposing the reader also closes the container stream, but the returned MemoryStream
            // wraps the entry's own byte array and stays usable.
            using (ResourceReader reader = new ResourceReader(stream)) {
                return GetEntryStream(reader, resData.FileName);
            }
        }

        /// <summary>ResourceReader の項目のデータをストリームで取得</summary>
        private MemoryStream GetEntryStream(ResourceReader reader, string resName)
        {
            string type;
            byte[] data;
            // Looks the entry up by name; the reported type name is not used.
            reader.GetResourceData(resName, out type, out data);
            // GetResourceData returns the raw entry, and the file bytes start 4 bytes in, so
            // those 4 bytes are skipped. For example, 1004 bytes of data give a 1000-byte
            // stream starting at offset 4.
            return new MemoryStream(data, 4, data.Length - 4);
        }

        /// <summary>リソース名でデータを収集し、FImageList に格納</summary>
        private void SetupImageDataList(string resName)
        {
            // Opens a top-level manifest resource; the stream is kept only when the name is an
            // image and is closed otherwise.
            Stream stream = FModuleAssembly.GetManifestResourceStream(resName);
            if (stream == null) return;

            string s = resName.ToLower();
            // resName is lowered here and again inside IsImageFile, so the match is
            // case-insensitive either way.
            if (IsImageFile(s)) {
                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                // OnLoad decodes the whole image during EndInit. The stream is not closed and
                // stays in StreamSource, because the save commands later rewind it and copy its
                // bytes from there.
                bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                bmpImage.StreamSource = stream;
                bmpImage.EndInit();

                // Top-level images pass an empty string where container entries pass the
                // container's name.
                ImageData imageData = new ImageData(bmpImage, resName, string.Empty);
                FImageList.Add(imageData);
            } else {
                stream.Close();
            }
        }

        /// <summary>ResourceReader からリソースデータを取り出して、FImageList に格納</summary>
        private void SetupImageDataListWithReader(string resourceName, string resName, ResourceReader reader)
        {
            // Called once per entry of an open ResourceReader; entries whose names are not images
            // are skipped.
            string s = resName.ToLower();
            if (IsImageFile(s)) {
                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                // Each image gets its own MemoryStream over the entry bytes without the 4-byte
                // prefix, so the image and later saves do not depend on the reader, which is
                // closed after enumeration.
                bmpImage.StreamSource = GetEntryStream(reader, resName);
                bmpImage.EndInit();

                ImageData imageData = new ImageData(bmpImage, resName, resourceName);
                FImageList.Add(imageData);
            }
        }

        /// <summary>
        /// Rebuilds both views for the given file; a load failure shows a message and returns with
        /// both views empty.
        /// </summary>
        private void ConstructTreeAndListViewItem(string fileName)
        {
            // 最新のアイテムを作るために、一端クリア
            FImageList.Clear();
            treeView.Items.Clear();
            // ItemsSource is detached while FImageList is refilled; openCommand_Executed binds it
            // again afterwards.
            listView.ItemsSource = null;

            // アーセンブリをロード
            Mouse.SetCursor(Cursors.Wait);
            try {
                // A file that is not a .NET assembly raises BadImageFormatException and gets the
                // warning dialog; any other failure shows its exception message.
                FModuleAssembly = Assembly.LoadFile(fileName);
            } catch (BadImageFormatException) {
                MessageBoxEx msg = new MessageBoxEx();
                msg.Message = "指定のファイルは WPF アプリケーションではありません。";
                msg.Owner = this;
                msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msg.Image = MessageBoxImage.Warning;
                msg.ShowDialog();

                Mouse.SetCursor(Cursors.Arrow);
                return;
            } catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
                Mouse.SetCursor(Cursors.Arrow);
                return;
            }

            // アセンブリに含まれるリソースを検索し、逐一処理する
            string[] resNames = FModuleAssembly.GetManifestResourceNames();

            // TreeView Item の作成
            foreach (string resName in resNames) {
                // isAudio is decided by extension alone. A container therefore gets false, and
                // because its name matches no audio or video extension it never becomes the
                // current resource.
                bool isAudio = false;
                if (IsAudioFile(resName)) {
                    isAudio = true;
                }
                ResourceData resData = new ResourceData(String.Empty, resName, isAudio);

                TreeViewItem tvItem = new TreeViewItem();
                tvItem.Header = resName;
                tvItem.Tag = resData;

                // リソース名が *.g.resources かどうか調べ
                string ls = resName.ToLower();
                // Matched with Contains on the lowercased name, so any name containing
                // .g.resource, such as app.g.resources, is opened as a container.
                if (ls.Contains(@".g.resource")) {
                    Stream stream = FModuleAssembly.GetManifestResourceStream(resName);
                    if (stream != null) {
                        // The reader is created without a using block because it must stay open
                        // for the whole enumeration; SetupImageDataListWithReader reads entries
                        // through it.
                        ResourceReader reader = new ResourceReader(stream);
                        IDictionaryEnumerator resEnum = reader.GetEnumerator();

                        while (resEnum.MoveNext()) {
                            isAudio = false;
                            // Entry keys are the entry names and are tested with the same
                            // extension lists as top-level names.
                            if (IsAudioFile((string)resEnum.Key)) {
                                isAudio = true;
                            }
                            // Child entries carry their container's name. The save and play
                            // commands read them from that container with GetResourceStream.
                            ResourceData rData = new ResourceData(resName, (string)resEnum.Key, isAudio);
                            TreeViewItem childTvi = new TreeViewItem();
                            childTvi.Header = resEnum.Key;
                            childTvi.Tag = rData;
                            tvItem.Items.Add(childTvi);

                            // Image entries are added to FImageList here, so the list shows images
                            // from containers as well as top-level ones.
                            SetupImageDataListWithReader(resName, (string)resEnum.Key, reader);
                        }
                        // リーダーと元のストリームを閉じる（アイコンの画像は複写したデータを使う）
                        reader.Close();
                    }
                }
                else {
                    // Resources that are not containers go to SetupImageDataList, which adds them
                    // to the list only when the name is an image.
                    SetupImageDataList(resName);
                }

                // Each top-level resource becomes one root item, with its entries as children when
                // it is a container.
                treeView.Items.Add(tvItem);

                Mouse.SetCursor(Cursors.Arrow);
            }
        }

        /// <summary>画像をビットマップファイルで書き出し</summary>
        private void OutputImageResourceToFile(Stream stream, string outFileName)
        {
            // Writes the bytes of an encoded image stream unchanged; used by both the single and
            // the bulk image save.
            FileStream fs = null;

            Mouse.SetCursor(Cursors.Wait);
            try {
                // ストリームをバイト配列に出力
                stream.Position = 0L;
                // The buffer is sized to the whole stream, e.g. a 2048-byte image gives a
                // 2048-byte buffer and file.
                byte[] buff = new byte[stream.Length];
                stream.Read(buff, 0, buff.Length);

                // ファイルストリームをオープン
                fs = new FileStream(outFileName, FileMode.Create, FileAccess.Write);
                // 書き込み
                fs.Write(buff, 0, buff.Length);
            } catch (Exception ex) {
                // Any failure, from reading or from creating the file, is shown in a message box
                // and not rethrown, so a bulk save goes on with the next image.
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                // ファイルを閉じる
                if (fs != null) {
                    // Closing in finally releases the file even after a failed write.
                    fs.Close();
                }
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>音声/動画コンテンツをファイルで書き出し</summary>
        private string OutputAVResourceToFile(Stream stream, string fileName)
        {
            // ストリームをバイト配列に出力
            byte[] buff = new byte[stream.Length];
            // Reads from the current position, so every caller rewinds the stream first.
            stream.Read(buff, 0, buff.Length);

            // ファイルストリームをオープン
            Mouse.SetCursor(Cursors.Wait);
            FileStream fs = null;
            try {
                // FileMode.Create overwrites an existing file of the same name, as happens when
                // the same resource is played twice.
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                // 書き込み
                fs.Write(buff, 0, buff.Length);
            } catch (Exception ex) {
                // Write errors are shown and swallowed. The play commands open the file only if
                // it exists.
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                // ファイルを閉じる
                if (fs != null) {
                    fs.Close();
                }
            }
            Mouse.SetCursor(Cursors.Arrow);
            // Returns the same path it was given, whether or not the write succeeded.
            return fileName;
        }

        /// <summary>ファイル名に色々な拡張子を加えて画像ファイルかどうか判定</summary>
        private bool IsImageFile(string s)
        {
            // Returns true on the first extension that matches; a name with none of them, such as
            // a .resources container, gives false.
            bool result = false;
            // The extension is matched at the end of the lowercased name. For example,
            // "a.mp4v" is video and "x.ts.png" is an image only.
            s = s.ToLower();
            for (int i = 0; i < FImageFiles.Length; i++) {
                if (s.EndsWith(FImageFiles[i])) {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>ファイル名に色々な拡張子を加えて音声ファイルかどうか判定</summary>
        private bool IsAudioFile(string s)
        {
            bool result = false;
            // Lowered again so callers may pass names in any case, e.g. Sound.MP3 matches .mp3.
            s = s.ToLower();
            for (int i = 0; i < FAudioFiles.Length; i++) {
                if (s.EndsWith(FAudioFiles[i])) {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>ファイル名に色々な拡張子を加えて動画ファイルかどうか判定</summary>
        private bool IsVideoFile(string s)
        {
            bool result = false;
            s = s.ToLower();
            // Similar extensions stay apart because each one ends the name: clip.mp2v ends with
            // .mp2v but not with .mp2, so it is video only, and clip.m4a is audio, not .m4v video.
            for (int i = 0; i < FVideoFiles.Length; i++) {
                if (s.EndsWith(FVideoFiles[i])) {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
