using System;
using System.Globalization;

namespace Ldcommon
{
    /// <summary>
    /// Column names, legend tokens and file names shared by the jobs. Each value is its own name,
    /// as the XML columns and the narration legends carry it; MonthName is the current month's.
    /// </summary>
    public static class Constants
    {
        public const string ACCOUNTNO = "ACCOUNTNO";
        public const string AMOUNT = "AMOUNT";
        public const string AUTOVOUCHERNO = "AUTOVOUCHERNO";
        public const string CLIENTCODE = "CLIENTCODE";
        public const string CLIENTCODE2 = "CLIENTCODE2";
        public const string CLIENTCODE3 = "CLIENTCODE3";
        public const string CONTRACTNO = "CONTRACTNO";
        public const string CQDD_NO = "CQDD_NO";
        public const string EXECUTING = "EXECUTING";
        public const string INTERNALREFERENCENUMBER = "INTERNALREFERENCENUMBER";
        public static string MonthName => DateTime.Today.ToString("MMMM", CultureInfo.InvariantCulture);
        public const string NARRATION = "NARRATION";
        public const string PANNO = "PANNO";
        public const string PANNOOFBUYER = "PANNOOFBUYER";
        public const string PAYMENTDATETIME = "PAYMENTDATETIME";
        public const string PROCESSINGLOG = "PROCESSINGLOG";
        public const string RPT_FILENAME = "RPT_FILENAME";
        public const string SEC_ISIN = "SEC_ISIN";
        public const string SERIALNUMBER = "SERIALNUMBER";
        public const string TABLEFILEDETAILS = "FILEDETAILS";
    }
}
