/*
 * Evaluates a boolean expression over numbers by recursive descent on one shared cursor. ParseBool
 * strips spaces and resets FExpression, FMax and FPos. ParseBoolExpression chains comparisons with
 * and/or from left to right. ParseCompExpression applies one comparison or an "in" test, and
 * ParseCalcExpression folds + - * / with multiplication and division binding tighter. Each parse
 * method reads at FPos and leaves it just past what it consumed, so a caller checks the next
 * character, often a closing bracket, right after the call returns. Malformed input raises an
 * Exception that carries the cursor position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYBERO.Utils
{
    public class Expression
    {
        /// <summary>
        /// Input with all spaces removed. FMax is its length and FPos is the index of the next
        /// unread character; every parse method shares both.
        /// </summary>
        string FExpression = "";
        int FPos = 0;
        int FMax = 0;
        double value1 = 0, value2 = 0;
        string op = "";
        public Expression() : base()
        {
            FPos = 0;
        }

        /// <summary>
        /// Always throws, appending the current cursor position to the message so the caller can
        /// see where parsing stopped.
        /// </summary>
        private void RaiseException(string aMsg)
        {
            throw new Exception(aMsg + " at Position: " + FPos.ToString());
        }
        /// <summary>
        /// Accepts only the ASCII characters 0 to 9, so other Unicode digits count as non-digits in
        /// GetZahl and ParseCalcExpression.
        /// </summary>
        private bool IsDigit(char aDigit)
        {
            if ((aDigit >= '0') && (aDigit <= '9'))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Consumes one arithmetic operator character and returns it. Otherwise it returns ""
        /// without moving the cursor; the bound check makes the end of input count as no operator.
        /// </summary>
        private string IsCalcOp()
        {
            string result = "";
            char[] ops = { '+', '-', '/', '*' };
            if ((FPos < FMax) && Array.Exists(ops, Element => Element == FExpression[FPos]))
            {
                result = FExpression[FPos].ToString();
                FPos++;
            }
            else
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Two-character forms are tested before one-character ones, so "&lt;=" and "&lt;&gt;" win
        /// over "&lt;". A lone 'i' gives "" like any other character. The cursor moves by the
        /// length of the match, so it stays put on "". The first character is read unchecked, so an
        /// input that ends right after a number, such as "5", throws IndexOutOfRangeException here.
        /// </summary>
        private string IsCompOp()
        {
            string result = "";
            if (FExpression[FPos] == '=')
            {
                result = "=";
            }
            else if (FExpression[FPos] == '<')
            {
                if (((FPos + 1) < FMax) && (FExpression[FPos + 1] == '='))
                {
                    result = "<=";
                }
                else if (((FPos + 1) < FMax) && (FExpression[FPos + 1] == '>'))
                {
                    result = "<>";
                }
                else
                {
                    result = "<";
                }
            }
            else if (FExpression[FPos] == '>')
            {
                if (((FPos + 1) < FMax) && (FExpression[FPos + 1] == '='))
                {
                    result = ">=";
                }
                else
                {
                    result = ">";
                }
            }
            else if (FExpression[FPos] == 'i')
            {
                if (((FPos + 1) < FMax) && (FExpression[FPos + 1] == 'n'))
                {
                    result = "in";
                }
            }
            FPos += result.Length;
            return result;

        }
        /// <summary>
        /// Matches "and" or "or" case-insensitively. Because spaces were stripped, they directly
        /// follow the previous operand, as in "1&gt;0and2&gt;1". The three-character bound needs
        /// FPos+2 to lie inside the string. Returns "" and leaves the cursor in place when neither
        /// matches.
        /// </summary>
        private string IsBoolOp()
        {
            string result = "";
            if (((FPos + 2) < FMax))
            {
                string s;
                s = FExpression[FPos].ToString() + FExpression[FPos + 1].ToString() + FExpression[FPos + 2].ToString();
                if (s.ToLower() == "and")
                {
                    result = "and";
                }
            }
            if (((FPos + 1) < FMax))
            {
                string s;
                s = FExpression[FPos].ToString() + FExpression[FPos + 1].ToString();
                if (s.ToLower() == "or")
                {
                    result = "or";
                }
            }
            FPos += result.Length;
            return result;
        }
        /// <summary>
        /// Any operator other than AND or OR, in any case, yields false.
        /// </summary>
        bool BoolOperation(bool aExp1, bool aExp2, string aOperator)
        {
            string op;
            bool res = false;
            op = aOperator.ToUpper();
            if (op == "AND")
            {
                res = aExp1 && aExp2;
            }
            else if (op == "OR")
            {
                res = aExp1 || aExp2;
            }
            return res;
        }
        /// <summary>
        /// Scalar operators compare only against the first list element. "in" tests membership with
        /// exact double equality, so "0.1+0.2in(0.3)" is false. An unknown operator yields false.
        /// </summary>
        bool CompOperation(double aZahl1, List<double> aZahl2, string aOperator)
        {
            bool res = false;
            if (aOperator == ">")
            {
                res = aZahl1 > aZahl2[0];
            }
            else if (aOperator == ">=")
            {
                res = aZahl1 >= aZahl2[0];
            }
            else if (aOperator == "=")
            {
                res = aZahl1 == aZahl2[0];
            }
            else if (aOperator == "<=")
            {
                res = aZahl1 <= aZahl2[0];
            }
            else if (aOperator == "<")
            {
                res = aZahl1 < aZahl2[0];
            }
            else if (aOperator == "<>")
            {
                res = !(aZahl1 == aZahl2[0]);
            }
            else if (aOperator == "in")
            {
                res = aZahl2.Contains(aZahl1);
            }
            return res;
        }
        /// <summary>
        /// Division truncates toward zero through the int cast, e.g. 7/2 gives 3 and -7/2 gives -3.
        /// An unknown operator yields 0.
        /// </summary>
        double CalcOperation(double aZahl1, double aZahl2, string aOperator)
        {
            double res = 0;
            if (aOperator == "+")
            {
                res = aZahl1 + aZahl2;
            }
            else if (aOperator == "-")
            {
                res = aZahl1 - aZahl2;
            }
            else if (aOperator == "*")
            {
                res = aZahl1 * aZahl2;
            }
            else if (aOperator == "/")
            {
                res = (int)(aZahl1 / aZahl2);
            }
            return res;
        }
        /// <summary>
        /// Each operand after an and/or is either a comparison or a bracketed nested boolean
        /// expression. Operands are combined into the running result strictly from left to right
        /// without precedence, so "a or b and c" means (a or b) and c.
        /// </summary>
        bool ParseBoolExpression()
        {
            bool ForwardBoolOp, ForwardValue;
            string boolOp;
            int OpenBracketCnt = 0;
            bool finish = false;
            bool InvertResult = false;
            if (FExpression[FPos] == '!')
            {
                InvertResult = true;
                FPos++;
            }

            // A leading '(' is taken as a group around comparisons, so an input such as "(1+2)>2"
            // fails with "compare operator missing".
            if (FExpression[FPos] == '(')
            {
                OpenBracketCnt++;
                FPos++;
            }
            else if (InvertResult)
            {
                RaiseException("syntax error: ! operator requires following brackets ");
            }
            ForwardBoolOp = ParseCompExpression();
            // A ')' right after the first comparison closes this level's own bracket. With no
            // bracket open here, it belongs to the caller, so the chain stops and the ')' is left
            // in place.
            if (((FPos) < FMax) && (FExpression[FPos] == ')'))
            {
                if (OpenBracketCnt > 0)
                {
                    OpenBracketCnt--;
                    FPos++;
                }
                else
                {
                    finish = true;
                }
            }
            if (!finish)
            {
                boolOp = IsBoolOp();
                while (boolOp != "")
                {
                    // The nested call for a bracketed operand stops at its ')', which is consumed
                    // here.
                    if (FExpression[FPos] == '(')
                    {
                        FPos++;
                        ForwardValue = ParseBoolExpression();
                        if (FExpression[FPos] == ')')
                        {
                            ForwardBoolOp = BoolOperation(ForwardBoolOp, ForwardValue, boolOp);
                            FPos++;
                        }
                        else
                        {
                            RaiseException("Syntax error: \")\" missing ");
                        }
                    }
                    else
                    {
                        ForwardValue = ParseCompExpression();
                        ForwardBoolOp = BoolOperation(ForwardBoolOp, ForwardValue, boolOp);
                    }
                    boolOp = IsBoolOp();
                }
            }
            // The two negations cancel when there was no '!', so only the '!' case returns the
            // inverted result.
            if (!InvertResult)
                ForwardBoolOp = !ForwardBoolOp;
            // A bracket opened here but not closed after the first comparison must close after the
            // whole chain, as in "(1>0and2>1)".
            if (OpenBracketCnt > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    OpenBracketCnt--;
                    FPos++;
                }
                else
                {
                    RaiseException("Syntax error: \")\" missing ");
                }
            }
            return !ForwardBoolOp;
        }
        /// <summary>
        /// An optional '(' may enclose the whole comparison; its ')' is required after the
        /// right-hand side.
        /// </summary>
        bool ParseCompExpression()
        {
            double ForwardZahl;
            List<double> Vergleichswert;
            string CompOp;
            int OpenBracketCnt;
            bool Result = false;
            Vergleichswert = new List<double>();
            OpenBracketCnt = 0;
            if (FExpression[FPos] == '(')
            {
                OpenBracketCnt++;
                FPos++;
            }
            ForwardZahl = ParseCalcExpression();
            CompOp = IsCompOp();
            if ((CompOp) != "")
            {
                // Every operator except "in" takes one arithmetic right side. "in" instead takes a
                // bracketed list.
                if (CompOp != "in")
                {
                    Vergleichswert.Add(ParseCalcExpression());
                }
                else
                {
                    ParseArray(Vergleichswert);
                }
                Result = CompOperation(ForwardZahl, Vergleichswert, CompOp);
            }
            else
            {
                RaiseException("Syntax error: compare operator missing ");
            }
            if (OpenBracketCnt > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    OpenBracketCnt--;
                    FPos++;
                }
                else
                {
                    RaiseException("Syntax error: \")\" missing ");
                }
            }
            return Result;
        }
        /// <summary>
        /// Trace of "2+3*4-1": Summe becomes 0+2=2, the running term 3*4 gives 12, Summe becomes
        /// 2+12=14, and the final step gives 14-1=13.
        /// </summary>
        double ParseCalcExpression()
        {

            double ForwardZahl, CalcZahl;
            string CalcOp;
            int OpenBracketCnt;
            double Result = 0;
            OpenBracketCnt = 0;
            if (FExpression[FPos] == '(')
            {
                OpenBracketCnt++;
                FPos++;
            }
            // A leading '-' is read by GetZahl as a sign, so "-3+1" gives -3 added into Summe and
            // then -3+1=-2.
            if (IsDigit(FExpression[FPos]) || (FExpression[FPos] == '-'))
            {
                ForwardZahl = GetZahl();
                // Punkt vor Strich: ForwardZahl ist das laufende Produkt, Summe die Summe davor
                double Summe = 0;
                string SummeOp = "+";

                CalcOp = IsCalcOp();
                while ((CalcOp) != "")
                {
                    // The nested call is entered past the '(', so it does not expect its own ')';
                    // that bracket is consumed here instead.
                    if (FExpression[FPos] == '(')
                    {
                        FPos++;
                        CalcZahl = ParseCalcExpression();
                        if (FExpression[FPos] == ')')
                        {
                            FPos++;
                        }
                        else
                        {
                            RaiseException("Syntax error: \")\" missing ");
                        }
                    }
                    else
                    {
                        CalcZahl = GetZahl();
                    }
                    // + and - close the current term into Summe and start a new term. * and /
                    // extend the current term instead.
                    if (CalcOp == "+" || CalcOp == "-")
                    {
                        Summe = CalcOperation(Summe, ForwardZahl, SummeOp);
                        SummeOp = CalcOp;
                        ForwardZahl = CalcZahl;
                    }
                    else
                    {
                        ForwardZahl = CalcOperation(ForwardZahl, CalcZahl, CalcOp);
                    }
                    CalcOp = IsCalcOp();
                }
                Result = CalcOperation(Summe, ForwardZahl, SummeOp);
            }
            else
            {
                RaiseException("Syntax error: number expected ");
            }

            if (OpenBracketCnt > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    OpenBracketCnt--;
                    FPos++;
                }
                else
                {
                    RaiseException("Syntax error: \")\" missing ");
                }
            }
            return Result;
        }
        /// <summary>
        /// Reads "(n;n;...)" into aArray. The ';' separator leaves ',' free as a decimal comma, so
        /// "(1,5;2)" gives 1.5 and 2. "()" yields an empty list, so an "in" test on it is false.
        /// Returns true or throws.
        /// </summary>
        bool ParseArray(List<double> aArray)
        {
            double elem;
            bool result = true;
            if (FExpression[FPos] == '(')
            {
                FPos++;
                while (FExpression[FPos] != ')')
                {
                    elem = GetZahl();
                    aArray.Add(elem);
                    if (FExpression[FPos] == ';')
                    {
                        FPos++;
                    }
                    else if (FExpression[FPos] != ')')
                    {
                        RaiseException("Syntax error: invalid array element ");
                    }
                }
                if (FExpression[FPos] != ')')
                {
                    RaiseException("Syntax error: invalid array ");
                }
                else
                {
                    FPos++;
                }
            }
            else
            {
                RaiseException("Syntax error: array expected ");
            }
            return result;
        }
        
        /// <summary>
        /// Reads an optional '-' followed by digits, '.' and ','. The first character is skipped
        /// even when it matches neither; the empty string that results makes double.Parse throw
        /// FormatException. Commas become dots and the text is parsed with the invariant culture,
        /// so "2,5" and "2.5" both give 2.5. Text with more than one separator, such as "1.2.3",
        /// throws.
        /// </summary>
        double GetZahl()
        {
            int cnt;
            string ScanStr = "";
            double result = 0;
            if (IsDigit(FExpression[FPos]) || (FExpression[FPos] == '-'))
            {
                ScanStr = FExpression[FPos].ToString();
            }
            cnt = 1;
            while (((FPos + cnt) < FMax) && (IsDigit(FExpression[FPos + cnt]) || (FExpression[FPos + cnt] == '.') || (FExpression[FPos + cnt] == ',')))
            {
                ScanStr += FExpression[FPos + cnt].ToString();
                cnt++;
            }
            FPos += cnt;
            result = double.Parse(ScanStr.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }
        /// <summary>
        /// Empty input returns false without parsing. Otherwise the cursor state is reset, so one
        /// instance can evaluate successive expressions. Only space characters are removed, not
        /// tabs.
        /// </summary>
        public bool ParseBool(string aExp)
        {
            if (aExp.Length > 0)
            {
                FExpression = aExp.Replace(" ", "");
                FMax = FExpression.Length;
                FPos = 0;
                return ParseBoolExpression();
            }
            else
            {
                return false;
            }
        }
    }

}
