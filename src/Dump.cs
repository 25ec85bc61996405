using UnityEngine;
using System.IO;
using System;
using System.Text;

/// <summary>
/// Helpers that gzip with SharpZipLib and wrap the result in base64 strings for level and cache
/// data.
/// </summary>
public class Dump : MonoBehaviour {

    public static byte[] CompressOutByte(byte[] rawByte) {
        using (MemoryStream ms = new MemoryStream()) {
            using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzoStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms)) {
                // Level 9 is the strongest compression.
                gzoStream.SetLevel(9); // Lets modify compression level of the stream
                gzoStream.Write(rawByte, 0, rawByte.Length);
            }
            return ms.ToArray();
        }
    }

    public static byte[] CompressInByte(byte[] gzipArray) {
        using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gzIStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(new MemoryStream(gzipArray))) {
            byte[] buff = new byte[4096];
            using (MemoryStream ms = new MemoryStream()) {
                int length = 0;
                do {
                    // Reads in 4096-byte chunks until Read returns 0 at the end of the stream.
                    length = gzIStream.Read(buff, 0, 4096);
                    if (length > 0) {
                        ms.Write(buff, 0, length);
                    }
                }
                while (length > 0);
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// A non-empty base64 string overrides gzipArray. If the string is null or empty, the caller
    /// must pass gzipArray.
    /// </summary>
    public static string CompressIn(string base64String, byte[] gzipArray = null) {
        if (!string.IsNullOrEmpty(base64String)) {
            gzipArray = Convert.FromBase64String(base64String);
        }
        return Encoding.UTF8.GetString(CompressInByte(gzipArray));
    }

    /// <summary>
    /// Output is UTF-8 text, then gzip, then base64, so CompressIn reverses it exactly.
    /// </summary>
    public static string CompressOut(string clearText) {
        return Convert.ToBase64String(CompressOutByte(Encoding.UTF8.GetBytes(clearText)));
    }

}
