/*
 * Converts single cell text to and from tab-separated form, quoting only cells that contain line
 * breaks, and splits tab-separated text into rows.
 */
using System;

namespace FenlaVex
{
    public static class Tab区切りHelper
    {
        public static string ToTabCell(string src)
        {
            src = src.Replace("\r\n", "\n");
            if (0 <= src.IndexOf('\n'))
            {
                // Quotes are doubled only in multi-line cells. For example, a"b followed by a line
                // break becomes "a""b" plus that break, wrapped in quotes, with the CRLF stored as
                // LF.
                src = src.Replace("\"", "\"\"");
                return "\"" + src + "\"";
            }
            return src;
        }
        public static string FromTabCell(string src)
        {
            src = src.Replace("\r\n", "\n");
            // A cell is unquoted only when it is wrapped in quotes and still spans lines, so a
            // quoted single-line cell comes back unchanged.
            if (3 <= src.Length && src[0] == '"' && src[src.Length - 1] == '"' && 0 <= src.IndexOf('\n'))
            {
                src = src.Substring(1, src.Length - 2);
                src = src.Replace("\"\"", "\"");
                src = src.Replace("\n", "\r\n");
            }
            return src;
        }

        // タブ区切り文字列を行ごとに分割し, 行数を返す
        public static int FormTabStringTo行分割(string src, out string[] lines)
        {
            lines = null;
            if (string.IsNullOrWhiteSpace(src))
            {
                return 0;
            }

            // A lone LF is not a row break here. For example, a CRLF b CRLF splits into a, b and
            // an empty piece, and 2 is returned while lines keeps all three.
            src = src.Replace("\r\n", "\r");            // CRLFで出力されたタブ区切り<TR>が渡されたケース
            lines = src.Split(new char[] { '\r' });     // endCodeがCRLFの可能性あり

            var lLen = lines.Length;
            if (lLen < 1)
            {
                return 0;
            }

            // 末尾が改行で終わっている場合は最後の空行を数えない
            if (lines[lLen - 1] == "")
            {
                lLen--;
            }

            return lLen;
        }
    }

}
