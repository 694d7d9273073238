/*
 * Checks settings, platform start-up, language texts and logging against real files and the shared
 * Platform.So singleton. IniDataTests removes the config folder to see the defaults, then saves
 * values and reloads them through a second IniData. PlatformTests call Platform.SoInit before
 * touching Platform.So and change its IniData in place, so any later reader of those settings sees
 * the changed values. Dialogs lets a test answer a modal message box by arming a timer before the
 * blocking call.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using FenlaVex;
using InfoSOSA_Library;
using Xunit;

namespace FenlaVex.Tests
{
    // 設定ファイル
    public class IniDataTests
    {
        [Fact]
        public void FreshMachineGivesDefaultsAndSavedValuesComeBack()
        {
            // Removing the config folder makes the constructor fall back to defaults; it also
            // leaves the first SaveIni below with no folder to write into.
            if (Directory.Exists(IniData.GetConfigFolder()))
            {
                Directory.Delete(IniData.GetConfigFolder(), true);
            }
            var ini = new IniData();
            Assert.Equal(16, ini.GridDistanceOn);
            Assert.Equal(IniData.ZOOMCOMBO_INDEX100, ini.Zoom);
            Assert.Equal(640, ini.ApplicationWidth);
            Assert.Equal(60, ini.ConnectTimeout);
            Assert.Equal("IARMPaint.exe", ini.PaintExeName);
            Assert.Equal(IniData.GetDefaultProjectFolder(), ini.ProjectPath);
            // The constructor creates the download and temp folders even when starting from
            // nothing.
            Assert.True(Directory.Exists(ini.DownloadPath));
            Assert.True(Directory.Exists(ini.TempPath));

            // 設定フォルダはWindowsと同様に書き込みでは作られない
            ini.SaveIni();
            Assert.False(File.Exists(ini.IniFilePath));
            // Creating the folder now lets the second SaveIni write the file.
            Directory.CreateDirectory(IniData.GetConfigFolder());

            ini.Zoom = IniData.ZOOMCOMBO_INDEX200;
            ini.Connecter = 1;
            ini.IPAdress = "127.0.0.1";
            ini.GridVisible = true;
            ini.LogFileSizeMax = 5000;
            ini.FontPath = IniData.GetConfigFolder();
            // Uses a path that surely exists, the assembly's own file, for the USB download
            // program setting.
            ini.UsbDownloadExe = typeof(IniData).Assembly.Location;
            // History is newest first, and re-adding an entry moves it to the front. After A to E
            // the list is E D C B A; adding C gives C E D B A; adding F gives F C E D B as the
            // first five entries read back below.
            foreach (string p in new[] { "A", "B", "C", "D", "E" })
            {
                ini.AddHistoryProject(p);
            }
            ini.AddHistoryProject("C");
            ini.AddHistoryProject("F");
            Assert.True(ini.SaveIni());

            // A new IniData reads the saved file, so each assertion checks that one setting
            // survived the save and load.
            var reloaded = new IniData();
            Assert.Equal(IniData.ZOOMCOMBO_INDEX200, reloaded.Zoom);
            Assert.Equal(1, reloaded.Connecter);
            Assert.Equal("127.0.0.1", reloaded.IPAdress);
            Assert.True(reloaded.GridVisible);
            Assert.Equal(5000, reloaded.LogFileSizeMax);
            Assert.Equal(IniData.GetConfigFolder(), reloaded.FontPath);
            Assert.Equal(typeof(IniData).Assembly.Location, reloaded.UsbDownloadExe);
            Assert.Equal(new[] { "F", "C", "E", "D", "B" }, Enumerable.Range(0, 5).Select(reloaded.GetHistoryProject));
        }

        [Fact]
        public void MaxBuilderCountRejectsValuesOutsideOneToEight()
        {
            var ini = new IniData();
            ini.MaxBuilderCount = 8;
            Assert.Equal(8, ini.MaxBuilderCount);
            // An out-of-range value is not stored and does not leave the previous 8 in place
            // either; the property reads back 2.
            ini.MaxBuilderCount = 9;
            Assert.Equal(2, ini.MaxBuilderCount);
        }
    }

    // プラットフォーム起動
    public class PlatformTests
    {
        [Fact]
        public void SoInitAndInitPathInfoMakeTheWorkFolders()
        {
            // SoInit must run before Platform.So is used; InitPathInfo then creates the work and
            // compile data folders.
            Platform.SoInit();
            Platform pf = Platform.So;
            pf.InitPathInfo();

            // The temp path is the work base folder plus the current process id.
            Assert.Equal(Path.Combine(IniData.GetWorkBaseFolder(), Platform.CurrentProcessId.ToString()), pf.IniData.TempPath);
            Assert.True(Directory.Exists(pf.WorkFolder));
            Assert.True(Directory.Exists(pf.CompileDataFolder));
            Assert.Equal(Path.Combine(pf.CurrentFolder, pf.IniData.PartsPath, Platform.ERROR_FILE_NAME), pf.getErrFileName());
            // Pins the project data version and the oldest version still supported.
            Assert.Equal(2005007, ProjectRegulation.PROJECT_DATA_VERSION_VALUE);
            Assert.Equal(2000001, ProjectRegulation.MIN_SUPPORT_OLD_VER);
        }

        [Fact]
        public void CommSettingsNeedAPortAndRateForUsbAndAnAddressForLan()
        {
            Platform.SoInit();
            // Settings are changed on the singleton's IniData, which is what IsCommSettingsOk
            // reads.
            IniData ini = Platform.So.IniData;
            // Connecter 0 needs a non-empty port and a valid baud rate index. Index 0 passes and 7
            // fails, matching GetBaudRate(7) returning -1 in the language tests.
            ini.Connecter = 0;
            ini.Port = "";
            ini.Baudrate = 0;
            Assert.False(CommonUtil.IsCommSettingsOk());
            ini.Port = "COM3";
            Assert.True(CommonUtil.IsCommSettingsOk());
            ini.Baudrate = 7;
            Assert.False(CommonUtil.IsCommSettingsOk());

            // With Connecter 1 only a non-empty IP address is needed, and the baud index 7 left
            // over from above no longer matters; Connecter 2 fails.
            ini.Connecter = 1;
            ini.IPAdress = "";
            Assert.False(CommonUtil.IsCommSettingsOk());
            ini.IPAdress = "127.0.0.1";
            Assert.True(CommonUtil.IsCommSettingsOk());
            ini.Connecter = 2;
            Assert.False(CommonUtil.IsCommSettingsOk());
        }

        [Fact]
        public void MessageBoxesUseTheAppNameAndReturnTheAnswer()
        {
            Platform.SoInit();
            // MessageBoxEx captions its boxes with AppName, and that caption is what
            // Dialogs.Answer looks for.
            Platform.So.AppName = "FenlaVexTest";
            // Answer must be armed before the call, because ShowYesNo blocks until the box is
            // closed.
            Dialogs.Answer("FenlaVexTest", DialogResult.Yes);
            Assert.True(MessageBoxEx.ShowYesNo("続けますか"));
            Dialogs.Answer("FenlaVexTest", DialogResult.Cancel);
            Assert.False(MessageBoxEx.ShowOkCancel("続けますか"));
            Dialogs.Answer("FenlaVexTest", DialogResult.OK);
            // With OK armed, ShowInfo returns once the timer closes the box, so the test does not
            // hang.
            MessageBoxEx.ShowInfo("情報");
        }
    }

    /// <summary>表示中の(モーダル)ダイアログに答える</summary>
    public static class Dialogs
    {
        public static void Answer(string caption, DialogResult result)
        {
            // A Windows Forms timer ticks on the UI thread while the modal box runs its message
            // loop, every 200 ms until a matching form is found.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Matches on the window caption only; the first open form with that text gets
                    // the answer.
                    if (form.Text == caption)
                    {
                        // Stopping first makes sure the answer is given only once.
                        timer.Stop();
                        // Setting DialogResult on a modal form closes it and becomes the value its
                        // ShowDialog call returns.
                        form.DialogResult = result;
                        return;
                    }
                }
            };
            timer.Start();
        }
    }

    // 言語テキスト
    public class LanguageTests
    {
        [Fact]
        public void NamedAndTableTextsComeFromTheLanguageResources()
        {
            // The expected texts are the Japanese resources, so these assertions assume those
            // texts are the ones loaded.
            Assert.Equal("キャンセル", MessageNamed.CAPTION_CANCEL);
            Assert.Equal("アクション", MessageNamed.RES_アクション);
            Assert.Equal("機種依存アクションエラー", MessageNamed.ERRACT_未サポートアクションエラー);
            // Formatting helpers place their arguments into the resource text; here 画面 and 255
            // fill the limit message.
            Assert.Equal("画面の登録数が上限(255)を超えています。", MessageNamed.ERRINFO_上限オーバー("画面", 255));
            Assert.Equal("A.bmpのBファイルは使用できません。\nC", MessageNamed.ERRINFO_n0のn1_ファイルは使用できません_n2("A.bmp", "B", "C"));
            Assert.Equal("登録数が上限(8)を超えています。", MessageNamed.ERRINFO_登録数オーバー(8));
            Assert.Equal("起動直後の画面", MessageNamed.TBL_起動直後の画面);
            // Looks up by dialog name, item name and index; index 1 of ParityName is 偶数, the same
            // text GetParityList gives at index 1.
            Assert.Equal("偶数", MessageTable.GetResString("DlgCheckSerial", "ParityName", 1));
            // An unknown key gives an empty string rather than null or an exception.
            Assert.Equal("", MessageTable.GetMessage("NO_SUCH_KEY"));
            Assert.Equal("", MessageNamed.GetMessage("NO_SUCH_KEY"));
            // The key that MessageNamed resolves to キャンセル has no text in the action resource
            // lookup.
            Assert.Equal("", LanguageManager.GetStringLanguageResourceAction("CAPTION_CANCEL"));
        }

        [Fact]
        public void BaudRatesAndParitiesHaveTheirTexts()
        {
            // Index 0 is the standard entry, which GetBaudRate maps to 115200; indexes 1 to 6
            // follow the list, so index 6 is 4800.
            Assert.Equal(new[] { "標準", "115200", "57600", "38400", "19200", "9600", "4800" }, CommonUtil.GetBaudRateList());
            Assert.Equal("標準", CommonUtil.GetBaudRateString(0));
            Assert.Equal("9600bps", CommonUtil.GetBaudRateString(5));
            // Past the end of the list, index 7 gives only the unit suffix as text and -1 as the
            // rate.
            Assert.Equal("bps", CommonUtil.GetBaudRateString(7));
            Assert.Equal(115200, CommonUtil.GetBaudRate(0));
            Assert.Equal(4800, CommonUtil.GetBaudRate(6));
            Assert.Equal(-1, CommonUtil.GetBaudRate(7));

            Assert.Equal(new[] { "なし", "偶数", "奇数" }, CommonUtil.GetParityList());
            Assert.Equal("奇数", CommonUtil.GetParityString(2));
            // Out-of-range parity indexes fall back to none, both as text (index 4) and as a
            // Parity value (index 3).
            Assert.Equal("なし", CommonUtil.GetParityString(4));
            Assert.Equal(Parity.Even, CommonUtil.GetParity(1));
            Assert.Equal(Parity.None, CommonUtil.GetParity(3));
        }
    }

    // ログ
    public class LoggerTests
    {
        private static string Read(string name)
        {
            // Log files go into the folder Logger.GetLogFolder returns, which all tests share;
            // this is why every test uses a unique file name.
            return File.ReadAllText(Path.Combine(Logger.GetLogFolder(), name));
        }

        [Fact]
        public void OnlyLinesAtOrBelowTheLevelAreWrittenUnderABanner()
        {
            var log = new Logger();
            string name = "level_" + Guid.NewGuid().ToString("N") + ".log";
            // The arguments used here are the level, the file name, a size cap and a backup mode;
            // at Warning level, Trace lines are dropped.
            log.SetLogger((int)Logger.LogLevel.Warning, name, 100000, 0);
            log.LogWrite(Logger.LogLevel.Trace, "dropped");
            // A dropped line does not even create the file.
            Assert.False(File.Exists(Path.Combine(Logger.GetLogFolder(), name)));
            log.LogWrite(Logger.LogLevel.Warning, "kept-warning");
            log.LogWriteException(new InvalidOperationException("kept-fatal"));

            string text = Read(name);
            Assert.Contains("データ取込ログ", text);
            Assert.Contains("Warning", text);
            Assert.Contains("kept-warning", text);
            Assert.Contains("kept-fatal", text);
            Assert.DoesNotContain("dropped", text);
            // The banner heading appears once, on the first write, rather than before each entry.
            Assert.Equal(1, text.Split('\n').Count(l => l.Contains("データ取込ログ")));
        }

        [Fact]
        public void FileAtTheSizeCapIsDeletedOrKeptAsABackup()
        {
            var log = new Logger();
            string deleted = "cap_" + Guid.NewGuid().ToString("N");
            // With a size cap of 100 and backup mode 0, the second write finds the file at the cap
            // and deletes it. Only second remains, and no name_* backup appears.
            log.SetLogger((int)Logger.LogLevel.Detail, deleted + ".log", 100, 0);
            log.LogWrite(Logger.LogLevel.Fatal, "first");
            log.LogWrite(Logger.LogLevel.Fatal, "second");
            Assert.DoesNotContain("first", Read(deleted + ".log"));
            Assert.Contains("second", Read(deleted + ".log"));
            Assert.Empty(Directory.GetFiles(Logger.GetLogFolder(), deleted + "_*"));

            string backedUp = "bak_" + Guid.NewGuid().ToString("N");
            // Mode 1 moves the full file to a single name_* backup that holds first, and the log
            // starts again with second.
            log.SetLogger((int)Logger.LogLevel.Detail, backedUp + ".log", 100, 1);
            log.LogWrite(Logger.LogLevel.Fatal, "first");
            log.LogWrite(Logger.LogLevel.Fatal, "second");
            string[] backups = Directory.GetFiles(Logger.GetLogFolder(), backedUp + "_*");
            Assert.Single(backups);
            Assert.Contains("first", File.ReadAllText(backups[0]));
            Assert.DoesNotContain("first", Read(backedUp + ".log"));
        }
    }
}
