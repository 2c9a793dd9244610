namespace sebimtf
{
    /// <summary>
    /// Conversions used by the jobs.
    /// </summary>
    internal static class IntExtensions
    {
        internal static int ToSafeInt(this int tnValue)
        {
            return tnValue;
        }
    }
}
