namespace sebimtftransfer
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class A
    {
        internal static class c5017699bd238949a5e6169185bb7bd00
        {
            internal static string cefacc22d6b4f97f3e9b910add22e9b3f(int tnId)
            {
                return sebimtf.StringTable.Get(tnId);
            }
        }
    }
}
