namespace sebimtftransfer
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
