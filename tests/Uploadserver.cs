using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace sebimtftransfer.Tests
{
    // The file server that WebRequestput sends to: an HttpListener on this machine that keeps each
    // PUT's path and body and answers 201. SEBIMTF_UPLOADURL points at it while it runs.
    internal sealed class Uploadserver : IDisposable
    {
        private readonly HttpListener moListener = new HttpListener();

        internal readonly List<KeyValuePair<string, byte[]>> Received = new List<KeyValuePair<string, byte[]>>();

        internal Uploadserver()
        {
            // Port 0 lets the OS pick a free loopback port; the TcpListener is stopped at once so
            // HttpListener can claim that port.
            TcpListener loPort = new TcpListener(IPAddress.Loopback, 0);
            loPort.Start();
            string lcAddress = "http://127.0.0.1:" + ((IPEndPoint)loPort.LocalEndpoint).Port + "/up/";
            loPort.Stop();
            moListener.Prefixes.Add(lcAddress);
            moListener.Start();
            Environment.SetEnvironmentVariable("SEBIMTF_UPLOADURL", lcAddress);
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (moListener.IsListening)
            {
                HttpListenerContext loContext;
                try
                {
                    loContext = await moListener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Dispose closes the listener, which makes the pending GetContextAsync throw;
                    // returning here ends the loop.
                    return;
                }
                MemoryStream loBody = new MemoryStream();
                loContext.Request.InputStream.CopyTo(loBody);
                // Serve runs on a pool thread while tests read Received, so both sides must lock
                // it.
                lock (Received)
                {
                    Received.Add(new KeyValuePair<string, byte[]>(loContext.Request.Url.AbsolutePath, loBody.ToArray()));
                }
                loContext.Response.StatusCode = 201;
                loContext.Response.Close();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SEBIMTF_UPLOADURL", null);
            moListener.Close();
        }
    }
}
