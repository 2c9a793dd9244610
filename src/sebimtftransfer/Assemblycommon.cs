namespace sebimtftransfer
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class Assemblycommon
    {
        internal static string ReturnErrorMessage(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
