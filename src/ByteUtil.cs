using System;
using System.Text;
using Microsoft.VisualBasic;

namespace FenlaVex
{
    public static class ByteUtil
    {
        //<summary>
        // byte配列操作モジュール群
        //</summary>

	    //<summary>
	    // byteデータを指定したバイト数分セットする
	    //</summary>
        //<param name="byArry">データを設定するバイト配列</param>
        //<param name="iOffset">開始位置</param>
        //<param name="byData">セットするデータ</param>
        //<param name="iLength">指定バイト数</param>
	    public static void SetByteData(ref byte[] byArry, int iOffset, byte byData, int iLength)
	    {
		    int i = 0;
		
		    // A zero or negative iLength writes nothing. The range must lie inside byArry or an
		    // IndexOutOfRangeException is thrown. Example: iOffset 4 and iLength 3 fill indices 4,
		    // 5 and 6.
		    for (i = 0; i <= iLength - 1; i++)
		    {
                byArry[iOffset + i] = byData;
		    }
	    }
	
	    //<summary>
	    // 文字列を配列にシリアル転送用cd形式コピーする (null終了)
	    //</summary>
        //<param name="strSrc">コピー元文字列</param>
        //<param name="byDest">コピー先バイト配列</param>
        //<param name="iOffset">コピー先バイト配列位置</param>
        //<param name="iLength">指定最大バイト数</param>
        //<return>コピーバイト数</return>
    	public static int CopyStrToByte(ref string strSrc, ref byte[] byDest, int iOffset, int iLength)
	    {
		    int i = 0;
		
		    // The whole iLength window is zeroed first, so the bytes after the text act as the
		    // null terminator. Example: "AB" into 4 bytes gives 41 42 00 00 and returns 4. A longer
		    // text is cut to iLength - 1 bytes so the last byte stays the terminator.
		    SetByteData(ref byDest, iOffset, 0, iLength);
		    for (i = 0; i <= Math.Min(strSrc.Length, iLength - 1) - 1; i++)
		    {
                // Strings.Asc gives the code in the system ANSI code page. A value outside 0 to
                // 255 makes Convert.ToByte throw OverflowException.
                byDest[iOffset + i] = Convert.ToByte(Strings.Asc(strSrc.Substring(i, 1)));
		    }
		
		    return iLength;
	    }
        
        //<summary>
        // 文字列を配列にUTF-8形式コピーする
        //</summary>
        //<param name="strSrc">コピー元文字列</param>
        //<param name="byDest">コピー先バイト配列</param>
        //<param name="iOffset">コピー先バイト配列位置</param>
        //<param name="iLength">指定最大バイト数</param>
        //<return>コピーバイト数</return>
        public static int CopyStrToByteUTF8(ref string strSrc, ref byte[] byDest, int iOffset, int iLength)
        {
            int i = 0;
            int iSize = 0;
            byte[] byteText;

            // The encoded length can exceed the character count, since "é" becomes 2 bytes. No
            // terminating zero is written after the text, and at most iLength bytes are copied.
            byteText = Encoding.UTF8.GetBytes(strSrc);
            iSize = Math.Min(byteText.Length, iLength);
            SetByteData(ref byDest, iOffset, 0, iSize);
            for (i = 0; i <= iSize - 1; i++)
            {
                byDest[iOffset + i] = byteText[i];
            }

            return iSize;
        }

        //<summary>
        // 文字列を配列にShift-JIS形式コピーする
        //</summary>
        //<param name="strSrc">コピー元文字列</param>
        //<param name="byDest">コピー先バイト配列</param>
        //<param name="iOffset">コピー先バイト配列位置</param>
        //<param name="iLength">指定最大バイト数</param>
        //<return>コピーバイト数</return>
        public static int CopyStrToByteSJIS(ref string strSrc, ref byte[] byDest, int iOffset, int iLength)
        {
            int i = 0;
            int iSize = 0;
            byte[] byteText;

            System.Text.Encoding sjis = System.Text.Encoding.GetEncoding("shift_jis");
            byteText = sjis.GetBytes(strSrc);
            iSize = Math.Min(byteText.Length, iLength);
            SetByteData(ref byDest, iOffset, 0, iSize);
            for (i = 0; i <= iSize - 1; i++)
            {
                byDest[iOffset + i] = byteText[i];
            }

            return iSize;
        }
	
	    //<summary>
	    // バイト配列を文字列にコピーする (nullで区切る)
	    //</summary>
        //<param name="bySrc">コピー元バイト配列</param>
        //<param name="iOffset">コピー元バイト配列位置</param>
        //<param name="strDest">コピー先文字列</param>
        //<param name="iLength">指定最大バイト数</param>
        //<return>コピーバイト数</return>
	    public static int CopyByteToStr(ref byte[] bySrc, int iOffset, ref string strDest, int iLength)
	    {
		    int i = 0;
		    strDest = "";

		    for (i = 0; i <= iLength - 1; i++)
		    {
                // Stops at the first zero byte and returns the count read before it, or iLength if
                // there is none. Example: 41 42 00 with iLength 5 returns 2.
                if (bySrc[iOffset + i] == 0) { break; }
                strDest = strDest + Strings.Chr(bySrc[iOffset + i]).ToString();
		    }
		
		    return i;
	    }
	
        //<summary>
	    // バイト配列を配列にシリアル転送用cd形式コピーする
	    //</summary>
        //<param name="bySrc">コピー元バイト配列</param>
        //<param name="iSrcOffset">コピー元バイト配列位置</param>
        //<param name="byDest">コピー先バイト配列</param>
        //<param name="iDestOffset">コピー先バイト配列位置</param>
        //<param name="iLength">指定最大バイト数</param>
        //<return>コピーバイト数</return>
	    public static int CopyByteToByte(ref byte[] bySrc, int iSrcOffset, ref byte[] byDest, int iDestOffset, int iLength)
	    {
		    int i = 0;
		
		    for (i = 0; i <= iLength - 1; i++)
		    {
                byDest[iDestOffset + i] = bySrc[iSrcOffset + i];
		    }
		
		    return iLength;
	    }

    }
}
