/*
 * Holds one decoded license record, whose six fields LizObject.ParseStream fills from a
 * semicolon-separated line.
 */
using System;

namespace CYBERO.Base.Liz
{
    public class LizLine
    {
        public DateTime DatumVon;
        public DateTime DatumBis;
        public string Typ = "";
        public string Value = "";
        public int Anzahl = 0;
        public int ModulID = 0;

        public LizLine()
        { }

        /// <summary>
        /// Builds the text logged at level 5 after each parsed line; dates use the current
        /// culture's default DateTime format.
        /// </summary>
        public string PrintLine()
        {
            string str = "";
            str = "Typ: " + this.Typ;
            str = str + " Value: " + this.Value;
            str = str + " DatumVon: " + this.DatumVon.ToString();
            str = str + " DatumBis: " + this.DatumBis.ToString();
            str = str + " Anzahl: " + this.Anzahl.ToString();
            str = str + " ModulID: " + this.ModulID.ToString();
            return str;
        }
    }
}
