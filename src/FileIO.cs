/*
 * Static helpers for the application's file handling: resolving paths and checking existence,
 * testing and appending extensions, decrypting data files into a temporary folder through
 * Encryption, copying and deleting files and directory trees, writing UTF-8 text, and measuring
 * folder sizes and the disk space a file occupies. Most methods catch exceptions and report
 * failure as false, 0 or the unchanged input, so callers must check return values rather than wait
 * for exceptions. DeleteFile and DeleteDirectory clear read-only attributes before deleting, and
 * Copy removes its destination before copying so the copy replaces what was there rather than
 * merging into it. Disk usage comes from kernel32's GetCompressedFileSizeW and GetDiskFreeSpaceW.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace FenlaVex
{
    public static class FileIO
    {
        public enum MaxLenPartsType
        {
            labelMaxLen,
            buttonMaxLen,
            charIndicatorMaxLen
        }

        #region 基本

            /// <summary>
            /// フルパスを返す
            /// </summary>
            /// <param name="path">パス</param>
            public static string GetFullPath(string path)
            {
                // Blank or null input yields an empty string; if Path.GetFullPath throws, for
                // example on invalid path characters, the input is returned unchanged instead of a
                // full path.
                if (StringEx.IsNullOrWhiteSpace(path))
                {
                    return "";
                }
                try
                {
                    return Path.GetFullPath(path);
                }
                catch
                {
                    return path;
                }
            }

            /// <summary>
            /// ファイルが存在するかどうか
            /// </summary>
            public static bool CheckFileExists(string fileName)
            {
                if (fileName == null)
                {
                    return false;
                }
                if (!File.Exists(fileName))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// フォルダが存在するかどうか
            /// </summary>
            public static bool CheckFolderExists(string path)
            {
                if (path == null)
                {
                    return false;
                }
                if (!Directory.Exists(path))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// ディレクトリを作成する。無ければ作る。
            /// </summary>
            /// <param name="path">ディレクトリパス</param>
            /// <returns>結果</returns>
            public static bool MakeFolder(string path)
            {
                bool result = true;
                try
                {
                    // A directory that already exists counts as success; false only comes from an
                    // exception thrown while creating it.
                    if (!CheckFolderExists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// 拡張子を取得し、指定された拡張子と一致するかチェックする
            /// (拡張子の大文字小文字は関係ない)
            /// </summary>
            /// <param name="pathName">パス＋ファイル名</param>
            /// <param name="extension">チェックする拡張子</param>
            /// <returns>True:正常 False:異常</returns>
            public static bool CheckFileKind(string pathName, string extension)
            {
                // The file must exist, so a correct extension on a missing file still gives false.
                if (!File.Exists(pathName))
                {
                    //ファイルが無い
                    return false;
                }

                //元の拡張子ではなかった場合
                if (!Path.GetExtension(pathName).Equals(extension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// 拡張子を指定した文字列に変更する
            /// </summary>
            /// <param name="pathName">パス＋ファイル名</param>
            /// <param name="extension">変更したい拡張子</param>
            /// <returns>Path</returns>
            public static string ChangeFileKind(string pathName, string extension)
            {
                //元の拡張子ではなかった場合
                if (!Path.GetExtension(pathName).Equals(extension, StringComparison.CurrentCultureIgnoreCase))
                {
                    //ファイル名に拡張子を付けて返す
                    pathName += extension;
                }

                return pathName;
            }

            /// <summary>
            /// nifdファイルを復号化する
            /// </summary>
            /// <param name="filename">復号化したいファイル</param>
            /// <param name="debugMode">デバッグモードかどうか</param>
            /// <param name="tmpPath">一時フォルダ</param>
            /// <returns>復号化したファイルのパス</returns>
            public static string UnEncryptedFile(string filename,bool debugMode,string tmpPath)
            {
                string ResultPath = "";
                // Outside debug mode the decrypted copy keeps the source's file name but goes into
                // tmpPath; the path is returned whether or not DecryptFile succeeded, so a caller
                // may get a path to a file that was never written.
                if (debugMode == false)
                {
                    ResultPath = Path.Combine(tmpPath, Path.GetFileName(filename));
                    Encryption.DecryptFile(filename, ResultPath, Encryption.KEY);
                } else
                {
                    // In debug mode the input is taken to be plaintext already and is used in
                    // place.
                    ResultPath = filename;
                }

                return ResultPath;
            }

            /// <summary>
            /// ファイルのコピー(同名の場合は上書き)
            /// </summary>
            /// <param name="sourceFile">元ファイル</param>
            /// <param name="destinationFile">コピー先ファイル</param>
            /// <returns>True:成功 False:失敗</returns>
            public static bool CopyFile(string sourceFile, string destinationFile)
            {
                try
                {
                    // The true argument lets an existing destination be overwritten; a missing
                    // source or destination folder ends in false.
                    File.Copy(sourceFile, destinationFile, true);
                }
                catch
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// アプリケーションのディレクトリを取得する。
            /// </summary>
            /// <returns>アプリケーション実行中のディレクトリ</returns>
            public static string ThisAppDir()
            {
                string[] args = System.Environment.GetCommandLineArgs();
                // The first command-line argument is the executable's path, and its Parent is the
                // folder holding it; DirectoryInfo parses the file path without needing it to be a
                // directory.
                return new DirectoryInfo(args[0]).Parent.FullName;
            }

            /// <summary>
            /// ファイルパスから拡張子を抜いたパスを返す
            /// </summary>
            /// <param name="filePath">ファイルパス</param>
            /// <returns>ファイル名</returns>
            public static string FilePathWithoutExtension(string filePath)
            {
                // GetParent returns null for a root path such as "C:\", and the exception that
                // follows is not caught here.
                string dir = System.IO.Directory.GetParent(filePath).FullName;
                if (dir != "")
                {
                    // The folder and the name are joined with '/', so "C:\data\a.txt" becomes
                    // "C:\data/a".
                    dir = dir + "/";
                }

                return (dir + Path.GetFileNameWithoutExtension(filePath));
            }

            /// <summary>
            /// パスより、ファイルオブジェクトかフォルダオブジェクトを判定した上でコピーする。
            /// </summary>
            public static bool Copy(string srcPath, string destPath)
            {
                bool bResult;
                // File.GetAttributes throws on a missing srcPath, and nothing here catches it.
                if ((File.GetAttributes(srcPath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // The old destination is removed first so the copied tree replaces it instead
                    // of mixing with old files; a failed delete, such as for a destination that
                    // does not exist, is ignored.
                    DeleteDirectory(destPath);
                    bResult = CopyDirectory(srcPath, destPath);
                }
                else
                {
                    DeleteFile(destPath);
                    bResult = CopyOneFile(srcPath, destPath);
                }

                return bResult;
            }

            /// <summary>
            /// ディレクトリのコピー作成。
            /// サブディレクトリと、含まれているファイルも同様にコピーする。
            /// </summary>
            /// <param name="sourceDirName">コピー対象のディレクトリ</param>
            /// <param name="destDirName">コピー先のディレクトリ</param>
            public static bool CopyDirectory(string sourceDirName, string destDirName)
            {
                bool bResult = false;

                try
                {

                    // The true argument overwrites files that already exist in destDirName.
                    FileSystem.CopyDirectory(sourceDirName, destDirName, true);

                    bResult = true;
                }
                catch (Exception ex)
                {
                }
                return bResult;
            }

            /// <summary>
            /// ファイルのコピー。
            /// </summary>
            /// <param name="sourceFileName">コピー対象のファイル</param>
            /// <param name="destFileName">コピー先のファイル</param>
            public static bool CopyOneFile(string sourceFileName, string destFileName)
            {
                bool bResult = false;

                try
                {

                    // AllDialogs shows the Windows progress and error dialogs; with
                    // UICancelOption.DoNothing a user cancel throws nothing, so a cancelled copy
                    // still returns true.
                    FileSystem.CopyFile(sourceFileName, destFileName, UIOption.AllDialogs, UICancelOption.DoNothing);

                    bResult = true;
                }
                catch (Exception ex)
                {
                }
                return bResult;
            }

            /// <summary>
            /// ファイルのコピー 常に処理を継続する
            /// </summary>
            /// <param name="sourceFileName">コピー対象のファイル</param>
            /// <param name="destFileName">コピー先のファイル</param>
            /// <returns>結果</returns>
            public static bool SilentCopyFile(string sourceFileName, string destFileName)
            {
                bool bResult = false;

                try
                {
                    // Copies with overwrite and no dialogs; any failure only yields false.
                    FileSystem.CopyFile(sourceFileName, destFileName, true);
                    bResult = true;
                }
                catch (Exception ex)
                {
                }

                return bResult;
            }

            /// <summary>
            /// ファイルを削除する。
            /// </summary>
            /// <param name="stFilePath">削除対象のファイルパス。</param>
            public static bool DeleteFile(string stFilePath)
            {
                bool bResult = false;
                try
                {

                    FileInfo fileInfo = new FileInfo(stFilePath);

                    // A file that does not exist counts as deleted and gives true.
                    if (fileInfo.Exists)
                    {
                        //  読み取り専用属性を解除する
                        if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            // Setting Normal clears ReadOnly, which would otherwise make the
                            // delete throw on Windows, but it clears every other attribute as
                            // well.
                            fileInfo.Attributes = FileAttributes.Normal;
                        }
                        //  ファイルを削除する
                        fileInfo.Delete();
                    }

                    bResult = true;
                }
                catch (Exception ex)
                {
                }
                return bResult;
            }

            /// <summary>
            /// ディレクトリと、以下に存在するサブディレクトリ、ファイルを削除する。
            /// </summary>
            public static bool DeleteDirectory(string dir, bool isThisDir = true)
            {
                bool bResult = false;

                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dir);

                    // With isThisDir true the directory itself is removed; with false only its
                    // contents go and the now-empty directory stays. A missing directory makes the
                    // calls below throw, so it returns false, unlike DeleteFile.
                    if (isThisDir)
                    {
                        //  まず再帰的に、読み取り専用属性を解除
                        RemoveReadonlyAttr(dirInfo);

                        //  指定したディレクトリを削除
                        dirInfo.Delete(true);
                    }
                    else
                    {
                        //  指定したディレクトリに存在するものを吹き飛ばす
                        if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            dirInfo.Attributes = FileAttributes.Normal;
                        }

                        foreach (FileInfo fileInfo in dirInfo.GetFiles())
                        {
                            //  個々のファイルの 読み取り属性を解除
                            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                fileInfo.Attributes = FileAttributes.Normal;
                            }

                            //  個々のファイルを削除
                            fileInfo.Delete();
                        }

                        // Each subdirectory is removed whole by a recursive call with the default
                        // isThisDir, which clears its read-only attributes first; that call's
                        // result is not checked.
                        foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
                        {
                            //  再帰的にファイルとディレクトリを削除。
                            DeleteDirectory(subDirInfo.FullName);
                        }
                    }

                    bResult = true;
                }
                catch (Exception ex)
                {
                }

                return bResult;
            }

            /// <summary>
            /// ディレクトリとそのサブディレクトリ、及びファイルに設定された
            /// 読み取り専用属性を解除する
            /// </summary>
            public static void RemoveReadonlyAttr(DirectoryInfo dirInfo)
            {
                // ディレクトリの属性を読み取り専用を解除
                if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    dirInfo.Attributes = FileAttributes.Normal;
                }

                // ディレクトリ内のファイルを一つずつ回し、
                // ファイルの読み取り専用属性を解除
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }

                // ディレクトリ内のディレクトリ一つずつのディレクトリ内のファイルを
                // 回して、ファイルとディレクトリの属性を解除
                foreach (DirectoryInfo childInfo in dirInfo.GetDirectories())
                {
                    // Recurses depth-first so that files in every nested level are cleared before
                    // the top-level Delete(true) runs.
                    RemoveReadonlyAttr(childInfo);
                }
            }

            /// <summary>
            /// 文字列をUTF-8で保存する。
            /// </summary>
            /// <param name="filePath">保存するファイルの名前</param>
            /// <param name="strContent">保存する文字列</param>
            /// <returns>成功したか否か</returns>
            public static bool WriteUTF8_File(string filePath, string strContent)
            {
                bool bResult = false;

                try
                {
                    //  ファイルに出力する
                    using (StreamWriter wr = new StreamWriter(filePath, false, Encoding.UTF8))
                    {
                        // WriteLine adds a line terminator after strContent, so the file always
                        // ends with a newline.
                        wr.WriteLine(strContent);
                    }

                    bResult = true;
                }
                catch (Exception ex)
                {
                }

                return bResult;
            }

            /// <summary>
            /// Directory.SetCurrentDirectoryで、
            /// アプリケーションのディレクトリに移動する。
            /// </summary>
            public static void SetCurrentDirInApplicationDir()
            {
                //  Directory.SetCurrentDirectoryで、アプリケーションのフォルダに移る。

                System.IO.Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);
            }

            /// <summary>
            /// ファイル、ディレクトリを削除する。
            /// </summary>
            /// <param name="filename">ファイル、またはディレクトリのパス</param>
            /// <returns>成功したか否か</returns>
            public static bool DeleteFileOrDirectory(string filename)
            {
                bool result = true;

                try
                {
                    // ファイルが存在しない場合
                    if ((!Directory.Exists(filename)) && (!File.Exists(filename)))
                    {
                        return result;
                    }

                    // ディレクトリとして存在する場合
                    if ((File.GetAttributes(filename) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // ディレクトリ内を含めて削除
                        Directory.Delete(filename, true);
                    }
                    else
                    {
                        // ファイルを削除
                        File.Delete(filename);
                    }
                }
                catch
                {
                    result = false;
                }

                return result;
            }

            /// <summary>
            /// 指定されたディレクトリのサイズを算出する。
            /// </summary>
            /// <param name="d">ディレクトリの情報</param>
            /// <returns>ディレクトリのサイズ </returns>
            public static long DirectorySize(DirectoryInfo d)
            {
                long size = 0;

                // Sums the logical file lengths, not clusters on disk. Each recursive call has its
                // own catch, so a subfolder that cannot be read adds 0 for its subtree only, while
                // a failure at this level makes the whole call return 0.
                try
                {
                    // 任意のディレクトリなファイルとディレクトリを再帰的に走査
                    foreach (FileInfo info in d.GetFiles())
                    {
                        size += info.Length;
                    }

                    foreach (DirectoryInfo info in d.GetDirectories())
                    {
                        size += DirectorySize(info);
                    }

                    return size;
                }
                catch
                {
                    return 0;
                }
            }
        #endregion

        #region コンソールコマンド

            /// <summary>
            /// Returns the space a file takes on disk: the compressed or sparse size from
            /// GetCompressedFileSizeW, rounded up to a whole cluster. With bOnTarget false no disk
            /// is queried and the caller's clusterSize is used as given; with true, clusterSize is
            /// recomputed from rootPath. A missing file, a failed API call or any exception gives
            /// 0.
            /// </summary>
            public static long GetFileSizeOnDisk(string rootPath, string file, uint clusterSize, bool bOnTarget = false)
            {
                try
                {

                    FileInfo info = new FileInfo(file);
                    if (!info.Exists) return 0;

                    uint sectorsPerCluster;
                    uint bytesPerSector;
                    uint numberOfFreeClusters;
                    uint totalNumberOfClusters;

                    if (!bOnTarget)
                    {
                        // In this branch rootPath is replaced with the file's drive root, and
                        // clusterSize keeps the caller's value.
                        rootPath = info.Directory.Root.FullName;
                    }
                    else
                    {
                        if (GetDiskFreeSpaceW(rootPath, out sectorsPerCluster, out bytesPerSector,
                                            out numberOfFreeClusters, out totalNumberOfClusters) == 0)
                        {
                            // GetDiskFreeSpaceW returns 0 on failure, for example when rootPath is
                            // not a drive root.
                            return 0;
                        }

                        // Cluster size is sectors per cluster times bytes per sector, for instance
                        // 8 × 512 = 4096.
                        clusterSize = sectorsPerCluster * bytesPerSector;
                    }

                    uint fileSizeHigh;
                    uint fileSizeLow;
                    fileSizeLow = GetCompressedFileSizeW(file, out fileSizeHigh);
                    // 0xFFFFFFFF with an error set means the call failed (INVALID_FILE_SIZE)
                    if (fileSizeLow == 0xFFFFFFFF && Marshal.GetLastWin32Error() != 0) return 0;

                    // The API returns the size in two 32-bit halves, with the high half as an out
                    // parameter; shifting it left by 32 and OR-ing in the low half rebuilds the
                    // 64-bit byte count.
                    ulong realFileSize = ((ulong)fileSizeHigh << 32 | fileSizeLow);
                    // Rounds up to a multiple of clusterSize: 5000 bytes with 4096-byte clusters
                    // gives (5000 + 4095) / 4096 = 2 clusters, or 8192; 0 bytes gives 0. A
                    // clusterSize of 0 throws DivideByZeroException, which the catch turns into 0.
                    return ((long)realFileSize + clusterSize - 1) / clusterSize * clusterSize;

                }
                catch
                {
                    return 0;
                }
            }

            /// <summary>
            /// ファイルのディスク上のサイズを取得する
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.U4)]
            private static extern uint GetCompressedFileSizeW(
                [In][MarshalAs(UnmanagedType.LPWStr)] string lpFileName,
                [Out][MarshalAs(UnmanagedType.U4)] out uint lpFileSizeHigh
            );

            /// <summary>
            /// ディスクの空き容量を取得する
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern int GetDiskFreeSpaceW([In][MarshalAs(UnmanagedType.LPWStr)] string lpRootPathName,
            out uint lpSectorsPerCluster, out uint lpBytesPerSector,
            out uint lpNumberOfFreeClusters, out uint lpTotalNumberOfClusters);
        #endregion
    }
}
