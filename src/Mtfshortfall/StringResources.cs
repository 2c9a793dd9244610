namespace Mtfshortfall
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class StringResources
    {
        internal static string Get(int tnId)
        {
            return sebimtf.StringTable.Get(tnId);
        }
    }
}
