namespace Ldcommon
{
    /// <summary>
    /// Shared SQL heads that callers complete with their own conditions.
    /// </summary>
    public static class Queries
    {
        public static string acvarientsql = "select * from acvariant";
    }
}
