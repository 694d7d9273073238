/*
 * Static helpers for communication frames. They write fixed-width uppercase hex text into byte
 * buffers and read it back, and copy ASCII text while returning the next write offset so that
 * writes can be chained. They also compute CRC16 and CRC-32 checksums, and elapsed milliseconds
 * from Environment.TickCount that survive its wraparound.
 */
using System;
using System.Text;

namespace FenlaVex
{
    /// <summary>通信フレーム用の共通演算</summary>
    public class CommonUtilBase
    {
        /// <summary>数値を指定桁数の16進文字(大文字、上位桁から、0詰め)でバッファに書き込む</summary>
        public static void ConvIntToStr(ref byte[] buff, int off, int len, uint value)
        {
            // Fills from the last digit backwards: len 4 and value 0x1A3 give "01A3". Digits above
            // len are not written, so 0x12345 gives "2345".
            for (int i = len - 1; 0 <= i; i--)
            {
                buff[off + i] = (byte)"0123456789ABCDEF"[(int)(value & 0x0F)];
                value >>= 4;
            }
        }

        /// <summary>指定桁数の16進文字を数値に変換する</summary>
        public static uint ConvStrToInt(byte[] buff, int off, int len)
        {
            // Convert.ToUInt32 with base 16 throws FormatException on non-hex text and
            // OverflowException beyond eight digits.
            return Convert.ToUInt32(Encoding.ASCII.GetString(buff, off, len), 16);
        }

        /// <summary>文字列をバッファにコピーし、コピー後の位置を返す</summary>
        public static int CopyStrToBuff(ref byte[] buff, int off, string str)
        {
            byte[] data = Encoding.ASCII.GetBytes(str);
            Array.Copy(data, 0, buff, off, data.Length);
            return off + data.Length;
        }

        /// <summary>シリアルフレームのチェックサム(CRC16)</summary>
        public static uint CalcChecksum(byte[] buff, int off, int len)
        {
            byte[] data = new byte[len];
            Array.Copy(buff, off, data, 0, len);
            return CRC16.CalcCRC16(0, data, len);
        }

        /// <summary>Environment.TickCountの値からの経過時間[ms]</summary>
        public static int CalcElapseTime(int startTick)
        {
            // The unchecked subtraction wraps, so the difference stays right across the TickCount
            // wrap: a start of int.MaxValue - 10 and a current tick of int.MinValue + 9 give 20
            // ms.
            return unchecked(Environment.TickCount - startTick);
        }

        /// <summary>CRC-32(多項式0xEDB88320、初期値・最終XOR 0xFFFFFFFF)</summary>
        public static uint GetCalcCRC32(byte[] data, uint len)
        {
            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = ((crc & 1) != 0) ? ((crc >> 1) ^ 0xEDB88320) : (crc >> 1);
                }
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
