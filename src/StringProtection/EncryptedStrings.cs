namespace StringProtection
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class EncryptedStrings
    {
        internal static string Get(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
