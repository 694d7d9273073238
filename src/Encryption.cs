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
            if (!File.Exists(fileName))
            {
                //ファイルが無い
                return false;
            }

            if (!Directory.Exists(Path.GetDirectoryName(outFileName)))
            {
                //暗合化後のファイルの保存先フォルダが無い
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

                FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                byte[] src = new byte[fileStream.Length];
                fileStream.Read(src, 0, src.Length);
                fileStream.Close();

                //暗号化ファイルの書き込み用ストリーム
                FileStream outFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write);
                ICryptoTransform desEncrypt = desKey.CreateEncryptor();
                //書き込み用のCryptoStreamを作成
                CryptoStream encStream = new CryptoStream(outFileStream, desEncrypt, CryptoStreamMode.Write);

                //読み込んだファイルの内容を暗号化して書き込む
                encStream.Write(src, 0, src.Length);

                //閉じる
                encStream.Close();
                outFileStream.Close();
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

            if (!Directory.Exists(Path.GetDirectoryName(outFileName)))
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

                //暗号化ファイル
                FileStream encFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                ICryptoTransform desDecrypt = desKey.CreateDecryptor();
                //CryptoStreamオブジェクトを作成
                CryptoStream decStream = new CryptoStream(encFileStream, desDecrypt, CryptoStreamMode.Read);
                //復号化されたデータを保存するストリーム
                FileStream decFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write);

                //decFileに、復号化した内容を書き込む
                byte[] buffer = new byte[256];
                int bytesRead;
                while ((bytesRead = decStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    decFileStream.Write(buffer, 0, bytesRead);
                }

                //閉じる
                decStream.Close();
                encFileStream.Close();
                decFileStream.Close();
            }
            catch
            {
                return false;
            }
            //成功
            return true;
        }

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
