/*
 * Holds fixed message texts as public static fields, so any job can assign one to the session's
 * gcErrormessage. Because they are plain static fields, an assignment anywhere changes the text
 * for every later reader in the process.
 */
namespace Ldcommon
{
    /// <summary>
    /// Messages that the jobs leave in gcErrormessage.
    /// </summary>
    public static class Remarks
    {
        public static string NoDbConnection = "Connection To Database Could Not Be Established.";
        public static string OracleCanNotValidOnX64Environment = "Please Launch The Application As A 64 Bit Process.";
        public static string InvalidDate = "Invalid Date.";
        public static string Noseriesvariants = "No Series Variants Found.";
        public static string Successfultxtfileconversion = "Text File Created Successfully.";
        public static string Successfultxtfileconversionwitherroroccurred = "Text File Created, With Errors In Some Records.";
    }
}
