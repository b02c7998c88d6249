/*
 * A settings dialog that copies Program.Settings into its controls when it is built and writes
 * them back when OK is pressed. The constructor fills the combo boxes before ShowSettings runs, so
 * the stored enum values can be matched and selected. okButton_Click parses both mapping grids
 * before anything is assigned, so a bad code changes no setting. After that it copies every
 * control into Program.Settings and calls Program.SaveSettings, and the dialog closes only if
 * validation passes. The logo button is enabled only when a fiscal printer instance exists, and
 * LoadLogo converts the chosen image and sends it to that printer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaRia.Utils;

namespace NorsaRia.GUI
{
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Disposed in Dispose only when non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox fiscalPrinterGroupBox;
        private System.Windows.Forms.Label tipConexiuneLabel;
        internal System.Windows.Forms.ComboBox tipConexiuneComboBox;
        private System.Windows.Forms.Label comPortLabel;
        internal System.Windows.Forms.TextBox comPortTextBox;
        private System.Windows.Forms.Label vitezaComLabel;
        internal System.Windows.Forms.TextBox vitezaComTextBox;
        private System.Windows.Forms.Label lanIPLabel;
        internal System.Windows.Forms.TextBox lanIPTextBox;
        private System.Windows.Forms.Label lanPortLabel;
        internal System.Windows.Forms.TextBox lanPortTextBox;
        private System.Windows.Forms.Label lungimeMaximaTextLabel;
        internal System.Windows.Forms.NumericUpDown lungimeMaximaTextNumericUpDown;
        internal System.Windows.Forms.Button loadLogoButton;
        private System.Windows.Forms.GroupBox generalGroupBox;
        private System.Windows.Forms.Label tipComunicatieLabel;
        internal System.Windows.Forms.ComboBox tipComunicatieComboBox;
        private System.Windows.Forms.Label directorCreareBonuriLabel;
        internal System.Windows.Forms.TextBox directorCreareBonuriTextBox;
        private System.Windows.Forms.Button directorCreareBonuriButton;
        private System.Windows.Forms.Label directorMutareBonuriLabel;
        internal System.Windows.Forms.TextBox directorMutareBonuriTextBox;
        private System.Windows.Forms.Button directorMutareBonuriButton;
        private System.Windows.Forms.Label extensieFisierLabel;
        internal System.Windows.Forms.TextBox extensieFisierTextBox;
        private System.Windows.Forms.Label tipFormatLabel;
        internal System.Windows.Forms.ComboBox tipFormatComboBox;
        private System.Windows.Forms.Label textNumarBonLabel;
        internal System.Windows.Forms.TextBox textNumarBonTextBox;
        private System.Windows.Forms.Label textOperatorLabel;
        internal System.Windows.Forms.TextBox textOperatorTextBox;
        private System.Windows.Forms.Label codOperatorLabel;
        internal System.Windows.Forms.NumericUpDown codOperatorNumericUpDown;
        private System.Windows.Forms.Label parolaOperatorLabel;
        internal System.Windows.Forms.NumericUpDown parolaOperatorNumericUpDown;
        private System.Windows.Forms.Label portWebLabel;
        internal System.Windows.Forms.TextBox portWebTextBox;
        private System.Windows.Forms.Label coteTvaLabel;
        internal System.Windows.Forms.DataGridView coteTvaGrid;
        private System.Windows.Forms.Label metodePlataLabel;
        internal System.Windows.Forms.DataGridView metodePlataGrid;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;

        public SettingsForm()
        {
            // Must run first, because every control field below is created here.
            InitializeComponent();
            Text = string.Format(CultureInfo.InvariantCulture, "Setari {0}", Program.FormText);
            // Items are added before ShowSettings so that its SelectedItem assignments find
            // matching entries; the boxed enums match by value.
            tipConexiuneComboBox.Items.AddRange(new object[] { ConnectionType.RS232, ConnectionType.LAN });
            tipComunicatieComboBox.Items.AddRange(new object[] { CommunicationType.Fisier, CommunicationType.FPrint, CommunicationType.Web });
            tipFormatComboBox.Items.AddRange(new object[] { FormatType.XML, FormatType.JSON });
            // LoadLogo dereferences Program.FiscalPrinter, so the button stays disabled when there
            // is no printer instance.
            loadLogoButton.Enabled = Program.FiscalPrinter != null;
            ShowSettings();
        }

        private void ShowSettings()
        {
            var fiscalPrinter = Program.Settings.FiscalPrinter;
            tipConexiuneComboBox.SelectedItem = fiscalPrinter.TipConexiune;
            comPortTextBox.Text = fiscalPrinter.ComPort;
            vitezaComTextBox.Text = fiscalPrinter.VitezaCom;
            lanIPTextBox.Text = fiscalPrinter.LanIP;
            lanPortTextBox.Text = fiscalPrinter.LanPort;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum (0
            // to 99999999 here), so a negative or larger stored value makes the constructor fail.
            lungimeMaximaTextNumericUpDown.Value = fiscalPrinter.LungimeMaximaText;

            var general = Program.Settings.GeneralSettings;
            // If the stored value is not among the items, nothing is selected, and okButton_Click
            // then keeps the old value.
            tipComunicatieComboBox.SelectedItem = general.TipComunicatie;
            directorCreareBonuriTextBox.Text = general.DirectorCreareBonuri;
            directorMutareBonuriTextBox.Text = general.DirectorMutareBonuri;
            extensieFisierTextBox.Text = general.ExtensieFisier;
            tipFormatComboBox.SelectedItem = general.TipFormat;
            textNumarBonTextBox.Text = general.TextNumarBon;
            textOperatorTextBox.Text = general.TextOperator;
            codOperatorNumericUpDown.Value = general.CodOperator;
            parolaOperatorNumericUpDown.Value = general.ParolaOperator;
            portWebTextBox.Text = general.PortWeb;

            FillGrid(coteTvaGrid, Program.Settings.CoteTva);
            FillGrid(metodePlataGrid, Program.Settings.MetodePlata);
        }

        private static void FillGrid(DataGridView grid, List<Mapare> list)
        {
            // Clearing first keeps repeated calls from duplicating rows; a null list leaves the
            // grid empty rather than failing.
            grid.Rows.Clear();
            if (list == null)
            {
                return;
            }
            foreach (var mapare in list)
            {
                // Cells go in Text, Cod order to match the column indexes that ReadGrid reads; the
                // code is written with the invariant culture, the same culture used to parse it
                // back, so -5 round-trips as "-5".
                grid.Rows.Add(mapare.Text, mapare.Cod.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Rebuilds a list from a grid, skipping the new-row and rows left fully empty. Returns null
        /// and sets error when a code is not an integer.
        /// </summary>
        private static List<Mapare> ReadGrid(DataGridView grid, string name, out string error)
        {
            error = null;
            var list = new List<Mapare>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // The trailing placeholder row that AllowUserToAddRows adds has no committed
                // values.
                if (row.IsNewRow)
                {
                    continue;
                }
                // The text is kept untrimmed and the code is trimmed, so a row of "Card" and " 3 "
                // yields Text "Card", Cod 3.
                var text = Convert.ToString(row.Cells[0].Value, CultureInfo.InvariantCulture) ?? string.Empty;
                var cod = (Convert.ToString(row.Cells[1].Value, CultureInfo.InvariantCulture) ?? string.Empty).Trim();
                // A row is skipped only when both cells are blank; "Card" with an empty code is
                // not skipped and fails the parse below.
                if (text.Length == 0 && cod.Length == 0)
                {
                    continue;
                }
                int value;
                // NumberStyles.Integer accepts a sign and surrounding whitespace; "12a" or a value
                // beyond the int range fails.
                if (!int.TryParse(cod, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    error = string.Format(CultureInfo.InvariantCulture, "{0}: codul pentru '{1}' trebuie sa fie un numar intreg.", name, text);
                    // Stops at the first bad row, so the rows already read are discarded and the
                    // message names only that row.
                    return null;
                }
                list.Add(new Mapare { Text = text, Cod = value });
            }
            return list;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Both grids are parsed before any message, so errors from both show in one box.
            var errors = new List<string>();
            string error;
            var coteTva = ReadGrid(coteTvaGrid, "Cote TVA", out error);
            if (error != null)
            {
                errors.Add(error);
            }
            // The out variable is reused; ReadGrid sets it to null on entry, so this check
            // reflects only the second grid.
            var metodePlata = ReadGrid(metodePlataGrid, "Metode plata", out error);
            if (error != null)
            {
                errors.Add(error);
            }
            if (errors.Count > 0)
            {
                MessageBox.Show(string.Join("\r\n", errors), Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returns before any assignment, so a grid error leaves every setting untouched.
                return;
            }

            var fiscalPrinter = Program.Settings.FiscalPrinter;
            // With no selection the previous connection type stays.
            if (tipConexiuneComboBox.SelectedItem != null)
            {
                fiscalPrinter.TipConexiune = (ConnectionType)tipConexiuneComboBox.SelectedItem;
            }
            // Path, port and address fields are trimmed, while the two text prefixes below are
            // stored as typed, spaces included.
            fiscalPrinter.ComPort = comPortTextBox.Text.Trim();
            fiscalPrinter.VitezaCom = vitezaComTextBox.Text.Trim();
            fiscalPrinter.LanIP = lanIPTextBox.Text.Trim();
            fiscalPrinter.LanPort = lanPortTextBox.Text.Trim();
            fiscalPrinter.LungimeMaximaText = (int)lungimeMaximaTextNumericUpDown.Value;

            var general = Program.Settings.GeneralSettings;
            if (tipComunicatieComboBox.SelectedItem != null)
            {
                general.TipComunicatie = (CommunicationType)tipComunicatieComboBox.SelectedItem;
            }
            general.DirectorCreareBonuri = directorCreareBonuriTextBox.Text.Trim();
            general.DirectorMutareBonuri = directorMutareBonuriTextBox.Text.Trim();
            general.ExtensieFisier = extensieFisierTextBox.Text.Trim();
            if (tipFormatComboBox.SelectedItem != null)
            {
                general.TipFormat = (FormatType)tipFormatComboBox.SelectedItem;
            }
            general.TextNumarBon = textNumarBonTextBox.Text;
            general.TextOperator = textOperatorTextBox.Text;
            // The decimal cast cannot overflow: DecimalPlaces defaults to 0 and the maximum of
            // 99999999 fits in int.
            general.CodOperator = (int)codOperatorNumericUpDown.Value;
            general.ParolaOperator = (int)parolaOperatorNumericUpDown.Value;
            general.PortWeb = portWebTextBox.Text.Trim();

            // Replaces both lists; a grid left with no rows gives an empty list, not null.
            Program.Settings.CoteTva = coteTva;
            Program.Settings.MetodePlata = metodePlata;

            // SaveSettings runs after every value has been assigned; on failure each error goes on
            // its own line and the dialog stays open for correction.
            var validation = Program.SaveSettings();
            if (!validation.IsValid)
            {
                MessageBox.Show(string.Join("\r\n", validation.Errors), Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only after a valid save, so the caller sees OK only when the settings were
            // saved.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Also runs on Esc, because InitializeComponent sets this button as the form's
            // CancelButton; no setting is written.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void loadLogoButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "Alegeti imaginea pentru logo";
                dialog.Filter = "Imagini (*.bmp;*.png;*.jpg;*.jpeg;*.gif)|*.bmp;*.png;*.jpg;*.jpeg;*.gif|Toate fisierele (*.*)|*.*";
                // A cancelled file dialog sends nothing to the printer.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                LoadLogo(dialog.FileName);
            }
        }

        /// <summary>
        /// Converts the image to 1 bpp, sends it as a base64 BMP to the fiscal printer and shows
        /// the result.
        /// </summary>
        internal void LoadLogo(string path)
        {
            // Assigned only inside the try; the catch returns, so status is always set when it is
            // checked below.
            CommunicationStatus status;
            try
            {
                string base64;
                // The Bitmap constructor throws for a missing or unreadable image, and the catch
                // below turns that into a message instead of a crash.
                using (var bitmap = new Bitmap(path))
                using (var logo = bitmap.BitmapTo1Bpp())
                {
                    // The base64 string is built inside the using blocks, so both bitmaps are
                    // disposed before the printer call.
                    base64 = Convert.ToBase64String(logo.ConvertBitmapToBytes());
                }
                // Exceptions thrown by the printer call are caught by the same handler.
                status = Program.FiscalPrinter.LoadLogo(base64);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Eroare la incarcarea logo-ului:\r\n" + ex.Message, Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A call that returns normally can still report printer errors, and these are listed
            // one per line.
            if (status.HasError)
            {
                MessageBox.Show(string.Join("\r\n", status.Errors), Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Logo incarcat cu succes.", Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void directorCreareBonuriButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(directorCreareBonuriTextBox);
        }

        private void directorMutareBonuriButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(directorMutareBonuriTextBox);
        }

        /// <summary>
        /// Shared by both folder buttons, and it writes the result back into the text box that was
        /// passed in.
        /// </summary>
        private void BrowseFolder(TextBox textBox)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current text; on cancel the text box keeps its value.
                dialog.SelectedPath = textBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBox.Text = dialog.SelectedPath;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only components is disposed here; the controls are released through base.Dispose
            // because they are in the form's Controls collection.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static void SetupLabel(Label label, string name, string text, int x, int y)
        {
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(x, y);
            label.Name = name;
            label.Text = text;
        }

        /// <summary>
        /// Column order Text then Cod fixes cell indexes 0 and 1, which FillGrid and ReadGrid rely
        /// on; AllowUserToAddRows creates the placeholder row that ReadGrid skips.
        /// </summary>
        private static void SetupGrid(DataGridView grid, string name, int x, int y)
        {
            var textColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            textColumn.Name = "Text";
            textColumn.HeaderText = "Text";
            textColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            var codColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            codColumn.Name = "Cod";
            codColumn.HeaderText = "Cod";
            codColumn.Width = 60;
            grid.AllowUserToAddRows = true;
            grid.AllowUserToDeleteRows = true;
            grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { textColumn, codColumn });
            grid.Location = new System.Drawing.Point(x, y);
            grid.Name = name;
            grid.RowHeadersWidth = 24;
            grid.Size = new System.Drawing.Size(300, 150);
        }

        /// <summary>
        /// Builds and places every control inside BeginInit and SuspendLayout blocks, and the grids
        /// and labels use the helpers above. It wires each button's click handler. The form title
        /// set here is replaced by the constructor right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.fiscalPrinterGroupBox = new System.Windows.Forms.GroupBox();
            this.tipConexiuneLabel = new System.Windows.Forms.Label();
            this.tipConexiuneComboBox = new System.Windows.Forms.ComboBox();
            this.comPortLabel = new System.Windows.Forms.Label();
            this.comPortTextBox = new System.Windows.Forms.TextBox();
            this.vitezaComLabel = new System.Windows.Forms.Label();
            this.vitezaComTextBox = new System.Windows.Forms.TextBox();
            this.lanIPLabel = new System.Windows.Forms.Label();
            this.lanIPTextBox = new System.Windows.Forms.TextBox();
            this.lanPortLabel = new System.Windows.Forms.Label();
            this.lanPortTextBox = new System.Windows.Forms.TextBox();
            this.lungimeMaximaTextLabel = new System.Windows.Forms.Label();
            this.lungimeMaximaTextNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.loadLogoButton = new System.Windows.Forms.Button();
            this.generalGroupBox = new System.Windows.Forms.GroupBox();
            this.tipComunicatieLabel = new System.Windows.Forms.Label();
            this.tipComunicatieComboBox = new System.Windows.Forms.ComboBox();
            this.directorCreareBonuriLabel = new System.Windows.Forms.Label();
            this.directorCreareBonuriTextBox = new System.Windows.Forms.TextBox();
            this.directorCreareBonuriButton = new System.Windows.Forms.Button();
            this.directorMutareBonuriLabel = new System.Windows.Forms.Label();
            this.directorMutareBonuriTextBox = new System.Windows.Forms.TextBox();
            this.directorMutareBonuriButton = new System.Windows.Forms.Button();
            this.extensieFisierLabel = new System.Windows.Forms.Label();
            this.extensieFisierTextBox = new System.Windows.Forms.TextBox();
            this.tipFormatLabel = new System.Windows.Forms.Label();
            this.tipFormatComboBox = new System.Windows.Forms.ComboBox();
            this.textNumarBonLabel = new System.Windows.Forms.Label();
            this.textNumarBonTextBox = new System.Windows.Forms.TextBox();
            this.textOperatorLabel = new System.Windows.Forms.Label();
            this.textOperatorTextBox = new System.Windows.Forms.TextBox();
            this.codOperatorLabel = new System.Windows.Forms.Label();
            this.codOperatorNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.parolaOperatorLabel = new System.Windows.Forms.Label();
            this.parolaOperatorNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.portWebLabel = new System.Windows.Forms.Label();
            this.portWebTextBox = new System.Windows.Forms.TextBox();
            this.coteTvaLabel = new System.Windows.Forms.Label();
            this.coteTvaGrid = new System.Windows.Forms.DataGridView();
            this.metodePlataLabel = new System.Windows.Forms.Label();
            this.metodePlataGrid = new System.Windows.Forms.DataGridView();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.coteTvaGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.metodePlataGrid)).BeginInit();
            this.fiscalPrinterGroupBox.SuspendLayout();
            this.generalGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // fiscalPrinterGroupBox
            // 
            SetupLabel(this.tipConexiuneLabel, "tipConexiuneLabel", "Tip conexiune", 10, 25);
            this.tipConexiuneComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tipConexiuneComboBox.Location = new System.Drawing.Point(140, 22);
            this.tipConexiuneComboBox.Name = "tipConexiuneComboBox";
            this.tipConexiuneComboBox.Size = new System.Drawing.Size(150, 21);
            this.tipConexiuneComboBox.TabIndex = 0;
            SetupLabel(this.comPortLabel, "comPortLabel", "Port COM", 10, 52);
            this.comPortTextBox.Location = new System.Drawing.Point(140, 49);
            this.comPortTextBox.Name = "comPortTextBox";
            this.comPortTextBox.Size = new System.Drawing.Size(150, 20);
            this.comPortTextBox.TabIndex = 1;
            SetupLabel(this.vitezaComLabel, "vitezaComLabel", "Viteza COM", 10, 79);
            this.vitezaComTextBox.Location = new System.Drawing.Point(140, 76);
            this.vitezaComTextBox.Name = "vitezaComTextBox";
            this.vitezaComTextBox.Size = new System.Drawing.Size(150, 20);
            this.vitezaComTextBox.TabIndex = 2;
            SetupLabel(this.lanIPLabel, "lanIPLabel", "IP LAN", 10, 106);
            this.lanIPTextBox.Location = new System.Drawing.Point(140, 103);
            this.lanIPTextBox.Name = "lanIPTextBox";
            this.lanIPTextBox.Size = new System.Drawing.Size(150, 20);
            this.lanIPTextBox.TabIndex = 3;
            SetupLabel(this.lanPortLabel, "lanPortLabel", "Port LAN", 10, 133);
            this.lanPortTextBox.Location = new System.Drawing.Point(140, 130);
            this.lanPortTextBox.Name = "lanPortTextBox";
            this.lanPortTextBox.Size = new System.Drawing.Size(150, 20);
            this.lanPortTextBox.TabIndex = 4;
            SetupLabel(this.lungimeMaximaTextLabel, "lungimeMaximaTextLabel", "Lungime maxima text", 10, 160);
            this.lungimeMaximaTextNumericUpDown.Location = new System.Drawing.Point(140, 157);
            this.lungimeMaximaTextNumericUpDown.Name = "lungimeMaximaTextNumericUpDown";
            this.lungimeMaximaTextNumericUpDown.Maximum = 99999999;
            this.lungimeMaximaTextNumericUpDown.Size = new System.Drawing.Size(150, 20);
            this.lungimeMaximaTextNumericUpDown.TabIndex = 5;
            this.fiscalPrinterGroupBox.Controls.Add(this.tipConexiuneLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.tipConexiuneComboBox);
            this.fiscalPrinterGroupBox.Controls.Add(this.comPortLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.comPortTextBox);
            this.fiscalPrinterGroupBox.Controls.Add(this.vitezaComLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.vitezaComTextBox);
            this.fiscalPrinterGroupBox.Controls.Add(this.lanIPLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.lanIPTextBox);
            this.fiscalPrinterGroupBox.Controls.Add(this.lanPortLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.lanPortTextBox);
            this.fiscalPrinterGroupBox.Controls.Add(this.lungimeMaximaTextLabel);
            this.fiscalPrinterGroupBox.Controls.Add(this.lungimeMaximaTextNumericUpDown);
            this.fiscalPrinterGroupBox.Location = new System.Drawing.Point(12, 12);
            this.fiscalPrinterGroupBox.Name = "fiscalPrinterGroupBox";
            this.fiscalPrinterGroupBox.Size = new System.Drawing.Size(300, 190);
            this.fiscalPrinterGroupBox.TabIndex = 0;
            this.fiscalPrinterGroupBox.TabStop = false;
            this.fiscalPrinterGroupBox.Text = "Casa de marcat";
            // 
            // loadLogoButton
            // 
            this.loadLogoButton.Location = new System.Drawing.Point(12, 212);
            this.loadLogoButton.Name = "loadLogoButton";
            this.loadLogoButton.Size = new System.Drawing.Size(120, 25);
            this.loadLogoButton.TabIndex = 1;
            this.loadLogoButton.Text = "Incarca logo";
            this.loadLogoButton.UseVisualStyleBackColor = true;
            this.loadLogoButton.Click += new System.EventHandler(this.loadLogoButton_Click);
            // 
            // generalGroupBox
            // 
            SetupLabel(this.tipComunicatieLabel, "tipComunicatieLabel", "Tip comunicatie", 10, 25);
            this.tipComunicatieComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tipComunicatieComboBox.Location = new System.Drawing.Point(140, 22);
            this.tipComunicatieComboBox.Name = "tipComunicatieComboBox";
            this.tipComunicatieComboBox.Size = new System.Drawing.Size(154, 21);
            this.tipComunicatieComboBox.TabIndex = 0;
            SetupLabel(this.directorCreareBonuriLabel, "directorCreareBonuriLabel", "Director creare bonuri", 10, 52);
            this.directorCreareBonuriTextBox.Location = new System.Drawing.Point(140, 49);
            this.directorCreareBonuriTextBox.Name = "directorCreareBonuriTextBox";
            this.directorCreareBonuriTextBox.Size = new System.Drawing.Size(122, 20);
            this.directorCreareBonuriTextBox.TabIndex = 1;
            this.directorCreareBonuriButton.Location = new System.Drawing.Point(266, 48);
            this.directorCreareBonuriButton.Name = "directorCreareBonuriButton";
            this.directorCreareBonuriButton.Size = new System.Drawing.Size(28, 22);
            this.directorCreareBonuriButton.TabIndex = 2;
            this.directorCreareBonuriButton.Text = "...";
            this.directorCreareBonuriButton.UseVisualStyleBackColor = true;
            this.directorCreareBonuriButton.Click += new System.EventHandler(this.directorCreareBonuriButton_Click);
            SetupLabel(this.directorMutareBonuriLabel, "directorMutareBonuriLabel", "Director mutare bonuri", 10, 79);
            this.directorMutareBonuriTextBox.Location = new System.Drawing.Point(140, 76);
            this.directorMutareBonuriTextBox.Name = "directorMutareBonuriTextBox";
            this.directorMutareBonuriTextBox.Size = new System.Drawing.Size(122, 20);
            this.directorMutareBonuriTextBox.TabIndex = 3;
            this.directorMutareBonuriButton.Location = new System.Drawing.Point(266, 75);
            this.directorMutareBonuriButton.Name = "directorMutareBonuriButton";
            this.directorMutareBonuriButton.Size = new System.Drawing.Size(28, 22);
            this.directorMutareBonuriButton.TabIndex = 4;
            this.directorMutareBonuriButton.Text = "...";
            this.directorMutareBonuriButton.UseVisualStyleBackColor = true;
            this.directorMutareBonuriButton.Click += new System.EventHandler(this.directorMutareBonuriButton_Click);
            SetupLabel(this.extensieFisierLabel, "extensieFisierLabel", "Extensie fisier", 10, 106);
            this.extensieFisierTextBox.Location = new System.Drawing.Point(140, 103);
            this.extensieFisierTextBox.Name = "extensieFisierTextBox";
            this.extensieFisierTextBox.Size = new System.Drawing.Size(154, 20);
            this.extensieFisierTextBox.TabIndex = 5;
            SetupLabel(this.tipFormatLabel, "tipFormatLabel", "Tip format", 10, 133);
            this.tipFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tipFormatComboBox.Location = new System.Drawing.Point(140, 130);
            this.tipFormatComboBox.Name = "tipFormatComboBox";
            this.tipFormatComboBox.Size = new System.Drawing.Size(154, 21);
            this.tipFormatComboBox.TabIndex = 6;
            SetupLabel(this.textNumarBonLabel, "textNumarBonLabel", "Text numar bon", 10, 160);
            this.textNumarBonTextBox.Location = new System.Drawing.Point(140, 157);
            this.textNumarBonTextBox.Name = "textNumarBonTextBox";
            this.textNumarBonTextBox.Size = new System.Drawing.Size(154, 20);
            this.textNumarBonTextBox.TabIndex = 7;
            SetupLabel(this.textOperatorLabel, "textOperatorLabel", "Text operator", 10, 187);
            this.textOperatorTextBox.Location = new System.Drawing.Point(140, 184);
            this.textOperatorTextBox.Name = "textOperatorTextBox";
            this.textOperatorTextBox.Size = new System.Drawing.Size(154, 20);
            this.textOperatorTextBox.TabIndex = 8;
            SetupLabel(this.codOperatorLabel, "codOperatorLabel", "Cod operator", 10, 214);
            this.codOperatorNumericUpDown.Location = new System.Drawing.Point(140, 211);
            this.codOperatorNumericUpDown.Name = "codOperatorNumericUpDown";
            this.codOperatorNumericUpDown.Maximum = 99999999;
            this.codOperatorNumericUpDown.Size = new System.Drawing.Size(154, 20);
            this.codOperatorNumericUpDown.TabIndex = 9;
            SetupLabel(this.parolaOperatorLabel, "parolaOperatorLabel", "Parola operator", 10, 241);
            this.parolaOperatorNumericUpDown.Location = new System.Drawing.Point(140, 238);
            this.parolaOperatorNumericUpDown.Name = "parolaOperatorNumericUpDown";
            this.parolaOperatorNumericUpDown.Maximum = 99999999;
            this.parolaOperatorNumericUpDown.Size = new System.Drawing.Size(154, 20);
            this.parolaOperatorNumericUpDown.TabIndex = 10;
            SetupLabel(this.portWebLabel, "portWebLabel", "Port web", 10, 268);
            this.portWebTextBox.Location = new System.Drawing.Point(140, 265);
            this.portWebTextBox.Name = "portWebTextBox";
            this.portWebTextBox.Size = new System.Drawing.Size(154, 20);
            this.portWebTextBox.TabIndex = 11;
            this.generalGroupBox.Controls.Add(this.tipComunicatieLabel);
            this.generalGroupBox.Controls.Add(this.tipComunicatieComboBox);
            this.generalGroupBox.Controls.Add(this.directorCreareBonuriLabel);
            this.generalGroupBox.Controls.Add(this.directorCreareBonuriTextBox);
            this.generalGroupBox.Controls.Add(this.directorCreareBonuriButton);
            this.generalGroupBox.Controls.Add(this.directorMutareBonuriLabel);
            this.generalGroupBox.Controls.Add(this.directorMutareBonuriTextBox);
            this.generalGroupBox.Controls.Add(this.directorMutareBonuriButton);
            this.generalGroupBox.Controls.Add(this.extensieFisierLabel);
            this.generalGroupBox.Controls.Add(this.extensieFisierTextBox);
            this.generalGroupBox.Controls.Add(this.tipFormatLabel);
            this.generalGroupBox.Controls.Add(this.tipFormatComboBox);
            this.generalGroupBox.Controls.Add(this.textNumarBonLabel);
            this.generalGroupBox.Controls.Add(this.textNumarBonTextBox);
            this.generalGroupBox.Controls.Add(this.textOperatorLabel);
            this.generalGroupBox.Controls.Add(this.textOperatorTextBox);
            this.generalGroupBox.Controls.Add(this.codOperatorLabel);
            this.generalGroupBox.Controls.Add(this.codOperatorNumericUpDown);
            this.generalGroupBox.Controls.Add(this.parolaOperatorLabel);
            this.generalGroupBox.Controls.Add(this.parolaOperatorNumericUpDown);
            this.generalGroupBox.Controls.Add(this.portWebLabel);
            this.generalGroupBox.Controls.Add(this.portWebTextBox);
            this.generalGroupBox.Location = new System.Drawing.Point(324, 12);
            this.generalGroupBox.Name = "generalGroupBox";
            this.generalGroupBox.Size = new System.Drawing.Size(304, 300);
            this.generalGroupBox.TabIndex = 2;
            this.generalGroupBox.TabStop = false;
            this.generalGroupBox.Text = "General";
            // 
            // coteTvaGrid
            // 
            SetupLabel(this.coteTvaLabel, "coteTvaLabel", "Cote TVA", 12, 320);
            SetupGrid(this.coteTvaGrid, "coteTvaGrid", 12, 336);
            this.coteTvaGrid.TabIndex = 3;
            // 
            // metodePlataGrid
            // 
            SetupLabel(this.metodePlataLabel, "metodePlataLabel", "Metode plata", 324, 320);
            SetupGrid(this.metodePlataGrid, "metodePlataGrid", 324, 336);
            this.metodePlataGrid.Size = new System.Drawing.Size(304, 150);
            this.metodePlataGrid.TabIndex = 4;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(472, 498);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(553, 498);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Renunta";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(640, 535);
            this.Controls.Add(this.fiscalPrinterGroupBox);
            this.Controls.Add(this.loadLogoButton);
            this.Controls.Add(this.generalGroupBox);
            this.Controls.Add(this.coteTvaLabel);
            this.Controls.Add(this.coteTvaGrid);
            this.Controls.Add(this.metodePlataLabel);
            this.Controls.Add(this.metodePlataGrid);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setari";
            ((System.ComponentModel.ISupportInitialize)(this.coteTvaGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.metodePlataGrid)).EndInit();
            this.fiscalPrinterGroupBox.ResumeLayout(false);
            this.fiscalPrinterGroupBox.PerformLayout();
            this.generalGroupBox.ResumeLayout(false);
            this.generalGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
