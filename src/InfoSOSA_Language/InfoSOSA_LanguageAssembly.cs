namespace InfoSOSA_Language
{
    /// <summary>
    /// 言語リソース(InfoSOSA_Language.Language.*)を格納するアセンブリを示す型
    /// </summary>
    public class InfoSOSA_LanguageAssembly
    {
    }
}
