/*
 * Converts between relative and absolute paths written with backslashes. Inputs pass through
 * ToLocal first, so backslashes also work where the platform separator differs. Results come from
 * Path.GetFullPath, and any exception turns into a false return with a null out value.
 */
using System;
using System.IO;
using System.Text;

namespace FenlaVex
{
    /// <summary>
    /// 相対パス・絶対パスの変換（Windowsのパス関数と同じ形式 ".\" "..\" の相対パスを扱う）
    /// </summary>
    public static class Shlwapi
    {
        /// <summary>
        /// 参照フォルダからの相対パスを、正規化した絶対パスにする
        /// </summary>
        public static bool RelativeToAbsolutePath(string referencePath, string path, out string absolutePath)
        {
            absolutePath = null;
            try
            {
                // Path.Combine drops the reference when path is rooted. Otherwise a reference of
                // C:\a with ..\b becomes C:\b after GetFullPath.
                absolutePath = Path.GetFullPath(Path.Combine(ToLocal(referencePath), ToLocal(path)));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 参照フォルダからパスへの相対パスを求める（ルートが違う場合はfalse）
        /// </summary>
        public static bool AbsoluteToRelativePath(string referencePath, string path, out string relativePath)
        {
            relativePath = null;
            try
            {
                string from = Path.GetFullPath(ToLocal(referencePath));
                string to = Path.GetFullPath(ToLocal(path));
                if (!string.Equals(Path.GetPathRoot(from), Path.GetPathRoot(to), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                char[] sep = new char[] { Path.DirectorySeparatorChar };
                string[] f = from.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                string[] t = to.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                int n = 0;
                while (n < f.Length && n < t.Length && string.Equals(f[n], t[n], StringComparison.OrdinalIgnoreCase))
                {
                    n++;
                }

                // With n shared leading segments, the result starts with "." when the whole
                // reference is shared and ".." otherwise. It then adds one "\.." per further
                // reference segment, followed by the rest of the target. From C:\p\img to
                // C:\lib\b.png gives ..\..\lib\b.png, and from C:\p to C:\p\img\a.png gives
                // .\img\a.png.
                StringBuilder sb = new StringBuilder(n == f.Length ? "." : "..");
                for (int i = n + 1; i < f.Length; i++)
                {
                    sb.Append("\\..");
                }
                for (int i = n; i < t.Length; i++)
                {
                    sb.Append("\\").Append(t[i]);
                }
                relativePath = sb.ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string ToLocal(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
