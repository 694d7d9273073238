/*
 * Runs a long task on a thread-pool thread while a modal progress dialog blocks the calling
 * thread. Run creates the dialog, starts the task from the dialog's Load event, and returns the
 * task's end code, returns -1 on cancel, or rethrows the task's exception. The task reports
 * through this object: SetLevel1Progress, AdvanceLevel1 and the message setters marshal their
 * updates to the dialog's thread with Invoke, and Finish closes the dialog.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace FenlaVex
{
    public class 進捗表示付きWorkerThread
    {
        public int EndCode = 0;

        private 進捗表示From 進捗表示ダイアログ;

        public int Run(string waitingMessage, Action<進捗表示付きWorkerThread> entry)
        {
            進捗表示ダイアログ = new 進捗表示From(waitingMessage);
            Exception workError = null;

            進捗表示ダイアログ.Load += (sender, e) =>
            {
                // Starting from Load means the dialog's window already exists when entry runs,
                // which the Invoke calls made by entry need.
                Task.Run(() => {
                    try
                    {
                        entry(this);
                    }
                    catch (Exception ex)
                    {
                        // 例外で終わった処理も画面を閉じ、Runの呼び出し元に伝える
                        workError = ex;
                        Finish(-1);
                    }
                });
            };

            // Blocks until Finish closes the dialog; entry must call Finish on every path,
            // including after a cancel, or this never returns. An exception from entry closes the
            // dialog and is thrown again here.
            進捗表示ダイアログ.ShowDialog();
            進捗表示ダイアログ.Dispose();
            if (workError != null)
                ExceptionDispatchInfo.Capture(workError).Throw();

            // A cancel overrides whatever code entry passed to Finish.
            if (IsCancel)
                return -1;

            return EndCode;
        }

        public void Finish(int endCode)
        {
            this.EndCode = endCode;

            進捗表示ダイアログ.Invoke(new Action(() =>
            {
                進捗表示ダイアログ.Close();
            }));
        }

        public bool IsCancel
        {
            get
            {
                return 進捗表示ダイアログ != null && 進捗表示ダイアログ.CancelFlag;
            }
        }

        /// <summary>
        /// 進捗用プログレスバー(Lv1とLvBarMaxの共通)を初期化
        /// </summary>
        public void SetLevel1Progress(int Level1の全体数)
        {
            進捗表示ダイアログ.Invoke(new Action(() =>
            {
                進捗表示ダイアログ.Level1ProgressBar.Value = 0;
                進捗表示ダイアログ.Level1ProgressBar.Maximum = Level1の全体数;
            }));
        }

        /// <summary>
        /// 中止や終了
        /// </summary>
        public bool AdvanceLevel1(String progMsg)
        {
            // Returns true once Cancel has been pressed, without moving the bar, so entry should
            // stop and still call Finish. Each false return adds one step: after
            // SetLevel1Progress(3), three calls fill the bar, and a fourth would set Value past
            // Maximum and make ProgressBar throw.
            if (IsCancel)
                return true;

            進捗表示ダイアログ.Invoke(new Action(() =>
            {
                進捗表示ダイアログ.Level1ProgressBar.Value++;
                進捗表示ダイアログ.progMsg.Text = progMsg;
            }));

            return false;
        }

        public void SetProgressMesssage(String msg)
        {
            進捗表示ダイアログ.Invoke(new Action(() =>
            {
                進捗表示ダイアログ.progMsg.Text = msg;
            }));
        }

        public void ClearProgressMesssage()
        {
            進捗表示ダイアログ.Invoke(new Action(() =>
            {
                進捗表示ダイアログ.progMsg.Text = "";
            }));
        }
    }
}
