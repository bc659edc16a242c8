/*
 * Builds an update package for the tests. Create writes a ZIP named after the version, with
 * update.xml from Script as its first entry and the given files after it. Beside the ZIP it writes
 * a status file whose lines are the version, the fixed ID 1, the archive's MD5, its length and its
 * position. The File overloads make the name and content tuples that Zip writes as entries.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace CYBERO.Tests.Net48
{
    /// <summary>
    /// Legt ein heruntergeladenes Updatepaket an: Version.dat (ZIP mit update.xml und den Dateien) und die
    /// Statusdatei _Version (Version, ID, MD5, Länge, Position)
    /// </summary>
    public static class Paket
    {
        public static string Script(string aVersion, string aReqVersion, string aActions)
        {
            // Values are concatenated without escaping, so aActions must already be XML text.
            return "<Update><Header><Version>" + aVersion + "</Version><ReqVersion>" + aReqVersion + "</ReqVersion></Header>"
                   + "<Actions>" + aActions + "</Actions></Update>";
        }

        public static byte[] Zip(params Tuple<string, byte[]>[] aFiles)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed, and
                // disposing the archive writes its directory, so ToArray has to run after this
                // block.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var file in aFiles)
                    {
                        using (Stream s = zip.CreateEntry(file.Item1).Open())
                        {
                            s.Write(file.Item2, 0, file.Item2.Length);
                        }
                    }
                }
                return ms.ToArray();
            }
        }

        public static Tuple<string, byte[]> File(string aName, string aText) => Tuple.Create(aName, Encoding.UTF8.GetBytes(aText));

        public static Tuple<string, byte[]> File(string aName, byte[] aData) => Tuple.Create(aName, aData);

        public static void Create(string aPaketPath, string aVersion, string aReqVersion, string aActions, bool aWrongMd5, params Tuple<string, byte[]>[] aFiles)
        {
            Directory.CreateDirectory(aPaketPath);
            var files = new Tuple<string, byte[]>[aFiles.Length + 1];
            files[0] = File("update.xml", Script(aVersion, aReqVersion, aActions));
            Array.Copy(aFiles, 0, files, 1, aFiles.Length);
            byte[] data = Zip(files);
            System.IO.File.WriteAllBytes(Path.Combine(aPaketPath, aVersion + ".dat"), data);
            string md5;
            using (MD5 hash = MD5.Create())
            {
                // BitConverter yields pairs such as "AB-CD"; removing the dashes leaves 32
                // upper-case hex characters.
                md5 = BitConverter.ToString(hash.ComputeHash(data)).Replace("-", "");
            }
            if (aWrongMd5) md5 = new string('0', 32);
            // The length is written twice, so the recorded position stands at the end of the
            // archive.
            System.IO.File.WriteAllLines(Path.Combine(aPaketPath, "_" + aVersion), new[] { aVersion, "1", md5, data.Length.ToString(), data.Length.ToString() });
        }
    }
}
