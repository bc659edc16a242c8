/*
 * Evaluates a boolean expression string made of numeric comparisons joined by and/or, using a
 * recursive-descent parser over a shared cursor. ParseBool strips the spaces and resets the
 * cursor. ParseBoolExpression then calls ParseCompExpression for each comparison, which calls
 * ParseCalcExpression for arithmetic and ParseArray for 'in' lists, and both of those read numbers
 * through GetZahl. Every parse method reads and advances FPos in place, so each one starts where
 * the previous one stopped and must leave FPos just past what it consumed. Syntax errors throw an
 * Exception that carries the current position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYBERO.Utils
{
    public class Expression
    {
        /// <summary>
        /// Expression text with all spaces removed; FPos is the read cursor into it and FMax is its
        /// length, and ParseBool resets both for each call.
        /// </summary>
        private string FExpression = "";
        private int FPos;
        private int FMax;
        private string op = "";
        private double value1, value2;

        public Expression()
        {
            FPos = 0;
        }

        /// <summary>
        /// Appends the current cursor position to the message so the caller can see where parsing
        /// stopped.
        /// </summary>
        private void RaiseException(string aMsg)
        {
            throw new Exception(aMsg + " at Position: " + FPos.ToString());
        }

        private bool IsDigit(char aDigit)
        {
            if ((aDigit >= '0') && (aDigit <= '9'))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Consumes a single arithmetic operator at the cursor and returns it. When none is there
        /// it returns an empty string without moving, and that empty string ends the operator loop
        /// in ParseCalcExpression.
        /// </summary>
        private string IsCalcOp()
        {
            string result = "";
            if ((FPos < FMax) && Array.Exists<char>(new char[] { '+', '-', '/', '*' }, Element => Element == FExpression[FPos]))
            {
                result = FExpression[FPos].ToString();
                FPos++;
            }
            else
                result = "";
            return result;
        }

        /// <summary>
        /// The two-character forms (&lt;=, &lt;&gt;, &gt;=, in) are tried before their
        /// one-character prefixes. The cursor advances by the matched length, so an empty result
        /// leaves it unmoved.
        /// </summary>
        private string IsCompOp()
        {
            string result = "";
            if (FExpression[FPos] == '=')
                result = "=";
            else
                if (FExpression[FPos] == '<')
                if ((FPos + 1 < FMax) && (FExpression[FPos + 1] == '='))
                    result = "<=";
                else
                    if ((FPos + 1 < FMax) && (FExpression[FPos + 1] == '>'))
                    result = "<>";
                else
                    result = "<";
            else
                if (FExpression[FPos] == '>')
                if ((FPos + 1 < FMax) && (FExpression[FPos + 1] == '='))
                    result = ">=";
                else
                    result = ">";
            else
                    if ((FExpression[FPos] == 'i') && (FPos + 1 < FMax) && (FExpression[FPos + 1] == 'n'))
                result = "in";
            FPos = FPos + result.Length;
            return result;
        }

        /// <summary>
        /// Matching is case-insensitive. Because spaces are stripped first, keywords sit directly
        /// against their operands, e.g. "1&lt;2AND3&gt;2".
        /// </summary>
        private string IsBoolOp()
        {
            string result = "";
            if (FPos + 2 < FMax)
            {
                // Hier wird nach 'and' gesucht
                if (FExpression.Substring(FPos, 3).ToLower() == "and")
                    result = "and";
            }
            if (FPos + 1 < FMax)
            {
                // Hier wird nach 'or' gesucht
                if (FExpression.Substring(FPos, 2).ToLower() == "or")
                    result = "or";
            }
            FPos = FPos + result.Length;
            return result;
        }

        private bool BoolOperation(bool aExp1, bool aExp2, string aOperator)
        {
            string opr;
            bool result = false;
            opr = aOperator.ToUpper();
            if (opr == "AND")
            {
                result = aExp1 && aExp2;
            }
            else
                if (opr == "OR")
                result = aExp1 || aExp2;
            return result;
        }

        /// <summary>
        /// Every operator except 'in' compares against the first list element only. 'in' tests
        /// exact double equality against every element, so 2 in (1;2;3) is true.
        /// </summary>
        private bool CompOperation(double aZahl1, List<double> aZahl2, string aOperator)
        {
            bool result = false;
            if (aOperator == ">")
            {
                result = aZahl1 > aZahl2[0];
            }
            else
                if (aOperator == ">=")
            {
                result = aZahl1 >= aZahl2[0];
            }
            else
                if (aOperator == "=")
            {
                result = aZahl1 == aZahl2[0];
            }
            else
                if (aOperator == "<=")
            {
                result = aZahl1 <= aZahl2[0];
            }
            else
                if (aOperator == "<")
            {
                result = aZahl1 < aZahl2[0];
            }
            else
                if (aOperator == "<>")
            {
                result = aZahl1 != aZahl2[0];
            }
            else
                        if (aOperator == "in")
            {
                result = aZahl2.Contains(aZahl1);
            }
            return result;
        }

        private double CalcOperation(double aZahl1, double aZahl2, string aOperator)
        {
            double result = 0;
            if (aOperator == "+")
            {
                result = aZahl1 + aZahl2;
            }
            else
                if (aOperator == "-")
            {
                result = aZahl1 - aZahl2;
            }
            else
                if (aOperator == "*")
            {
                result = aZahl1 * aZahl2;
            }
            else
                if (aOperator == "/")
            {
                // The quotient is cast to int, so division truncates toward zero: 7/2 gives 3 and
                // -7/2 gives -3.
                result = (int)(aZahl1 / aZahl2);
            }
            return result;
        }

        /// <summary>
        /// Parses an optional '!', which must be followed by '(', then one comparison, then any
        /// chain of and/or operands. The chain is folded left to right with no precedence between
        /// the operators, so "a or b and c" evaluates as (a or b) and c.
        /// </summary>
        private bool ParseBoolExpression()
        {
            bool result, value;
            string op;
            int countklammern = 0;
            bool neg = false;
            bool exit = false;
            if (FExpression[FPos] == '!')
            {
                neg = true;
                FPos++;
            }
            if (FExpression[FPos] == '(')
            {
                countklammern++;
                FPos++;
            }
            else
            if (neg)
                RaiseException("syntax error: ! operator requires following brackets ");
            result = ParseCompExpression();
            // A ')' here closes either the bracket opened above or, when none was opened, an
            // enclosing bracket. In the second case the and/or loop is skipped and the ')' is left
            // for the caller to consume.
            if ((FPos < FMax) && (FExpression[FPos] == ')'))
            {
                if (countklammern > 0)
                {
                    countklammern--;
                    FPos++;
                }
                else
                    exit = true;
            }

            if (!exit)
            {
                for (op = IsBoolOp(); op != ""; op = IsBoolOp())
                {

                    // A bracketed operand is parsed recursively. The recursive call stops before
                    // its closing ')' through the exit case above, and that ')' is consumed here.
                    if (FExpression[FPos] == '(')
                    {
                        FPos++;
                        value = ParseBoolExpression();
                        if (FExpression[FPos] == ')')
                        {
                            result = BoolOperation(result, value, op);
                            FPos++;
                        }
                        else
                            RaiseException("Syntax error: \")\" missing ");
                    }
                    else
                    {
                        value = ParseCompExpression();
                        result = BoolOperation(result, value, op);
                    }
                }
            }

            bool returnVal;
            // Negation applies after the whole and/or chain, so "!(1<2and3<4)" inverts the
            // combined result.
            if (neg == false)
                returnVal = result;
            else
                returnVal = !result;

            // Reached when the opening bracket was not already closed after the first comparison.
            // For example, "(1<2and3<4)" ends here on its final ')'.
            if (countklammern > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    countklammern--;
                    FPos++;
                }
                else
                    RaiseException("Syntax error: \")\" missing ");
            }

            return returnVal;
        }

        /// <summary>
        /// Evaluates one comparison: a left arithmetic value, a required operator, then either one
        /// arithmetic value or, for 'in', a bracketed list. A '(' opened here must enclose the
        /// whole comparison and is closed after the right operand.
        /// </summary>
        private bool ParseCompExpression()
        {
            double value1;
            List<double> value2;

            string op;
            int countklammern;
            bool result = false;
            value2 = new List<double>();
            countklammern = 0;
            if (FExpression[FPos] == '(')
            {
                countklammern++;
                FPos++;
            }
            value1 = ParseCalcExpression();
            op = IsCompOp();
            if (op != "")
            {
                if (op != "in")
                {
                    value2.Add(ParseCalcExpression());
                }
                else
                {
                    ParseArray(value2);
                }
                result = CompOperation(value1, value2, op);
            }
            else
                RaiseException("Syntax error: compare operator missing ");
            if (countklammern > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    countklammern--;
                    FPos++;
                }
                else
                    RaiseException("Syntax error: \")\" missing ");
            }
            return result;
        }

        //FPos befindet sich in uns relevanten Ausdruck am Anfang einer Zahl oder ;-(, schliessender Klammer) bzw direkt hinter Operator
        private double ParseCalcExpression()
        {
            double value1, value2;
            string op;
            int countklammern;
            double returnResult = 0;
            countklammern = 0;
            if (FExpression[FPos] == '(')
            {
                countklammern++;
                FPos++;
            }
            if (IsDigit(FExpression[FPos]) || FExpression[FPos] == '-')
            {
                value1 = GetZahl();
                // Punkt vor Strich: value1 ist das laufende Produkt, summe die Summe davor
                double summe = 0;
                string summe_op = "+";

                for (op = IsCalcOp(); op != ""; op = IsCalcOp())
                {
                    if (FExpression[FPos] == '(')
                    {
                        FPos++;
                        value2 = ParseCalcExpression();
                        if (FExpression[FPos] == ')')
                        {
                            FPos++;
                        }
                        else
                            RaiseException("Syntax error: \")\" missing ");
                    }
                    else
                    {
                        value2 = GetZahl();
                    }

                    // Each + or - closes the current term. Trace for "10-2*3": value1=10; at '-'
                    // summe becomes 0+10 and summe_op becomes '-', and value1=2; at '*' value1
                    // becomes 6; the final step gives 10-6=4.
                    if (op == "+" || op == "-")
                    {
                        summe = CalcOperation(summe, value1, summe_op);
                        summe_op = op;
                        value1 = value2;
                    }
                    else
                        value1 = CalcOperation(value1, value2, op);
                }
                // Folds the last pending term into the total. With no operators this is 0+value1,
                // so "7" gives 7.
                returnResult = CalcOperation(summe, value1, summe_op);
            }
            else
                RaiseException("Syntax error: number expected ");
            if (countklammern > 0)
            {
                if (FExpression[FPos] == ')')
                {
                    countklammern--;
                    FPos++;
                }
                else
                    RaiseException("Syntax error: \")\" missing ");
            }
            return returnResult;
        }

        /// <summary>
        /// Reads "(n1;n2;...)" into aArray and consumes both brackets. Elements are separated by
        /// ';' because GetZahl treats ',' as a decimal separator. An empty list "()" adds nothing
        /// and still succeeds.
        /// </summary>
        private bool ParseArray(List<double> aArray)
        {
            double zahl;
            bool result = true;
            if (FExpression[FPos] == '(')
            {
                FPos++;
                while (FExpression[FPos] != ')')
                {
                    zahl = GetZahl();
                    aArray.Add(zahl);
                    if (FExpression[FPos] == ';')
                    {
                        FPos++;
                    }
                    else
                        if (FExpression[FPos] != ')')
                        RaiseException("Syntax error: invalid array element ");
                }
                if (FExpression[FPos] != ')')
                    RaiseException("Syntax error: invalid array ");
                else
                {
                    FPos++;
                }
            }
            else
                RaiseException("Syntax error: array expected ");
            return result;
        }

        /// <summary>
        /// Reads a leading digit or '-' followed by digits, '.' or ','. Each ',' becomes '.' before
        /// the culture-invariant parse, so "3,5" and "3.5" both give 3.5, while "1.2.3" makes
        /// double.Parse throw a FormatException.
        /// </summary>
        private double GetZahl()
        {
            int i;
            string zahl = "";
            char c;
            if (IsDigit(FExpression[FPos]) || FExpression[FPos] == '-')//hier ist FPos am Besten auf dem ersten Zeichen der Zahl
            {
                c = FExpression[FPos];
                zahl = c.ToString();
            }

            for (i = 1; (FPos + i < FMax) && (IsDigit(FExpression[FPos + i]) || (FExpression[FPos + i] == '.') || (FExpression[FPos + i] == ',')); i++)
            {
                c = FExpression[FPos + i];
                zahl = zahl + c;
            }
            // The cursor ends on the first character that is not part of the number, ready for
            // IsCalcOp or IsCompOp.
            FPos = FPos + i;
            return double.Parse(zahl.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty input returns false without parsing. Removing all spaces is why operators and
        /// keywords need no separators. Resetting the cursor lets one instance evaluate several
        /// expressions in turn.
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
            return false;
        }
    }
}
