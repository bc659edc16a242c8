/*
 * Normalizes a code string into dash-separated groups. Letters and digits are kept, a dash goes
 * between each letter run and digit run, a run of spaces or dashes becomes one dash, and other
 * characters are dropped. For example, "AB12 CD" becomes "AB-12-CD".
 */
using System.Text;

namespace CYBERO.Utils
{
    public class RNConverter
    {
        public static string Convert(string aRN)
        {
            StringBuilder ret = new StringBuilder(aRN.Length);
            // Trimming first keeps leading or trailing spaces from producing edge dashes, but a
            // leading or trailing '-' still produces one.
            string RN = aRN.Trim();

            int segments = 0;
            // Starting at 0 means the first letter or digit never gets a dash in front of it.
            int laststate = 0; //0 none, 1 char, 2 digit, 3 separator

            for (int i = 0; i < RN.Length; i++)
            {
                if (char.IsLetter(RN[i]))
                {
                    if (laststate == 1) //Last char was also a letter, no insert separator
                        ret.Append(RN[i]);
                    else //Insert separator if last char was a digit
                    {
                        segments++;
                        if (laststate == 2) ret.Append("-");
                        ret.Append(RN[i]);
                    }
                    laststate = 1;
                }
                else if (char.IsDigit(RN[i]))
                {
                    if (laststate == 2) //Last char was also a digit
                        ret.Append(RN[i]);
                    else
                    {
                        segments++;
                        if (laststate == 1) ret.Append("-");
                        ret.Append(RN[i]);
                    }
                    laststate = 2;
                }
                else if (RN[i] == '-' || RN[i] == ' ')
                {
                    // Only the first separator in a run emits a dash, so "A - 1" yields "A-1".
                    if (laststate != 3)
                    {
                        segments++;
                        ret.Append("-");
                    }
                    laststate = 3;
                }
            }

            return ret.ToString();
        }
    }
}
