/*
 * Parses dotted version strings and compares them with the threshold 2.5 held in MAJOR_VERSION_NEW
 * and FORWARD_VERSION_NEW. is_new_version accepts a major part above 2, or a major of 2 with a
 * forward part of 5 or more.
 */
using System;
using System.Management;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace FenlaVex
{
    public static class IsDef
    {
        //**************************************
        // バージョン定義関連
        public static int MAJOR_VERSION_NEW = 2;
        public static int FORWARD_VERSION_NEW = 5;

        /// <summary>
        /// 文字列で表現された　バージョンをint型に変換
        /// xx.xx.xxx.xxx　形式であれば対応
        /// </summary>
        /// <param name="_ver">入力する文字列</param>
        /// <param name="_major">メジャーバージョン</param>
        /// <param name="_forward">フォーワードバージョン</param>
        /// <param name="_backward">バックワードバージョン</param>
        /// <param name="_build">ビルドバージョン</param>
        /// <returns></returns>
        public static bool version_str_to_int(string _ver, ref int _major, ref int _forward, ref int _backward, ref int _build)
        {
            // Split yields at least one part, so missing later parts leave their ref arguments
            // unchanged. A non-numeric or empty part throws FormatException and returns false,
            // after earlier parts were written: "2.x" sets _major to 2. OverflowException is not
            // caught.
            string[] _array = _ver.Split('.');
            // 数字でない部分があれば変換できない
            try
            {
                if (_array.Length >= 1)
                {
                    _major = Convert.ToInt32(_array[0]);
                    if (_array.Length >= 2)
                    {
                        _forward = Convert.ToInt32(_array[1]);
                        if (_array.Length >= 3)
                        {
                            _backward = Convert.ToInt32(_array[2]);
                            if (_array.Length >= 4)
                            {
                                _build = Convert.ToInt32(_array[3]);
                            }
                        }
                    }
                    return true;
                }
            }
            catch (FormatException)
            {
            }
            return false;
        }

        /// <summary>
        /// 対象バージョンが最新バージョン違いも判定する
        /// </summary>
        /// <param name="_ver">文字列バージョン</param>
        /// <returns></returns>
        public static bool is_new_version(string _ver)
        {
            int _major = 0, _forward = 0, _backward = 0, _build = 0 ;
            
            if (version_str_to_int(_ver, ref _major, ref _forward, ref _backward, ref _build) == false)
            {
                return false;
            }

            // "3.0" and "2.5.1" give true, "2.4.9" gives false, and a string that fails to parse
            // also gives false.
            if (_major > MAJOR_VERSION_NEW || (_major == MAJOR_VERSION_NEW && _forward >= FORWARD_VERSION_NEW))
            {
                return true;
            }

            return false;
        }
    }

}
