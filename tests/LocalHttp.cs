/*
 * Serves fixed bodies to tests over loopback. With registers paths and Url builds their addresses,
 * and a background thread answers one connection at a time until Dispose stops the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests: every GET or HEAD of a known path answers
    /// 200 with its bytes, any other path 404.
    /// </summary>
    public sealed class LocalHttp : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port. Url reads back the port actually bound.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly System.Collections.Generic.Dictionary<string, byte[]> files = new System.Collections.Generic.Dictionary<string, byte[]>();

        public LocalHttp()
        {
            listener.Start();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url(string path) { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + path; }

        /// <summary>A pause after each kilobyte of a body sent, for a slow download.</summary>
        public int PauseMs;

        public LocalHttp With(string path, string body) { return With(path, Encoding.UTF8.GetBytes(body)); }
        /// <summary>
        /// Locked because the serving thread reads the table at the same time. A later With for the
        /// same path replaces its body.
        /// </summary>
        public LocalHttp With(string path, byte[] body) { lock (files) files[path] = body; return this; }

        void Serve()
        {
            // Any exception ends the thread, including the one AcceptTcpClient throws once Dispose
            // stops the listener. An error on one connection therefore also stops all later
            // serving.
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        string request = "";
                        byte[] buffer = new byte[4096];
                        // Reads until the blank line that ends the headers, or until the client
                        // closes and Read returns 0.
                        while (!request.Contains("\r\n\r\n"))
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n == 0) break;
                            request += Encoding.ASCII.GetString(buffer, 0, n);
                        }
                        // A request line such as "GET /v.txt HTTP/1.1" splits so that line[1] is
                        // the path.
                        string[] line = request.Split(' ');
                        byte[] body;
                        // With no path, "" is looked up, finds nothing and leads to a 404.
                        lock (files) files.TryGetValue(line.Length > 1 ? line[1] : "", out body);
                        string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Length: " + (body == null ? 0 : body.Length) + "\r\nConnection: close\r\n\r\n";
                        // The header is ASCII, so its character count equals its byte count.
                        stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                        // Sends 1024-byte chunks, pausing PauseMs after each. A 30000-byte body is
                        // 29 full chunks and a last one of 304 bytes. HEAD requests get the
                        // headers only.
                        for (int sent = 0; body != null && line[0] != "HEAD" && sent < body.Length; sent += 1024, Thread.Sleep(PauseMs))
                            stream.Write(body, sent, Math.Min(1024, body.Length - sent));
                    }
                }
            }
            catch (Exception) { }
        }

        public void Dispose() { listener.Stop(); }
    }
}
