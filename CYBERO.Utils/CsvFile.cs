/*
 * Reads delimited text files, by default semicolon-separated with double-quote masking, into lists
 * of string fields. Read loads the whole file into Header and Lines at once. StartRead, ReadNext
 * and StopRead instead stream records one at a time and must be called in that order. Both paths
 * split each physical line with ParseLine, so a quoted value never continues onto the next line.
 */
using System.Text;

namespace CYBERO.Utils
{
    public class CsvFile : BaseObject
    {
        private string fFilename = "";
        private FileStream? _fs;
        private StreamReader? _sr;
        public string Filename { get => fFilename; }

        /// <summary>
        /// Read appends here without clearing, so reading twice repeats the rows in Lines and the
        /// columns in Header.
        /// </summary>
        public List<string> Header = new();
        public List<List<string>> Lines = new();
        public bool HasHeader = true;
        public char Seperator = ';';
        public char MaskChar = '"';
        private Encoding _encoding = Encoding.Default;

        public CsvFile(string aFilename)
        {
            fFilename = aFilename;
        }

        /// <summary>
        /// Takes an encoding name understood by Encoding.GetEncoding; an unknown name throws. Set
        /// it before reading, because the reader is created with the current encoding.
        /// </summary>
        public void SetEncoding(string aEncName)
        {
            _encoding = Encoding.GetEncoding(aEncName);
        }

        /// <summary>
        /// Returns false if the file is missing or any read fails; the failure is logged with the
        /// last line read. Header comes only from the first line and only when HasHeader is true,
        /// and its cells are not trimmed.
        /// </summary>
        public bool Read()
        {
            bool lwOk = true;
            string lwLine = "";

            if (File.Exists(fFilename))
            {
                try
                {
                    StreamReader lwSr = new(new FileStream(fFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), _encoding);
                    try
                    {
                        bool lwFirstLine = true;
                        while (!lwSr.EndOfStream)
                        {
                            lwLine = lwSr.ReadLine();
                            List<string> lwLineContent = ParseLine(lwLine);
                            if (lwLineContent != null)
                            {
                                if (lwFirstLine && HasHeader)
                                {
                                    Header.AddRange(lwLineContent);
                                }
                                else
                                {
                                    Lines.Add(lwLineContent);
                                }
                            }
                            lwFirstLine = false;
                        }
                    }
                    finally
                    {
                        lwSr.Close();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Error", "CsvFile.Read", lwLine + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    lwOk = false;
                }
            }
            else
            {
                lwOk = false;
            }

            return lwOk;
        }

        /// <summary>
        /// Opens the file and keeps the reader in _sr for ReadNext until StopRead. Header is
        /// cleared first and, unlike in Read, its cells are trimmed. For an empty file with
        /// HasHeader set, ReadLine returns null, ParseLine throws, and the method returns false.
        /// </summary>
        public bool StartRead()
        {
            bool lwOk = false;
            Header.Clear();

            if (File.Exists(fFilename))
            {
                string lwLine = "";
                try
                {
                    _fs = new FileStream(fFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _sr = new StreamReader(_fs, _encoding);

                    if (HasHeader)
                    {
                        lwLine = _sr.ReadLine();
                        List<string> lwLineContent = ParseLine(lwLine);
                        for (int i = 0; i < lwLineContent.Count; i++)
                        {
                            lwLineContent[i] = lwLineContent[i].Trim();
                        }
                        Header.AddRange(lwLineContent);
                    }
                    lwOk = true;
                }
                catch (Exception ex)
                {
                    WriteLog("Error", "CsvFile.StartRead", lwLine + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                    lwOk = false;
                }
            }
            else
            {
                lwOk = false;
            }

            return lwOk;
        }

        /// <summary>
        /// Returns the next parsed record, or null at end of file or on an error, which is logged.
        /// StartRead must have succeeded first.
        /// </summary>
        public List<string> ReadNext()
        {
            string lwLine = "";

            try
            {
                if (!_sr.EndOfStream)
                {
                    lwLine = _sr.ReadLine();
                    return ParseLine(lwLine);
                }
                return null;
            }
            catch (Exception ex)
            {
                WriteLog("Error", "CsvFile.ReadNext", lwLine + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
                return null;
            }
        }

        public void StopRead()
        {
            _sr.Close();
        }

        /// <summary>
        /// Splits one line with a small state machine: -1 at the start of a field, 0 inside an
        /// unquoted field, 1 inside a masked field, 2 right after a mask character within it. For
        /// example, with ; and ", the line a;"b;""c""";d gives a, b;"c" and d, and a;;b gives a, an
        /// empty field and b.
        /// </summary>
        private List<string> ParseLine(string aLine)
        {
            List<string> lwRes = new();
            StringBuilder lwStr = new();

            int lwState = -1;

            for (int i = 0; i < aLine.Length; i++)
            {
                if (lwState == -1)
                {
                    if (aLine[i] == MaskChar)
                    {
                        lwState = 1;
                    }
                    else
                    {
                        if (aLine[i] != Seperator)
                        {
                            lwStr.Append(aLine[i]);
                            lwState = 0;
                        }
                    }
                }
                else if (lwState == 0)
                {
                    if (aLine[i] != Seperator)
                    {
                        lwStr.Append(aLine[i]);
                    }
                }
                else if (lwState == 1)
                {
                    if (aLine[i] == MaskChar)
                    {
                        lwState = 2;
                    }
                    else
                    {
                        lwStr.Append(aLine[i]);
                    }
                }
                else if (lwState == 2)
                {
                    if (aLine[i] == MaskChar)
                    {
                        // A second mask in a row stands for one literal mask, and the field is
                        // still masked.
                        lwState = 1;
                        lwStr.Append(aLine[i]);
                    }
                    else
                    {
                        if (aLine[i] == Seperator)
                        {
                            lwState = -1;
                        }
                        else
                        {
                            // Text after a closing mask stays in the same field, so "ab"c gives
                            // abc.
                            lwState = 0;
                            lwStr.Append(aLine[i]);
                        }
                    }
                }

                // Outside masks, a separator ends the field. This check runs after the state
                // handling, so a separator met in state 2 also closes the field.
                if (lwState <= 0)
                {
                    if (aLine[i] == Seperator)
                    {
                        lwRes.Add(lwStr.ToString());
                        lwStr.Length = 0;
                        lwState = -1;
                    }
                }
            }
            // The last field has no closing separator and is added here, so an empty line yields
            // one empty field and a trailing separator adds an empty last field.
            lwRes.Add(lwStr.ToString());
            return lwRes;
        }
    }
}
