// Stand-in for the content decrypter libraries: eaft.decrypter (DecryptAndPlay, ConvertAndAdd,
// MediaRecord, utils.Utils) and zenmelor.decrypter.DecryptAndPlay (the web dashboard's copy).
//
// Content file format (this stand-in's own):
//   8 bytes   "SHLDENC1" (ASCII)
//   32 bytes  SHA-256 of the package token (UTF-8): the token whose key opens the file
//   32 bytes  SHA-256 of the content key: tells a wrong security key from a damaged file
//   16 bytes  IV
//   rest      the plain content, AES-256-CBC with PKCS7 padding;
//             content key = SHA-256 of the package's security key (UTF-8)
// DecryptAndPlay.encryptFile(plainPath, outPath, token, securityKey) writes such a file.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace eaft.decrypter.utils
{
    public static class Utils
    {
        // Key = SHA-256 of the MAC, IV = first 16 bytes of SHA-256 of that key, so the same text
        // and MAC always give the same bytes.
        static Aes MacAes(string mac)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(mac ?? ""));
                aes.IV = sha.ComputeHash(aes.Key).Take(16).ToArray();
            }
            return aes;
        }

        /// <summary>Encrypts text with a key made from the MAC address; "" or null gives no bytes.</summary>
        public static byte[] commonEncryptionWithMac(string text, string mac)
        {
            if (string.IsNullOrEmpty(text))
                return new byte[0];
            using (var aes = MacAes(mac))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Gives back the text; no bytes give "". Bytes not encrypted with this MAC (another
        /// machine's, or damaged) throw a CryptographicException.
        /// </summary>
        public static string commonDecryptionWithMac(byte[] data, string mac)
        {
            if (data == null || data.Length == 0)
                return "";
            using (var aes = MacAes(mac))
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}

namespace eaft.decrypter
{
    /// <summary>Decrypts one content file of a package to a plain file.</summary>
    public class DecryptAndPlay
    {
        const string Magic = "SHLDENC1";
        const int HeaderLength = 8 + 32 + 32 + 16;

        // Error codes, as the callers read them.
        internal const int NOT_SUPPORTED = -12;  // not a content file, or damaged
        internal const int NOT_READABLE = -11;   // file missing or unreadable, output not writable, or cancelled
        internal const int NO_PERMISSION = -2;   // no security key, or not the key of this file

        readonly string encryptedFilePath;
        volatile bool cancelled;
        int error;

        public DecryptAndPlay(string encryptedFilePath)
        {
            this.encryptedFilePath = encryptedFilePath;
        }

        public int getError() => error;

        public void cancelDecryption() => cancelled = true;

        /// <summary>
        /// Writes the plain content to outPath and returns it, or returns null and sets getError().
        /// key and key2 (this machine's MAC, which the callers check themselves) are not needed by
        /// this format.
        /// </summary>
        public java.io.File decryptFile(string outPath, string securityKey, string key, string key2)
        {
            error = 0;
            try
            {
                using (var input = File.OpenRead(encryptedFilePath))
                {
                    byte[] header = ReadHeader(input);
                    // The AES part is whole blocks.
                    if (header == null || input.Length == HeaderLength || (input.Length - HeaderLength) % 16 != 0)
                        return Fail(NOT_SUPPORTED, null);
                    if (string.IsNullOrEmpty(securityKey))
                        return Fail(NO_PERMISSION, null);
                    byte[] contentKey = Sha256(securityKey);
                    if (!Sha256(contentKey).SequenceEqual(header.Skip(40).Take(32)))
                        return Fail(NO_PERMISSION, null);

                    using (var aes = Aes.Create())
                    {
                        aes.Key = contentKey;
                        aes.IV = header.Skip(72).Take(16).ToArray();
                        using (var output = File.Create(outPath))
                        using (var plain = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            byte[] buffer = new byte[81920];
                            int n;
                            while (!cancelled && (n = plain.Read(buffer, 0, buffer.Length)) > 0)
                                output.Write(buffer, 0, n);
                        }
                    }
                    if (cancelled)
                        return Fail(NOT_READABLE, outPath);
                    return new java.io.File(outPath);
                }
            }
            catch (Exception e) when (e is CryptographicException || e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                // Closing a stream stopped half way may complain too: a cancel stays a cancel.
                return Fail(e is CryptographicException && !cancelled ? NOT_SUPPORTED : NOT_READABLE, outPath);
            }
        }

        java.io.File Fail(int code, string partialOutput)
        {
            error = code;
            if (partialOutput != null)
                try { File.Delete(partialOutput); } catch { }
            return null;
        }

        /// <summary>Writes plainPath as a content file of the package with this token and security key.</summary>
        public static void encryptFile(string plainPath, string outPath, string token, string securityKey)
        {
            using (var aes = Aes.Create())
            using (var output = File.Create(outPath))
            {
                aes.Key = Sha256(securityKey);
                aes.GenerateIV();
                output.Write(Encoding.ASCII.GetBytes(Magic), 0, 8);
                output.Write(Sha256(token), 0, 32);
                output.Write(Sha256(aes.Key), 0, 32);
                output.Write(aes.IV, 0, 16);
                using (var input = File.OpenRead(plainPath))
                using (var cipher = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    input.CopyTo(cipher);
            }
        }

        /// <summary>The header, or null when the stream does not start with one.</summary>
        internal static byte[] ReadHeader(Stream input)
        {
            byte[] header = new byte[HeaderLength];
            int read = 0, n;
            while (read < HeaderLength && (n = input.Read(header, read, HeaderLength - read)) > 0)
                read += n;
            if (read < HeaderLength || Encoding.ASCII.GetString(header, 0, 8) != Magic)
                return null;
            return header;
        }

        internal static byte[] Sha256(string s) => Sha256(Encoding.UTF8.GetBytes(s ?? ""));

        internal static byte[] Sha256(byte[] b)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(b);
        }
    }

    /// <summary>Registers one content file of a package for this machine.</summary>
    public class ConvertAndAdd
    {
        readonly string pkgPath;
        MediaRecord mediaRecord;

        /// <summary>
        /// Only the package path is used: the file is checked locally, so the sign-in and server
        /// details are not needed.
        /// </summary>
        public ConvertAndAdd(string pkgPath, string loginId, string password, string serverIp, int serverPort, string buildNumber, string modelNumber)
        {
            this.pkgPath = pkgPath;
        }

        /// <summary>
        /// Checks that filePath is a content file made for this token and, for this machine (mac),
        /// describes it in getMediaRecord(). Returns 1 on success, else -12 (not a content file),
        /// -11 (unreadable) or -2 (no MAC or token, or another token's file).
        /// </summary>
        public int startReEncryption(string mac, string filePath, string token)
        {
            mediaRecord = null;
            if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(token))
                return DecryptAndPlay.NO_PERMISSION;
            byte[] header;
            try
            {
                using (var input = File.OpenRead(filePath))
                    header = DecryptAndPlay.ReadHeader(input);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return DecryptAndPlay.NOT_READABLE;
            }
            if (header == null)
                return DecryptAndPlay.NOT_SUPPORTED;
            if (!DecryptAndPlay.Sha256(token).SequenceEqual(header.Skip(8).Take(32)))
                return DecryptAndPlay.NO_PERMISSION;

            mediaRecord = new MediaRecord(filePath, Path.GetFileName(filePath), FindThumbnail(filePath), mac, token);
            return 1;
        }

        public MediaRecord getMediaRecord() => mediaRecord;

        // A package's thumbnail of "name.ext" is "name_ext.png" somewhere in the package folder.
        string FindThumbnail(string filePath)
        {
            string name = Path.GetFileName(filePath);
            int dot = name.LastIndexOf('.');
            string thumb = (dot >= 0 ? name.Substring(0, dot) + "_" + name.Substring(dot + 1) : name) + ".png";
            try
            {
                return Directory.EnumerateFiles(pkgPath, thumb, SearchOption.AllDirectories).Any() ? thumb : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>One registered content file: path, title, thumbnail name (or null), machine key (MAC), token.</summary>
    public class MediaRecord
    {
        readonly string filePath, title, thumbname, key, token;

        internal MediaRecord(string filePath, string title, string thumbname, string key, string token)
        {
            this.filePath = filePath;
            this.title = title;
            this.thumbname = thumbname;
            this.key = key;
            this.token = token;
        }

        public string getFilePath() => filePath;
        public string getTitle() => title;
        public string getThumbname() => thumbname;
        public string getKey() => key;
        public string getToken() => token;
    }
}

namespace zenmelor.decrypter
{
    /// <summary>The web dashboard's decrypter: the same as eaft.decrypter.DecryptAndPlay.</summary>
    public class DecryptAndPlay : eaft.decrypter.DecryptAndPlay
    {
        public DecryptAndPlay(string encryptedFilePath) : base(encryptedFilePath) { }
    }
}
