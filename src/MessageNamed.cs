/*
 * Exposes localised UI text as static members, loaded from the named resource set through
 * GetMessage or, for a few entries, from MessageTable. Plain texts are static auto-properties
 * whose initialisers run once, in declaration order, the first time any member of the class is
 * touched; their values then stay fixed in the language LanguageManager resolved at that moment.
 * Texts with placeholders are kept as private templates at the end of the class and filled in by
 * public methods through String.Format. A key missing from the named resources yields empty text
 * instead of an exception, so the message simply shows blank.
 */
using System;

namespace FenlaVex
{
    public static class MessageNamed
    {
        /// <summary>
        /// 文字定数として定義しているものはすべて打ち返し。
        /// </summary>

        #region 定義
        #region Caption
        public static string CAPTION_追加 { get; private set; } = GetMessage("CAPTION_追加");
        /// <summary>
        /// Each Caption entry is looked up by a string literal that matches its property name, so
        /// renaming a property does not change which resource text it shows.
        /// </summary>
        public static string CAPTION_編集 { get; private set; } = GetMessage("CAPTION_編集");
        public static string CAPTION_コピー { get; private set; } = GetMessage("CAPTION_コピー");
        public static string CAPTION_貼り付け { get; private set; } = GetMessage("CAPTION_貼り付け");
        public static string CAPTION_削除 { get; private set; } = GetMessage("CAPTION_削除");
        public static string CAPTION_CANCEL { get; private set; } = GetMessage("CAPTION_CANCEL");
        public static string CAPTION_SKIP { get; private set; } = GetMessage("CAPTION_SKIP");

        public static string CAPTION_整合性チェック { get; private set; } = GetMessage("CAPTION_整合性チェック");

