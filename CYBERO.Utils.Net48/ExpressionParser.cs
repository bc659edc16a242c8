/*
 * Evaluates conditions that use named parameters and aggregate functions by rewriting them into
 * plain text that Expression can parse. ParseBoolean first substitutes the parameter values
 * registered through AddPara. It then repeatedly replaces function calls such as max(...) with
 * their computed results through ParseFunctions and FindFunction. Finally it hands the remaining
 * string to a new Expression. Parameters and functions live in instance lists, so they stay set
 * across calls until overwritten; the constructor registers seven built-in functions and
 * AddFunction appends more.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CYBERO.Utils
{

    public class ExpressionParser
    {
        /// <summary>
        /// Replaces every occurrence of oldValue under the given comparison. Scanning resumes just
        /// past each match, so inserted text is never rescanned; replacing ":A" with "5" in ":a+:A"
        /// ignoring case gives "5+5". A null or empty newValue deletes the matches.
        /// </summary>
        public static string StrReplace(string str, string oldValue, string newValue, StringComparison comparisonType)
        {
          
            // check inputs:
            if (str.Length == 0)
            {
                // no match is possible, and removing the first occurrence of a non-empty string from an empty string 
                // is still an empty string, so just return the source string as-is
                return str; // no change
            }
            var sb = new System.Text.StringBuilder(str.Length);

            bool newValueIsEmpty = string.IsNullOrEmpty(newValue);

            int foundAt;
            int prev = 0;
            while ((foundAt = str.IndexOf(oldValue, prev, comparisonType)) != -1)
            {
                // add the part from the source that is between the previous match and this;
                // note that if these are adjacent then that's fine - the region will be zero-length.
                int len = foundAt - prev;
                bool lenIsZero = len == 0;
                if (!lenIsZero)
                {
                    sb.Append(str, prev, len);
                }
                
                if (!newValueIsEmpty)
                {
                    sb.Append(newValue);
                }

                prev = foundAt + oldValue.Length;
                if (prev == str.Length)
                {
                    // avoid copying any further content; we're at the end,
                    // so there is no value in adding the empty string
                    return sb.ToString();
                }
            }
            int remainderLength = str.Length - prev;
            sb.Append(str, prev, remainderLength);
            return sb.ToString();
        }
        /// <summary>
        /// Parallel lists: FParaNames[i] is the upper-cased ":NAME" and FParaValues[i] is its
        /// replacement text.
        /// </summary>
        List<string> FParaNames = new List<string>();
        List<string> FParaValues = new List<string>();
        /// <summary>
        /// FindFunction searches this list from the end, so a function added later under an
        /// existing name is tried before the earlier entry.
        /// </summary>
        List<ParseFunctionEntry> FParseFunctions = new List<ParseFunctionEntry>();
        public ExpressionParser() : base()
        {
            AddFunction("count", new ParseFunction(Fu_Count));
            AddFunction("max", new ParseFunction(Fu_Max));
            AddFunction("min", new ParseFunction(Fu_Min));
            AddFunction("sum", new ParseFunction(Fu_Sum));
            AddFunction("avg", new ParseFunction(Fu_Avg));
            AddFunction("last", new ParseFunction(Fu_Last));
            AddFunction("first", new ParseFunction(Fu_First));
        }
        /// <summary>
        /// A leading ':' is added when missing and the name is upper-cased, so "speed", ":Speed"
        /// and ":SPEED" all set the same entry. A repeated name overwrites its value, and an empty
        /// name is ignored.
        /// </summary>
        public void AddPara(string aName, string aValue)
        {
            int ps = 0;
            string para = "";
            if (aName.Length > 0)
            {
                if( aName[0] == ':')
                {
                    para = aName;
                }else
                {
                    para = ":" + aName;
                }    
                ps = FParaNames.IndexOf(para.ToUpper());
                if (ps > -1)
                {
                    FParaValues[ps] = aValue;
                }else
                {
                    FParaNames.Add(para.ToUpper() );
                    FParaValues.Add(aValue);
                }

            }
            
        }
        /// <summary>
        /// Blank names and null delegates are ignored without error. Duplicate names are kept as
        /// separate entries.
        /// </summary>
        public void AddFunction(string aName, ParseFunction aFunction)
        {
            if (aName.Trim() != "" && (aFunction != null))
            {
                ParseFunctionEntry aFunc = new ParseFunctionEntry();
                aFunc.Name = aName;
                aFunc.Fu = aFunction;
                FParseFunctions.Add(aFunc);
            }
        }
        /// <summary>
        /// Works as plain text substitution with ordinal, case-insensitive matching, and values are
        /// inserted verbatim.
        /// </summary>
        private string ReplaceParams(string aString)
        {
            string result = aString;
            // längere Namen zuerst, damit :SPEED nicht einen Teil von :SPEEDMAX ersetzt
            foreach (int i in Enumerable.Range(0, FParaNames.Count).OrderByDescending(x => FParaNames[x].Length))
            {
                result = StrReplace(result, FParaNames[i], FParaValues[i], StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }
        /// <summary>
        /// FindFunction rewrites one call per pass, so the loop repeats until no further call can
        /// be resolved.
        /// </summary>
        private string ParseFunctions(string aString)
        {
            bool finish = true;
            string str = aString;
            do
            {
                finish = !FindFunction(ref str);
            } while (!finish);
            return str;
        }
        /// <summary>
        /// Tries registered functions from last to first and rewrites only the first occurrence of
        /// the first name found followed by '('. Matching is case-insensitive and by substring, so
        /// "xmax(" also matches "max(". Returns false when nothing was replaced.
        /// </summary>
        private bool FindFunction(ref string aString)
        {
            int iFuncStart, iParaStart, iParaEnd, BracketCnt;
            string FuncName, Para;
            string Result;
            bool retValue = false;

            int i = FParseFunctions.Count - 1;
            while (!retValue && (i >= 0))
            {
                FuncName = FParseFunctions[i].Name.ToUpper();
                if (aString.ToUpper().IndexOf(FuncName + "(") > -1)
                {
                    iFuncStart = aString.ToUpper().IndexOf(FuncName + "(");
                    iParaStart = iFuncStart + FuncName.Length + 1;

                    // Trace of "max(1;2)": iParaStart is 4, and the loop stops with iParaEnd at 8,
                    // one past ')'. Subtracting 2 gives 6, so Para is "1;2" and the rest of the
                    // text starts at index 8.
                    BracketCnt = 1;
                    iParaEnd = iParaStart;
                    while ((iParaEnd < aString.Length) && (BracketCnt > 0))
                    {
                        if (aString[iParaEnd] == '(')
                        {
                            BracketCnt++;
                        }
                        else if (aString[iParaEnd] == ')')
                        {
                            BracketCnt--;
                        }
                        iParaEnd++;
                    }
                    iParaEnd -= 2;

                    // When no matching ')' is found, BracketCnt stays above zero. This function is
                    // then skipped and its call stays in the text.
                    if (BracketCnt == 0)
                    {
                        Result = aString.Substring(0, iFuncStart);
                        Para = aString.Substring(iParaStart, (iParaEnd - iParaStart) + 1);
                        Result += FParseFunctions[i].Fu(ParseFunctions(Para)); // innere Funktionen zuerst
                        Result += aString.Substring(iParaEnd + 2);
                        aString = Result;
                        retValue = true;
                    }
                }
                i--;
            }
            return retValue;
        }

        /// <summary>
        /// The " in " form needs spaces on both sides of "in". It counts the items of the bracketed
        /// ';' list that equal the needle after trimming and quote removal, compared as strings, so
        /// count(a in (a;b;a)) gives 2. Without that form it returns the number of ';'-separated
        /// items, so an empty argument counts as 1.
        /// </summary>
        string Fu_Count(string aParam)
        {
            string[] fuEL;
            string s;
            string[] ss;
            int i, cnt;
            string retVal = "";
            fuEL = aParam.Split(new string[] { " in " }, StringSplitOptions.None);
            cnt = 0;
            if (fuEL.Length == 2)
            {
                s = fuEL[0].Trim().Replace("\"", "");
                fuEL[1] = fuEL[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
                ss = fuEL[1].Split(';');
                for (i = 0; i < ss.Length; i++)
                {
                    ss[i] = ss[i].Trim();
                    if (ss[i] == s)
                    {
                        cnt++;
                    }
                }
                retVal = cnt.ToString();
            }
            else
            {
                retVal = (CountChar(aParam, ';') + 1).ToString();
            }
            return retVal;
        }
        /// <summary>
        /// Items that do not parse as numbers are skipped. Items are split on ';', so ',' works as
        /// a decimal sign. The invariant-culture result is text that Expression can read back.
        /// </summary>
        string Fu_Sum(string aParam)
        {
            string[] ss;
            int i;
            double r = 0, rtmp = 0;
            ss = aParam.Split(';');
            for (i = 0; i < ss.Length; i++)
            {
                if (double.TryParse(ss[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out rtmp))
                {
                    r += rtmp;
                }
            }
            return r.ToString(CultureInfo.InvariantCulture);
        }
        string Fu_Max(string aParam)
        {
            string[] ss;
            // With no numeric item, the result is the text of double.MinValue.
            double r = double.MinValue;


            ss = aParam.Split(';');
            for (int i = 0; i < ss.Length; i++)
            {
                if (double.TryParse(ss[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmpdbl))
                {
                    if (tmpdbl > r)
                    {
                        r = tmpdbl;
                    }
                }
            }
            return r.ToString(CultureInfo.InvariantCulture);
        }
        string Fu_Min(string aParam)
        {
            string[] ss;
            // With no numeric item, the result is the text of double.MaxValue.
            double r = double.MaxValue;
            ss = aParam.Split(';');
            for (int i = 0; i < ss.Length; i++)
            {
                if (double.TryParse(ss[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmpdbl))
                {
                    if (tmpdbl < r)
                    {
                        r = tmpdbl;
                    }
                }
            }
            return r.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Split always returns at least one element, so the guard always holds. The total of the
        /// numeric items is divided by the count of all items, so "2;x;4" gives 6/3 = 2.
        /// </summary>
        string Fu_Avg(string aParam)
        {
            string[] ss;
            double r = 0;

            ss = aParam.Split(';');
            if (ss.Length > 0)
            {
                for (int i = 0; i < ss.Length; i++)
                {
                    if (double.TryParse(ss[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmpdbl))
                    {
                        r += tmpdbl;
                    }
                }
                r = r / ss.Length;
            }
            return r.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The " in " form returns the zero-based index of the last matching item, or -1 if none
        /// matches; last(a in (a;b;a)) gives 2. Otherwise it returns the last item as a number, or
        /// 0 when that item does not parse.
        /// </summary>
        string Fu_Last(string aParam)
        {
            string[] fuEL;
            string s;
            string[] ss;
            int i;
            double res;
            fuEL = aParam.Split(new string[] { " in " }, StringSplitOptions.None);
            res = -1;
            if (fuEL.Length == 2)
            {
                s = fuEL[0].Trim().Replace("\"", "");
                fuEL[1] = fuEL[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
                ss = fuEL[1].Split(';');
                for (i = ss.Length - 1; i >= 0; i--)
                {
                    ss[i] = ss[i].Trim();
                    if (ss[i] == s)
                    {
                        res = i;
                        break;
                    }
                }
            }
            else
            {
                res = 0;
                ss = aParam.Trim().Split(';');
                if (ss.Length > 0)
                {
                    if (double.TryParse(ss[ss.Length - 1].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmpdbl))
                    {
                        return tmpdbl.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            return res.ToString();
        }
        /// <summary>
        /// Same as Fu_Last but searching from the front, so first(b in (a;b;a)) gives 1.
        /// </summary>
        string Fu_First(string aParam)
        {
            string[] fuEL;
            string s;
            string[] ss;
            int i;
            double res;
            fuEL = aParam.Split(new string[] { " in " }, StringSplitOptions.None);
            res = -1;
            if (fuEL.Length == 2)
            {
                s = fuEL[0].Trim().Replace("\"", "");
                fuEL[1] = fuEL[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
                ss = fuEL[1].Split(';');
                for (i = 0; i < ss.Length; i++)
                {
                    ss[i] = ss[i].Trim();
                    if (ss[i] == s)
                    {
                        res = i;
                        break;
                    }
                }
            }
            else
            {
                res = 0;
                ss = aParam.Trim().Split(';');
                if (ss.Length > 0)
                {
                    if (double.TryParse(ss[0].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmpdbl))
                    {
                        return tmpdbl.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            return res.ToString();
        }
        private int CountChar(string aSearchStr, char aSearchChar)
        {
            int result = 0;
            String str = aSearchStr;

            for (int i = 0; i < str.Length; i++)
            {
                Char c = str[i];

                if (c == aSearchChar)
                {
                    result++;
                }
            }
            return result;
        }
        /// <summary>
        /// Parameters are substituted before functions so that a call such as max(:A;:B) receives
        /// numbers. With :SPEED set to 50, "max(:speed;30)&gt;40" becomes "max(50;30)&gt;40", then
        /// "50&gt;40", which evaluates to true. An input that is empty after both steps returns
        /// false, and errors from Expression propagate as exceptions.
        /// </summary>
        public bool ParseBoolean(string aString)
        {
            bool result = false;
            string Exp = "";
            Exp = ReplaceParams(aString);
            
            Exp = ParseFunctions(Exp);

            if (Exp.Length > 0)
            {
                Expression exp = new Expression();
                result = exp.ParseBool(Exp);
            } else
            {
                result = false;
            }
            return result;
        }
    }
}
