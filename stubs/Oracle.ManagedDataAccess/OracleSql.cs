// Part of the ODP.NET stand-in: rewrites the parts of Oracle SQL that MariaDB's Oracle mode does
// not take as Oracle does, outside string literals, quoted names and comments:
// - :name placeholders become the MariaDB command's parameters;
// - a string literal in Oracle's default date format (DD-MON-RR, also with '/' or a 4-digit year,
//   e.g. '14-DEC-2026') becomes a date, as Oracle converts it where a date is compared or stored;
// - TO_DATE (with the masks' dd, mm, mon, yyyy, rrrr, yy, rr, hh24, mi, ss, or Oracle's default
//   DD-MON-RR) becomes ora_to_date of stubs/oracle/standin.sql; TRUNC(date); TO_CHAR(x);
//   INSTR with 3 arguments; date + n and date - n in days;
// - Oracle's (+) outer joins become LEFT JOINs of the query block they stand in;
// - "--text" comments, IN 'x' without brackets, a number glued to a keyword (=7AND) and
//   table@link (read on the same server).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        private static readonly Regex moDefaultdate = new Regex(@"^'?(\d{1,2})([-/])([A-Za-z]{3})\2(\d{2}|\d{4})'?$");

        private static readonly string[] maBlockend = { "GROUP", "ORDER", "HAVING", "UNION", "MINUS", "INTERSECT", "CONNECT", "START" };

        // The calls that Call rewrites; the others are emitted as written.
        private static readonly string[] maCalls = { "TO_DATE", "TRUNC", "TO_CHAR", "INSTR" };

        private enum Kind { Space, Comment, Text, Name, Word, Number, Other }

        private sealed class Token
        {
            internal Kind Kind;
            internal string Text;
            internal bool Date;

            internal Token(Kind kind, string text)
            {
                Kind = kind;
                Text = text;
            }
        }

        internal static string Translate(string tcSql, Func<string, string> bind, Func<string, bool> isDatecolumn)
        {
            List<Token> laTokens = OuterJoins(Tokens(tcSql, bind));
            StringBuilder loOut = new StringBuilder();
            Emit(laTokens, 0, laTokens.Count, loOut, isDatecolumn);
            return loOut.ToString();
        }

        // Oracle's implicit conversion of a text in its default date format, or null.
        internal static DateTime? Defaultdate(string tcText)
        {
            Match loMatch = moDefaultdate.Match(tcText);
            DateTime ldMonth;
            if (!loMatch.Success || !DateTime.TryParseExact(loMatch.Groups[3].Value, "MMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out ldMonth))
            {
                return null;
            }
            int lnYear = int.Parse(loMatch.Groups[4].Value);
            if (loMatch.Groups[4].Value.Length == 2)
            {
                lnYear += lnYear < 50 ? 2000 : 1900;
            }
            return new DateTime(lnYear, ldMonth.Month, int.Parse(loMatch.Groups[1].Value));
        }

        private static List<Token> Tokens(string tcSql, Func<string, string> bind)
        {
            List<Token> laTokens = new List<Token>();
            int i = 0;
            while (i < tcSql.Length)
            {
                char c = tcSql[i];
                char lcNext = i + 1 < tcSql.Length ? tcSql[i + 1] : '\0';
                int lnEnd = i + 1;
                Token loToken;
                if (char.IsWhiteSpace(c))
                {
                    while (lnEnd < tcSql.Length && char.IsWhiteSpace(tcSql[lnEnd]))
                    {
                        lnEnd++;
                    }
                    loToken = new Token(Kind.Space, tcSql.Substring(i, lnEnd - i));
                }
                else if (c == '\'' || c == '"')
                {
                    while (lnEnd < tcSql.Length && (tcSql[lnEnd] != c || (lnEnd + 1 < tcSql.Length && tcSql[lnEnd + 1] == c && ++lnEnd > 0)))
                    {
                        lnEnd++;
                    }
                    lnEnd = Math.Min(lnEnd + 1, tcSql.Length);
                    loToken = new Token(c == '"' ? Kind.Name : Kind.Text, tcSql.Substring(i, lnEnd - i));
                    DateTime? ldDate = c == '\'' ? Defaultdate(loToken.Text) : null;
                    if (ldDate != null)
                    {
                        // Every text literal in this format becomes a timestamp, also where Oracle
                        // would keep it as text, such as a value for a text column.
                        loToken.Text = "TIMESTAMP'" + ldDate.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                        loToken.Date = true;
                    }
                }
                else if (c == '-' && lcNext == '-')
                {
                    lnEnd = tcSql.IndexOf('\n', i);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd;
                    // MariaDB starts a comment only at "-- " with a space.
                    loToken = new Token(Kind.Comment, "-- " + tcSql.Substring(i + 2, lnEnd - i - 2));
                }
                else if (c == '/' && lcNext == '*')
                {
                    lnEnd = tcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd + 2;
                    loToken = new Token(Kind.Comment, tcSql.Substring(i, lnEnd - i));
                }
                else if (c == ':' && (char.IsLetterOrDigit(lcNext) || lcNext == '_'))
                {
                    while (lnEnd < tcSql.Length && (char.IsLetterOrDigit(tcSql[lnEnd]) || tcSql[lnEnd] == '_' || tcSql[lnEnd] == '$' || tcSql[lnEnd] == '#'))
                    {
                        lnEnd++;
                    }
                    loToken = new Token(Kind.Other, bind(tcSql.Substring(i + 1, lnEnd - i - 1)));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(lcNext)))
                {
                    while (lnEnd < tcSql.Length && (char.IsDigit(tcSql[lnEnd]) || tcSql[lnEnd] == '.'))
                    {
                        lnEnd++;
                    }
                    loToken = new Token(Kind.Number, tcSql.Substring(i, lnEnd - i));
                    if (lnEnd < tcSql.Length && char.IsLetter(tcSql[lnEnd]))
                    {
                        // Oracle ends a number at the first letter (=7AND); MariaDB reads one name.
                        laTokens.Add(loToken);
                        loToken = new Token(Kind.Space, " ");
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (lnEnd < tcSql.Length && (char.IsLetterOrDigit(tcSql[lnEnd]) || tcSql[lnEnd] == '_' || tcSql[lnEnd] == '$' || tcSql[lnEnd] == '#'))
                    {
                        lnEnd++;
                    }
                    loToken = new Token(Kind.Word, tcSql.Substring(i, lnEnd - i));
                    if (lnEnd + 1 < tcSql.Length && tcSql[lnEnd] == '@' && char.IsLetter(tcSql[lnEnd + 1]))
                    {
                        // table@link: the linked table is read on the same server.
                        lnEnd++;
                        while (lnEnd < tcSql.Length && (char.IsLetterOrDigit(tcSql[lnEnd]) || "_$#.".IndexOf(tcSql[lnEnd]) >= 0))
                        {
                            lnEnd++;
                        }
                    }
                }
                else
                {
                    Match loOuter = Regex.Match(tcSql.Substring(i, Math.Min(12, tcSql.Length - i)), @"^\(\s*\+\s*\)");
                    lnEnd = i + (loOuter.Success ? loOuter.Length : 1);
                    loToken = new Token(Kind.Other, loOuter.Success ? "(+)" : c.ToString());
                }
                laTokens.Add(loToken);
                i = lnEnd;
            }
            return laTokens;
        }

        private static bool IsWord(Token toToken, params string[] taWords)
        {
            return toToken.Kind == Kind.Word && taWords.Contains(toToken.Text, StringComparer.OrdinalIgnoreCase);
        }

        private static bool Is(Token toToken, string tcText)
        {
            return toToken.Kind == Kind.Other && toToken.Text == tcText;
        }

        // The next (or, with tnStep -1, previous) token that is not space or comment, or -1.
        private static int Skip(List<Token> taTokens, int tnIndex, int tnStep)
        {
            for (int i = tnIndex + tnStep; i >= 0 && i < taTokens.Count; i += tnStep)
            {
                if (taTokens[i].Kind != Kind.Space && taTokens[i].Kind != Kind.Comment)
                {
                    return i;
                }
            }
            return -1;
        }

        // The bracket that matches the one at tnIndex, searching forward for "(" and back for ")".
        private static int Match(List<Token> taTokens, int tnIndex)
        {
            int lnStep = Is(taTokens[tnIndex], "(") ? 1 : -1;
            int lnDepth = 0;
            for (int i = tnIndex; i >= 0 && i < taTokens.Count; i += lnStep)
            {
                lnDepth += Is(taTokens[i], "(") ? lnStep : Is(taTokens[i], ")") ? -lnStep : 0;
                if (lnDepth == 0)
                {
                    return i;
                }
            }
            return lnStep > 0 ? taTokens.Count - 1 : 0;
        }

        // Splits [tnFrom, tnTo) at the depth-0 tokens that split says are separators.
        private static List<List<Token>> Split(List<Token> taTokens, int tnFrom, int tnTo, Func<Token, bool> split)
        {
            List<List<Token>> laParts = new List<List<Token>> { new List<Token>() };
            int lnDepth = 0;
            for (int i = tnFrom; i < tnTo; i++)
            {
                Token loToken = taTokens[i];
                lnDepth += Is(loToken, "(") ? 1 : Is(loToken, ")") ? -1 : 0;
                if (lnDepth == 0 && split(loToken))
                {
                    laParts.Add(new List<Token>());
                }
                else
                {
                    laParts[laParts.Count - 1].Add(loToken);
                }
            }
            return laParts;
        }

        private static List<Token> Glue(string tcWords)
        {
            List<Token> laTokens = new List<Token>();
            foreach (string lcWord in tcWords.Split(' '))
            {
                laTokens.Add(new Token(Kind.Space, " "));
                laTokens.Add(new Token(Kind.Word, lcWord));
            }
            laTokens.Add(new Token(Kind.Space, " "));
            return laTokens;
        }

        // Each query block whose WHERE holds (+) at its own level: the tables that (+) marks become
        // LEFT JOINs after the others, with the marked conditions as their ON.
        private static List<Token> OuterJoins(List<Token> taTokens)
        {
            for (int lnFrom = 0; lnFrom < taTokens.Count; lnFrom++)
            {
                if (!IsWord(taTokens[lnFrom], "FROM"))
                {
                    continue;
                }
                int lnWhere = -1, lnEnd = taTokens.Count, lnDepth = 0;
                bool llOuter = false;
                for (int i = lnFrom + 1; i < taTokens.Count && lnEnd == taTokens.Count; i++)
                {
                    lnDepth += Is(taTokens[i], "(") ? 1 : Is(taTokens[i], ")") ? -1 : 0;
                    if (lnDepth < 0 || (lnDepth == 0 && IsWord(taTokens[i], maBlockend)))
                    {
                        lnEnd = i;
                    }
                    else if (lnDepth == 0 && lnWhere < 0 && IsWord(taTokens[i], "WHERE"))
                    {
                        lnWhere = i;
                    }
                    else if (lnWhere >= 0 && Is(taTokens[i], "(+)"))
                    {
                        llOuter = true;
                    }
                }
                List<Token> laJoined = llOuter ? Outerjoin(taTokens, lnFrom, lnWhere, lnEnd) : null;
                if (laJoined != null)
                {
                    taTokens = laJoined;
                    lnFrom = -1;
                }
            }
            return taTokens;
        }

        private static List<Token> Outerjoin(List<Token> taTokens, int tnFrom, int tnWhere, int tnEnd)
        {
            List<List<Token>> laItems = Split(taTokens, tnFrom + 1, tnWhere, t => Is(t, ","));
            bool llBetween = false;
            List<List<Token>> laConditions = Split(taTokens, tnWhere + 1, tnEnd, t =>
            {
                bool llAnd = IsWord(t, "AND") && !llBetween;
                llBetween = IsWord(t, "BETWEEN") || (llBetween && !IsWord(t, "AND"));
                return llAnd;
            });
            List<string> laAliases = new List<string>();
            foreach (List<Token> laItem in laItems)
            {
                if (Split(laItem, 0, laItem.Count, t => IsWord(t, "JOIN")).Count > 1 || !laItem.Any(t => t.Kind == Kind.Word))
                {
                    return null;
                }
                laAliases.Add(laItem.Last(t => t.Kind == Kind.Word).Text.ToUpperInvariant());
            }
            Dictionary<string, List<List<Token>>> laOn = new Dictionary<string, List<List<Token>>>();
            List<List<Token>> laWhere = new List<List<Token>>();
            foreach (List<Token> laCondition in laConditions)
            {
                if (Split(laCondition, 0, laCondition.Count, t => IsWord(t, "OR")).Count > 1)
                {
                    return null;
                }
                string lcAlias = null;
                for (int i = 0; i < laCondition.Count; i++)
                {
                    int lnDot = Skip(laCondition, Skip(laCondition, i, -1), -1);
                    if (Is(laCondition[i], "(+)"))
                    {
                        if (lnDot < 0 || !Is(laCondition[lnDot], ".") || Skip(laCondition, lnDot, -1) < 0)
                        {
                            return null;
                        }
                        lcAlias = laCondition[Skip(laCondition, lnDot, -1)].Text.ToUpperInvariant();
                    }
                }
                if (lcAlias == null)
                {
                    laWhere.Add(laCondition);
                    continue;
                }
                if (!laAliases.Contains(lcAlias))
                {
                    return null;
                }
                if (!laOn.ContainsKey(lcAlias))
                {
                    laOn[lcAlias] = new List<List<Token>>();
                }
                laOn[lcAlias].Add(laCondition.Where(t => !Is(t, "(+)")).ToList());
            }
            List<Token> laOut = taTokens.Take(tnFrom + 1).ToList();
            bool llFirst = true;
            for (int i = 0; i < laItems.Count; i++)
            {
                if (!laOn.ContainsKey(laAliases[i]))
                {
                    laOut.AddRange(llFirst ? Glue("") : Glue("CROSS JOIN"));
                    laOut.AddRange(laItems[i]);
                    llFirst = false;
                }
            }
            for (int i = 0; i < laItems.Count; i++)
            {
                if (laOn.ContainsKey(laAliases[i]))
                {
                    laOut.AddRange(Glue("LEFT JOIN"));
                    laOut.AddRange(laItems[i]);
                    laOut.AddRange(Glue("ON"));
                    laOut.AddRange(laOn[laAliases[i]].SelectMany((c, n) => n == 0 ? c : Glue("AND").Concat(c)));
                }
            }
            laOut.AddRange(Glue("WHERE"));
            laOut.AddRange(laWhere.Count == 0 ? new List<Token> { new Token(Kind.Other, "1=1") } : laWhere.SelectMany((c, n) => n == 0 ? c : Glue("AND").Concat(c)));
            laOut.Add(new Token(Kind.Space, " "));
            laOut.AddRange(taTokens.Skip(tnEnd));
            return laOut;
        }

        private static string Emit(List<Token> taTokens, int tnFrom, int tnTo, Func<string, bool> isDatecolumn)
        {
            StringBuilder loOut = new StringBuilder();
            Emit(taTokens, tnFrom, tnTo, loOut, isDatecolumn);
            return loOut.ToString();
        }

        private static void Emit(List<Token> taTokens, int tnFrom, int tnTo, StringBuilder toOut, Func<string, bool> isDatecolumn)
        {
            for (int i = tnFrom; i < tnTo; i++)
            {
                Token loToken = taTokens[i];
                int lnNext = Skip(taTokens, i, 1);
                if (IsWord(loToken, maCalls) && lnNext >= 0 && lnNext < tnTo && Is(taTokens[lnNext], "("))
                {
                    int lnClose = Match(taTokens, lnNext);
                    List<List<Token>> laArgs = Split(taTokens, lnNext + 1, lnClose, t => Is(t, ","));
                    string lcCall = Call(loToken.Text.ToUpperInvariant(), laArgs, isDatecolumn);
                    if (lcCall != null)
                    {
                        toOut.Append(lcCall);
                        i = lnClose;
                        continue;
                    }
                }
                else if (IsWord(loToken, "IN") && lnNext >= 0 && taTokens[lnNext].Kind == Kind.Text)
                {
                    toOut.Append(loToken.Text).Append(" (").Append(taTokens[lnNext].Text).Append(')');
                    i = lnNext;
                    continue;
                }
                else if ((Is(loToken, "+") || Is(loToken, "-")) && lnNext >= 0 && taTokens[lnNext].Kind == Kind.Number
                    && IsDate(taTokens, Skip(taTokens, i, -1), isDatecolumn))
                {
                    toOut.Append(loToken.Text).Append(" INTERVAL ").Append(taTokens[lnNext].Text).Append(" DAY");
                    i = lnNext;
                    continue;
                }
                toOut.Append(loToken.Text);
            }
        }

        // A call that MariaDB lacks or reads otherwise, rewritten; null leaves it as written.
        private static string Call(string tcName, List<List<Token>> taArgtokens, Func<string, bool> isDatecolumn)
        {
            List<string> taArgs = taArgtokens.Select(a => Emit(a, 0, a.Count, isDatecolumn).Trim()).ToList();
            if (tcName == "TO_DATE" && (taArgs.Count == 1 || (taArgs.Count == 2 && taArgs[1].StartsWith("'"))))
            {
                List<Token> laValue = taArgtokens[0].Where(t => t.Kind != Kind.Space && t.Kind != Kind.Comment).ToList();
                if (laValue.Count == 1 && laValue[0].Date)
                {
                    return laValue[0].Text;
                }
                string lcMask = taArgs.Count == 1 ? "'%d-%b-%y'" : Regex.Replace(taArgs[1].ToLowerInvariant(),
                    "hh24|yyyy|rrrr|mon|dd|mm|yy|rr|hh|mi|ss", m => m.Value == "yyyy" || m.Value == "rrrr" ? "%Y" : m.Value == "yy" || m.Value == "rr" ? "%y"
                        : m.Value == "mon" ? "%b" : m.Value == "dd" ? "%d" : m.Value == "mm" ? "%m" : m.Value == "hh24" ? "%H" : m.Value == "hh" ? "%h" : m.Value == "mi" ? "%i" : "%s");
                return "ora_to_date(" + taArgs[0] + ", " + lcMask + ")";
            }
            if (tcName == "TRUNC" && taArgs.Count == 1)
            {
                // A one-argument TRUNC of a number also becomes this cast, where Oracle truncates
                // the number.
                return "CAST(" + taArgs[0] + " AS DATE)";
            }
            if (tcName == "TO_CHAR" && taArgs.Count == 1)
            {
                // A date comes out in MariaDB's own format, not in Oracle's session date format.
                return "CONCAT(" + taArgs[0] + ")";
            }
            if (tcName == "INSTR" && taArgs.Count == 3)
            {
                // LOCATE does not search backward from a negative position, as Oracle's INSTR
                // does.
                return "LOCATE(" + taArgs[1] + ", " + taArgs[0] + ", " + taArgs[2] + ")";
            }
            return null;
        }

        // Whether the operand that ends at tnIndex is a date: a date literal, SYSDATE, a call that
        // gives a date, a column that some table holds as a date, or one of these plus days.
        private static bool IsDate(List<Token> taTokens, int tnIndex, Func<string, bool> isDatecolumn)
        {
            if (tnIndex < 0)
            {
                return false;
            }
            Token loToken = taTokens[tnIndex];
            if (Is(loToken, ")"))
            {
                int lnName = Skip(taTokens, Match(taTokens, tnIndex), -1);
                return lnName >= 0 && IsWord(taTokens[lnName], "TO_DATE", "TRUNC");
            }
            int lnSign = Skip(taTokens, tnIndex, -1);
            if (loToken.Kind == Kind.Number && lnSign >= 0 && (Is(taTokens[lnSign], "+") || Is(taTokens[lnSign], "-")))
            {
                return IsDate(taTokens, Skip(taTokens, lnSign, -1), isDatecolumn);
            }
            return loToken.Date || IsWord(loToken, "SYSDATE") || (loToken.Kind == Kind.Word && isDatecolumn(loToken.Text));
        }

        // Oracle reports an unquoted name in upper case, a quoted alias as written.
        internal static string ColumnName(string tcName, string tcSql)
        {
            return tcSql != null && tcSql.Contains("\"" + tcName + "\"") ? tcName : tcName.ToUpperInvariant();
        }
    }
}
