/*
 * Covers start-up: settings saved, validated and loaded from NorsaRia.config.xml, the printer's
 * device query and status bits, and the licence check with its activation form. Tests that show
 * the form without behindLicence let OnLoad run. A missing settings file then opens SettingsForm
 * and a refused licence opens ActivationForm, and a disposed main form is the sign that Renunta
 * ended the program. Other tests host dialogs with Modal and answer their message boxes with
 * Answer, then read the saved settings back through LoadSettings.
 */
using System.IO;
using System.Windows.Forms;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;
using static NorsaRia.Tests.Harness;

namespace NorsaRia.Tests
{
    /// <summary>
    /// Settings, printer check and licence, as Program.Main and MainForm.OnLoad run them.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void WithoutSettingsOnLoadShowsSettingsFormAndRenuntaExits()
        {
            Start();
            // Start wrote a settings file; deleting it makes the next load fail and later shows
            // whether Renunta wrote one.
            File.Delete(Program.SettingsPath);
            Assert.False(Program.LoadSettings());
            // With settingsLoaded false and no licence marks, Show runs OnLoad from the beginning,
            // which opens SettingsForm first.
            var main = MainForm(settingsLoaded: false, behindLicence: false);
            main.BeginInvoke(new MethodInvoker(main.Show));
            var settingsForm = Dialog<SettingsForm>(main);
            // The VAT grid starts from the default mappings, with its first row coded 1.
            Assert.Equal("1", settingsForm.coteTvaGrid.Rows[0].Cells[1].Value);
            Press(settingsForm.cancelButton);
            Wait(() => main.IsDisposed);
            Assert.False(File.Exists(Program.SettingsPath));
        }

        [Fact]
        public void SettingsFormOkSavesTheSettingsFile()
        {
            Start();
            File.Delete(Program.SettingsPath);
            Program.LoadSettings();
            var host = MainForm();
            SettingsForm form;
            var result = Modal(host, () => new SettingsForm(), out form);
            Ui(form, () =>
            {
                form.comPortTextBox.Text = "COM1";
                form.vitezaComTextBox.Text = "115200";
                form.directorCreareBonuriTextBox.Text = Path.Combine(Folder, "bonuri");
                form.directorMutareBonuriTextBox.Text = Path.Combine(Folder, "tiparite");
            });
            Press(form.okButton);
            // Result blocks until ShowDialog returns, so the save has finished when LoadSettings
            // runs.
            Assert.Equal(DialogResult.OK, result.Result);
            Assert.True(Program.LoadSettings());
            Assert.Equal("COM1", Program.Settings.FiscalPrinter.ComPort);
            Assert.Equal(Path.Combine(Folder, "tiparite"), Program.Settings.GeneralSettings.DirectorMutareBonuri);
            // The defaults kept in the saved file map B to code 2.
            Assert.Equal(2, Program.Settings.GetVatCode("B"));
            Close(host);
        }

        [Fact]
        public void SettingsFormRefusesALanAddressAndStaysOpen()
        {
            Start();
            var host = MainForm();
            SettingsForm form;
            var result = Modal(host, () => new SettingsForm(), out form);
            Ui(form, () =>
            {
                form.tipConexiuneComboBox.SelectedItem = ConnectionType.LAN;
                // 1.2.3 has three parts, which the check refuses.
                form.lanIPTextBox.Text = "1.2.3";
                form.lanPortTextBox.Text = "4999";
            });
            Press(form.okButton);
            Assert.Equal("Adresa IP a imprimantei nu este corecta.", Answer(host));
            // After the refusal the dialog is still open, so Cancel is what ends it.
            Assert.True(form.Visible);
            Press(form.cancelButton);
            Assert.Equal(DialogResult.Cancel, result.Result);
            Close(host);
        }

