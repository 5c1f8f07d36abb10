/*
 * Checks XmlIni against its own temporary file; xUnit makes a new instance for each test and calls
 * Dispose after it, which deletes the file. Tests read through new XmlIni instances, so they check
 * what reached the disk.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using melnolin.Wpf.Utility;
using Xunit;

namespace melnolin.Wpf.Tests
{
    /// <summary>
    /// 設定ファイル（XmlIni）のテスト。WPF の型は使わない。
    /// </summary>
    public class XmlIniTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits without hyphens, so tests never share a file.
        /// </summary>
        private string FFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xmlini");

        public void Dispose()
        {
            // File.Delete does not throw when the file does not exist.
            File.Delete(FFileName);
        }

        [Fact]
        public void FolderWrittenIsReadBackByTheNextRun()
        {
            new XmlIni(FFileName).WriteValue("General", "OpenFolder", @"C:\Apps");
            // This instance loads the file saved above, so both keys remaining shows that a save
            // keeps earlier keys.
            new XmlIni(FFileName).WriteValue("General", "SaveImageFolder", @"D:\Images");

            XmlIni ini = new XmlIni(FFileName);
            Assert.Equal(@"C:\Apps", ini.ReadValue("General", "OpenFolder", string.Empty));
            Assert.Equal(@"D:\Images", ini.ReadValue("General", "SaveImageFolder", string.Empty));
        }

        [Fact]
        public void MissingFileSectionOrKeyGivesTheDefault()
        {
            Assert.Equal(string.Empty, new XmlIni(FFileName).ReadValue("General", "OpenFolder", string.Empty));
            // Reading alone must not create the file.
            Assert.False(File.Exists(FFileName));

            new XmlIni(FFileName).WriteValue("General", "OpenFolder", @"C:\Apps");
            XmlIni ini = new XmlIni(FFileName);
            Assert.Equal(string.Empty, ini.ReadValue("Other", "OpenFolder", string.Empty));
            // The section exists here but the key does not, so the default comes back.
            Assert.Equal(100.0, ini.ReadValue("General", "FormPositionLeft", 100.0));
        }

        [Fact]
        public void NumbersKeepTheirTypeAndValueInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try {
                // de-DE uses a comma as the decimal separator, so culture-dependent conversion
                // would turn 612.5 into "612,5".
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                new XmlIni(FFileName).WriteValue("General", "FormPositionWidth", 612.5);
                Assert.Equal(612.5, new XmlIni(FFileName).ReadValue("General", "FormPositionWidth", 600.0));
            } finally {
                // The thread's culture is restored so later tests are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
