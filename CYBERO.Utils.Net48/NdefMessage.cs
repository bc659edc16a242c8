/*
 * Holds NDEF records in a list that the constructor creates empty.
 */
using System.Collections.Generic;

namespace CYBERO.Utils
{
    public class NdefMessage
    {
        public NdefMessage()
        {
            records = new List<NdefRecord>();
        }

        public List<NdefRecord> records;
    }
}
