/*
 * Registers a form's window in the Win32 clipboard viewer chain and turns clipboard change
 * notifications into a .NET event. Hook attaches this NativeWindow to the form's handle and stores
 * the next viewer in NextHandle. WndProc then raises ChangedChipboard on each WM_DRAWCLIPBOARD and
 * passes chain messages on to NextHandle. The form's FormClosed event takes the window out of the
 * chain, and HandleDestroyed detaches this object afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenlaVex
{
    //<summary>
    // クリップボードイベントクラス
    //</summary>
    public class ClipboardWatcher : NativeWindow
    {
        //<summary>
	    // クリップボードの内容が変更されたことを知らせるWindowsメッセージID
        //<summary>
        private const int WM_DRAWCLIPBOARD = 776;
        //<summary>
        // クリップボードチェーンからウィンドウが外されたことを知させるWindowsメッセージID
        //<summary>
        private const int WM_CHANGECBCHAIN = 781;

        //<summary>
        // 監視するウィンドウをクリップボードビューアチェーンに登録するWin32API
        //<summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        //<summary>
        // ウィンドウをクリップボードビューアチェーンから除外するためのWin32API
        //<summary>
        [DllImport("user32.dll")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        //<summary>
        // 監視ウィンドウからWindowsメッセージを送信するWin32API
        //<summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        //<summary>
	    //クリップボードチェーン内で次に呼び出されるウィンドウのハンドル
        //<summary>
        IntPtr NextHandle = IntPtr.Zero;

        //<summary>
        // クリップボードの内容が変更されたときに発生するイベント
        //<summary>
        public event EventHandler ChangedChipboard = null;

        //<summary>
        // クリップボードの内容が変更されたの時に発生するイベントを起動する
        //<summary>
        protected void OnChangedChipboard()
        {
            if (ChangedChipboard != null)
            {
                this.ChangedChipboard(this, new EventArgs());
            }
        }
        
        //<summary>
        // ハンドルをフックして、イベント発生で特定の処理を行うイベントハンドラをセットする
        //<summary>
        //<param name="target">監視対象ウィンドウ</param>
        public void Hook(Form target)
        {
            // Reading Form.Handle creates the window handle if it does not exist yet, so Hook can
            // run before the form is shown.
            var handle = target.Handle;
            this.AssignHandle(handle);                  //メッセージのやり取り用にウィンドウハンドルをフック
            // The returned handle is zero when no other viewer was registered, which is why
            // WndProc checks for zero before forwarding.
            this.NextHandle = SetClipboardViewer(handle); //ウィンドウをクリップボードチェーンにセットして、チェーン内の次のウィンドウのハンドルを取得

            //ウィンドウが閉じられたときのイベントハンドラを設定する
            target.FormClosed += (sender, e) =>
            {
                ChangeClipboardChain(((Form)sender).Handle, this.NextHandle);            //クリップボードビューワー連鎖用のハンドルを除外
            };

            //ウィンドウのハンドルが除かれた時のイベントハンドラを設定する
            target.HandleDestroyed += (sender, e) =>
            {
                // Detaching stops this object from receiving messages for a handle that no longer
                // exists.
                this.ReleaseHandle();
            };
        }

        //<summary>
        // ハンドルをフックして、イベント発生で特定の処理を行うイベントハンドラをセットする
        //<summary>
        //<param name="target">監視対象ウィンドウ</param>
        //<param name="chipboardAction">クリップボードイベントで動作するイベントハンドラ</param>
        public void Hook(Form target, Action chipboardAction)
        {
            this.Hook(target);

            //クリップボードの内容が変更されたのイベントハンドラを設定する
            this.ChangedChipboard += (sender, e) =>
            {
                // Invoke blocks until the action has run on the form's thread, and calling it
                // directly when already on that thread skips needless marshaling.
                if (target.InvokeRequired)
                {
                    target.Invoke(new MethodInvoker(() => { chipboardAction(); }));
                }
                else
                {
                    chipboardAction();
                }
            };
        }

        //<summary>
        // ウィンドウハンドルをフックするクリップボードイベントのWindowsメッセージIDだったら、
        // ChangedChipboardイベントを発生させるためのオーバーライド関数
        //<summary>
        //<param name="m">メッセージ</param>
        protected override void WndProc(ref Message m)
        {
            // Any message other than the two clipboard ones goes straight to base.WndProc.
            switch (m.Msg)
            {
                //クリップボードに変化があった時
                case WM_DRAWCLIPBOARD:
                    this.OnChangedChipboard();

                    //次のウィンドウにメッセージを送る
                    if (this.NextHandle != IntPtr.Zero)
                    {
                        // Without forwarding, viewers later in the chain would never hear about
                        // clipboard changes.
                        SendMessage(NextHandle, m.Msg, m.WParam, m.LParam);
                    }
                    break;

                //クリップボードチェーンからウィンドウが外された時
                case WM_CHANGECBCHAIN:
                    //次のハンドルが対象なら変更する
                    if (m.WParam == this.NextHandle) 
                    {                                          
                        // The removed window was our successor, so the chain is repaired by
                        // adopting its successor from LParam, and the message is not passed on.
                        this.NextHandle = m.LParam;
                    }
                    //次のウィンドウがあればメッセージを伝達する
                    else if (this.NextHandle != IntPtr.Zero)
                    {                           
                        SendMessage(NextHandle, m.Msg, m.WParam, m.LParam);
                    }
                    break;
            }

            // Every message, the clipboard ones included, still gets the default handling.
            base.WndProc(ref m);
        }
    }
}
