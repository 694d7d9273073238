/*
 * Exercises the FenlaVex WinForms helpers: string, colour and number conversion in CommonUtil,
 * control lookup and combo-box filling, a manager that keeps one panel visible, a manager that
 * hides and restores tab pages, the progress dialog worker, bitmap colour reduction and the
 * clipboard viewer chain. Each fact builds its own controls, bitmaps or forms. The panel test and
 * the clipboard test show real forms because visibility and window handles depend on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FenlaVex;
using Xunit;

namespace FenlaVex.Tests
{
    // 値とコントロールの補助
    public class CommonUtilTests
    {
        [Fact]
        public void ConversionsFallBackToTheirDefaults()
        {
            // Each converter returns its second argument when the text cannot be parsed, so "x"
            // gives 7 and "G" gives -1.
            Assert.Equal(42, CommonUtil.ConvertStringToInt("42", 7));
            Assert.Equal(7, CommonUtil.ConvertStringToInt("x", 7));
            // The hex parser accepts a 0x prefix: "0x1A" is 1*16 + 10 = 26.
            Assert.Equal(26, CommonUtil.ConvertStringToHex("0x1A", 0));
            Assert.Equal(-1, CommonUtil.ConvertStringToHex("G", -1));
            // Bool text is read as "1"/"0" or as True/False in any case; other text such as
            // "maybe" yields the default.
            Assert.True(CommonUtil.ConvertStringToBool("1", false));
            Assert.False(CommonUtil.ConvertStringToBool("0", true));
            Assert.True(CommonUtil.ConvertStringToBool("TRUE", false));
            Assert.True(CommonUtil.ConvertStringToBool("maybe", true));
            // ConvertStringToByte gives the character code of "5", which is 53 (0x35), not 5. An
            // empty string yields the default 9.
            Assert.Equal(53, CommonUtil.ConvertStringToByte("5", 0));
            Assert.Equal(9, CommonUtil.ConvertStringToByte("", 9));
            // A false bool gives the supplied default (5), not 0. True gives 1.
            Assert.Equal(1, CommonUtil.ConvertBoolToInt(true, 0));
            Assert.Equal(5, CommonUtil.ConvertBoolToInt(false, 5));
            Assert.Equal(1, CommonUtil.ConvertBoolToInt32(true, 0));
            // Hex text beyond int range wraps, so "FFFFFFFF" in base 16 becomes the 32-bit pattern
            // -1. Base 3 is not accepted and yields 0.
            Assert.Equal(-1, CommonUtil.ParseIntSpecifiedBase("FFFFFFFF", 16));
            Assert.Equal(0, CommonUtil.ParseIntSpecifiedBase("12", 3));
            // Version text becomes major*1000000 + minor*1000 + patch, so "2.5.7" is 2005007. With
            // "1.x.3" the unreadable minor part stops the count at 1000000, and the 3 is dropped
            // as well.
            Assert.Equal(1000000, CommonUtil.ToVersionNumber("1.x.3"));
            Assert.Equal(2005007, CommonUtil.ToVersionNumber("2.5.7"));
            // Hex output is lower-case with a 0x prefix.
            Assert.Equal("0xff", CommonUtil.ConvertIntToHexString(255));
        }

        [Fact]
        public void ColoursConvertToAndFromHtmlText()
        {
            // ToArgb compares only the channel values, because Color equality also compares how
            // the colour was created.
            Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), CommonUtil.ConvertStringToColor("#112233").ToArgb());
            // Text that is not # plus six hex digits, or null, gives the named Color.Black instead
            // of throwing.
            Assert.Equal(Color.Black, CommonUtil.ConvertStringToColor("#1122"));
            Assert.Equal(Color.Black, CommonUtil.ConvertStringToColor("#GG2233"));
            Assert.Equal(Color.Black, CommonUtil.ConvertStringToColor(null));
            // Output is upper-case #RRGGBB, and Color.Empty gives an empty string.
            Assert.Equal("#FF0000", CommonUtil.ConvertColorToString(Color.Red));
            Assert.Equal("#112233", CommonUtil.ConvertColorToString(Color.FromArgb(0x11, 0x22, 0x33)));
            Assert.Equal("", CommonUtil.ConvertColorToString(Color.Empty));
        }

        [Fact]
        public void SequenceNamesTakeTheFirstGap()
        {
            // Keys come in no order. 1 and 2 are taken, so the first free number counting from 1
            // is 3, which {0:D3} formats as 003. The empty map giving BAS1 shows that numbering
            // starts at 1.
            var used = new Dictionary<int, string> { { 0, "" }, { 4, "" }, { 1, "" }, { 2, "" } };
            Assert.Equal("BAS003", CommonUtil.MakeSeqName(used, "BAS", "{0:D3}"));
            Assert.Equal("BAS1", CommonUtil.MakeSeqName(new Dictionary<int, string>(), "BAS", "{0}"));
            // The Modbus variant counts from 0. With 0, 1 and 3 taken it picks 2, and with only 1
            // taken it picks 0.
            Assert.Equal("MB2", CommonUtil.MakeSeqNameModbus(new Dictionary<int, string> { { 3, "" }, { 0, "" }, { 1, "" } }, "MB", "{0}"));
            Assert.Equal("MB0", CommonUtil.MakeSeqNameModbus(new Dictionary<int, string> { { 1, "" } }, "MB", "{0}"));
        }

        [Fact]
        public void ControlsAreFoundHitAndFilled()
        {
            // target sits two levels below outer, so the lookup has to search nested Controls
            // collections. An intermediate container also matches by its name.
            var outer = new Panel { Name = "outer" };
            var inner = new Panel { Name = "inner" };
            var target = new Button { Name = "target" };
            inner.Controls.Add(target);
            outer.Controls.Add(inner);
            Assert.Same(target, CommonUtil.FindControl(outer, "target"));
            Assert.Same(inner, CommonUtil.FindControl(outer, "inner"));
            Assert.Null(CommonUtil.FindControl(outer, "none"));

            // Bounds cover x and y from 10 to 29. A rectangle starting at 29 overlaps by one pixel
            // and hits. One starting at x=30, or one ending at y=0+10, only touches an edge and
            // misses.
            var c = new Control { Bounds = new Rectangle(10, 10, 20, 20) };
            Assert.True(CommonUtil.CheckHitControl(c, new Rectangle(29, 29, 5, 5)));
            Assert.False(CommonUtil.CheckHitControl(c, new Rectangle(30, 10, 5, 5)));
            Assert.False(CommonUtil.CheckHitControl(c, new Rectangle(10, 0, 5, 10)));

            var cmb = new ComboBox();
            // SetBoolItem fills the combo with "True" and "False" and selects the first.
            CommonUtil.SetBoolItem(ref cmb);
            Assert.Equal(new object[] { "True", "False" }, cmb.Items.Cast<object>());
            Assert.Equal(0, cmb.SelectedIndex);
            // SetCollectionItem replaces the items, since "B" is found at 1. FindIndex returns -1
            // for text that is absent.
            CommonUtil.SetCollectionItem(new[] { "A", "B" }, ref cmb);
            Assert.Equal(1, CommonUtil.FindIndex(cmb, "B"));
            Assert.Equal(-1, CommonUtil.FindIndex(cmb, "C"));

            // ValidateTextNumeric returns true for a letter and false for a digit or backspace, so
            // true marks a key that is not numeric input.
            Assert.True(CommonUtil.ValidateTextNumeric(new KeyPressEventArgs('a')));
            Assert.False(CommonUtil.ValidateTextNumeric(new KeyPressEventArgs('5')));
            Assert.False(CommonUtil.ValidateTextNumeric(new KeyPressEventArgs('\b')));
        }

        [Fact]
        public void DrivesAndReadOnlyAttribute()
        {
            string[] info;
            // The info array runs parallel to the drive list, with one entry per drive.
            string[] drives = CommonUtil.GetMediaDeviceList(out info, false);
            Assert.NotEmpty(drives);
            Assert.Equal(drives.Length, info.Length);

            string file = Path.Combine(Temp.NewFolder(), "r.txt");
            File.WriteAllText(file, "x");
            // Setting the read-only flag a second time does no harm, and clearing it afterwards
            // leaves a writable file.
            CommonUtil.ChangeFileReadOnlyAttribute(file, true);
            CommonUtil.ChangeFileReadOnlyAttribute(file, true);
            Assert.True(new FileInfo(file).IsReadOnly);
            CommonUtil.ChangeFileReadOnlyAttribute(file, false);
            Assert.False(new FileInfo(file).IsReadOnly);
        }
    }

    // パネルとタブページ
    public class PanelAndTabPageTests
    {
        [Fact]
        public void ManagePanelShowsOnePanelAtATime()
        {
            // The parent sits on a shown form because a control reports Visible as false while any
            // of its parents is hidden.
            using (var form = new Form())
            {
                var parent = new Panel();
                form.Controls.Add(parent);
                form.Show();
                var manager = new ManagePanel(parent);
                var p1 = new Panel { Name = "p1" };
                var p2 = new Panel { Name = "p2" };

                // AddPage with true shows the new panel and hides the others, so after p2 is added
                // only p2 is visible.
                Assert.True(manager.AddPage(p1, true));
                Assert.True(manager.AddPage(p2, true));
                Assert.False(manager.IsVisible("p1"));
                Assert.Same(p2, manager.GetShownPage());
                Assert.True(manager.ChangePanelVisible("p1", true));
                Assert.True(manager.IsVisible("p1"));
                Assert.False(manager.IsVisible("p2"));

                // Removing the visible p1 does not put p2 back on screen, so afterwards no panel
                // is visible.
                manager.RemovePage("p1");
                Assert.Null(manager.GetPage("p1"));
                Assert.False(manager.IsExistVisiblePanel());
                Assert.Same(p2, manager.GetPage("p2"));
                // Clear drops every registered panel.
                manager.Clear();
                Assert.Null(manager.GetPage("p2"));
            }
        }

        [Fact]
        public void ManageTabPageHidesAndRestoresPagesInOrder()
        {
            var tabs = new TabControl();
            tabs.TabPages.Add(new TabPage { Name = "t1" });
            tabs.TabPages.Add(new TabPage { Name = "t2" });
            // The manager records the pages already on the control. Hiding one takes it off the
            // TabControl but keeps its place in the order.
            var manager = new ManageTabPage(tabs);
            Func<string[]> shown = () => tabs.TabPages.Cast<TabPage>().Select(p => p.Name).ToArray();

            Assert.True(manager.ChangeTabPageVisible("t1", false));
            Assert.Equal(new[] { "t2" }, shown());
            // A page added hidden stays off the control and takes its place in the order after t2.
            Assert.True(manager.AddPage(new TabPage { Name = "t3" }, false));
            // Showing t1 again puts it back before t2, its original position, not at the end.
            Assert.True(manager.ChangeTabPageVisible("t1", true));
            Assert.Equal(new[] { "t1", "t2" }, shown());
            Assert.False(manager.ChangeTabPageVisible("none", true));
            // Hiding every page empties the TabControl. Showing t3 afterwards leaves all three
            // pages on the control, in order t1, t2, t3.
            Assert.True(manager.ChangeAllTabPageVisible(false));
            Assert.Empty(shown());
            Assert.True(manager.ChangeTabPageVisible("t3", true));
            Assert.Equal(new[] { "t1", "t2", "t3" }, shown());
            // RemovePage drops the page from the control and from TabPageInfos, which leaves two
            // entries.
            Assert.True(manager.RemovePage("t2"));
            Assert.Equal(new[] { "t1", "t3" }, shown());
            Assert.Equal(2, manager.TabPageInfos.Count);
            manager.Clear();
            Assert.Empty(shown());
        }
    }

    // 進捗表示付きワーカースレッド
    public class ProgressWorkerTests
    {
        [Fact]
        public void RunReturnsTheEndCodeOfTheWork()
        {
            // Run takes a caption and the work delegate, which gets the worker w. The code the
            // work passes to Finish becomes Run's result.
            int code = new 進捗表示付きWorkerThread().Run("処理中", w =>
            {
                // With a level-1 total of 2, two AdvanceLevel1 calls reach the end. Each returns
                // false because no cancel was requested.
                w.SetLevel1Progress(2);
                Assert.False(w.AdvanceLevel1("1"));
                Assert.False(w.AdvanceLevel1("2"));
                w.SetProgressMesssage("done");
                w.ClearProgressMesssage();
                w.Finish(7);
            });
            Assert.Equal(7, code);

            // 処理が例外で終わっても画面は閉じ、例外はRunの呼び出し元に届く
            Assert.Throws<InvalidOperationException>(() => new 進捗表示付きWorkerThread().Run("処理中", w =>
            {
                throw new InvalidOperationException();
            }));
        }

        [Fact]
        public void CancelMakesRunReturnMinusOne()
        {
            bool stopped = false;
            int code = new 進捗表示付きWorkerThread().Run("処理中", w =>
            {
                // The work runs while the dialog is open, so it can find the single open dialog
                // form. The dialog belongs to another thread, so the click goes through Invoke.
                Form dialog = Application.OpenForms.OfType<進捗表示From>().Single();
                Assert.Equal("キャンセル", CommonUtil.FindControl(dialog, "CancelBtn").Text);
                dialog.Invoke(new Action(() => ((Button)CommonUtil.FindControl(dialog, "CancelBtn")).PerformClick()));
                // After the cancel click AdvanceLevel1 returns true. Run then returns -1 even
                // though the work still calls Finish(7).
                stopped = w.AdvanceLevel1("x");
                w.Finish(7);
            });
            Assert.True(stopped);
            Assert.Equal(-1, code);
        }
    }

    // 減色
    public class SubtractiveColorTests
    {
        /// <summary>
        /// Pixel (x, y) gets R = 16x + 3, G = 16y + 5 and B = xy mod 256. For example, (0, 0) is
        /// (3, 5, 0) and (15, 0) is (243, 5, 0).
        /// </summary>
        private static Bitmap Gradient()
        {
            var bmp = new Bitmap(16, 16);
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    bmp.SetPixel(x, y, Color.FromArgb(x * 16 + 3, y * 16 + 5, (x * y) % 256));
                }
            }
            return bmp;
        }

        [Fact]
        public void ColoursAreReducedToSixteenLevelsPerChannel()
        {
            Bitmap bmp = Gradient();
            // Subtractive changes the bitmap in place and returns the same object. 12 bits gives 4
            // bits per channel, which is 16 levels spaced 255 / 15 = 17 apart, so every channel
            // ends as a multiple of 17.
            Assert.Same(bmp, SubtractiveColor.Subtractive(bmp, 12));
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    Assert.True(c.R % 17 == 0 && c.G % 17 == 0 && c.B % 17 == 0, c.ToString());
                }
            }
            // 3bit(8色)では各色が0か255になる
            Bitmap few = SubtractiveColor.Subtractive(Gradient(), 3);
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    Color c = few.GetPixel(x, y);
                    Assert.True(new[] { c.R, c.G, c.B }.All(v => v == 0 || v == 255), c.ToString());
                }
            }
            // 12bitを超える色数は減色しない
            Bitmap deep = Gradient();
            // 16 bits exceeds 12, so pixel (0, 0) keeps its original (3, 5, 0).
            SubtractiveColor.Subtractive(deep, 16);
            Assert.Equal(Color.FromArgb(3, 5, 0).ToArgb(), deep.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void GrayScaleAndEightColours()
        {
            // Gray output has equal channels with even values, so pure white comes out as 254
            // rather than 255.
            Bitmap gray = SubtractiveColor.ConvertToGrayScale(Gradient());
            Color g = gray.GetPixel(15, 15);
            Assert.True(g.R == g.G && g.G == g.B && g.R % 2 == 0);
            var white = new Bitmap(1, 1);
            white.SetPixel(0, 0, Color.White);
            Assert.Equal(254, SubtractiveColor.ConvertToGrayScale(white).GetPixel(0, 0).R);
            // Pixel (15, 0) starts as (243, 5, 0) and comes out as pure red (255, 0, 0).
            Color eight = SubtractiveColor.ConvertTo8color(Gradient()).GetPixel(15, 0);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), eight.ToArgb());
            // A null bitmap gives null instead of an exception.
            Assert.Null(SubtractiveColor.ConvertToGrayScale(null));
        }
    }

    // クリップボード監視
    public class ClipboardWatcherTests
    {
        /// <summary>
        /// Exposes the protected WndProc so messages can be fed in directly. Next reads the private
        /// NextHandle field, the next window in the viewer chain, by reflection.
        /// </summary>
        private class Watcher : ClipboardWatcher
        {
            public void Deliver(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
            {
                Message m = Message.Create(hwnd, msg, wParam, lParam);
                WndProc(ref m);
            }

            public IntPtr Next
            {
                get { return (IntPtr)typeof(ClipboardWatcher).GetField("NextHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
            }
        }

        [Fact]
        public void ClipboardChangeRunsTheActionAndTheChainIsRelinked()
        {
            using (var first = new Form())
            using (var second = new Form())
            {
                first.Show();
                second.Show();
                int changes = 0;
                var w1 = new Watcher();
                // w1 hooks first and then w2 hooks second. The later viewer links to the earlier
                // one, so w2's next handle is first's window.
                w1.Hook(first, () => changes++);
                var w2 = new Watcher();
                w2.Hook(second, () => changes += 10);
                Assert.Equal(first.Handle, w2.Next);

                // Message 776 runs only the receiving watcher's action: w2 adds 10, then w1 adds
                // 1, for 11 in total.
                w2.Deliver(second.Handle, 776, IntPtr.Zero, IntPtr.Zero);
                Assert.Equal(10, changes);
                w1.Deliver(first.Handle, 776, IntPtr.Zero, IntPtr.Zero);
                Assert.Equal(11, changes);

                // 次のビューアがチェーンから外れたら、その次につなぎ直す
                w2.Deliver(second.Handle, 781, first.Handle, IntPtr.Zero);
                // Message 781 carries the leaving viewer (first) in wParam and its successor
                // (zero) in lParam. Because the leaving viewer was w2's next handle, w2 takes the
                // successor in its place.
                Assert.Equal(IntPtr.Zero, w2.Next);
            }
        }
    }
}
