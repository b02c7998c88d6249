/*
 * Drives FPrint-format ticket files through MainForm and reads the printer's journal as the paper.
 * Each test starts the program with the FPrint communication type, notes how many journal lines
 * exist, drops a file and compares only the lines printed after that mark. A file that appears in
 * DirectorMutareBonuri marks a finished print. For refused files the tests read the error label,
 * press Renunta and wait until workerStarted clears, so the next drop is taken. Harness state
 * (folder, journal, printer) is static, which is why each test calls StartFPrint first and Close
 * last.
 */
using System.IO;
using System.Linq;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// FPrint files dropped in DirectorCreareBonuri, parsed by MainForm.ParseFPrintFile and
    /// printed by the FPrint and FprintNonFiscal branches of Datecs.PrintTicket.
    /// </summary>
    public class FPrintTests
    {
        private static MainForm StartFPrint()
        {
            // configure runs before Start saves and reloads the settings, so the FPrint type is
            // the one the form sees.
            Start(s => s.GeneralSettings.TipComunicatie = CommunicationType.FPrint);
            return MainForm();
        }

        /// <summary>
        /// The paper from line `from` on, without the status queries (J) sent before each ticket.
        /// </summary>
        private static string[] PrintedSince(int from)
        {
            return Paper().Skip(from).Where(l => !l.StartsWith("J ")).ToArray();
        }

        /// <summary>
        /// Waits until the worker has ended. A file dropped while it is ending is queued but not
        /// taken, since StartWorker returns while workerStarted is still set.
        /// </summary>
        private static void WaitIdle(MainForm main)
        {
            Wait(() => !Field<bool>(main, "workerStarted"));
        }

        [Fact]
        public void FiscalReceiptPrintsSalesDiscountsSubtotalPaymentAndClose()
        {
            var main = StartFPrint();
            var from = Paper().Length;
            // The C;1;10 line lands in the sale before it: Lapte carries discount type 2 and value
            // 10, while Paine carries 0 and nothing. So Lapte's 4.00 less 10% gives 3.60, next to
            // Paine's 2 x 2.50 = 5.00.
            var moved = Drop(main, "bon.txt", "S,1;Paine;2.50;2;;1;1;;", "S,1;Lapte;4.00;1;;1;1;;", "C;1;10", "T;4", "C;3;5", "T;0;20", "T;");
            Wait(() => File.Exists(moved));
            Assert.Equal(new[]
            {
                "0 1\t0001\t1\t\t\t",
                "1 Paine\t1\t2.50\t2\t0\t\t1\tBUC\t",
                "1 Lapte\t1\t4.00\t1\t2\t10\t1\tBUC\t",
                "3 0\t0\t4\t5\t",
                "5 0\t20\t",
                "5 0\t0\t",
                "8 ",
            }, PrintedSince(from));
            // Closed, total 5.00 + 3.60 - 5 = 3.60, paid 20.
            Assert.Equal("0\t0\t360\t2000", ((Datecs)Program.FiscalPrinter).GetFiscalTransactionStatus().ReturnData);
            Close(main);
        }

        [Fact]
        public void NegativePriceTakesTheFollowingDiscountIntoThePrice()
        {
            var main = StartFPrint();
            var from = Paper().Length;
            // A percentage discount after a negative price is folded into the price and not sent
            // as a discount: -10 less 10% is sent as -9 with empty discount fields.
            var moved = Drop(main, "retur.txt", "S,1;Retur;-10;1;;1;1;;", "C;1;10", "T;");
            Wait(() => File.Exists(moved));
            Assert.Equal("1 Retur\t1\t-9\t1\t0\t\t1\tBUC\t", PrintedSince(from)[1]);
            WaitIdle(main);

            // A value discount comes off the refund; Continua sends a refused sale with a value
            // discount again, since the printer's total lacks it.
            from = Paper().Length;
            // A value discount of 1 spread over 2 returned units is 0.50 each, so -10 becomes
            // -9.5; the Paine sale after it is refused by the printer.
            Drop(main, "retur2.txt", "S,1;Retur;-10;2;;1;1;;", "C;3;1", "S,1;Paine;0.50;1;;1;7;;", "C;3;0.30", "T;");
            Assert.StartsWith("Erroare de software sau parametri incorecti.", ShownErrors(main));
            Assert.Equal("1 Retur\t1\t-9.5\t2\t0\t\t1\tBUC\t", PrintedSince(from).Last());
            Ui(main, main.continueButton.PerformClick);
            Assert.StartsWith("Erroare de software sau parametri incorecti.", ShownErrors(main));
            // The refused sale leaves no paper line, so the last line, past any L line sent after
            // Continua, is still the return.
            Assert.Equal("1 Retur\t1\t-9.5\t2\t0\t\t1\tBUC\t", PrintedSince(from).Last(line => line != "L "));
            Press(main.abortButton);
            WaitIdle(main);
            Close(main);
        }

        [Fact]
        public void NonFiscalReceiptPrintsEveryText()
        {
            var main = StartFPrint();
            var from = Paper().Length;
            var moved = Drop(main, "nefiscal.txt", "Y", "P;Text unu", "P;Text doi");
            Wait(() => File.Exists(moved));
            Assert.Equal(new[]
            {
                "& 0\t",
                "* Text unu\t0\t0\t0\t0\t0\t0\t",
                "* Text doi\t0\t0\t0\t0\t0\t0\t",
                "' 0\t",
            }, PrintedSince(from));
            Close(main);
        }

        [Fact]
        public void ReportAndCashFilesPrintTheirOneCommand()
        {
            var main = StartFPrint();
            var cases = new[]
            {
                new[] { "Z;0", "E X\t" },
                new[] { "Z;1", "E Z\t" },
                new[] { "Z;2;011226;141226", "^ 0\t01-12-26\t14-12-26\t" },
                new[] { "I;0;50", "F 0\t50\t" },
                new[] { "I;1;20", "F 1\t20\t" },
            };
            // Each case takes a fresh paper mark and waits for the worker to end, so one file's
            // command can't be read as the next one's; Z;2 dates given as ddMMyy print as
            // dd-MM-yy.
            for (var i = 0; i < cases.Length; i++)
            {
                var from = Paper().Length;
                var moved = Drop(main, "raport" + i + ".txt", cases[i][0]);
                Wait(() => File.Exists(moved));
                WaitIdle(main);
                Assert.Equal(new[] { cases[i][1] }, PrintedSince(from));
            }
            Close(main);
        }

        [Fact]
        public void ParseErrorShowsItsMessagePrintsNothingAndLeavesTheFileAfterRenunta()
        {
            var main = StartFPrint();
            var cases = new[]
            {
                new[] { "S,x;Paine;2.50;1;;1;1;;", "Numarul logic al imprimantei nu este corect" },
                new[] { "S;Paine;2.50;1;;1;1;;", "Numarul logic al imprimantei nu este corect" },
                new[] { "S,1;Paine;x;1;;1;1;;", "Pretul nu este in formatul corect" },
                new[] { "C;7;5", "Eroare tip discount 7.\r\nValorile pentru tipul de discount sunt intre 0 si 3 inclusiv." },
            };
            var paper = Paper().Length;
            for (var i = 0; i < cases.Length; i++)
            {
                var name = "gresit" + i + ".txt";
                var moved = Drop(main, name, cases[i][0]);
                Assert.Equal(cases[i][1], ShownErrors(main));
                Press(main.abortButton);
                WaitIdle(main);
                // Renunta leaves the refused file in DirectorCreareBonuri and never moves it.
                Assert.True(File.Exists(Path.Combine(Program.Settings.GeneralSettings.DirectorCreareBonuri, name)));
                Assert.False(File.Exists(moved));
            }
            // No case printed anything, so the journal length is unchanged.
            Assert.Equal(paper, Paper().Length);
            Close(main);
        }
    }
}
