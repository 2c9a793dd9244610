/*
 * Returns strings from the assembly's embedded resource set, keyed by the decimal text of a
 * numeric id; each lookup creates a new ResourceManager.
 */
#pragma warning disable 1591

namespace sebimtf
{
    internal static class StringTable
    {
        internal static string Get(long id)
        {
            return Get(id.ToString());
        }

        internal static string Get(string name)
        {
            const string s = "Sebicom.Other.System.Settings.2.0.0.0.Resources.resources";
            var rm = new System.Resources.ResourceManager(s, typeof(StringTable).Assembly);
            return rm.GetString(name);
        }
    }
}
#pragma warning restore 1591
