/*
 * Drives each tray menu item through MainForm's private handlers, the dialogs they open and the
 * lines the printer receives. Each test first calls Start, takes the MainForm and records how many
 * Paper() lines already exist, so that it compares only the lines it adds itself. Dialog fields
 * are set through Ui, and buttons are pressed through Press. Tests that expect no output check
 * that the Paper() count has not changed. Tests for refused input check that the error text comes
 * back from Answer and that the form stays visible.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// The tray menu items, from MainForm's handlers through their forms to the
    /// printer, then the checks of those forms.
    /// </summary>
    public class TrayMenuTests
    {
        /// <summary>
        /// The paper line of LOAD_LOGO, command (char)202.
        /// </summary>
        private const string LogoCommand = "\u00CA ";

        [Fact]
        public void ReportItemsPrintTheirReports()
        {
            Start();
            var main = MainForm();
            // Lines printed by earlier tests are skipped by taking Paper() from this count onward.
            var before = Paper().Length;
            // The handlers run in this order, and the expected lines below follow the same order,
            // one line per report.
            foreach (var handler in new[] { "x_Click", "z_Click", "ecr_Click", "dep_Click", "items_Click" })
            {
                Click(main, handler);
            }
            // Printing may finish after the clicks return, so the test waits for all five new
            // lines before it compares them.
            Wait(() => Paper().Length >= before + 5);
            Assert.Equal(new[] { "E X\t", "E Z\t", "E E\t", "E D\t", "E G\t" }, Paper().Skip(before));
            Close(main);
        }

        [Fact]
        public void RaportXWithoutPaperShowsThePrinterError()
        {
            Start();
            var main = MainForm();
            var before = Paper().Length;
            // The paper-out state is set before the click, so the report fails and the printer
            // error reaches the user.
            PaperOut(true);
            Click(main, "x_Click");
            Assert.Equal("Lipsa hartie.", Answer(main));
            // An unchanged line count shows that the failed report printed nothing.
            Assert.Equal(before, Paper().Length);
            Close(main);
        }

        [Fact]
        public void PeriodReportPrintsTheChosenDatesAndType()
        {
            Start();
            var main = MainForm();
            var before = Paper().Length;
            Click(main, "period_Click");
            var form = Dialog<PeriodForm>(main);
            Ui(form, () =>
            {
                // With 1 and 14 December 2026 chosen, the printed line carries them as 01-12-26
                // and 14-12-26 (day-month-two-digit year). With detaliatRadioButton checked, a 1
                // comes before the dates.
                form.dateFromPicker.Value = new DateTime(2026, 12, 1);
                form.dateToPicker.Value = new DateTime(2026, 12, 14);
                form.detaliatRadioButton.Checked = true;
            });
            Press(form.okButton);
            // Disposal of the form marks the end of the handler, so the printed lines are complete
            // after this wait.
            Wait(() => form.IsDisposed);
            Assert.Equal(new[] { "J ", "^ 1\t01-12-26\t14-12-26\t" }, Paper().Skip(before));
            Close(main);
        }

        [Fact]
        public void CashInAndOutPrintTheSums()
        {
            Start();
            var main = MainForm();
            var before = Paper().Length;
            EnterSum(main, "cashIn_Click", "150.50");
            EnterSum(main, "cashOut_Click", "20");
            // Each operation prints a "J " line and then an "F" line. Cash in carries 0, cash out
            // carries 1, and the sum appears exactly as it was typed, so 150.50 keeps both
            // decimals and 20 gets none.
            Assert.Equal(new[] { "J ", "F 0\t150.50\t", "J ", "F 1\t20\t" }, Paper().Skip(before));
            Close(main);
        }

        [Fact]
        public void CashInAndOutWithAReceiptLeftOpenShowTheRefusalAndPrintNothing()
        {
            Start();
            var main = MainForm();
            // A dropped receipt file leaves a receipt open on the printer. After abort, the test
            // waits until the file has been moved and the worker has stopped, so no import is
            // still running when the cash operations start.
            var moved = Drop(main, "bon.txt", "BF;1;1;1;;;1;Ion", "P;Paine;X;2.50;1;0;0;1;BUC;;;;");
            ShownErrors(main);
            Press(main.abortButton);
            Wait(() => File.Exists(moved) && !Field<bool>(main, "workerStarted"));
            var before = Paper().Length;
            foreach (var handler in new[] { "cashIn_Click", "cashOut_Click" })
            {
                Click(main, handler);
                var form = Dialog<MoneyForm>(main);
                Ui(form, () => form.sumTextBox.Text = "10");
                Press(form.okButton);
                // The refusal is shown before the form is disposed, so the answer is read first
                // and the disposal is awaited afterwards.
                Assert.Equal("Bon fiscal deschis", Answer(main));
                Wait(() => form.IsDisposed);
            }
            // Each refused operation still sends its "J " line but never sends an "F" line.
            Assert.Equal(new[] { "J ", "J " }, Paper().Skip(before));
            Close(main);
        }

        [Fact]
        public void AnafDownloadsByZAndByPeriodWriteTheirFiles()
        {
            Start();
            var main = MainForm();
            // A fresh subfolder keeps the downloaded files apart from everything else in the test
            // folder.
            var folder = Directory.CreateDirectory(Path.Combine(Folder, "anaf")).FullName;

            Click(main, "anafZ_Click");
            var form = Dialog<AnafForm>(main);
            Ui(form, () =>
            {
                form.zFromNumericUpDown.Value = 1;
                form.zToNumericUpDown.Value = 3;
                form.folderTextBox.Text = folder;
            });
            Press(form.downloadButton);
            Assert.Equal("Descarcare finalizata.", Answer(main));
            // The Z range 1 to 3 gives one file per number, named with four zero-padded digits.
            Assert.Equal(new[] { "Z_0001.txt", "Z_0002.txt", "Z_0003.txt" }, Files(folder));
            Press(form.closeButton);
            Wait(() => form.IsDisposed);

            // The folder is emptied between the two runs so the second listing shows only the
            // period download.
            Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            Click(main, "anafPerioada_Click");
            form = Dialog<AnafForm>(main);
            Ui(form, () =>
            {
                form.dateFromPicker.Value = new DateTime(2026, 12, 1);
                form.dateToPicker.Value = new DateTime(2026, 12, 14);
                form.folderTextBox.Text = folder;
            });
            Press(form.downloadButton);
            Assert.Equal("Descarcare finalizata.", Answer(main));
            // The period from 1 to 14 December 2026 becomes a single file named with the two dates
            // in yyMMdd form.
            Assert.Equal(new[] { "D_261201_261214.txt" }, Files(folder));
            Press(form.closeButton);
            Wait(() => form.IsDisposed);
            Close(main);
        }

        [Fact]
        public void SetariShowsTheSavedSettings()
        {
            // The extension saved at start is "bon". The in-memory value is then changed without
            // saving, so a form that shows "bon" proves it reads the saved settings rather than
            // Program.Settings.
            Start(settings => settings.GeneralSettings.ExtensieFisier = "bon");
            var main = MainForm();
            Program.Settings.GeneralSettings.ExtensieFisier = "nesalvat";
            Click(main, "settings_Click");
            var form = Dialog<SettingsForm>(main);
            Assert.Equal("bon", Ui(form, () => form.extensieFisierTextBox.Text));
            Assert.Equal("COM1", Ui(form, () => form.comPortTextBox.Text));
            // Renunta: OK would call Application.Restart inside the test host.
            Press(form.cancelButton);
            Wait(() => form.IsDisposed);
            Close(main);
        }

        [Fact]
        public void SettingsFormSavesAChangedExtension()
        {
            Start();
            var main = MainForm();
            SettingsForm form;
            // Modal opens SettingsForm straight away without going through the menu. result
            // completes with the DialogResult once the form closes.
            var result = Modal(main, () => new SettingsForm(), out form);
            Ui(main, () => form.extensieFisierTextBox.Text = "bon");
            Press(form.okButton);
            Assert.Equal(DialogResult.OK, result.Result);
            Assert.Contains("<ExtensieFisier>bon</ExtensieFisier>", File.ReadAllText(Program.SettingsPath));
            // The in-memory value is reset before reloading, so the later assert can only pass if
            // LoadSettings reads "bon" back from the file.
            Program.Settings.GeneralSettings.ExtensieFisier = "txt";
            Assert.True(Program.LoadSettings());
            Assert.Equal("bon", Program.Settings.GeneralSettings.ExtensieFisier);
            Close(main);
        }

        [Fact]
        public void IncarcaLogoSendsTheImageAsA1BppBitmapAndReportsAnUnreadableFile()
        {
            Start();
            var main = MainForm();
            var path = Path.Combine(Folder, "logo.png");
            // A 10 by 3 image with one black pixel and one white pixel is saved as PNG. The test
            // then checks that the printer receives it converted to a 1 bpp BMP of the same size.
            using (var image = new Bitmap(10, 3))
            {
                image.SetPixel(0, 0, Color.Black);
                image.SetPixel(9, 2, Color.White);
                image.Save(path, ImageFormat.Png);
            }
            var broken = Path.Combine(Folder, "broken.png");
            File.WriteAllText(broken, "not an image");
            SettingsForm form;
            var result = Modal(main, () => new SettingsForm(), out form);
            var before = Paper().Length;

            // LoadLogo is queued onto the main window's UI thread, which is also running the modal
            // form, while this thread waits on Answer for the result message.
            main.BeginInvoke(new MethodInvoker(() => form.LoadLogo(path)));
            Assert.Equal("Logo incarcat cu succes.", Answer(main));
            var sent = Paper().Skip(before).ToArray();
            Assert.Equal(LogoCommand + "START\t", sent.First());
            // The last three lines sent are always STOPP, the print setting and UPDATE, in that
            // order, and START is always the first line.
            Assert.Equal(new[] { LogoCommand + "STOPP\t", "\u00FF LogoPrint\t0\t1\t", LogoCommand + "UPDATE\t" }, sent.Skip(sent.Length - 3));
            // The lines between START and the last three are the base64 pieces of the image.
            var chunks = sent.Skip(1).Take(sent.Length - 4).ToArray();
            // A 10 x 3 1 bpp BMP is 74 bytes, 100 base64 characters: two pieces of at most 72.
            Assert.Equal(2, chunks.Length);
            Assert.All(chunks, line => Assert.True(line.StartsWith(LogoCommand) && line.EndsWith("\t") && line.Length <= LogoCommand.Length + 72 + 1, line));
            // Each piece has its command prefix and trailing tab removed, and the pieces are
            // joined and decoded back into the image bytes.
            var bytes = Convert.FromBase64String(string.Concat(chunks.Select(line => line.Substring(LogoCommand.Length, line.Length - LogoCommand.Length - 1))));
            using (var logo = new Bitmap(new MemoryStream(bytes)))
            {
                Assert.Equal(ImageFormat.Bmp, logo.RawFormat);
                Assert.Equal(PixelFormat.Format1bppIndexed, logo.PixelFormat);
                Assert.Equal(new Size(10, 3), logo.Size);
            }

            before = Paper().Length;
            main.BeginInvoke(new MethodInvoker(() => form.LoadLogo(broken)));
            Assert.StartsWith("Eroare la incarcarea logo-ului:\r\n", Answer(main));
            // The unreadable file produces only the error message and sends nothing to the
            // printer.
            Assert.Equal(before, Paper().Length);
            Press(form.cancelButton);
            Assert.Equal(DialogResult.Cancel, result.Result);
            Close(main);
        }

        [Fact]
        public void DespreShowsTheVersionAndTheFiscalSerial()
        {
            Start();
            var main = MainForm();
            Click(main, "about_Click");
            var form = Dialog<AboutForm>(main);
            // The product label shows exactly Program.FormText, and the serial label shows the
            // value read from the printer.
            Assert.Equal(Program.FormText, Ui(form, () => form.productLabel.Text));
            Assert.Equal("Serie fiscala: DT000001", Ui(form, () => form.serialLabel.Text));
            Press(form.okButton);
            Wait(() => form.IsDisposed);
            Close(main);
        }

        /// <summary>
        /// Program.Main runs the main window with Application.Run(mainForm), whose loop ends when
        /// that window closes and is destroyed, so a closed, disposed main window ends the program.
        /// </summary>
        [Fact]
        public void IesireClosesTheMainWindow()
        {
            Start();
            var main = MainForm();
            // A second window on the main window's UI thread, to end that thread's loop afterwards.
            var keeper = Ui(main, () =>
            {
                var form = new Form();
                // Reading Handle forces the window to be created on the UI thread without showing
                // it.
                var handle = form.Handle;
                return form;
            });
            var closed = false;
            // The flag is attached on the UI thread and shows that the form actually went through
            // FormClosed, not only disposal.
            Ui(main, () => main.FormClosed += (sender, e) => closed = true);
            Click(main, "exit_Click");
            Wait(() => main.IsDisposed);
            Assert.True(closed);
            // No handle remains after the exit, so the window has been destroyed as well as
            // closed.
            Assert.False(main.IsHandleCreated);
            Close(main);
            // Closing keeper ends the UI thread's loop that the main window no longer holds.
            Close(keeper);
        }

        [Fact]
        public void LeftClickOnTheTrayIconShowsTheMainWindowWithThePrinterStatus()
        {
            Start();
            var main = MainForm();
            // A fiscal receipt is opened directly on the printer, so the status query that runs on
            // the click reports it as open.
            Assert.False(((Datecs)Program.FiscalPrinter).BeginFiscal(1, 1, 1, "", "").HasError);
            var before = Paper().Length;
            Assert.False(Ui(main, () => main.Visible));
            // The private handler is called with a left-button MouseEventArgs, in the same way the
            // tray icon would raise it.
            Ui(main, () => Call(main, "trayIcon_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            Assert.True(Ui(main, () => main.Visible));
            // Showing the window sends a single "J " line. The status labels then show no error
            // and the open-receipt comment.
            Assert.Equal(new[] { "J " }, Paper().Skip(before));
            Assert.Equal("", Ui(main, () => Field<Label>(main, "errorTextBox").Text));
            Assert.Equal("Bon fiscal deschis.", Ui(main, () => Field<Label>(main, "commentsTextBox").Text));
            Close(main);
        }

        [Fact]
        public void MoneyFormRefusesMoreThanTwoDecimalsAndZeroAndStaysOpen()
        {
            Start();
            var main = MainForm();
            var before = Paper().Length;
            Click(main, "cashIn_Click");
            var form = Dialog<MoneyForm>(main);
            // 12.345 has three decimals and is refused. 0 has the right form but is not greater
            // than zero, so it is refused as well.
            Ui(form, () => form.sumTextBox.Text = "12.345");
            Press(form.okButton);
            Assert.Equal("Valoarea introdusa nu este in formatul corect.\r\nTrebuie sa contina maxim 2 zecimale.", Answer(main));
            Assert.True(form.Visible);
            Ui(form, () => form.sumTextBox.Text = "0");
            Press(form.okButton);
            Assert.Equal("Valoarea introdusa trebuie sa fie un numar mai mare decat zero", Answer(main));
            Assert.True(form.Visible);
            Press(form.cancelButton);
            Wait(() => form.IsDisposed);
            // Cancelling after both refusals leaves the printed line count unchanged.
            Assert.Equal(before, Paper().Length);
            Close(main);
        }

        [Fact]
        public void PeriodFormRefusesAnEndBeforeTheStartAndStaysOpen()
        {
            Start();
            var main = MainForm();
            var before = Paper().Length;
            Click(main, "period_Click");
            var form = Dialog<PeriodForm>(main);
            Ui(form, () =>
            {
                // The start is set after the end, so OK must refuse the dates.
                form.dateFromPicker.Value = new DateTime(2026, 12, 14);
                form.dateToPicker.Value = new DateTime(2026, 12, 1);
            });
            Press(form.okButton);
            Assert.Equal("Data de sfarsit trebuie sa fie dupa data de inceput.", Answer(main));
            Assert.True(form.Visible);
            Press(form.cancelButton);
            Wait(() => form.IsDisposed);
            Assert.Equal(before, Paper().Length);
            Close(main);
        }

        [Fact]
        public void AnafFormShowsThePrinterErrorForAMissingFolder()
        {
            Start();
            var main = MainForm();
            Click(main, "anafZ_Click");
            var form = Dialog<AnafForm>(main);
            // The folder does not exist, and the printer's write error is shown instead of the
            // folder being created.
            Ui(form, () => form.folderTextBox.Text = Path.Combine(Folder, "lipsa"));
            Press(form.downloadButton);
            Assert.Equal("Eroare scriere fisier.", Answer(main));
            Assert.False(Directory.Exists(Path.Combine(Folder, "lipsa")));
            Assert.True(form.Visible);
            Press(form.closeButton);
            Wait(() => form.IsDisposed);
            Close(main);
        }

        [Fact]
        public void SettingsFormRefusesANonIntegerCodeAndStaysOpen()
        {
            Start();
            var main = MainForm();
            var saved = File.ReadAllText(Program.SettingsPath);
            SettingsForm form;
            var result = Modal(main, () => new SettingsForm(), out form);
            // Row 0 of the VAT grid is the rate named 'A' in the message, and cell 1 holds its
            // code. A non-integer code blocks saving.
            Ui(main, () => form.coteTvaGrid.Rows[0].Cells[1].Value = "x");
            Press(form.okButton);
            Assert.Equal("Cote TVA: codul pentru 'A' trebuie sa fie un numar intreg.", Answer(main));
            Assert.True(form.Visible);
            // The settings file stays byte-for-byte as it was before the refused OK.
            Assert.Equal(saved, File.ReadAllText(Program.SettingsPath));
            Press(form.cancelButton);
            Assert.Equal(DialogResult.Cancel, result.Result);
            Close(main);
        }

        /// <summary>
        /// Opens MoneyForm from the menu handler, enters the sum, OK, and waits until the handler
        /// has printed and disposed the form.
        /// </summary>
        private static void EnterSum(MainForm main, string handler, string sum)
        {
            Click(main, handler);
            var form = Dialog<MoneyForm>(main);
            Ui(form, () => form.sumTextBox.Text = sum);
            Press(form.okButton);
            Wait(() => form.IsDisposed);
        }

        private static string[] Files(string folder)
        {
            // File names are sorted ordinally, so the comparison does not depend on the order the
            // file system returns them in.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }
    }
}
