using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CYBERO.Utils
{
	/// <summary>
	/// Turns a condition string into a bool in three steps: substitute the :parameters, evaluate
	/// the registered functions from the innermost call outwards, then hand the resulting text to
	/// Expression.ParseBool.
	/// </summary>
	public class ExpressionParser
	{
		List<string> FParaNames = new List<string>();
		List<string> FParaValues = new List<string>();
		List<ParseFunctionEntry> FParseFunctions = new List<ParseFunctionEntry>();

		public ExpressionParser()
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
		/// Replaces every occurrence of oldValue, matched by comparisonType. oldValue must be
		/// non-empty; ReplaceParams only passes names that start with ':'.
		/// </summary>
		public static string StrReplace(string str,
					  string oldValue, string newValue,
					  StringComparison comparisonType)
		{
			  // Check inputs.
			  if (str.Length == 0)
			  {
				// Same as original .NET C# string.Replace behavior.
				return str;
			  }

			  // Prepare string builder for storing the processed string.
			  StringBuilder resultStr = new StringBuilder(str.Length);

			  // Analyze the replacement: replace or remove.
			  bool isReplacementNullOrEmpty = String.IsNullOrEmpty(newValue);

			  // Replace all values.
			  const Int32 valueNotFound = -1;
			  Int32 foundAt;
			  Int32 startSearchFromIndex = 0;
			  // Each search resumes after the replaced text, so inserted text is never scanned
			  // again by this call.
			  while ((foundAt = str.IndexOf(oldValue, startSearchFromIndex,
											comparisonType)) != valueNotFound)
			  {
				// Append all characters until the found replacement.
				Int32 charsUntilReplacment = foundAt - startSearchFromIndex;
				bool isNothingToAppend = charsUntilReplacment == 0;
				if (!isNothingToAppend)
				{
				  resultStr.Append(str, startSearchFromIndex, charsUntilReplacment);
				}

				// Process the replacement.
				if (!isReplacementNullOrEmpty)
				{
				  resultStr.Append(newValue);
				}

				// Prepare start index for the next search.
				// This needed to prevent infinite loop, otherwise method always start search
				// from the start of the string. For example: if an oldValue == "EXAMPLE", newValue ==
				// "example" and comparisonType == "any ignore case" will conquer to replacing:
				// "EXAMPLE" to "example" to "example" to "example" … infinite loop.
				startSearchFromIndex = foundAt + oldValue.Length;
				if (startSearchFromIndex == str.Length)
				{
				  // It is end of the input string: no more space for the next search.
				  // The input string ends with a value that has already been replaced.
				  // Therefore, the string builder with the result is complete and no further action is required.
				  return resultStr.ToString();
				}
			  }

			  // Append the last part to the result.
			  Int32 charsUntilStringEnd = str.Length - startSearchFromIndex;
			  resultStr.Append(str, startSearchFromIndex, charsUntilStringEnd);

			  return resultStr.ToString();
		}

		private string ReplaceParams(string aString)
		{
			string result = aString;
			// längere Namen zuerst, damit :SPEED nicht einen Teil von :SPEEDMAX ersetzt
			foreach (int i in Enumerable.Range(0, FParaNames.Count).OrderByDescending(x => FParaNames[x].Length))
			{
				// Names are stored uppercase, so the match ignores case. Values are inserted
				// exactly as given.
				result = StrReplace(result, FParaNames[i], FParaValues[i], StringComparison.OrdinalIgnoreCase);
			}
			return result;
		}

		/// <summary>
		/// Each FindFunction call resolves exactly one call. The loop repeats until no registered
		/// name followed by '(' with balanced parentheses remains.
		/// </summary>
		private string ParseFunctions(string aString)
		{
			bool ready = false;
			string result = aString;
			while (ready == false)
			{
				ready = FindFunction(ref result) == false;
			}
			return result;
		}

		private bool FindFunction(ref string aString)
		{
			int posKlammerauf, posKlammerzu, i1, i2, countklammern;
			string exp_vorher, exp_params, strToUp;
			bool found = false;

			// Runs from the last-registered function to the first, so an entry added later with
			// the same name shadows the built-in one. Names match as substrings, so "xcount(" is
			// also taken as "count(".
			for (i2 = FParseFunctions.Count - 1; found == false && i2 >= 0; i2--)
			{
				strToUp = FParseFunctions[i2].Name.ToUpper();
				// Only the first occurrence of a name is handled per pass; later ones are picked
				// up by the next pass of ParseFunctions.
				if (aString.ToUpper().IndexOf(strToUp + "(") > -1)
				{
					posKlammerauf = aString.ToUpper().IndexOf(strToUp + "(");//das Schlüsselwort finden
					i1 = posKlammerauf + strToUp.Length + 1;//Offset'von vorne
					countklammern = 1;//eine Klammer-auf gefunden
					// Example for "max(1;(2))": i1 = 4. The ')' at index 9 brings the count to 0
					// and the loop ends with posKlammerzu = 10. Minus 2 gives 8, the last
					// character of the arguments, so exp_params = "1;(2)".
					for (posKlammerzu = i1; posKlammerzu < aString.Length && countklammern > 0; posKlammerzu++)//countklammern reguliert's
					{
						if (aString[posKlammerzu] == '(')
							countklammern++;//+ wenn Klammer-auf gefunden wird
						else if (aString[posKlammerzu] == ')')//- wenn Klammer-zu gefunden wird
							countklammern--;
					}//ist countklammern = 0, dann wurden alle Klammern geschlossen!
					posKlammerzu = posKlammerzu - 2;//-2 weil am Schluss noch posKlammerzu++ aufgeführt wird, welches hier nicht gewünscht ist
					// On unbalanced parentheses the text is left unchanged and the next function
					// name is tried.
					if (countklammern == 0)
					{
						exp_vorher = aString.Substring(0, posKlammerauf);
						exp_params = aString.Substring(i1, posKlammerzu - i1 + 1);//interessante Expression + Param'd extrahieren
						// The argument text is parsed first, so nested calls are evaluated before
						// the enclosing one. Only the text before the call and after its closing
						// ')' is kept.
						exp_vorher += FParseFunctions[i2].Fu(ParseFunctions(exp_params));//innere Funktionen zuerst, hier wird die Funktion aufgerufen, Parameter: Param'd
						exp_vorher += aString.Substring(posKlammerzu + 2);//den vorher noch abgetrennten Rest draufhängen ;)
						aString = exp_vorher;
						found = true;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// count(b in (a;b;b)) gives 2. count(a;b;c) gives 3. The " in " form needs spaces on both
		/// sides. Without it the result is separators + 1, so an empty argument counts as 1.
		/// </summary>
		private string Fu_Count(string aParam)
		{
			// count itemindex in (items) => count of matching itemindex
			// count(items) => count of items
			string[] splitted;
			String[] sep = new String[] { " in " };

			string foundStr;
			string[] group;
			string result = "";
			int counter, i;

			splitted = aParam.Split(sep, StringSplitOptions.None);
			counter = 0;
			if (splitted.Length == 2)
			{
				foundStr = splitted[0].Trim().Replace("\"", "");
				// Removes quotes and all leading '(' and trailing ')' of the list. Items are
				// compared exactly after trimming.
				splitted[1] = splitted[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
				group = splitted[1].Split(';');
				for (i = 0; i < group.Length; i++)
				{
					group[i] = group[i].Trim();
					if (group[i] == foundStr)
						counter++;
				}
				result = counter.ToString();
			}
			else
				result = (CountChar(aParam, ';') + 1).ToString();
			return result;
		}

		/// <summary>
		/// Items that are not numbers are skipped. A comma is read as a decimal point, so "1,5"
		/// adds 1.5. The output always uses a point.
		/// </summary>
		private string Fu_Sum(string aParam)
		{
			double result = 0;
			double zahl = 0;

			foreach (string item in aParam.Split(';'))
			{
				if (double.TryParse(item.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out zahl))
				{
					result += zahl;
				}
			}
			return result.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// If no item is a number, double.MinValue is returned as text.
		/// </summary>
		private string Fu_Max(string aParam)
		{
			double result = double.MinValue;
			double zw;

			foreach (string item in aParam.Split(';'))
			{
				if (double.TryParse(item.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out zw))
				{
					if (zw > result)
						result = zw;
				}
			}
			return result.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// If no item is a number, double.MaxValue is returned as text.
		/// </summary>
		private string Fu_Min(string aParam)
		{
			double result = double.MaxValue;
			double zw;

			foreach (string item in aParam.Split(';'))
			{
				if (double.TryParse(item.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out zw))
				{
					if (zw < result)
						result = zw;
				}
			}
			return result.ToString(CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Divides by the count of all items, numeric or not, so avg(2;x) gives 1. An empty
		/// argument gives 0.
		/// </summary>
		private string Fu_Avg(string aParam)
		{
			string[] items;
			double result = 0;

			items = aParam.Split(';');
			if (items.Length != 0)
			{
				for (int i = 0; i < items.Length; i++)
				{
					double zw;
					if (double.TryParse(items[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out zw))
					{
						result += zw;
					}
				}
				result /= items.Length;
			}
			return result.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// last(b in (a;b;b)) gives 2, and -1 if nothing matches. Without " in ", the last item is
		/// parsed as a number; a failed parse leaves 0.
		/// </summary>
		private string Fu_Last(string aParam)
		{
			// sucht den Eintrag im Array von Hinten nach Vorne
			// last(itemindex in (items)) liefert den Index des letzten Eintrags in items, der mit itemindex uebereinstimmt, sonst -1
			// last(items) liefert den letzten Eintrag von items, oder 0 wenn er keine Zahl ist.
			string[] splitted;
			String[] sep = new String[] { " in " };
			string foundStr;
			string[] group;
			double result = -1;
			int i;

			splitted = aParam.Split(sep, StringSplitOptions.None);
			if (splitted.Length == 2)
			{
				foundStr = splitted[0].Trim().Replace("\"", "");
				splitted[1] = splitted[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
				group = splitted[1].Split(';');
				for (i = group.Length - 1; i >= 0; i--)
				{
					group[i] = group[i].Trim();
					if (group[i] == foundStr)
					{
						result = i;
						break;
					}
				}
			}
			else //MultiContext: last(DPTLM.Forwarded) -> liefert den letzten Eintrag der Laufzettel
			{
				result = 0;
				group = aParam.Trim().Split(';');
				if (group.Length != 0)
				{
					double.TryParse(group[group.Length - 1].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
					return result.ToString(CultureInfo.InvariantCulture);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// first(b in (a;b;b)) gives 1, and -1 if nothing matches. Without " in ", the first item
		/// is parsed as a number; a failed parse leaves 0.
		/// </summary>
		private string Fu_First(string aParam)
		{
			// sucht den Eintrag im Array von vorne nach hinten
			// first(itemindex in (items)) liefert den Index des ersten Eintrags in items, der mit itemindex uebereinstimmt, sonst -1
			// first(items) liefert den ersten Eintrag von items, oder 0 wenn er keine Zahl ist.
			string[] splitted;
			String[] sep = new String[] { " in " };
			string foundStr;
			string[] group;
			double result = -1;
			int i;

			splitted = aParam.Split(sep, StringSplitOptions.None);
			if (splitted.Length == 2)
			{
				foundStr = splitted[0].Trim().Replace("\"", "");
				splitted[1] = splitted[1].Replace("\"", "").Trim().TrimStart('(').TrimEnd(')');
				group = splitted[1].Split(';');
				for (i = 0; i < group.Length; i++)
				{
					group[i] = group[i].Trim();
					if (group[i] == foundStr)
					{
						result = i;
						break;
					}
				}
			}
			else //MultiContext: first(DPTLM.Forwarded) -> liefert den ersten Eintrag der Laufzettel
			{
				result = 0;
				group = aParam.Trim().Split(';');
				if (group.Length != 0)
				{
					double.TryParse(group[0].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
					return result.ToString(CultureInfo.InvariantCulture);
				}
			}
			return result.ToString();
		}

		private int CountChar(string aSearchStr, char aSearchChar)
		{
			int result = 0;
			string i = aSearchStr;
			for (int c = 0; c < i.Length; c++)
			{
				if (i[c] == aSearchChar)
					result++;
			}
			return result;
		}


		/// <summary>
		/// The name is stored uppercase with a leading ':', e.g. "speed" becomes ":SPEED". Adding
		/// the same name again overwrites its value. An empty name is ignored.
		/// </summary>
		public void AddPara(string aName, string aValue)
		{
			int pos = 0;
			string newName = "";

			if (aName.Length > 0)
			{
				if (aName[0] == ':')
				{
					newName = aName;
				}
				else
				{
					newName = ":" + aName;
				}
				pos = FParaNames.IndexOf(newName.ToUpper());
				if (pos > -1)
					FParaValues[pos] = aValue;
				else
				{
					FParaNames.Add(newName.ToUpper());
					FParaValues.Add(aValue);
				}
			}
		}

		/// <summary>
		/// Empty or blank names and null delegates are ignored. Duplicate names are kept, and
		/// FindFunction prefers the later entry.
		/// </summary>
		public void AddFunction(string aName, ParseFunction aFunction)
		{
			if ((aName.Trim() != "") && (aFunction != null))
			{
				ParseFunctionEntry entry = new ParseFunctionEntry();
				entry.Name = aName;
				entry.Fu = aFunction;
				FParseFunctions.Add(entry);
			}
		}

		/// <summary>
		/// Parameters are replaced before functions are parsed, so function arguments may contain
		/// :parameters. An empty result gives false without calling Expression.
		/// </summary>
		public bool ParseBoolean(string aString)
		{
			bool result = false;
			string newString = "";
			// Parameter ersetzen
			newString = ReplaceParams(aString);
			// Funktionen parsen
			newString = ParseFunctions(newString);
			// Boolsche Expression parsen
			if (newString.Length > 0)
			{
				Expression expr = new Expression();
				result = expr.ParseBool(newString);
			}
			else
				result = false;
			return result;
		}
	}
}
