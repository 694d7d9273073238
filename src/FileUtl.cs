/*
 * Path and file-system helpers that accept either '/' or '\' as separator and never throw for most
 * input. Name and extension getters strip trailing separators first through TrimDirMark, the
 * Normalize methods convert to one separator style, and the listing, existence, create and remove
 * wrappers turn exceptions into empty arrays, false or silent no-ops. Removal clears read-only
 * attributes recursively before deleting. Absolute and relative conversion goes through Shlwapi
 * and returns the input unchanged when that reports failure; the overloads taking referenceName
 * add or expect a "${name}\" prefix so a stored path can later be resolved against a base folder
 * again.
 */
using System.IO;

namespace FenlaVex
{
    public class FileUtl
    {
        public static string FileNameExt(string path)
        {
            // Trailing separators are trimmed first, so "C:\tools\" yields "tools" rather than an
            // empty string; a null path throws here.
            return Path.GetFileName(TrimDirMark(path));
        }

        public static string FileName(string path)
        {
            return Path.GetFileNameWithoutExtension(TrimDirMark(path));
        }

        public static string FileExt(string path)
        {
            try
            {
                var ext = Path.GetExtension(TrimDirMark(path));
                // An empty or whitespace extension, and any exception such as from a null path,
                // both give an empty string.
                if (!string.IsNullOrWhiteSpace(ext))
                {
                    return ext;
                }
            }
            catch { }
            return "";
        }

