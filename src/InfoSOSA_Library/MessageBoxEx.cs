/*
 * Thin wrappers over the standard message box that title each dialog with the application name and
 * turn the clicked button into a bool, true only for OK or Yes.
 */
using FenlaVex;
using System.Windows.Forms;

namespace InfoSOSA_Library
{
    public static class MessageBoxEx
    {
        public static void ShowInfo(string msg)
        {
            MessageBox.Show(msg, Platform.So.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static void ShowError(string msg)
        {
            MessageBox.Show(msg, Platform.So.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static bool ShowOkCancel(string msg)
        {
            return MessageBox.Show(msg, Platform.So.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }
        public static bool ShowYesNo(string msg)
        {
            // Unlike the other prompts, this one shows no icon.
            return MessageBox.Show(msg, Platform.So.AppName, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }
        public static bool ShowErrorYesNo(string msg)
        {
            return MessageBox.Show(msg, Platform.So.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
        }
    }
}
