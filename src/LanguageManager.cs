/*
 * Looks up display strings in three resource sets of the InfoSOSA_Language assembly, in a display
 * language read once from the InfoSOSA ini file. Each public getter creates its ResourceManager on
 * first use and asks it for a key in the culture from GetCulInfoRes, which caches that culture
 * after the first ini read. Any exception during a lookup, including an unknown culture name, is
 * swallowed and the getter returns an empty string.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using InfoSOSA_Language;

namespace FenlaVex
{
    public static class LanguageManager
    {
        #region DLL宣言
        /// <summary>
        /// Win32 ini reader: it copies the value into lpReturnedString, cut to nSize characters,
        /// and falls back to lpDefault when the file, section or key is absent.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint
          GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName
        );
        #endregion

        private static CultureInfo __culInfoRes = null;

        /// <summary>
        /// 表示言語を取得します。
        /// </summary>
        private static CultureInfo GetCulInfoRes()
        {
            // Cached after the first successful call, so a changed ini setting takes effect only
            // in a new process.
            if (__culInfoRes == null)
            {
                StringBuilder cultureName = new StringBuilder(1024);

                String inipathString = IniData.GetInfoSOSA_Ini_FilePath();
                // With no DefaultLanguage entry the culture name is ja-JP.
                GetPrivateProfileString("InfoSOSA", "DefaultLanguage", "ja-JP", cultureName, (uint)cultureName.Capacity, inipathString);

                // An unrecognised name makes the CultureInfo constructor throw
                // CultureNotFoundException inside the getters' try blocks, so __culInfoRes stays
                // null and the ini is read again on the next lookup.
                __culInfoRes = new CultureInfo(cultureName.ToString());
            }

            return __culInfoRes;
        }

        private static ResourceManager __resMgrRes = null;

        /// <summary>
        /// 指定されたリソースキーに関連付けられている文字列を取得します。
        /// </summary>
        /// <param name="resourceKey">リソース文字列のキー</param>
        public static String GetStringLanguageResource(String resourceKey)
        {
            String strResult = "";

            try
            {
                if (__resMgrRes == null)
                {
                    __resMgrRes = new ResourceManager("InfoSOSA_Language.Language.Resource",
                        typeof(InfoSOSA_LanguageAssembly).Assembly);
                }

                // ResourceManager.GetString returns null, not an empty string, when the key is
                // found neither in the requested culture nor in its fallbacks, so this method can
                // return null.
                strResult = __resMgrRes.GetString(resourceKey, GetCulInfoRes());
            }
            catch
            {
                strResult = "";
            }

            return strResult;
        }

        private static ResourceManager __resMgrAct = null;
        /// <summary>
        /// 指定されたリソースキーに関連付けられている文字列を取得します。
        /// </summary>
        /// <param name="resourceKey">リソース文字列のキー</param>
        public static String GetStringLanguageResourceAction(String resourceKey)
        {
            String strResult = "";

            try
            {
                if (__resMgrAct == null)
                {
                    // Same lookup as GetStringLanguageResource, only against the ResourceAction
                    // base name.
                    __resMgrAct = new ResourceManager("InfoSOSA_Language.Language.ResourceAction",
                        typeof(InfoSOSA_LanguageAssembly).Assembly);
                }

                strResult = __resMgrAct.GetString(resourceKey, GetCulInfoRes());
            }
            catch
            {
                strResult = "";
            }

            return strResult;
        }

        private static ResourceManager __resMgrNamed = null;
        /// <summary>
        /// 指定されたリソースキーに関連付けられている文字列を取得します。
        /// </summary>
        /// <param name="resourceKey">リソース文字列のキー</param>
        public static String GetStringLanguageResourceNamed(String resourceKey)
        {
            String strResult = "";

            try
            {
                if (__resMgrNamed == null)
                {
                    __resMgrNamed = new ResourceManager("InfoSOSA_Language.Language.ResourceNamed",
                        typeof(InfoSOSA_LanguageAssembly).Assembly);
                }

                strResult = __resMgrNamed.GetString(resourceKey, GetCulInfoRes());
            }
            catch
            {
                strResult = "";
            }

            return strResult;
        }


    }
}
