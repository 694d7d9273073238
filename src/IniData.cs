/*
 * Loads and saves the application's start-up settings in the InfoSOSA section of a per-user INI
 * file through the Win32 private-profile functions, and exposes them as properties. Constructing
 * an IniData reads the setting keys one by one through getIniString and falls back to built-in
 * defaults or default folders. During that load it also sets up the work folder, creates the temp,
 * download and EEPROM folders through CheckPath, and then hands the log settings to Logger.
 * Callers change values through the properties and must call SaveIni for a change to be written
 * back as text under the same keys. Static helpers build folder paths from Windows special folders
 * plus the MANUFACTURER and CONFIG_FOLDER names, and a five-slot, most-recent-first project
 * history is kept in memory beside the other fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using InfoSOSA_Library;

namespace FenlaVex
{
    /// <summary>
    /// InfoSOSAアプリケーションに関する各種データ
    /// </summary>
    /// <remarks>
    /// 起動時の環境設定データ
    /// </remarks>
    public class IniData
    {
        #region member variable

        /// <summary>
        /// ズーム倍率100%
        /// </summary>
        public const int ZOOMCOMBO_ITEM100 = 100;
        /// <summary>
        /// ズーム倍率125%
        /// </summary>
        public const int ZOOMCOMBO_ITEM125 = 125;
        /// <summary>
        /// ズーム倍率150%
        /// </summary>
        public const int ZOOMCOMBO_ITEM150 = 150;
        /// <summary>
        /// ズーム倍率175%
        /// </summary>
        public const int ZOOMCOMBO_ITEM175 = 175;
        /// <summary>
        /// ズーム倍率200%
        /// </summary>
        public const int ZOOMCOMBO_ITEM200 = 200;
        /// <summary>
        /// ズーム倍率100%のインデックス
        /// </summary>
        public const int ZOOMCOMBO_INDEX100 = 4;
        /// <summary>
        /// ズーム倍率125%のインデックス
        /// </summary>
        public const int ZOOMCOMBO_INDEX125 = 3;
        /// <summary>
        /// ズーム倍率150%のインデックス
        /// </summary>
        public const int ZOOMCOMBO_INDEX150 = 2;
        /// <summary>
        /// ズーム倍率175%のインデックス
        /// </summary>
        public const int ZOOMCOMBO_INDEX175 = 1;
        /// <summary>
        /// ズーム倍率200%のインデックス
        /// </summary>
        public const int ZOOMCOMBO_INDEX200 = 0;

        /// <summary>
        /// INIファイルのパス
        /// </summary>
        public string IniFilePath
        {
            // The path is recomputed from GetInfoSOSA_Ini_FilePath on every access rather than
            // cached in a field, so every read by getIniString and every write by setIniString
            // goes to the current user's roaming AppData folder, under
            // MANUFACTURER\Config\InfoSOSA.ini.
            get
            {
                return GetInfoSOSA_Ini_FilePath();
            }
        }
        /// <summary>
        /// INIファイルアクセスに使用するセクション名
        /// </summary>
        private const string INI_SECTION = "InfoSOSA";
        /// <summary>
        /// グリット表示キー名
        /// </summary>
        private const string INI_KEY_GRIDVISIBLE = "GridVisible";
        /// <summary>
        /// グリット長さ合わせキー名
        /// </summary>
        private const string INI_KEY_GRIDFIT = "GridFit";
        /// <summary>
        /// グリット単位(ON)キー名
        /// </summary>
        private const string INI_KEY_GRIDDISTANCEON = "GridDistanceOn";
        /// <summary>
        /// グリット単位(OFF)キー名
        /// </summary>
        private const string INI_KEY_GRIDDISTANCEOFF = "GridDistanceOff";
        /// <summary>
        /// ズーム倍率キー名
        /// </summary>
        private const string INI_KEY_ZOOM = "Zoom";
        /// <summary>
        /// パーツ一覧キー名
        /// </summary>
        private const string INI_KEY_PARTS_AREA = "PartsArea";
        /// <summary>
        /// プロジェクトパスキー名
        /// </summary>
        private const string INI_KEY_PROJECT_PATH = "ProjectPath";
        /// <summary>
        /// イメージパスキー名
        /// </summary>
        private const string INI_KEY_IMAGE_PATH = "ImagePath";
        /// <summary>
        /// サウンドパスキー名
        /// </summary>
        private const string INI_KEY_SOUND_PATH = "SoundPath";
        /// <summary>
        /// 部品パスキー名
        /// </summary>
        private const string INI_KEY_PARTS_PATH = "PartsPath";
        /// <summary>
        /// ファイルパスキー名
        /// </summary>
        private const string INI_KEY_FONT_PATH = "FontPath";
        /// <summary>
        /// ダウンロードフォルダキー名
        /// </summary>
        private const string INI_KEY_DOWNLOAD_PATH = "DownloadPath";
        /// <summary>
        /// USBダウンロードプログラム名キー
        /// </summary>
        private const string INI_KEY_USBDOWNLOAD_EXE = "UsbDownloadExe";
        /// <summary>
        /// EEPROMフォルダキー名
        /// </summary>
        private const string INI_KEY_EEPROM_PATH = "EEPROMPath";
        /// <summary>
        /// コンフィグファイルパスキー名
        /// </summary>
        private const string INI_KEY_CONFIG_PATH = "ConfigPath";
        /// <summary>
        /// ハードウェアファイルパスキー名
        /// </summary>
        private const string INI_KEY_HWSETTING_PATH = "HWSettingPath";
        /// <summary>
        /// アプリケーション左位置キー名
        /// </summary>
        private const string INI_KEY_APPLICATION_POS_X = "ApplicationPosX";
        /// <summary>
        /// アプリケーション上位置キー名
        /// </summary>
        private const string INI_KEY_APPLICATION_POS_Y = "ApplicationPosY";
        /// <summary>
        /// アプリケーション横幅キー名
        /// </summary>
        private const string INI_KEY_APPLICATION_WIDTH = "ApplicationWidth";
        /// <summary>
        /// アプリケーション高さキー名
        /// </summary>
        private const string INI_KEY_APPLICATION_HEIGHT = "ApplicationHeigth";
        /// <summary>
        /// 最大化キー名
        /// </summary>
        private const string INI_KEY_APPLICATION_MAXIMUM = "ApplocationMaximum";
        /// <summary>
        /// 接続する装置キー名
        /// </summary>
        private const string INI_KEY_CONNECTER = "Connecter";
        /// <summary>
        /// ポートキー名
        /// </summary>
        private const string INI_KEY_PORT = "Port";
        /// <summary>
        /// 履歴パスキー名
        /// </summary>
        private const string INI_KEY_HISTORY_PATH1 = "HistoryPath1";
        /// <summary>
        /// 履歴パスキー名
        /// </summary>
        private const string INI_KEY_HISTORY_PATH2 = "HistoryPath2";
        /// <summary>
        /// 履歴パスキー名
        /// </summary>
        private const string INI_KEY_HISTORY_PATH3 = "HistoryPath3";
        /// <summary>
        /// 履歴パスキー名
        /// </summary>
        private const string INI_KEY_HISTORY_PATH4 = "HistoryPath4";
        /// <summary>
        /// 履歴パスキー名
        /// </summary>
        private const string INI_KEY_HISTORY_PATH5 = "HistoryPath5";
        /// <summary>
        /// IPアドレスキー名
        /// </summary>
        private const string INI_KEY_IPADRESS = "IpAdress";
        /// <summary>
        /// 圧縮するキー名
        /// </summary>
        private const string INI_KEY_COMPRESS = "CompressFlag";
        /// <summary>
        /// パレットツール実行ファイルキー名
        /// </summary>
        private const string INI_KEY_PAINT_EXE_NAME = "PaintExeName";
        /// <summary>
        /// イメージビューアー実行ファイルキー名
        /// </summary>
        private const string INI_KEY_VIEWER_EXE_NAME = "ViewerExeName";
        /// <summary>
        /// 出力されるログのレベル
        /// </summary>
        private const string INI_KEY_LOG_LEVEL_AVAILABLE = "LogLevelAvailable";
        /// <summary>
        /// ログが出力されるガイルの名前
        /// </summary>
        private const string INI_KEY_LOG_FILE_NAME = "LogFileName";
        /// <summary>
        /// ログファイルの最大サイズ
        /// </summary>
        private const string INI_KEY_LOG_FILE_SIZE_MAX = "LogFileSizeMax";
        /// <summary>
        /// バックアップファイル数
        /// </summary>
        private const string INI_KEY_BACKUP_FILE_COUNT = "BackUpFileCount";
        /// <summary>
        /// シミュレーターフラグキー名
        /// </summary>
        private const string INI_KEY_SIMULATOR = "simulator";
        /// <summary>
        /// HWｺﾈｸｼｮﾝﾀｲﾑｱｳﾄｷｰ名
        /// </summary>
        private const string INI_KEY_CONNECT_TIMEOUT = "ConnectTimeout";
        /// <summary>
        /// ハードウェア基本設定フラグキー名
        /// </summary>
        private const string INI_KEY_HW_INIT = "HWInitFlag";
        /// <summary>
        /// SRAM設定フラグキー名
        /// </summary>
        private const string INI_KEY_SRAM_INIT = "SRAMInitFlag";
        /// <summary>
        /// ボーレートキー名
        /// </summary>
        private const string INI_KEY_BAUDRATE = "BaudRate";
        /// <summary>
        /// パリティキー名
        /// </summary>
        private const string INI_KEY_PARITY = "Parity";
        /// <summary>
        /// シリアルI/Fキー名
        /// </summary>
        private const string INI_KEY_SIO = "SIO";
        /// <summary>
        /// イメージ領域を行うかのキー
        /// </summary>
        private const string INI_KEY_DL_IMAGE = "DLImageFlag";
        /// <summary>
        /// ファント領域のキー
        /// </summary>
        private const string INI_KEY_DL_FONT = "DLFontFlag";
        /// <summary>
        /// TcminiPathのキー
        /// </summary>
        private const string INI_KEY_TCMINI_PATH = "TCminiPath";
        /// <summary>
        /// ダウンロードか所オールクリアのキー
        /// </summary>
        private const string INI_KEY_ALL_CLEAR = "AllClearFlag";
        /// <summary>
        /// システムのフォントを使用するのかキー
        /// </summary>
        private const string INI_KEY_USE_SYSFONT = "UseSystemFont";
        /// <summary>
        /// 前回使用したフォントのキー
        /// </summary>
        private const string INI_KEY_DFT_IMG_FONT = "DefaultImageFont";
        /// <summary>
        /// 最後に使用した言語のキー
        /// </summary>
        private const string INI_KEY_DFT_LANG = "DefaultLanguage";
        
        /// <summary>
        /// 最後にResetをした時のProjectキー
        /// </summary>
        private const string INI_KEY_RESTARTED_PROJ = "RestartedProject";
        /// <summary>
        /// Hi-SPEEDオプションを表示するかのキー
        /// </summary>
        private const string INI_KEY_HI_OPTION_VISIBLE = "Hi_Flag";

        /// <summary>
        /// ビルダーの最大同時実行数のキー
        /// </summary>
        private const string INI_MAX_BUILDER_COUNT = "MaxBuilderCount";


        /// <summary>
        /// アンドゥ・リドゥの最大数のキー
        /// </summary>
        private const string INI_KEY_UNDO_REDO_COUNT = "UNDO_REDO_COUNT";


        /// <summary>
        /// グリット単位(ON)のデフォルト値
        /// </summary>
        private const string GRID_DISTANCE_DEFAULTON = "16";
        /// <summary>
        /// グリット単位(OFF)のデフォルト値
        /// </summary>
        private const string GRID_DISTANCE_DEFAULTOFF = "1";
        /// <summary>
        /// グリット単位(ON)のインデックスのデフォルト値
        /// </summary>
        private const int GRID_DISTANCE_DEFAULTON_INT = 16;
        /// <summary>
        /// グリット単位(ON)のインデックスのデフォルト値
        /// </summary>
        private const int GRID_DISTANCE_DEFAULTOFF_INT = 1;

        /// <summary>
        /// アプリケーション横幅のデフォルト値
        /// </summary>
        private const int APPLICATION_WIDTH = 640;
        /// <summary>
        /// アプリケーション高さのデフォルト値
        /// </summary>
        private const int APPLICATION_HEIGHT = 480;
        /// <summary>
        /// メーカー名
        /// </summary>
        public const String MANUFACTURER = "Rentaza";
        /// <summary>
        /// 設定フォルダ名
        /// </summary>
        public const String CONFIG_FOLDER = "Config";
        /// <summary>
        /// iniファイル名
        /// </summary>
        public const String INFOSOSA_INI = "InfoSOSA.ini";
        /// <summary>
        /// 作業フォルダ相対パス
        /// </summary>
        public const String TEMP_WORKBASE_FOLDER = @"InfoSOSA\Temp";
        /// <summary>
        /// ダウンロードフォルダ名
        /// </summary>
        public const String DOWNLOAD_FOLDER = "Download";
        /// <summary>
        /// プロジェクトフォルダ名
        /// </summary>
        public const String PROJECT_FOLDER = "Project";
        /// <summary>
        /// エプロムフォルダ名
        /// </summary>
        public const String EEPROM_FOLDER = "EEPROM";
        /// <summary>
        /// ビルダー最大プロセス数
        /// </summary>
        public const int MAX_BUILDER_PROCESS = 8;
        /// <summary>
        /// フルパスの最大長
        /// </summary>
        public const int MAX_PATH = 512;

        /// <summary>
        /// グリット単位(ON)のインデックス
        /// </summary>
        public enum GridDistanceIndex
        {
            /// <summary>
            /// These are positions 0, 1 and 2 in the list of grid steps, while GridDistance below
            /// holds the step sizes, so index Dot8 (1) pairs with GridDistance.Dot8 (8).
            /// </summary>
            Dot4,
            Dot8,
            Dot16
        }

        /// <summary>
        /// グリット単位(ON)
        /// </summary>
        public enum GridDistance
        {
            /// <summary>
            /// The numeric values are the step sizes themselves, so (int)GridDistance.Dot16 gives
            /// 16, the same number as GRID_DISTANCE_DEFAULTON_INT, which LoadIni uses when
            /// GridDistanceOn is missing from the file.
            /// </summary>
            Dot4 = 4,
            Dot8 = 8,
            Dot16 = 16
        }

        /// <summary>
        /// The two members have the same names as the two cultures LoadIni chooses between for the
        /// default display language, ja-JP and en-US, except that the hyphen is written as an
        /// underscore.
        /// </summary>
        public enum SubLanguage
        {
            ja_JP,
            en_US
        }

        /// <summary>
        /// グリットを表示するかのフラグ
        /// </summary>
        private bool _gridVisible;
        /// <summary>
        /// グリットの長さを合わせるかのフラグ
        /// </summary>
        private bool _gridFit;
        /// <summary>
        /// グリット単位(ON)
        /// </summary>
        private int _gridDistanceOn;
        /// <summary>
        /// グリット単位(OFF)
        /// </summary>
        private int _gridDistanceOff;
        /// <summary>
        /// 前回のズーム倍率のインデックス
        /// </summary>
        private int _zoom;
        /// <summary>
        /// パーツ一覧を開いているかどうか
        /// </summary>
        private bool _partsArea;
        /// <summary>
        /// プロジェクトフォルダのパス
        /// </summary>
        private string _projectPath;
         /// <summary>
        /// イメージフォルダのパス
        /// </summary>
       private string _imagePath;
        /// <summary>
        /// サウンドフォルダのパス
        /// </summary>
       private string _soundPath;
        /// <summary>
        /// パーツフォルダのパス
        /// </summary>
       private string _partsPath;
        /// <summary>
        /// ファイルフォルダのパス
        /// </summary>
       private string _fontPath;
        /// <summary>
        /// ダウンロードフォルダのパス
        /// </summary>
        private string _downloadPath;
        /// <summary>
        /// エプロムフォルダのパス
        /// </summary>
       private string _eepromPath;
        /// <summary>
        /// コンフィグファイルのパス
        /// </summary>
       private string _configPath;
        /// <summary>
        /// ハードウェアファイルのパス
        /// </summary>
       private string _hwSettingPath;

        /// <summary>
        /// USBダウンロードプログラム
        /// </summary>
       private string _usbdownloadExe;
        /// <summary>
        /// アプリケーション左位置
        /// </summary>
        private int _applicationPosX;
        /// <summary>
        /// アプリケーション上位置
        /// </summary>
        private int _applicationPosY;
        /// <summary>
        /// アプリケーション横幅
        /// </summary>
        private int _applicationWidth;
        /// <summary>
        /// アプリケーション高さ
        /// </summary>
        private int _applicationHeight;
        /// <summary>
        /// アプリケーション最大化かどうか
        /// </summary>
        private bool _applicationMaximum;
        /// <summary>
        /// 接続する装置
        /// </summary>
        private int _connecter;
        /// <summary>
        /// ポート
        /// </summary>
       private string _port;
        /// <summary>
        /// プロジェクト履歴
        /// </summary>
        private string[] _historyPath = new string[5];
        /// <summary>
        /// ビルドするプロセスの最大数
        /// </summary>
        private int _MaxBuilderCount = 2;
       
        
        /// <summary>
        /// アンドでリドゥの最大数
        /// </summary>
        private int _UndoRedoCount = 20;

        /// <summary>
        /// IPアドレス
        /// </summary>
       private string _ipAdress;
        /// <summary>
        /// 圧縮するかどうか
        /// </summary>
        private bool _compressFlag;
        /// <summary>
        /// パレットツール実行ファイル
        /// </summary>
        private string _paintExeName;
        /// <summary>
        /// イメージビューアー実行ファイル
        /// </summary>
        private string _viewerExeName;
        /// <summary>
        /// ログ出力されるログのレーベル
        /// </summary>
        private int _logLevelAvailable;
        /// <summary>
        /// ログが出力されるファイルの名前
        /// </summary>
        private string _logFileName;
        /// <summary>
        /// ログのファイルサイズ
        /// </summary>
        private long _logFileSizeMax;
        /// <summary>
        /// バックアップファイル数
        /// </summary>
        private long _backUpFileCount;
        /// <summary>
        /// シミュレーターフラグ
        /// </summary>
        private bool _simulator;
        /// <summary>
        /// HWｺﾈｸｼｮﾝﾀｲﾑｱｳﾄ
        /// </summary>
        private int _connectTimeout;
        /// <summary>
        /// ハードウェア基本設定フラグ
        /// </summary>
        private bool _hwInitFlag;
        /// <summary>
        /// SRAM初期化
        /// </summary>
        private bool _sramInitFlag;
        /// <summary>
        /// ボーレート
        /// </summary>
        private int _baudrate;
        /// <summary>
        /// パリティ
        /// </summary>
        private int _parity;
        /// <summary>
        /// シリアルI/F
        /// </summary>
        private int _sio;
        /// <summary>
        /// イメージのダウンロード
        /// </summary>
        private bool _dlImageFlag;
        /// <summary>
        /// フォントのダウンロード
        /// </summary>
        private bool _dlFontFlag;
        /// <summary>
        /// Tcmini.xmlのパス
        /// </summary>
       private string _tcminiPath;
        /// <summary>
        /// 全クリアのフラグ
        /// </summary>
        private bool _allClearFlag;
        /// <summary>
        /// システムのフォントを使用するのか
        /// </summary>
        private bool _useSystemFont;
        /// <summary>
        /// 前回使用したイメージフォントのパス
        /// </summary>
        private string _defaultImageFont;
        /// <summary>
        /// HIオプションを表示するかのフラグ
        /// </summary>
        private bool _isHiOptionVisible;
        /// <summary>
        /// アプリケーションの表示言語(カルチャー)
        /// </summary>
        CultureInfo _displayLanguage = new CultureInfo("ja-JP");
        /// <summary>
        /// 最後に開いていたプロジェクトのパス
        /// </summary>
        private string _currentProjectPath = "";
        #endregion

        #region  WinAPI
        /// <summary>
        /// 指定セクション内の指定されたキー名に関連付けられた文字列を取得するWinAPI
        /// </summary>
        /// <param name="lpAppName">iniファイル内のセクション名</param>
        /// <param name="lpKeyName">セクション内のキー値</param>
        /// <param name="lpDefault">キーの値を取得できないときに返される既定値を指定する</param>
        /// <param name="lpReturnedString">指定したキーに関連付けられている文字列へのポインタ</param>
        /// <param name="nSize">lpReturnedStringで受け取る文字列のバッファサイズを指定する</param>
        /// <param name="lpFileName">INIファイルの名前。Windowsディレクトリでの検索時に、フルパスを指定する。</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString,  uint nSize, string lpFileName);

        /// <summary>
        /// 指定セクション内の指定されたキー名にデータを保存するWinAPI
        /// </summary>
        /// <param name="lpAppName">iniファイル内のセクション名</param>
        /// <param name="lpKeyName">キー名</param>
        /// <param name="lpString">書き込むデータ</param>
        /// <param name="lpFileName">INIファイルの名前。Windowsディレクトリでの検索時に、フルパスを指定する。</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("KERNEL32.DLL")]
        public static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        #endregion

        //--------------------------------------------------------------------------
        // 戻り値 : なし
        // 引数   : なし
        //-------- 機    能 ---------
        // コンストラクタ
        //--------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks>
        /// Ini_FileからIniDataを読込む
        /// </remarks>
        public IniData()
        {
            // LoadIni has to run first because it fills the log level, file name, size limit and
            // backup count passed to Logger on the next line; with no INI file, those come from
            // the missing-key texts "0", "", "0" and "0". Constructing an instance therefore also
            // touches the file system, because LoadIni initialises the work folder and may create
            // folders.
            LoadIni();
            //-----------.NETライブラリIF部関連初期化------------
            Logger.SetLogOut(this.LogLevelAvailable, this.LogFileName, this.LogFileSizeMax, this.BackUpFileCount);         //ログファイルにログ出力を設定する。
        }
        /// <summary>
        /// 編集可能なビルド プロセスの最大数取得・設定
        /// 1～8の範囲が有効。
        /// </summary>
        public int MaxBuilderCount {
            get
            {
                return _MaxBuilderCount;
            }
            set
            {
                // The accepted range is 1 to MAX_BUILDER_PROCESS (8), inclusive at both ends. For
                // example, setting 0 or 9 stores 2, while setting 8 keeps 8.
                if( 1 <= value && value <= IniData.MAX_BUILDER_PROCESS )
                {
                    _MaxBuilderCount = value;
                }
                else
                {
                    _MaxBuilderCount = 2;       //無効値なら既定値を設定
                }
            }
        }

        /// <summary>
        /// ini情報をiniファイルに書き込む
        /// </summary>
        /// <remarks>
        /// WinAPIのWritePrivateProfileStringを使用しiniファイルを更新する
        /// </remarks>
        /// <returns>true:成功 false:失敗</returns>
        public bool SaveIni()
        {
            // The results of the setIniString calls below are not collected into res, so this
            // method returns true in every case; a false from setIniString only means an exception
            // was caught during that one write.
            bool res = true;

            // iniファイルにに書くデータのセット
            setIniString(INI_KEY_GRIDVISIBLE, _gridVisible.ToString());
            // bool.ToString writes "True" or "False", and LoadIni turns this text back into a bool
            // through CommonUtil.ConvertStringToBool.
            setIniString(INI_KEY_GRIDFIT, _gridFit.ToString());
            setIniString(INI_KEY_GRIDDISTANCEON, _gridDistanceOn.ToString());
            setIniString(INI_KEY_GRIDDISTANCEOFF, _gridDistanceOff.ToString());
            // Zoom holds a combo index, not a percentage, so the index is what gets written. By
            // the ZOOMCOMBO_INDEX constants, 4 means 100% and 0 means 200%.
            setIniString(INI_KEY_ZOOM, _zoom.ToString());
            setIniString(INI_KEY_PARTS_AREA, _partsArea.ToString());
            // Paths are written exactly as held. On the next load, the project, download and
            // EEPROM folders are kept only if those folders still exist, and the USB program is
            // kept only if that file exists.
            setIniString(INI_KEY_PROJECT_PATH, _projectPath);
            setIniString(INI_KEY_IMAGE_PATH, _imagePath);
            setIniString(INI_KEY_SOUND_PATH, _soundPath);
            setIniString(INI_KEY_PARTS_PATH, _partsPath);
            setIniString(INI_KEY_FONT_PATH, _fontPath);
            setIniString(INI_KEY_DOWNLOAD_PATH, _downloadPath);
            setIniString(INI_KEY_EEPROM_PATH, _eepromPath);
            setIniString(INI_KEY_CONFIG_PATH, _configPath);
            setIniString(INI_KEY_HWSETTING_PATH, _hwSettingPath);
            setIniString(INI_KEY_USBDOWNLOAD_EXE, _usbdownloadExe);
            // Each key written here is read back by LoadIni through the same constant, so renaming
            // a constant leaves values already saved under the old name unread, and the setting
            // returns to its default.
            setIniString(INI_KEY_APPLICATION_POS_X, _applicationPosX.ToString());
            setIniString(INI_KEY_APPLICATION_POS_Y, _applicationPosY.ToString());
            setIniString(INI_KEY_APPLICATION_WIDTH, _applicationWidth.ToString());
            setIniString(INI_KEY_APPLICATION_HEIGHT, _applicationHeight.ToString());
            setIniString(INI_KEY_APPLICATION_MAXIMUM, _applicationMaximum.ToString());
            setIniString(INI_KEY_CONNECTER, _connecter.ToString());
            setIniString(INI_KEY_PORT, _port);
            // The five history slots are written in order: index 0, the most recent, goes to
            // HistoryPath1 and index 4 goes to HistoryPath5. An empty slot is written as an empty
            // value, which loads back as an empty string.
            setIniString(INI_KEY_HISTORY_PATH1, _historyPath[0].ToString());
            setIniString(INI_KEY_HISTORY_PATH2, _historyPath[1].ToString());
            setIniString(INI_KEY_HISTORY_PATH3, _historyPath[2].ToString());
            setIniString(INI_KEY_HISTORY_PATH4, _historyPath[3].ToString());
            setIniString(INI_KEY_HISTORY_PATH5, _historyPath[4].ToString());
            setIniString(INI_KEY_IPADRESS, _ipAdress);
            setIniString(INI_KEY_COMPRESS, _compressFlag.ToString());
            setIniString(INI_KEY_PAINT_EXE_NAME, _paintExeName);
            setIniString(INI_KEY_VIEWER_EXE_NAME, _viewerExeName);
            // Within this class, the log settings reach Logger only in the constructor, so a
            // changed level, file name, size or backup count saved here takes effect only when a
            // new IniData is built.
            setIniString(INI_KEY_LOG_LEVEL_AVAILABLE, _logLevelAvailable.ToString());
            setIniString(INI_KEY_LOG_FILE_NAME, _logFileName);
            setIniString(INI_KEY_LOG_FILE_SIZE_MAX, _logFileSizeMax.ToString());
            setIniString(INI_KEY_BACKUP_FILE_COUNT, _backUpFileCount.ToString());

            setIniString(INI_KEY_SIMULATOR, _simulator.ToString());
            setIniString(INI_KEY_CONNECT_TIMEOUT, _connectTimeout.ToString());
            setIniString(INI_KEY_HW_INIT, _hwInitFlag.ToString());
            setIniString(INI_KEY_SRAM_INIT, _sramInitFlag.ToString());
            setIniString(INI_KEY_BAUDRATE, _baudrate.ToString());
            setIniString(INI_KEY_PARITY, _parity.ToString());
            setIniString(INI_KEY_SIO, _sio.ToString());
            setIniString(INI_KEY_DL_IMAGE, _dlImageFlag.ToString());
            setIniString(INI_KEY_DL_FONT, _dlFontFlag.ToString());
            setIniString(INI_KEY_TCMINI_PATH, _tcminiPath);
            setIniString(INI_KEY_ALL_CLEAR, _allClearFlag.ToString());
            setIniString(INI_KEY_USE_SYSFONT, _useSystemFont.ToString());
            setIniString(INI_KEY_DFT_IMG_FONT, _defaultImageFont.ToString());
            // CultureInfo.ToString returns the culture name, such as "ja-JP", which is the form
            // LoadIni passes back to the CultureInfo constructor when it reads DefaultLanguage.
            setIniString(INI_KEY_DFT_LANG, _displayLanguage.ToString());
            // _currentProjectPath starts as an empty string for every new instance and changes
            // only through CurrentProjectPath; it is stored under the RestartedProject key.
            setIniString(INI_KEY_RESTARTED_PROJ, _currentProjectPath);
            setIniString(IniData.INI_KEY_HI_OPTION_VISIBLE, _isHiOptionVisible.ToString());
            
            setIniString(IniData.INI_MAX_BUILDER_COUNT, _MaxBuilderCount.ToString());
            // UndoRedoCount has no range check in its setter, so any integer assigned through the
            // property is written unchanged.
            setIniString(IniData.INI_KEY_UNDO_REDO_COUNT, _UndoRedoCount.ToString());



            return res;
        }

        /// <summary>
        /// INIファイルからデータを更新
        /// </summary>
        /// <remarks>
        /// IniData()内のみ
        /// WinAPIのGetPrivateProfileStringを使用し、各ini情報の存在をチェックする。
        /// INIファイルが存在しない、又は必要データがなかったらデフォルト値を使用する。
        /// </remarks>
        /// <returns>true:成功 false:失敗</returns>
        private bool LoadIni()
        {
            // res ends up holding only the result of CheckPath; the true or false returned by each
            // getIniString call is not examined.
            bool     res = true;

            // One 1024-character buffer is reused for every key. getIniString passes its Capacity
            // as the size, so a stored value longer than the buffer comes back truncated. Each
            // native call replaces the builder's contents, so no text carries over from the
            // previous key.
            StringBuilder        sb = new StringBuilder(1024);

            getIniString(INI_KEY_GRIDVISIBLE, "false", sb);
            // Each setting is read in two steps: getIniString puts the stored text, or the
            // missing-key text, into sb, and then a CommonUtil converter turns that text into the
            // field's type, with a second argument of the same default.
            _gridVisible = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_GRIDFIT, "false", sb);
            _gridFit = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_GRIDDISTANCEON, GRID_DISTANCE_DEFAULTON, sb);
            // The grid step defaults are 16 for the ON setting and 1 for the OFF setting. Each is
            // given twice: as text for the file read and as an int for the conversion.
            _gridDistanceOn = CommonUtil.ConvertStringToInt(sb.ToString(), GRID_DISTANCE_DEFAULTON_INT);

            getIniString(INI_KEY_GRIDDISTANCEOFF, GRID_DISTANCE_DEFAULTOFF, sb);
            _gridDistanceOff = CommonUtil.ConvertStringToInt(sb.ToString(), GRID_DISTANCE_DEFAULTOFF_INT);

            // The zoom default is ZOOMCOMBO_INDEX100, which is 4, the combo index for 100%; it is
            // not the number 100.
            getIniString(INI_KEY_ZOOM, ZOOMCOMBO_INDEX100.ToString(), sb);
            _zoom = CommonUtil.ConvertStringToInt(sb.ToString(), ZOOMCOMBO_INDEX100);

            getIniString(INI_KEY_PARTS_AREA, "false", sb);
            _partsArea = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_PROJECT_PATH, "", sb);
            // A stored project folder is kept only if it still exists on disk. Otherwise the
            // default under My Documents is used, for example Documents\Rentaza\Project.
            if (Directory.Exists(sb.ToString()))
            {
                _projectPath = sb.ToString();
            }
            else
            {
                _projectPath = IniData.GetDefaultProjectFolder();
            }

            getIniString(INI_KEY_IMAGE_PATH, "", sb);
            // The image, sound, parts and font folders are taken as read, with no existence check,
            // so each one is an empty string when its key is missing.
            _imagePath = sb.ToString();

            getIniString(INI_KEY_SOUND_PATH, "", sb);
            _soundPath = sb.ToString();

            getIniString(INI_KEY_PARTS_PATH, "", sb);
            _partsPath = sb.ToString();

            getIniString(INI_KEY_FONT_PATH, "", sb);
            _fontPath = sb.ToString();

            // The work folder is set up from GetWorkBaseFolder
            // (AppData\MANUFACTURER\InfoSOSA\Temp), and TempPath is copied from ProcessWorkFolder
            // immediately afterwards. This has to happen before CheckPath runs, because CheckPath
            // creates TempPath when it is missing.
            ProcessWorkFolder.So.InitWorkfolder(GetWorkBaseFolder());
            this.TempPath = ProcessWorkFolder.So.FullPath;

            getIniString(INI_KEY_DOWNLOAD_PATH, "", sb);
            // A download folder that no longer exists falls back to Documents\Rentaza\Download,
            // and CheckPath then creates it.
            if (Directory.Exists(sb.ToString()))
            {
                _downloadPath = sb.ToString();
            }
            else
            {
                _downloadPath = IniData.GetDefaultDownloadFolder();
            }

            getIniString(INI_KEY_USBDOWNLOAD_EXE, "", sb);
            // A stored path is kept only if it points at an existing file. Otherwise the bare name
            // InfoSOSAUsbDL.exe, with no folder, replaces it, and the next SaveIni writes that
            // bare name back to the file.
            if (File.Exists(sb.ToString()))
            {
                _usbdownloadExe = sb.ToString();
            }
            else
            {
                _usbdownloadExe = "InfoSOSAUsbDL.exe";
            }

            getIniString(INI_KEY_EEPROM_PATH, "", sb);
            // A missing EEPROM folder falls back to Documents\Rentaza\EEPROM, and CheckPath then
            // creates it.
            if (Directory.Exists(sb.ToString()))
            {
                _eepromPath = sb.ToString();
            }
            else
            {
                _eepromPath = IniData.GetDefaultEEPROMFolder();
            }

            getIniString(INI_KEY_CONFIG_PATH, "", sb);
            // The config and hardware-setting paths are taken as read, like the image paths, and
            // are empty when their keys are missing.
            _configPath = sb.ToString();

            getIniString(INI_KEY_HWSETTING_PATH, "", sb);
            _hwSettingPath = sb.ToString();

            getIniString(INI_KEY_APPLICATION_POS_X, "0", sb);
            // The window position defaults to 0,0 and the size to 640 by 480 when these keys are
            // missing. The numbers are taken as read, with no check against screen bounds.
            _applicationPosX = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_APPLICATION_POS_Y, "0", sb);
            _applicationPosY = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_APPLICATION_WIDTH, APPLICATION_WIDTH.ToString(), sb);
            _applicationWidth = CommonUtil.ConvertStringToInt(sb.ToString(), APPLICATION_WIDTH);

            getIniString(INI_KEY_APPLICATION_HEIGHT, APPLICATION_HEIGHT.ToString(), sb);
            _applicationHeight = CommonUtil.ConvertStringToInt(sb.ToString(), APPLICATION_HEIGHT);

            getIniString(INI_KEY_APPLICATION_MAXIMUM, "False", sb);
            _applicationMaximum = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_CONNECTER, "0", sb);
            // The connecter, baud rate, parity and SIO values are plain integers defaulting to 0;
            // this class only stores them and does not interpret them.
            _connecter = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_PORT, "", sb);
            _port = sb.ToString();

            getIniString(INI_KEY_HISTORY_PATH1, "", sb);
            // Slot 0 is the most recent project. A missing slot becomes an empty string, which
            // HistoryProjectstuffs moves toward the end whenever it compacts the list.
            _historyPath[0] = sb.ToString();
            getIniString(INI_KEY_HISTORY_PATH2, "", sb);
            _historyPath[1] = sb.ToString();
            getIniString(INI_KEY_HISTORY_PATH3, "", sb);
            _historyPath[2] = sb.ToString();
            getIniString(INI_KEY_HISTORY_PATH4, "", sb);
            _historyPath[3] = sb.ToString();
            getIniString(INI_KEY_HISTORY_PATH5, "", sb);
            _historyPath[4] = sb.ToString();

            getIniString(INI_KEY_IPADRESS, "", sb);
            _ipAdress = sb.ToString();

            getIniString(INI_KEY_COMPRESS, "false", sb);
            _compressFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_PAINT_EXE_NAME, "IARMPaint.exe", sb);
            // The paint and viewer programs default to bare file names when their keys are
            // missing; unlike the USB program, no file-existence check is made for them.
            _paintExeName = sb.ToString();

            getIniString(INI_KEY_VIEWER_EXE_NAME, "IARMImageViewer.exe", sb);
            _viewerExeName = sb.ToString();

            getIniString(INI_KEY_LOG_LEVEL_AVAILABLE, "0", sb);
            // The log level, file name, size limit and backup count default to 0, empty, 0 and 0.
            // The constructor passes all four to Logger.SetLogOut right after this method returns.
            _logLevelAvailable = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_LOG_FILE_NAME, "", sb);
            _logFileName = sb.ToString();

            getIniString(INI_KEY_LOG_FILE_SIZE_MAX, "0", sb);
            _logFileSizeMax = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_BACKUP_FILE_COUNT, "0", sb);
            _backUpFileCount = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            // CheckPath must come after TempPath, _downloadPath and _eepromPath have been assigned
            // above, because it creates exactly those three folders. Its result becomes this
            // method's return value, and the keys read below do not depend on it.
            res = CheckPath();

            getIniString(INI_KEY_SIMULATOR, "0", sb);
            _simulator = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_CONNECT_TIMEOUT, "60", sb);
            // The connection timeout is 60 when the key is missing; no unit or range check is
            // applied here.
            _connectTimeout = CommonUtil.ConvertStringToInt(sb.ToString(), 60);

            getIniString(INI_KEY_HW_INIT, "false", sb);
            _hwInitFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_SRAM_INIT, "false", sb);
            _sramInitFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_BAUDRATE, "0", sb);
            _baudrate = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_PARITY, "0", sb);
            _parity = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_SIO, "0", sb);
            _sio = CommonUtil.ConvertStringToInt(sb.ToString(), 0);

            getIniString(INI_KEY_DL_IMAGE, "false", sb);
            _dlImageFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_DL_FONT, "false", sb);
            _dlFontFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_TCMINI_PATH, "", sb);
            _tcminiPath = sb.ToString();

            getIniString(INI_KEY_ALL_CLEAR, "false", sb);
            _allClearFlag = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_USE_SYSFONT, "true", sb);
            // Unlike the other flags, the missing-key text for UseSystemFont is "true".
            _useSystemFont = CommonUtil.ConvertStringToBool(sb.ToString(), false);

            getIniString(INI_KEY_DFT_IMG_FONT, "", sb);
            _defaultImageFont = sb.ToString();

            string culture;
            // The default language follows the Windows UI culture. Only the exact name "ja-JP"
            // gives ja-JP; any other name, including a plain "ja" or "de-DE", gives en-US.
            if(Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
            {
                culture = "ja-JP";
            }
            else
            {
                culture = "en-US";
            }

            getIniString(INI_KEY_DFT_LANG, culture, sb);
            try
            {
                // A stored name that the CultureInfo constructor rejects, such as a misspelled
                // culture, throws and falls back to the UI-based default. A stored empty value
                // never reaches this point as empty, because getIniString has already replaced it
                // with that same default.
                _displayLanguage = new CultureInfo(sb.ToString());
            }
            catch
            {
                _displayLanguage = new CultureInfo(culture);
            }
            
            getIniString(INI_KEY_HI_OPTION_VISIBLE, "false", sb);
            _isHiOptionVisible = CommonUtil.ConvertStringToBool(sb.ToString(), true);


            getIniString(IniData.INI_MAX_BUILDER_COUNT, "2", sb);
            // MaxBuilderCount and UndoRedoCount default to 2 and 20, the same values as their
            // field initialisers, so a missing key leaves them unchanged.
            _MaxBuilderCount = CommonUtil.ConvertStringToInt(sb.ToString(), 2);

            getIniString(IniData.INI_KEY_UNDO_REDO_COUNT, "20", sb);
            _UndoRedoCount = CommonUtil.ConvertStringToInt(sb.ToString(), 20);


            return res;
        }

        /// <summary>
        /// iniファイルから文字列を取得する
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="def">デフォルト値</param>
        /// <param name="sb">設定を行うStringBuildere</param>
        /// <returns></returns>
        private bool getIniString(string key, string def, StringBuilder sb)
        {
            try
            {
                // The API copies the stored value into sb, or copies def when the file, section or
                // key is missing, and uses sb.Capacity as the buffer size in characters. With no
                // CharSet on the import, the ANSI entry point is used, so text passes through the
                // system code page.
                GetPrivateProfileString(INI_SECTION, key, def, sb, (uint)sb.Capacity, IniFilePath);

                // A key that is present but has an empty value yields an empty string rather than
                // def. Appending def here gives empty keys and missing keys the same result; when
                // def is "", the result stays empty.
                if (sb.ToString().Length == 0)
                {
                    sb.Append(def);
                }

                return true;
            }
            catch
            {
                // Any exception from the native call or from marshalling is turned into a false
                // result instead of being thrown to LoadIni.
                return false;
            }
        }

        /// <summary>
        /// iniファイルに情報を書き込む
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="str">書き込む文字列</param>
        /// <returns></returns>
        private bool setIniString(string key, string str)
        {
            try
            {
                // The Win32 call creates the file and the InfoSOSA section when they are absent,
                // but it does not create missing folders on the path. Its uint result is not
                // examined, so true only means that no exception was thrown.
                WritePrivateProfileString(INI_SECTION, key, str, IniFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ディレクトリ情報のチェックと生成を行う。
        /// </summary>
        /// <returns>true:成功 false:失敗</returns>
        private bool CheckPath()
        {
            bool res = true;
            try
            {
                // Folder creation is skipped entirely when the running executable's path contains
                // devenv.exe. In that case the method leaves all three folders untouched and
                // returns true.
                if (!Application.ExecutablePath.Contains("devenv.exe"))
                {
                    // Each of the three folders is created only when it is missing.
                    // Directory.CreateDirectory also creates any missing parent folders, such as
                    // Documents\MANUFACTURER above Download.
                    if (!Directory.Exists(this.TempPath))
                    {
                        Directory.CreateDirectory(this.TempPath);
                    }
                    if (!Directory.Exists(_downloadPath))
                    {
                        Directory.CreateDirectory(_downloadPath);
                    }
                    if (!Directory.Exists(_eepromPath))
                    {
                        Directory.CreateDirectory(_eepromPath);
                    }
                }
            }
            catch
            {
                // Any exception, for example invalid path characters or denied access, stops the
                // remaining creations at that point, and the method returns false.
                res = false;
            }
            return res;
        }

        // 各種フォルダ名を取得する静的メソッドを定義する。
        public static string GetAppDataFolder()
        {
            // This is the roaming per-user application-data folder plus the MANUFACTURER name; the
            // Config folder with the INI file and the work base folder are both built under it.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MANUFACTURER);
        }
        public static string GetCommonAppDataFolder()
        {
            // This is the machine-wide application-data folder plus the MANUFACTURER name, so it
            // is shared by every user of the computer rather than stored per user.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MANUFACTURER);
        }
        public static string GetMyDocsFolder()
        {
            // Environment.SpecialFolder.Personal is the user's Documents folder, so the download,
            // EEPROM and project defaults all sit under Documents\Rentaza.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), MANUFACTURER);
        }
        public static string GetStartupFolder()
        {
            // This is the folder of the executable that started the application, as reported by
            // Windows Forms; GetDefault_InfoSOSA_Ini_FilePath and GetSampleProjectFolder are built
            // from it.
            return  Application.StartupPath;
        }
        public static string GetConfigFolder()
        {
            // Gives AppData\MANUFACTURER\Config, the folder that contains the INI file named by
            // GetInfoSOSA_Ini_FilePath.
            return Path.Combine(GetAppDataFolder(), CONFIG_FOLDER);
        }
        /// <summary>
        /// Per-user INI file location, for example AppData\Roaming\Rentaza\Config\InfoSOSA.ini.
        /// </summary>
        public static string GetInfoSOSA_Ini_FilePath()
        {
            return Path.Combine(GetConfigFolder(), INFOSOSA_INI);
        }
        public static string GetDefault_InfoSOSA_Ini_FilePath()
        {
            // Gives Config\InfoSOSA.ini next to the executable. This is a different file from the
            // per-user one behind IniFilePath, which every read and write in this class uses.
            return Path.Combine(Path.Combine(GetStartupFolder(), CONFIG_FOLDER), INFOSOSA_INI);
        }
        /// <summary>
        /// サンプルプロジェクトのフォルダを取得
        /// </summary>
        /// <returns></returns>
        public static string GetSampleProjectFolder()
        {
            // Gives the Project folder beside the executable, which is separate from the
            // Documents-based default returned by GetDefaultProjectFolder.
            return Path.Combine(GetStartupFolder(), PROJECT_FOLDER);
        }
        /// <summary>
        /// Work base folder, for example AppData\Roaming\Rentaza\InfoSOSA\Temp.
        /// </summary>
        public static string GetWorkBaseFolder()
        {
            return Path.Combine(GetAppDataFolder(), TEMP_WORKBASE_FOLDER);
        }
        public static string GetDefaultDownloadFolder()
        {
            // Gives Documents\MANUFACTURER\Download, which LoadIni uses when the stored download
            // folder no longer exists.
            return Path.Combine(GetMyDocsFolder(), DOWNLOAD_FOLDER);
        }
        public static string GetDefaultEEPROMFolder()
        {
            // Gives Documents\MANUFACTURER\EEPROM, which LoadIni uses when the stored EEPROM
            // folder no longer exists.
            return Path.Combine(GetMyDocsFolder(), EEPROM_FOLDER);
        }
        /// <summary>
        /// 初期起動時の未設定な場合のデフォルトのプロジェクト保存場所を取得する
        /// MyDocuments/Rentaza/Project
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultProjectFolder()
        {
            return Path.Combine(GetMyDocsFolder(), PROJECT_FOLDER);
        }

        /// <summary>
        /// 履歴パスを追加する
        /// </summary>
        /// <param name="value">追加するパス</param>
        public void AddHistoryProject(string value)
        {
            // An existing equal entry is removed first, so a project never appears twice. The
            // comparison is exact and case-sensitive, so C:\a and c:\A count as different paths.
            for (int i = 0; i < _historyPath.Length; i++)
            {
                if (_historyPath[i] == value)
                {
                    // Removing the match compacts the list and leaves the last slot empty, so the
                    // shift below drops that empty slot rather than a real entry.
                    this.HistoryProjectstuffs(i);
                    break;
                }
            }
            // This moves slots 0 to 3 down by one, working from the end backwards so nothing is
            // overwritten before it is copied; the indices 4-i and 3-i assume exactly five slots.
            // For example, [A,B,C,D,E] plus F gives [F,A,B,C,D] and drops E, while [A,B,C,D,E]
            // plus C becomes [A,B,D,E,""] after removal and then [C,A,B,D,E].
            for (int i = 0; i < _historyPath.Length -1; i++)
            {
                _historyPath[4-i] = _historyPath[3-i];
            }
            _historyPath[0] = value;
        }

        /// <summary>
        /// 作成したプロジェクトファイルの履歴を消す
        /// 配列の中身を交換して消す
        /// </summary>
        /// <param name="value">格納先の配列の場所を示す値</param>
        public void HistoryProjectstuffs(int value)
        {
            // The slot is cleared first, and then every empty slot is bubbled toward the end while
            // the other entries keep their order. Five passes over five slots are enough for any
            // number of gaps. For example, [A,B,C,D,E] with value 1 gives [A,C,D,E,""]. A value
            // outside 0 to 4 throws IndexOutOfRangeException on this line.
            _historyPath[value] = "";
            string temp = "";
            for (int i = 0; i < _historyPath.Length; i++)
            {
                for (int j = 0; j < _historyPath.Length; j++)
                {
                    // The j < Length - 1 test stops the last slot from swapping past the end of
                    // the array. Only "" counts as empty; a null entry stays where it is.
                    if (_historyPath[j] == "" && j < _historyPath.Length -1)
                    {
                        temp = _historyPath[j];
                        _historyPath[j] = _historyPath[j + 1];
                        _historyPath[j + 1] = temp;
                    }
                }
            }

        }

        #region プロパティ

        /// <summary>
        /// グリットを表示するかのフラグ
        /// </summary>
        public bool GridVisible
        {
            get
            {
                return _gridVisible;
            }
            set
            {
                _gridVisible = value;
            }
        }
        /// <summary>
        /// グリットの長さを合わせるかのフラグ
        /// </summary>
        public bool GridFit
        {
            get
            {
                return _gridFit;
            }
            set
            {
                _gridFit = value;
            }
        }
        /// <summary>
        /// グリット単位(ON)
        /// </summary>
        public int GridDistanceOn
        {
            // This loads as 16 when the key is missing, the same value as GridDistance.Dot16,
            // while GridDistanceOff loads as 1. The setter accepts any integer.
            get
            {
                return _gridDistanceOn;
            }
            set
            {
                _gridDistanceOn = value;
            }
        }
        /// <summary>
        /// グリット単位(OFF)
        /// </summary>
        public int GridDistanceOff
        {
            get
            {
                return _gridDistanceOff;
            }
            set
            {
                _gridDistanceOff = value;
            }
        }
        /// <summary>
        /// 前回のズーム倍率のインデックス
        /// </summary>
        public int Zoom
        {
            // This holds the zoom combo index, where ZOOMCOMBO_INDEX200 is 0 and
            // ZOOMCOMBO_INDEX100 is 4, so a higher index means a smaller zoom. The setter does not
            // check the range.
            get
            {
                return _zoom;
            }
            set
            {
                _zoom = value;
            }
        }
        /// <summary>
        ///　パーツ一覧を開いているかどうか
        /// </summary>
        public bool PartsArea
        {
            get
            {
                return _partsArea;
            }
            set
            {
                _partsArea = value;
            }
        }
        /// <summary>
        /// プロジェクトフォルダのパス
        /// </summary>
        public string ProjectPath
        {
            // After construction this is either a stored folder that existed at load time or the
            // Documents default. The default may not exist, because CheckPath does not create the
            // project folder.
            get
            {
                return _projectPath;
            }
            set
            {
                _projectPath = value;
            }
        }
        /// <summary>
        /// イメージフォルダのパス
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
            }
        }
        /// <summary>
        /// サウンドフォルダのパス
        /// </summary>
        public string SoundPath
        {
            get
            {
                return _soundPath;
            }
            set
            {
                _soundPath = value;
            }
        }
        /// <summary>
        /// パーツフォルダのパス
        /// </summary>
        public string PartsPath
        {
            get
            {
                return _partsPath;
            }
            set
            {
                _partsPath = value;
            }
        }
        /// <summary>
        /// 作業フォルダのパス
        /// </summary>
        public string TempPath { get; private set; }
        /// <summary>
        /// ファイルフォルダのパス
        /// </summary>
        public string FontPath
        {
            get
            {
                return _fontPath;
            }
            set
            {
                _fontPath = value;
            }
        }
        /// <summary>
        /// ダウンロードフォルダのパス
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return _downloadPath;
            }
            // A folder set here is neither created nor checked. On the next construction, LoadIni
            // keeps it only if it exists and otherwise falls back to the Documents default, which
            // CheckPath then creates.
            set
            {
                _downloadPath = value;
            }
        }
        /// <summary>
        /// eepromフォルダのパス
        /// </summary>
        public string EEPROMPath
        {
            get
            {
                return _eepromPath;
            }
            // The same rule applies as for DownloadPath: a missing folder is replaced by the
            // Documents default on the next load, and CheckPath then creates it.
            set
            {
                _eepromPath = value;
            }
        }
        /// <summary>
        /// USBダウンロードプログラム
        /// </summary>
        public string UsbDownloadExe
        {
            // After loading, this is either a path to an existing file or the bare name
            // InfoSOSAUsbDL.exe.
            get
            {
                return _usbdownloadExe;
            }
            set
            {
                _usbdownloadExe = value;
            }
        }
        /// <summary>
        /// コンフィグファイルのパス
        /// </summary>
        public string ConfigPath
        {
            get
            {
                return _configPath;
            }
            set
            {
                _configPath = value;
            }
        }
        /// <summary>
        /// ハードウェアファイルのパス
        /// </summary>
        public string HWSettingPath
        {
            get
            {
                return _hwSettingPath;
            }
            set
            {
                _hwSettingPath = value;
            }
        }
        /// <summary>
        /// アプリケーション左位置
        /// </summary>
        public int ApplicationPosX
        {
            get
            {
                return _applicationPosX;
            }
            set
            {
                _applicationPosX = value;
            }
        }
        /// <summary>
        /// アプリケーション上位置
        /// </summary>
        public int ApplicationPosY
        {
            get
            {
                return _applicationPosY;
            }
            set
            {
                _applicationPosY = value;
            }
        }
        /// <summary>
        /// アプリケーション横幅
        /// </summary>
        public int ApplicationWidth
        {
            get
            {
                return _applicationWidth;
            }
            set
            {
                _applicationWidth = value;
            }
        }
        /// <summary>
        /// アプリケーション高さ
        /// </summary>
        public int ApplicationHeight
        {
            get
            {
                return _applicationHeight;
            }
            set
            {
                _applicationHeight = value;
            }
        }
        /// <summary>
        /// アプリケーション最大化かどうか
        /// </summary>
        public bool ApplicationMaximum
        {
            get
            {
                return _applicationMaximum;
            }
            set
            {
                _applicationMaximum = value;
            }
        }
        /// <summary>
        /// 接続する装置
        /// </summary>
        public int Connecter
        {
            get
            {
                return _connecter;
            }
            set
            {
                _connecter = value;
            }
        }
        /// <summary>
        /// ポート
        /// </summary>
        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public string GetHistoryProject(int historyNo)
        {
            // historyNo 0 is the most recent project and 4 the oldest. Any index outside 0 to 4
            // throws IndexOutOfRangeException from the array access.
            return _historyPath[historyNo];
        }

        /// <summary>
        /// パレットツール実行ファイル
        /// </summary>
        public string PaintExeName
        {
            get
            {
                return _paintExeName;
            }
            set
            {
                _paintExeName = value;
            }
        }

        /// <summary>
        /// イメージビューアー実行ファイル
        /// </summary>
        public string ViewerExeName
        {
            get
            {
                return _viewerExeName;
            }
            set
            {
                _viewerExeName = value;
            }
        }

        /// <summary>
        /// 出力されるログのレベル
        /// </summary>
        public int LogLevelAvailable
        {
            get
            {
                // Within this class, changing this value only changes what SaveIni writes; Logger
                // receives the log settings only in the constructor.
                return _logLevelAvailable;
            }
            set
            {
                _logLevelAvailable = value;
            }
        }

        /// <summary>
        /// ログが出力されるファイルの名前
        /// </summary>
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                _logFileName = value;
            }
        }

        /// <summary>
        /// ログファイルの最大サイズ
        /// </summary>
        public long LogFileSizeMax
        {
            get
            {
                // This is stored as a long, but LoadIni fills it from
                // CommonUtil.ConvertStringToInt with a fallback of 0.
                return _logFileSizeMax;
            }
            set
            {
                _logFileSizeMax = value;
            }
        }

        /// <summary>
        /// バックアップファイル数
        /// </summary>
        public long BackUpFileCount
        {
            get
            {
                return _backUpFileCount;
            }
            set
            {
                _backUpFileCount = value;
            }
        }

        /// <summary>
        /// シミュレーターフラグ
        /// </summary>
        public bool Simulator
        {
            get
            {
                return _simulator;
            }
            set
            {
                _simulator = value;
            }
        }

        /// <summary>
        /// HWｺﾈｸｼｮﾝﾀｲﾑｱｳﾄ
        /// </summary>
        public int ConnectTimeout
        {
            get
            {
                // This is 60 when the key is missing. No unit or range is applied here, so any
                // integer set through this property is saved as given.
                return _connectTimeout;
            }
            set
            {
                _connectTimeout = value;
            }
        }

        /// <summary>
        /// ハードウェア基本設定フラグ
        /// </summary>
        public bool HwInitFlag
        {
            get
            {
                return _hwInitFlag;
            }
            set
            {
                _hwInitFlag = value;
            }
        }

        /// <summary>
        /// SRAM設定フラグ
        /// </summary>
        public bool SRAMInitFlag
        {
            get
            {
                return _sramInitFlag;
            }
            set
            {
                _sramInitFlag = value;
            }
        }

        /// <summary>
        /// ボーレート
        /// </summary>
        public int Baudrate
        {
            get
            {
                return _baudrate;
            }
            set
            {
                _baudrate = value;
            }
        }

        /// <summary>
        /// パリティ
        /// </summary>
        public int Parity
        {
            get
            {
                return _parity;
            }
            set
            {
                _parity = value;
            }
        }

        /// <summary>
        /// シリアルI/F
        /// </summary>
        public int SIO
        {
            get
            {
                return _sio;
            }
            set
            {
                _sio = value;
            }
        }

        /// <summary>
        /// イメージのダウンロード
        /// </summary>
        public bool DlImageFlag
        {
            get
            {
                return _dlImageFlag;
            }
            set
            {
                _dlImageFlag = value;
            }
        }

        /// <summary>
        /// フォントのダウンロード
        /// </summary>
        public bool DlFontFlag
        {
            get
            {
                return _dlFontFlag;
            }
            set
            {
                _dlFontFlag = value;
            }
        }

        /// <summary>
        /// Tcmini.xmlのパス
        /// </summary>
        public string TcminiPath
        {
            get
            {
                return _tcminiPath;
            }
            set
            {
                _tcminiPath = value;
            }
        }

        /// <summary>
        /// 全クリアのフラグ
        /// </summary>
        public bool AllClearFlag
        {
            get
            {
                return _allClearFlag;
            }
            set
            {
                _allClearFlag = value;
            }
        }


        /// <summary>
        /// システムフォントを使用するかのフラグ
        /// </summary>
        public bool UseSystemFont
        {
            get
            {
                // This defaults from the missing-key text "true", unlike the other flags, which
                // use "false".
                return _useSystemFont;
            }
            set
            {
                _useSystemFont = value;
            }
        }

        /// <summary>
        /// 前回使用したフォントのパス
        /// </summary>
        public string DefaultImageFont
        {
            get
            {
                return _defaultImageFont;
            }
            set
            {
                _defaultImageFont = value;
            }
        }

        /// <summary>
        /// HIオプションを表示するかのフラグ
        /// </summary>
        public bool HiOptionVisivility
        {
            get
            {
                // This is backed by the Hi_Flag key. On load, the missing-key text is "false", and
                // the converter is given true as its second argument.
                return _isHiOptionVisible;
            }
            set
            {
                _isHiOptionVisible = value;
            }
        }

        /// <summary>
        /// アンドでリドゥの最大数
        /// </summary>
        public int UndoRedoCount
        {
            get
            {
                // This defaults to 20. Unlike MaxBuilderCount, the setter accepts any value,
                // including zero or negative numbers, and SaveIni writes it unchanged.
                return _UndoRedoCount;
            }
            set
            {
                _UndoRedoCount= value;
            }
        }


        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IPAdress
        {
            get
            {
                return _ipAdress;
            }
            set
            {
                _ipAdress = value;
            }
        }

        /// <summary>
        /// 圧縮するかどうか
        /// </summary>
        public bool CompressFlag
        {
            get
            {
                return _compressFlag;
            }
            set
            {
                _compressFlag = value;
            }
        }
        /// <summary>
        /// アプリケーションの言語を表すフラグプロパティ
        /// </summary>
        public CultureInfo DisplayLanguage
        {
            get
            {
                // This starts as ja-JP from the field initialiser, and LoadIni then replaces it
                // with the stored culture or the UI-based default. SaveIni stores its name, for
                // example "en-US".
                return _displayLanguage;
            }
            set
            {
                _displayLanguage = value;
            }
        }

        /// <summary>
        /// 最後にResetした時のパスプロパティ
        /// </summary>
        public string CurrentProjectPath
        {
            get
            {
                // This is empty for every new instance until it is set; SaveIni writes it under
                // the RestartedProject key.
                return _currentProjectPath;
            }
            set
            {
                _currentProjectPath = value;
            }
        }

        #endregion
    }
}
