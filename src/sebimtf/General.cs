namespace sebimtf
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class General
    {
        internal static string geterrormessage(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
