// Stand-in for the IKVM Java class library parts the program calls: java.net.URLEncoder.encode
// and java.io.File(path).getAbsolutePath().
using System.IO;
using System.Text;

namespace java.net
{
    public static class URLEncoder
    {
        /// <summary>
        /// Encodes as Java's URLEncoder does: letters, digits and ".-*_" stay, a space becomes
        /// "+", every other character becomes %XX (upper-case hex) of its bytes in the encoding.
        /// </summary>
        public static string encode(string s, string enc)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.GetEncoding(enc).GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '*' || c == '_')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>Java's one-argument form, which uses the platform encoding (UTF-8 here).</summary>
        public static string encode(string s) => encode(s, "UTF-8");
    }
}

namespace java.io
{
    public class File
    {
        readonly string path;

        public File(string path) { this.path = path; }

        public string getAbsolutePath() => Path.GetFullPath(path);
    }
}
