/*
 * xUnit tests for FenlaVex file handling. They cover file encryption and FileIO.UnEncryptedFile,
 * and project archives written by CommonUtil.CompressProject and unpacked by Decompress and
 * DecompressDownLoad. They also test the compression codec, relative and absolute path conversion,
 * folder copy, size and delete, and size-on-disk rounding. Each class takes a fresh folder from
 * Temp.NewFolder in a field initializer, and xUnit builds a new instance per test, so every test
 * works in its own folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FenlaVex;
using Xunit;

namespace FenlaVex.Tests
{
    // ファイル暗号化
    public class EncryptionTests
    {
        private readonly string dir = Temp.NewFolder();

        [Fact]
        public void EncryptedFileDecryptsToTheOriginal()
        {
            string plain = Path.Combine(dir, "plain.txt");
            string enc = Path.Combine(dir, "enc.bin");
            string dec = Path.Combine(dir, "dec.txt");
            File.WriteAllText(plain, "設定データ,123\r\n");

            // A round trip with Encryption.KEY must reproduce the exact bytes, and the encrypted
            // file must differ from the plain one.
            Assert.True(Encryption.EncryptFile(plain, enc, Encryption.KEY));
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(enc));
            Assert.True(Encryption.DecryptFile(enc, dec, Encryption.KEY));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(dec));
            // 誤ったパスワードで失敗しても、ファイルは開いたまま残らず正しいパスワードでやり直せる
            Assert.False(Encryption.DecryptFile(enc, dec, "wrong"));
            Assert.True(Encryption.DecryptFile(enc, dec, Encryption.KEY));

            string tmp = Temp.NewFolder();
            // With false, the encrypted file is decrypted into the given folder under its own
            // name. With true, the call is expected to return the input path untouched.
            string unEncrypted = FileIO.UnEncryptedFile(enc, false, tmp);
            Assert.Equal(Path.Combine(tmp, "enc.bin"), unEncrypted);
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(unEncrypted));
            Assert.Equal(enc, FileIO.UnEncryptedFile(enc, true, tmp));
        }

        [Fact]
        public void MissingInputOrOutputFolderFails()
        {
            string plain = Path.Combine(dir, "plain.txt");
            File.WriteAllText(plain, "x");
            // A missing input file or a missing output folder must give false rather than an
            // exception, for both directions.
            Assert.False(Encryption.EncryptFile(Path.Combine(dir, "none"), Path.Combine(dir, "o"), Encryption.KEY));
            Assert.False(Encryption.EncryptFile(plain, Path.Combine(dir, "no", "o"), Encryption.KEY));
            Assert.False(Encryption.DecryptFile(Path.Combine(dir, "none"), Path.Combine(dir, "o"), Encryption.KEY));
            Assert.False(Encryption.DecryptFile(plain, Path.Combine(dir, "no", "o"), Encryption.KEY));
            // 暗号化されていないデータは復号できない
            Assert.False(Encryption.DecryptFile(plain, Path.Combine(dir, "o"), Encryption.KEY));
        }
    }

    // プロジェクトアーカイブ
    public class ProjectArchiveTests
    {
        private readonly string dir = Temp.NewFolder();

        private string MakeProject()
        {
            string project = Path.Combine(dir, "project");
            Directory.CreateDirectory(Path.Combine(project, "img", "sub"));
            File.WriteAllText(Path.Combine(project, "project.ISproj"), "<project/>");
            // 300000 bytes from a fixed seed are reproducible and barely compressible. The empty
            // file two folders deep covers empty entries and nested folders.
            var bytes = new byte[300000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(project, "img", "a.bmp"), bytes);
            File.WriteAllBytes(Path.Combine(project, "img", "sub", "empty.dat"), new byte[0]);
            return project;
        }

        private static void AssertSameTree(string expected, string actual)
        {
            // The sorted relative file lists are compared first, so a missing or extra file fails
            // before any byte comparison.
            string[] files = FileUtl.GetRelativeFiles(expected).OrderBy(f => f).ToArray();
            Assert.Equal(files, FileUtl.GetRelativeFiles(actual).OrderBy(f => f).ToArray());
            foreach (string f in files)
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(expected, f)), File.ReadAllBytes(Path.Combine(actual, f)));
            }
        }

        [Fact]
        public void CompressedProjectIsRestoredByteForByte()
        {
            string project = MakeProject();
            // The test does not create the out folder, so CompressProject is expected to make it
            // and return the archive path.
            string archive = Path.Combine(dir, "out", "p.ipp");
            // フォルダ名の末尾に区切りがなければ格納名は区切りで始まる
            Assert.Equal(archive, CommonUtil.CompressProject(archive, project));
            Assert.True(CommonUtil.Decompress(archive, Path.Combine(dir, "x1"), "test"));
            AssertSameTree(project, Path.Combine(dir, "x1"));
            // Both unpackers must restore the same tree from an archive whose entry names start
            // with a separator.
            Assert.True(CommonUtil.DecompressDownLoad(archive, Path.Combine(dir, "x3"), "test"));
            AssertSameTree(project, Path.Combine(dir, "x3"));

            // 末尾に区切りがあれば相対名で格納される
            string download = Path.Combine(dir, "d.ipp");
            Assert.Equal(download, CommonUtil.CompressProject(download, project + Path.DirectorySeparatorChar));
            Assert.True(CommonUtil.DecompressDownLoad(download, Path.Combine(dir, "x2"), "test"));
            AssertSameTree(project, Path.Combine(dir, "x2"));
        }

        [Fact]
        public void EntryPointingOutsideTheTargetIsRefused()
        {
            string archive = Path.Combine(dir, "evil.ipp");
            // Builds a one-entry archive by hand. Header integers come first, then at offset 0x20
            // an entry name starting with /../ that, joined to the target folder, points at that
            // folder's parent, followed by the sizes and the gzip data.
            using (var bw = new BinaryWriter(File.Create(archive)))
            {
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        gz.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    }
                    data = ms.ToArray();
                }
                bw.Write(0x70697A67);
                bw.Write(0x100);
                bw.Write(1);
                bw.Seek(0x20, SeekOrigin.Begin);
                // BinaryWriter.Write(string) writes a length prefix before the characters.
                bw.Write("/../evil.txt");
                bw.Write(3);
                bw.Write(data.Length);
                bw.Write(data);
            }
            string target = Path.Combine(dir, "target");
            Assert.False(CommonUtil.Decompress(archive, target, "test"));
            Assert.False(CommonUtil.DecompressDownLoad(archive, target, "test"));
            // Nothing may appear in the target's parent, which is where the entry name would have
            // led.
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        }
    }

    // データ圧縮(FontCreateコーデック)
    public class CodecTests
    {
        [Fact]
        public void CompressedDataDecodesToTheOriginal()
        {
            // 12 bytes repeated 500 times make 6000 highly repetitive bytes, so the packed form
            // must be smaller.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("ABCDEFGH0123", 500)));
            byte[] packed = CommonUtil.GetCompressData(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CommonUtil.DecodeCompressData(packed));

            // Only the first 1200 bytes are packed, and decoding must return exactly those.
            byte[] head = CommonUtil.MakeCompressData(data, 1200);
            Assert.True(head.Length < 1200);
            Assert.Equal(data.Take(1200).ToArray(), CommonUtil.DecodeCompressData(head));
        }

        [Fact]
        public void MakeCompressDataFallsBackToACopyOrFails()
        {
            var noise = new byte[1000];
            new Random(2).NextBytes(noise);
            // Random bytes do not shrink, so the result is expected to be a plain copy of the
            // first 900 bytes. Asking for 1001 of 1000 bytes gives null, and so does decoding two
            // bytes that form no packed block.
            Assert.Equal(noise.Take(900).ToArray(), CommonUtil.MakeCompressData(noise, 900));
            Assert.Null(CommonUtil.MakeCompressData(noise, 1001));
            Assert.Null(CommonUtil.DecodeCompressData(new byte[] { 1, 2 }));
        }
    }

    // ファイルとパス
    public class FilesAndPathsTests
    {
        private readonly string dir = Temp.NewFolder();

        [Fact]
        public void PathsAreMadeRelativeToAReferenceAndBack()
        {
            string project = Path.Combine(dir, "proj");
            string inside = Path.Combine(project, "img", "a.png");
            string outside = Path.Combine(dir, "lib", "b.png");

            // A target inside the reference gets the form ${PROJ}\.\rest, one outside climbs with
            // one ..\ per level, and AbsolutePath must reverse both.
            string rel = FileUtl.RelativePath(inside, project, "PROJ");
            Assert.Equal("${PROJ}\\.\\img\\a.png", rel);
            Assert.Equal(inside, FileUtl.AbsolutePath(rel, project, "PROJ"));
            rel = FileUtl.RelativePath(outside, Path.Combine(project, "img"), "PROJ");
            Assert.Equal("${PROJ}\\..\\..\\lib\\b.png", rel);
            Assert.Equal(outside, FileUtl.AbsolutePath(rel, Path.Combine(project, "img"), "PROJ"));

            // 別の参照名や見出しのないパスはそのまま
            Assert.Equal(rel, FileUtl.AbsolutePath(rel, project, "OTHER"));
            // Untagged input comes back trimmed, and a whitespace-only path gives an empty string
            // from GetFullPath.
            Assert.Equal("plain.png", FileUtl.AbsolutePath(" plain.png ", project, "PROJ"));
            Assert.Equal("", FileIO.GetFullPath("  "));
        }

        [Fact]
        public void FoldersAndFilesAreCopiedMeasuredAndDeleted()
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllBytes(Path.Combine(src, "a.bin"), new byte[100]);
            File.WriteAllBytes(Path.Combine(src, "sub", "b.bin"), new byte[23]);

            string copy = Path.Combine(dir, "copy");
            Directory.CreateDirectory(copy);
            File.WriteAllText(Path.Combine(copy, "stale.txt"), "x");
            // Copying a folder replaces the destination's contents, so the stale file must be gone
            // afterwards.
            Assert.True(FileIO.Copy(src, copy));
            Assert.False(File.Exists(Path.Combine(copy, "stale.txt")));
            // 100 + 23 bytes, because the size includes files in subfolders.
            Assert.Equal(123, FileIO.DirectorySize(new DirectoryInfo(copy)));
            Assert.True(FileIO.Copy(Path.Combine(src, "a.bin"), Path.Combine(dir, "a2.bin")));
            Assert.Equal(100, new FileInfo(Path.Combine(dir, "a2.bin")).Length);

            // A read-only file inside a read-only folder must not stop DeleteDirectory, and the
            // missing folder then measures 0.
            CommonUtil.ChangeFileReadOnlyAttribute(Path.Combine(copy, "sub", "b.bin"), true);
            new DirectoryInfo(Path.Combine(copy, "sub")).Attributes |= FileAttributes.ReadOnly;
            Assert.True(new FileInfo(Path.Combine(copy, "sub", "b.bin")).IsReadOnly);
            Assert.True(FileIO.DeleteDirectory(copy));
            Assert.False(Directory.Exists(copy));
            Assert.Equal(0, FileIO.DirectorySize(new DirectoryInfo(copy)));
        }

        [Fact]
        public void SizeOnDiskIsRoundedUpToTheCluster()
        {
            string file = Path.Combine(dir, "f.bin");
            File.WriteAllBytes(file, new byte[5001]);
            // 5001 bytes with 1000-byte clusters round up to 6 clusters, which is 6000 bytes.
            Assert.Equal(6000, FileIO.GetFileSizeOnDisk(dir, file, 1000));
            // With the extra flag the given 1000 is not what rounds the size, so the test only
            // checks for a multiple of 512 that is at least the file length. A missing file gives
            // 0.
            long onTarget = FileIO.GetFileSizeOnDisk(dir, file, 1000, true);
            Assert.True(onTarget >= 5001 && onTarget % 512 == 0, onTarget.ToString());
            Assert.Equal(0, FileIO.GetFileSizeOnDisk(dir, Path.Combine(dir, "none"), 1000));
        }
    }
}
