// Part of the ODP.NET stand-in: rewrites the parts of Oracle SQL that MariaDB's Oracle mode does
// not take as Oracle does, outside string literals, quoted names and comments:
// - :name placeholders become the MariaDB command's parameters;
// - a string literal in Oracle's default date format (DD-MON-RR, e.g. '14-DEC-2026') becomes a
//   date, as Oracle converts it implicitly where a date is compared or stored.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        private static readonly Regex moDefaultdate = new Regex(@"^'(\d{1,2})-([A-Za-z]{3})-(\d{2}|\d{4})'$");

        internal static string Translate(string tcSql, Func<string, string> bind)
        {
            StringBuilder loOut = new StringBuilder();
            int i = 0;
            while (i < tcSql.Length)
            {
                char c = tcSql[i];
                int lnEnd;
                if (c == '\'' || c == '"')
                {
                    lnEnd = i + 1;
                    while (lnEnd < tcSql.Length && (tcSql[lnEnd] != c || (lnEnd + 1 < tcSql.Length && tcSql[lnEnd + 1] == c && ++lnEnd > 0)))
                    {
                        lnEnd++;
                    }
                    string lcLiteral = tcSql.Substring(i, Math.Min(lnEnd + 1, tcSql.Length) - i);
                    loOut.Append(c == '\'' ? Literal(lcLiteral) : lcLiteral);
                    i += lcLiteral.Length;
                }
                else if (c == '-' && i + 1 < tcSql.Length && tcSql[i + 1] == '-')
                {
                    lnEnd = tcSql.IndexOf('\n', i);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd;
                    loOut.Append(tcSql, i, lnEnd - i);
                    i = lnEnd;
                }
                else if (c == '/' && i + 1 < tcSql.Length && tcSql[i + 1] == '*')
                {
                    lnEnd = tcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd + 2;
                    loOut.Append(tcSql, i, lnEnd - i);
                    i = lnEnd;
                }
                else if (c == ':' && i + 1 < tcSql.Length && (char.IsLetterOrDigit(tcSql[i + 1]) || tcSql[i + 1] == '_'))
                {
                    lnEnd = i + 1;
                    while (lnEnd < tcSql.Length && (char.IsLetterOrDigit(tcSql[lnEnd]) || tcSql[lnEnd] == '_' || tcSql[lnEnd] == '$' || tcSql[lnEnd] == '#'))
                    {
                        lnEnd++;
                    }
                    loOut.Append(bind(tcSql.Substring(i + 1, lnEnd - i - 1)));
                    i = lnEnd;
                }
                else
                {
                    loOut.Append(c);
                    i++;
                }
            }
            return loOut.ToString();
        }

        private static string Literal(string tcLiteral)
        {
            Match loMatch = moDefaultdate.Match(tcLiteral);
            DateTime ldMonth;
            if (loMatch.Success && DateTime.TryParseExact(loMatch.Groups[2].Value, "MMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out ldMonth))
            {
                int lnYear = int.Parse(loMatch.Groups[3].Value);
                if (loMatch.Groups[3].Value.Length == 2)
                {
                    lnYear += lnYear < 50 ? 2000 : 1900;
                }
                return "TIMESTAMP'" + new DateTime(lnYear, ldMonth.Month, int.Parse(loMatch.Groups[1].Value)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            return tcLiteral;
        }

        // Oracle reports an unquoted name in upper case, a quoted alias as written.
        internal static string ColumnName(string tcName, string tcSql)
        {
            return tcSql != null && tcSql.Contains("\"" + tcName + "\"") ? tcName : tcName.ToUpperInvariant();
        }
    }
}
