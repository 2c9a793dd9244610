namespace sebimtftransfer
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class GF
    {
        internal static string Messages(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
