/*
 * Looks up language-resource strings through LanguageManager by ID. It turns the two-character
 * escape \n into real line breaks and a missing entry into an empty string.
 */
using System;

namespace FenlaVex
{
    /// <summary>
    /// 画面・共通メッセージ(InfoSOSA_Language.Language.Resource)の取得
    /// </summary>
    public static class MessageTable
    {
        /// <summary>
        /// 指定IDのメッセージを取得します。
        /// </summary>
        public static string GetMessage(string id)
        {
            // リソースの改行は「\n」の2文字で格納されている
            String msg = LanguageManager.GetStringLanguageResource(id);
            return (msg == null) ? "" : msg.Replace("\\n", "\n");
        }

        /// <summary>
        /// フォーム名＋項目名＋インデックスのキーでメッセージを取得します。
        /// </summary>
        public static string GetResString(string formName, string itemName, int index)
        {
            // Form "Main", item "Label" and index 2 give the ID "MainLabel2".
            return GetMessage(formName + itemName + index);
        }
    }
}
