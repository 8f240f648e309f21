/// <summary>
/// Turns bytes into lowercase hex text, two digits per byte, so { 0x0A, 0xFF } gives "0aff".
/// </summary>
internal class StringUtil
{
    /// <summary>
    // バイナリデータを16進数文字列に変換する</summary>
    /// <param name="data">バイナリデータ</param>
    /// <returns>変換文字列</returns>
    public static string ToHex(byte[] data)
    {
        string ret = string.Empty;
        for (int i = 0; i < data.Length; ++i)
            ret += data[i].ToString("x2");
        return ret;
    }
}