        #endregion
        #region Err
        #region 構文
        /// <summary>
        /// Read once when the type is initialised, like every property here; a later change of
        /// language does not refresh it.
        /// </summary>
        public static string ERRACT_構文エラー { get; private set; } = GetMessage("ERRACT_構文エラー");
        #endregion
        #region リソースのエラー
        public static string ERRACT_ローカル変数エラー { get; private set; } = GetMessage("ERRACT_ローカル変数エラー");
        public static string ERRACT_イメージリソースエラー { get; private set; } = GetMessage("ERRACT_イメージリソースエラー");
        public static string ERRACT_文字列リソースエラー { get; private set; } = GetMessage("ERRACT_文字列リソースエラー");
        public static string ERRACT_グローバルメモリエラー { get; private set; } = GetMessage("ERRACT_グローバルメモリエラー");
        public static string ERRACT_メモリグループエラー { get; private set; } = GetMessage("ERRACT_メモリグループエラー");
        public static string ERRACT_サブルーチンエラー { get; private set; } = GetMessage("ERRACT_サブルーチンエラー");
        public static string ERRACT_画面エラー { get; private set; } = GetMessage("ERRACT_画面エラー");
        public static string ERRACT_画面パーツエラー { get; private set; } = GetMessage("ERRACT_画面パーツエラー");
        public static string ERRACT_LEDエラー { get; private set; } = GetMessage("ERRACT_LEDエラー");
        public static string ERRACT_未サポートアクションエラー { get; private set; } = GetMessage("ERRACT_機種依存アクションエラー");
        public static string ERRACT_サウンドリソースエラー { get; private set; } = GetMessage("ERRACT_サウンドリソースエラー");
        public static string ERRACT_ロギングリソースエラー { get; private set; } = GetMessage("ERRACT_ロギングリソースエラー");
        public static string ERRACT_パラメータエラー { get; private set; } = GetMessage("ERRACT_パラメータエラー");
        #endregion
        #region 処理上エラー
        public static string ERRINFO_クリップボード内に有効なデータがありません { get; private set; } = GetMessage("ERRINFO_クリップボード内に有効なデータがありません");
        /// <summary>
        /// Fills {0} and {1} of the _pr1 template in argument order; with a template such as "{0}
        /// in {1}", the call ("A", "B") yields "A in B".
        /// </summary>
        public static string ERRINFO_n0_が_n1_で使用されています(String n0, String n1) {
            return String.Format(_pr1, n0, n1);
        }
        /// <summary>
        /// Three-argument form with its own template _pr1_2, so the two wordings can differ.
        /// </summary>
        public static string ERRINFO_n0_が_n1のn2_で使用されています(String n0, String n1, String n2)
        {
            return String.Format(_pr1_2, n0, n1, n2);
        }
        public static string ERRINFO_同じリソースが既に登録されています { get; private set; } = GetMessage("ERRINFO_同じリソースが既に登録されています");
        /// <summary>
        /// An empty template, from a missing key, formats to an empty string whatever the argument.
        /// </summary>
        public static string ERRINFO_n0_を選択して下さい(String n0) {
            return String.Format(_pr2, n0);
        }
        public static string ERRINFO_n0が登録されていません(String n0) {
            return String.Format(_pr3, n0);
        }
        public static string ERRINFO_n0のn1_ファイルは使用できません_n2(String n0, String n1, String n2) {
            return String.Format(_pr4, n0, n1, n2);
        }
        /// <summary>
        /// The argument is inserted as given; no quoting or escaping is added.
        /// </summary>
        public static string ERRINFO_n0_の設定が不正です(String n0) {
            return String.Format(_pr5, n0);
        }
        public static string ERRINFO_n0_プロジェクトは既に開いている(String n0) {
            return String.Format(_pr6, n0);
        }
        // 共通描画部品：登録オーバー
        // 共通描画オブジェクト：登録オーバー
        public static string ERRINFO_登録数オーバー(int partsMemBankMax)
        {
            // Its template comes from MessageTable key STR_01_0001 through _pr7, unlike the other
            // ERRINFO templates, which come from the named resources.
            return String.Format(_pr7, partsMemBankMax);
        }
        /// <summary>
        /// Both ints go through String.Format; if the template has no {1} the second value is
        /// dropped, while a {2} in the template would make String.Format throw FormatException.
        /// </summary>
        public static string ERRINFO_CLIPBOARD内のデータの桁数が違う(int n0, int n1) {
            return String.Format(_pr8, n0, n1);
        }
        /// <summary>
        /// The limit is passed in by the caller; this class holds no count of its own.
        /// </summary>
        public static string ERRINFO_テロップ数オーバー(int TelopMaxCount) {
            return String.Format(_pr9, TelopMaxCount);
        }
        public static string ERRINFO_未サポート部品(String msg)
        {
            return String.Format(_pr10, msg);
        }
        public static string ERRINFO_グローバルメモリ内の不正メモリはコピーしない(String msg)
        {
            return String.Format(_pr11, msg);
        }
        public static string ERRINFO_最大画面数オーバー(int max)
        {
            return String.Format(_pr12, max);
        }
        public static string ERRINFO_フォントがインストールされていない(String font)
        {
            return String.Format(_pr13, font);
        }
        public static string ERRINFO_グローバルメモリグループのメンバ数エラー(String gmg)
        {
            return String.Format(_pr14, gmg);
        }
        /// <summary>
        /// The first argument fills {0} as text and the int fills {1}; for example ("Images", 255)
        /// fills them in that order.
        /// </summary>
        public static string ERRINFO_上限オーバー(String res, int max)
        {
            return String.Format(_pr15, res, max);
        }
        public static string ERRINFO_Builder起動数オーバー(int max)
        {
            return String.Format(_pr16, max);
        }
        /// <summary>
        /// The two version strings are inserted as given and are not compared here.
        /// </summary>
        public static string ERRINFO_ビルダバージョンが違う(String a, String b)
        {
            return String.Format(_pr17, a, b);
        }
        /// <summary>
        /// Loaded under a key equal to its name, as are the other plain ERRINFO texts.
        /// </summary>
        public static string ERRINFO_ファイルがないか壊れています { get; private set; } = GetMessage("ERRINFO_ファイルがないか壊れています");
        public static string ERRINFO_既にシミュレータ起動中 { get; private set; } = GetMessage("ERRINFO_既にシミュレータ起動中");
        public static string ERRINFO_ソート状態では移動できません { get; private set; } = GetMessage("ERRINFO_ソート状態では移動できません");
        public static string ERRINFO_フォントがインストールされていない2 { get; private set; } = GetMessage("ERRINFO_フォントがインストールされていない2");
        #endregion
        #region インフォ系
        // 整合性チェック：情報
        public static string INFO_IDの自動採番(String リソース名, String 新旧例)
        {
            // Both arguments are inserted as given; INFO_OLD_NEW formats an old and a new ID with
            // its own template.
            return String.Format(_info1, リソース名, 新旧例);
        }
        public static string INFO_OLD_NEW(String 旧ID, String 新ID)
        {
            return String.Format(_info2, 旧ID, 新ID);
        }
        #endregion
        #region 致命的エラー
        /// <summary>
        /// Kept as a plain text with no placeholders, so it cannot carry details of the error.
        /// </summary>
        public static string ERRINFO_致命的エラーが発生 { get; private set; } = GetMessage("ERRINFO_致命的エラーが発生");
        #endregion
        #region コンパイルエラー
        public static string ERRINFO_コンパイルエラー { get; private set; } = GetMessage("ERRINFO_コンパイルエラー");
        #endregion
        #endregion
        #region Q
        /// <summary>
        /// Despite its ERRINFO prefix it sits in the question group and is read under the key with
        /// the same name.
        /// </summary>
        public static string  ERRINFO_リソースを削除してよろしいですか { get; private set; } = GetMessage("ERRINFO_リソースを削除してよろしいですか");
        public static string Q_上書きか追加か { get; private set; } = GetMessage("Q_上書きか追加か");
        public static string Q_アクションの削除 { get; private set; } = GetMessage("Q_アクションの削除");
        #endregion
        #region BUG(開発用)
        /// <summary>
        /// Formats _br1, which is loaded through GetMessage like the other templates.
        /// </summary>
        public static String BUG_n0は二重登録です(String n0)
        {
            return String.Format(_br1, n0);
        }
        #endregion
        #region リソース種類
        /// <summary>
        /// Resource-type names, each looked up under a key equal to its property name.
        /// </summary>
        public static string RES_画面 { get; private set; } = GetMessage("RES_画面");
        public static string RES_部品 { get; private set; } = GetMessage("RES_部品");
        public static string RES_アクション { get; private set; } = GetMessage("RES_アクション");
        public static string RES_イメージ { get; private set; } = GetMessage("RES_イメージ");
        public static string RES_サウンド { get; private set; } = GetMessage("RES_サウンド");
        public static string RES_画面メモリ { get; private set; } = GetMessage("RES_画面メモリ");
        public static string RES_サブルーチン { get; private set; } = GetMessage("RES_サブルーチン");
        public static string RES_文字列セット { get; private set; } = GetMessage("RES_文字列セット");
        public static string RES_文字列リソース { get; private set; } = GetMessage("RES_文字列リソース");
        public static string RES_グローバルメモリ { get; private set; } = GetMessage("RES_グローバルメモリ");
        public static string RES_グローバルメモリグループ { get; private set; } = GetMessage("RES_グローバルメモリグループ");
        public static string RES_部品グループ { get; private set; } = GetMessage("RES_部品グループ");
        public static string RES_Modbusメモリ { get; private set; } = GetMessage("RES_Modbusメモリ");
        public static string RES_環境変数 { get; private set; } = GetMessage("RES_環境変数");
        public static string RES_シートキー { get; private set; } = GetMessage("RES_シートキー");
        public static string RES_シートキーSW { get; private set; } = GetMessage("RES_シートキーSW");
        public static string RES_アイコン { get; private set; } = GetMessage("RES_アイコン");
        public static string RES_グローバルアクション { get; private set; } = GetMessage("RES_グローバルアクション");
        public static string RES_システム設定 { get; private set; } = GetMessage("RES_システム設定");
        public static string RES_タイトル { get; private set; } = GetMessage("RES_タイトル");

