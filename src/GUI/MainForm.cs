/*
 * Runs in the system tray and sends tickets and reports to the fiscal printer held in
 * Program.FiscalPrinter, taking work from three sources: ticket files dropped into a watched
 * folder (in two text formats), HTTP requests to a local web server, and tray-menu commands.
 * OnLoad checks settings and the licence, then probes the printer; when the probe finds no error
 * it starts either the folder watcher or the web server and runs the updater. Watcher events add
 * paths to fileList, and a single background worker takes them one by one, parses each into a
 * Ticket, prints it asynchronously and moves the file to the processed folder. The worker and the
 * form coordinate through the ThreadingHelper reset events and the shared AsyncStatus: on a
 * printer problem the form is shown, and its buttons set AsyncNextAction and signal WorkerThread
 * to wake the waiting worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using NorsaRia.Data;
using NorsaRia.Properties;
using NorsaRia.Utils;
using NorsaRiaUpdate;

namespace NorsaRia.GUI
{
    public partial class MainForm : Form , IUpdatable
    {
        /// <summary>
        /// Set from the constructor argument; OnLoad reads it to choose between the first-run
        /// settings dialog and normal startup.
        /// </summary>
        private bool hasSettings = false;
        /// <summary>
        /// The tray icon is the only visible entry point while the form is hidden; Dispose releases
        /// it so the icon leaves the notification area.
        /// </summary>
        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        /// <summary>
        /// Created only in the two file communication modes and otherwise left null, which is why
        /// Dispose checks it before disposing.
        /// </summary>
        private FileSystemWatcher fileWatcher;
        /// <summary>
        /// Paths are added by the watcher handlers, which run on the UI thread, and removed by
        /// ProcessFiles on the worker thread.
        /// </summary>
        private Queue<string> fileList;
        /// <summary>
        /// ProcessFiles and SendResponse both store their current print here; EndInvoke must be
        /// called on the same delegate and handle that BeginInvoke returned.
        /// </summary>
        private GenericFiscalPrinter.PrintTicketDelegate printTicket;
        private IAsyncResult printTicketResult;
        /// <summary>
        /// True from StartWorker until ProcessFilesCallBack runs, so only one ProcessFiles loop
        /// runs at a time; volatile so the reset made on the pool thread is seen by StartWorker on
        /// the UI thread.
        /// </summary>
        private volatile bool workerStarted = false;
        private NorsaRiaUpdater updater;
        /// <summary>
        /// Created only in Web mode, with SendResponse as the handler that turns each request into
        /// a response body.
        /// </summary>
        private WebServer norsaRiaWebServer;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label errorTextBox;
        internal System.Windows.Forms.Button cancelBonButton;
        internal System.Windows.Forms.Button fcloseButton;
        internal System.Windows.Forms.Button abortButton;
        internal System.Windows.Forms.Button continueButton;
        internal System.Windows.Forms.Button statusButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label warningsTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label commentsTextBox;
        internal System.Windows.Forms.Button closeButton;

        /// <summary>
        /// settingsLoaded is stored for OnLoad. The tray menu and icon are built here, before the
        /// form is shown, because OnLoad keeps the form itself hidden.
        /// </summary>
        public MainForm(bool settingsLoaded)
        {
            InitializeComponent();
            Text = Program.FormText;
            hasSettings = settingsLoaded;
            trayMenu = new ContextMenuStrip();
            createMenu();
            // Builds a new icon from the form's icon at the requested 40 by 40 size, so the tray
            // shows the same image as the form.
            trayIcon = new NotifyIcon { Text = Program.FormText, Icon = new Icon(Icon, 40, 40) };
            // Only the left button is handled in code; a right click opens the ContextMenuStrip
            // attached on the next line.
            trayIcon.MouseClick += new MouseEventHandler(trayIcon_MouseClick);
            trayIcon.ContextMenuStrip = trayMenu;
            trayIcon.Visible = true;
            // The queue must exist before the watcher is started in OnLoad, because the first
            // Created event adds to it straight away.
            fileList = new Queue<string>();
            // The updater receives this form as its IUpdatable; the members in the IUpdatable
            // region supply its name, assembly, manifest location and owner form. DoUpdate is
            // called at the end of OnLoad.
            updater = new NorsaRiaUpdater(this);
        }        

        /// <summary>
        /// Left click opens the status window: the form is shown and cleared, the shared wait
        /// handles and AsyncStatus are filled in if missing, and a connection test runs as if the
        /// status button had been pressed.
        /// </summary>
        private void trayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Show();
                ClearErrors();
                // The handles are created only when missing, so a worker that is already waiting
                // on them keeps the same object, and RunWorker's Set finds a non-null event if no
                // print has run yet.
                if (ThreadingHelper.WorkerThread == null)
                {
                    ThreadingHelper.WorkerThread = new AutoResetEvent(false);
                }
                if (ThreadingHelper.MainThread == null)
                {
                    ThreadingHelper.MainThread = new AutoResetEvent(false);
                }
                // RunWorker writes AsyncNextAction on this object, so the buttons need a non-null
                // status even before any print has run.
                if (Program.FiscalPrinter.AsyncStatus == null)
                {
                    Program.FiscalPrinter.AsyncStatus = CommunicationStatus.Empty;
                }
                // statusButton_Click ignores its sender and event arguments, so passing null for
                // both is enough to run the connection test.
                statusButton_Click(null, null);
            }
        }

        /// <summary>
        /// Visible and ShowInTaskbar are cleared before base.OnLoad so that the form, shown by the
        /// message loop at startup, stays hidden with only the tray icon visible.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Visible = false;
            ShowInTaskbar = false;
            base.OnLoad(e);
            
            // Without settings the settings dialog runs first. OK restarts the application so the
            // saved settings are read again from the start; any other result exits.
            if(!hasSettings)
            {
                using (var form = new SettingsForm())
                {
                    var result = form.ShowDialog(this);
                    if (result != DialogResult.OK)
                    {
                        Application.Exit();
                        return;
                    }
                    else
                    {
                        Application.Restart();                        
                    }
                }
            }
            else
            {
                string err;
                string serialNumber;
                // On a licence failure the error text picks the path. A non-empty message is shown
                // and the method returns, so no watcher, web server or updater is started and only
                // the tray menu stays usable. An empty message opens the activation form with the
                // reported serial number: OK restarts and any other result exits.
                if (!Program.FiscalSerial.CheckLicence(out err, out serialNumber))
                {
                    if (!string.IsNullOrEmpty(err))
                    {
                        MessageBox.Show(err, Application.ProductName, MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        return;
                    }
                    else
                    {
                      using (var form = new ActivationForm(serialNumber))
                        {
                            if (form.ShowDialog() == DialogResult.OK)
                            {
                                Application.Restart();
                            }
                            else
                            {
                                Application.Exit();
                            }
                        }

                        
                    }
                }   
                
                // Initial printer probe. On error the status is stored as a finished asynchronous
                // status and the form is shown with it, and fresh wait handles are created.
                // Neither the watcher nor the web server is started in this branch, so no tickets
                // are taken until a later start.
                var status = Program.FiscalPrinter.GetStatus();
                if (status.HasError)
                {
                    Program.FiscalPrinter.AsyncStatus = status;
                    Program.FiscalPrinter.AsyncStatus.AsyncCompleted = true;
                    ShowMainForm();
                    ThreadingHelper.WorkerThread = new AutoResetEvent(false);
                    ThreadingHelper.MainThread = new AutoResetEvent(false);
                }
                else
                {
                    // File and FPrint modes both use the folder watcher. ProcessFiles checks the
                    // mode again to choose ParseFile or ParseFPrintFile for each file.
                    if (Program.Settings.GeneralSettings.TipComunicatie == CommunicationType.Fisier ||
                        Program.Settings.GeneralSettings.TipComunicatie == CommunicationType.FPrint)
                    {
                        try
                        {
                            // Both folders are created when missing: the FileSystemWatcher
                            // constructor throws for a folder that does not exist, and the
                            // processed folder is the target of every move.
                            if (!Directory.Exists(Program.Settings.GeneralSettings.DirectorCreareBonuri))
                            {
                                Directory.CreateDirectory(Program.Settings.GeneralSettings.DirectorCreareBonuri);
                            }
                            if (!Directory.Exists(Program.Settings.GeneralSettings.DirectorMutareBonuri))
                            {
                                Directory.CreateDirectory(Program.Settings.GeneralSettings.DirectorMutareBonuri);
                            }
                            // The filter matches the configured extension only, for example an
                            // ExtensieFisier of txt gives *.txt, and subfolders are not watched
                            // because IncludeSubdirectories stays at its default.
                            fileWatcher =
                                new FileSystemWatcher(Program.Settings.GeneralSettings.DirectorCreareBonuri,
                                                      string
                                                          .Format(
                                                              CultureInfo.InvariantCulture,
                                                              "*.{0}",
                                                              Program.Settings.GeneralSettings.ExtensieFisier));
                            // With SynchronizingObject set to the form, Created and Renamed are
                            // raised on the UI thread, so the handlers and StartWorker run there
                            // one after another.
                            fileWatcher.SynchronizingObject = this;
                            fileWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Created);
                            fileWatcher.Renamed += new RenamedEventHandler(fileSystemWatcher_Renamed);
                            fileWatcher.EnableRaisingEvents = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error:\r\n" + ex.Message, Program.FormText, MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                            Application.Exit();
                        }
                    }
                    else if (Program.Settings.GeneralSettings.TipComunicatie == CommunicationType.Web)
                    {
                        // The listener prefix is a localhost address on the configured PortWeb;
                        // each request it receives is answered with the string SendResponse
                        // returns.
                        norsaRiaWebServer = new WebServer(SendResponse, string.Format(CultureInfo.InvariantCulture,
                                                          "http://localhost:{0}/", Program.Settings.GeneralSettings.PortWeb));
                        norsaRiaWebServer.Run();
                    }
                    // The update check runs only after a printer probe without error, in every
                    // communication mode.
                    updater.DoUpdate();
                }  
                
            }
                         
        }

        /// <summary>
        /// Reads the body of an FRP request, the fields of a ticket file's FRP line:
        /// &lt;0|1&gt;;&lt;dd-MM-yy&gt;;&lt;dd-MM-yy&gt;. Returns the error message, or null.
        /// </summary>
        private string GetReportPeriodParameters(string periodParameters, out int reportType, out DateTime startDateTime,
                                                 out DateTime endDateTime)
        {
            // The out parameters get default values first, because C# requires them to be assigned
            // before each early return below.
            startDateTime = new DateTime();
            endDateTime = new DateTime();
            reportType = 0;
            // The body is trimmed and split on semicolons; fields after the third are ignored. For
            // example, a body of 1 followed by two dd-MM-yy dates gives reportType 1 and the two
            // parsed dates, while 2 in the first field returns the report-type message.
            var lineParams = periodParameters.Trim().Split(';');
            if (lineParams.Count() < 3)
            {
                return "Eroare format fisier";
            }
            if (!Int32.TryParse(lineParams[0], out reportType) || reportType < 0 || reportType > 1)
            {
                return "Eroare tip raport.Valorile permise sunt:\r\n0 - Raport scurt;\r\n1 - Raport detaliat.";
            }
            // Both dates parse exactly with the invariant culture; the method does not check that
            // the start comes before the end.
            if (!DateTime.TryParseExact(lineParams[1], "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDateTime))
            {
                return "Valoarea introdusa pentru data de inceput nu este in formatul corect";
            }
            if (!DateTime.TryParseExact(lineParams[2], "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDateTime))
            {
                return "Valoarea introdusa pentru data de sfarsit nu este in formatul corect";
            }
            return null;
        }
        
        /// <summary>
        /// Handler for each web request: builds a ticket from the URL path (and, for FRP, from the
        /// body), prints it on a pool thread and returns an XML or JSON body that follows
        /// GeneralSettings.TipFormat. Responses use an error flag and a list of messages.
        /// </summary>
        public string SendResponse(HttpListenerRequest request)
        {
            // The HTTP method is upper-cased, so post and POST both go on to printing; any other
            // method gets an error body in XML or JSON form.
            if (request.HttpMethod.ToUpper() != "POST")
            {
                if (Program.Settings.GeneralSettings.TipFormat == FormatType.XML)
                {
                    return string.Format(CultureInfo.InvariantCulture,
                                         "<raspuns><eroare>true</eroare><mesaje><mesaj>Metoda '{0}' nu este suportata</mesaj></mesaje></raspuns>",
                                         request.HttpMethod.ToUpper());
                }
                if (Program.Settings.GeneralSettings.TipFormat == FormatType.JSON)
                {
                    return string.Format(CultureInfo.InvariantCulture,
                                         "{{\"eroare\":true,\"mesaje\":[\"Metoda '{0}' nu este suportata\"]}}",
                                         request.HttpMethod.ToUpper());
                }
            }
            // Every list starts empty and no request field fills them, so a web ticket carries
            // only its type and, for FRP, the report type and period; lineBF, lineOperator and
            // lineBn keep their default values.
            var lineItems = new List<ItemFiscalDetails>();
            var lineFiscalPayments = new List<FiscalPayment>();
            var lineFiscalDiscounts = new List<BFDiscount>();
            var lineBarCodes = new List<BFBarCode>();
            var lineNonFiscalTexts = new List<BFNonFiscalText>();
            var lineBF = new BF();
            var lineOperator = new Operator();
            var lineBn = new BN();
            var lineNonFiscalItems = new List<NonFiscalItem>();
            var lineFPrintBf = new FPrintBF();
            var lineFPrintItems = new List<FPrintItem>();
            var nonFiscalFprintItems = new List<NonFiscalFprintItem>();
            var amountInReport = 0m;
            var startDateTime = new DateTime();
            var endDateTime = new DateTime();
            var reportType = 0;
            var ticketType = TicketType.BonFiscal;
            // The ticket name is the local time down to the second, for example 14 digits for day,
            // month, year, hour, minute and second.
            var ticketName = DateTime.Now.ToString("ddMMyyyyHHmmss");
            var anafData = new Anaf();
            // Fresh wait handles for each request, so a signal left over from an earlier print
            // cannot release the wait in the loop below.
            ThreadingHelper.WorkerThread = new AutoResetEvent(false);
            ThreadingHelper.MainThread = new AutoResetEvent(false);
            // The path is trimmed of slashes and upper-cased, so /x, /X/ and x all select report
            // X. Any path other than X, Z, DEP, ECR, ITEMS and FRP leaves the type as BonFiscal.
            if (request.Url.AbsolutePath.Trim('/').ToUpper() == "X")
            {
                ticketType = TicketType.ReportX;
            }
            else
            {
                if (request.Url.AbsolutePath.Trim('/').ToUpper() == "Z")
                {
                    ticketType = TicketType.ReportZ;
                }
                else
                {
                    if (request.Url.AbsolutePath.Trim('/').ToUpper() == "DEP")
                    {
                        ticketType = TicketType.ReportDep;
                    }
                    else
                    {
                        if (request.Url.AbsolutePath.Trim('/').ToUpper() == "ECR")
                        {
                            ticketType = TicketType.ReportEcr;
                        }
                        else
                        {
                            if (request.Url.AbsolutePath.Trim('/').ToUpper() == "ITEMS")
                            {
                                ticketType = TicketType.ReportItems;
                            }
                            else
                            {
                                if (request.Url.AbsolutePath.Trim('/').ToUpper() == "FRP")
                                {
                                    ticketType = TicketType.ReportPeriod;
                                    var periodParameters = string.Empty;
                                    // Only FRP reads the body, using the request's declared
                                    // content encoding; the text is then checked by
                                    // GetReportPeriodParameters.
                                    using (var sr = new StreamReader(request.InputStream, request.ContentEncoding))
                                    {
                                        periodParameters = sr.ReadToEnd();
                                    }
                                    var periodError = GetReportPeriodParameters(periodParameters, out reportType,
                                                                                out startDateTime, out endDateTime);
                                    if (periodError != null)
                                    {
                                        if (Program.Settings.GeneralSettings.TipFormat == FormatType.XML)
                                        {
                                            return string.Format(CultureInfo.InvariantCulture,
                                                                 "<raspuns><eroare>true</eroare><mesaje><mesaj>{0}</mesaj></mesaje></raspuns>",
                                                                 periodError);
                                        }
                                        // JSON is the reply for every format other than XML. Each
                                        // CR LF pair in the message becomes the two-character
                                        // escapes \r\n, so the multi-line report-type message
                                        // stays inside one JSON string.
                                        return string.Format(CultureInfo.InvariantCulture,
                                                             "{{\"eroare\":true,\"mesaje\":[\"{0}\"]}}",
                                                             periodError.Replace("\r\n", "\\r\\n"));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var ticket = new Ticket(ticketName, ticketType, amountInReport, reportType, startDateTime, endDateTime,
                                    lineBF, lineOperator, lineItems, lineFiscalPayments, lineFiscalDiscounts, lineBarCodes,
                                    lineNonFiscalTexts, lineBn, lineNonFiscalItems, lineFPrintBf, lineFPrintItems,
                                    nonFiscalFprintItems, anafData);
            // PrintTicket runs on a thread-pool thread through the delegate's BeginInvoke while
            // this request thread waits on MainThread. Each time MainThread is signalled,
            // AsyncStatus.AsyncCompleted tells a finished print from an interruption.
            printTicket = Program.FiscalPrinter.PrintTicket;
            printTicketResult = printTicket.BeginInvoke(ticket, null, null);
            while (true)
            {
                ThreadingHelper.MainThread.WaitOne();
                if (Program.FiscalPrinter.AsyncStatus.AsyncCompleted)
                {
                    // EndInvoke returns the status that PrintTicket produced; success gives a body
                    // with the error flag false and no messages.
                    var s = printTicket.EndInvoke(printTicketResult);
                    if (!s.HasError)
                    {
                        if (Program.Settings.GeneralSettings.TipFormat == FormatType.XML)
                        {
                            return "<raspuns><eroare>false</eroare><mesaje><mesaj></mesaj></mesaje></raspuns>";
                        }
                        if (Program.Settings.GeneralSettings.TipFormat == FormatType.JSON)
                        {
                            return "{\"eroare\":false,\"mesaje\":[]}";
                        }
                    }
                    break;
                }
                else
                {
                    // When the wait ends before the print has finished, the current AsyncStatus
                    // errors are returned at once, and the request ends without waiting any
                    // longer.
                    if (Program.Settings.GeneralSettings.TipFormat == FormatType.XML)
                    {
                        var answer = "<raspuns><eroare>true</eroare><mesaje>";
                        foreach (var e in Program.FiscalPrinter.AsyncStatus.Errors)
                        {
                            answer += string.Format(CultureInfo.InvariantCulture, "<mesaj>{0}</mesaj>", e);
                        }
                        return answer + "</mesaje></raspuns>";
                    }
                    if (Program.Settings.GeneralSettings.TipFormat == FormatType.JSON)
                    {
                        // Messages are joined with commas, which counter places before every item
                        // but the first. Backslashes are escaped before quotes so the escapes
                        // added next are not doubled; for example a message a"b becomes "a\"b" in
                        // the output.
                        var answer = "{\"eroare\":true,\"mesaje\":[";
                        var counter = 0;
                        foreach (var e in Program.FiscalPrinter.AsyncStatus.Errors)
                        {
                            if (counter > 0)
                            {
                                answer += ",";
                            }
                            answer += string.Format(CultureInfo.InvariantCulture, "\"{0}\"", e.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n"));
                            counter++;
                        }
                        return answer + "]}";
                    }
                }
            }
            return "Nu stiu";
        }
        
        /// <summary>
        /// Runs on the UI thread through SynchronizingObject. The short pause gives the writer a
        /// head start; GetFileLines then keeps retrying a locked file for up to 20 seconds.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Thread.Sleep(100);
            // StartWorker returns at once if a worker is already running; that worker's loop picks
            // up this path because it runs until the queue is empty.
            fileList.Enqueue(e.FullPath);
            StartWorker();
        }

        /// <summary>
        /// A file renamed into the watched extension, for example a temporary file renamed when
        /// complete, is queued like a new file. It is skipped when the old name is already in the
        /// queue.
        /// </summary>
        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (!fileList.Contains(e.OldName))
            {
                Thread.Sleep(100);
                fileList.Enqueue(e.FullPath);
                StartWorker();
            }
        }

        /// <summary>
        /// Only one worker may run. The flag is set before BeginInvoke, so an event that comes in
        /// while the worker starts sees it and returns. The action itself is passed as the async
        /// state so ProcessFilesCallBack can call EndInvoke on it.
        /// </summary>
        private void StartWorker()
        {
            if (workerStarted) return;
            Action action = ProcessFiles;
            workerStarted = true;
            action.BeginInvoke(ProcessFilesCallBack, action);
        }

        /// <summary>
        /// Worker loop, running on a thread-pool thread: for each queued path it parses the file,
        /// checks printer status, prints, and moves the file when the print succeeds. A return from
        /// inside the loop ends the worker with the rest of the queue unprocessed until the next
        /// watcher event starts a new worker.
        /// </summary>
        private void ProcessFiles()
        {
            while (fileList.Count != 0)
            {
                // New wait handles for each file, so a signal left over from the previous file
                // cannot release the waits below.
                ThreadingHelper.WorkerThread = new AutoResetEvent(false);
                ThreadingHelper.MainThread = new AutoResetEvent(false);
                var fileName = fileList.Dequeue();
                // Paths whose file is gone by now, such as a file moved or deleted after its
                // event, are skipped without a message.
                if (!File.Exists(fileName)) continue;
                Ticket ticket = null;
                var parseErr = string.Empty;
                // parseErr keeps its empty starting value only when neither parser ran, which the
                // null-ticket branch below treats as a file to move without printing.
                if (Program.Settings.GeneralSettings.TipComunicatie == CommunicationType.Fisier)
                {
                    ticket = ParseFile(fileName, out parseErr);
                }
                else if (Program.Settings.GeneralSettings.TipComunicatie == CommunicationType.FPrint)
                {
                    ticket = ParseFPrintFile(fileName, out parseErr);
                }
                // A parse error is shown on the form and the worker waits on WorkerThread until
                // any form button calls RunWorker; the chosen action is not read here. The file
                // stays in the folder and is not queued again, and the loop goes on to the next
                // path.
                if (ticket == null)
                {
                    if (!string.IsNullOrEmpty(parseErr))
                    {
                        Program.FiscalPrinter.AsyncStatus = CommunicationStatus.Empty;
                        Program.FiscalPrinter.AsyncStatus.Errors = new[] { parseErr };
                        ShowMainForm();
                        ThreadingHelper.WorkerThread.WaitOne();
                    }
                    else
                    {
                        // Target is the processed folder plus the file name. An existing file of
                        // that name is deleted first because File.Move throws when the destination
                        // exists.
                        var moveTo = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}",
                                                   Program.Settings.GeneralSettings.DirectorMutareBonuri,
                                                   Path.GetFileName(fileName));
                        if (File.Exists(moveTo)) File.Delete(moveTo);
                        File.Move(fileName, moveTo);
                    }
                }
                else
                {
                    // Status check before printing. On an error, or on the status bits tested
                    // below, the form shows the status and the worker waits; Retry polls the
                    // status again, and any other action ends the worker.
                    while (true)
                    {
                        var status = Program.FiscalPrinter.GetStatus();
                        if (status.HasError)
                        {
                            Program.FiscalPrinter.AsyncStatus = status;
                            Program.FiscalPrinter.AsyncStatus.AsyncCompleted = true;
                            ShowMainForm();
                            ThreadingHelper.WorkerThread.WaitOne();
                            if (Program.FiscalPrinter.AsyncStatus.AsyncNextAction == CommunicationNextAction.Retry)
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        }
                        // StatusBytes may be null, in which case the bit test is skipped.
                        // Otherwise bit 3 or bit 5 of the third status byte, as read by
                        // GetStatusBit, triggers the same pause and Retry-or-stop choice as a
                        // status error.
                        if (status.StatusBytes != null && (DatecsStatusMessage.GetStatusBit(status.StatusBytes[2], 3) || DatecsStatusMessage.GetStatusBit(status.StatusBytes[2], 5)))
                        {
                            Program.FiscalPrinter.AsyncStatus = status;
                            Program.FiscalPrinter.AsyncStatus.AsyncCompleted = true;
                            ShowMainForm();
                            ThreadingHelper.WorkerThread.WaitOne();
                            if (Program.FiscalPrinter.AsyncStatus.AsyncNextAction == CommunicationNextAction.Retry)
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    }
                    // The print runs asynchronously while this thread waits on MainThread. A
                    // signal with AsyncCompleted set ends the wait through EndInvoke; any other
                    // signal shows the form with the current status and waits again.
                    printTicket = Program.FiscalPrinter.PrintTicket;
                    printTicketResult = printTicket.BeginInvoke(ticket, null, null);
                    while (true)
                    {
                        ThreadingHelper.MainThread.WaitOne();
                        if (Program.FiscalPrinter.AsyncStatus.AsyncCompleted)
                        {
                            var s = printTicket.EndInvoke(printTicketResult);
                            // Only a successful print hides the form and moves the file; after a
                            // failed print the file stays in the input folder and the loop moves
                            // on to the next path.
                            if (!s.HasError)
                            {
                                HideMainForm();
                                MoveFile(ticket);
                            }
                            break;
                        }
                        else
                        {
                            ShowMainForm();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the file as ASCII, so any byte outside ASCII becomes a question mark. A failed
        /// read is retried every 250 ms for up to 20 seconds, about 80 attempts, measured on the
        /// UTC clock so local clock changes do not shorten or stretch the wait. Returns null if no
        /// attempt succeeds, which both parsers report as an invalid file.
        /// </summary>
        private string[] GetFileLines(string file)
        {
            string[] lines = null;
            var currentDate = DateTime.UtcNow;
            while (DateTime.UtcNow - currentDate < new TimeSpan(0, 0, 20))
            {
                try
                {
                    lines = File.ReadAllLines(file, Encoding.ASCII);
                }
                catch (Exception)
                {
                    Thread.Sleep(250);
                    continue;
                }
                break;
            }
            return lines;
        }

        /// <summary>
        /// Builds one item from a split P line and needs at least 13 fields, which ParseFile checks
        /// before calling. Returns null with a message on the first bad field. For example,
        /// P;Apa;A;2.50;3;0;0;1;;;;; gives price 2.50, quantity 3, no discount, department 1, unit
        /// BUC and barcode type and QR size 0.
        /// </summary>
        private ItemFiscalDetails GetItem(string[] lineItems, out string lineError)
        {
            lineError = null;
            var lineItem = new ItemFiscalDetails();
            lineItem.ProductName = lineItems[1].Trim();
            // The VAT field is text, and Settings.GetVatCode turns it into the code stored on the
            // item.
            lineItem.VatCode = Program.Settings.GetVatCode(lineItems[2].Trim());
            var lineAmount = 0m;
            // NumberStyles.Any with the invariant culture accepts thousands separators and ignores
            // where they are placed, so 1,234.50 reads as 1234.50 and 12,5 reads as 125.
            if (
                !decimal.TryParse(lineItems[3].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
                                  out lineAmount)) { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare pret {0}.", lineItems[3]); return null; }
            lineItem.UnitPrice = lineAmount;
            var lineQuantity = 0m;
            if (
                !decimal.TryParse(lineItems[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
                                  out lineQuantity)) { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare cantitate {0}.", lineItems[4]); return null; }
            // Zero quantity is rejected, but a negative quantity passes this check.
            if (lineQuantity == 0m) { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare cantitate {0}.", lineItems[4]); return null; }
            lineItem.ProductQuantity = lineQuantity;
            var lineDiscType = 0;
            if (!int.TryParse(lineItems[5], out lineDiscType))
            { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare discount {0}.", lineItems[5]); return null; }
            // Discount types 0 through 4 are accepted; DiscountValue is parsed next without any
            // range check.
            if (lineDiscType < 0 || lineDiscType > 4)
            { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare discount {0}.\r\nValorile pentru tipul de discount sunt intre 0 si 4 inclusiv.", lineItems[5]); return null; }
            lineItem.DiscountType = lineDiscType;
            var lineDiscount = 0m;
            if (
                !decimal.TryParse(lineItems[6].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
                                  out lineDiscount)) { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare valoare discount {0}.", lineItems[6]); return null; }
            lineItem.DiscountValue = lineDiscount;
            var lineDepartment = 0;
            if (!int.TryParse(lineItems[7], out lineDepartment))
            { lineError = string.Format(CultureInfo.InvariantCulture, "Eroare cod departament {0}.", lineItems[7]); return null; }
            lineItem.DepartmentCode = lineDepartment;
            // An empty or blank unit field defaults to BUC.
            lineItem.UmName = string.IsNullOrEmpty(lineItems[8].Trim()) ? "BUC" : lineItems[8].Trim();
            lineItem.ProductDescription = lineItems[9].Trim();
            lineItem.ProductBarCodeData = lineItems[10].Trim();

            // Unlike the checked fields above, a barcode type that does not parse falls back to 0;
            // a number outside 0 to 5 is still an error.
            var lineBarCodeType = 0;
            if (!int.TryParse(lineItems[11].Trim(), out lineBarCodeType))
            {
                lineBarCodeType = 0;
            }
            if (lineBarCodeType < 0 || lineBarCodeType > 5)
            {
                lineError = string.Format(CultureInfo.InvariantCulture, "Eroare cod de bare {0}.", lineItems[11]); return null;
            }
            lineItem.ProductBarCodeType = lineBarCodeType;

            // A QR size that does not parse becomes 0; there is no range check.
            var lineQR = 0;
            if (!int.TryParse(lineItems[12].Trim(), out lineQR))
            {
                lineQR = 0;
            }
            lineItem.ProductQRSize = lineQR;
            return lineItem;
        }

        /// <summary>
        /// Parses the FPrint text format into one Ticket. Each line is split on semicolons, and its
        /// first field is split again on commas, so S,1 gives line type S and logical printer
        /// number 1. Line types are upper-cased and unknown types are ignored. The ticket type
        /// starts as FPrint and is changed by Z, I, S and Y lines.
        /// </summary>
        private Ticket ParseFPrintFile(string file, out string errors)
        {
            var lines = GetFileLines(file);
            if (lines == null)
            {
                errors = string.Format(CultureInfo.InvariantCulture, "Format fisier invalid {0}", file);
                return null;
            }
            var lineItems = new List<ItemFiscalDetails>();
            var lineFiscalPayments = new List<FiscalPayment>();
            var lineFiscalDiscounts = new List<BFDiscount>();
            var lineBarCodes = new List<BFBarCode>();
            var lineNonFiscalTexts = new List<BFNonFiscalText>();
            var lineBF = new BF();
            var lineOperator = new Operator();
            var lineBn = new BN();
            var lineNonFiscalItems = new List<NonFiscalItem>();
            var lineFPrintBf = new FPrintBF();
            var lineFPrintItems = new List<FPrintItem>();
            var nonFiscalFprintItems = new List<NonFiscalFprintItem>();
            var ticketType = TicketType.FPrint;
            var reportAmount = 0m;
            var dateFrom = new DateTime();
            var dateTo = new DateTime();
            var reportType = 0;
            var anafData = new Anaf();
            // Lines are processed in file order, so S, C, T and P entries keep that order in
            // lineFPrintItems.
            foreach (var line in lines)
            {
                var lineParams = line.Split(';');
                if (lineParams.Count() < 1)
                {
                    errors = string.Format(CultureInfo.InvariantCulture, "Format fisier invalid {0}", file);
                    return null;
                }
                var lineParamsType = lineParams[0].Split(',');
                if (lineParamsType.Count() < 1)
                {
                    errors = string.Format(CultureInfo.InvariantCulture, "Format fisier invalid {0}", file);
                    return null;
                }
                var lineType = lineParamsType[0].ToUpper();
                switch (lineType)
                {
                    // Z line: Z;0 selects report X and Z;1 report Z. With at least four fields,
                    // Z;2 and Z;3 select a period report, short (0) or detailed (1), with two
                    // ddMMyy dates that have no separators. Any other code, a Z;2 line with fewer
                    // than four fields, or a bare Z selects report Z.
                    case "Z":
                        if (lineParams.Count() >= 4)
                        {
                            switch (lineParams[1])
                            {
                                case "0":
                                    ticketType = TicketType.ReportX;
                                    break;
                                case "1":
                                    ticketType = TicketType.ReportZ;
                                    break;
                                case "2":
                                    ticketType = TicketType.ReportPeriod;
                                    reportType = 0;
                                    if (
                                        !DateTime.TryParseExact(lineParams[2], "ddMMyy",
                                                                CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                                out dateFrom))
                                    {
                                        errors =
                                            "Valoarea introdusa pentru data de inceput nu este in formatul corect";
                                        return null;
                                    }
                                    if (
                                        !DateTime.TryParseExact(lineParams[3], "ddMMyy",
                                                                CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                                out dateTo))
                                    {
                                        errors = "Valoarea introdusa pentru data de sfarsit nu este in formatul corect";
                                        return null;
                                    }
                                    break;
                                case "3":
                                    ticketType = TicketType.ReportPeriod;
                                    reportType = 1;
                                    if (
                                        !DateTime.TryParseExact(lineParams[2], "ddMMyy",
                                                                CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                                out dateFrom))
                                    {
                                        errors =
                                            "Valoarea introdusa pentru data de inceput nu este in formatul corect";
                                        return null;
                                    }
                                    if (
                                        !DateTime.TryParseExact(lineParams[3], "ddMMyy",
                                                                CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                                out dateTo))
                                    {
                                        errors = "Valoarea introdusa pentru data de sfarsit nu este in formatul corect";
                                        return null;
                                    }
                                    break;
                                default:
                                    ticketType = TicketType.ReportZ;
                                    break;
                            }
                        }
                        else if (lineParams.Count() >= 2 && lineParams.Count() < 4)
                        {
                            switch (lineParams[1])
                            {
                                case "0":
                                    ticketType = TicketType.ReportX;
                                    break;
                                case "1":
                                    ticketType = TicketType.ReportZ;
                                    break;
                                default:
                                    ticketType = TicketType.ReportZ;
                                    break;
                            }
                        }
                        else
                        {
                            ticketType = TicketType.ReportZ;
                        }
                        break;
                    case "I":
                        if (lineParams.Count() < 3)
                        {
                            errors = "Eroare format fisier";
                            return null;
                        }
                        Regex regex = new Regex(@"^\d+\.?\d{0,2}?$");
                        if (!regex.IsMatch(lineParams[2]))
                        {
                            errors = "Valoarea introdusa nu este in formatul corect.\r\nTrebuie sa contina maxim 2 zecimale.";
                            return null;
                        }
                        if (!decimal.TryParse(lineParams[2], NumberStyles.Any, CultureInfo.InvariantCulture, out reportAmount))
                        {
                            errors = "Valoarea introdusa nu este in formatul corect";
                            return null;
                        }
                        if (reportAmount <= 0m)
                        {
                            errors = "Valoarea introdusa trebuie sa fie un numar mai mare decat zero"; return null;
                        }
                        switch (lineParams[1])
                        {
                            case "0":
                                ticketType = TicketType.MonetaryAdd;
                                break;
                            case "1":
                                ticketType = TicketType.MonetarySubstract;
                                break;
                            default:
                                errors =
                                    "Tipul operatiunii nu est suportat.\r\nValorile suportate sunt:\r\n0: Adaugare;\r\n1: Retragere";
                                return null;
                        }
                        break;
                    // S line for a sale: needs nine fields and a positive logical number after the
                    // comma. Field 1 is the name, 2 the price, 3 the quantity, 5 the department
                    // and 6 the VAT index, both at least 1; fields 4, 7 and 8 are not read. When
                    // several S lines differ, the last logical number wins.
                    case "S":
                        if (lineParams.Count() < 9)
                        {
                            errors = "Eroare format fisier";
                            return null;
                        }
                        ticketType = TicketType.FPrint;
                        int number;
                        if (lineParamsType.Count() < 2 || !int.TryParse(lineParamsType[1], out number))
                        {
                            errors = "Numarul logic al imprimantei nu este corect";
                            return null;
                        }
                        if (number <= 0)
                        {
                            errors = "Numarul logic al imprimantei trebuie sa fie un numar mai mare decat 0";
                            return null;
                        }
                        lineFPrintBf.LogicalNumber = number;
                        decimal productAmount;
                        if (
                            !decimal.TryParse(lineParams[2], NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out productAmount))
                        {
                            errors = "Pretul nu este in formatul corect";
                            return null;
                        }
                        decimal productQuantity;
                        if (
                            !decimal.TryParse(lineParams[3], NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out productQuantity))
                        {
                            errors = "Cantitatea nu este in formatul corect";
                            return null;
                        }
                        int productDepNo;
                        if (
                            !int.TryParse(lineParams[5], out productDepNo))
                        {
                            errors = "Departamentul nu este in formatul corect";
                            return null;
                        }
                        if (productDepNo < 1)
                        {
                            errors = "Departamentul nu poate fi mai mic decat 1";
                            return null;
                        }
                        int tvaNo;
                        if (!int.TryParse(lineParams[6], out tvaNo))
                        {
                            errors = "Cota TVA nu este in formatul corect";
                            return null;
                        }
                        if (tvaNo < 1)
                        {
                            errors = "Cota TVA nu poate fi mai mica decat 1";
                            return null;
                        }
                        lineFPrintItems.Add(new FPrintItem(new FPrintProduct(lineParams[1], productAmount, productQuantity, productDepNo, tvaNo), null, null, null));
                        break;
                    // C line for a discount: the type must be 0 to 3 and is stored one higher in
                    // FPrintDiscount, so 0 becomes 1 and 3 becomes 4.
                    case "C":
                        if (lineParams.Count() < 3)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'C' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        var discountType = 0;
                        if (!int.TryParse(lineParams[1], out discountType))
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare tip discount {0}.",
                                                   lineParams[1]);
                            return null;
                        }
                        if (discountType < 0 || discountType > 3)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture,
                                                   "Eroare tip discount {0}.\r\nValorile pentru tipul de discount sunt intre 0 si 3 inclusiv.",
                                                   lineParams[1]);
                            return null;
                        }
                        var discountAmount = 0m;
                        if (
                            !decimal.TryParse(lineParams[2], NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out discountAmount))
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare valoare discount {0}.",
                                                   lineParams[2]);
                            return null;
                        }
                        lineFPrintItems.Add(new FPrintItem(null, null, new FPrintDiscount(discountType + 1, discountAmount), null));
                        break;
                    // T line for the total: with no method, or an empty one, both FPrintTotal
                    // values are null; the exact text 4 gives method 4 and no amount. Other
                    // numbers are mapped to printer codes, and a missing or bad amount becomes 0.
                    case "T":
                        if (lineParams.Count() < 2)
                        {
                            lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(null, null)));
                        }
                        else if (string.IsNullOrEmpty(lineParams[1]))
                        {
                            lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(null, null)));
                        }
                        else if (lineParams[1] == "4")
                        {
                            lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(4, null)));
                        }
                        else
                        {
                            int metodaPlata;
                            if (!int.TryParse(lineParams[1], out metodaPlata))
                            {
                                errors = "Metoda de plata incorecta.";
                                return null;
                            }
                            decimal valoarePlata;
                            // For example T;3;50.00 adds FPrintTotal(1, 50.00). Because the
                            // exact-text test above does not trim, a value of 4 with a leading
                            // space goes through int.TryParse and reaches case 6's sibling
                            // default, giving method 0.
                            if (lineParams.Count() < 3 || !decimal.TryParse(lineParams[2], NumberStyles.Any, CultureInfo.InvariantCulture, out valoarePlata))
                            {
                                valoarePlata = 0m;
                            }
                            // Mapping from file method to printer code: 0 to 0, 1 and 2 to 2, 3 to
                            // 1, 5 to 3, 6 to 4, 7 to 5, 8 to 6, 9 to 8, and any other number to
                            // 0.
                            switch (metodaPlata)
                            {
                                case 0:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(0, valoarePlata)));
                                    break;
                                case 1:
                                case 2:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(2, valoarePlata)));
                                    break;
                                case 3:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(1, valoarePlata)));
                                    break;
                                case 5:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(3, valoarePlata)));
                                    break;
                                case 6:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(4, valoarePlata)));
                                    break;
                                case 7:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(5, valoarePlata)));
                                    break;
                                case 8:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(6, valoarePlata)));
                                    break;                                    
                                case 9:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(8, valoarePlata)));
                                    break;
                                default:
                                    lineFPrintItems.Add(new FPrintItem(null, null, null, new FPrintTotal(0, valoarePlata)));
                                    break;
                            }
                        }
                        break;
                    // P line: every field after the type is passed as text parameters. They join
                    // the fiscal item list while the type is FPrint and the non-fiscal list after
                    // a Y line; with any other type the line is dropped.
                    case "P":
                        var lineParameters = new List<string>();
                        for (var lineParam = 1; lineParam < lineParams.Count(); ++lineParam)
                        {
                            lineParameters.Add(lineParams[lineParam]);
                        }
                        if (ticketType == TicketType.FPrint)
                        {                            
                            lineFPrintItems.Add(new FPrintItem(null, new FPrintText(lineParameters), null, null));
                        }
                        else if (ticketType == TicketType.FprintNonFiscal)
                        {
                            nonFiscalFprintItems.Add(new NonFiscalFprintItem(new FPrintText(lineParameters)));
                        }
                        break;

                    // Y only switches the ticket type, so P lines before it stay in the fiscal
                    // list. A later S line switches the type back to FPrint.
                    case "Y":
                        ticketType = TicketType.FprintNonFiscal;
                        break;
                }
                // Once a line sets a report or cash type, reading stops, so any lines after it are
                // ignored.
                if (ticketType == TicketType.ReportX ||
                    ticketType == TicketType.ReportZ ||
                    ticketType == TicketType.ReportEcr ||
                    ticketType == TicketType.ReportDep ||
                    ticketType == TicketType.ReportItems ||
                    ticketType == TicketType.ReportPeriod ||
                    ticketType == TicketType.MonetaryAdd ||
                    ticketType == TicketType.MonetarySubstract) break;
            }
            errors = null;
            return new Ticket(file, ticketType, reportAmount, reportType, dateFrom, dateTo, lineBF, lineOperator,
                                lineItems.OrderByDescending(i => i.ProductQuantity).ToList(), lineFiscalPayments,
                                lineFiscalDiscounts, lineBarCodes, lineNonFiscalTexts, lineBn, lineNonFiscalItems,
                                lineFPrintBf, lineFPrintItems, nonFiscalFprintItems, anafData);
        }

        /// <summary>
        /// Parses the native ticket format into one Ticket. The first field of each line is matched
        /// exactly and case-sensitively, and unknown or empty line types are ignored. The type
        /// defaults to a fiscal receipt; BF, BN, report and cash lines change it.
        /// </summary>
        private Ticket ParseFile(string file, out string errors)
        {
            var lines = GetFileLines(file);
            if(lines == null)
            {
                errors = string.Format(CultureInfo.InvariantCulture, "Format fisier invalid {0}", file);
                return null;
            }
            var lineItems = new List<ItemFiscalDetails>(); 
            var lineFiscalPayments = new List<FiscalPayment>();
            var lineFiscalDiscounts = new List<BFDiscount>();
            var lineBarCodes = new List<BFBarCode>();
            var lineNonFiscalTexts = new List<BFNonFiscalText>();
            var lineBF = new BF();
            var lineOperator = new Operator();
            var lineBn = new BN();
            var lineNonFiscalItems = new List<NonFiscalItem>();
            var lineFPrintBf = new FPrintBF();
            var lineFPrintItems = new List<FPrintItem>();
            var nonFiscalFprintItems = new List<NonFiscalFprintItem>();
            string lineError = null;
            decimal amountInReport = 0m;
            var ticketType = TicketType.BonFiscal;
            var reportAmount = 0m;
            var dateFrom = new DateTime();
            var dateTo = new DateTime();
            var reportType = 0;
            var anafData = new Anaf();
            foreach (var line in lines)
            {
                var lineParams = line.Split(';');
                switch (lineParams[0])
                {
                    case "X":
                        ticketType = TicketType.ReportX;
                        break;
                    case "Z":
                        ticketType = TicketType.ReportZ;
                        break;
                    case "ECR":
                        ticketType = TicketType.ReportEcr;
                        break;
                    case "DEP":
                        ticketType = TicketType.ReportDep;
                        break;
                    case "ITEMS":
                        ticketType = TicketType.ReportItems;
                        break;
                    case "FRP":
                        ticketType = TicketType.ReportPeriod;
                        // FRP needs four fields: the report type (0 short, 1 detailed) and two
                        // dd-MM-yy dates, the same rules GetReportPeriodParameters applies to a
                        // web request body.
                        if (lineParams.Count() < 4)
                        {
                            errors = "Eroare format fisier";
                            return null;
                        }
                        if (!Int32.TryParse(lineParams[1], out reportType))
                        {
                            errors = "Eroare tip raport.Valorile permise sunt:\r\n0 - Raport scurt;\r\n1 - Raport detaliat.";
                            return null;
                        }
                        if (reportType < 0 || reportType > 1)
                        {
                            errors = "Eroare tip raport.Valorile permise sunt:\r\n0 - Raport scurt;\r\n1 - Raport detaliat.";
                            return null;
                        }
                        if (!DateTime.TryParseExact(lineParams[2], "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateFrom))
                        {
                            errors = "Valoarea introdusa pentru data de inceput nu este in formatul corect";
                            return null;
                        }
                        if (!DateTime.TryParseExact(lineParams[3], "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTo))
                        {
                            errors = "Valoarea introdusa pentru data de sfarsit nu este in formatul corect";
                            return null;
                        }
                        break;
                    case "ADD":
                    case "SUBSTRACT":
                        if (lineParams.Count() < 2)
                        {
                            errors = "Eroare format fisier";
                            return null;
                        }
                        Regex regex = new Regex(@"^\d+\.?\d{0,2}?$");
                        if (!regex.IsMatch(lineParams[1]))
                        {
                            errors = "Valoarea introdusa nu este in formatul corect.\r\nTrebuie sa contina maxim 2 zecimale.";
                            return null;
                        }
                        if(!decimal.TryParse(lineParams[1], NumberStyles.Any, CultureInfo.InvariantCulture, out reportAmount))
                        {
                            errors = "Valoarea introdusa nu este in formatul corect";
                            return null;
                        }
                        if(reportAmount <= 0m)
                        {
                            errors = "Valoarea introdusa trebuie sa fie un numar mai mare decat zero"; return null;
                        } 
                        if (lineParams[0] == "ADD") 
                        {
                            ticketType = TicketType.MonetaryAdd;
                        }
                        else if (lineParams[0] == "SUBSTRACT")
                        {
                            ticketType = TicketType.MonetarySubstract;
                        }
                        break;
                    // BF line, at least eight fields: 1 operator code, 2 operator password, 3
                    // register number, 4 to 6 stored as text and 7 the operator name. Numbers that
                    // fail to parse or are below 1 become 1; for example BF;0;abc;2;... gives code
                    // 1, password 1 and register 2.
                    case "BF":
                        if (lineParams.Count() < 8)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'BF' trebuie sa contina cel putin 8 valori";
                            return null;
                        }
                        ticketType = TicketType.BonFiscal;
                        lineBF.Numar = lineParams[6];
                        lineBF.Factura = lineParams[4];
                        lineBF.Client = lineParams[5];
                        int cash;
                        if (!int.TryParse(lineParams[3], out cash)) cash = 1;
                        if (cash < 1) cash = 1;
                        lineBF.Casa = cash;
                        lineOperator.Nume = lineParams[7];
                        int opNo;
                        if (!int.TryParse(lineParams[1], out opNo)) opNo = 1;
                        if (opNo < 1) opNo = 1;
                        lineOperator.Cod = opNo;
                        int opPsw;
                        if (!int.TryParse(lineParams[2], out opPsw)) opPsw = 1;
                        if (opPsw < 1) opPsw = 1;
                        lineOperator.Parola = opPsw;
                        break;
                    // P lines are checked for 13 fields and then passed whole to GetItem, whose
                    // message is appended to the generic format error.
                    case "P":
                        if (lineParams.Count() < 13)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'BF' trebuie sa contina cel putin 9 valori";
                            return null;
                        }
                        var lineItem = GetItem(lineParams, out lineError);
                        if (lineItem == null)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare format fisier.\r\n{0}",
                                                   lineError);
                            return null;
                        }
                        lineItems.Add(lineItem);
                        break;
                    // D line: field 1 is passed as the first BFDiscount argument, the type must be
                    // 0 to 4, and field 3 is the amount.
                    case "D":
                        if (lineParams.Count() < 4)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'D' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        var discountType = 0;
                        if (!int.TryParse(lineParams[2], out discountType))
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare tip discount {0}.", lineParams[2]);
                            return null;
                        }
                        if (discountType < 0 || discountType > 4)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare tip discount {0}.\r\nValorile pentru tipul de discount sunt intre 0 si 4 inclusiv.", lineParams[2]);
                            return null;
                        }
                        var discountAmount = 0m;
                        if (
                            !decimal.TryParse(lineParams[3], NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out discountAmount))
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare valoare discount {0}.", lineParams[3]);
                            return null;
                        }
                        lineFiscalDiscounts.Add(new BFDiscount(lineParams[1], discountType, discountAmount));
                        break;
                    // CB line: type 0 to 5 (a value that does not parse counts as 0), field 2 the
                    // data and field 3 the QR size, which defaults to 0.
                    case "CB":
                        if (lineParams.Count() < 4)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'CB' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        var barCodeType = 0;
                        if (!int.TryParse(lineParams[1].Trim(), out barCodeType))
                        {
                            barCodeType = 0;
                        }
                        if (barCodeType < 0 || barCodeType > 5)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare cod de bare {0}.", lineParams[1]);
                            return null;
                        }
                        var barCodeQR = 0;
                        if (!int.TryParse(lineParams[3].Trim(), out barCodeQR))
                        {
                            barCodeQR = 0;
                        }
                        lineBarCodes.Add(new BFBarCode(barCodeType, lineParams[2], barCodeQR));
                        break;
                    // MP line: the payment field is text that Settings.GetPayCode turns into a
                    // code; the amount in field 2 must parse.
                    case "MP":
                        if (lineParams.Count() < 3)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'MP' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        var fiscalPayAmount = 0m;
                        if (
                            !decimal.TryParse(lineParams[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out fiscalPayAmount))
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare format fisier.");
                            return null;
                        }
                        lineFiscalPayments.Add(new FiscalPayment(Program.Settings.GetPayCode(lineParams[1].Trim()),
                                                                 fiscalPayAmount));
                        break;
                    // TN line, eight fields: text, position 1 to 3 (anything else is an error),
                    // bold, wide, high and centre flags where any non-zero number means true, and
                    // alignment 0 to 2 where other values become 0. For example
                    // TN;Thanks;2;1;0;0;1;1 gives position 2, bold, centred, alignment 1.
                    case "TN":
                        if (lineParams.Count() < 8)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'TN' trebuie sa contina cel putin 8 valori";
                            return null;
                        }
                        // An empty text skips the line; continue also skips the report check at
                        // the end of the loop, which only matters after a report line.
                        if (string.IsNullOrEmpty(lineParams[1])) continue;
                        var textPos = 0;
                        if (!int.TryParse(lineParams[2].Trim(), out textPos))
                        {
                            textPos = 0;
                        }
                        if (textPos < 1 || textPos > 3)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare pozitie {0}.\r\nValorile acceptate sunt 1,2,3", lineParams[2]);
                            return null;
                        }
                        var textBold = 0;
                        if (!int.TryParse(lineParams[3].Trim(), out textBold))
                        {
                            textBold = 0;
                        }
                        var textWide = 0;
                        if (!int.TryParse(lineParams[4].Trim(), out textWide))
                        {
                            textWide = 0;
                        }
                        var textHigh = 0;
                        if (!int.TryParse(lineParams[5].Trim(), out textHigh))
                        {
                            textHigh = 0;
                        }
                        var textCenter = 0;
                        if (!int.TryParse(lineParams[6].Trim(), out textCenter))
                        {
                            textCenter = 0;
                        }
                        var textAlignType = 0;
                        if (!int.TryParse(lineParams[7].Trim(), out textAlignType))
                        {
                            textAlignType = 0;
                        }
                        if (textAlignType < 0 || textAlignType > 2)
                        {
                            textAlignType = 0;
                        }
                        lineNonFiscalTexts.Add(new BFNonFiscalText(lineParams[1], textPos, textBold == 0 ? false : true,
                                                                   textWide == 0 ? false : true,
                                                                   textHigh == 0 ? false : true,
                                                                   textCenter == 0 ? false : true,
                                                                   textAlignType));
                        break;
                    // The T amount is used only by the missing-payment warning below and is not
                    // passed to the Ticket; a missing or bad amount becomes 0.
                    case "T":
                        if (lineParams.Count() < 2 ||
                            !decimal.TryParse(lineParams[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture,
                                              out amountInReport))
                        {
                            amountInReport = 0m;
                        }
                        break;
                    // BN switches the ticket to non-fiscal; a non-zero header or footer field
                    // turns that part on, and a value that does not parse counts as 0.
                    case "BN":
                        if (lineParams.Count() < 3)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'BN' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        ticketType = TicketType.BonNefiscal;
                        var bnHeader = 0;
                        if (!int.TryParse(lineParams[1].Trim(), out bnHeader))
                        {
                            bnHeader = 0;
                        }
                        lineBn.PrintHeader = !(bnHeader == 0);
                        var bnFooter = 0;
                        if (!int.TryParse(lineParams[2].Trim(), out bnFooter))
                        {
                            bnFooter = 0;
                        }
                        lineBn.PrintFooter = !(bnFooter == 0);
                        break;
                    // NT line, seven fields: text plus bold, wide, high and centre flags (non-zero
                    // means true) and alignment 0 to 2, where other values become 0.
                    case "NT":
                        if (lineParams.Count() < 7)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'NT' trebuie sa contina cel putin 7 valori";
                            return null;
                        }
                        var textBold2 = 0;
                        if (!int.TryParse(lineParams[2].Trim(), out textBold2))
                        {
                            textBold2 = 0;
                        }
                        var textWide2 = 0;
                        if (!int.TryParse(lineParams[3].Trim(), out textWide2))
                        {
                            textWide2 = 0;
                        }
                        var textHigh2 = 0;
                        if (!int.TryParse(lineParams[4].Trim(), out textHigh2))
                        {
                            textHigh2 = 0;
                        }
                        var textCenter2 = 0;
                        if (!int.TryParse(lineParams[5].Trim(), out textCenter2))
                        {
                            textCenter2 = 0;
                        }
                        var textAlign = 0;
                        if (!int.TryParse(lineParams[6].Trim(), out textAlign))
                        {
                            textAlign = 0;
                        }
                        if (textAlign < 0 || textAlign > 2)
                        {
                            textAlign = 0;
                        }
                        lineNonFiscalItems.Add(new NonFiscalItem(new NonFiscalText(lineParams[1], !(textBold2 == 0), !(textWide2 == 0), !(textHigh2 == 0), !(textCenter2 == 0), textAlign), null, 0));
                        break;
                    // NCB line: an empty barcode value skips the line; otherwise the same type and
                    // QR rules as CB apply, with the data trimmed.
                    case "NCB":
                        if (lineParams.Count() < 4)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'NCB' trebuie sa contina cel putin 3 valori";
                            return null;
                        }
                        if (string.IsNullOrEmpty(lineParams[2].Trim())) continue;
                        var bnBarCodeType = 0;
                        if (!int.TryParse(lineParams[1].Trim(), out bnBarCodeType))
                        {
                            bnBarCodeType = 0;
                        }
                        if (bnBarCodeType < 0 || bnBarCodeType > 5)
                        {
                            errors = string.Format(CultureInfo.InvariantCulture, "Eroare cod de bare {0}.", lineParams[1]);
                            return null;
                        }
                        var bnBarCodeQR = 0;
                        if (!int.TryParse(lineParams[3].Trim(), out bnBarCodeQR))
                        {
                            bnBarCodeQR = 0;
                        }
                        lineNonFiscalItems.Add(new NonFiscalItem(null, new BFBarCode(bnBarCodeType, lineParams[2].Trim(), bnBarCodeQR), 0));
                        break;
                    // NL line: a count of 1 to 3 is kept, and any other value, including one that
                    // does not parse, becomes 1; for example NL;5 gives 1.
                    case "NL":
                        if (lineParams.Count() < 2)
                        {
                            errors = "Eroare format fisier.\r\nLinia 'NL' trebuie sa contina cel putin 2 valori";
                            return null;
                        }
                        var lineNo = 0;
                        if (!int.TryParse(lineParams[1], out lineNo))
                        {
                            lineNo = 0;
                        }
                        if (lineNo < 1 || lineNo > 3)
                        {
                            lineNo = 1;
                        }
                        lineNonFiscalItems.Add(new NonFiscalItem(null, null, lineNo));
                        break;

                    
                }
                // Reading stops after the first report or cash line, so lines after it are
                // ignored.
                if (ticketType == TicketType.ReportX ||
                    ticketType == TicketType.ReportZ ||
                    ticketType == TicketType.ReportEcr ||
                    ticketType == TicketType.ReportDep ||
                    ticketType == TicketType.ReportItems ||
                    ticketType == TicketType.ReportPeriod ||
                    ticketType == TicketType.MonetaryAdd ||
                    ticketType == TicketType.MonetarySubstract) break;
            }

            errors = null;
            // A positive T amount with no MP line is logged, since the receipt would have no
            // payment.
            if(amountInReport > 0m && lineFiscalPayments.Count == 0)
            {
                Program.Logger.WriteMessage(string.Format(CultureInfo.InvariantCulture, "Bon fiscal fara plata {0}", file));
            }
            // When no MP line was read, a single zero payment with code 0 is added, so the
            // payments list is never empty, whatever the ticket type.
            if(lineFiscalPayments.Count == 0)
            {
                lineFiscalPayments.Add(new FiscalPayment(0, 0m));
            }
            return new Ticket(file, ticketType, reportAmount, reportType, dateFrom, dateTo, lineBF, lineOperator,
                                lineItems, lineFiscalPayments, lineFiscalDiscounts, lineBarCodes, lineNonFiscalTexts,
                                lineBn, lineNonFiscalItems, lineFPrintBf, lineFPrintItems, nonFiscalFprintItems, anafData);
        }

        /// <summary>
        /// Moves a printed ticket's file to the processed folder and replaces any file of the same
        /// name there. A failure is only logged, so the worker goes on to the next file while this
        /// file stays in the input folder.
        /// </summary>
        private void MoveFile(Ticket tichet)
        {
            if (tichet == null)
            {
                return;
            }
            try
            {
                var moveTo = Program.Settings.GeneralSettings.DirectorMutareBonuri + "\\" +
                    Path.GetFileName(tichet.FileName);
                if (File.Exists(moveTo)) File.Delete(moveTo);
                File.Move(tichet.FileName, moveTo);
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(typeof(Datecs), String.Format(CultureInfo.InvariantCulture, "Error moving file {0}", tichet.FileName), ex);
            }
        }

        /// <summary>
        /// Safe to call from any thread: Invoke marshals the call to the UI thread and blocks until
        /// it returns, so the worker's WaitOne after this call begins only once the form is
        /// visible.
        /// </summary>
        private void ShowMainForm()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ShowMainForm));
            }
            else
            {
                Show();
                ClearErrors();
                // Any missing handle or status is filled in before display, because PrintErrors
                // reads AsyncStatus and the buttons call Set on WorkerThread.
                if (ThreadingHelper.WorkerThread == null)
                {
                    ThreadingHelper.WorkerThread = new AutoResetEvent(false);
                }
                if (ThreadingHelper.MainThread == null)
                {
                    ThreadingHelper.MainThread = new AutoResetEvent(false);
                }
                if (Program.FiscalPrinter.AsyncStatus == null)
                {
                    Program.FiscalPrinter.AsyncStatus = CommunicationStatus.Empty;
                }
                PrintErrors(Program.FiscalPrinter.AsyncStatus);
            }
        }

        /// <summary>
        /// Empties the three message labels. Refresh repaints them at once, because callers such as
        /// statusButton_Click go straight on to a blocking printer call on the UI thread.
        /// </summary>
        internal void ClearErrors()
        {
            this.SuspendLayout();            
            errorTextBox.Text = string.Empty;
            warningsTextBox.Text = string.Empty;
            commentsTextBox.Text = string.Empty;
            this.ResumeLayout();
            this.Refresh();
        }

        /// <summary>
        /// A null list leaves its label unchanged rather than empty, which is why callers clear the
        /// labels first. Every status shown here is also written to the log through LogError.
        /// </summary>
        internal void PrintErrors(CommunicationStatus s)
        {
            this.SuspendLayout();
            if (s.Errors != null) errorTextBox.Text = string.Join("\r\n", s.Errors);
            if (s.Warnings != null) warningsTextBox.Text = string.Join("\r\n", s.Warnings);
            if (s.Comments != null) commentsTextBox.Text = string.Join("\r\n", s.Comments);
            this.ResumeLayout();
            LogError(s);
        }

        /// <summary>
        /// Writes one log entry with a titled block for each non-null list, then the last command,
        /// the error flag and the returned data. For example, errors a and b give Errors:, then a
        /// and b on their own lines, followed by the three fields.
        /// </summary>
        public void LogError(CommunicationStatus s)
        {
            var sb = new StringBuilder();
            if (s.Errors != null)
            {                
                sb.AppendLine("Errors:");
                sb.Append(string.Join("\r\n", s.Errors));
                sb.AppendLine();
            }
            if (s.Warnings != null)
            {
                sb.AppendLine("Warnings:");
                sb.Append(string.Join("\r\n", s.Warnings));
                sb.AppendLine();
            }
            if (s.Comments != null)
            {
                sb.AppendLine("Comments:");
                sb.Append(string.Join("\r\n", s.Comments));
                sb.AppendLine();
            }
            sb.AppendFormat("Last command:{0}\r\n", s.LastCommand);
            sb.AppendFormat("HasError:{0}\r\n", s.HasError);            
            sb.AppendFormat("Return data:{0}\r\n", s.ReturnData);
            Program.Logger.WriteMessage(sb.ToString());            
        }


        /// <summary>
        /// Same marshalling pattern as ShowMainForm: Hide and ClearErrors run on the UI thread.
        /// </summary>
        private void HideMainForm()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(HideMainForm));
            }
            else
            {
                Hide();
                ClearErrors();
            }
        }

        /// <summary>
        /// Runs on a pool thread when ProcessFiles ends. EndInvoke rethrows any exception from the
        /// worker, which is logged. The flag is cleared afterwards, so the next watcher event can
        /// start a new worker for any paths still queued.
        /// </summary>
        private void ProcessFilesCallBack(IAsyncResult result)
        {
            var action = (Action)result.AsyncState;
            try
            {
                action.EndInvoke(result);
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(typeof(MainForm), "Error processing files", ex);
            }
            workerStarted = false;
        }

        /// <summary>
        /// Builds the tray context menu: a group of two download entries, a cash group, a reports
        /// group, settings, about and exit, with separators between groups. Each item is wired to
        /// one of the click handlers below.
        /// </summary>
        private void createMenu()
        {
            ToolStripMenuItem mnuANAF = new ToolStripMenuItem("ANAF");
            ToolStripMenuItem mnuANAF_Z = new ToolStripMenuItem("Numar Z");
            mnuANAF_Z.Image = Resources.Z;
            mnuANAF_Z.Click += new EventHandler(anafZ_Click);
            mnuANAF.DropDownItems.Add(mnuANAF_Z);
            ToolStripMenuItem mnuANAF_Period = new ToolStripMenuItem("Perioada");
            mnuANAF_Period.Image = Resources.itemGroups;
            mnuANAF_Period.Click += anafPerioada_Click;
            mnuANAF.DropDownItems.Add(mnuANAF_Period);
            trayMenu.Items.Add(mnuANAF);
            trayMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem mnuMoney = new ToolStripMenuItem("Monetar");
            ToolStripMenuItem mnuCashIn = new ToolStripMenuItem("Adaugare numerar");
            mnuCashIn.Image = Resources.money;
            mnuCashIn.Click += cashIn_Click;
            mnuMoney.DropDownItems.Add(mnuCashIn);
            ToolStripMenuItem mnuCashOut = new ToolStripMenuItem("Retragere numerar");
            mnuCashOut.Image = Resources.money;
            mnuCashOut.Click += cashOut_Click;
            mnuMoney.DropDownItems.Add(mnuCashOut);
            trayMenu.Items.Add(mnuMoney);
            trayMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem mnuReports = new ToolStripMenuItem("Rapoarte");
            ToolStripMenuItem mnuReportX = new ToolStripMenuItem("Raport X");
            mnuReportX.Image = Resources.X;
            mnuReportX.Click += new EventHandler(x_Click);
            mnuReports.DropDownItems.Add(mnuReportX);
            ToolStripMenuItem mnuReportZ = new ToolStripMenuItem("Raport Z");
            mnuReportZ.Image = Resources.Z;
            mnuReportZ.Click += new EventHandler(z_Click);
            mnuReports.DropDownItems.Add(mnuReportZ);
            ToolStripMenuItem mnuReportECR = new ToolStripMenuItem("Raport ECR");
            mnuReportECR.Image = Resources.fiscalPrinter;
            mnuReportECR.Click += new EventHandler(ecr_Click);
            mnuReports.DropDownItems.Add(mnuReportECR);
            ToolStripMenuItem mnuReportDep = new ToolStripMenuItem("Raport departamente");
            mnuReportDep.Image = Resources.departament;
            mnuReportDep.Click += new EventHandler(dep_Click);
            mnuReports.DropDownItems.Add(mnuReportDep);
            ToolStripMenuItem mnuReportItems = new ToolStripMenuItem("Raport grupe articole");
            mnuReportItems.Image = Resources.itemGroups;
            mnuReportItems.Click += new EventHandler(items_Click);
            mnuReports.DropDownItems.Add(mnuReportItems);
            ToolStripMenuItem mnuReportPeriod = new ToolStripMenuItem("Raport fiscal perioada");
            mnuReportPeriod.Image = Resources.itemGroups;
            mnuReportPeriod.Click += new EventHandler(period_Click);
            mnuReports.DropDownItems.Add(mnuReportPeriod);
            trayMenu.Items.Add(mnuReports);
            trayMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem mnuSettings = new ToolStripMenuItem("Setari");
            mnuSettings.Image = Resources.generalSettings;
            mnuSettings.Click += new EventHandler(settings_Click);
            trayMenu.Items.Add(mnuSettings);
            ToolStripMenuItem mnuAbout = new ToolStripMenuItem("Despre");
            mnuAbout.Image = Resources.about;
            mnuAbout.Click += new EventHandler(about_Click);
            trayMenu.Items.Add(mnuAbout);            
            trayMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem mnuExit = new ToolStripMenuItem("Iesire");
            mnuExit.Image = Resources.exit;
            mnuExit.Click += new EventHandler(exit_Click);
            trayMenu.Items.Add(mnuExit);
        }

        /// <summary>
        /// Shown as a modal dialog owned by this form and disposed on close.
        /// </summary>
        private void about_Click(object sender, EventArgs e)
        {
            using (var form = new AboutForm())
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Settings are reloaded before the dialog opens. OK restarts the application, so the
        /// watcher or web server is rebuilt from the new settings; cancel keeps the current run.
        /// </summary>
        private void settings_Click(object sender, EventArgs e)
        {
            Program.LoadSettings();
            using (var form = new SettingsForm())
            {
                var result = form.ShowDialog(this);
                if (result != DialogResult.OK)
                {
                    return;
                }
                else
                {
                    Application.Restart();
                }
            }
        }

        /// <summary>
        /// Closing the form disposes it, and Dispose removes the tray icon and stops the folder
        /// watcher.
        /// </summary>
        private void exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The report items call the printer directly on the UI thread, outside the worker and wait
        /// handles, and show any errors in a message box. The next four handlers follow the same
        /// pattern for Z, ECR, department and item-group reports.
        /// </summary>
        private void x_Click(object sender, EventArgs e)
        {
            var result = Program.FiscalPrinter.PrintReportX();
            if (result.HasError)
            {
                MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                     MessageBoxIcon.Error);
            }
        }

        private void z_Click(object sender, EventArgs e)
        {
            var result = Program.FiscalPrinter.PrintReportZ();
            if (result.HasError)
            {
                MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                     MessageBoxIcon.Error);
            }
        }

        private void ecr_Click(object sender, EventArgs e)
        {
            var result = Program.FiscalPrinter.PrintReportECR();
            if (result.HasError)
            {
                MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                     MessageBoxIcon.Error);
            }
        }

        private void dep_Click(object sender, EventArgs e)
        {
            var result = Program.FiscalPrinter.PrintReportDEP();
            if (result.HasError)
            {
                MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                     MessageBoxIcon.Error);
            }
        }

        private void items_Click(object sender, EventArgs e)
        {
            var result = Program.FiscalPrinter.PrintReportItems();
            if (result.HasError)
            {
                MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                     MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The period report runs only after the dialog returns OK, with the report type and the
        /// two dates it collected.
        /// </summary>
        private void period_Click(object sender, EventArgs e)
        {
            using (var form = new PeriodForm(true))
            {
                form.Text = string.Format(CultureInfo.InvariantCulture, "Raport fiscal perioada {0}",
                                                      Program.FormText);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    var result = Program.FiscalPrinter.PrintFiscalReportInInterval(form.ReportType, form.dateFrom,
                                                                                   form.dateTo);
                    if (result.HasError)
                    {
                        MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                             MessageBoxIcon.Error);
                    }
                }
                
            }
        }

        /// <summary>
        /// Opens the download dialog with argument 1; the Perioada item below opens it with 0.
        /// </summary>
        private void anafZ_Click(object sender, EventArgs e)
        {
            using (var anafForm = new AnafForm(1))
            {
                anafForm.Text = string.Format(CultureInfo.InvariantCulture, "Download ANAF Z {0}",
                                                      Program.FormText);
                anafForm.ShowDialog();
            }            
        }

        private void anafPerioada_Click(object sender, EventArgs e)
        {
            using (var anafForm = new AnafForm(0))
            {
                anafForm.Text = string.Format(CultureInfo.InvariantCulture, "Download ANAF perioada {0}",
                                                      Program.FormText);
                anafForm.ShowDialog();
            }            
        }

        /// <summary>
        /// After OK, the sum entered in MoneyForm is added to the cash register; cashOut_Click
        /// below withdraws it the same way.
        /// </summary>
        private void cashIn_Click(object sender, EventArgs e)
        {
            using (var form = new MoneyForm())
            {
                form.Text = string.Format(CultureInfo.InvariantCulture, "Adaugare numerar {0}",
                                                      Program.FormText);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    var result = Program.FiscalPrinter.AddMoneyIntoCashRegister(form.Sum);
                    if (result.HasError)
                    {
                        MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                             MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void cashOut_Click(object sender, EventArgs e)
        {
            using (var form = new MoneyForm())
            {
                form.Text = string.Format(CultureInfo.InvariantCulture, "Retragere numerar {0}",
                                                      Program.FormText);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    var result = Program.FiscalPrinter.ExtractMoneyFromCashRegister(form.Sum);
                    if (result.HasError)
                    {
                        MessageBox.Show(string.Join("\r\n", result.Errors), Program.FormText, MessageBoxButtons.OK,
                                             MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Wakes a worker waiting on WorkerThread. The next action is written before Set, so the
        /// worker reads it once it resumes. Both AsyncStatus and WorkerThread must be non-null;
        /// ShowMainForm and the tray click make sure of that. With setWorker false nothing happens.
        /// </summary>
        public void RunWorker(bool setWorker, CommunicationNextAction next)
        {
            if (setWorker)
            {
                Program.FiscalPrinter.AsyncStatus.AsyncNextAction = next;
                ThreadingHelper.WorkerThread.Set();
            }
        }

        /// <summary>
        /// Retry makes the pre-print loop in ProcessFiles poll the printer status again.
        /// </summary>
        private void continueButton_Click(object sender, EventArgs e)
        {
            ClearErrors();
            RunWorker(true, CommunicationNextAction.Retry);
        }

        /// <summary>
        /// Abort makes the pre-print loop in ProcessFiles return, which stops the worker.
        /// </summary>
        private void abortButton_Click(object sender, EventArgs e)
        {
            ClearErrors();            
            RunWorker(true, CommunicationNextAction.Abort);
        }

        /// <summary>
        /// The force-close result is shown, then the worker is told to abort whatever that result
        /// was.
        /// </summary>
        private void fcloseButton_Click(object sender, EventArgs e)
        {
            ClearErrors();
            var status = Program.FiscalPrinter.ForceClose();
            PrintErrors(status);
            RunWorker(true, CommunicationNextAction.Abort);
        }

        /// <summary>
        /// The worker is released with Abort only when cancelling the receipt succeeds. On failure
        /// it keeps waiting, and the other three action buttons are enabled so the operator can
        /// choose again.
        /// </summary>
        private void cancelBonButton_Click(object sender, EventArgs e)
        {
            ClearErrors();

            var status = Program.FiscalPrinter.CancelReceipt();
            PrintErrors(status);
            if (!status.HasError)
            {
                RunWorker(true, CommunicationNextAction.Abort);
            }
            else
            {
                continueButton.Enabled = true;
                abortButton.Enabled = true;
                fcloseButton.Enabled = true;
            }
        }

        /// <summary>
        /// Runs a direct status query on the UI thread and shows and logs the result; the worker is
        /// not signalled.
        /// </summary>
        private void statusButton_Click(object sender, EventArgs e)
        {
            ClearErrors();
            var status = Program.FiscalPrinter.GetStatus();
            PrintErrors(status);
        }        

        /// <summary>
        /// Hides the window without signalling the worker, so a worker waiting on WorkerThread
        /// stays blocked until a button is pressed after the form is reopened.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        #region IUpdatable Members

        /// <summary>
        /// The updater reads these four members: the product name, the running assembly, the
        /// manifest location and this form as the owner of its dialogs.
        /// </summary>
        public string ApplicationName
        {
            get { return Application.ProductName; }
        }

        public Assembly ApplicationAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public Uri UpdateXmlLocation
        {
            // Fixed manifest location, which the updater reads from this property.
            get { return new Uri("https://updates.example/updates/norsaria/v1/update.xml"); }
        }

        public Form ContextForm
        {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Releases the designer container, the tray icon and the folder watcher; each is checked
        /// for null because the watcher exists only in the file modes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && trayIcon != null)
            {
                trayIcon.Dispose();
            }
            if (disposing && fileWatcher != null)
            {
                fileWatcher.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: three white, bordered labels for errors, warnings and comments stacked
        /// on the left, five action buttons along the bottom and the close button at top right. The
        /// form has no control box, stays on top and opens centred; the constructor replaces the
        /// Text set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.errorTextBox = new System.Windows.Forms.Label();
            this.cancelBonButton = new System.Windows.Forms.Button();
            this.fcloseButton = new System.Windows.Forms.Button();
            this.abortButton = new System.Windows.Forms.Button();
            this.continueButton = new System.Windows.Forms.Button();
            this.statusButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.warningsTextBox = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.commentsTextBox = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 13);
            this.label1.TabIndex = 47;
            this.label1.Text = "Erori";
            // 
            // errorTextBox
            // 
            this.errorTextBox.BackColor = System.Drawing.Color.White;
            this.errorTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.errorTextBox.Location = new System.Drawing.Point(12, 70);
            this.errorTextBox.Name = "errorTextBox";
            this.errorTextBox.Size = new System.Drawing.Size(319, 76);
            this.errorTextBox.TabIndex = 46;
            // 
            // cancelBonButton
            // 
            this.cancelBonButton.Location = new System.Drawing.Point(272, 353);
            this.cancelBonButton.Name = "cancelBonButton";
            this.cancelBonButton.Size = new System.Drawing.Size(59, 55);
            this.cancelBonButton.TabIndex = 60;
            this.cancelBonButton.Text = "Anulare bon";
            this.cancelBonButton.UseVisualStyleBackColor = true;
            this.cancelBonButton.Click += new System.EventHandler(this.cancelBonButton_Click);
            // 
            // fcloseButton
            // 
            this.fcloseButton.Location = new System.Drawing.Point(207, 353);
            this.fcloseButton.Name = "fcloseButton";
            this.fcloseButton.Size = new System.Drawing.Size(59, 55);
            this.fcloseButton.TabIndex = 58;
            this.fcloseButton.Text = "Inchide fortat";
            this.fcloseButton.UseVisualStyleBackColor = true;
            this.fcloseButton.Click += new System.EventHandler(this.fcloseButton_Click);
            // 
            // abortButton
            // 
            this.abortButton.Location = new System.Drawing.Point(142, 353);
            this.abortButton.Name = "abortButton";
            this.abortButton.Size = new System.Drawing.Size(59, 55);
            this.abortButton.TabIndex = 57;
            this.abortButton.Text = "Renunta";
            this.abortButton.UseVisualStyleBackColor = true;
            this.abortButton.Click += new System.EventHandler(this.abortButton_Click);
            // 
            // continueButton
            // 
            this.continueButton.Location = new System.Drawing.Point(77, 353);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(59, 55);
            this.continueButton.TabIndex = 56;
            this.continueButton.Text = "Continua";
            this.continueButton.UseVisualStyleBackColor = true;
            this.continueButton.Click += new System.EventHandler(this.continueButton_Click);
            // 
            // statusButton
            // 
            this.statusButton.Location = new System.Drawing.Point(12, 353);
            this.statusButton.Name = "statusButton";
            this.statusButton.Size = new System.Drawing.Size(59, 55);
            this.statusButton.TabIndex = 55;
            this.statusButton.Text = "Test conn.";
            this.statusButton.UseVisualStyleBackColor = true;
            this.statusButton.Click += new System.EventHandler(this.statusButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 151);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 62;
            this.label2.Text = "Avertizari";
            // 
            // warningsTextBox
            // 
            this.warningsTextBox.BackColor = System.Drawing.Color.White;
            this.warningsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.warningsTextBox.Location = new System.Drawing.Point(12, 164);
            this.warningsTextBox.Name = "warningsTextBox";
            this.warningsTextBox.Size = new System.Drawing.Size(319, 76);
            this.warningsTextBox.TabIndex = 61;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 252);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 64;
            this.label3.Text = "Comentarii";
            // 
            // commentsTextBox
            // 
            this.commentsTextBox.BackColor = System.Drawing.Color.White;
            this.commentsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.commentsTextBox.Location = new System.Drawing.Point(12, 265);
            this.commentsTextBox.Name = "commentsTextBox";
            this.commentsTextBox.Size = new System.Drawing.Size(319, 76);
            this.commentsTextBox.TabIndex = 63;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(276, 12);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(55, 55);
            this.closeButton.TabIndex = 65;
            this.closeButton.Text = "Inchide";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(343, 420);
            this.ControlBox = false;
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.commentsTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.warningsTextBox);
            this.Controls.Add(this.cancelBonButton);
            this.Controls.Add(this.fcloseButton);
            this.Controls.Add(this.abortButton);
            this.Controls.Add(this.continueButton);
            this.Controls.Add(this.statusButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.errorTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }        
    }
}
