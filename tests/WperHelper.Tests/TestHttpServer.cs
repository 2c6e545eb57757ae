/*
 * A local HTTP file server for download tests. The constructor finds a free loopback port, starts
 * an HttpListener on it, and starts a background thread that hands each request to its own thread,
 * so several requests can run at once. Every path returns the same bytes, and a HEAD request gets
 * only headers. A GET is numbered and counted, honours a Range header when ranges are enabled, and
 * is written in 8192-byte blocks with a pause after each. Dispose closes the listener, which ends
 * the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WperHelper.Tests
{
    /// <summary>
    /// Serves one file on 127.0.0.1, with or without byte ranges and its length, counting the GET
    /// requests and the bytes each one was sent.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] data;
        private readonly bool acceptRanges;
        /// <summary>
        /// Milliseconds slept after each block. A 20000-byte file with a delay of 50 is sent in
        /// three blocks, so it takes at least 150 ms.
        /// </summary>
        private readonly int delay;

        public TestHttpServer(byte[] data, bool acceptRanges, int delay)
        {
            this.data = data;
            this.acceptRanges = acceptRanges;
            this.delay = delay;
            // Binding to port 0 lets the system pick a free port; the probe is then stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = string.Format("http://127.0.0.1:{0}/roms/rom.bin", port);
            // The prefix is the root, so the path in Url is only a name: any path is answered with
            // the same data.
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        /// <summary>
        /// GET requests so far, ranged or not; HEAD requests are not counted. It is a field so that
        /// Interlocked can update it by reference.
        /// </summary>
        public int Gets;

        /// <summary>
        /// GETs whose Range header was honoured; this stays 0 while ranges are off.
        /// </summary>
        public int RangeGets;

        /// <summary>
        /// False: no Content-Length, the file goes in chunks.
        /// </summary>
        public bool SendLength = true;

        /// <summary>
        /// The bytes sent for each GET, by its number from 1.
        /// </summary>
        public readonly ConcurrentDictionary<int, long> Sent = new ConcurrentDictionary<int, long>();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener in Dispose makes GetContext throw, which ends this
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // One thread per request, so a slow transfer does not hold up the next request.
                new Thread(() => Answer(context)) { IsBackground = true }.Start();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                long start = 0, end = data.Length - 1;
                string range = context.Request.Headers["Range"];
                if (acceptRanges)
                {
                    response.AddHeader("Accept-Ranges", "bytes");
                }
                response.AddHeader("Content-Disposition", "attachment; filename=\"rom v2.zip\"");
                if (context.Request.HttpMethod == "HEAD")
                {
                    // With SendLength off, a HEAD request gives no length either.
                    if (SendLength)
                    {
                        response.ContentLength64 = data.Length;
                    }
                    response.Close();
                    return;
                }
                // Interlocked gives each GET a distinct number from 1 even when answers run at the
                // same time, and that number keys Sent.
                int number = Interlocked.Increment(ref Gets);
                if (acceptRanges && range != null)
                {
                    Interlocked.Increment(ref RangeGets);
                    // "bytes=100-" gives start 100 with the last byte as end, and "bytes=0-99"
                    // gives 0 to 99. Only a single range is read.
                    string[] bounds = range.Substring("bytes=".Length).Split('-');
                    start = long.Parse(bounds[0]);
                    end = bounds[1] == "" ? data.Length - 1 : long.Parse(bounds[1]);
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, data.Length));
                }
                if (SendLength)
                {
                    // The bounds are inclusive, so bytes 0-99 is 100 bytes.
                    response.ContentLength64 = end - start + 1;
                }
                else
                {
                    response.SendChunked = true;
                }
                for (long at = start; at <= end; at += 8192)
                {
                    // The last block is the remainder: 20000 bytes go out as 8192, 8192 and 3616.
                    int count = (int)Math.Min(8192, end + 1 - at);
                    response.OutputStream.Write(data, (int)at, count);
                    // Adds this block to the running total for this GET, creating the entry on the
                    // first block.
                    Sent.AddOrUpdate(number, count, (key, sent) => sent + count);
                    Thread.Sleep(delay);
                }
                response.Close();
            }
            catch (Exception)
            {
                // A failed write, such as to a client that hung up, aborts the connection. The
                // bytes counted so far stay in Sent.
                response.Abort();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
