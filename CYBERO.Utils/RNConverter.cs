/*
 * Normalizes a string by trimming it, keeping letters and digits, putting one dash wherever a run
 * of letters meets a run of digits, turning each run of spaces or dashes into a single dash and
 * dropping every other character. For example "AB 12cd" becomes "AB-12-cd": the blank yields the
 * dash after "AB", and the switch from "2" to "c" adds the second one.
 */
using System.Text;

namespace CYBERO.Utils {
    public class RNConverter {
        public static string Convert(string aRN) {
            var sb = new StringBuilder(aRN.Length);
            var rn = aRN.Trim();
            int numDash = 0;
            int modus = 0;

            // Status-Machine:
            // 0 - unbekannt (Blank)
            // 1 - Buchstabe
            // 2 - Ziffer
            // 3 - Dash

            for (int i = 0; i < rn.Length; i++) {

                if (char.IsLetter(rn[i]) == true) {
                    if (modus != 1) {
                        numDash++;
                        // A dash is added here only when coming straight from a digit; after a
                        // blank or dash one was already appended, so dashes are never doubled.
                        if (modus == 2) {
                            sb.Append("-");
                        }
                        sb.Append(rn[i]);
                    } else {
                        sb.Append(rn[i]);
                    }
                    modus = 1;
                } else
                if (char.IsDigit(rn[i]) == true) {
                    if (modus != 2) {
                        numDash++;
                        // Same rule in the other direction: a dash only on a direct
                        // letter-to-digit switch.
                        if (modus == 1) {
                            sb.Append("-");
                        }
                        sb.Append(rn[i]);
                    } else {
                        sb.Append(rn[i]);
                    }
                    modus = 2;
                } else
                if (rn[i] == '-' || rn[i] == ' ') {
                    // A run of several spaces or dashes gives one dash, because the mode stays 3
                    // until a letter or digit arrives.
                    if (modus != 3) {
                        numDash++;
                        sb.Append("-");
                    }
                    modus = 3;
                }
            }

            return sb.ToString();
        }
    }
}
