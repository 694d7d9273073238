/*
 * Writes a start-up call trace through System.Diagnostics.Trace, one line per Memo call, indented
 * by stack depth measured from where Init ran. Both methods are conditional, so their calls are
 * removed unless the calling code is compiled with one of the listed symbols. Memo without a prior
 * Init measures depth from zero and writes to the default listener.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace FenlaVex
{
    public class TRON
    {
        public static int No { get; private set; }
        private static int _skipLevel;

        [Conditional("起動シーケンス調査")]
        public static void Init(string filePath = null)
        {
            No = 0;

            // This baseline frame count is the point that later depths are counted from.
            _skipLevel = new StackTrace(false).FrameCount;
            if (filePath != null)
            {
                SetTraceFile(filePath);
            }
            Trace.WriteLine(string.Format("{0}, {1}, {2}, \"{3}\", {4}", "順番", "コール深度", "メソッド名", "処理内容", "ソースファイル"));
        }

        [Conditional("起動シーケンス調査")]
        [Conditional("Debugger有効")]
        public static void Memo(string msg, object className,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourcePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            No++;
            // A non-string object is replaced by its type's full name, so callers may pass this or
            // a literal name. A null here throws.
            if (className.GetType() != typeof(string))
            {
                className = className.GetType().FullName;
            }
            if (memberName == ".ctor")
            {
                memberName = "コンストラクタ";
            }
            string fn = className + "." + memberName;

            var n = CalledLevel;
            Trace.WriteLine(string.Format("{0}:{1}, {2}, {3}, \"{4}\", {5}({6})", Platform.CurrentProcessId, No, Indent(n), fn, msg, TrimSourcesDir(sourcePath), lineNumber));
        }

        private static int CalledLevel
        {
            get { return new StackTrace(_skipLevel, false).FrameCount + 1; }
        }

        private static void SetTraceFile(string filePath)
        {
            var l = (DefaultTraceListener)Trace.Listeners["Default"];
            l.LogFileName = filePath;
        }


        private static string TrimSourcesDir(string dir)
        {
            
            var i = dir.IndexOf("Sources");
            if (0 < i)
            {
                // Skips the seven letters of Sources and the separator after it, so a path ending
                // in Sources, App, Main.cs becomes App then Main.cs. A match at position 0 is left
                // unchanged.
                dir = dir.Substring(i + 8);
            }
            return dir;
        }
        private static string Indent(int level)
        {
            string t = "";
            for (int i = 0; i < level; i++)
            {
                t += '*';
            }
            return t;
        }
    }
}
