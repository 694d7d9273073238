/*
 * Packs hardware descriptions into one 64-bit machine code and unpacks them again. The memory,
 * LCD, touch-panel, I/O and backlight parts are first packed into small uint values by their own
 * MCODE_*_INFO builders. Those values then go into MCODE, and the matching GET functions reverse
 * each step. Every builder and getter goes through Put and Get, so the field positions live only
 * in the shift and width arguments.
 */
namespace FenlaVex
{
    /// <summary>
    /// マシンコードの組み立てと分解
    /// </summary>
    /*
     * マシンコード(64bit)のビット配置（下位ビットから）
     *
     *   FONT  : bit  0- 3 ( 4bit) フォント数
     *   BL    : bit  4-11 ( 8bit) [0-3]バックライトデバイス [4-7]輝度テーブル
     *   IO    : bit 12-21 (10bit) [0-1]シリアル数 [2]LAN [3]DI [4]DO [5]ブザー [6]サウンド
     *                             [7]USBデバイス [8]USBホスト [9]SD
     *   TP    : bit 22-23 ( 2bit) タッチパネルデバイス
     *   LCD   : bit 24-37 (14bit) [0-5]液晶デバイス [6-9]ピクセルフォーマット [10-13]解像度
     *   MEM   : bit 38-40 ( 3bit) [0]ROM [1]RAM [2]SRAM
     *   BB    : bit 41-44 ( 4bit) ボード
     *   RT    : bit 45-46 ( 2bit) ランタイム
     *   MCGEN : bit 47    ( 1bit) 機器世代
     *   bit 48-63 は未使用(0)
     *
     * 各組み立て関数は入力をビット幅でマスクするため、-1(UNKNOWN)が隣の領域にはみ出さない。
     */
    public static class McodeUtil
    {
        /// <summary>
        /// Masks value to width bits, then shifts it into place: Put(0x1F, 4, 4) gives 0xF0, with
        /// the fifth bit dropped. Width must stay below 64, because C# takes a ulong shift count
        /// modulo 64, so 1UL &lt;&lt; 64 would give a zero mask. The widths used here are at most
        /// 14.
        /// </summary>
        private static ulong Put(ulong value, int shift, int width)
        {
            return (value & ((1UL << width) - 1)) << shift;
        }

        /// <summary>
        /// Reverses Put: Get(0xF0, 4, 4) gives 0xF. With widths of at most 14, the result always
        /// fits a uint.
        /// </summary>
        private static uint Get(ulong code, int shift, int width)
        {
            return (uint)((code >> shift) & ((1UL << width) - 1));
        }

        #region マシンコード
        public static ulong MCODE(uint gen, uint rt, uint bb, uint mem, uint lcd, uint tp, uint io, uint bl, uint font)
        {
            // Parameters run from the highest field to the lowest. MCODE(1, 0, 0, 0, 0, 0, 0, 0,
            // 2) gives 0x800000000002: generation at bit 47 and a font count of 2.
            return Put(font, 0, 4) | Put(bl, 4, 8) | Put(io, 12, 10) | Put(tp, 22, 2) | Put(lcd, 24, 14)
                | Put(mem, 38, 3) | Put(bb, 41, 4) | Put(rt, 45, 2) | Put(gen, 47, 1);
        }
        public static uint MCODE_GET_FONT_INFO(ulong mcode) { return Get(mcode, 0, 4); }
        public static uint MCODE_GET_BL_INFO(ulong mcode) { return Get(mcode, 4, 8); }
        public static uint MCODE_GET_IO_INFO(ulong mcode) { return Get(mcode, 12, 10); }
        public static uint MCODE_GET_TP_INFO(ulong mcode) { return Get(mcode, 22, 2); }
        public static uint MCODE_GET_LCD_INFO(ulong mcode) { return Get(mcode, 24, 14); }
        public static uint MCODE_GET_MEM_INFO(ulong mcode) { return Get(mcode, 38, 3); }
        public static uint MCODE_GET_BB_INFO(ulong mcode) { return Get(mcode, 41, 4); }
        public static uint MCODE_GET_RT_INFO(ulong mcode) { return Get(mcode, 45, 2); }
        public static uint MCODE_GET_GEN_INFO(ulong mcode) { return Get(mcode, 47, 1); }
        #endregion

