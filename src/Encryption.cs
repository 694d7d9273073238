/*
 * Encrypts and decrypts whole files with DES through a CryptoStream, deriving both the key and the
 * IV from one password string. EncryptFile and DecryptFile share the same set-up: they check that
 * the input file and the output's folder exist, pass the password's UTF-8 bytes through
 * ResizeBytesArray to fit the provider's key and IV sizes, and report any failure as false instead
 * of throwing. DecryptFile reads back what EncryptFile wrote only when given the same password
 * string, because both derive key and IV in the same way.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenlaVex
{
    /// <summary>
    /// 文字列暗合・複合化用クラス
    /// </summary>
    public static class Encryption
    {
        //キー文字列
        public const string KEY = "PLACEHOLDER_KEY";

        /// <summary>
        /// 指定したファイルを暗合化する
        /// </summary>
        /// <param name="fileName">暗合化するファイル</param>
        /// <param name="outFileName">暗合化したデータを書き出すファイル</param>
        /// <param name="key">暗号化に使用するパスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool EncryptFile(string fileName, string outFileName, string key)
        {
            // Returning here happens before any stream is opened, so a missing input never creates
            // or truncates the output file.
            if (!File.Exists(fileName))
            {
                //ファイルが無い
                return false;
            }

            // GetFullPath runs first so that a bare name such as "out.bin" resolves against the
            // current directory; Path.GetDirectoryName would otherwise give an empty string, and
            // Directory.Exists fails on that.
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(outFileName))))
            {
                //暗合化後のファイルの保存先フォルダが無い
                return false;
            }
            // Any exception from key set-up, reading or writing, such as a locked output file, is
            // turned into a false return by the catch below.
            try
            {
                //DESCryptoServiceProviderオブジェクトの作成
                DESCryptoServiceProvider desKey = new DESCryptoServiceProvider();
                //秘密鍵を決める。キーとして使える文字は8文字
                desKey.Key = ResizeBytesArray(Encoding.UTF8.GetBytes(key), desKey.Key.Length);
                //初期化ベクタを決める。キーとして使える文字は8文字
                desKey.IV = ResizeBytesArray(Encoding.UTF8.GetBytes(key), desKey.IV.Length);

                byte[] src;
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized to the whole file length, so the entire input is held in
                    // memory and encrypted in a single write.
                    src = new byte[fileStream.Length];
                    fileStream.Read(src, 0, src.Length);
                }

                // Leaving the using block disposes encStream before outFileStream, which flushes
                // the final padded DES block into the file; with the provider's default padding,
                // 20 input bytes give 24 output bytes and 16 give 24.
                ICryptoTransform desEncrypt = desKey.CreateEncryptor();
                //暗号化ファイルの書き込み用ストリーム(失敗しても閉じる)
                using (FileStream outFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write))
                //書き込み用のCryptoStreamを作成
                using (CryptoStream encStream = new CryptoStream(outFileStream, desEncrypt, CryptoStreamMode.Write))
                {
                    //読み込んだファイルの内容を暗号化して書き込む
                    encStream.Write(src, 0, src.Length);
                }
            }
            catch
            {
                return false;
            }

            //成功
            return true;
        }

        /// <summary>
        /// 指定したファイルを復合化する
        /// </summary>
        /// <param name="fileName">復合化するファイル</param>
        /// <param name="outFileName">復合化したデータを書き出すファイル</param>
        /// <param name="key">復合化に使用するパスワード</param>
        /// <returns>True:成功 False:失敗</returns>
        public static bool DecryptFile(string fileName, string outFileName, string key)
        {
            if (!File.Exists(fileName))
            {
                //ファイルが無い
                return false;
            }

            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(outFileName))))
            {
                //復号化されたデータの保存先フォルダが無い
                return false;
            }

            try
            {
                //DESCryptoServiceProviderオブジェクトの作成
                DESCryptoServiceProvider desKey = new DESCryptoServiceProvider();
                //秘密鍵を決める。キーとして使える文字は8文字
                desKey.Key = ResizeBytesArray(Encoding.UTF8.GetBytes(key), desKey.Key.Length);
                //初期化ベクタを決める。キーとして使える文字は8文字
                desKey.IV = ResizeBytesArray(Encoding.UTF8.GetBytes(key), desKey.IV.Length);

                // Here the CryptoStream wraps the encrypted input in Read mode, so every Read
                // returns plaintext and the padding is removed when the last block is read.
                ICryptoTransform desDecrypt = desKey.CreateDecryptor();
                //暗号化ファイル(パスワード違いなどで失敗しても閉じる)
                using (FileStream encFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                //CryptoStreamオブジェクトを作成
                using (CryptoStream decStream = new CryptoStream(encFileStream, desDecrypt, CryptoStreamMode.Read))
                //復号化されたデータを保存するストリーム
                using (FileStream decFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write))
                {
                    //decFileに、復号化した内容を書き込む
                    byte[] buffer = new byte[256];
                    int bytesRead;
                    // Copies 256 bytes at a time until Read returns 0; a wrong password usually
                    // shows up as a CryptographicException at the last block, which the catch
                    // turns into false.
                    while ((bytesRead = decStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        decFileStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
            catch
            {
                return false;
            }
            //成功
            return true;
        }

        /// <summary>
        /// Fits a byte array into exactly newSize bytes: shorter input is copied to the front and
        /// the rest stays zero, and longer input is folded by XOR-ing each byte into position i
        /// modulo newSize. With newSize 8 and 10 input bytes, bytes 0 to 7 fill positions 0 to 7,
        /// then byte 8 is XORed into position 0 and byte 9 into position 1.
        /// </summary>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                int pos = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[pos++] ^= bytes[i];
                    if (pos >= newBytes.Length) pos = 0;
                }
            }
            return newBytes;
        }
    }
}
