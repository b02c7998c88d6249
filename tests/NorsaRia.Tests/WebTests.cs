/*
 * Each test starts a web server on a free loopback port, backed by the main form's SendResponse.
 * It posts or gets HTTP requests through Send. It compares the answers with fixed JSON or XML
 * texts, or parses them with Json, and checks the lines Paper() reports before and after. The
 * answer format follows GeneralSettings.TipFormat when each request is handled, so a test can
 * switch from JSON to XML without restarting the server. Each test ends with Close on its main
 * form.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// Web communication. OnLoad stops at the licence check in a test, so each test starts
    /// the WebServer as OnLoad does, with the main form's SendResponse, on a free port of its own.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// Exact success answer with no messages in JSON; XmlOk is the same answer in XML, holding
        /// one empty mesaj element.
        /// </summary>
        private const string JsonOk = "{\"eroare\":false,\"mesaje\":[]}";
        private const string XmlOk = "<raspuns><eroare>false</eroare><mesaje><mesaj></mesaj></mesaje></raspuns>";

        [Fact]
        public void Job14ReportRequestsPrintTheReportAndAnswerInTipFormat()
        {
            var main = Serve(FormatType.JSON);
            // Each pair holds the URL path and the report letter expected on paper, so "DEP" must
            // print "E D\t".
            foreach (var report in new[] { new[] { "X", "X" }, new[] { "Z", "Z" }, new[] { "DEP", "D" }, new[] { "ECR", "E" }, new[] { "ITEMS", "G" } })
            {
                // Only lines added after this count are compared, so earlier prints do not matter.
                var printed = Paper().Length;
                Assert.Equal(JsonOk, Send("POST", report[0]));
                Assert.Equal(new[] { "E " + report[1] + "\t" }, Paper().Skip(printed));
            }

            // Same running server: only the setting changes, and the next answer must come as XML.
            Program.Settings.GeneralSettings.TipFormat = FormatType.XML;
            Assert.Equal(XmlOk, Send("POST", "X"));
            Assert.Equal("E X\t", Paper().Last());
            Close(main);
        }

        [Fact]
        public void FrpPrintsThePeriodOfTheBodyAndAnswersABadBodyWithoutPrinting()
        {
            var main = Serve(FormatType.JSON);
            // The body is type;start;end, and the printed line repeats the three fields separated
            // by tabs after "^ ".
            Assert.Equal(JsonOk, Send("POST", "FRP", "1;01-12-26;14-12-26"));
            Assert.Equal("^ 1\t01-12-26\t14-12-26\t", Paper().Last());
            var printed = Paper().Length;

            // Type 5 is outside the allowed 0 and 1, so an error comes back instead of a print.
            var typeError = Send("POST", "FRP", "5;01-12-26;14-12-26");
            Assert.DoesNotContain('\r', typeError);
            Assert.DoesNotContain('\n', typeError);
            var json = Json(typeError);
            Assert.Equal("true", json.Element("eroare").Value);
            Assert.Equal("Eroare tip raport.Valorile permise sunt:\r\n0 - Raport scurt;\r\n1 - Raport detaliat.", json.Element("mesaje").Elements().Single().Value);
            // A body with only two fields is a format error, not a date error.
            Assert.Equal(ErrorJson("Eroare format fisier"), Send("POST", "FRP", "1;01-12-26"));
            Assert.Equal(ErrorJson("Valoarea introdusa pentru data de sfarsit nu este in formatul corect"), Send("POST", "FRP", "1;01-12-26;2026-12-14"));

            Program.Settings.GeneralSettings.TipFormat = FormatType.XML;
            Assert.Equal(ErrorXml("Valoarea introdusa pentru data de inceput nu este in formatul corect"), Send("POST", "FRP", "1;2026-12-01;x"));
            // None of the rejected bodies printed anything.
            Assert.Equal(printed, Paper().Length);
            Close(main);
        }

        [Fact]
        public void GetIsRefusedInTipFormatWithoutPrinting()
        {
            var main = Serve(FormatType.JSON);
            var printed = Paper().Length;
            Assert.Equal(ErrorJson("Metoda 'GET' nu este suportata"), Send("GET", "X"));
            Program.Settings.GeneralSettings.TipFormat = FormatType.XML;
            Assert.Equal(ErrorXml("Metoda 'GET' nu este suportata"), Send("GET", "X"));
            Assert.Equal(printed, Paper().Length);
            Close(main);
        }

        [Fact]
        public void PrinterErrorIsAnsweredWithItsMessages()
        {
            var main = Serve(FormatType.JSON);
            var printed = Paper().Length;
            // With this switched on, the next report must come back as the printer's error message
            // and print nothing.
            PaperOut(true);
            Assert.Equal(ErrorJson("Lipsa hartie."), Send("POST", "Z"));
            Assert.Equal(printed, Paper().Length);
            // The printing thread waits for an answer from the main window: Renunta ends it.
            Program.FiscalPrinter.AsyncStatus.AsyncNextAction = CommunicationNextAction.Abort;
            ThreadingHelper.WorkerThread.Set();
            // Closing only after the job completes keeps the worker from running into the next
            // test.
            Wait(() => Program.FiscalPrinter.AsyncStatus.AsyncCompleted);
            Close(main);
        }

        [Fact]
        public void ContinuaAfterADriverCallThrewOpensTheDriverAgainAndPrints()
        {
            var main = Serve(FormatType.JSON);
            // The paper file cannot be written while a folder stands in its place: the driver's call throws.
            File.Delete(Journal);
            Directory.CreateDirectory(Journal);
            // Only the start of the first message is fixed, since the rest comes from the thrown
            // exception.
            Assert.StartsWith("Eroare de comunicatie.", Json(Send("POST", "X")).Element("mesaje").Elements().First().Value);
            Directory.Delete(Journal);
            // Retry after the folder is gone must reopen the driver; the paper then holds just "E
            // X\t", so the failed attempt printed nothing.
            main.RunWorker(true, CommunicationNextAction.Retry);
            Wait(() => Program.FiscalPrinter.AsyncStatus.AsyncCompleted);
            Assert.Equal(new[] { "E X\t" }, Paper());
            Close(main);
        }

        /// <summary>
        /// Settings for web communication on a free port, the main form, and the web server started
        /// as MainForm.OnLoad starts it.
        /// </summary>
        private static MainForm Serve(FormatType format)
        {
            // Port 0 lets the system choose a free port, and stopping the listener frees it for
            // the WebServer to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start(s =>
            {
                s.GeneralSettings.TipComunicatie = CommunicationType.Web;
                s.GeneralSettings.TipFormat = format;
                s.GeneralSettings.PortWeb = port.ToString(CultureInfo.InvariantCulture);
            });
            var main = MainForm();
            // The prefix is built from the saved setting, the same value Send reads, so both use
            // one port.
            new WebServer(main.SendResponse, string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/",
                                                          Program.Settings.GeneralSettings.PortWeb)).Run();
            return main;
        }

        private static string Send(string method, string path, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Program.Settings.GeneralSettings.PortWeb + "/" + path);
            request.Method = method;
            // No proxy, so the request goes straight to localhost.
            request.Proxy = null;
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            // Only POST carries a body; a null body is sent as zero bytes with Content-Length 0.
            if (method == "POST")
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                request.ContentType = "text/plain; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // GetResponse throws for error status codes, so any error answer a test compares must
            // come with a success status.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string ErrorJson(string message)
        {
            // The message is inserted without escaping, so it suits only texts without quotes,
            // backslashes or line breaks; ErrorJson("Lipsa hartie.") gives
            // {"eroare":true,"mesaje":["Lipsa hartie."]}.
            return "{\"eroare\":true,\"mesaje\":[\"" + message + "\"]}";
        }

        private static string ErrorXml(string message)
        {
            // Built the same way without escaping, so the message must not contain < or &.
            return "<raspuns><eroare>true</eroare><mesaje><mesaj>" + message + "</mesaj></mesaje></raspuns>";
        }

        /// <summary>
        /// Parses JSON into XML (root, one element per member, item per array entry); throws if the
        /// text is not valid JSON.
        /// </summary>
        private static XElement Json(string text)
        {
            // Max quotas keep the reader's size limits from rejecting a long answer.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(text), XmlDictionaryReaderQuotas.Max))
            {
                return XElement.Load(reader);
            }
        }
    }
}
