/*
 * Holds the program's settings as an object tree that XmlSerializer reads and writes: how to reach
 * the fiscal printer, whether tickets arrive as files or over the web, and two text-to-code tables
 * for VAT groups and payment methods. Load is an instance method but hands back a new object
 * through its out parameter rather than filling itself. Save checks only the fields that the
 * chosen connection and communication types use, and writes nothing while any error is listed.
 * GetVatCode and GetPayCode turn a ticket's text into a printer code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NorsaRia.Utils
{
    public class FiscalPrinterSettings
    {
        /// <summary>
        /// These initializers are the defaults for any element the file lacks, because
        /// XmlSerializer builds each object with its parameterless constructor before setting the
        /// values it reads.
        /// </summary>
        public ConnectionType TipConexiune { get; set; } = ConnectionType.RS232;
        public string ComPort { get; set; } = string.Empty;
        /// <summary>
        /// Kept as text; Save accepts it only when it parses as a positive int, such as 115200 or
        /// 9600.
        /// </summary>
        public string VitezaCom { get; set; } = "115200";
        public string LanIP { get; set; } = string.Empty;
        public string LanPort { get; set; } = string.Empty;
        public int LungimeMaximaText { get; set; } = 64;
    }

    public class GeneralSettings
    {
        public CommunicationType TipComunicatie { get; set; } = CommunicationType.Fisier;
        public string DirectorCreareBonuri { get; set; } = string.Empty;
        public string DirectorMutareBonuri { get; set; } = string.Empty;
        public string ExtensieFisier { get; set; } = "txt";
        public FormatType TipFormat { get; set; } = FormatType.XML;
        public string TextNumarBon { get; set; } = "Numar bon: ";
        public string TextOperator { get; set; } = "Operator: ";
        public int CodOperator { get; set; } = 1;
        public int ParolaOperator { get; set; } = 1;
        public string PortWeb { get; set; } = "8080";
    }

    /// <summary>
    /// A text of a ticket file and the printer code it stands for.
    /// </summary>
    public class Mapare
    {
        public string Text { get; set; }
        public int Cod { get; set; }
    }

    public class Validation
    {
        public List<string> Errors { get; } = new List<string>();

        public bool IsValid
        {
            get { return Errors.Count == 0; }
        }
    }

    /// <summary>
    /// The settings file, Program.SettingsPath, read and written by XmlSerializer.
    /// </summary>
    public class Settings
    {
        public FiscalPrinterSettings FiscalPrinter { get; set; } = new FiscalPrinterSettings();
        public GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();
        public List<Mapare> CoteTva { get; set; } = new List<Mapare>();
        public List<Mapare> MetodePlata { get; set; } = new List<Mapare>();

        /// <summary>
        /// A missing or unreadable file is logged and gives the defaults: VAT texts A to F for the
        /// printer groups 1 to 6, and the payment names of Datecs.FiscalPaymentType.
        /// </summary>
        public bool Load(out Settings settings)
        {
            try
            {
                using (var stream = File.OpenRead(Program.SettingsPath))
                {
                    settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(typeof(Settings), "Eroare citire setari", ex);
                // Every failure lands here, a missing file included, and is logged; the out value
                // is still a usable object filled with defaults.
                settings = new Settings();
                for (var vat = 1; vat <= 6; vat++)
                {
                    // For example, vat 3 gives 'A' + 3 - 1, which is 'C', so the text C maps to
                    // printer group 3.
                    settings.CoteTva.Add(new Mapare { Text = ((char)('A' + vat - 1)).ToString(), Cod = vat });
                }
                foreach (Datecs.FiscalPaymentType payment in Enum.GetValues(typeof(Datecs.FiscalPaymentType)))
                {
                    // Each payment type's name becomes the text and its numeric value the code.
                    settings.MetodePlata.Add(new Mapare { Text = payment.ToString(), Cod = (int)payment });
                }
                return false;
            }
        }

        public Validation Save()
        {
            var validation = new Validation();
            // Only LAN selects the IP checks. Every other connection type is checked as serial,
            // and a blank COM port is ignored on LAN.
            if (FiscalPrinter.TipConexiune == ConnectionType.LAN)
            {
                // The ?? operator turns a null IP or port into an empty string before the
                // extension method sees it.
                if (!(FiscalPrinter.LanIP ?? string.Empty).ValidateIPv4())
                {
                    validation.Errors.Add("Adresa IP a imprimantei nu este corecta.");
                }
                if (!(FiscalPrinter.LanPort ?? string.Empty).ValidateLanPort())
                {
                    validation.Errors.Add("Portul imprimantei nu este corect (1 - 65535).");
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(FiscalPrinter.ComPort))
                {
                    validation.Errors.Add("Portul COM nu este completat.");
                }
                int speed;
                // A null, non-numeric, zero or negative speed adds the error; int.TryParse returns
                // false for null.
                if (!int.TryParse(FiscalPrinter.VitezaCom, out speed) || speed <= 0)
                {
                    validation.Errors.Add("Viteza COM nu este corecta.");
                }
            }
            // Web mode needs only a valid port; any other mode needs both ticket folders and the
            // file extension.
            if (GeneralSettings.TipComunicatie == CommunicationType.Web)
            {
                if (!(GeneralSettings.PortWeb ?? string.Empty).ValidateLanPort())
                {
                    validation.Errors.Add("Portul web nu este corect (1 - 65535).");
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(GeneralSettings.DirectorCreareBonuri))
                {
                    validation.Errors.Add("Directorul pentru creare bonuri nu este completat.");
                }
                if (string.IsNullOrWhiteSpace(GeneralSettings.DirectorMutareBonuri))
                {
                    validation.Errors.Add("Directorul pentru mutare bonuri nu este completat.");
                }
                if (string.IsNullOrWhiteSpace(GeneralSettings.ExtensieFisier))
                {
                    validation.Errors.Add("Extensia fisierelor nu este completata.");
                }
            }
            // Every check runs before this return, so the user sees all problems at once and the
            // file is left unchanged.
            if (!validation.IsValid)
            {
                return validation;
            }
            try
            {
                using (var stream = File.Create(Program.SettingsPath))
                {
                    new XmlSerializer(typeof(Settings)).Serialize(stream, this);
                }
            }
            catch (Exception ex)
            {
                // A write error is logged and added to the validation messages, so the caller
                // handles it like any other error.
                Program.Logger.WriteMessage(typeof(Settings), "Eroare salvare setari", ex);
                validation.Errors.Add(string.Format(CultureInfo.InvariantCulture, "Eroare salvare setari:\r\n{0}", ex.Message));
            }
            return validation;
        }

        public int GetVatCode(string text)
        {
            return GetCode(CoteTva, text);
        }

        public int GetPayCode(string text)
        {
            return GetCode(MetodePlata, text);
        }

        public int GetMaxFreeFiscalTextLength()
        {
            return FiscalPrinter.LungimeMaximaText;
        }

        private static int GetCode(List<Mapare> map, string text)
        {
            // Both sides are trimmed and compared without regard to case, with null treated as
            // empty. When texts repeat, the first entry wins; for example, ' c ' finds the entry
            // whose text is C. An unmatched text gives 0.
            var found = map.FirstOrDefault(m => string.Equals((m.Text ?? string.Empty).Trim(), (text ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            return found == null ? 0 : found.Cod;
        }
    }
}
