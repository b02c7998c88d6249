/*
 * Drives the semicolon ticket format end to end: Drop writes a file and calls the watcher handler,
 * ParseFile turns it into a Ticket, and the worker prints it, with the printer journal read as the
 * paper. A file that prints is moved to DirectorMutareBonuri. A refused one stays where it was
 * dropped while the error or comment label shows the reason, and the test answers with a button,
 * then waits for workerStarted to clear. Parser tests call the private ParseFile directly, and
 * RetriedCalls runs ExecCommand on its own thread to count how often a failed step is sent again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorsaRia.Data;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// Ticket files through the watcher's handler, ParseFile and PrintTicket, and the
    /// main window's buttons.
    /// </summary>
    public class TicketFileTests
    {
        /// <summary>
        /// The VAT texts A and ' b ' and the payment text card resolve through the default mappings
        /// to 1, 2 and 1, as the printed sale and payment commands show.
        /// </summary>
        private static readonly string[] Receipt =
        {
            "BF;1;1;1;;;123;Ion",
            "TN;Text sus;1;0;0;0;0;0",
            "P;Paine;A;2.50;2;0;0;1;BUC;;;;",
            "P;Lapte; b ;4.00;1;2;10;1;BUC;;;;",
            "D;Reducere;4;1",
            "TN;Text mijloc;2;0;0;0;0;0",
            "MP;card;20",
            "CB;4;https://norsaria.ro;3",
            "TN;Text jos;3;0;0;0;0;0"
        };

        private static string Comments(MainForm main)
        {
            Wait(() => Ui(main, () => main.Visible && Field<Label>(main, "commentsTextBox").Text != ""));
            return Ui(main, () => Field<Label>(main, "commentsTextBox").Text);
        }

        [Fact]
        public void FiscalReceiptFilePrintsInOrderAndIsMoved()
        {
            Start();
            var main = MainForm();
            var moved = Drop(main, "bon.txt", Receipt);
            Wait(() => File.Exists(moved));
            // The journal is compared from its start, so it holds the line already on paper before
            // the file and two status queries. BF's last two values print as ticket number and
            // operator, and D prints its text and then a subtotal carrying 4 and 1.
            Assert.Equal(new[]
            {
                "{ 1\t", "J ", "J ",
                "0 1\t0001\t1\t\t\t",
                "6 Numar bon: 123\t1\t0\t0\t0\t0\t",
                "6 Operator: Ion\t0\t0\t0\t0\t0\t",
                "6 Text sus\t0\t0\t0\t0\t0\t",
                "1 Paine\t1\t2.50\t2\t0\t\t1\tBUC\t",
                "1 Lapte\t2\t4.00\t1\t2\t10\t1\tBUC\t",
                "6 Reducere\t0\t0\t0\t0\t0\t",
                "3 0\t0\t4\t1\t",
                "6 Text mijloc\t0\t0\t0\t0\t0\t",
                "5 1\t20\t",
                "T 4\thttps://norsaria.ro\t3\t",
                "6 Text jos\t0\t0\t0\t0\t0\t",
                "8 "
            }, Paper());
            Assert.False(File.Exists(Path.Combine(Program.Settings.GeneralSettings.DirectorCreareBonuri, "bon.txt")));
            // A printed file is gone from the input folder and the main window is hidden.
            Assert.False(Ui(main, () => main.Visible));
            Close(main);
        }

        [Fact]
        public void NonFiscalReceiptAndEachReportOrCashFilePrint()
        {
            Start();
            var main = MainForm();
            var moved = Drop(main, "bn.txt", "BN;1;1", "NT;Text nefiscal;1;0;0;0;0", "NCB;2;5941234567890;0", "NL;2");
            Wait(() => File.Exists(moved));
            // Each non-fiscal line becomes one command between the open and the close.
            Assert.Equal(new[] { "{ 1\t", "J ", "J ", "& 0\t", "* Text nefiscal\t1\t0\t0\t0\t0\t0\t", "T 2\t5941234567890\t", "\\ 2\t", "' 0\t" }, Paper());
            var files = new[]
            {
                Tuple.Create("X", "E X\t"), Tuple.Create("Z", "E Z\t"), Tuple.Create("ECR", "E E\t"),
                Tuple.Create("DEP", "E D\t"), Tuple.Create("ITEMS", "E G\t"),
                Tuple.Create("FRP;1;01-12-26;14-12-26", "^ 1\t01-12-26\t14-12-26\t"),
                Tuple.Create("ADD;150.50", "F 0\t150.50\t"), Tuple.Create("SUBSTRACT;20", "F 1\t20\t")
            };
            foreach (var file in files)
            {
                var before = Paper().Length;
                // The file is named after the line's first field, so each report or cash command
                // gets its own file; status queries are left out of the comparison.
                moved = Drop(main, file.Item1.Split(';')[0] + ".txt", file.Item1);
                Wait(() => File.Exists(moved));
                Assert.Equal(new[] { file.Item2 }, Paper().Skip(before).Where(line => line != "J "));
            }
            Close(main);
        }

        [Fact]
        public void RefusedLineShowsItsMessageAndPrintsNothing()
        {
            Start();
            var main = MainForm();
            Drop(main, "pret.txt", "BF;1;1;1;;;1;Ion", "P;Paine;A;abc;1;0;0;1;BUC;;;;");
            // The bad price stops parsing, so no ticket command follows the line already on paper.
            Assert.Equal("Eroare format fisier.\r\nEroare pret abc.", ShownErrors(main));
            Press(main.abortButton);
            Wait(() => !Field<bool>(main, "workerStarted"));
            Assert.Equal(new[] { "{ 1\t" }, Paper());
            Assert.True(File.Exists(Path.Combine(Program.Settings.GeneralSettings.DirectorCreareBonuri, "pret.txt")));
            Close(main);
        }

        [Theory]
        [InlineData("BF;1;1;1;;;1", "Eroare format fisier.\r\nLinia 'BF' trebuie sa contina cel putin 8 valori")]
        [InlineData("P;Paine;A;1;0;0;0;1;BUC;;;;", "Eroare format fisier.\r\nEroare cantitate 0.")]
        [InlineData("P;Paine;A;1;1;5;0;1;BUC;;;;", "Eroare format fisier.\r\nEroare discount 5.\r\nValorile pentru tipul de discount sunt intre 0 si 4 inclusiv.")]
        [InlineData("P;Paine;A;1;1;0;0;1;BUC;;;6;", "Eroare format fisier.\r\nEroare cod de bare 6.")]
        [InlineData("D;Reducere;x;1", "Eroare tip discount x.")]
        [InlineData("MP;NUMERAR;x", "Eroare format fisier.")]
        [InlineData("TN;Text;4;0;0;0;0;0", "Eroare pozitie 4.\r\nValorile acceptate sunt 1,2,3")]
        [InlineData("FRP;2;01-12-26;14-12-26", "Eroare tip raport.Valorile permise sunt:\r\n0 - Raport scurt;\r\n1 - Raport detaliat.")]
        [InlineData("FRP;0;01-12-26;2026-12-14", "Valoarea introdusa pentru data de sfarsit nu este in formatul corect")]
        [InlineData("ADD;12.345", "Valoarea introdusa nu este in formatul corect.\r\nTrebuie sa contina maxim 2 zecimale.")]
        [InlineData("SUBSTRACT;0", "Valoarea introdusa trebuie sa fie un numar mai mare decat zero")]
        public void ParserRefusesBadLines(string line, string message)
        {
            Start();
            var main = MainForm();
            var file = Path.Combine(Folder, "rau.txt");
            // Each case follows a valid BF header; the first case adds a second BF line one value
            // short.
            File.WriteAllLines(file, new[] { "BF;1;1;1;;;1;Ion", line });
            var args = new object[] { file, null };
            // ParseFile returns null on a refused line and passes its message out through the
            // second argument, read back from args.
            Assert.Null(Call(main, "ParseFile", args));
            Assert.Equal(message, args[1]);
            Close(main);
        }

        [Fact]
        public void ParserMapsTextsAndFallsBackToDefaults()
        {
            Start(s => s.MetodePlata.Add(new Mapare { Text = "Tichete", Cod = 3 }));
            var main = MainForm();
            var file = Path.Combine(Folder, "bun.txt");
            // BF's 0, x and 0 for operator code, password and till fall back to 1 each, a blank
            // unit becomes BUC, and ' TICHETE ' matches the added mapping after trimming and
            // ignoring case.
            File.WriteAllLines(file, new[] { "BF;0;x;0;I;RO123;7;Ana", "P;Apa;C;3;1;0;0;1; ;;;;", "MP; TICHETE ;5", "T;10" });
            var ticket = (Ticket)Call(main, "ParseFile", file, null);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { ticket.Operator.Cod, ticket.Operator.Parola, ticket.BonFiscal.Casa });
            Assert.Equal(3, ticket.Items[0].VatCode);
            Assert.Equal("BUC", ticket.Items[0].UmName);
            Assert.Equal(3, ticket.Payments.Single().PaymentCode);
            // A T line with no amount leaves a single payment of 0.
            File.WriteAllLines(file, new[] { "BF;1;1;1;;;7;Ana", "P;Apa;C;3;1;0;0;1;BUC;;;;", "T" });
            Assert.Equal(0m, ((Ticket)Call(main, "ParseFile", file, null)).Payments.Single().Amount);
            Close(main);
        }

        [Fact]
        public void PaperOutStopsTheReceiptAndContinuaFinishesIt()
        {
            Start();
            var main = MainForm();
            // The paper-out flag is set before the drop, so the ticket stops before its open is
            // printed.
            PaperOut(true);
            var moved = Drop(main, "bon.txt", Receipt);
            Assert.Equal("Lipsa hartie.", ShownErrors(main));
            Assert.Equal(new[] { "{ 1\t" }, Paper());
            PaperOut(false);
            // With the flag cleared, Continua resumes and the receipt reaches its close.
            Press(main.continueButton);
            Wait(() => File.Exists(moved));
            Assert.Equal("8 ", Paper().Last());
            Close(main);
        }

        /// <summary>
        /// A return line takes its value discount off the refund; after a refused sale with a value
        /// discount, Continua sends the sale again, since the printer's total lacks it.
        /// </summary>
        [Fact]
        public void ContinuaSendsARefusedSaleAgainAfterAReturnWithAValueDiscount()
        {
            Start();
            var main = MainForm();
            // Return quantity -2 with value discount 1 prints as quantity 2 at -9.5: 1 over 2
            // units is 0.50 off each unit's -10. The Paine line with VAT text X is refused.
            Drop(main, "retur.txt", "BF;1;1;1;;;1;Ion", "P;Retur;A;10;-2;4;1;1;BUC;;;;", "P;Paine;X;0.50;1;4;0.30;1;BUC;;;;");
            Assert.StartsWith("Erroare de software sau parametri incorecti.", ShownErrors(main));
            Assert.Equal("1 Retur\t1\t-9.5\t2\t0\t\t1\tBUC\t", Paper().Last());
            Ui(main, main.continueButton.PerformClick);
            Assert.StartsWith("Erroare de software sau parametri incorecti.", ShownErrors(main));
            // The resent sale adds no paper line, so, skipping status and L lines, the return is
            // still last.
            Assert.Equal("1 Retur\t1\t-9.5\t2\t0\t\t1\tBUC\t", Paper().Last(line => line != "J " && line != "L "));
            Press(main.abortButton);
            Wait(() => !Field<bool>(main, "workerStarted"));
            Close(main);
        }

        [Fact]
        public void RenuntaLeavesTheReceiptOpenAndInchideFortatClosesIt()
        {
            Start();
            var main = MainForm();
            var moved = Drop(main, "bon.txt", "BF;1;1;1;;;1;Ion", "P;Paine;X;2.50;1;0;0;1;BUC;;;;");
            Assert.StartsWith("Erroare de software sau parametri incorecti.", ShownErrors(main));
            // Renunta on this refusal still moves the file, but the receipt stays open: past
            // status queries and free texts, the last line is the open command.
            Press(main.abortButton);
            Wait(() => File.Exists(moved));
            Assert.Equal("0 1\t0001\t1\t\t\t", Paper().Last(line => line != "J " && !line.StartsWith("6 ")));

            var next = Drop(main, "bon2.txt", Receipt);
            // The next file finds the receipt open and shows that as a comment.
            Assert.Equal("Bon fiscal deschis.", Comments(main));
            // Inchide fortat closes the open receipt, and bon2 is neither printed to its close nor
            // moved.
            Press(main.fcloseButton);
            Wait(() => Paper().Last() == "8 ");
            Assert.DoesNotContain("Bon fiscal deschis.", Ui(main, () => Field<Label>(main, "commentsTextBox").Text));
            Assert.False(File.Exists(next));

            Wait(() => !Field<bool>(main, "workerStarted"));
            Drop(main, "bon3.txt", "BF;1;1;1;;;1;Ion", "P;Paine;X;2.50;1;0;0;1;BUC;;;;");
            ShownErrors(main);
            Ui(main, () =>
            {
                // Run on the UI thread so the labels are read right after the click: one J query,
                // a cleared error and the open receipt as a comment.
                main.statusButton.PerformClick();
                Assert.Equal("J ", Paper().Last());
                Assert.Equal("", Field<Label>(main, "errorTextBox").Text);
                Assert.Equal("Bon fiscal deschis.", Field<Label>(main, "commentsTextBox").Text);
            });
            // cancelBonButton ends the open receipt with the < command.
            Press(main.cancelBonButton);
            Wait(() => Paper().Last() == "< ");
            Wait(() => !Field<bool>(main, "workerStarted"));
            Close(main);
        }

        [Fact]
        public void ErrorsAndPrinterAnswersAreWrittenToTheDaysLog()
        {
            Start();
            var main = MainForm();
            PaperOut(true);
            Ui(main, () => Call(main, "statusButton_Click", null, EventArgs.Empty));
            // The log file is named after today's date as dd.MM.yyyy.
            var log = File.ReadAllText(Path.Combine(Folder, "Log", DateTime.Now.ToString("dd.MM.yyyy") + ".txt"));
            Assert.Contains("Errors:" + Environment.NewLine + "Lipsa hartie.", log);
            Assert.Contains("Last command:INFO_STATUS:", log);
            Close(main);
        }

        /// <summary>
        /// A failed step is retried by the user; for the open and the close the printer's receipt
        /// state decides whether the step is sent again.
        /// </summary>
        [Fact]
        public void RetryOfOpenAndCloseFollowsTheReceiptState()
        {
            Start();
            var printer = (Datecs)Program.FiscalPrinter;
            // A receipt is opened first, so the retried open and the first retried close meet an
            // open receipt.
            printer.BeginFiscal(1, 1, 1, "", "");
            // An open retried while the receipt is open is not sent again (1 call). A close is
            // sent again while the receipt is still open (2 calls) and not once it has closed (1
            // call).
            Assert.Equal(1, RetriedCalls(printer, CommunicationErrorContext.BeginFiscal, () => printer.BeginFiscal(1, 1, 1, "", "")));
            Assert.Equal(2, RetriedCalls(printer, CommunicationErrorContext.EndFiscal, printer.EndFiscal));
            Assert.Equal(1, RetriedCalls(printer, CommunicationErrorContext.EndFiscal, printer.EndFiscal));
            Assert.Equal("0\t0\t0\t0", printer.GetFiscalTransactionStatus().ReturnData);
        }

        private static int RetriedCalls(Datecs printer, CommunicationErrorContext context, Func<CommunicationStatus> step)
        {
            var calls = 0;
            // Only the first call fails, so calls is 1 when the retry skips the step and 2 when it
            // sends it again.
            Func<CommunicationStatus> func = () => ++calls == 1 ? new CommunicationStatus(true) { ErrorType = CommunicationErrorType.CommandError, Errors = new[] { "eroare" } } : step();
            // Fresh events, so a signal left by an earlier test can't release either side.
            ThreadingHelper.MainThread = new AutoResetEvent(false);
            ThreadingHelper.WorkerThread = new AutoResetEvent(false);
            var exec = typeof(Datecs).GetMethod("ExecCommand", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new[] { typeof(Func<CommunicationStatus>), typeof(string[]), typeof(string[]), typeof(CommunicationErrorContext), typeof(decimal) }, null);
            var worker = new Thread(() => exec.Invoke(printer, new object[] { func, null, null, context, 0m }));
            worker.Start();
            // The worker signals MainThread when it stops on the failure and waits on WorkerThread
            // for the next action, set here to Retry.
            Assert.True(ThreadingHelper.MainThread.WaitOne(10000));
            printer.AsyncStatus.AsyncNextAction = CommunicationNextAction.Retry;
            ThreadingHelper.WorkerThread.Set();
            Assert.True(worker.Join(10000));
            return calls;
        }
    }
}