        public static string RES_イメージフォント登録 { get; private set; } = GetMessage("RES_イメージフォント登録");
        public static string RES_イメージフォント { get; private set; } = GetMessage("RES_イメージフォント");

        #endregion
        #region MessageTableより(プロジェクト編集外で使用)
        /// <summary>
        /// This group reads MessageTable IDs instead of named resources, so these texts are
        /// whatever MessageTable returns for the listed IDs.
        /// </summary>
        public static string TBL_起動直後の画面 { get; private set; } = MessageTable.GetMessage("DlgSetHWlabel20");
        public static string TBL_リンクデータ { get; private set; } = MessageTable.GetMessage("CommonGrpLinkData0");
        public static string TBL_文字描画方法 { get; private set; } = MessageTable.GetMessage("PropertyFontType0");
        public static string TBL_画面遷移先 { get; private set; } = MessageTable.GetMessage("PropertyBaseViewID0");
        public static string TBL_イメージ { get; private set; } = MessageTable.GetMessage("CommonGrpImage0");
        public static string TBL_キャプション { get; private set; } = MessageTable.GetMessage("CommonGrpCaption0");
        public static string TBL_文字列 { get; private set; } = MessageTable.GetMessage("CommonGrpString0");
        public static string TBL_連係テンキー { get; private set; } = MessageTable.GetMessage("PropertyRelation0");
        public static string TBL_初期倍率 { get; private set; } = MessageTable.GetMessage("DlgPropertyImageZoomLblScale0");
        public static string TBL_タッチ禁止倍率 { get; private set; } = MessageTable.GetMessage("DlgPropertyScreenZoomLblOperationNGScale0");