        #region MEM
        public static uint MCODE_MEM_INFO(uint rom, uint ram, uint sram)
        {
            // Each flag keeps only its low bit: rom 1, ram 1 and sram 0 give 3.
            return (uint)(Put(rom, 0, 1) | Put(ram, 1, 1) | Put(sram, 2, 1));
        }
        public static uint MEM_INFO_GET_ROM(uint mem) { return Get(mem, 0, 1); }
        public static uint MEM_INFO_GET_RAM(uint mem) { return Get(mem, 1, 1); }
        public static uint MEM_INFO_GET_SRAM(uint mem) { return Get(mem, 2, 1); }
        #endregion

        #region LCD
        public static uint MCODE_LCD_INFO(uint device, uint pixfmt, uint resol)
        {
            // Device 5, pixel format 2 and resolution 3 give 5 | 2 << 6 | 3 << 10 = 3205, and
            // LCD_INFO_GET_PIXFMT(3205) returns 2.
            return (uint)(Put(device, 0, 6) | Put(pixfmt, 6, 4) | Put(resol, 10, 4));
        }
        public static uint LCD_INFO_GET_DEVICE(uint lcd) { return Get(lcd, 0, 6); }
        public static uint LCD_INFO_GET_PIXFMT(uint lcd) { return Get(lcd, 6, 4); }
        public static uint LCD_INFO_GET_RESOL(uint lcd) { return Get(lcd, 10, 4); }
        #endregion

        #region TP
        public static uint MCODE_TP_INFO(uint device)
        {
            return (uint)Put(device, 0, 2);
        }
        public static uint TP_INFO_GET_DEVICE(uint tp) { return Get(tp, 0, 2); }
        #endregion

        #region IO
        public static uint MCODE_IO_INFO(uint sio, uint lan, uint di, uint dout, uint bz, uint snd, uint usbd, uint usbh, uint sd)
        {
            // The serial count has two bits, so only 0 to 3 survive. sio 2 with lan 1 gives 2 | 4
            // = 6.
            return (uint)(Put(sio, 0, 2) | Put(lan, 2, 1) | Put(di, 3, 1) | Put(dout, 4, 1) | Put(bz, 5, 1)
                | Put(snd, 6, 1) | Put(usbd, 7, 1) | Put(usbh, 8, 1) | Put(sd, 9, 1));
        }
        public static uint IO_INFO_GET_SIO(uint io) { return Get(io, 0, 2); }
        public static uint IO_INFO_GET_LAN(uint io) { return Get(io, 2, 1); }
        public static uint IO_INFO_GET_DI(uint io) { return Get(io, 3, 1); }
        public static uint IO_INFO_GET_DO(uint io) { return Get(io, 4, 1); }
        public static uint IO_INFO_GET_BZ(uint io) { return Get(io, 5, 1); }
        public static uint IO_INFO_GET_SND(uint io) { return Get(io, 6, 1); }
        public static uint IO_INFO_GET_USBD(uint io) { return Get(io, 7, 1); }
        public static uint IO_INFO_GET_USBH(uint io) { return Get(io, 8, 1); }
        public static uint IO_INFO_GET_SD(uint io) { return Get(io, 9, 1); }
        #endregion

        #region BL
        public static uint MCODE_BL_INFO(uint device, uint btable)
        {
            // Device 3 with brightness table 1 gives 3 | 16 = 19.
            return (uint)(Put(device, 0, 4) | Put(btable, 4, 4));
        }
        public static uint BL_INFO_GET_DEVICE(uint bl) { return Get(bl, 0, 4); }
        public static uint BL_INFO_GET_BTABLE(uint bl) { return Get(bl, 4, 4); }
        #endregion
    }
}
