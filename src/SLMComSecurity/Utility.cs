/*
 * Turns text into a compact printable form and back. CompressString takes the UTF-8 bytes, gzips
 * them and returns Base64, and DecompressString undoes the same steps in reverse order, so
 * DecompressString(CompressString(s)) gives s again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BelneLia.SLM.SLMComSecurity
{
    /// <summary>
    /// The encoding of the texts exchanged with the commute security service: UTF-8 text,
    /// GZip-compressed, then written as Base64.
    /// </summary>
    public static class Utility
    {
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(buffer, 0, buffer.Length);
                }
                // This read happens only after the inner using has disposed the GZipStream, which
                // flushes its last block and trailer into output; reading earlier would give
                // cut-off data. ToArray still works though disposing the GZipStream also closed
                // output.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecompressString(string compressedText)
        {
            // Input that is not valid Base64 throws a FormatException here.
            byte[] buffer = Convert.FromBase64String(compressedText);
            using (GZipStream zip = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
