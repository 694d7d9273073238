/*
 * Writes timestamped, level-filtered text lines to a log file in a Log folder under the
 * application data folder, and rotates the file once it reaches a size limit. A static instance is
 * built when the type is first used, and LogOut and SetLogOut route to it. SetLogger changes the
 * threshold, file name, size limit and backup count that every later LogWrite reads. Each write
 * reopens and closes the file, so no handle is held between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace InfoSOSA_Library
{
    public class Logger
    {
        public const string LOG_PATH = "Log";
        public const string EXCEPTION_FILE_NAME = "InfoSOSAUnhandledException.log";
        public const string DEFAULT_FILE_NAME = "default.log";
        public const long DEFAULT_FILE_SIZE_MAX = 1000000;
        /// <summary>
        /// Lower values are more severe. A message is written when its value is at most the
        /// threshold, so a threshold of Warning (100) keeps Fatal and Warning and drops Trace (500)
        /// and Detail (1000).
        /// </summary>
        public enum LogLevel
        {
            Fatal       = 0,        // 重大
            Warning     = 100,      // 問題あり
            Trace       = 500,      // 詳細情報
            Detail      = 1000      // 詳細情報
        };
        /// <summary>
        /// Every constructor sets this. Its own null initializer runs before the one for
        /// _static_logger, so it ends up pointing at the static instance unless another Logger is
        /// created later.
        /// </summary>
        public static Logger So = null;
        protected int _logLevelAvailable;
        protected string _fileName;		// $ログディレクトリ$/ファイル名
        protected long _fileSizeMax;
        /// <summary>
        /// Zero means an over-size log is deleted rather than kept as a backup.
        /// </summary>
        protected long _backUpFileCount;
        protected string _savePath;

        public Logger()
        {
            So = this;
            this._logLevelAvailable = (int)LogLevel.Detail;
            _fileSizeMax = DEFAULT_FILE_SIZE_MAX;
            _backUpFileCount = 0;
            // ログの保存フォルダ名を取得
            _savePath = GetLogFolder();
            // ログの保存フォルダが存在しなければ作成
            if(!Directory.Exists(_savePath))
            {
                Directory.CreateDirectory(_savePath);
            }
            this._fileName = Path.Combine(this._savePath, DEFAULT_FILE_NAME);
        }

        public void SetLogger(int logLevelAvailable, string fileName, long fileSizeMax, long backUpFileCount)
        {
            _logLevelAvailable = logLevelAvailable;
            _fileSizeMax = fileSizeMax;
            // The name is relative to the log folder, so app.log becomes a file directly inside
            // that folder.
            _fileName = Path.Combine(_savePath, fileName);
            _backUpFileCount = backUpFileCount;
        }

        public void LogWriteException(Exception ex)
        {
            string text;
            text = ex.Message + System.Environment.NewLine + ex.StackTrace;
            // Fatal passes any non-negative threshold, so exceptions are logged unless the
            // threshold is set below zero.
            this.LogWrite(LogLevel.Fatal, text);
        }
        public void LogWrite(LogLevel logLevel, string text)
        {
            try
            {
                if(this._logLevelAvailable < (int)logLevel)
                {
                    return;
                }

                if(this._fileName.Trim().Equals(""))
                {
                    return;
                }

                bool appendToExistingFile = false;      // 既存ファイルへの追記フラグ
                DateTime datetime = DateTime.Now;

                // ファイルサイズチェック
                if (File.Exists(this._fileName))
                {
                    FileInfo fileInfo = new FileInfo(this._fileName);
                    // Rotation happens on the write that finds the file already at or over the
                    // limit. The new message then starts a fresh file, so a file can exceed the
                    // limit by one entry.
                    if (_fileSizeMax <= fileInfo.Length)
                    {
                        // 空きファイル名を取得
                        string freeFileName = Path.GetFileNameWithoutExtension(this._fileName);
                        if (0 < _backUpFileCount)
                        {
                            // Backups are found with the pattern name_*, so for default.log any
                            // file in the folder starting with default_ counts, whatever its
                            // extension.
                            List<string> backUpFileNames = Directory.GetFiles(_savePath, freeFileName + "_*").ToList();
                            if (_backUpFileCount <= backUpFileNames.Count)
                            {
                                // Deletes entries from the front of the returned list to leave
                                // room for one more. With a backup count of 3 and 4 existing
                                // backups, 4 - 3 + 1 = 2 are deleted, leaving 3 after the rename.
                                for (long n = backUpFileNames.Count - _backUpFileCount + 1, i = 0; i < n; i++)
                                {
                                    File.Delete(backUpFileNames[(int)i]);
                                }
                            }
                            // Backups get a timestamp with seconds resolution, giving names of the
                            // form default_yyMMddHHmmss.log.
                            string dateTime = datetime.ToString("yyMMddHHmmss");
                            freeFileName = freeFileName + "_" + dateTime + Path.GetExtension(this._fileName);
                            freeFileName = Path.Combine(_savePath, freeFileName);
                            // リネーム
                            File.Move(_fileName, freeFileName);
                        }
                        else
                        {
                            // 削除
                            File.Delete(_fileName);
                        }
                    }
                    else
                    {
                        appendToExistingFile = true;      // 既存ファイルへの追記フラグ
                    }
                }

                // 書き込みに失敗してもファイルは閉じる
                using (StreamWriter file = new System.IO.StreamWriter(this._fileName, true))   // append mode
                {
                    // 凡例出力
                    if(!appendToExistingFile)
                    {
                        // The header and column captions go only into a file that did not exist or
                        // was just rotated away.
                        file.WriteLine("**********************************************************");
                        file.WriteLine("*****                                                *****");
                        file.WriteLine("*****               データ取込ログ                   *****");
                        file.WriteLine("*****  (最新のデータは当ファイルの最下行にあります)  *****");
                        file.WriteLine("*****                                                *****");
                        file.WriteLine("**********************************************************");
                        string str = "日付".PadRight(9);
                        str = str + "時刻".PadRight(8);
                        str = str + "レベル".PadRight(5);
                        str = str + "関数名".PadRight(27);
                        str = str + "ログ";
                        file.WriteLine(str);                        // イベント
                    }

                    //データ出力
                    string dateString = datetime.ToShortDateString();
                    string timeString = datetime.ToLongTimeString();
                    string levelString = logLevel.ToString();
                    // The trace is captured inside LogWrite, so frame 0 is LogWrite and frame 1 is
                    // its caller.
                    StackTrace stackTrace = new StackTrace();

                    const int DATE_CAPTION_WIDTH = 8;
                    const int TIME_CAPTION_WIDTH = 9;
                    const int LEVEL_CAPTION_WIDTH = 8;
                    const int FUNCTION_CAPTION_WIDTH = 30;

                    string extend = "";
                    if (1 < stackTrace.FrameCount)
                    {
                        // When the call comes through LogWriteException or LogOut, frame 1 is that
                        // wrapper rather than the code that asked for the log entry.
                        extend = stackTrace.GetFrame(1).GetMethod().ToString() + ":";
                    }

                    // The function column shows only the immediate caller (frame 1), not the whole
                    // stack trace.
                    string textWithPad = dateString.PadRight(DATE_CAPTION_WIDTH + 3) + timeString.PadRight(TIME_CAPTION_WIDTH + 1) + levelString.PadRight(LEVEL_CAPTION_WIDTH) + extend.PadRight(FUNCTION_CAPTION_WIDTH) + text;
                    // The date, time, level and function columns are padded to 11, 10, 8 and 30
                    // characters, and the text follows unpadded.
                    file.WriteLine(textWithPad);
                }
            }
            catch
            {
                // Any failure in rotation, opening or writing is swallowed, so LogWrite does not
                // throw and the message is lost.
                return;
            }
        }

        // ログフォルダの取得
        public static string GetLogFolder()
        {
            return Path.Combine(FenlaVex.IniData.GetAppDataFolder(), LOG_PATH);
        }

        // クラス化を止めたい場合はこちらをご利用する
        private static Logger _static_logger = new Logger();

        /// <summary>
        /// These static entry points use the instance built at type initialization, whose
        /// constructor already created the log folder.
        /// </summary>
        public static void LogOut(LogLevel logLevel, string text)
        {
            _static_logger.LogWrite(logLevel, text);
        }

        public static void SetLogOut(int logLevelAvailable, string fileName, long fileSizeMax, long backUpFileCount)
        {
            _static_logger.SetLogger(logLevelAvailable, fileName, fileSizeMax, backUpFileCount);
        }
    }
}
