/*
 * Holds application-wide file names, folder names, limits, serial settings and port numbers as
 * constants, plus one shared Platform instance that holds run-time paths. SoInit must run before
 * Platform.So is used: it calls Platform設定.x86_or_x64でDllフォルダ切り替え and then builds the instance,
 * whose constructor records the current directory and sets DebugMode when a debug.txt file exists
 * there. InitPathInfo then derives the work, image, sound and compile folders from IniData and
 * must run before those path properties are read. ProjectRegulation holds the project data version
 * numbers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using InfoSOSA_Language;

namespace FenlaVex
{
    public class Platform
    {
        public bool DebugMode { get; private set; }

        #region ファイル名組み立て用
        public const String PROJ_ZIP_FILE_EXT = ".ipp";
        public const String IMAGE_FILE_EXT = ".bmp";
        public const String EXTENSION = ".idp";
        public const String FONT_FILE_EXT = ".ISfd";

        public const String TCMINI_XML_EXT = ".xml";
        public const String TCMINI_CSV_EXT = ".csv";

        public const String ISP_FILE_EXT = ".isp";
        /// <summary>
        /// Holds a {0} placeholder, so it is a format string and not a literal suffix.
        /// </summary>
        public const String PROJ_BACKUP_FILE_EXT = "bak_{0}.ipp";

        public const String DC_COMPILED_PROJ_FILE_EXT = ".IScpi";
        public const String DC_COMPILED_DATA_FOLDER = @"data";
        public const String DC_COMPILED_DATA_FILTER = @"*.dat";
        public const String DC_PROJECT_BAK_FOLDER = @"project";

        public const String ERROR_FILE_NAME = @"Error.png";

        public const String OSD_ENABLED_FAILENAME = @"mainte.txt";
        public const String DEBUG_FILENAME = @"debug.txt";

        public const String PROJ_FILE = @"project.ISproj";
        public const String PROJ_FILE_TEST = @"project_test.ISproj";

        public const String DEFAULT_FONT_FILE_NAME = @"fonts.ISfnt";

        //-- Point
        /// <summary>
        /// IPP変換ツール名
        /// </summary>
        public const String ISPCONVERT_EXE_FILENAME = @"ispout.exe";
        /// <summary>
        /// IPP変換元csvファイル名
        /// </summary>
        public const String CONVERT_SOURCE_CSV_FILENAME = "isp.csv";
        /// <summary>
        /// IPP変換先ファイル名
        /// </summary>
        public const String ISP_DEST_FILENAME = @"conv.isp";
        //------


        /// <summary>
        /// ファームのモデル定義ファイルの名称
        /// </summary>
        public const String FS_MODEL_FILENAME = @"Models.xml";
        /// <summary>
        /// ファームの中で共通で使用される実行モジュール名
        /// </summary>
        public const String FS_RUNTIME_BINARY = @"is7_runtime.bin";
        /// <summary>
        /// ファームの中で共通で使用されるオンラインメンテナンス処理の実行モジュール名
        /// </summary>
        public const String FS_OSD_BINARY = @"is7_osd.bin";
        /// <summary>
        /// ファームの中で共通で使用されるRuntimeを起動する為のローダー実行モジュール名
        /// </summary>
        public const String FS_BOOTLOADER_BINARY = @"is7_bootloader-qspi.bin";

        /// <summary>
        /// 初期画像
        /// </summary>
        public const String STARTUP_FILE = @"startup.png";

        /// <summary>
        /// No Image File Name
        /// </summary>
        public const String NO_IMAGE_FILE = @"NoImage.PNG";
        #endregion

        /// <summary>
        /// ワークフォルダ
        /// </summary>
        public const String WORK_FOLDER_NAME = @"Prj";
        /// <summary>
        /// コンパイルファインル保存フォルダ
        /// </summary>
        public const String COMPILE_FOLDER_NAME = @"CompData";

        /// <summary>
        /// ファーム格納フォルダ名称
        /// </summary>
        public const String FS_FIRMWARE_FOLDER_NAME = @"Firmware";
        /// <summary>
        /// 機種共通部のファームファイル格納フォルダ名称
        /// </summary>
        public const String FS_FIRMWARE_COMMON_FOLDER = @"IS7_common";
        /// <summary>
        /// ダウンロードフォルダ
        /// </summary>
        public const String PROJ_DOWNLOAD_FOLDER_NAME = @"Rentaza\Download";

        public const String BASE_ID_PREFIX = @"BAS";
        public const String POPA_ID_PREFIX = @"POPA";
        public const String POPB_ID_PREFIX = @"POPB";

        /// <summary>
        /// Char and string forms of the same marker, for code that needs one or the other.
        /// </summary>
        public const char PREF_SAVE_IMAGE_CHAR = '#';
        public const String PREF_SAVE_IMAGE_STR = @"#";

        #region 個数制限
        public const int SCREEN_RSC_MAX = 255;
        public const int GLOBALMEM_GROUPS_MAX = 1023;
        public const int BARMETER_MAX = 200;
        #endregion

        public const int BORDER_SIZE = 1;
        public const int BARMETER_DIV_MERGIN = 1;

        #region Serial 
        public const int SERIAL_BAUDRATE = 115200;
        public const int SERIAL_CHARBIT = 8;
        public const int SERIAL_STOPBIT = 1;
        public const int SERIAL_PARITY = 0;
        #endregion


        #region Assy

        /// <summary>
        /// Stays null until SoInit runs; each SoInit call replaces it with a new instance.
        /// </summary>
        public static Platform So { get; private set; } = null;

        #endregion


        public String AppName { get; set; }
        public String CurrentFolder { get; private set; }
        public String WorkFolder { get; private set; }

        public String CompileDataFolder { get; private set; }

        public String GetImagePath { get; set; }
        public String SaveImagePath { get; set; }

        /// <summary>
        /// Starts as true for every new instance.
        /// </summary>
        public bool PropertyPnlLock { get; set; } = true;

        /// <summary>
        /// Each Platform creates its own IniData; InitPathInfo reads TempPath, ImagePath, SoundPath
        /// and ConfigPath from it.
        /// </summary>
        public IniData IniData { get; private set; } = new IniData();

        /// <summary>
        /// Created for each instance from the Properties.Resources base name of the same assembly
        /// that LanguageManager reads.
        /// </summary>
        public ResourceManager PlatformResourcesManager { get; private set; } =
            new ResourceManager("InfoSOSA_Language.Properties.Resources", typeof(InfoSOSA_LanguageAssembly).Assembly);

        #region Ext Param

        public const int UPPORT_NUM1 = 51110;

        public const int DL_PORT = 51112;

        public const int DEBUG_PORT = 51113;
        #endregion

        /// <summary>
        /// Private, so instances come only from SoInit.
        /// </summary>
        private Platform()
        {
            this.CurrentFolder = System.IO.Directory.GetCurrentDirectory();
            // DebugMode depends only on whether the file exists in the directory that is current
            // at construction, not on what it contains.
            if(FileIO.CheckFileExists(Path.Combine(CurrentFolder, Platform.DEBUG_FILENAME)))
            {
                DebugMode = true;
            }
            else
            {
                DebugMode = false;
            }
        }

        public static void SoInit() {
            // Runs before the constructor and its property initialisers, so the DLL folder choice
            // is in place before IniData and the ResourceManager are created.
            Platform設定.x86_or_x64でDllフォルダ切り替え();
            So = new Platform();
        }

        public void InitPathInfo()
        {
            // An exception at any step ends the method silently, so the later steps are skipped
            // and the properties they set keep their earlier values.
            try
            {
                // WorkFolder is TempPath joined with Prj; the image and sound folders are created
                // beneath it.
                WorkFolder = Path.Combine(this.IniData.TempPath, Platform.WORK_FOLDER_NAME);
                string LOCAL_WORK_IMAGES_FOLDER = Path.Combine(WorkFolder, this.IniData.ImagePath);
                FileIO.MakeFolder(LOCAL_WORK_IMAGES_FOLDER);

                // A GetImagePath set before this call is kept; only a null or empty one gets the
                // default under CurrentFolder.
                if (String.IsNullOrEmpty(GetImagePath))
                {
                    GetImagePath = Path.Combine(CurrentFolder, this.IniData.ImagePath);
                }
                // Path.Combine returns its second argument unchanged when that argument is rooted,
                // so CurrentFolder is prefixed only when the work image folder is relative.
                SaveImagePath = Path.Combine(CurrentFolder, LOCAL_WORK_IMAGES_FOLDER);


                String LOCAL_WORK_SOUNDS_FOLDER = Path.Combine(WorkFolder, this.IniData.SoundPath);
                FileIO.MakeFolder(LOCAL_WORK_SOUNDS_FOLDER);

                // The compile folder sits beside Prj under TempPath, not inside WorkFolder.
                CompileDataFolder = Path.Combine(this.IniData.TempPath, Platform.COMPILE_FOLDER_NAME);
                FileIO.MakeFolder(CompileDataFolder);

                String startupPngPath = Path.Combine(WorkFolder, STARTUP_FILE);
                // Copies the startup image from ConfigPath only when no copy exists, so an
                // existing file is never overwritten.
                if (!File.Exists(startupPngPath))
                    File.Copy(Path.Combine(this.IniData.ConfigPath, STARTUP_FILE), startupPngPath);
            }
            catch
            {
            }
        }

        public String getErrFileName()
        {
            // Joins CurrentFolder, IniData.PartsPath and Error.png without checking that the file
            // exists.
            return Path.Combine(Path.Combine(CurrentFolder, this.IniData.PartsPath), ERROR_FILE_NAME);
        }

        /// <summary>
        /// Read once when the Platform type is initialised.
        /// </summary>
        public static int CurrentProcessId { get; } = Process.GetCurrentProcess().Id;

    }


    /// <summary>
    /// プロジェクト制限
    /// </summary>
    public static class ProjectRegulation
    {
        #region 旧バージョンとの互換性についての定義

        /// <summary>
        /// Integer forms produced by CommonUtil.ToVersionNumber when the class is first used.
        /// </summary>
        public static int MIN_SUPPORT_OLD_VER = CommonUtil.ToVersionNumber("2.0.1");
        public static int MAX_SUPPORT_OLD_VER = CommonUtil.ToVersionNumber("2.5.7");
        #endregion

        #region プロジェクトデータバージョン
        public static String PROJECT_DATA_VERSION_STRING = "2.5.7";
        /// <summary>
        /// Static field initialisers run in textual order, so the string above is already set here;
        /// placing this line above it would pass null.
        /// </summary>
        public static int PROJECT_DATA_VERSION_VALUE = CommonUtil.ToVersionNumber(ProjectRegulation.PROJECT_DATA_VERSION_STRING);
        #endregion
    }
}
