/*
 * Lets the user type a licence code next to the read-only fiscal serial, and on OK writes the
 * trimmed code to NorsaRia.lic in Program.ApplicationPath. The dialog closes with DialogResult.OK
 * only when the code is not empty and the file write succeeded; any failure shows an error and
 * leaves the dialog open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NorsaRia.GUI
{
    public partial class ActivationForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label serialLabel;
        internal System.Windows.Forms.TextBox serialTextBox;
        private System.Windows.Forms.Label licenceLabel;
        internal System.Windows.Forms.TextBox licenceTextBox;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;

        public ActivationForm(string licenceCode)
        {
            InitializeComponent();
            Text = string.Format(CultureInfo.InvariantCulture, "Activare {0}", Program.FormText);
            serialTextBox.Text = Program.FiscalSerial;
            // The passed code only fills the box at the start; OK saves whatever the box holds at
            // that moment.
            licenceTextBox.Text = licenceCode;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Input that is only whitespace trims to empty and is rejected here, so this method
            // never writes an empty code.
            var code = (licenceTextBox.Text ?? string.Empty).Trim();
            if (code.Length == 0)
            {
                MessageBox.Show("Introduceti codul de licenta.", Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                // Only stores the code; the licence is checked at the next start.
                File.WriteAllText(string.Format(CultureInfo.InvariantCulture, @"{0}\NorsaRia.lic", Program.ApplicationPath), code);
            }
            catch (Exception ex)
            {
                // The exception message is shown and the method returns without setting
                // DialogResult, so the user can correct the input and retry, or cancel.
                MessageBox.Show("Eroare scriere fisier licenta:\r\n" + ex.Message, Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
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
            this.serialLabel = new System.Windows.Forms.Label();
            this.serialTextBox = new System.Windows.Forms.TextBox();
            this.licenceLabel = new System.Windows.Forms.Label();
            this.licenceTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // serialLabel
            // 
            this.serialLabel.AutoSize = true;
            this.serialLabel.Location = new System.Drawing.Point(12, 15);
            this.serialLabel.Name = "serialLabel";
            this.serialLabel.Size = new System.Drawing.Size(67, 13);
            this.serialLabel.TabIndex = 0;
            this.serialLabel.Text = "Serie fiscala";
            // 
            // serialTextBox
            // 
            this.serialTextBox.Location = new System.Drawing.Point(100, 12);
            this.serialTextBox.Name = "serialTextBox";
            this.serialTextBox.ReadOnly = true;
            this.serialTextBox.Size = new System.Drawing.Size(260, 20);
            this.serialTextBox.TabIndex = 1;
            // 
            // licenceLabel
            // 
            this.licenceLabel.AutoSize = true;
            this.licenceLabel.Location = new System.Drawing.Point(12, 44);
            this.licenceLabel.Name = "licenceLabel";
            this.licenceLabel.Size = new System.Drawing.Size(78, 13);
            this.licenceLabel.TabIndex = 2;
            this.licenceLabel.Text = "Cod licenta";
            // 
            // licenceTextBox
            // 
            this.licenceTextBox.Location = new System.Drawing.Point(100, 41);
            this.licenceTextBox.Name = "licenceTextBox";
            this.licenceTextBox.Size = new System.Drawing.Size(260, 20);
            this.licenceTextBox.TabIndex = 3;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(204, 73);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(285, 73);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Renunta";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // ActivationForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(372, 110);
            this.Controls.Add(this.serialLabel);
            this.Controls.Add(this.serialTextBox);
            this.Controls.Add(this.licenceLabel);
            this.Controls.Add(this.licenceTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Activare";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
