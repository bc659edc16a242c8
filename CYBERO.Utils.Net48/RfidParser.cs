using System;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    public class RfidParser
    {
        /// <summary>
        /// Interface to logging system using LoggingDelegate
        /// </summary>
        public LoggingDelegate OnWriteLog
        {
            get
            {
                return fWriteLog;
            }
            set
            {
                fWriteLog = value;
            }
        }

        /// <summary>
        /// Interface to logging system using LoggingDelegateEx
        /// </summary>
        public LoggingDelegateEx OnWriteLogEx
        {
            get
            {
                return fWriteLogEx;
            }
            set
            {
                fWriteLogEx = value;
            }
        }

        /// <summary>
        /// Log prefix at the beginning of each message. Used to distinguish log source
        /// </summary>
        protected string LogPrefix = "";

        /// <summary>
        /// Defines class for LoggingDelegateEx
        /// </summary>
        public string LogExClass = "";

        /// <summary>
        /// Local log handler
        /// </summary>
        protected LoggingDelegate fWriteLog = null;

        /// <summary>
        /// Local LoggingDelegateEx handler
        /// </summary>
        protected LoggingDelegateEx fWriteLogEx = null;

        //Privates
        private byte[] buffer;
        private const byte CASCADE_TAG = 0x88;
        private const byte CC_MAGIC_BYTE = 0xE1;
        private const int DATA_BEGIN = 0x10;
        private const short TLV_EMPTY = 0x00;
        private const short TLV_LOCK_CTRL = 0x01;   //Lock Control TLV
        private const short TLV_MEM_CTRL = 0x02;    //Memory Control TLV
        private const short TLV_NDEF_MSG = 0x03;    //NDEF Message TLV
        private const short TLV_PROPRITARY = 0xFD;  //Proprietary TLV
        private const short TLV_TERMINATOR = 0xFE;  //Terminator TLV
        private const short TNF_EMPTY = 0x00;  //Empty ID Length Field absent Empty record, no payload, no payload type 
        private const short TNF_WELL_KNOWN = 0x01;  //NFC Forum well-known type [NFC RTD] record of NFC Forum well-known type [NFC RTD]
        private const short TNF_MIME_MEDIA = 0x02;  //Media-type as defined in RFC 2046 [RFC 2046] Media type record, payload typically contains a custom binary payload, for example a business card or a Bluetooth pairing record; For example, the MIME Type record in Android
        private const short TNF_ABSOLUTE_URI = 0x03;    //Absolute URI as defined in RFC 3986 [RFC 3986]
        private const short TNF_EXTERNAL_TYPE = 0x04;  //NFC Forum external type [NFC RTD] Pure external type record, used for custom payloads that have no local relation to the containing NDEF message; Typically, the custom payload has an existing counterpart that is not transported over NFC such as MIME media counterpart; In Android, the External Type record can be used to point to portable Android application code
        private const short TNF_UNKNOWN = 0x05;  //No payload type Payload Type is unknown
        private const short TNF_UNCHANGED = 0x06;  //The payload type is omitted, and must be the same as the previous record in this NDEF message. This is used to create payloads split across multiple ndef records, which mean that the library only provides limited verification that the type (and id) are the same
        private const short TNF_RESERVED = 0x07;  //Payload Type format is reserved

        private const string RTD_TEXT = "T";
        private const string RTD_URI = "U";
        private const string RTD_SMART_POSTER = "Sp";
        private const string RTD_ALTERNATIVE_CARRIER = "ac";
        private const string RTD_HANDOVER_CARRIER = "Hc";
        private const string RTD_HANDOVER_REQUEST = "Hr";
        private const string RTD_HANDOVER_SELECT = "Hs";

        /// <summary>
        /// Object constructor
        /// </summary>
        public RfidParser()
        {
            // A new parser holds 192 zero bytes until ReadFromHex or ReadFromByteArray replaces
            // the buffer.
            buffer = new byte[192];
        }

        /// <summary>
        /// Convert a hexadecimal string to ascii
        /// </summary>
        /// <param name="aHexString">Hex string to convert</param>
        /// <returns>Ascii string of hex string</returns>
        private string ConvertHex(String aHexString)
        {
            // Each hex pair becomes one character, and 00 becomes '.', so "4800" gives "H.".
            // Invalid hex or an odd length returns an empty string.
            try
            {
                string result = string.Empty;
                for (int i = 0; i < aHexString.Length; i += 2)
                {
                    string aux = string.Empty;
                    aux = aHexString.Substring(i, 2);
                    uint value = Convert.ToUInt32(aux, 16);

                    char ch = Convert.ToChar(value);
                    if (ch == 0) ch = '.';

                    result += ch.ToString();
                }
                return result;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Convert hex string to byte array
        /// </summary>
        /// <param name="aHexString">Hex string to convert</param>
        /// <returns>Byte array</returns>
        private byte[] ConvertToByte(String aHexString)
        {
            // The result is always 1024 bytes, and unused tail bytes stay zero. Each two hex
            // characters give one byte, so "04A1" gives 0x04, 0xA1. Invalid hex, an odd length or
            // more than 2048 characters stop the conversion, and the bytes converted so far are
            // returned.
            byte[] result = new byte[1024];
            try
            {
                int index = 0;
                for (int i = 0; i < aHexString.Length; i += 2)
                {
                    string aux = string.Empty;
                    aux = aHexString.Substring(i, 2);
                    byte value = Convert.ToByte(aux, 16);
                    result[index] = value;
                    index++;
                }
                return result;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
            return result;
        }

        /// <summary>
        /// Convert a byte array to string
        /// </summary>
        /// <param name="aBytes">The bytes to convert</param>
        /// <returns>String of bytes</returns>
        private String ByteArrayToString(byte[] aBytes)
        {
            // {0x0A, 0xFF} gives "0AFF"; BitConverter separates bytes with '-', which is removed
            // here.
            string hex = BitConverter.ToString(aBytes);
            return hex.Replace("-", "");
        }

        /// <summary>
        /// Clears the buffer
        /// </summary>
        public void Clear()
        {
            Array.Clear(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Read input from hex string
        /// </summary>
        /// <param name="aHexString">String of hex data</param>
        /// <returns>Returns true on success</returns>
        public bool ReadFromHex(string aHexString)
        {
            // Always returns true; a conversion error leaves a partly filled buffer.
            buffer = ConvertToByte(aHexString);
            return true;
        }

        /// <summary>
        /// Read input from a byte array
        /// </summary>
        /// <param name="aBytes">Byte array to read from</param>
        /// <returns>Returns true on success</returns>
        public bool ReadFromByteArray(byte[] aBytes)
        {
            // Keeps a reference to the caller's array, so a later Clear zeroes the caller's data
            // too.
            buffer = aBytes;
            return true;
        }

        /// <summary>
        /// Get the tag's UID
        /// </summary>
        /// <param name="aUid">UID out parameter</param>
        /// <returns>Returns true on success - false in case of checksum error</returns>
        public bool GetUid(ref string aUid)
        {
            //Move bytes 0-3 and 4-7 into new array
            byte[] id_array = new byte[7];   //UID array
            byte[] chksum_array = new byte[2];   //Checksum array
            // Bytes 0-2 and 4-7 form the 7-byte UID, and the check bytes at 3 and 8 are left out
            // of it. The buffer needs at least 9 bytes.
            Array.Copy(buffer, 0, id_array, 0, 3);
            Array.Copy(buffer, 4, id_array, 3, 4);

            Array.Copy(buffer, 3, chksum_array, 0, 1);
            Array.Copy(buffer, 8, chksum_array, 1, 1);

            //Lowbyte Checksum
            byte checksum = (byte)(buffer[0x00] ^ buffer[0x01] ^ buffer[0x02] ^ CASCADE_TAG);

            //Highbyte Checksum
            byte checksum_high = (byte)(buffer[0x04] ^ buffer[0x05] ^ buffer[0x06] ^ buffer[0x07]);

            // Byte 3 must equal bytes 0-2 XORed with CASCADE_TAG, and byte 8 must equal bytes 4-7
            // XORed. Example: 04 A1 B2 gives 04^A1^B2^88 = 9F. The UID is still returned when a
            // check fails; only the result is false.
            bool result = (chksum_array[0] == checksum) && (chksum_array[1] == checksum_high);

            aUid = ByteArrayToString(id_array);
            WriteLog("UID: " + aUid, 20);
            return result;
        }

        /// <summary>
        /// Get the NDEF message from the tag
        /// </summary>
        /// <param name="aNdefMsg">NDEF message out parameter</param>
        /// <returns>True on success</returns>
        public bool GetNdefMessage(ref NdefMessage aNdefMsg)
        {
            bool result = true;

            // A buffer without a byte at 0x10 has no data area to parse.
            if (buffer == null || buffer.Length <= DATA_BEGIN)
            {
                return false;
            }

            // A wrong capability byte only marks the result as failed; the data area is still
            // parsed.
            if (buffer[0x0C] != CC_MAGIC_BYTE)
            {
                result = false;
            }

            int ndfeBlockStart = 0;
            int lastPosition = 0;
            while (true) //Loop minimum runs onetime
            {
                // ndfeBlockStart is 0 only on the first pass, so DATA_BEGIN is used once. Later
                // passes follow the last terminator found.
                if (ndfeBlockStart == 0) ndfeBlockStart = DATA_BEGIN;
                else ndfeBlockStart = lastPosition + 1;

                if (ndfeBlockStart >= buffer.Length)
                {
                    break;
                }

                //ndef block start marker?
                byte ndfe_marker = buffer[ndfeBlockStart];
                short ndfeDataLength = 0;

                if (ndfe_marker == TLV_NDEF_MSG)
                {
                    //Next block is ndef block
                    WriteLog("NDEF-Block erkannt.", 20);

                    if (ndfeBlockStart + 1 >= buffer.Length)
                    {
                        result = false;
                        break;
                    }

                    bool longBlock = false;
                    // 0xFF after the 0x03 marker selects the long form, where the next two bytes
                    // hold the length big-endian. Example: 03 FF 01 2C gives 300 bytes starting at
                    // offset +4. Otherwise the single byte is the length, so 03 0D gives 13 bytes
                    // starting at +2.
                    if (buffer[ndfeBlockStart + 1] == 0xFF) longBlock = true;
                    else longBlock = false;
                    //Calc length of ndef block
                    if (longBlock)
                    {
                        //next two bytes give length of data block
                        if (ndfeBlockStart + 4 > buffer.Length)
                        {
                            result = false;
                            break;
                        }
                        ndfeDataLength = (short)((buffer[ndfeBlockStart + 2] << 8) | buffer[ndfeBlockStart + 3]); // big-endian
                    }
                    else
                    {
                        ndfeDataLength = buffer[ndfeBlockStart + 1];
                    }

                    int dataStart = ndfeBlockStart + (longBlock ? 4 : 2);
                    // The length is held in a short, so two-byte lengths of 0x8000 and above
                    // become negative and are rejected here. A block running past the end of the
                    // buffer is rejected as well.
                    if (ndfeDataLength < 0 || dataStart + ndfeDataLength > buffer.Length)
                    {
                        result = false;
                        break;
                    }

                    byte[] ndfeDataBlock = new byte[ndfeDataLength];
                    if (longBlock)
                    {
                        Array.Copy(buffer, ndfeBlockStart + 4, ndfeDataBlock, 0,
                                            (int)ndfeDataLength);
                    }
                    else
                    {
                        Array.Copy(buffer, ndfeBlockStart + 2, ndfeDataBlock, 0,
                                            (int)ndfeDataLength);
                    }

                    //Parse NDFE block
                    if (!ParseNdefMessage(ndfeDataBlock, ref aNdefMsg)) result = false;
                }
                else
                {
                    //Should be no Ndef record
                }

                //Check for further NFDEF message blocks
                lastPosition = Array.IndexOf(buffer, (byte)TLV_TERMINATOR, ndfeBlockStart + ndfeDataLength);
                // The terminator 0xFE is searched from the block start plus its length, and the
                // next pass starts one byte after it. When no further terminator exists the loop
                // ends. For a marker other than 0x03 the length is 0, so the search starts at the
                // marker itself.
                if (lastPosition < 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Parse NDEF message
        /// </summary>
        /// <param name="aDataBlock">Data to parse</param>
        /// <param name="aNdefMsg">Returns readable Ndef message</param>
        /// <returns>True on success</returns>
        private bool ParseNdefMessage(byte[] aDataBlock, ref NdefMessage aNdefMsg)
        {
            // Parses the single record at the start of the block. At least three bytes are needed:
            // the flag byte, byte 1 and the first length byte.
            if (aDataBlock == null || aDataBlock.Length < 3)
            {
                return false;
            }

            byte hb_one_byte = aDataBlock[0];
            bool message_begin = ((hb_one_byte & 0x80) == 0x80); //mb
            bool message_end = ((hb_one_byte & 0x40) == 0x40); //me
            bool chunck = ((hb_one_byte & 0x20) == 0x20); //cf
            bool short_payload_length = ((hb_one_byte & 0x10) == 0x10); //sr - if true then single byte else 4 byte payload length
            bool id_length = ((hb_one_byte & 0x08) == 0x08);  //il
            byte tnf = (byte)(hb_one_byte & 0x07);

            byte id_length_value = 0;
            uint payload_length = 0;
            byte type_length = 0;
            byte type = 0;

            // Positions start from the layout with a four-byte payload length and the IL bit set;
            // the flags below shift them.
            int type_length_fieldpos = 6; //Position of byte holding payload type length value if id field exists
            int type_field_pos = 7; //Position of payload type value in byte array if id-field exists
            int payload_fieldpos = 8; //Position of payload value in byte array if id-field exists
            int id_field_pos = 9; //Position of id value in byte array if id-field exists

            id_length_value = aDataBlock[1];
            // With the SR bit set, one length byte replaces four, so every later position moves
            // down by 3.
            if (short_payload_length) //Is single byte payload
            {
                type_length_fieldpos -= 3;
                type_field_pos -= 3;
                payload_fieldpos -= 3;
                id_field_pos -= 3;
                payload_length = aDataBlock[2];
            }
            else //Payload length is 4 byte
            {
                if (aDataBlock.Length < 6)
                {
                    return false;
                }
                byte[] tmp = new byte[4];
                Array.Copy(aDataBlock, 2, tmp, 0, 4);
                // Reversed so that BitConverter on a little-endian host reads the big-endian
                // length. Example: 00 00 01 00 gives 256.
                Array.Reverse(tmp);
                payload_length = BitConverter.ToUInt32(tmp, 0);
            }

            if (id_length)
            {
                if (type_length_fieldpos >= aDataBlock.Length)
                {
                    return false;
                }
                type_length = aDataBlock[type_length_fieldpos];
                if (type_length == 0)
                {
                    id_field_pos--; //Remove 1 byt from calcu because fist field is type if type
                                    // length==0 no type field exists
                }
                else //Type field exists
                {
                    type_field_pos += (type_length - 1);
                    payload_fieldpos += (type_length - 1);
                    id_field_pos += (type_length - 1);
                }
            }
            else
            {
                type_field_pos--;
                id_field_pos -= 2;
            }

            // Worked layout for D1 01 0D 54 ...: SR is set, IL is clear and byte 1 is 1. The type
            // byte is therefore read from index 3 (0x54, 'T') and the 13-byte payload is copied
            // from index 4. When byte 1 is 0, type stays 0 and the record is reported as
            // unsupported.
            if (id_length_value == 0)
            {
                payload_fieldpos--;
                id_field_pos--;
            }
            else
            {
                payload_fieldpos += (id_length_value - 1);
                id_field_pos += (id_length_value - 1);
                if (type_field_pos < 0 || type_field_pos >= aDataBlock.Length)
                {
                    return false;
                }
                type = aDataBlock[type_field_pos];
            }

            // The payload is copied from id_field_pos. Comparing as uint rejects a four-byte
            // length larger than the bytes left.
            if (id_field_pos < 0 || id_field_pos > aDataBlock.Length
                || payload_length > (uint)(aDataBlock.Length - id_field_pos))
            {
                return false;
            }

            //Create payload array
            byte[] payload = new byte[payload_length];
            Array.Copy(aDataBlock, id_field_pos, payload, 0, payload_length);

            NdefRecord rec = new NdefRecord();
            // raw_data holds the caller's block array itself, while payload is a copy.
            rec.raw_data = aDataBlock;
            rec.type = type;
            rec.payload = payload;
            rec.payload_hex = ConvertHex(ByteArrayToString(payload));

            // Only records with type byte 'T' are decoded and added. Any other type still returns
            // true but adds nothing. aNdefMsg.records must be non-null.
            if (rec.type == RTD_TEXT[0]) //ascii T
            {
                WriteLog("RTD_TEXT-Payload erkannt.", 20);
                if (!DecodeTextUtf8(ref rec))
                {
                    return false;
                }
                aNdefMsg.records.Add(rec);
            }
            else
            {
                WriteLog("Payload kann nicht gelesen werden. RTD-Type nicht unterstützt.", 20);
            }

            return true;
        }

        /// <summary>
        /// Decodes NDEF text payload to UTF8
        /// </summary>
        /// <param name="aNdefRec">NDEF record to decode</param>
        /// <returns>True on success</returns>
        private bool DecodeTextUtf8(ref NdefRecord aNdefRec)
        {

            // Payload layout: a status byte whose low 6 bits give the language code length, then
            // the code, then the text. Example: 02 65 6E 48 69 gives language "en" and text "Hi".
            // The upper bits of the status byte are ignored and the text is always decoded as
            // UTF-8. A payload holding only the status byte and the code yields empty text.
            if (aNdefRec.payload == null || aNdefRec.payload.Length < 1)
            {
                return false;
            }

            //Get lengthbyte of language
            byte lang_field = aNdefRec.payload[0];
            //Take 6 lsbs
            int lang_length = lang_field & 0x3F;
            if (lang_length > aNdefRec.payload.Length - 1)
            {
                return false;
            }
            //get language
            byte[] language = new byte[lang_length];
            Array.Copy(aNdefRec.payload, 1, language, 0, lang_length);
            //get dec data, start after id bit
            int data_length = aNdefRec.payload.Length - lang_length - 1;

            byte[] data = new byte[data_length];
            Array.Copy(aNdefRec.payload, lang_length + 1, data, 0, data_length);
            
            aNdefRec.language = ConvertHex(ByteArrayToString(language));
            aNdefRec.decoded_data = System.Text.Encoding.UTF8.GetString(data);
            return true;
        }

        /// <summary>
        /// Passes messages to logging system
        /// </summary>
        /// <param name="aMsg">Message to log</param>
        /// <param name="aLevel">Level of log message</param>
        protected void WriteLog(String aMsg, int aLevel)
        {
            // An Ex handler together with a non-empty LogExClass takes precedence. Otherwise the
            // plain handler is used, and when neither applies the message is dropped.
            if (LogExClass != "" && fWriteLogEx != null)
            {
                if (!LogPrefix.Equals("")) aMsg = "(" + LogPrefix + ") " + aMsg;
                fWriteLogEx(LogExClass, aMsg, aLevel);
            }
            else if (fWriteLog != null)
            {
                if (!LogPrefix.Equals("")) aMsg = "(" + LogPrefix + ") " + aMsg;
                fWriteLog(aMsg, aLevel);
            }
        }

        /// <summary>
        /// Passes log messages to a separate logger
        /// </summary>
        /// <param name="aID">ID of logging process</param>
        /// <param name="aMsg">Log message</param>
        /// <param name="aLevel">Log level</param>
        protected void WriteLogEx(String aID, String aMsg, int aLevel)
        {
            // Unlike WriteLog, this ignores LogExClass and the plain handler and logs only when an
            // Ex handler is set.
            if (fWriteLogEx != null)
            {
                if (!LogPrefix.Equals("")) aMsg = "(" + LogPrefix + ") " + aMsg;
                fWriteLogEx(aID, aMsg, aLevel);
            }
        }
    }
}
