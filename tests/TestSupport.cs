/*
 * Shared test helpers: sample PIC24 hex text and one expected row, temp folders, RC4 through the
 * program's ArcfourCipher, and zipping with Ionic.Zip. Reply builds a server answer from the three
 * header bytes the client reads followed by a body. Server runs an HttpListener on a free local
 * port and sets WebRequest.DefaultWebProxy to it. NoServer sets that proxy to a free port with no
 * listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Xunit;

// The tests share WebRequest.DefaultWebProxy and the program's work folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace obberio.Tests
{
    static class Samples
    {
        // Two program rows (0x000000 and 0x000400) of PIC24 records.
        public const string Hex =
            ":020000040000FA\r\n" +
            ":080000000002040000000000F2\r\n" +
            ":100400000F0F2000FF0F2000000188008000EB008C\r\n" +
            ":0804100001004000FFFF37006E\r\n" +
            ":00000001FF\r\n";

        /// <summary>
        /// Row 16 of the converted sample: the sixteen data bytes of the 0x0400 record, every
        /// fourth one 00, with the address in six hex digits.
        /// </summary>
        public const string Row400 = "000400 0F 0F 20 00 FF 0F 20 00 00 01 88 00 80 00 EB 00 ";

        public static string NewFolder()
        {
            // A random name gives each test its own folder, so files from one test never reach
            // another.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static byte[] Arcfour(string key, byte[] data)
        {
            ArcfourCipher cipher = new ArcfourCipher();
            ArcfourContext ctx = new ArcfourContext();
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            // A new context per call starts the keystream from the beginning, so two calls with
            // the same key undo each other.
            cipher.arcfour_init(ref ctx, ref keyBytes, keyBytes.Length);
            return cipher.arcfour_encrypt(ref ctx, ref data, data.Length);
        }

        public static byte[] Zip(string entryName, byte[] data)
        {
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                zip.AddEntry(entryName, data);
                zip.Save(stream);
                // Read only after Save has written the whole archive into the stream.
                return stream.ToArray();
            }
        }

        public static byte[] Reply(string header, byte[] body)
        {
            // Only the first three characters of header are used, each cast to a byte; a shorter
            // header throws IndexOutOfRangeException.
            byte[] reply = new byte[3 + body.Length];
            for (int i = 0; i < 3; i++)
                reply[i] = (byte)header[i];
            body.CopyTo(reply, 3);
            return reply;
        }

        static int FreePort()
        {
            // Port 0 asks the system for any free port; the listener is stopped at once so the
            // caller can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Points the client at a port where nothing listens.
        public static void NoServer()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
        }

        // The test's own update server: answers each posted body, reached as the client's proxy.
        public sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public Server(Func<string, byte[]> answer)
            {
                int port = FreePort();
                listener.Prefixes.Add("http://+:" + port + "/");
                listener.Start();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
                new Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, and that ends the
                        // thread.
                        try { context = listener.GetContext(); }
                        catch (Exception) { return; }
                        // The whole request body is read as text and passed to answer. The reply
                        // is written raw, then the response is closed. Requests are served one at
                        // a time on this thread.
                        byte[] reply = answer(new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
