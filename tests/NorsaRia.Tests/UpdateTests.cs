/*
 * Tests MainForm's update check against a server on the loopback address that plays both the web
 * proxy and the update host. Serve points WebRequest.DefaultWebProxy at the server and accepts
 * only the test certificate. The server answers the CONNECT, completes the TLS handshake and
 * returns an update.xml carrying the requested version. Check runs the MainForm updater's
 * DoUpdate. The tests then look at the offered question, the absence of a message box, or the log
 * file. Dispose puts back the proxy and the validation callback that were captured when the test
 * instance was created.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NorsaRia.GUI;
using NorsaRiaUpdate;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// MainForm's update check. The update address's host is reached through a proxy
    /// setting that points at a server on this machine, which answers the proxy's CONNECT itself
    /// and serves update.xml over TLS with a test certificate for updates.example that the test
    /// trusts.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Counts the requests served over TLS. Serve resets it to 0 and the server thread
        /// increments it atomically, so a test can wait for exactly one answer.
        /// </summary>
        private static int requests;
        /// <summary>
        /// The certificate file is read from the folder of the test assembly. The validation
        /// callback compares server certificates against its thumbprint.
        /// </summary>
        private static readonly X509Certificate2 Certificate = new X509Certificate2(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location), "updates.example.pfx")), "");
        /// <summary>
        /// These are captured when xUnit creates the instance for each test and restored in
        /// Dispose, so proxy and certificate settings do not carry over into other tests.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        private readonly RemoteCertificateValidationCallback validation = ServicePointManager.ServerCertificateValidationCallback;

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            ServicePointManager.ServerCertificateValidationCallback = validation;
        }

        /// <summary>
        /// Disposing the returned listening socket stops the server.
        /// </summary>
        private static IDisposable Serve(string version)
        {
            // Port 0 lets the system pick a free port. The chosen port is read back below for the
            // proxy address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            requests = 0;
            new Thread(() =>
            {
                // A background thread does not keep the test process alive. It ends when
                // AcceptTcpClient throws because the returned socket was disposed.
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        using (client)
                        using (var tls = new SslStream(client.GetStream()))
                        {
                            // The CONNECT head is read from the plain network stream before TLS
                            // starts. A connection that does not ask for updates.example:443 is
                            // dropped by continue, and the using blocks dispose it.
                            var stream = client.GetStream();
                            if (!ReadHead(stream).StartsWith("CONNECT updates.example:443 ", StringComparison.Ordinal))
                            {
                                continue;
                            }
                            var connected = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            stream.Write(connected, 0, connected.Length);
                            // The handshake can only start after the 200 reply, because the client
                            // begins TLS once the tunnel is established.
                            tls.AuthenticateAsServer(Certificate);
                            ReadHead(tls);
                            Interlocked.Increment(ref requests);
                            // The XML carries the version under test, an executable name and the
                            // description that the offer question must show.
                            var body = Encoding.UTF8.GetBytes("<update><version>" + version + "</version><url>NorsaRia.exe</url><description>Rapoarte noi</description></update>");
                            // Content-Length is the UTF-8 byte count of the body. Connection:
                            // close lets the client finish reading when the stream ends.
                            var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            tls.Write(head, 0, head.Length);
                            tls.Write(body, 0, body.Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // Only a certificate whose hash matches the test certificate's thumbprint passes
            // validation.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == Certificate.Thumbprint;
            // The listening socket is returned, so disposing it stops the listener and ends the
            // accept loop.
            return listener.Server;
        }

        /// <summary>
        /// Reads a request's lines up to the empty line that ends its head, and returns them.
        /// </summary>
        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                // Reading one byte at a time consumes nothing beyond the blank line. Any bytes
                // after it, such as the TLS handshake on the same stream, stay unread for the next
                // reader.
                var next = stream.ReadByte();
                if (next < 0)
                {
                    throw new IOException("closed");
                }
                head.Append((char)next);
            }
            return head.ToString();
        }

        private static void Check(MainForm main)
        {
            // The private updater field is taken from the form, and its check is started directly
            // instead of waiting for start-up.
            Field<NorsaRiaUpdater>(main, "updater").DoUpdate();
        }

        private static bool MessageBoxOpen(MainForm main)
        {
            // Open forms are enumerated on the UI thread. A visible form of type MessageBoxForm
            // counts as an open message box.
            return Ui(main, () => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm" && f.Visible));
        }

        [Fact]
        public void ANewerVersionIsOfferedAndNuLeavesEverythingAsItIs()
        {
            Start();
            var main = MainForm();
            var exe = typeof(MainForm).Assembly.Location;
            using (Serve("9.1"))
            {
                Check(main);
                // Answering No declines the offer. The question text must name the new version and
                // its description.
                var question = Answer(main, DialogResult.No);
                Assert.Contains("9.1", question);
                Assert.Contains("Rapoarte noi", question);
            }
            // After declining, the executable is still in place and no .old copy has been made
            // beside it.
            Assert.True(File.Exists(exe));
            Assert.False(File.Exists(exe + ".old"));
            Close(main);
        }

        [Fact]
        public void TheRunningVersionOrAnOlderOneIsNotOffered()
        {
            Start();
            var main = MainForm();
            foreach (var version in new[] { "1.0.0.0", "0.9" })
            {
                using (Serve(version))
                {
                    Check(main);
                    // The wait for one served request shows that the check read the XML. The
                    // half-second pause then gives any offer time to appear before the test
                    // asserts that none did.
                    Wait(() => requests == 1);
                    Thread.Sleep(500);
                    Assert.False(MessageBoxOpen(main));
                }
            }
            Close(main);
        }

        [Fact]
        public void WithNoServerStartUpGoesOnAndTheFailureIsLogged()
        {
            Start();
            var main = MainForm();
            // The server is started and stopped at once. The proxy setting then points at a closed
            // port, so the check fails to connect.
            using (Serve("9.1"))
            {
            }
            Check(main);
            // The first file in the Log folder is taken as the log and polled until the update
            // error appears. No message box may be open afterwards.
            var log = Directory.GetFiles(Path.Combine(Folder, "Log"))[0];
            Wait(() => File.ReadAllText(log).Contains("Eroare actualizare"));
            Assert.False(MessageBoxOpen(main));
            Close(main);
        }
    }
}
