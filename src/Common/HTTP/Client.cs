/*
 * Sends a form as a POST and returns the reply decoded as UTF-8: the pairs are escaped and joined,
 * turned into UTF-8 bytes, optionally gzipped, and uploaded with the caller's headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace BrilaLix.hyperDroid.Common.HTTP
{
    public static class Client
    {
        /// <summary>
        /// POSTs data form-urlencoded and returns the response body; an error status throws.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> data, Dictionary<string, string> headers, bool gzip)
        {
            // Each key and value is escaped before joining, so {"a":"x y"} becomes "a=x%20y".
            string form = string.Join("&", data.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            byte[] body = Encoding.UTF8.GetBytes(form);
            using (WebClient client = new WebClient())
            {
                // Set before the caller's headers, so a Content-Type in headers overrides it.
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        client.Headers[header.Key] = header.Value;
                    }
                }
                if (gzip)
                {
                    MemoryStream packed = new MemoryStream();
                    // The gzip trailer is written only when the GZipStream is disposed, so the
                    // bytes are read after this block ends.
                    using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        zip.Write(body, 0, body.Length);
                    }
                    // MemoryStream.ToArray still works after the stream has been closed.
                    body = packed.ToArray();
                    // The header tells the receiver that the body, not the reply, is
                    // gzip-compressed.
                    client.Headers[HttpRequestHeader.ContentEncoding] = "gzip";
                }
                return Encoding.UTF8.GetString(client.UploadData(url, "POST", body));
            }
        }
    }
}
