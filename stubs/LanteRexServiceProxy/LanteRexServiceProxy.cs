// Stand-in for the LanteRex update web service of the maker (its SOAP proxy CYBERO.AutoUpdate.Interface.
// LanteRexServiceProxy), which cannot be had. It stands for a licence server too, so GetUpdateInfoOS always
// refuses (status -1, update not allowed), whatever licence, version or setting it is given.
// GetUpdateFileMD5 serves the real bytes of the package files in the folder that Url names (a path or a
// file: URL; package id N is the file "N.dat"), in chunks with the MD5 of each chunk's base64 text.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CYBERO.AutoUpdate.Interface
{
    public class UpdateInfo
    {
        public string new_version = "";
        public int id;
        public string md5_hash = "";
        public long length;
    }

    public class UpdateInfoResponse
    {
        public int status;
        public int update_count;
        public UpdateInfo[] updates = new UpdateInfo[0];
    }

    public class UpdateFileResponse
    {
        public int status;
        public string content = "";
        public int fertig;
    }

    public class UpdateFileResponseMD5
    {
        public string md5 = "";
        public UpdateFileResponse data = new UpdateFileResponse();
    }

    public class LanteRexServiceProxy
    {
        public string Url = "";
        public IWebProxy Proxy;

        public UpdateInfoResponse GetUpdateInfoOS(string aLizKey, string aVersion, string aSW, string aOS)
        {
            return new UpdateInfoResponse { status = -1 };
        }

        public UpdateFileResponseMD5 GetUpdateFileMD5(string aLizKey, int aPaketID, int aOffset, int aSize)
        {
            var result = new UpdateFileResponseMD5();
            string folder = Url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(Url).LocalPath : Url;
            string file = Path.Combine(folder, aPaketID + ".dat");
            if (!File.Exists(file))
            {
                return result;
            }
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Seek(aOffset, SeekOrigin.Begin);
                byte[] chunk = new byte[Math.Max(0, Math.Min(aSize, fs.Length - aOffset))];
                int read = 0;
                while (read < chunk.Length)
                {
                    read += fs.Read(chunk, read, chunk.Length - read);
                }
                result.data.content = Convert.ToBase64String(chunk);
                result.data.status = 1;
                result.data.fertig = aOffset + chunk.Length >= fs.Length ? 1 : 0;
            }
            using (MD5 md5 = MD5.Create())
            {
                result.md5 = BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(result.data.content))).Replace("-", "");
            }
            return result;
        }
    }
}