        [Fact]
        public void SaveChecksTheSettingsOfEachConnectionAndCommunication()
        {
            Start();
            var settings = Program.Settings;
            settings.FiscalPrinter.ComPort = " ";
            settings.FiscalPrinter.VitezaCom = "0";
            settings.GeneralSettings.ExtensieFisier = "";
            // Save collects the failed checks in order instead of stopping at the first.
            Assert.Equal(new[] { "Portul COM nu este completat.", "Viteza COM nu este corecta.", "Extensia fisierelor nu este completata." }, Program.SaveSettings().Errors);
            settings.FiscalPrinter.TipConexiune = ConnectionType.LAN;
            settings.FiscalPrinter.LanIP = "10.0.0.256";
            settings.FiscalPrinter.LanPort = "65536";
            settings.GeneralSettings.TipComunicatie = CommunicationType.Web;
            settings.GeneralSettings.DirectorCreareBonuri = "";
            settings.GeneralSettings.PortWeb = "0";
            // With LAN, the COM port, still blank, is no longer checked, and with Web
            // communication the empty ticket folder isn't either; 256 and 65536 are just past
            // their ranges.
            Assert.Equal(new[] { "Adresa IP a imprimantei nu este corecta.", "Portul imprimantei nu este corect (1 - 65535).", "Portul web nu este corect (1 - 65535)." }, Program.SaveSettings().Errors);
            Program.LoadSettings();
            // The refused saves wrote nothing, so reloading brings back RS232 from the file Start
            // saved.
            Assert.Equal(ConnectionType.RS232, Program.Settings.FiscalPrinter.TipConexiune);

            Directory.CreateDirectory(Path.Combine(Folder, "NorsaRia.config.xml.d"));
            settings = Program.Settings;
            // applicationPath now points to a folder that doesn't exist, so writing the file fails
            // and Save reports it as one error.
            typeof(Program).GetField("applicationPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, Path.Combine(Folder, "missing"));
            Assert.StartsWith("Eroare salvare setari:", Assert.Single(settings.Save().Errors));
        }

        [Fact]
        public void LoadReadsTheFileAndMapsTextsToPrinterCodes()
        {
            Start(openPrinter: false);
            File.WriteAllText(Program.SettingsPath, "<Settings><FiscalPrinter><ComPort>COM3</ComPort><LungimeMaximaText>40</LungimeMaximaText></FiscalPrinter>"
                + "<CoteTva><Mapare><Text>TVA19</Text><Cod>1</Cod></Mapare></CoteTva>"
                + "<MetodePlata><Mapare><Text>Card bancar</Text><Cod>1</Cod></Mapare></MetodePlata></Settings>");
            Assert.True(Program.LoadSettings());
            Assert.Equal("COM3", Program.Settings.FiscalPrinter.ComPort);
            Assert.Equal(40, Program.Settings.GetMaxFreeFiscalTextLength());
            // Texts match after trimming and ignoring case; A isn't among the loaded mappings, so
            // it gives 0.
            Assert.Equal(1, Program.Settings.GetVatCode(" tva19 "));
            Assert.Equal(0, Program.Settings.GetVatCode("A"));
            Assert.Equal(1, Program.Settings.GetPayCode("CARD BANCAR"));
            Assert.Equal(0, Program.Settings.GetPayCode("Numerar"));

            File.WriteAllText(Program.SettingsPath, "<Settings><FiscalPrinter>");
            // The cut-off XML fails to load, and after the failed load the default mappings are in
            // place, so F and TICHETE_MASA still resolve.
            Assert.False(Program.LoadSettings());
            Assert.Equal(6, Program.Settings.GetVatCode("F"));
            Assert.Equal(3, Program.Settings.GetPayCode("TICHETE_MASA"));
            Assert.Contains("Eroare citire setari", File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "Log"))[0]));
        }

        [Fact]
        public void DeviceInfoReadsTheSerialAndAnEmptyPortIsACommunicationError()
        {
            Start();
            // Start's device query reads the serial into Program.FiscalSerial.
            Assert.Equal("DT000001", Program.FiscalSerial);

            Program.Settings.FiscalPrinter.ComPort = "";
            var status = GenericFiscalPrinter.GetFiscalPrinterInstance("DATECS", "", 115200).GetDeviceInfo(false);
            Assert.Equal(CommunicationErrorType.CommnuincationError, status.ErrorType);
            Assert.Equal("Eroare de comunicatie. Nu sa primit nici un raspuns de la imprimanta", status.Errors[0]);
            // The error's comments carry the port and speed used, here an empty port.
            Assert.Contains("Setari curente: Port=,BaudRate=115200", status.Comments);

            Program.Settings.FiscalPrinter.TipConexiune = ConnectionType.LAN;
            Program.Settings.FiscalPrinter.LanIP = "127.0.0.1";
            Program.Settings.FiscalPrinter.LanPort = "x";
            // The port argument stays empty in both calls; the result follows the LAN port in
            // Program.Settings, refused as x and answered at 4999.
            Assert.True(GenericFiscalPrinter.GetFiscalPrinterInstance("DATECS", "", 115200).GetStatus().HasError);
            Program.Settings.FiscalPrinter.LanPort = "4999";
            Assert.False(GenericFiscalPrinter.GetFiscalPrinterInstance("DATECS", "", 115200).GetStatus().HasError);
        }

        [Fact]
        public void StatusBitsAreSortedIntoErrorsWarningsAndStates()
        {
            var errors = new System.Collections.Generic.List<string>();
            var warnings = new System.Collections.Generic.List<string>();
            var comments = new System.Collections.Generic.List<string>();
            // This status fills all three lists and the call returns true; the second status makes
            // it return false.
            Assert.True(DatecsStatusMessage.GetError(new byte[] { 0x40, 0, 0x0B, 0, 0x08, 0 }, errors, warnings, comments));
            Assert.Equal(new[] { "Capac deschis.", "Lipsa hartie." }, errors);
            Assert.Equal(new[] { "Hartia este pe terminate.", "Memoria fiscala are loc pentru mai putin de 60 de rapoarte." }, warnings);
            Assert.Equal(new[] { "Bon fiscal deschis." }, comments);
            Assert.False(DatecsStatusMessage.GetError(new byte[] { 0x04, 0, 0x20, 0, 0, 0 }, errors, warnings, comments));
        }

        [Fact]
        public void RefusedLicenceShowsActivationFormWithTheSerial()
        {
            Start();
            // Not behind licence, so Show runs the licence check, which refuses and opens
            // ActivationForm with the printer's serial.
            var main = MainForm(behindLicence: false);
            main.BeginInvoke(new MethodInvoker(main.Show));
            var activation = Dialog<ActivationForm>(main);
            Assert.Equal("DT000001", activation.serialTextBox.Text);
            Assert.Equal("", activation.licenceTextBox.Text);
            Press(activation.cancelButton);
            Wait(() => main.IsDisposed);
        }

        [Fact]
        public void ActivationFormSavesTheCodeWhichIsRefusedAgainAndComesBack()
        {
            Start();
            var host = MainForm();
            ActivationForm form;
            var result = Modal(host, () => new ActivationForm(""), out form);
            Press(form.okButton);
            // An empty code is refused with a message box and the dialog stays open.
            Assert.Equal("Introduceti codul de licenta.", Answer(host));
            Ui(form, () => form.licenceTextBox.Text = "cod-gresit");
            Press(form.okButton);
            Assert.Equal(DialogResult.OK, result.Result);

            string error, code;
            // CheckLicence reads the saved code back: it is refused with no error text and
            // returned in code, so the form can show it again.
            Assert.False(Program.FiscalSerial.CheckLicence(out error, out code));
            Assert.Equal("", error);
            Assert.Equal("cod-gresit", code);
            Assert.Equal("cod-gresit", Ui(host, () => new ActivationForm(code).licenceTextBox.Text));
            Close(host);
        }
    }
}
