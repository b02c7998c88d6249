/*
 * Collects a range and a target folder, then asks Program.FiscalPrinter to download data by Z
 * number or by date. The constructor's type picks which pair of controls is visible. Both pairs
 * sit at the same positions, so only one pair shows at a time. downloadButton_Click uses the
 * stored type to call the matching DownloadAnaf overload. Errors in the returned status are listed
 * in one message box; otherwise a completion message appears, and the dialog stays open for more
 * downloads.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using NorsaRia.Utils;

namespace NorsaRia.GUI
{
    public partial class AnafForm : Form
    {
        /// <summary>
        /// Kept so the click handler reads the same control pair the constructor made visible.
        /// </summary>
        private readonly int type;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label fromLabel;
        private System.Windows.Forms.Label toLabel;
        internal System.Windows.Forms.NumericUpDown zFromNumericUpDown;
        internal System.Windows.Forms.NumericUpDown zToNumericUpDown;
        internal System.Windows.Forms.DateTimePicker dateFromPicker;
        internal System.Windows.Forms.DateTimePicker dateToPicker;
        private System.Windows.Forms.Label folderLabel;
        internal System.Windows.Forms.TextBox folderTextBox;
        private System.Windows.Forms.Button folderButton;
        internal System.Windows.Forms.Button downloadButton;
        internal System.Windows.Forms.Button closeButton;

        /// <summary>
        /// type 1 downloads by Z numbers, type 0 by period.
        /// </summary>
        public AnafForm(int type)
        {
            InitializeComponent();
            Text = Program.FormText;
            this.type = type;
            // Any value other than 1 selects period mode, not only 0.
            var byZ = type == 1;
            zFromNumericUpDown.Visible = byZ;
            zToNumericUpDown.Visible = byZ;
            dateFromPicker.Visible = !byZ;
            dateToPicker.Visible = !byZ;
            fromLabel.Text = byZ ? "Z de la" : "De la";
            toLabel.Text = byZ ? "Z pana la" : "Pana la";
            // Both pickers start at today, so an untouched period request covers only the current
            // day.
            dateFromPicker.Value = DateTime.Today;
            dateToPicker.Value = DateTime.Today;
        }

        private void folderButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                // The browser starts at the typed path, and the text box is replaced only when the
                // browser returns OK.
                dialog.SelectedPath = folderTextBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    folderTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            // The folder is only trimmed here, so an empty text reaches DownloadAnaf as an empty
            // string.
            var folder = folderTextBox.Text.Trim();
            CommunicationStatus status;
            if (type == 1)
            {
                // The designer limits both boxes to whole numbers from 1 to 99999, so the int
                // casts keep the full value.
                status = Program.FiscalPrinter.DownloadAnaf(folder, (int)zFromNumericUpDown.Value, (int)zToNumericUpDown.Value);
            }
            else
            {
                // Each date is sent as day, month and two-digit year joined by dashes, for example
                // the 5th day of the 3rd month gives "05-03-" followed by the year's last two
                // digits; the format drops the time of day.
                status = Program.FiscalPrinter.DownloadAnaf(folder,
                                                            dateFromPicker.Value.ToString("dd-MM-yy", CultureInfo.InvariantCulture),
                                                            dateToPicker.Value.ToString("dd-MM-yy", CultureInfo.InvariantCulture));
            }
            if (status.HasError)
            {
                // Every error text in the status appears, one per line.
                MessageBox.Show(string.Join("\r\n", status.Errors), Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Descarcare finalizata.", Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.fromLabel = new System.Windows.Forms.Label();
            this.toLabel = new System.Windows.Forms.Label();
            this.zFromNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.zToNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.dateFromPicker = new System.Windows.Forms.DateTimePicker();
            this.dateToPicker = new System.Windows.Forms.DateTimePicker();
            this.folderLabel = new System.Windows.Forms.Label();
            this.folderTextBox = new System.Windows.Forms.TextBox();
            this.folderButton = new System.Windows.Forms.Button();
            this.downloadButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.zFromNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.zToNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // fromLabel
            // 
            this.fromLabel.AutoSize = true;
            this.fromLabel.Location = new System.Drawing.Point(12, 15);
            this.fromLabel.Name = "fromLabel";
            this.fromLabel.Size = new System.Drawing.Size(45, 13);
            this.fromLabel.TabIndex = 0;
            this.fromLabel.Text = "De la";
            // 
            // zFromNumericUpDown
            // 
            this.zFromNumericUpDown.Location = new System.Drawing.Point(80, 12);
            this.zFromNumericUpDown.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.zFromNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.zFromNumericUpDown.Name = "zFromNumericUpDown";
            this.zFromNumericUpDown.Size = new System.Drawing.Size(150, 20);
            this.zFromNumericUpDown.TabIndex = 1;
            this.zFromNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // dateFromPicker
            // 
            this.dateFromPicker.CustomFormat = "dd-MM-yyyy";
            this.dateFromPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateFromPicker.Location = new System.Drawing.Point(80, 12);
            this.dateFromPicker.Name = "dateFromPicker";
            this.dateFromPicker.Size = new System.Drawing.Size(150, 20);
            this.dateFromPicker.TabIndex = 2;
            // 
            // toLabel
            // 
            this.toLabel.AutoSize = true;
            this.toLabel.Location = new System.Drawing.Point(12, 44);
            this.toLabel.Name = "toLabel";
            this.toLabel.Size = new System.Drawing.Size(55, 13);
            this.toLabel.TabIndex = 3;
            this.toLabel.Text = "Pana la";
            // 
            // zToNumericUpDown
            // 
            this.zToNumericUpDown.Location = new System.Drawing.Point(80, 41);
            this.zToNumericUpDown.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.zToNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.zToNumericUpDown.Name = "zToNumericUpDown";
            this.zToNumericUpDown.Size = new System.Drawing.Size(150, 20);
            this.zToNumericUpDown.TabIndex = 4;
            this.zToNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // dateToPicker
            // 
            this.dateToPicker.CustomFormat = "dd-MM-yyyy";
            this.dateToPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateToPicker.Location = new System.Drawing.Point(80, 41);
            this.dateToPicker.Name = "dateToPicker";
            this.dateToPicker.Size = new System.Drawing.Size(150, 20);
            this.dateToPicker.TabIndex = 5;
            // 
            // folderLabel
            // 
            this.folderLabel.AutoSize = true;
            this.folderLabel.Location = new System.Drawing.Point(12, 73);
            this.folderLabel.Name = "folderLabel";
            this.folderLabel.Size = new System.Drawing.Size(44, 13);
            this.folderLabel.TabIndex = 6;
            this.folderLabel.Text = "Director";
            // 
            // folderTextBox
            // 
            this.folderTextBox.Location = new System.Drawing.Point(80, 70);
            this.folderTextBox.Name = "folderTextBox";
            this.folderTextBox.Size = new System.Drawing.Size(150, 20);
            this.folderTextBox.TabIndex = 7;
            // 
            // folderButton
            // 
            this.folderButton.Location = new System.Drawing.Point(236, 69);
            this.folderButton.Name = "folderButton";
            this.folderButton.Size = new System.Drawing.Size(28, 22);
            this.folderButton.TabIndex = 8;
            this.folderButton.Text = "...";
            this.folderButton.UseVisualStyleBackColor = true;
            this.folderButton.Click += new System.EventHandler(this.folderButton_Click);
            // 
            // downloadButton
            // 
            this.downloadButton.Location = new System.Drawing.Point(108, 104);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(75, 25);
            this.downloadButton.TabIndex = 9;
            this.downloadButton.Text = "Descarca";
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(189, 104);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 25);
            this.closeButton.TabIndex = 10;
            this.closeButton.Text = "Inchide";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // AnafForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(276, 141);
            this.Controls.Add(this.fromLabel);
            this.Controls.Add(this.zFromNumericUpDown);
            this.Controls.Add(this.dateFromPicker);
            this.Controls.Add(this.toLabel);
            this.Controls.Add(this.zToNumericUpDown);
            this.Controls.Add(this.dateToPicker);
            this.Controls.Add(this.folderLabel);
            this.Controls.Add(this.folderTextBox);
            this.Controls.Add(this.folderButton);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AnafForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ANAF";
            ((System.ComponentModel.ISupportInitialize)(this.zFromNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.zToNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
