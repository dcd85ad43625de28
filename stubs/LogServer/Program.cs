// Stand-in for both the HTTP log server and the error tracker: answers each request with 200 and
// prints its path and body, the error tracker's gzip envelopes decompressed.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace LogServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            listener.Start();
            Serve(listener, Console.WriteLine);
        }

        /// <summary>
        /// Hands each request's path and body to <paramref name="received"/> until the listener stops.
        /// </summary>
        public static void Serve(HttpListener listener, Action<string> received)
        {
            while (true)
            {
                var context = listener.GetContext();
                var body = context.Request.InputStream;
                if (context.Request.Headers["Content-Encoding"] == "gzip")
                    body = new GZipStream(body, CompressionMode.Decompress);
                using (var reader = new StreamReader(body))
                    received(context.Request.Url.AbsolutePath + Environment.NewLine + reader.ReadToEnd());
                context.Response.Close();
            }
        }
    }
}
