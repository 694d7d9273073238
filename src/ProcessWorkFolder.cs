/*
 * One shared instance holds the current process's work folder path, which is the base folder
 * joined with the process ID. FullPath stays null until InitWorkfolder runs.
 */
using System.IO;

namespace FenlaVex
{
    /// <summary>
    /// 起動中のプロセス専用の作業フォルダ(作業フォルダの基準フォルダ＼プロセスID)
    /// フォルダの作成はIniData.CheckPathで行う
    /// </summary>
    public class ProcessWorkFolder
    {
        public static ProcessWorkFolder So { get; } = new ProcessWorkFolder();

        public string FullPath { get; private set; }

        public void InitWorkfolder(string baseFolder)
        {
            FullPath = Path.Combine(baseFolder, Platform.CurrentProcessId.ToString());
        }
    }
}
