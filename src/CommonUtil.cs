/*
 * Static helpers for a Windows Forms program. They cover version numbers, control lookup, buffer
 * compression through the native FontCreate.dll codec, color text conversion, a folder archive
 * format, combo box filling, sequence names, forgiving parsers, drive listing and serial or LAN
 * settings. CompressProject writes the archive as a header of KEYWORD, VERSION and file count,
 * padded to OFFSET, followed by one entry per file: a relative name, the original size, the
 * compressed size and the gzip bytes. Decompress and DecompressDownLoad read the entries back in
 * that same order and check every target path with IsPathInsideFolder. Most methods catch every
 * exception and return null, false, 0 or a caller default instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace FenlaVex
{
    /// <summary>共通ユーティリティ</summary>
    public class CommonUtil : CommonUtilBase
    {
        // ファイルバッファサイズ
        private const int DECOMPRESS_BUFFER_SIZE = 102400;
        /// <summary>
        /// CompressProject feeds each source file to gzip in chunks of this size (1 MiB); the
        /// extractors write decompressed output in chunks of DECOMPRESS_BUFFER_SIZE (100 KiB).
        /// </summary>
        private const int COMPRESS_READ_SIZE = 1048576;

        /// <summary>圧縮ファイル識別キーワード</summary>
        private const int KEYWORD = 0x70697A67;
        /// <summary>
        /// Written into the archive header; both extractors read this value and discard it.
        /// </summary>
        private const int VERSION = 0x100;
        /// <summary>
        /// The header holds three Int32 values, which take 12 bytes, and the writer then seeks to
        /// this offset, so entries start at byte 32; readers seek to the same offset, so bytes 12
        /// to 31 are never read.
        /// </summary>
        private const int OFFSET = 0x20;

        /// <summary>シリアルNO格納レジストリパス</summary>
        private const string REG_SERIAL_PATH = @"Software\SyvaNor\aaaaaa";

        /// <summary>エンコード作業用バッファサイズ</summary>
        /// <param name="src"></param>
        /// <param name="src_size"></param>
        /// <returns></returns>
        [DllImport("FontCreate.dll")]
        static extern int GetEncoderWorkSize( IntPtr src, int src_size );
        /// <summary>エンコード（圧縮）</summary>
        /// <param name="src"></param>
        /// <param name="src_size"></param>
        /// <param name="dst"></param>
        /// <param name="dst_size"></param>
        /// <returns></returns>
        [DllImport("FontCreate.dll")]
        static extern int CodecEncode( IntPtr src, int src_size, IntPtr dst, int dst_size );
        /// <summary>デコード作業用バッファサイズ</summary>
        /// <param name="src"></param>
        /// <param name="src_size"></param>
        /// <returns></returns>
        [DllImport("FontCreate.dll")]
        static extern int GetDecoderWorkSize( IntPtr src, int src_size );
        /// <summary>デコード（伸張）</summary>
        [DllImport("FontCreate.dll")]
        static extern int CodecDecode( IntPtr src, int src_size, IntPtr work, int work_size );

        #region static methods

        /// <summary>String　バージョンに対して、int バージョン</summary>
        /// <param name="versionString"></param>
        /// <returns></returns>
		public static int ToVersionNumber(string versionString)
		{
			// Split happens before the try, so versionString must not be null; "1.2.3" gives m=1,
			// f=2, b=3, and a missing part stays 0.
			string [] s = versionString.Split(new char[] {'.'});
			int m = 0, f = 0, b = 0;
			// Parsing stops at the first part that fails; earlier parts keep their values and
			// later ones stay 0, so "1.x.3" gives 1,0,0 and an empty string gives 0,0,0.
			try {
				if(1 <= s.Length) {
					m = int.Parse(s[0]);
					if(2 <= s.Length) {
						f = int.Parse(s[1]);
						if(3 <= s.Length) {
							b = int.Parse(s[2]);
						}
					}
				}
			}
			catch {}

			return CommonUtil.TotVersionNumber(m, f, b);
		}
		
        /// <summary>Major,Minor,Buildに対して、int バージョン</summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="build"></param>
        /// <returns></returns>
		public static int TotVersionNumber(int major, int minor, int build)
		{
			// Packs the parts into one comparable int: 1.2.3 becomes 1,002,003. Ordering only
			// holds while minor and build stay below 1000, and a major of 2148 or more overflows
			// int.
			return ((major * 1000000) + (minor * 1000) + build);
		}
		
        /// <summary>Control内のコントロールを検索</summary>
        /// <param name="parentControl">親コントロール</param>
        /// <param name="findName">検索名称</param>
        /// <returns></returns>
		public static Control FindControl(Control parentControl, string findName)
		{
			// Depth-first search: a child's descendants are searched before the child's own Name
			// is compared, so a matching descendant wins over its matching ancestor; names are
			// compared case-sensitively, and any exception (for example a null parent) yields
			// null.
			try {
				foreach(Control c in parentControl.Controls) {
					if(c.HasChildren) {
						Control rcon = CommonUtil.FindControl(c, findName);
						if(rcon != null) {
							return rcon;
						}
					}
                    if (c.Name.Equals(findName))
                    {
						return c;
					}
				}
				return null;
			}
			catch {
				return null;
			}
		}

        /// <summary>データ圧縮</summary>
        /// <param name="bufIn">圧縮対象データ</param>
        /// <returns>圧縮データ(失敗時はnull)</returns>
        public static byte[] GetCompressData(byte[] bufIn)
        {
            try {
                return GetCompressData(bufIn, false);
            } catch {
                return null;
            }
        }

        /// <summary>データ圧縮</summary>
        /// <param name="bufIn">圧縮対象データ</param>
        /// <param name="flg">trueなら圧縮サイズを4byte境界に揃える</param>
        /// <returns>圧縮データ(失敗時はnull)</returns>
        private static byte[] GetCompressData(byte[] bufIn, bool flg)
        {
            try {
                // Both arrays are pinned so the native codec gets stable addresses;
                // GetEncoderWorkSize decides how large the output buffer must be for this input.
                GCHandle srcHandle = GCHandle.Alloc(bufIn, GCHandleType.Pinned);
                int workSize = GetEncoderWorkSize(srcHandle.AddrOfPinnedObject(), bufIn.Length);
                byte[] outBuf = new byte[workSize];
                GCHandle dstHandle = GCHandle.Alloc(outBuf, GCHandleType.Pinned);
                // outSize is the encoded length reported by the codec and is used below to trim
                // outBuf down from workSize.
                int outSize = CodecEncode(srcHandle.AddrOfPinnedObject(), bufIn.Length, dstHandle.AddrOfPinnedObject(), workSize);
                // The handles are freed before the resize, which throws on a negative size.
                srcHandle.Free();
                dstHandle.Free();
                // With flg set, the size is rounded up to a multiple of 4, so 13 becomes 16 and 16
                // stays 16; the extra bytes are whatever outBuf already held past the encoded
                // data, or zeros if the array has to grow.
                if (flg && outSize % 4 != 0) {
                    outSize = outSize / 4 * 4 + 4;
                }
                Array.Resize(ref outBuf, outSize);
                return outBuf;
            } catch {
                return null;
            }
        }

        /// <summary>指定長のデータ圧縮(圧縮で小さくならない場合は元データを返す)</summary>
        /// <param name="bufIn">圧縮対象データ</param>
        /// <param name="len">圧縮対象長</param>
        /// <returns>圧縮データ(失敗時はnull)</returns>
        public static byte[] MakeCompressData(byte[] bufIn, int len)
        {
            // Returns null when bufIn is shorter than len, when the encoder reports no work size,
            // or on an exception; otherwise it returns either the compressed bytes or a raw copy
            // of the first len bytes.
            byte[] outBuf = null;
            try {
                if (bufIn.Length >= len) {
                    GCHandle srcHandle = GCHandle.Alloc(bufIn, GCHandleType.Pinned);
                    int workSize = GetEncoderWorkSize(srcHandle.AddrOfPinnedObject(), len);
                    if (0 < workSize) {
                        outBuf = new byte[workSize];
                        GCHandle dstHandle = GCHandle.Alloc(outBuf, GCHandleType.Pinned);
                        int outSize = CodecEncode(srcHandle.AddrOfPinnedObject(), len, dstHandle.AddrOfPinnedObject(), workSize);
                        dstHandle.Free();
                        // Example: with len 100, an encoded size of 120 or a negative result gives
                        // back the 100 raw bytes, while 100 or less keeps the compressed form; a
                        // result of exactly len bytes can therefore be either form.
                        if (0 > outSize || len < outSize) {
                            // 圧縮失敗または元より大きい場合は元データ
                            outBuf = new byte[len];
                            Array.Copy(bufIn, outBuf, len);
                        } else {
                            Array.Resize(ref outBuf, outSize);
                        }
                    }
                    // The source stays pinned until both encoding and the raw-copy fallback have
                    // finished reading bufIn.
                    srcHandle.Free();
                }
            } catch {
            }
            return outBuf;
        }

        /// <summary>データ伸張</summary>
        /// <param name="bufIn">圧縮データ</param>
        /// <returns>伸張データ(失敗時はnull)</returns>
        public static byte[] DecodeCompressData(byte[] bufIn)
        {
            try {
                return DecodeCompressData(bufIn, false);
            } catch {
                return null;
            }
        }

        /// <summary>データ伸張</summary>
        /// <param name="bufIn">圧縮データ</param>
        /// <param name="flg">trueなら伸張サイズを4byte境界に揃える</param>
        /// <returns>伸張データ(失敗時はnull)</returns>
        private static byte[] DecodeCompressData(byte[] bufIn, bool flg)
        {
            try {
                // GetDecoderWorkSize gives the output capacity and CodecDecode returns the decoded
                // length; when the work size is 0 or less, null is returned and only the source
                // handle needs freeing.
                byte[] outBuf = null;
                GCHandle srcHandle = GCHandle.Alloc(bufIn, GCHandleType.Pinned);
                int workSize = GetDecoderWorkSize(srcHandle.AddrOfPinnedObject(), bufIn.Length);
                if (0 < workSize) {
                    outBuf = new byte[workSize];
                    GCHandle dstHandle = GCHandle.Alloc(outBuf, GCHandleType.Pinned);
                    int outSize = CodecDecode(srcHandle.AddrOfPinnedObject(), bufIn.Length, dstHandle.AddrOfPinnedObject(), workSize);
                    // The handles are freed before the resize, which throws on a negative size.
                    dstHandle.Free();
                    srcHandle.Free();
                    if (flg && outSize % 4 != 0) {
                        outSize = outSize / 4 * 4 + 4;
                    }
                    Array.Resize(ref outBuf, outSize);
                }
                // Free clears the local handle, so this is true only when the decode branch above
                // was skipped; the handle is never freed twice.
                if (srcHandle.IsAllocated) {
                    srcHandle.Free();
                }
                return outBuf;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// String カラー変換
        /// </summary>
        /// <param name="colorStr"></param>
        /// <returns></returns>
		public static Color ConvertStringToColor(string colorStr)
		{
            // Only exactly 7 characters such as "#FF8000" are accepted; '#' becomes "0x" so
            // ColorTranslator.FromHtml reads the digits as one hexadecimal number. Null, any other
            // length, or a parse failure gives Color.Black.
            if (colorStr == null)
			{
                return Color.Black;
			}
            try
            {
                Color tempColor = Color.Black;
                if (colorStr.Length != 7)
                {
                    return tempColor;
                }
                tempColor = ColorTranslator.FromHtml(colorStr.Replace("#", "0x"));
                return tempColor;
            }
            catch 
            {
                return Color.Black;
            }
		}

        /// <summary>
        /// Color カラー変換
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ConvertColorToString(Color color)
        {
            // Returns "" for Color.Empty or on failure. Named colors are written from R, G and B,
            // so Color.Red gives "#FF0000"; other colors pass their Name, the ARGB value in
            // lowercase hex, to ConvertStringToHtmlColor.
            string tempColorString = "";

            try
            {
                if (!color.IsEmpty)
                {
                    //【名前付きカラー】
                    if (color.IsNamedColor)
                    {
                        tempColorString = String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                    }
                    else
                    {
                        tempColorString = ConvertStringToHtmlColor(color.Name);
                    }
                }
            }
            catch
            {
            }

            return tempColorString;
        }

        /// <summary>
        /// String HTML
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ConvertStringToHtmlColor(string str)
        {
            string work = str;

            try
            {
                // An 8-character string is taken as AARRGGBB and the alpha pair is dropped; r, g
                // and b are strings, so X2 does not reformat them and "ff112233" becomes "#112233"
                // in its original case. Other lengths come back unchanged, and null comes back as
                // null.
                if (str.Length == 8)
                {
                    string r = work.Substring(2, 2);
                    string g = work.Substring(4, 2);
                    string b = work.Substring(6, 2);
                    work = String.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);
                }
            }
            catch
            {
            }

            return work;
        }		

        /// <summary>
        /// int型文字を16進文字へ変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
		public static string ConvertIntToHexString(int value)
		{
            try
            {
                // Lowercase hex with no padding: 255 gives "0xff", and negative values use two's
                // complement, so -1 gives "0xffffffff".
                return ("0x" + Convert.ToString(value, 16));
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// 圧縮								
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
		public static string CompressProject(string fileName, string folderPath) {
			// Returns fileName on success and null on any failure; a partly written archive is
			// left on disk in that case.
			FileStream outFs = null;
			BinaryWriter bw = null;
			FileStream inFs = null;
			GZipStream gzip = null;
			try {
				//ファイル名リスト，ファイルサイズ配列作る
				List<string> tmpList = new List<string>();
				// Takes every file under folderPath, including subfolders, in the order
				// Directory.GetFiles returns them; num is the count written into the header.
				string[] fileList = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories);
				for (int i = 0; i < fileList.Length; i++)
				{
					tmpList.Add(fileList[i]);
				}
				int num = tmpList.Count;

				// The output file's folder is passed to FileIO.MakeFolder before the file is
				// created with FileMode.Create, which overwrites any existing archive.
				FileIO.MakeFolder(Path.GetDirectoryName(fileName));

				//ファイルの出力
				outFs = new FileStream(fileName, FileMode.Create);
				bw = new BinaryWriter(outFs);
				bw.Write(KEYWORD);        //キーワード
				bw.Write(VERSION);        //バージョン
				bw.Write(num);      //ファイル数
				bw.Seek(OFFSET, SeekOrigin.Begin);  //ここまでヘッダ：オフセット0x20まで

				byte[] inBuf = new byte[COMPRESS_READ_SIZE];

				for (int i = 0; i < num; i++) {
					inFs = new FileStream(tmpList[i], FileMode.Open, FileAccess.Read);

					// サイズ取得
					int inLength = (int)inFs.Length;
					// Strips the folderPath prefix. With folder "C:\p" and file "C:\p\a\b.txt",
					// the stored name is "\a\b.txt"; with "C:\p\" it is "a\b.txt". BinaryWriter
					// stores it length-prefixed in UTF-8.
					string relativeName = tmpList[i].Remove(0, folderPath.Length);
					//フォルダからの相対パスを保存させる
					bw.Write(relativeName);       //ファイル名
					//デコード時にファイルサイズが分かるようヘッダに書き込む
					bw.Write(inLength);        //原データサイズ

					//圧縮サイズヘッダ位置を記録
					int headerPos = (int)bw.Seek(0, SeekOrigin.Current);
					// A zero placeholder is written at headerPos and patched once the compressed
					// length is known.
					int outSize = 0;
					//圧縮サイズ仮書き込み
					bw.Write(outSize);

					//圧縮
					int dataPos = (int)bw.Seek(0, SeekOrigin.Current);
					// leaveOpen is true so that closing gzip writes its trailer without closing
					// outFs, which the next entry still needs.
					gzip = new GZipStream(outFs, CompressionMode.Compress, true);
					int rSize = inLength;
					while (0 < rSize) {
						// Reads at most COMPRESS_READ_SIZE per pass; inLength counts down the
						// bytes still to copy.
						int read = (rSize < COMPRESS_READ_SIZE) ? rSize : COMPRESS_READ_SIZE;
						read = inFs.Read(inBuf, 0, read);
						gzip.Write(inBuf, 0, read);
						rSize -= read;
					}

					inFs.Close();
					// gzip must be closed before the position is measured, because closing flushes
					// the last compressed bytes into outFs.
					gzip.Close();

					//圧縮サイズ取得
					outSize = (int)bw.Seek(0, SeekOrigin.Current) - dataPos;
					//圧縮サイズヘッダ書き込み
					bw.Seek(headerPos, SeekOrigin.Begin);
					// Back-patches the size and then returns to the end for the next entry; for
					// example, dataPos 60 and an end position of 1060 store 1000.
					bw.Write(outSize);
					bw.Seek(0, SeekOrigin.End);

				}

				bw.Close();
				outFs.Close();

				return fileName;
			} catch(Exception e) {
				// Each stream that was opened is closed; the second catch only keeps a failing
				// Close from escaping, and both paths return null.
				Trace.Write(e.Message + e.StackTrace);
				try {
					if (null != inFs)
						inFs.Close();
					if (null != bw)
						bw.Close();
					if (null != outFs)
						outFs.Close();
					if (null != gzip)
						gzip.Close();

				} catch(Exception e2) {
					Trace.Write(e2.Message + e.StackTrace);
					return null;
				}
				return null;
			}
		}

        /// <summary>
        /// 解凍
        /// </summary>
        /// <param name="gzipsFileName"></param>
        /// <param name="path"></param>
        /// <param name="MessageBoxTitle"></param>
        /// <returns></returns>
		public static bool Decompress(string gzipsFileName, string path, string MessageBoxTitle) {
			// Returns true once every entry is written. A missing archive, a target path of three
			// characters or fewer, and a keyword mismatch each show a message box; a path outside
			// the target and any exception return false without one.
			FileStream gzipsFs = null;
			FileStream outFs = null;
			try {
				if(!File.Exists(gzipsFileName)) {
                    System.Windows.Forms.MessageBox.Show(string.Format(MessageTable.GetMessage("ERR_00_0007"),".idp"),MessageBoxTitle);
					return (false);
				}

				string tmpPath;
				
				// A single trailing backslash is removed so that a stored name like "\a\b.txt" can
				// be appended directly: "C:\out\" becomes "C:\out".
				if (path.EndsWith("\\")) {
					tmpPath= path.Substring(0, path.Length - 1);
				}
				else {
					tmpPath = path;
				}
				
				if (!Directory.Exists(tmpPath)) {
					// Target paths of three characters or fewer, for example "D:" after stripping,
					// are not created; a message is shown and false is returned.
					if (tmpPath.Length > 3) {
						Directory.CreateDirectory(tmpPath);
					}
					else {
                        System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_00_0008"),MessageBoxTitle);
						return (false);
					}

				}

				//gzipsファイルを開く
				gzipsFs = new FileStream(gzipsFileName, FileMode.Open, FileAccess.Read);
				// Header fields must be read in the order CompressProject wrote them: keyword,
				// version, then file count.
				BinaryReader br = new BinaryReader(gzipsFs);
				
                //キーワードが一緒か判定

                if (br.ReadInt32() != KEYWORD) {
                    br.Close();
                    gzipsFs.Close();
                    System.Windows.Forms.MessageBox.Show(string.Format(MessageTable.GetMessage("ERR_00_0009"), ".idp"), MessageBoxTitle);
                    return (false);
				}

                // バージョン取り出し（現状使っていません）
                br.ReadInt32();
                

				//ファイル数取り出し
				int fileNum = br.ReadInt32();
				
				//バッファの先頭に戻る
				br.BaseStream.Seek(OFFSET, SeekOrigin.Begin);

				// Each entry is read as name string, original size, compressed size, then
				// compressed bytes; any other order would misread every entry after it.
				for (int i = 0; i < fileNum; i++) {
					string unPackFileName = br.ReadString();
					// Names are joined by plain concatenation, so they are expected to begin with
					// a separator: "C:\out" plus "\a\b.txt" gives "C:\out\a\b.txt". An entry that
					// resolves outside tmpPath, such as "\..\x", stops extraction; files already
					// written remain.
					if (!IsPathInsideFolder(tmpPath, tmpPath + unPackFileName)) {
						br.Close();
						gzipsFs.Close();
						return (false);
					}
					// For a name like "\b.txt" the directory part is "\", so folderName becomes
					// "C:\out\", which already exists.
					String folderName = tmpPath + Path.GetDirectoryName(unPackFileName);
					if (!Directory.Exists(folderName)) {
						if (tmpPath.Length > 3) {
                            Directory.CreateDirectory(folderName);
						}
						else {
							System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_00_0008"), MessageBoxTitle);
							return (false);
						}

					}
					//文字列バッファを取り出す
					string outFileName = tmpPath + unPackFileName;

					// 原データサイズ（現状使っていません）
					br.ReadInt32();
					int size = br.ReadInt32();
					// The whole compressed entry is read into memory; afterwards the reader sits
					// at the next entry's name.
					MemoryStream outBufFs = new MemoryStream(br.ReadBytes(size));

					// FileMode.Create overwrites any existing file of that name.
					outFs = new FileStream( outFileName, FileMode.Create);
					GZipStream gzip = new GZipStream(outBufFs, CompressionMode.Decompress);

					//解凍
					byte[] outBuffer = new byte[DECOMPRESS_BUFFER_SIZE];
					// Copies decompressed data until Read returns 0, which marks the end of this
					// entry's gzip data.
					while (true) {
						int rSize = gzip.Read(outBuffer, 0, DECOMPRESS_BUFFER_SIZE);
						if (rSize == 0) break;
						outFs.Write(outBuffer, 0, rSize);
					}
					gzip.Close();
					outFs.Close();
				}

        	    br.Close();
			    gzipsFs.Close();
			    return (true);
			}
			catch {
				return (false);
			}
			finally {
				// 失敗や途中で戻る場合もファイルを閉じる
				if (null != outFs)
					outFs.Close();
				// Closing a FileStream that was already closed inside the try does nothing, so the
				// second Close here is harmless.
				if (null != gzipsFs)
					gzipsFs.Close();
			}
		}

        
        /// <summary>
        ///  ダウンロード作成データ解凍
        /// </summary>
        /// <param name="gzipsFileName"></param>
        /// <param name="path"></param>
        /// <param name="MessageBoxTitle"></param>
        /// <returns></returns>
        public static bool DecompressDownLoad(string gzipsFileName, string path, string MessageBoxTitle)
        {
            // Uses the same archive format and messages as Decompress; the difference is that
            // names are joined with Path.Combine, so stored names with or without a leading
            // separator both land under tmpPath.
            FileStream gzipsFs = null;
            FileStream outFs = null;
            try
            {
                if (!File.Exists(gzipsFileName))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(MessageTable.GetMessage("ERR_00_0007"), ".idp"), MessageBoxTitle);
                    return (false);
                }

                string tmpPath;

                if (path.EndsWith("\\"))
                {
                    tmpPath = path.Substring(0, path.Length - 1);
                }
                else
                {
                    tmpPath = path;
                }

                if (!Directory.Exists(tmpPath))
                {
                    if (tmpPath.Length > 3)
                    {
                        Directory.CreateDirectory(tmpPath);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_00_0008"), MessageBoxTitle);
                        return (false);
                    }

                }

                //gzipsファイルを開く
                gzipsFs = new FileStream(gzipsFileName, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(gzipsFs);


                //キーワードが一緒か判定

                if (br.ReadInt32() != KEYWORD)
                {
                    br.Close();
                    gzipsFs.Close();
                    System.Windows.Forms.MessageBox.Show(string.Format(MessageTable.GetMessage("ERR_00_0009"), ".idp"), MessageBoxTitle);
                    return (false);
                }

                // バージョン取り出し（現状使っていません）
                br.ReadInt32();


                //ファイル数取り出し
                int fileNum = br.ReadInt32();

                //バッファの先頭に戻る
                br.BaseStream.Seek(OFFSET, SeekOrigin.Begin);

                for (int i = 0; i < fileNum; i++)
                {
                    // A leading separator (an archive made from a folder path without a trailing one)
                    // is dropped so that Path.Combine keeps the name under tmpPath.
                    string unPackFileName = br.ReadString().TrimStart('\\', '/');
                    // "C:\out" combined with "a\b.txt" gives "C:\out\a\b.txt"; a rooted name such
                    // as "D:\x" makes Path.Combine return it unchanged, and the check then rejects
                    // it.
                    if (!IsPathInsideFolder(tmpPath, Path.Combine(tmpPath, unPackFileName)))
                    {
                        br.Close();
                        gzipsFs.Close();
                        return (false);
                    }
                    // For a name with no directory part, GetDirectoryName returns "", so
                    // folderName is tmpPath itself.
                    String folderName = Path.Combine(tmpPath, Path.GetDirectoryName(unPackFileName));
                    if (!Directory.Exists(folderName))
                    {
                        if (tmpPath.Length > 3)
                        {
                            Directory.CreateDirectory(folderName);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(MessageTable.GetMessage("ERR_00_0008"), MessageBoxTitle);
                            return (false);
                        }

                    }
                    //文字列バッファを取り出す
                    string outFileName = Path.Combine(tmpPath, unPackFileName);

                    // 原データサイズ（現状使っていません）
                    br.ReadInt32();
                    int size = br.ReadInt32();
                    MemoryStream outBufFs = new MemoryStream(br.ReadBytes(size));

                    outFs = new FileStream(outFileName, FileMode.Create);
                    GZipStream gzip = new GZipStream(outBufFs, CompressionMode.Decompress);

                    //解凍
                    byte[] outBuffer = new byte[DECOMPRESS_BUFFER_SIZE];
                    while (true) {
                        int rSize = gzip.Read(outBuffer, 0, DECOMPRESS_BUFFER_SIZE);
                        if (rSize == 0) break;
                        outFs.Write(outBuffer, 0, rSize);
                    }
                    gzip.Close();
                    outFs.Close();
                }

                br.Close();
                gzipsFs.Close();
                return (true);
            }
            catch
            {
                return (false);
            }
            finally
            {
                // 失敗や途中で戻る場合もファイルを閉じる
                if (null != outFs)
                    outFs.Close();
                if (null != gzipsFs)
                    gzipsFs.Close();
            }
        }

        /// <summary>展開先パスが基準フォルダ配下か判定</summary>
        private static bool IsPathInsideFolder(string baseFolder, string target)
        {
            // root is the full path with exactly one trailing separator, so "C:\out" becomes
            // "C:\out\". The separator keeps a sibling like "C:\out2\x" from matching, and
            // GetFullPath resolves "..", so "C:\out\..\x" becomes "C:\x" and fails. A target equal
            // to the folder itself also fails. Case is ignored.
            string root = Path.GetFullPath(baseFolder + Path.DirectorySeparatorChar);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(target);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        
        /// <summary>ComboBoxにbool値の説明文字列を入れる</summary>
		public static void SetBoolItem(ref ComboBox cmb) {
			// Fills the box with "True" then "False" and selects "True".
			cmb.Items.Clear();
			cmb.Items.Add(Boolean.TrueString);
			cmb.Items.Add(Boolean.FalseString);
			cmb.SelectedIndex = 0;
		}

        /// <summary>
        /// ComboBoxにコレクションの文字列を入れる
        /// </summary>
        /// <param name="lstItem"></param>
        /// <param name="cmb"></param>
		public static void SetCollectionItem(ICollection lstItem, ref ComboBox cmb) {
			cmb.Items.Clear();
			// Every element is cast to string, so a non-string element throws InvalidCastException
			// out of this method; the text is cleared afterwards so nothing shows as chosen.
			foreach (string val in lstItem) {
				cmb.Items.Add(val);
			}
			cmb.Text = "";
		}

        /// <summary>連番名取得関数</summary>
        /// <param name="prefix">名称</param>
        /// <param name="format"></param>
        /// <returns></returns>
		public static string MakeSeqName(System.Collections.Generic.Dictionary<int, string> dict, string prefix, string format) {
			try {
				// Finds the first gap in the run 1, 2, 3, ... of keys, with 0 ignored: keys
				// {0,1,2,4} give 3, and no keys give 1. The number goes through format, so prefix
				// "Item" and format "{0:D2}" give "Item03"; a null dict gives null.
				int SeqNo = 1;
				var sortedDict = new System.Collections.Generic.SortedDictionary<int, string>(dict);
				foreach(var obj in sortedDict) {
					if(0 == obj.Key) {
						continue;
					}
					if(SeqNo < obj.Key || obj.Key < SeqNo) {
						break;
					}
					SeqNo++;
				}
				return prefix + String.Format(format, SeqNo);
			}
			catch {
				return null;
			}
		}

		public static string MakeSeqNameModbus(Dictionary<int, string> dict, string prefix, string format) {
			try {
				// Same search, but the run starts at 0 and key 0 counts: {0,1,3} gives 2, {} gives
				// 0, and {1} gives 0.
				int SeqNo = 0;
				var sortedDict = new System.Collections.Generic.SortedDictionary<int, string>(dict);
				foreach(var obj in sortedDict) {
					if(SeqNo < obj.Key || obj.Key < SeqNo) {
						break;
					}
					SeqNo++;
				}
				return prefix + String.Format(format, SeqNo);
			}
			catch {
				return null;
			}
		}

		/// <summary>流用文字列がComboBoxの何番目に含まれているかを返す</summary>
		/// <param name="cmb">ComboBox</param>
		/// <param name="value">検索文字列</param>
		/// <returns>インデックス</returns>
		public static int FindIndex(ComboBox cmb, string value) {
			try {
				int ret = -1;
				// Returns the index of the first item whose ToString equals value exactly,
				// case-sensitively, or -1 if none matches.
				for(int i=0;i < cmb.Items.Count;++i) {
					if(cmb.Items[i].ToString().Equals(value)) {
						ret = i;
						break;
					}
				}
				return ret;
			}
			catch {
				return -1;
			}
		}
		
		/// <summary>指定進数の文字を整数値に変換</summary>
		/// <param name="data">変換したい文字列</param>
		/// <param name="fromBase">どの進数として解釈するか(※2,8,10,16にのみ対応)</param>
		/// <returns>整数値(変換エラー時は0)</returns>
		public static int ParseIntSpecifiedBase(string data, int fromBase) {
			try {
				// Only bases 2, 8, 10 and 16 are accepted, and any other base returns 0. In base
				// 16 "ff" and "0xff" both give 255, "FFFFFFFF" gives -1, and a null string gives
				// 0.
				return Convert.ToInt32(data, fromBase);
			}
			catch {
                // 10進数数値で返してしまうと16進数の部分データに"-"が返ってしまう
                return 0;
			}
		}

        #region IsXXXControlAtPoint
        /// <summary>基準Control(basCon)が追加位置と触れているか判定</summary>
        /// <returns>基準Controlが追加位置と接していたら<b>true</b><br/>そうでなければ<b>false</b></returns>
        public static bool CheckHitControl(Control basCon, Rectangle comRect)
        {
            // The comparisons are strict, so rectangles that only share an edge do not count: a
            // control at Left 0 with Width 10 hits a rectangle starting at X 9 but not one
            // starting at X 10.
            if (basCon.Left < comRect.Right && basCon.Left + basCon.Width > comRect.Left && 
                basCon.Top < comRect.Height + comRect.Top && comRect.Top < basCon.Height + basCon.Top)
			{
				return true;
			}
			return false;
        }
        #endregion

		/// <summary>
		/// RectangleのWidthとHeightを入れ替える
		/// </summary>
		/// <param name="rect"></param>
		private static void swapRectWH(ref Rectangle rect)
		{
			int backup = rect.Height;
			rect.Height = rect.Width;
			rect.Width = backup;
		}

		/// <summary>
		/// プロジェクト起動前にシリアルNO入力を促す機能が入っていないかチェックを行うメソッド
		/// </summary>
		/// <returns></returns>
		public static bool CheckRegistrySerialNo()
		{
			try {
				RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REG_SERIAL_PATH, false);
				if (null == rk) {
					return false;
				}

				string value = (string)rk.GetValue("string");
				return false;
			}
			catch {
				return false;
			}
		}


		/// <summary>
		/// Create SerialCodeMethod
		/// </summary>
		/// <param name="keyNo"></param>
		/// <returns></returns>
		public static bool SetRegistrySerialNo(string keyNo)
		{
			try {
				return true;
			}
			catch {
				return false;
			}
		}
        #region static methods
        /// <summary>
        /// ファイルバッファターゲットドライブ取得
        /// </summary>
        /// <returns></returns>
		public static string[] GetMediaDeviceList(out string[] infoStr, bool readyFlg) {
            // Returns drive roots such as "C:\" together with infoStr, a parallel array of
            // DriveType names like "Fixed" at the same indices. With readyFlg set, drives that are
            // not ready, such as an empty optical drive, are left out of both arrays.
            DriveInfo[] getDrives = DriveInfo.GetDrives();

            List<string> driveNames = new List<string>();
            List<string> driveInfos = new List<string>();
            
            foreach (DriveInfo driveInfo in getDrives) {
                DriveInfo drive = new DriveInfo(driveInfo.Name);
                if(readyFlg == false || drive.IsReady) {
                    driveNames.Add(driveInfo.Name);
                    driveInfos.Add(driveInfo.DriveType.ToString());
                }
            }
            infoStr = driveInfos.ToArray();
            return driveNames.ToArray();
		}
       
        /// <summary>Bool→Int32変換(しっぱしたらデフォルト値を返す)</summary>
        /// <param name="val">変換される値</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければint値</returns>
        public static Int32 ConvertBoolToInt32(bool val, Int32 defVal) {
            try {
                // Convert.ToInt32 maps true to 1 and false to 0 and does not throw for a bool, so
                // defVal is not reached here.
                return Convert.ToInt32(val);
            } catch {
                return defVal;
            }
        }

        /// <summary>String→int変換。16進数も解釈し10進数で返す(しっぱしたらデフォルト値を返す)</summary>
        /// <param name="val">変換される値(文頭が"0x"なら＝16進数値と判断)</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければint値</returns>
        public static Int32 ConvertStringToHex(string val, Int32 defVal) {
            try {
                // Always parses as base 16, with or without a "0x" prefix: "10" and "0x10" both
                // give 16. A null string gives 0 rather than defVal.
                return Convert.ToInt32(val,16);
            } catch {
                return defVal;
            }
        }
        
        /// <summary>String→int変換(しっぱしたらデフォルト値を返す)</summary>
        /// <param name="val">変換される値</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければint値</returns>
        public static Int32 ConvertStringToInt(string val, Int32 defVal) {
            try {
                // Parses using the current culture; null gives 0, while text like "abc" or "12.5"
                // gives defVal.
                return Convert.ToInt32(val);
            } catch {
                return defVal;
            }
        }

        /// <summary>String→byte変換(しっぱしたらデフォルト値を返す)</summary>
        /// <param name="val">変換される値</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければByte値</returns>
        public static byte ConvertStringToByte(string val, byte defVal) {
            try {
                // Returns the character code of the first character only: "5" gives 53 and "A"
                // gives 65. Null, empty text, or a first character above 255 gives defVal.
                return Convert.ToByte(val[0]);
            } catch {
                return defVal;
            }
        }

        /// <summary>String→bool型変換</summary>
        /// <param name="val">変換される値("1"ならtrue、"0"ならfalse)</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければbool値</returns>
        public static bool ConvertStringToBool(string val, bool defVal) {
            try {
                // "1" and "0" are checked first; otherwise bool.Parse is used, which ignores case
                // and surrounding spaces, so " TRUE " gives true, while "yes" or null gives
                // defVal.
                if(val == "1") {
                    return true;
                } else if(val == "0") {
                    return false;
                } else {
                    return bool.Parse(val);
                }
            } catch {
                return defVal;
            }
        }

        /// <summary>Bool→int32変換</summary>
        /// <param name="val">変換される値</param>
        /// <param name="defVal">デフォルト値(parse失敗時に返す)</param>
        /// <returns>変換エラーならdefVal、そうでなければint値</returns>
        public static int ConvertBoolToInt(bool val, int defVal) {
            // true gives 1 and false gives defVal rather than 0: (false, -1) returns -1.
            int retVal = defVal;
            try {
                if(val == true) {
                    retVal = 1;
                }
            } catch {
                retVal = defVal;
            }
            return retVal;
        }
        #endregion
		/// <summary>
		/// GC
		/// </summary>
        public static void ExecuteGC()
        {
            // Forces an immediate blocking collection of all generations.
            System.GC.Collect();
        }
        
		/// <summary>
		/// テキスト入力可コントロールをProkeyで入力補助
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
        public static bool ValidateTextNumeric(KeyPressEventArgs e) {
            // Returns true for any character other than '0' to '9' or backspace (0x08), and false
            // to let those through; it does not set e.Handled itself.
            if(e.KeyChar < '0' || e.KeyChar > '9') {
                if (e.KeyChar != 0x08) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// ファイルのReadOnly属性変更関数
        /// </summary>
        /// <param name="filename">対象ファイル名</param>
        /// <param name="rOnly">ReadOnly属性のON/OFF指定</param>
        /// <returns></returns>
        public static void ChangeFileReadOnlyAttribute(string filename, bool rOnly) {
            // Only the ReadOnly bit is changed and the file is left alone if the bit is already as
            // asked; the XOR below clears the bit because it is known to be set there. A missing
            // file throws from GetAttributes.
            FileAttributes a = File.GetAttributes(filename);
            if (rOnly == true) {
                if ((a & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                    return;

                } else {
                    File.SetAttributes(filename, a | FileAttributes.ReadOnly);
                }

            } else {
                if ((a & FileAttributes.ReadOnly) != FileAttributes.ReadOnly) {
                    return;

                } else {
                    File.SetAttributes(filename, ( a ^ FileAttributes.ReadOnly));
                }

            }
        }
        /// <summary>
        /// ボーレートの一覧を取得
        /// </summary>
        /// <returns></returns>
        public static string[] GetBaudRateList()
        {
            // Index 0 holds the STR_50_0002 message text and indices 1 to 6 hold rates from 115200
            // down to 4800; GetBaudRateString and GetBaudRate both rely on this layout.
            return new[]{MessageTable.GetMessage("STR_50_0002")
                ,"115200",
                "57600",
                "38400",
                "19200",
                "9600",
                "4800"};
        }

        /// <summary>
        /// ボーレート（保有値）の出力指定
        /// </summary>
        /// <param name="index"></param>
        public static string GetBaudRateString(int index)
        {
            string result = "";
            string[] baudratelist = GetBaudRateList();

            // コンボボックスインデックスのチェック
            if (0 <= index && index < baudratelist.Length)
            {
                result = baudratelist[index];
                // Index 0 returns the message text alone, while any later index gets the
                // STR_00_0009 text appended, so index 5 gives "9600" followed by it; an
                // out-of-range index returns only the STR_00_0009 text.
                if (0 < index)
                {
                    result = result + MessageTable.GetMessage("STR_00_0009");
                }
            }
            else
            {
                result = MessageTable.GetMessage("STR_00_0009");
            }
            return result;
        }
        /// <summary>
        /// ボーレート（保有値）の取得
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int GetBaudRate(int index)
        {
            int brate = -1;

            // Index 0 is treated as index 1, so it yields 115200 and the message entry never
            // reaches TryParse; an out-of-range index such as 7 or -1 returns -1.
            if (0 == index)
            {
                index = 1;
            }

            string[] baudratelist = GetBaudRateList();
            if (0 <= index && index < baudratelist.Length)
            {
                // 入力不備対応
                if (!int.TryParse(baudratelist[index], out brate))
                {
                    brate = 0;
                }
            }
            return brate;
        }

        public static string[] GetParityList()
        {
            // Entry order matches GetParity: 0 None, 1 Even, 2 Odd.
            return new[]{MessageTable.GetMessage("DlgDownloadCmbParity0"),
                MessageTable.GetMessage("DlgDownloadCmbParity1"),
                MessageTable.GetMessage("DlgDownloadCmbParity2")};
        }


        public static string GetParityString(int index)
        {
            string result = "";
            // Indices 0 through 3 are looked up directly in the resource table; any other index
            // falls back to entry 0.
            if (0 <= index && index < 4)
            {
                result = MessageTable.GetResString("DlgCheckSerial","ParityName", index);
            }
            else
            {
                result = MessageTable.GetResString("DlgCheckSerial", "ParityName", 0);
            }
            return result;
        }

        public static Parity GetParity(int index)
        {
            Parity result;
            // Maps a combo index to System.IO.Ports.Parity; any index other than 1 or 2 gives
            // Parity.None.
            switch (index)
            {
                case 0:
                    result = Parity.None;
                    break;
                case 1:
                    result = Parity.Even;
                    break;
                case 2:
                    result = Parity.Odd;
                    break;
                default :
                    result = Parity.None;
                    break;
            }
            return result;
        }

        public static bool IsCommSettingsOk()
        {
            bool result = false;
            // Connecter 0 requires a non-empty Port and a GetBaudRate result of at least 0, which
            // holds for Baudrate indices 0 through 6. Connecter 1 requires a non-empty IPAdress,
            // and any other Connecter value returns false.
            Platform pf = Platform.So;

            switch (pf.IniData.Connecter)
            {
                // USB
                case 0:
                    // コンポートとビットレートから、USB設定か判定
                    if (!string.IsNullOrEmpty(pf.IniData.Port) &&
                        0 <= GetBaudRate(pf.IniData.Baudrate))
                    {
                        result = true;
                    }
                    break;
                // LAN
                case 1:
                    // IPAddressが設定されているか判定
                    if (!string.IsNullOrEmpty(pf.IniData.IPAdress))
                    {
                        result = true;
                    }
                    break;
            }

            return result;
        }
    }
}
