/*
 * Gives the bonus import's messages names. Each property reads its text from sebimtf.StringTable
 * on every access, so no text is held here. The id is a number, or for the last three properties,
 * the property's own name.
 */
namespace sebimtf
{
    /// <summary>
    /// Messages of the bonus import, read from the library's string table (sebimtf.StringTable).
    /// </summary>
    internal static class ConstantsSm
    {
        internal static string cMessage001 { get { return StringTable.Get(1); } }
        internal static string cMsg205 { get { return StringTable.Get(205); } }
        internal static string cMsg326 { get { return StringTable.Get(326); } }
        internal static string cMsg473 { get { return StringTable.Get(473); } }
        internal static string cMsg413 { get { return StringTable.Get(413); } }
        /// <summary>
        /// This id and 6783258567 exceed int's range, so these calls cannot bind to a Get that
        /// takes only an int.
        /// </summary>
        internal static string cMsg4572358333 { get { return StringTable.Get(4572358333); } }
        internal static string cMsg257003 { get { return StringTable.Get(257003); } }
        internal static string cMsg6783258567 { get { return StringTable.Get(6783258567); } }
        internal static string cMsg635730 { get { return StringTable.Get(635730); } }
        /// <summary>
        /// nameof passes the property's own name as the key, so renaming the property changes the
        /// text that is looked up.
        /// </summary>
        internal static string cMideMsg_fileunavailable { get { return StringTable.Get(nameof(cMideMsg_fileunavailable)); } }
        internal static string cMideMsg_notfound { get { return StringTable.Get(nameof(cMideMsg_notfound)); } }
        internal static string cMideMsg_filetodelete { get { return StringTable.Get(nameof(cMideMsg_filetodelete)); } }
    }
}
