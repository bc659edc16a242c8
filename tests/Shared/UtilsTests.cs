using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CYBERO.Utils;
using Xunit;

namespace CYBERO.Tests
{
    /// <summary>
    /// Parser und Umwandlungen von CYBERO.Utils (in beiden Ausprägungen: net10 und net48)
    /// </summary>
    public class UtilsTests
    {
        [Fact]
        public void ExpressionParser_ReplacesParameters_CallsFunctions_AndEvaluatesConditions()
        {
            var parser = new ExpressionParser();
            parser.AddPara("SPEED", "90");
            parser.AddFunction("double", a => (2 * int.Parse(a)).ToString());

            Assert.True(parser.ParseBoolean(":SPEED > 80 and max(1;5;3) = 5"));
            Assert.True(parser.ParseBoolean("double(21) = 42 or :speed < 10"));
            Assert.False(parser.ParseBoolean(":SPEED in (50;70) or count(a;b;c) < 2"));
            Assert.True(parser.ParseBoolean("count(b in a;b;b) = 2 and (sum(1;2) * 2 = 6)"));

            // Namen, die mit einem anderen beginnen; innere Funktionen; Suchwerte mit "in" im Wort; Punkt vor Strich
            parser.AddPara("SPEEDMAX", "100");
            Assert.True(parser.ParseBoolean(":SPEEDMAX = 100 and max(count(a;b;c);1) = 3"));
            Assert.True(parser.ParseBoolean("count(Linz in (Graz;Linz;Linz)) = 2 and first(Linz in (Graz;Linz)) = 1 and last(Linz in (Linz;Graz;Linz)) = 2"));
            Assert.True(parser.ParseBoolean("1 + 2 * 3 = 7 and 10 - 2 * 3 = 4"));
            var expression = new Expression();
            Assert.True(expression.ParseBool("1 = 1"));
            Assert.True(expression.ParseBool("2 > 1"));

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                Assert.True(parser.ParseBoolean("sum(1.5;1) = 2.5 and 0,5 < 1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CsvFile_ReadsHeaderAndLines_WithMaskedSeparators()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Name;Ort\n\"Maier; Hans\";Wien\nHuber;\"Graz\"\n", Encoding.UTF8);
            var csv = new CsvFile(file);
            csv.SetEncoding("utf-8");

            Assert.True(csv.Read());

            Assert.Equal(new List<string> { "Name", "Ort" }, csv.Header);
            Assert.Equal(new List<string> { "Maier; Hans", "Wien" }, csv.Lines[0]);
            Assert.Equal(new List<string> { "Huber", "Graz" }, csv.Lines[1]);
            Assert.False(new CsvFile(file + ".fehlt").Read());
        }

        [Fact]
        public void RfidParser_ChecksTheUid_AndReadsTheNdefText()
        {
            // NTAG: UID 04 A1 B2 | BCC0 | C3 D4 E5 F6 | BCC1, CC ab Byte 12, NDEF-TLV ab 0x10: Text "en" "Grüße" (UTF-8)
            byte bcc0 = 0x04 ^ 0xA1 ^ 0xB2 ^ 0x88, bcc1 = 0xC3 ^ 0xD4 ^ 0xE5 ^ 0xF6;
            string dump = "04A1B2" + bcc0.ToString("X2") + "C3D4E5F6" + bcc1.ToString("X2") + "000000" + "E1106D00"
                          + "030ED1010A5402656E4772C3BCC39F65" + "FE";
            var parser = new RfidParser();
            parser.ReadFromHex(dump);

            string uid = "";
            Assert.True(parser.GetUid(ref uid));
            Assert.Equal("04A1B2C3D4E5F6", uid);
            var msg = new NdefMessage();
            Assert.True(parser.GetNdefMessage(ref msg));
            Assert.Equal("en", msg.records[0].language);
            Assert.Equal("Grüße", msg.records[0].decoded_data);

            parser.ReadFromHex(dump.Substring(0, 6) + "00" + dump.Substring(8));
            Assert.False(parser.GetUid(ref uid));

            // NDEF-TLV mit dreistelliger Länge (FF 00 0E), nach dem Terminator ein zweiter NDEF-Block
            parser.ReadFromHex(dump.Substring(0, 32) + "03FF000ED1010A5402656E4772C3BCC39F65" + "FE" + "0309D101055402656E4869" + "FE00");
            msg = new NdefMessage();
            Assert.True(parser.GetNdefMessage(ref msg));
            Assert.Equal(new[] { "Grüße", "Hi" }, msg.records.ConvertAll(r => r.decoded_data));
        }

        [Fact]
        public void Converters_RegistrationNumbers_TachoTimes_Hex_UnixTime_AndShell()
        {
            Assert.Equal("W-12345-AB", RNConverter.Convert(" W 12345AB "));

            var table = new DataTable();
            foreach (string col in new[] { "TACHO_YEAR", "TACHO_MONTH", "TACHO_DAY", "TACHO_HOURS", "TACHO_MINUTES", "TACHO_SECONDS", "ZEITPUNKT" })
                table.Columns.Add(col, typeof(object));
            table.Rows.Add(2026, 3, 1.5, 6, 30, 15, DBNull.Value);
            table.Rows.Add(0, 0, 0, 0, 0, 0, new DateTime(2020, 1, 2));
            table.Rows.Add(2026, 3, 31.5, 6, 30, 15, DBNull.Value);
            using (IDataReader reader = table.CreateDataReader())
            {
                reader.Read();
                Assert.Equal(new DateTime(2026, 3, 2, 6, 30, 15), TachoUtils.getTachoDateTime(reader));
                reader.Read();
                Assert.Equal(new DateTime(2020, 1, 2), TachoUtils.getTachoDateTime(reader));
                reader.Read();
                Assert.Equal(new DateTime(2026, 4, 1, 6, 30, 15), TachoUtils.getTachoDateTime(reader));
            }

            Assert.Equal(new byte[] { 0xB2, 0xC0 }, ParseUtils.ConvertHexStrToByteBuffer("B2C0"));
            Assert.Equal(new byte[] { 0xB2, 0xC0 }, ParseUtils.ConvertHexStrBufferToByteBuffer(Encoding.ASCII.GetBytes("B2C0")));
            Assert.Null(ParseUtils.ConvertHexStrToByteBuffer("XY"));

            Assert.Equal(new DateTime(2026, 1, 1), DateUtils.UnixToDateTime(1767225600U));
            Assert.Equal(1767225600U, DateUtils.DateTimeToUnix(new DateTime(2026, 1, 1)));
            Assert.Equal("01.01.2026 00:00:00", DateUtils.UnixStrToDateTimeStr("1767225600"));

            Assert.Equal("hallo", ShellUtils.GetProcessOutput("echo hallo"));
            Assert.Equal("a\nb\n", ShellUtils.GetProcessOutputAll("printf 'a\\nb\\n'"));
            // mehr Ausgabe, als die Pipe fasst
            Task<string> viel = Task.Run(() => ShellUtils.GetProcessOutput("seq 1 100000"));
            Assert.True(viel.Wait(30000));
            Assert.Equal("1", viel.Result);
#if NET
            Assert.Equal("a  \\ b", ShellUtils.GetProcessOutput("echo \"a  \\\\ b\""));
#endif
        }
    }
}