        #endregion

        #endregion
        #region ひも
        /// <summary>
        /// Private templates that only the public methods above read; they are initialised at type
        /// load like the public properties. Declaring them after those methods does no harm,
        /// because a method can only run once type initialisation has finished.
        /// </summary>
        private static string _pr1 { get; set; } = GetMessage("ERRINFO_n0_が_n1_で使用されています");
        private static string _pr1_2 { get; set; } = GetMessage("ERRINFO_n0_が_n1のn2_で使用されています");
        private static string _pr2 { get; set; } = GetMessage("ERRINFO_n0_を選択して下さい");
        private static string _pr3 { get; set; } = GetMessage("ERRINFO_n0が登録されていません");
        private static string _pr4 { get; set; } = GetMessage("ERRINFO_n0のn1_ファイルは使用できません_n2");
        private static string _pr5 { get; set; } = GetMessage("ERRINFO_n0_の設定が不正です");
        private static string _pr6 { get; set; } = GetMessage("ERRINFO_n0_プロジェクトは既に開いている");
        /// <summary>
        /// The only template taken from MessageTable instead of GetMessage.
        /// </summary>
        private static string _pr7 { get; set; } = MessageTable.GetMessage("STR_01_0001");
        private static string _pr8 { get; set; } = GetMessage("ERRINFO_CLIPBOARD内のデータの桁数が違う");
        private static string _pr9 { get; set; } = GetMessage("ERRINFO_テロップ数オーバー");
        private static string _pr10 { get; set; } = GetMessage("ERRINFO_未サポート部品");
        private static string _pr11 { get; set; } = GetMessage("ERRINFO_グローバルメモリ内の不正メモリはコピーしない");
        private static string _pr12 { get; set; } = GetMessage("ERRINFO_最大画面数オーバー");
        private static string _pr13 { get; set; } = GetMessage("ERRINFO_フォントがインストールされていない");
        private static string _pr14 { get; set; } = GetMessage("ERRINFO_グローバルメモリグループのメンバ数エラー");
        private static string _pr15 { get; set; } = GetMessage("ERRINFO_上限オーバー");
        private static string _pr16 { get; set; } = GetMessage("ERRINFO_Builder起動数オーバー");
        private static string _pr17 { get; set; } = GetMessage("ERRINFO_ビルダバージョンが違う");
        private static string _info1 { get; set; } = GetMessage("INFO_IDの自動採番");
        private static string _info2 { get; set; } = GetMessage("INFO_OLD_NEW");
        private static string _br1 { get; set; } = GetMessage("BUG_n0は二重登録です");
        #endregion

        /// <summary>
        /// 指定IDのメッセージを取得します。
        /// </summary>
        public static string GetMessage(string id)
        {
            // Starts empty so that any failure below leaves the caller with "" instead of null.
            String msg = "";
            try
            {
                msg = LanguageManager.GetStringLanguageResourceNamed(id);
            }
            catch
            {
                msg = "";
            }
            // A key missing from the resources comes back from LanguageManager as null; turning it
            // into "" here stops the Replace below from being called on null.
            if (msg == null)
                msg = "";
            // Turns the two-character sequence backslash-n stored in resource text into a real
            // line feed; text stored as First\nSecond with a literal backslash comes back on two
            // lines.
            msg = msg.Replace("\\n", "\n");
            return msg;
        }

    }
}
