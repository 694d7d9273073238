/*
 * Restricts where the process loads native DLLs from. It then adds the assembly's own folder, plus
 * an x86 or x64 subfolder that matches the process bitness. The switch method has to run before
 * the native DLLs load, because search paths only affect later loads.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenlaVex
{
    public class Platform設定
    {
        /// <summary>
        /// With this flag, the search covers the application folder, System32 and any folders added
        /// with AddDllDirectory, and leaves out the current directory and PATH.
        /// </summary>
        const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;     // C:\Windows\system32とクライアント環境の\System32\downlevel
        const uint LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100;     // プログラムを起動したEXEの格納パス

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetDllDirectory(int nBufferLength, StringBuilder lpPathName);

        // DLL検索パスを変更する / NativeMethods
        [DllImport("Kernel32.dll", EntryPoint = "SetDllDirectory")]
        private static extern bool SetDllDirectory(string lpPathName);

        // LoadLibrary 内の DLL 検索の動作を制御する標準の検索パスを制御するか、処理は常に LOAD_WITH_ALTERED_SEARCH_PATH フラグからの相対パスに基づきます。
        // https://docs.microsoft.com/ja-jp/windows/win32/api/libloaderapi/nf-libloaderapi-setdefaultdlldirectories
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDefaultDllDirectories(uint directoryFlags);

        // アプリケーションのプロセスの検索パスに、ディレクトリを追加します。
        // https://docs.microsoft.com/ja-jp/windows/win32/api/libloaderapi/nf-libloaderapi-adddlldirectory
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int AddDllDirectory(string NewDirectory);

        // getDllDirectory
        private static string GetDllDirectoryEx()
        {
            // Returns the directory set with SetDllDirectory, or an empty string when none is set.
            StringBuilder result = new StringBuilder(10240);
            GetDllDirectory(10240, result);
            return result.ToString();
        }
        public static void x86_or_x64でDllフォルダ切り替え()
        {
            // AddDllDirectoryでパス追加ができるように設定
            SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);        // C:\Windows\system32とクライアント環境の\System32\downlevel
            // The folder of this assembly, not the working directory, which anyone may have set
            // and whose DLLs must not be searched.
            string installFolder = System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName;

            // インストールフォルダ(本体ファイル(アセンブリ)が置いてあるフォルダ)
            AddDllDirectory(installFolder);
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so a 32-bit process on a
            // 64-bit system still gets the x86 folder.
            if (System.IntPtr.Size == 4)
            {
                System.Console.WriteLine("32ビットで動作しています");
                // The cookies returned by AddDllDirectory are discarded, so these folders stay in
                // the search path for the life of the process.
                AddDllDirectory(installFolder + "\\x86");
            }
            else if (System.IntPtr.Size == 8)
            {
                System.Console.WriteLine("64ビットで動作しています");
                AddDllDirectory(installFolder + "\\x64");
            }
        }
    }
}
