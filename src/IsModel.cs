/*
 * Holds a device description decoded from a 64-bit machine code and turns it back into that code
 * or into product name strings. IsModelBase keeps one protected field per hardware or software
 * attribute. parse_mcode fills them by asking McodeUtil to split the code into sub-blocks and then
 * casting each piece. ismodel_to_mcode hands the same fields back to McodeUtil to pack. Static
 * helpers translate between enum values and sizes, resolutions or name fragments. IsModel adds
 * read-only name properties that concatenate those fragments fresh from the current fields on
 * every read, so setting a property changes every name and mcode() result at once.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace FenlaVex
{
    /*
     * マシンコード：機器のハードウェア情報とソフトウェア情報を64ビットにまとめたもの。
     * 
     * MCGEN：機器世代を表示する。
     * RT：ランタイム（ファームウェア種別）。
     * BB：バックボーン（要するにボード情報）。
     * MEM：メモリ構成（ROM、RAM、SRAM）。
     * LCD：液晶情報（デバイス、ピクセルフォーマット、解像度）。
     * TP：タッチパネルインターフェイス。
     * IO：シリアル数、LAN、DI、DO、ブザー、サウンド、USBデバイス、USBホスト、SDの有無
     * BL：バックライトデバイス、輝度テーブル
     * FONT：フォント
     * 
     */
    /// <summary>
    /// InfoSOSA モデルを管理する基底クラスです
    /// 機器の情報をマシンコードをもとに保持します。
    /// </summary>
    public class IsModelBase
    {
        // 機器の状態==========================================================
        protected issw_mcgen m_mcgen;
        protected issw_fwtype m_fwtype;
        protected ishw_board m_board;
        protected issw_romsz m_romsz;
        protected issw_ramsz m_ramsz;
        protected issw_sramsz m_sramsz;
        protected ishw_lcd m_lcd;
        protected ishw_pixfmt m_pixfmt;
        protected ishw_resol m_resol;
        protected ishw_tp m_tp;
        /// <summary>
        /// Raw serial count taken straight from the IO block; sionum_to_string names only the
        /// values 1 and 2.
        /// </summary>
        protected int m_sionum;
        protected bool m_lan;
        protected bool m_di;
        protected bool m_do;
        protected bool m_bz;
        protected bool m_snd;
        protected bool m_usbd;
        protected bool m_usbh;
        protected bool m_sd;
        protected ishw_bl m_bl;
        /// <summary>
        /// Raw brightness table value from the backlight block, kept as a plain int with no enum.
        /// </summary>
        protected int m_brtbl;
        /// <summary>
        /// Holds the whole font block as an int; no sub-field is extracted from it, unlike the
        /// memory, LCD or IO blocks.
        /// </summary>
        protected int m_fontnum;

        // 列挙型==============================================================
        public enum ishw_bl : int
        {
            /// <summary>
            /// Negative members such as this one are cast to uint in ismodel_to_mcode; in an
            /// unchecked context that wraps, so -1 is passed on as 4294967295.
            /// </summary>
            BL_UNKNOWN = -1,
            BL_VIRTUAL = 0,
            BL_TPS61161ADRV = 1,
            BL_LP8556 = 2,
            /// <summary>
            /// The *_ENUM_SIZE members mark a bound for the enum rather than a device; the
            /// conversion helpers treat them like any unmatched value and fall to their default
            /// result.
            /// </summary>
            BL_ENUM_SIZE = 16,
        }

        public enum ishw_board : int
        {
            /// <summary>
            /// The board is only stored and packed; no helper here converts it to text, and the
            /// default constructor picks BOARD_IS_730_4.
            /// </summary>
            BOARD_IS_730_3 = 0,
            BOARD_IS_730_4 = 1,
            BOARD_IS_730_5 = 2,
            BOARD_ENUM_SIZE = 16,
        }

        public enum ishw_lcd : int
        {
            LCD_UNKNOWN = -1,
            LCD_VIRTUAL = 0,
            /// <summary>
            /// Values are not in declaration order, so code must match these members by name, as
            /// the switch-based helpers below do, not by position or range.
            /// </summary>
            LCD_TCG035QVLPEANN = 1,
            LCD_TCG057QVLPEANN = 17,
            LCD_TCG043WQLBAANN = 2,
            LCD_LQ043T1DG38 = 18,
            LCD_TCG057VGLGA = 3,
            LCD_ENUM_SIZE = 64,
        }

        public enum ishw_pixfmt : int
        {
            /// <summary>
            /// Pixel format is only stored, dumped and packed; no helper in this class converts it.
            /// </summary>
            PIXFMT_UNKNOWN = 0,
            PIXFMT_R5G6B5 = 1,
            PIXFMT_B5G6R5 = 2,
            PIXFMT_B4G4R4 = 3,
            PIXFMT_GRAY256 = 15,
            PIXFMT_ENUM_SIZE = 16,
        }

        public enum ishw_resol : int
        {
            RESOL_UNKNOWN = 0,
            RESOL_QVGA = 1,
            RESOL_WQVGA = 2,
            RESOL_VGA = 3,
            RESOL_ENUM_SIZE = 16,
        }

        public enum ishw_tp : int
        {
            TP_UNKNOWN = -1,
            TP_NONE = 0,
            TP_ANA_REGISTIVE = 1,
            TP_PCAP_USB = 2,
            TP_PCAP_I2C = 3,
            TP_ENUM_SIZE = 4,
        }

        public enum issw_fwtype : int
        {
            FWTYPE_IS7 = 0,
            FWTYPE_IS9 = 1,
            FWTYPE_ISG = 2,
        }

        public enum issw_mcgen : int
        {
            MCGEN_1ST = 0,
            MCGEN_2ND = 1,
        }

        public enum issw_ramsz : int
        {
            RAMSZ_UNKNOWN = 0,
            RAMSZ_256MB = 1,
        }

        public enum issw_romsz : int
        {
            ROMSZ_UNKNOWN = 0,
            ROMSZ_32MB = 1,
        }

        public enum issw_sramsz : int
        {
            SRAMSZ_NONE = 0,
            SRAMSZ_128KB = 1,
        }

        // 変換関数============================================================
        public static string mcgen_to_string(issw_mcgen _mcgen)
        {
            // Gives the generation digit used in IsModel names: MCGEN_1ST gives "1", MCGEN_2ND
            // gives "3", and any other value, such as one cast from an unexpected code field,
            // gives "?".
            switch (_mcgen)
            {
                case issw_mcgen.MCGEN_1ST:
                    return "1";
                case issw_mcgen.MCGEN_2ND:
                    return "3";
                default:
                    return "?";
            }
        }

        public static string fwtype_to_string(issw_fwtype _fwtype)
        {
            // Gives the series prefix that starts every IsModel name; an undefined runtime value
            // still yields a three-character prefix, "IS?".
            switch (_fwtype)
            {
                case issw_fwtype.FWTYPE_IS7:
                    return "IS7";
                case issw_fwtype.FWTYPE_IS9:
                    return "IS9";
                case issw_fwtype.FWTYPE_ISG:
                    return "ISG";
                default:
                    return "IS?";
            }
        }

        public static int romsz_to_int(issw_romsz _sz)
        {
            // Only ROMSZ_32MB maps to a size; every other value, ROMSZ_UNKNOWN included, yields 0.
            if (_sz == issw_romsz.ROMSZ_32MB)
            {
                return 32;
            }
            return 0;
        }

        public static issw_romsz int_to_romsz(int _i)
        {
            // Exact match only: 32 gives ROMSZ_32MB, while 0, 64 or a negative number gives
            // ROMSZ_UNKNOWN.
            if (_i == 32)
            {
                return issw_romsz.ROMSZ_32MB;
            }
            return issw_romsz.ROMSZ_UNKNOWN;
        }

        public static int ramsz_to_int(issw_ramsz _sz)
        {
            // Same scheme as the ROM helpers: only 256 and RAMSZ_256MB correspond, everything else
            // is 0 or RAMSZ_UNKNOWN.
            if (_sz == issw_ramsz.RAMSZ_256MB)
            {
                return 256;
            }
            return 0;
        }

        public static issw_ramsz int_to_ramsz(int _i)
        {
            if (_i == 256)
            {
                return issw_ramsz.RAMSZ_256MB;
            }
            return issw_ramsz.RAMSZ_UNKNOWN;
        }

        public static int sramsz_to_int(issw_sramsz _sz)
        {
            if (_sz == issw_sramsz.SRAMSZ_128KB)
            {
                return 128;
            }
            return 0;
        }

        public static issw_sramsz int_to_sramsz(int _i)
        {
            // Any size other than 128 maps to SRAMSZ_NONE, because this enum has no unknown
            // member; so int_to_sramsz(256) reports no SRAM rather than an unknown size.
            if (_i == 128)
            {
                return issw_sramsz.SRAMSZ_128KB;
            }
            return issw_sramsz.SRAMSZ_NONE;
        }

        public static string lcd_to_string(ishw_lcd _lcd)
        {
            // LCD_TCG043WQLBAANN and LCD_LQ043T1DG38 share "4WQ"; LCD_VIRTUAL, LCD_UNKNOWN and any
            // undefined value fall to "??".
            switch (_lcd)
            {
                case ishw_lcd.LCD_TCG035QVLPEANN:
                    return "3Q";
                case ishw_lcd.LCD_TCG043WQLBAANN:
                case ishw_lcd.LCD_LQ043T1DG38:
                    return "4WQ";
                case ishw_lcd.LCD_TCG057QVLPEANN:
                    return "5Q";
                case ishw_lcd.LCD_TCG057VGLGA:
                    return "5V";
                default:
                    return "??";
            }
        }

        public static string lcd_to_simple_string(ishw_lcd _lcd)
        {
            // Coarser than lcd_to_string: LCD_TCG057VGLGA and LCD_TCG057QVLPEANN both give "5"
            // here, while lcd_to_string gives them "5V" and "5Q".
            switch (_lcd)
            {
                case ishw_lcd.LCD_TCG035QVLPEANN:
                    return "3";
                case ishw_lcd.LCD_TCG043WQLBAANN:
                case ishw_lcd.LCD_LQ043T1DG38:
                    return "4";
                case ishw_lcd.LCD_TCG057VGLGA:
                case ishw_lcd.LCD_TCG057QVLPEANN:
                    return "5";
                default:
                    return "?";
            }
        }

        public static string lcd_to_model_variation(ishw_lcd _lcd)
        {
            // Supplies the revision digit in IsModel names; it is the only helper here that tells
            // LCD_TCG043WQLBAANN ("0") apart from LCD_LQ043T1DG38 ("1").
            switch (_lcd)
            {
                case ishw_lcd.LCD_TCG035QVLPEANN:
                    return "1";
                case ishw_lcd.LCD_TCG043WQLBAANN:
                    return "0";
                case ishw_lcd.LCD_LQ043T1DG38:
                    return "1";
                case ishw_lcd.LCD_TCG057QVLPEANN:
                    return "1";
                case ishw_lcd.LCD_TCG057VGLGA:
                    return "1";
                default:
                    return "?";
            }
        }

        public static ishw_resol wh_to_resol(int _w, int _h)
        {
            // Both dimensions must match exactly and in landscape order: (480, 272) gives
            // RESOL_WQVGA, but (272, 480) or (800, 480) gives RESOL_UNKNOWN.
            if (_w == 320 && _h == 240)
            {
                return ishw_resol.RESOL_QVGA;
            }
            if (_w == 480 && _h == 272)
            {
                return ishw_resol.RESOL_WQVGA;
            }
            if (_w == 640 && _h == 480)
            {
                return ishw_resol.RESOL_VGA;
            }
            return ishw_resol.RESOL_UNKNOWN;
        }

        public static int resol_to_w(ishw_resol _resol)
        {
            // Together with resol_to_h this inverts wh_to_resol for the three known resolutions;
            // RESOL_UNKNOWN or an undefined value gives 0, so callers get a zero size rather than
            // an exception.
            switch (_resol)
            {
                case ishw_resol.RESOL_QVGA:
                    return 320;
                case ishw_resol.RESOL_WQVGA:
                    return 480;
                case ishw_resol.RESOL_VGA:
                    return 640;
                default:
                    return 0;
            }
        }

        public static int resol_to_h(ishw_resol _resol)
        {
            switch (_resol)
            {
                case ishw_resol.RESOL_QVGA:
                    return 240;
                case ishw_resol.RESOL_WQVGA:
                    return 272;
                case ishw_resol.RESOL_VGA:
                    return 480;
                default:
                    return 0;
            }
        }

        public static string tp_to_string(ishw_tp _tp)
        {
            // TP_ANA_REGISTIVE returns an empty string, so resistive models add no letter to
            // FormalName; both capacitive interfaces give "P", and TP_UNKNOWN gives "?".
            switch (_tp)
            {
                case ishw_tp.TP_NONE:
                    return "N";
                case ishw_tp.TP_ANA_REGISTIVE:
                    return "";
                case ishw_tp.TP_PCAP_USB:
                case ishw_tp.TP_PCAP_I2C:
                    return "P";
                default:
                    return "?";
            }
        }

        public static string sionum_to_string(int _sionum)
        {
            // Only the counts 1 and 2 are named; 0, which the default constructor sets, and any
            // larger count give "??".
            switch (_sionum)
            {
                case 1:
                    return "R2";
                case 2:
                    return "R4";
                default:
                    return "??";
            }
        }

        public static string fontnum_to_string(int _fontnum)
        {
            // Order matters: 4 is checked first for "-CL", then every value of 5 or more gives
            // "-ML"; 0 to 3 and negatives add nothing, so fontnum 7 yields "-ML" and fontnum 3
            // yields "".
            if (_fontnum == 4)
            {
                return "-CL";
            }
            if (_fontnum >= 5)
            {
                return "-ML";
            }
            return "";
        }

        // プロパティ==========================================================
        public issw_mcgen Mcgen { get { return m_mcgen; } set { m_mcgen = value; } }
        /// <summary>
        /// These properties are plain field accessors with no range checks, so any value can be
        /// set; mcode() and the IsModel names pick it up on their next call because nothing is
        /// cached.
        /// </summary>
        public issw_fwtype Fwtype { get { return m_fwtype; } set { m_fwtype = value; } }
        public ishw_board Board { get { return m_board; } set { m_board = value; } }
        public issw_romsz Romsz { get { return m_romsz; } set { m_romsz = value; } }
        public issw_ramsz Ramsz { get { return m_ramsz; } set { m_ramsz = value; } }
        public issw_sramsz Sramsz { get { return m_sramsz; } set { m_sramsz = value; } }
        public ishw_lcd Lcd { get { return m_lcd; } set { m_lcd = value; } }
        public ishw_pixfmt Pixfmt { get { return m_pixfmt; } set { m_pixfmt = value; } }
        public ishw_resol Resol { get { return m_resol; } set { m_resol = value; } }
        public ishw_tp Tp { get { return m_tp; } set { m_tp = value; } }
        public int Sionum { get { return m_sionum; } set { m_sionum = value; } }
        public bool Lan { get { return m_lan; } set { m_lan = value; } }
        public bool Di { get { return m_di; } set { m_di = value; } }
        public bool Do { get { return m_do; } set { m_do = value; } }
        public bool Bz { get { return m_bz; } set { m_bz = value; } }
        public bool Snd { get { return m_snd; } set { m_snd = value; } }
        public bool Usbd { get { return m_usbd; } set { m_usbd = value; } }
        public bool Usbh { get { return m_usbh; } set { m_usbh = value; } }
        public bool Sd { get { return m_sd; } set { m_sd = value; } }
        public ishw_bl Bl { get { return m_bl; } set { m_bl = value; } }
        public int Brtbl { get { return m_brtbl; } set { m_brtbl = value; } }
        public int Fontnum { get { return m_fontnum; } set { m_fontnum = value; } }

        // コンストラクタ
        public IsModelBase()
        {
            // Defaults describe a second-generation IS7 on BOARD_IS_730_4 with a virtual LCD and
            // backlight, no touch panel and every IO feature off; memory sizes and display format
            // stay at their unknown or none values.
            m_mcgen = issw_mcgen.MCGEN_2ND;
            m_fwtype = issw_fwtype.FWTYPE_IS7;
            m_board = ishw_board.BOARD_IS_730_4;
            m_romsz = issw_romsz.ROMSZ_UNKNOWN;
            m_ramsz = issw_ramsz.RAMSZ_UNKNOWN;
            m_sramsz = issw_sramsz.SRAMSZ_NONE;
            m_lcd = ishw_lcd.LCD_VIRTUAL;
            m_pixfmt = ishw_pixfmt.PIXFMT_UNKNOWN;
            m_resol = ishw_resol.RESOL_UNKNOWN;
            m_tp = ishw_tp.TP_NONE;
            m_sionum = 0;
            m_lan = false;
            m_di = false;
            m_do = false;
            m_bz = false;
            m_snd = false;
            m_usbd = false;
            m_usbh = false;
            m_sd = false;
            m_bl = ishw_bl.BL_VIRTUAL;
            m_brtbl = 0;
            m_fontnum = 0;
        }

        public IsModelBase(ulong _mcode)
        {
            // No defaults are set first because parse_mcode assigns every one of the 22 state
            // fields.
            parse_mcode(_mcode);
        }

        // マシンコードを取得する
        public ulong mcode()
        {
            // Computed from the current fields on each call, so it reflects any property changed
            // since construction.
            return ismodel_to_mcode(this);
        }

        // マシンコードを解析して各情報を設定する
        public void parse_mcode(ulong _mcode)
        {
            // First split the code into its sub-blocks, then split the memory, LCD, TP, IO and
            // backlight blocks into single values; the generation, runtime, board and font blocks
            // are used whole.
            uint genInfo = McodeUtil.MCODE_GET_GEN_INFO(_mcode);
            uint rtInfo = McodeUtil.MCODE_GET_RT_INFO(_mcode);
            uint bbInfo = McodeUtil.MCODE_GET_BB_INFO(_mcode);
            uint memInfo = McodeUtil.MCODE_GET_MEM_INFO(_mcode);
            uint lcdInfo = McodeUtil.MCODE_GET_LCD_INFO(_mcode);
            uint tpInfo = McodeUtil.MCODE_GET_TP_INFO(_mcode);
            uint ioInfo = McodeUtil.MCODE_GET_IO_INFO(_mcode);
            uint blInfo = McodeUtil.MCODE_GET_BL_INFO(_mcode);
            uint fontInfo = McodeUtil.MCODE_GET_FONT_INFO(_mcode);

            uint rom = McodeUtil.MEM_INFO_GET_ROM(memInfo);
            uint ram = McodeUtil.MEM_INFO_GET_RAM(memInfo);
            uint sram = McodeUtil.MEM_INFO_GET_SRAM(memInfo);
            uint lcdDevice = McodeUtil.LCD_INFO_GET_DEVICE(lcdInfo);
            uint pixfmt = McodeUtil.LCD_INFO_GET_PIXFMT(lcdInfo);
            uint resol = McodeUtil.LCD_INFO_GET_RESOL(lcdInfo);
            uint tpDevice = McodeUtil.TP_INFO_GET_DEVICE(tpInfo);
            uint sio = McodeUtil.IO_INFO_GET_SIO(ioInfo);
            uint lan = McodeUtil.IO_INFO_GET_LAN(ioInfo);
            uint di = McodeUtil.IO_INFO_GET_DI(ioInfo);
            uint dout = McodeUtil.IO_INFO_GET_DO(ioInfo);
            uint bz = McodeUtil.IO_INFO_GET_BZ(ioInfo);
            uint snd = McodeUtil.IO_INFO_GET_SND(ioInfo);
            uint usbd = McodeUtil.IO_INFO_GET_USBD(ioInfo);
            uint usbh = McodeUtil.IO_INFO_GET_USBH(ioInfo);
            uint sd = McodeUtil.IO_INFO_GET_SD(ioInfo);
            uint blDevice = McodeUtil.BL_INFO_GET_DEVICE(blInfo);
            uint btable = McodeUtil.BL_INFO_GET_BTABLE(blInfo);

            // The casts do no range check: a value with no matching member is stored as an
            // undefined enum value, which the helpers above turn into their "?" forms and dump
            // prints as a number.
            m_mcgen = (issw_mcgen)genInfo;
            m_fwtype = (issw_fwtype)rtInfo;
            m_board = (ishw_board)bbInfo;
            m_romsz = (issw_romsz)rom;
            m_ramsz = (issw_ramsz)ram;
            m_sramsz = (issw_sramsz)sram;
            m_lcd = (ishw_lcd)lcdDevice;
            m_pixfmt = (ishw_pixfmt)pixfmt;
            m_resol = (ishw_resol)resol;
            m_tp = (ishw_tp)tpDevice;
            m_sionum = (int)sio;
            // Any nonzero value counts as present, so a field of 2 also reads as true;
            // ismodel_to_mcode then writes it back as 1.
            m_lan = lan != 0;
            m_di = di != 0;
            m_do = dout != 0;
            m_bz = bz != 0;
            m_snd = snd != 0;
            m_usbd = usbd != 0;
            m_usbh = usbh != 0;
            m_sd = sd != 0;
            m_bl = (ishw_bl)blDevice;
            m_brtbl = (int)btable;
            m_fontnum = (int)fontInfo;
        }

        // 内容を文字列で出力する
        public virtual string dump()
        {
            // The code is rebuilt from the fields rather than kept from parse_mcode, so the first
            // line matches the values listed below it; "x16" pads it to 16 lowercase hex digits.
            ulong code = mcode();
            string nl = Environment.NewLine;
            StringBuilder sb = new StringBuilder();

            sb.Append("Mcode: " + code.ToString("x16") + nl);
            sb.Append("Mcgen: " + m_mcgen.ToString() + nl);
            sb.Append("Fwtype: " + m_fwtype.ToString() + nl);
            sb.Append("Board: " + m_board.ToString() + nl);
            sb.Append("Romsz: " + m_romsz.ToString() + nl);
            sb.Append("Ramsz: " + m_ramsz.ToString() + nl);
            sb.Append("Sramsz: " + m_sramsz.ToString() + nl);
            sb.Append("Lcd: " + m_lcd.ToString() + nl);
            sb.Append("Pixfmt: " + m_pixfmt.ToString() + nl);
            sb.Append("Resol: " + m_resol.ToString() + nl);
            sb.Append("Tp: " + m_tp.ToString() + nl);
            sb.Append("Sionum: " + m_sionum.ToString() + nl);
            sb.Append("Lan: " + m_lan.ToString() + nl);
            sb.Append("Di: " + m_di.ToString() + nl);
            sb.Append("Do: " + m_do.ToString() + nl);
            sb.Append("Bz: " + m_bz.ToString() + nl);
            sb.Append("Snd: " + m_snd.ToString() + nl);
            sb.Append("Usbd: " + m_usbd.ToString() + nl);
            sb.Append("Usbh: " + m_usbh.ToString() + nl);
            sb.Append("Sd: " + m_sd.ToString() + nl);
            sb.Append("Bl: " + m_bl.ToString() + nl);
            sb.Append("Brtbl: " + m_brtbl.ToString() + nl);
            sb.Append("Fontnum: " + m_fontnum.ToString() + nl);

            return sb.ToString();
        }

        // モデルからマシンコードを生成する
        public static ulong ismodel_to_mcode(IsModelBase _model)
        {
            // Packs the same groups that parse_mcode reads: memory, LCD, TP, IO and backlight
            // values are first combined into their sub-blocks by McodeUtil, then MCODE joins them
            // with the generation, runtime, board and font values. Booleans go in as 1u or 0u.
            uint mem = McodeUtil.MCODE_MEM_INFO((uint)_model.m_romsz, (uint)_model.m_ramsz, (uint)_model.m_sramsz);
            uint lcd = McodeUtil.MCODE_LCD_INFO((uint)_model.m_lcd, (uint)_model.m_pixfmt, (uint)_model.m_resol);
            uint tp = McodeUtil.MCODE_TP_INFO((uint)_model.m_tp);
            uint io = McodeUtil.MCODE_IO_INFO(
                (uint)_model.m_sionum,
                _model.m_lan ? 1u : 0u,
                _model.m_di ? 1u : 0u,
                _model.m_do ? 1u : 0u,
                _model.m_bz ? 1u : 0u,
                _model.m_snd ? 1u : 0u,
                _model.m_usbd ? 1u : 0u,
                _model.m_usbh ? 1u : 0u,
                _model.m_sd ? 1u : 0u);
            uint bl = McodeUtil.MCODE_BL_INFO((uint)_model.m_bl, (uint)_model.m_brtbl);
            // The font number is passed whole, matching parse_mcode, which stores the font block
            // as it is.
            uint font = (uint)_model.m_fontnum;

            return McodeUtil.MCODE((uint)_model.m_mcgen, (uint)_model.m_fwtype, (uint)_model.m_board, mem, lcd, tp, io, bl, font);
        }

        // マシンコードからモデルを生成する
        public static IsModelBase mcode_to_ismodel(ulong _mcode)
        {
            // Returns an IsModelBase, not an IsModel; construct IsModel directly when the name
            // properties are needed.
            IsModelBase model = new IsModelBase();
            model.parse_mcode(_mcode);
            return model;
        }
    }

    /// <summary>
    /// InfoSOSA モデルの名称を扱うクラスです
    /// </summary>
    public class IsModel : IsModelBase
    {
        public IsModel()
        {
        }

        /// <summary>
        /// Delegates to IsModelBase(ulong), so every field comes from parse_mcode.
        /// </summary>
        public IsModel(ulong _mcode) : base(_mcode)
        {
        }

        public string SeriesName
        {
            get { return fwtype_to_string(m_fwtype); }
        }

        public string Generation
        {
            // Yields "1" or "3" depending on the generation, or "?" for an unexpected value.
            get { return mcgen_to_string(m_mcgen); }
        }

        public string Revision
        {
            // The revision depends only on the LCD device, not on any separate field.
            get { return lcd_to_model_variation(m_lcd); }
        }

        public string MachineType
        {
            // Trace: FWTYPE_IS7, MCGEN_2ND and LCD_TCG043WQLBAANN give "IS7" + "3" + "0" + "-" +
            // "4WQ", that is "IS730-4WQ".
            get { return SeriesName + Generation + Revision + "-" + lcd_to_string(m_lcd); }
        }

        public string ModelName
        {
            // Adds the font suffix to the machine type: the same model with fontnum 5 becomes
            // "IS730-4WQ-ML", and with fontnum 2 stays "IS730-4WQ".
            get { return SeriesName + Generation + Revision + "-" + lcd_to_string(m_lcd) + fontnum_to_string(m_fontnum); }
        }

        public string FormalName
        {
            // Inserts the literal "-D**" and the touch letter before the font suffix: with
            // TP_PCAP_USB and fontnum 4 this gives "IS730-4WQ-D**P-CL", with TP_ANA_REGISTIVE
            // "IS730-4WQ-D**-CL".
            get { return SeriesName + Generation + Revision + "-" + lcd_to_string(m_lcd) + "-D**" + tp_to_string(m_tp) + fontnum_to_string(m_fontnum); }
        }

        public string MachineCode
        {
            // Recomputes the machine code on every read, in the same 16-digit hex form dump
            // prints.
            get { return mcode().ToString("x16"); }
        }

        public override string dump()
        {
            string nl = Environment.NewLine;
            // The base field listing comes first, then a separator line, then the derived names,
            // each built from the same fields.
            return base.dump() + "----------------" + nl
                + "SeriesName: " + SeriesName + nl
                + "MachineType: " + MachineType + nl
                + "ModelName: " + ModelName + nl
                + "FormalName: " + FormalName + nl;
        }

        public static string mcode_to_seriesName(ulong _mcode)
        {
            // Each of these helpers parses the code again into a throwaway model; reading several
            // names from one IsModel instance parses only once.
            IsModel model = new IsModel(_mcode);
            return model.SeriesName;
        }

        public static string mcode_to_machineType(ulong _mcode)
        {
            IsModel model = new IsModel(_mcode);
            return model.MachineType;
        }

        public static string mcode_to_modelName(ulong _mcode)
        {
            IsModel model = new IsModel(_mcode);
            return model.ModelName;
        }

        public static string mcode_to_formalName(ulong _mcode)
        {
            IsModel model = new IsModel(_mcode);
            return model.FormalName;
        }
    }
}
