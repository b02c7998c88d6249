/*
 * Asks for a positive cash sum with at most two decimals and returns it through Sum after OK. The
 * text must pass a pattern check, a decimal parse and a greater-than-zero check, in that order.
 * The first check that fails shows an error and leaves the dialog open, and Sum keeps its earlier
 * value.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NorsaRia.GUI
{
    public partial class MoneyForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label sumLabel;
        internal System.Windows.Forms.TextBox sumTextBox;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// The checked sum, set on OK.
        /// </summary>
        public decimal Sum { get; private set; }

        public MoneyForm()
        {
            InitializeComponent();
            Text = Program.FormText;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The same checks as the ADD / SUBSTRACT line of a ticket file.
            var text = sumTextBox.Text;
            // Digits, an optional dot, then at most two digits: "12", "12." and "12.50" pass,
            // while "-5", "1,5", " 12" and "12.345" fail.
            Regex regex = new Regex(@"^\d+\.?\d{0,2}?$");
            if (!regex.IsMatch(text))
            {
                ShowError("Valoarea introdusa nu este in formatul corect.\r\nTrebuie sa contina maxim 2 zecimale.");
                return;
            }
            decimal sum;
            // After the pattern check, parsing can still fail on a very long run of digits that is
            // too large for decimal.
            if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out sum))
            {
                ShowError("Valoarea introdusa nu este in formatul corect");
                return;
            }
            // The pattern already excludes a minus sign, so only zero values such as "0" or "0.00"
            // reach this error.
            if (sum <= 0m)
            {
                ShowError("Valoarea introdusa trebuie sa fie un numar mai mare decat zero");
                return;
            }
            // Only this path sets Sum, so it holds a checked value only when ShowDialog returned
            // OK.
            Sum = sum;
            DialogResult = DialogResult.OK;
            Close();
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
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
            this.sumLabel = new System.Windows.Forms.Label();
            this.sumTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // sumLabel
            // 
            this.sumLabel.AutoSize = true;
            this.sumLabel.Location = new System.Drawing.Point(12, 15);
            this.sumLabel.Name = "sumLabel";
            this.sumLabel.Size = new System.Drawing.Size(30, 13);
            this.sumLabel.TabIndex = 0;
            this.sumLabel.Text = "Suma";
            // 
            // sumTextBox
            // 
            this.sumTextBox.Location = new System.Drawing.Point(60, 12);
            this.sumTextBox.Name = "sumTextBox";
            this.sumTextBox.Size = new System.Drawing.Size(170, 20);
            this.sumTextBox.TabIndex = 1;
            this.sumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(74, 44);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(155, 44);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Renunta";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // MoneyForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(242, 81);
            this.Controls.Add(this.sumLabel);
            this.Controls.Add(this.sumTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoneyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Numerar";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
