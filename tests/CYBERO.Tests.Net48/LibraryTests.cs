/*
 * Tests the libraries directly, without the wizard: settings read from the test's app.config, the
 * Blowfish, Rijndael and RSA helpers, and the database readers Info and LizParser against fresh
 * Firebird databases. Encrypt builds ciphertext through CryptStream, and the tests decrypt it both
 * through CryptStream and through Blowfish.DecodeBL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CYBERO.AutoUpdate;
using CYBERO.Base;
using CYBERO.Base.Liz;
using CYBERO.Utils;
using CYBERO.Utils.Crypt;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace CYBERO.Tests.Net48
{
    /// <summary>
    /// Die net48-Bibliotheken: Einstellungen aus app.config, CYBERO.Utils.Crypt und CYBERO.Base
    /// </summary>
    public class LibraryTests
    {
        // ein RSA-Testschlüssel (PKCS#1, base64) nur für diesen Test
        private const string TestKey = "MIICXQIBAAKBgQDefi2R9L6cWSgANXQQ0YXwHbKEqla2LETyiMXbYb5mlZMhjy1jBsVqZ5n8Dq19IGrejLxKy7sQinqQDmAwjqzRS5HAIQCsnOu6M1k8V1IKwKM5KyuFh+c3HO2+3IKOXpP0wKiv23Cxa0rWsNYSB/eLVz3A29+ICAt9CAwMQFxCpsADYPRCGyGSVkBS0mM3DFpb2vr4rkLaSEigeF0JJ9f8pmk1NNSCbGZGWbSkQZLeI3JPRkFuS5dEUuYGvoJgflMQppPlZXUtPSvjpcYJdPwuyKioPk08Qb4MHq9eK6+rmGrF5XLL5jqNe6Ccpw8rrVc6GA6QDSRup1TjjCS3NsfLLo/oOwIPJLOKWEK5VkV5MuO80rCnvOw/MCARg8g/g2MJnhs0wka7Vssra0OvQ/j4gdpYtz9/PytjVmOiDACcUsi+qWh6pATNFhyQXmWN2r/+eemSC4DoErSfF3e5fS6ntpSVW0jbw9jNWSHsRd4vDj9EVBhI0pSH7ZOq11zVGXGl7xMA/x15GuSd1UuTeNOTVEV/PYA3mhLv5Tvj9uzy7yJc9ReIpvGjxUMn9N7blJ3T/ajyrqpE2F+LB21evtufoW5b9Q1/UkcVM/e1/FiJ30CSXX0jiDGnEHir6fFp3vD5E6CFnZGyoBL6vIQrueU053OGqPtqAyUL5dQBF+b12BC8s+4GJjwDn9qcLcIArwx0I2FCFBAWFzS3nwy+Uf+yzCZZr2HQpHuDOiycTn0RRl3iN+QJuCHkQnDGVbP94fT4wI/dWiogljfspA3FEPpDSeA9ZPSK";

        /// <summary>
        /// 16 ASCII bytes, used as the symmetric key in several tests.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef");

        /// <summary>
        /// The third argument is true here and false in the decrypting test.
        /// </summary>
        private static string Encrypt(string aText, byte[] aKey)
        {
            var stream = new CryptStream();
            stream.InitCryptStream(new byte[Global.BlockLen], aText, true, false);
            return stream.EnCrypt(aKey);
        }

        [Fact]
        public void AutoUpdateSettings_AreReadFromAppConfig_WithTheOldKeyNames()
        {
            var settings = new AutoUpdateSettings();
            settings.LoadAppConfig();

            // Each tuple compares several settings in one assert, and the values come from the
            // test's appSettings.
            Assert.Equal(("Database=update", 3, "logs", 1), (settings.CnStr, settings.CnType, settings.LogPath, settings.LogLevel));
            Assert.Equal(("proxy", 8080), (settings.ProxyHost, settings.ProxyPort));
            Assert.Equal((".", "LanteRex", 2, true), (settings.BasePath, settings.SW, settings.UpdateMode, settings.NoVersionCheck));
            // UpdateManager takes ClientPath from the loaded settings.
            Assert.Equal("client", new UpdateManager(settings).ClientPath);
        }

        [Fact]
        public void CryptStream_Blowfish_EncryptedTextComesBack_OnlyWithTheSameKey()
        {
            // Longer than one block and with non-ASCII characters.
            string text = "Geheimer Text über mehrere Blöcke";
            string encrypted = Encrypt(text, Key);
            Assert.NotEqual(text, encrypted);

            var stream = new CryptStream();
            stream.InitCryptStream(new byte[Global.BlockLen], encrypted, false, false);
            Assert.Equal(text, stream.DeCrypt(Key));
            // DecodeBL decrypts the CryptStream output in one call.
            Assert.Equal(text, new Blowfish().DecodeBL(encrypted, Key));
            Assert.NotEqual(text, new Blowfish().DecodeBL(encrypted, new byte[16]));
            // An empty text comes back empty.
            Assert.Equal("", new Blowfish().DecodeBL(Encrypt("", Key), Key));
        }

        [Fact]
        public void Blowfish_CreateLMD_DerivesAKeyOfTheLength_ThatDependsOnTheText()
        {
            var blowfish = new Blowfish();
            // The derived key is the same for the same text, differs for another text and has the
            // requested length.
            byte[] key = blowfish.CreateLMD("Kennwort", 16);

            Assert.Equal(16, key.Length);
            Assert.Equal(key, blowfish.CreateLMD("Kennwort", 16));
            Assert.NotEqual(key, blowfish.CreateLMD("Kennwort2", 16));
            Assert.Equal(32, blowfish.CreateLMD("Kennwort", 32).Length);
            Assert.Equal("mit abgeleitetem Schlüssel", blowfish.DecodeBL(Encrypt("mit abgeleitetem Schlüssel", key), key));
        }

        [Fact]
        public void Rijndael_DecryptsWhatItEncrypted()
        {
            var rijndael = new Rijndael();
            byte[] data = Encoding.UTF8.GetBytes("Daten mit 23 Zeichen...");

            byte[] encrypted = rijndael.Encrypt(data, Key);
            Assert.Equal(48, encrypted.Length);
            Assert.Equal(data, rijndael.Decrypt(encrypted, Key));
            // The same size argument must be passed to both calls.
            Assert.Equal(data, rijndael.Decrypt(rijndael.Encrypt(data, Key, 256), Key, 256));
            // The string overload returns base64, which is decoded before Decrypt.
            Assert.Equal("Grüße", Encoding.UTF8.GetString(rijndael.Decrypt(Convert.FromBase64String(rijndael.Encrypt("Grüße")), new byte[16])));
        }

        [Fact]
        public void Rsa_WithThePemKey_PublicKeyEncrypts_PrivateKeyDecrypts()
        {
            var pem = new PemData();
            // LoadPemData reports success as a bool.
            Assert.True(pem.LoadPemData(TestKey));
            var publicRsa = new RSA();
            publicRsa.SetKey(pem.GetPublicKey());
            var privateRsa = new RSA();
            privateRsa.SetKey(pem.GetPrivateKey());

            string encrypted = publicRsa.EnCrypt("Hallo RSA");
            Assert.NotEqual("Hallo RSA", encrypted);
            Assert.Equal("Hallo RSA", privateRsa.DeCrypt(encrypted));
            // mit diesem Schlüssel beginnt der verschlüsselte Block mit einem Nullbyte
            Assert.Equal("Text 232", privateRsa.DeCrypt(publicRsa.EnCrypt("Text 232")));

            // Base64 that is not a key makes LoadPemData return false.
            Assert.False(new PemData().LoadPemData(Convert.ToBase64String(Encoding.ASCII.GetBytes("kein Schlüssel"))));
        }

        [Fact]
        public void Info_ReadsTheNewestVersion_ButDecodesNoStoredKey()
        {
            string db = LanteRexRun.CreateDatabase(
                "insert into CC$VERSION values ('2.0.1', '2024-01-01')",
                "insert into CC$VERSION values ('2.1.0', '2025-01-01')",
                "insert into CC$LIZ (id, \"06\") values (2, 'c3RvcmVkIGtleQ==')");
            var info = new Info { CnStr = db };

            // The newest of the two versions is returned.
            Assert.Equal("2.1.0", info.GetVersion());
            // A value is stored in CC$LIZ, yet GetKey returns "".
            Assert.Equal("", info.GetKey());

            var leer = new Info { CnStr = LanteRexRun.CreateDatabase() };
            // Run with a 30 s limit, so a hang fails the test; an empty table yields "".
            Task<string> version = Task.Run(() => leer.GetVersion());
            Assert.True(version.Wait(30000));
            Assert.Equal("", version.Result);
        }

        [Fact]
        public void LizParser_RefusesAMissingAndAStoredLicence()
        {
            string db = LanteRexRun.CreateDatabase();
            var keine = new LizParser(db);
            keine.ReadLizKey();
            // An empty database gives no licence and no rights.
            Assert.False(keine.Liz_OK);
            Assert.False(keine.GetRight("ZE", 0));

            using (var con = new FbConnection(db))
            {
                con.Open();
                var cmd = new FbCommand("insert into CC$LIZ (id, \"05\", \"06\") values (2, @liz, @key)", con);
                // Column "05" gets bytes, and column "06" gets a string.
                cmd.Parameters.Add("@liz", Encoding.UTF8.GetBytes("bGl6ZW56emVpbGU=\r\n"));
                cmd.Parameters.Add("@key", "c3RvcmVkIGtleQ==");
                cmd.ExecuteNonQuery();
            }
            var log = new List<string>();
            // OnWriteLog collects the messages for the assert below.
            var gespeichert = new LizParser(db) { OnWriteLog = (m, l) => log.Add(m) };
            gespeichert.ReadLizKey();

            Assert.False(gespeichert.Liz_OK);
            Assert.Equal("", gespeichert.Lizkey);
            Assert.False(gespeichert.GetRight("ZE", 0));
            Assert.Contains("Lizenz Objekt einlesen FEHLGESCHLAGEN!", log);
        }
    }
}
