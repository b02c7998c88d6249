using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    /// Job 4: MainForm's update check. The update address's host is reached through a proxy
    /// setting that points at a server on this machine, which answers update.xml.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private static int requests;
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
        }

        private static IDisposable Serve(string version)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://*:" + port + "/");
            server.Start();
            requests = 0;
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    try
                    {
                        var context = server.GetContext();
                        Interlocked.Increment(ref requests);
                        var body = Encoding.UTF8.GetBytes("<update><version>" + version + "</version><url>NorsaRia.exe</url><description>Rapoarte noi</description></update>");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            return server;
        }

        private static void Check(MainForm main)
        {
            Field<NorsaRiaUpdater>(main, "updater").DoUpdate();
        }

        private static bool MessageBoxOpen(MainForm main)
        {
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
                var question = Answer(main, DialogResult.No);
                Assert.Contains("9.1", question);
                Assert.Contains("Rapoarte noi", question);
            }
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
            using (Serve("9.1"))
            {
            }
            Check(main);
            var log = Directory.GetFiles(Path.Combine(Folder, "Log"))[0];
            Wait(() => File.ReadAllText(log).Contains("Eroare actualizare"));
            Assert.False(MessageBoxOpen(main));
            Close(main);
        }
    }
}
