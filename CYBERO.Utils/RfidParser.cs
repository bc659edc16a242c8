/*
 * Decodes a raw memory dump of an NFC tag held in one internal buffer, which ReadFromHex or
 * ReadFromByteArray fills and GetUid and GetNdefMessage then read. GetUid takes the seven-byte UID
 * from the first nine bytes and checks its two XOR check bytes. GetNdefMessage walks the TLV
 * blocks from byte 16 and hands each NDEF message block to ParseNdefMessage, which reads the
 * record header; for text records DecodeTextUtf8 fills in language and text before the record is
 * added to the caller's NdefMessage. Log output goes through WriteLog to whichever delegate is
 * set.
 */
using System;
using System.Collections.Generic;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
    /// <summary>
    /// Collects decoded records; GetNdefMessage only appends, so reusing one instance accumulates
    /// records across calls.
    /// </summary>
    public class NdefMessage
    {
        public List<NdefRecord> records;

        public NdefMessage()
            : base()
        {
            records = new List<NdefRecord>();
        }
    }

    public class RfidParser : Object
    {
        protected LoggingDelegate fWriteLog;

        public LoggingDelegate OnWriteLog
        {
            set { fWriteLog = value; }
            get { return fWriteLog; }
        }

        protected LoggingDelegateEx fWriteLogEx;

        public LoggingDelegateEx OnWriteLogEx
        {
            set { fWriteLogEx = value; }
            get { return fWriteLogEx; }
        }


        /// <summary>
        /// A non-empty prefix is put in parentheses before each message; a non-empty LogExClass
        /// makes WriteLog prefer the extended delegate and is passed to it as the ID.
        /// </summary>
        protected String LogPrefix = "";
        public String LogExClass = "";


        /// <summary>
        /// Shared by all read methods; ReadFromHex and ReadFromByteArray replace the array instead
        /// of writing into it.
        /// </summary>
        private byte[] buffer;

        private const byte CASCADE_TAG = 0x88;

        /// <summary>
        /// Expected at buffer index 12; a different value makes GetNdefMessage return false.
        /// </summary>
        private const byte CC_MAGIC_BYTE = 0xE1;
        /// <summary>
        /// Offset 16 of the first TLV block; ParseNdefMessage also uses this value 0x10 as the mask
        /// for the short-record header flag.
        /// </summary>
        private const int DATA_BEGIN = 0x10;

        private const short TLV_EMPTY = 0x00;
        private const short TLV_LOCK_CTRL = 0x01;
        private const short TLV_MEM_CTRL = 0x02;
        private const short TLV_NDEF_MSG = 0x03;
        private const short TLV_PROPRITARY = 0xFD;
        private const short TLV_TERMINATOR = 0xFE;

        private const short TNF_EMPTY = 0x00;
        private const short TNF_WELL_KNOWN = 0x01;
        private const short TNF_MIME_MEDIA = 0x02;
        private const short TNF_ABSOLUTE_URI = 0x03;
        private const short TNF_EXTERNAL_TYPE = 0x04;
        private const short TNF_UNKNOWN = 0x05;
        private const short TNF_UNCHANGED = 0x06;
        private const short TNF_RESERVED = 0x07;

        private const String RTD_TEXT = "T";
        private const String RTD_URI = "U";
        private const String RTD_SMART_POSTER = "Sp";
        private const String RTD_ALTERNATIVE_CARRIER = "ac";
        private const String RTD_HANDOVER_CARRIER = "Hc";
        private const String RTD_HANDOVER_REQUEST = "Hr";
        private const String RTD_HANDOVER_SELECT = "Hs";

        /// <summary>
        /// Constructor
        /// </summary>
        public RfidParser()
        {
            // A fresh parser holds 192 zero bytes, so GetUid fails its check and GetNdefMessage
            // fails the magic-byte test and finds no blocks until data is loaded.
            buffer = new byte[192];
        }

        /// <summary>
        /// Turns each pair of hex digits into the character with that code and writes '.' for a
        /// zero byte, so "4100" gives "A.". On a parse error, including an odd trailing digit, the
        /// message goes to the console and an empty string is returned instead of the partial text.
        /// </summary>
        private String ConvertHex(String aHexString)
        {
            try
            {
                String test = String.Empty;
                for (int i = 0; i < aHexString.Length; i += 2)
                {
                    string hs = String.Empty;

                    var character = System.Convert.ToChar(System.Convert.ToUInt32(aHexString.Substring(i, 2), 16));
                    if (character == 0)
                        character = '.';

                    test += character;
                }
                return test;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return String.Empty;

        }

        private byte[] ConvertToByte(String aHexString)
        {
            // The result always has 1024 bytes and positions past the decoded pairs stay zero. An
            // invalid pair, an odd trailing digit or more than 1024 pairs stops decoding in the
            // catch, keeping the bytes already written.
            byte[] temp = new byte[1024];

            try
            {
                int arraypos = 0;
                for (int i = 0; i < aHexString.Length; i += 2)
                {
                    string hs = String.Empty;

                    hs = aHexString.Substring(i, 2);
                    var hex = System.Convert.ToByte(hs, 16);
                    temp[arraypos] = hex;
                    arraypos++;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return temp;
        }
        
        private String ByteArrayToString(byte[] aBytes)
        {
            // BitConverter gives text such as "0A-FF"; removing the dashes leaves "0AFF" in upper
            // case.
            return BitConverter.ToString(aBytes).Replace("-", "");
        }

        /// <summary>
        /// Löscht den gespeicherten Buffer
        /// </summary>
        public void Clear()
        {
            // Zeroes the current buffer in place; after ReadFromByteArray this is the caller's own
            // array.
            Array.Clear(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Kopiert ein String in den internen Buffer - diese wird von allen anderen Methoden
        /// verwendet
        /// </summary>
        /// <param name="aHexString">String mit Hex-Daten</param>
        /// <returns>true wenn fehlerfrei</returns>
        public bool ReadFromHex(String aHexString)
        {
            // ConvertToByte catches its own errors, so this always reports true and leaves a
            // 1024-byte buffer.
            buffer = ConvertToByte(aHexString);
            return true;
        }

        /// <summary>
        /// Kopiert ein Byte Array in den internen Buffer - diese wird von allen anderen Methoden
        /// verwendet
        /// </summary>
        /// <param name="aBytes"></param>
        /// <returns>true wenn fehlerfrei</returns>
        public bool ReadFromByteArray(byte[] aBytes)
        {
            // Keeps a reference to the caller's array, so later changes the caller makes to it are
            // seen by the parser.
            buffer = aBytes;
            return true;
        }

        /// <summary>
        /// Liest die UID aus. 
        /// </summary>
        /// <returns>true wenn Checksumme stimmt und Methode erfolgreich war</returns>
        public bool GetUid(ref String aUid)
        {
            // Bytes 0-2 and 4-7 are the seven UID bytes, and bytes 3 and 8 are their check bytes,
            // so the buffer needs at least nine bytes. The first check is the XOR of bytes 0-2
            // with the cascade tag 0x88: 04, 11, 22 give 0x37 and then 0xBF. The second is the XOR
            // of bytes 4-7.
            byte[] uid = new byte[7];
            byte[] check = new byte[2];

            Array.Copy(buffer, 0, uid, 0, 3);
            Array.Copy(buffer, (4), uid, 3, 4);
            Array.Copy(buffer, 3, check, 0, 1);
            Array.Copy(buffer, 8, check, 1, 1);

            byte check0 = buffer[0];
            check0 ^= buffer[1];
            check0 ^= buffer[2];

            check0 ^= CASCADE_TAG;

            byte check1 = buffer[4];
            check1 ^= buffer[5];
            check1 ^= buffer[6];
            check1 ^= buffer[7];

            bool returnvalue = (((check[0] == check0) && (check[1] == check1)));

            // The UID string is set and logged even when a check byte differs, so callers must
            // test the return value.
            aUid = ByteArrayToString(uid);

            WriteLog("UID: " + aUid, (int)LogLevels.StatusMsg2);

            return returnvalue;
        }

        /// <summary>
        /// Liefert die NDEF-Nachricht.
        /// </summary>
        /// <returns>Die NDEF-Nachricht.</returns>
        public bool GetNdefMessage(ref NdefMessage aNdefMsg)
        {
            // Starts true and only ever turns false; a missing magic byte makes the result false,
            // but parsing still goes on.
            bool returnvalue = true;

            // Blocks begin at byte 16, so a buffer of 16 bytes or fewer has nothing to parse.
            if (buffer == null || buffer.Length <= DATA_BEGIN)
            {
                return false;
            }

            if (buffer[12] != CC_MAGIC_BYTE)
            {
                returnvalue = false;
            }

            int last_pos = 0;
            int cur_pos = 0;

            do
            {

                // last_pos is 0 only before the first pass, because a terminator search starting
                // at 16 or later cannot return 0; later passes resume right after the last 0xFE
                // found.
                if (last_pos == 0)
                {
                    cur_pos = DATA_BEGIN;
                }
                else
                {
                    cur_pos = last_pos + 1;
                }

                if (cur_pos >= buffer.Length)
                {
                    break;
                }

                byte datablock_type = buffer[cur_pos];
                short datablock_length = 0;

                if (datablock_type == TLV_NDEF_MSG)
                {
                    WriteLog("NDEF-Block erkannt.", (int)LogLevels.StatusMsg2);

                    if (cur_pos + 1 >= buffer.Length)
                    {
                        returnvalue = false;
                        break;
                    }

                    Boolean long_length = false;
                    // A first length byte of 0xFF marks the three-byte length form: two length
                    // bytes follow and data starts four bytes after the type byte, otherwise data
                    // starts two bytes after it.
                    if (buffer[cur_pos + 1] == 0xff)
                    {
                        long_length = true;
                    }

                    if (long_length)
                    {
                        if (cur_pos + 3 >= buffer.Length)
                        {
                            returnvalue = false;
                            break;
                        }
                        datablock_length = (short)((buffer[cur_pos + 2] << 8) | buffer[cur_pos + 3]); // big-endian
                    }
                    else
                    {
                        datablock_length = buffer[cur_pos + 1];
                    }

                    int data_start = long_length ? (cur_pos + 4) : (cur_pos + 2);
                    // The cast to short turns lengths of 0x8000 and above negative; this check
                    // rejects those together with blocks that run past the buffer end.
                    if (datablock_length < 0 || data_start + datablock_length > buffer.Length)
                    {
                        returnvalue = false;
                        break;
                    }

                    byte[] datablock = new byte[datablock_length];

                    if (long_length)
                    {
                        Array.Copy(buffer, (cur_pos + 4), datablock, 0, datablock_length);
                    }
                    else
                    {
                        Array.Copy(buffer, (cur_pos + 2), datablock, 0, datablock_length);
                    }

                    // The result is ignored, so a malformed record simply adds nothing to
                    // aNdefMsg.
                    ParseNdefMessage(datablock, ref aNdefMsg);

                }

                // An NDEF block at 16 with length 5 starts the search for the next 0xFE at 21;
                // other block types keep length 0, so the search starts at their type byte. With
                // no further terminator IndexOf returns -1 and the loop ends.
                last_pos = Array.IndexOf(buffer, (byte)TLV_TERMINATOR, cur_pos + datablock_length);

            }
            while (last_pos >= 0);

            return returnvalue;
        }

        /// <summary>
        /// Parst eine NDEF-Nachricht.
        /// </summary>
        /// <param name="aDataBlock">Der Block mit der NDEF-Nachricht.</param>
        /// <returns>true wenn fehlerfrei</returns>
        private bool ParseNdefMessage(byte[] aDataBlock, ref NdefMessage aNdefMsg)
        {
            // Only the record header at the start of the block is read, so one record per NDEF
            // block is decoded; at least header, type length and one length byte are needed.
            if (aDataBlock.Length < 3)
            {
                return false;
            }

            byte flags = (byte)aDataBlock[0];

            // Header flags: 0x10 marks a short record with a one-byte payload length, 0x08 marks
            // that an ID-length byte is present.
            bool sr = (flags & DATA_BEGIN) == DATA_BEGIN;
            bool idlen = (flags & 0x08) == 0x08;

            byte type_length = 0;
            uint payload_length = 0;
            byte id_length = 0;

            byte type = 0;

            // Default offsets assume four payload-length bytes at 2-5 and an ID-length byte; the
            // steps below shift them. A short record without ID and with type length 1 ends with
            // the type at 3 and the payload at 4.
            int cur_pos_type_length = 6;
            int cur_pos_type = 7;
            int cur_pos_payload_type = 8;
            int cur_pos_payload = 9;

            type_length = (byte)aDataBlock[1];

            if (sr)
            {
                cur_pos_type_length -= 3;
                cur_pos_type -= 3;
                cur_pos_payload_type -= 3;
                cur_pos_payload -= 3;

                payload_length = (byte)aDataBlock[0x2];
            }
            else
            {
                if (aDataBlock.Length < 6)
                {
                    return false;
                }
                byte[] ba = new byte[4];
                Array.Copy(aDataBlock, 2, ba, 0, 4);
                Array.Reverse(ba);
                // The four length bytes come most significant first; reversing them lets
                // BitConverter read them as a uint on a little-endian machine.
                payload_length = (uint)BitConverter.ToUInt32(ba, 0);
            }

            if (idlen)
            {
                if (cur_pos_type_length >= aDataBlock.Length)
                {
                    return false;
                }
                id_length = (byte)aDataBlock[cur_pos_type_length];


                if (id_length == 0)
                {
                    // With an empty ID the payload starts one byte earlier than the default.
                    cur_pos_payload--;
                }
                else
                {
                    cur_pos_type += (id_length - 1);
                    cur_pos_payload_type += (id_length - 1);
                    cur_pos_payload += (id_length - 1);
                }
            }
            else
            {
                // Without an ID-length byte the type moves back by one and the payload by two.
                cur_pos_type--;
                cur_pos_payload -= 2;
            }

            // A record without a type keeps type 0, so it is not treated as text below.
            if (type_length == 0)
            {
                cur_pos_payload_type--;
                cur_pos_payload--;
            }
            else
            {
                cur_pos_payload_type += (type_length - 1);
                cur_pos_payload += (type_length - 1);

                if (cur_pos_type >= aDataBlock.Length)
                {
                    return false;
                }
                type = (byte)aDataBlock[cur_pos_type];
            }

            // The sum is done in long so that a four-byte payload length near the uint maximum
            // cannot wrap.
            if ((long)cur_pos_payload + payload_length > aDataBlock.Length)
            {
                return false;
            }
            byte[] ndef_payload = new byte[payload_length];

            Array.Copy(aDataBlock, (cur_pos_payload), ndef_payload, 0, payload_length);

            NdefRecord rec = new NdefRecord();

            rec.raw_data = aDataBlock;
            rec.type = type;
            rec.payload = ndef_payload;
            // Holds the payload as characters via ConvertHex, with zero bytes shown as '.', not as
            // hex digits.
            rec.payload_hex = ConvertHex(ByteArrayToString(ndef_payload));

            // Only records whose first type byte is 'T' are kept; others are logged and dropped,
            // yet the method still returns true.
            if (Convert.ToChar(rec.type) == RTD_TEXT[0])
            {

                WriteLog("RTD_TEXT-Payload erkannt.", (int)LogLevels.StatusMsg2);

                // read language - UTF-8 only support
                DecodeTextUtf8(ref rec);

                aNdefMsg.records.Add(rec);

            }
            else
            {
                WriteLog("Payload kann nicht gelesen werden. RTD-Type nicht unterstützt.", (int)LogLevels.StatusMsg2);
            }

            return true;
        }

        /// <summary>
        /// Decodiert die NDEF-Message im UTF-8-Format.
        /// </summary>
        /// <param name="aNdefRec">Die Nachricht.</param>
        /// <returns>true wenn fehlerfrei</returns>
        private bool DecodeTextUtf8(ref NdefRecord aNdefRec)
        {
            // On false the caller still adds the record, with language and decoded text left
            // unset.
            if (aNdefRec.payload.Length < 1)
            {
                return false;
            }

            // The low six bits of the status byte give the language-code length and the upper bits
            // are ignored, so the text is always decoded as UTF-8. For a payload of 02, 'e', 'n',
            // 'H', 'i' the language is "en" and the content is the remaining 5-2-1=2 bytes, "Hi".
            int langLength = (aNdefRec.payload[0] & 0x3F);
            if (langLength + 1 > aNdefRec.payload.Length)
            {
                return false;
            }
            byte[] lang = new byte[langLength];
            Array.Copy(aNdefRec.payload, (1), lang, 0, langLength);

            int contentLength = aNdefRec.payload.Length - langLength - 1;
            byte[] content = new byte[contentLength];
            Array.Copy(aNdefRec.payload, (langLength + 1), content, 0, contentLength);

            aNdefRec.language = ConvertHex(ByteArrayToString(lang));
            aNdefRec.decoded_data = System.Text.Encoding.UTF8.GetString(content);

            return true;
        }

        /// <summary>
        /// With neither delegate assigned the message is dropped without notice.
        /// </summary>
        protected void WriteLog(String aMsg, int aLevel)
        {
            // uses message preferred if both delegates are assigned
            if ((LogExClass != "") && (fWriteLogEx != null))
            {
                if (!LogPrefix.Equals(""))
                    aMsg = "(" + LogPrefix + ") " + aMsg;

                fWriteLogEx(LogExClass, aMsg, aLevel);
            }
            else if (fWriteLog != null)
            {
                if (!LogPrefix.Equals(""))
                    aMsg = "(" + LogPrefix + ") " + aMsg;

                fWriteLog(aMsg, aLevel);
            }
        }

        /// <summary>
        /// Sends to the extended delegate with a caller-given ID regardless of LogExClass, and does
        /// nothing if that delegate is unset.
        /// </summary>
        protected void WriteLogEx(String aID, String aMsg, int aLevel)
        {
            if (fWriteLogEx != null)
            {
                if (!LogPrefix.Equals(""))
                    aMsg = "(" + LogPrefix + ") " + aMsg;

                fWriteLogEx(aID, aMsg, aLevel);
            }
        }

    }
}
