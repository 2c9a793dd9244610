namespace sebimtf
{
    /// <summary>
    /// Reads the library's string table (sebimtf.StringTable) by key.
    /// </summary>
    internal class Localization
    {
        internal static readonly Localization errorGLStrings = new Localization();

        internal string this[string tcKey]
        {
            get { return StringTable.Get(tcKey); }
        }
    }
}
