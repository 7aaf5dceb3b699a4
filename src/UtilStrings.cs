public static class UtilStrings
{
    /// <summary>
    /// 文字列前後から不要な空白を削除する
    /// </summary>
    /// <param name="a_string">空白を削除する文字列</param>
    /// <returns></returns>
    public static string TrimSpace(string a_string)
    {
        // Null and empty input both come back as an empty string, so callers never get null back.
        return 
            string.IsNullOrEmpty(a_string) == true ? 
            string.Empty : 
            a_string.Trim();
    }

    /// <summary>
    /// .dat上に保持して使用するときにエスケープしないと扱えない文字列をエスケープする
    /// </summary>
    /// <param name="source">文字列</param>
    public static string ReplaceUnsafeChars(string source)
    {
        //　"　は状況に応じて以下のように置き換えながら適正化しておいてください。
        // &apos; → '
        // &quot; → "
        // &gt;   → >
        // &lt;   → <
        // &amp;  → &
        source = source.Replace("&" , "&amp;"  );
        // The ampersand is replaced first; doing it later would turn the "&" of "&apos;" and
        // "&quot;" into "&amp;" a second time.
        source = source.Replace("'" , "&apos;");
        source = source.Replace("\"", "&quot;" );

        // Only &, ' and " are escaped here; < and > pass through unchanged.
        return source;
    }
}
