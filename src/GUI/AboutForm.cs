/*
 * Shows a fixed-size dialog with the program text and the fiscal serial. OK is both the accept and
 * the cancel button, so Enter, Escape and a click all close it.
 */
using System;
using System.Windows.Forms;

namespace NorsaRia.GUI
{
    public partial class AboutForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Label productLabel;
        internal System.Windows.Forms.Label serialLabel;
        internal System.Windows.Forms.Button okButton;

        public AboutForm()
        {
            InitializeComponent();
            // These lines run after InitializeComponent, so they replace the designer texts and
            // the design-time strings never show.
            Text = Program.FormText;
            productLabel.Text = Program.FormText;
            serialLabel.Text = "Serie fiscala: " + Program.FiscalSerial;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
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
            this.productLabel = new System.Windows.Forms.Label();
            this.serialLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // productLabel
            // 
            this.productLabel.Location = new System.Drawing.Point(12, 15);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new System.Drawing.Size(268, 20);
            this.productLabel.TabIndex = 0;
            this.productLabel.Text = "NorsaRia";
            // 
            // serialLabel
            // 
            this.serialLabel.Location = new System.Drawing.Point(12, 40);
            this.serialLabel.Name = "serialLabel";
            this.serialLabel.Size = new System.Drawing.Size(268, 20);
            this.serialLabel.TabIndex = 1;
            this.serialLabel.Text = "Serie fiscala:";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(205, 70);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(292, 107);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.serialLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Despre";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
