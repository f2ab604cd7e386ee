/*
 * Serves an EmbedIO web API GET route that returns key bytes for an activation code taken from the
 * URL. DB_Helper supplies a hex string for that code, which is converted to bytes and written as a
 * binary response. Any failure, including a null or blank value, produces an empty binary response
 * instead of an error.
 */
using SHIELD.hls;
using PELRARA;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace SHIELD.hls
{
    public class WebServicesController : WebApiController
    {
        public WebServicesController(IHttpContext context) : base(context) { }

        [Obfuscation(Exclude = true)]
        [WebApiHandler(HttpVerbs.Get, "/getkey/{ac}")]
        public async Task<bool> GetKey(string ac)
        {
            try
            {
                String keyAsHex = DB_Helper.getInstance().getSecurityKeyByLicese(ac);
                if (string.IsNullOrWhiteSpace(keyAsHex)) throw new Exception("Request failed");
                // Reads two hex digits per byte, so "0aff" gives 0x0A and 0xFF. An odd length
                // drops the last character. Non-hex characters throw FormatException, which the
                // catch turns into an empty response.
                byte[] keyBytes = (from i in Enumerable.Range(0, keyAsHex.Length / 2) select Convert.ToByte(keyAsHex.Substring(i * 2, 2), 16)).ToArray();
                MemoryStream ms = new MemoryStream(keyBytes);
                return await this.BinaryResponseAsync(ms);
            }
            catch(Exception)
            {
                return await this.BinaryResponseAsync(new MemoryStream()); 
            }
        }
    }
}
