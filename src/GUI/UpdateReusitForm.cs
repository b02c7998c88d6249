/*
 * A fixed-size dialog that shows the message given to its constructor with a single OK button.
 * That button is both the accept and the cancel button, so Enter, Escape and a click all close the
 * dialog the same way.
 */
using System;
using System.Windows.Forms;

namespace NorsaRia.GUI
{
    public partial class UpdateReusitForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Label messageLabel;
        internal System.Windows.Forms.Button okButton;

        public UpdateReusitForm(string message)
        {
            InitializeComponent();
            // Shown at start-up before Program.FormText is set, so the caption uses the product
            // name.
            Text = Application.ProductName;
            messageLabel.Text = message;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Escape also ends up here, because okButton is the CancelButton too, so the result is
            // OK however the dialog is dismissed.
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
            this.messageLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(310, 60);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "Actualizare reusita.";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(247, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // UpdateReusitForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(334, 117);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateReusitForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Actualizare";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