        public static string ParentDir(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // A root such as "C:\" has no parent, so GetParent returns null; the exception
                    // that follows is caught and gives an empty string.
                    return Directory.GetParent(path).FullName;
                }
            }
            catch { }
            return "";
        }

        public static string TrimDirMark(string path)
        {
            // A lone "/" is kept so that the Unix root does not become an empty string; every
            // other path loses all trailing '/' and '\' characters, so "a//" becomes "a".
            if(path=="/")
            {
                return path;
            }
            return path.TrimEnd(dirMark);
        }

        public static string ToWinDirMark(string path)
        {
            if (path == null)
            {
                return "";
            }
            return path.Replace('/', '\\');
        }

        public static string ToNormalDirMark(string path)
        {
            if (path == null)
            {
                return "";
            }
            return path.Replace('\\', '/');
        }

        public static string NormalizeDir(string path)
        {
            path = ToNormalDirMark(path);
            // Converts to '/' and guarantees exactly one added trailing '/' when none is present:
            // "C:\a\b" becomes "C:/a/b/", and null becomes "/".
            if (!path.EndsWith("/"))
            {
                path = path + "/";
            }
            return path;
        }

        public static string NormalizeWinDir(string path)
        {
            path = ToWinDirMark(path);
            if (!path.EndsWith("\\"))
            {
                path = path + "\\";
            }
            return path;
        }

        public static string NormalizePath(string path)
        {
            path = ToNormalDirMark(path);
            path = path.TrimEnd(dirMark);
            return path;
        }

        public static string NormalizeWinPath(string path)
        {
            path = ToWinDirMark(path);
            // Both separator kinds are trimmed, though after ToWinDirMark only '\' can remain:
            // "C:/a/b/" becomes "C:\a\b".
            path = path.TrimEnd(dirMark);
            return path;
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            try
            {
                return Directory.GetFiles(path, searchPattern);
            }
            catch
            {
                return new string[] { };
            }
        }

        public static string[] GetAllFiles(string dir)
        {
            try
            {
                return Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            }
            catch
            {
                return new string[] { };
            }
        }

        public static string[] GetRelativeFiles(string dir)
        {
            try
            {
                var paths = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                // Directory.GetFiles returns paths that start with dir as given, so cutting dir
                // plus one separator leaves the relative part: with dir "C:\data",
                // "C:\data\sub\a.txt" loses 8 characters and becomes "sub/a.txt".
                int trimlen = dir.Length;
                if (!dir.EndsWith("/") && !dir.EndsWith("\\"))
                {
                    trimlen++;
                }
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i] = paths[i].Substring(trimlen).Replace('\\', '/');
                }
                return paths;
            }
            catch
            {
                return new string[] { };
            }
        }

        public static string[] SubDirs(string path)
        {
            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
            }
            catch
            {
                dirs = new string[] { };
            }
            for (int i = 0; i < dirs.Length; i++)
            {
                // Each subdirectory is returned with '/' separators and a trailing '/'; a failed
                // listing gives an empty array.
                dirs[i] = NormalizeDir(dirs[i]);
            }
            return dirs;
        }

        public static string[] GetSubDirs(string dir)
        {
            try
            {
                return Directory.GetDirectories(dir, "*", SearchOption.AllDirectories);
            }
            catch
            {
                return new string[] { };
            }
        }
        public static bool FileExists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        public static bool DirExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        public static void CreateDir(string path)
        {
            try
            {
                if (!DirExists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch
            {
            }
        }

        public static void CreateParentDir(string path)
        {
            try
            {
                // For a root or blank path ParentDir gives "", and creating "" throws and is
                // swallowed, so nothing is created.
                CreateDir(ParentDir(path));
            }
            catch
            {
            }
        }

        public static void RemoveDir(string dir)
        {
            try
            {
                if(DirExists(dir))
                {
                    RemoveDirReadonlyAttribute(dir);
                    Directory.Delete(dir, true);
                }
            }
            catch
            {
            }
        }

        public static void RemoveFile(string filePath)
        {
            try
            {
                if(FileExists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes a directory tree or a single file, clearing read-only attributes first; a
        /// missing path is a no-op.
        /// </summary>
        public static void Remove(string path)
        {
            try
            {
                if (DirExists(path))
                {
                    RemoveDirReadonlyAttribute(path);
                    Directory.Delete(path, true);
                    return;
                }
                else if (!FileExists(path))
                {
                    // A path that is neither a directory nor a file ends here. A file skips both
                    // branches and falls through to the delete below; an exception in the
                    // directory branch also leads there, and that attempt's failure is swallowed
                    // too.
                    return;
                }
            }
            catch
            {
            }

            try
            {
                //  読み取り専用属性を解除してから（例外を避けるため）
                RemoveFileReadonlyAttribute(path);
                //  ファイルを削除する
                File.Delete(path);
            }
            catch
            {
            }
        }

        //  ディレクトリとその以下に存在するサブディレクトリ、及びファイルに設定された
        //  読み取り専用属性を解除する
        public static void RemoveDirReadonlyAttribute(string dir)
        {
            try
            {
                // Errors are swallowed at every level, so an entry that cannot be changed is
                // skipped and the delete that follows reports its own failure.
                RemoveDirReadonlyAttribute(new DirectoryInfo(dir));
            }
            catch
            {
            }
        }

        //  ディレクトリとその以下に存在するサブディレクトリ、及びファイルに設定された
        //  読み取り専用属性を解除する
        public static void RemoveDirReadonlyAttribute(DirectoryInfo dirInfo)
        {
            try
            {
                //  ディレクトリの属性を読み取り専用を解除
                if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    dirInfo.Attributes = FileAttributes.Normal;
                }

                //  ディレクトリ内のファイルを一つずつ回し、
                //  ファイルの読み取り専用属性を解除
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        fileInfo.Attributes = FileAttributes.Normal;
                    }
                }

                //  ディレクトリ内のディレクトリ一つずつのディレクトリ内のファイルを
                //  回して、ファイルとディレクトリの属性を解除
                foreach (DirectoryInfo childInfo in dirInfo.GetDirectories())
                {
                    RemoveDirReadonlyAttribute(childInfo);
                }
            }catch
            {
            }
        }

        //  ファイルに設定された読み取り専用属性を解除する
        public static void RemoveFileReadonlyAttribute(string path)
        {
            try
            {
                RemoveFileReadonlyAttribute(new FileInfo(path));
            }
            catch
            {
            }
        }

        //  ファイルに設定された読み取り専用属性を解除する
        public static void RemoveFileReadonlyAttribute(FileInfo fileInfo)
        {
            try
            {
                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Normal replaces all attributes, so hidden or archive flags are cleared along
                    // with ReadOnly.
                    fileInfo.Attributes = FileAttributes.Normal;
                }
            }
            catch
            {
            }
        }

        public static bool IsAbsolutePath(string path)
        {
            return System.IO.Path.IsPathRooted(path);
        }

        public static string AbsolutePath(string path, string referencePath)
        {
            string absolutePath;
            // If the Shlwapi conversion reports failure, the path is returned unchanged, so
            // callers cannot tell a failure from a path that needed no change.
            if (!Shlwapi.RelativeToAbsolutePath(referencePath, path, out absolutePath))
            {
                return path;
            }
            return absolutePath;
        }

        public static string AbsolutePath(string path, string referencePath, string referenceName)
        {
            // Only paths starting with "${name}\" are resolved: with referenceName "proj",
            // "${proj}\bin\a.dll" loses its prefix and "bin\a.dll" is resolved against
            // referencePath. Other paths are returned trimmed but otherwise unchanged.
            var refHead = "${" + referenceName + "}" + winDirMark;
            path = path.Trim();
            if (path.IndexOf(refHead) != 0)
            {
                return path;
            }
            return AbsolutePath(path.Remove(0, refHead.Length), referencePath);
        }


        public static string RelativePath(string path, string referencePath)
        {
            string relativePath;
            if (!Shlwapi.AbsoluteToRelativePath(referencePath, path, out relativePath))
            {
                return path;
            }
            return relativePath;
        }


        /// <summary>
        /// Inverse of the three-argument AbsolutePath: a path that converts to a relative one gets
        /// the "${name}\" prefix, so the stored value resolves again against the same
        /// referencePath.
        /// </summary>
        public static string RelativePath(string path, string referencePath, string referenceName)
        {
            string relativePath = RelativePath(path, referencePath);
            // An unchanged result means either the conversion failed or it produced the same text,
            // and in both cases no prefix is added.
            if (relativePath == path)
            {
                return path;
            }
            return "${" + referenceName + "}" + winDirMark + relativePath;
        }

        public static void FileCopy(string sourceFile, string destinationFile)
        {
            // Overwrites the destination; unlike most helpers here, failures reach the caller as
            // exceptions.
            File.Copy(sourceFile, destinationFile, true);
        }

        public static void FileCopyToDir(string sourceFile, string destinationDir)
        {
            // The destination folder is created first, and the copy keeps the source's file name
            // and extension.
            CreateDir(destinationDir);
            var fileName = FileNameExt(sourceFile);
            FileCopy(sourceFile, Combine(destinationDir, fileName));
        }

        public static bool DirCopyToDirWithUI(string sourceDir, string destinationDir)
        {
            try
            {
                // ThrowException makes a user cancel raise OperationCanceledException, which
                // becomes false; every other error is rethrown to the caller.
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(sourceDir, destinationDir, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
            }
            catch (System.OperationCanceledException)
            {
                return false;
            }
            catch (System.Exception)
            {
                throw;
            }
            return true;
        }

        public static string Combine(string dir, string fileNameExt)
        {
            return System.IO.Path.Combine(dir, fileNameExt);
        }

        /// <summary>
        /// Used as the separator after "${name}" in the reference-path prefix, so stored prefixes
        /// always use '\'.
        /// </summary>
        private const string winDirMark = "\\";

        /// <summary>
        /// Both separator kinds, used when trimming trailing separators in TrimDirMark and the
        /// Normalize methods.
        /// </summary>
        private readonly static char[] dirMark = new char[] { '/', '\\' };
    }
}
