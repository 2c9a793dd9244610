namespace sebimtf
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class ResourceText
    {
        internal static string Get(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
