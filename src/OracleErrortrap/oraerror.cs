namespace OracleErrortrap
{
    /// <summary>
    /// Turns an Oracle error into the caller's message.
    /// </summary>
    public class oraerror
    {
        public static void Oraclegenericerror(string tcMessage, Ldcommon.ldclasslibrary loLdcommon)
        {
            loLdcommon.gcErrormessage = "Database Error: " + tcMessage;
        }
    }
}
