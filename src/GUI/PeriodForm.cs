/*
 * Asks for a date range and, optionally, a short or detailed report type, and returns them in
 * dateFrom, dateTo and ReportType after OK. The constructor flag can hide the report-type box and
 * shrink the dialog. OK compares the dates without their time and refuses an end day before the
 * start day.
 */
using System;
using System.Windows.Forms;

namespace NorsaRia.GUI
{
    public partial class PeriodForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label dateFromLabel;
        internal System.Windows.Forms.DateTimePicker dateFromPicker;
        private System.Windows.Forms.Label dateToLabel;
        internal System.Windows.Forms.DateTimePicker dateToPicker;
        private System.Windows.Forms.GroupBox reportTypeGroupBox;
        internal System.Windows.Forms.RadioButton scurtRadioButton;
        internal System.Windows.Forms.RadioButton detaliatRadioButton;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// These fields are filled only on OK, with the date part of each picker; after Cancel they
        /// keep their previous values.
        /// </summary>
        public DateTime dateFrom;
        public DateTime dateTo;

        /// <summary>
        /// 0 = Scurt, 1 = Detaliat. Set on OK.
        /// </summary>
        public int ReportType { get; private set; }

        public PeriodForm(bool showReportType)
        {
            InitializeComponent();
            Text = Program.FormText;
            dateFromPicker.Value = DateTime.Today;
            dateToPicker.Value = DateTime.Today;
            if (!showReportType)
            {
                // Without the report type the buttons move up into its place.
                reportTypeGroupBox.Visible = false;
                okButton.Top = reportTypeGroupBox.Top;
                cancelButton.Top = reportTypeGroupBox.Top;
                // The height follows the moved buttons: at default scaling the group box top is 72
                // and the buttons are 25 tall, so the client height becomes 72 + 25 + 12 = 109
                // instead of 169.
                ClientSize = new System.Drawing.Size(ClientSize.Width, okButton.Bottom + 12);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Using .Date drops the time of day, so the same day in both pickers passes and only
            // an end day earlier than the start is rejected.
            var from = dateFromPicker.Value.Date;
            var to = dateToPicker.Value.Date;
            if (to < from)
            {
                MessageBox.Show("Data de sfarsit trebuie sa fie dupa data de inceput.", Program.FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            dateFrom = from;
            dateTo = to;
            // When the group box is hidden, its radio buttons keep the designer state with Scurt
            // checked, so ReportType comes out as 0.
            ReportType = detaliatRadioButton.Checked ? 1 : 0;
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
            this.dateFromLabel = new System.Windows.Forms.Label();
            this.dateFromPicker = new System.Windows.Forms.DateTimePicker();
            this.dateToLabel = new System.Windows.Forms.Label();
            this.dateToPicker = new System.Windows.Forms.DateTimePicker();
            this.reportTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.scurtRadioButton = new System.Windows.Forms.RadioButton();
            this.detaliatRadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.reportTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateFromLabel
            // 
            this.dateFromLabel.AutoSize = true;
            this.dateFromLabel.Location = new System.Drawing.Point(12, 15);
            this.dateFromLabel.Name = "dateFromLabel";
            this.dateFromLabel.Size = new System.Drawing.Size(35, 13);
            this.dateFromLabel.TabIndex = 0;
            this.dateFromLabel.Text = "De la";
            // 
            // dateFromPicker
            // 
            this.dateFromPicker.CustomFormat = "dd-MM-yyyy";
            this.dateFromPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateFromPicker.Location = new System.Drawing.Point(80, 12);
            this.dateFromPicker.Name = "dateFromPicker";
            this.dateFromPicker.Size = new System.Drawing.Size(150, 20);
            this.dateFromPicker.TabIndex = 1;
            // 
            // dateToLabel
            // 
            this.dateToLabel.AutoSize = true;
            this.dateToLabel.Location = new System.Drawing.Point(12, 44);
            this.dateToLabel.Name = "dateToLabel";
            this.dateToLabel.Size = new System.Drawing.Size(45, 13);
            this.dateToLabel.TabIndex = 2;
            this.dateToLabel.Text = "Pana la";
            // 
            // dateToPicker
            // 
            this.dateToPicker.CustomFormat = "dd-MM-yyyy";
            this.dateToPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateToPicker.Location = new System.Drawing.Point(80, 41);
            this.dateToPicker.Name = "dateToPicker";
            this.dateToPicker.Size = new System.Drawing.Size(150, 20);
            this.dateToPicker.TabIndex = 3;
            // 
            // reportTypeGroupBox
            // 
            this.reportTypeGroupBox.Controls.Add(this.scurtRadioButton);
            this.reportTypeGroupBox.Controls.Add(this.detaliatRadioButton);
            this.reportTypeGroupBox.Location = new System.Drawing.Point(12, 72);
            this.reportTypeGroupBox.Name = "reportTypeGroupBox";
            this.reportTypeGroupBox.Size = new System.Drawing.Size(218, 48);
            this.reportTypeGroupBox.TabIndex = 4;
            this.reportTypeGroupBox.TabStop = false;
            this.reportTypeGroupBox.Text = "Tip raport";
            // 
            // scurtRadioButton
            // 
            this.scurtRadioButton.AutoSize = true;
            this.scurtRadioButton.Checked = true;
            this.scurtRadioButton.Location = new System.Drawing.Point(10, 20);
            this.scurtRadioButton.Name = "scurtRadioButton";
            this.scurtRadioButton.Size = new System.Drawing.Size(51, 17);
            this.scurtRadioButton.TabIndex = 0;
            this.scurtRadioButton.TabStop = true;
            this.scurtRadioButton.Text = "Scurt";
            this.scurtRadioButton.UseVisualStyleBackColor = true;
            // 
            // detaliatRadioButton
            // 
            this.detaliatRadioButton.AutoSize = true;
            this.detaliatRadioButton.Location = new System.Drawing.Point(110, 20);
            this.detaliatRadioButton.Name = "detaliatRadioButton";
            this.detaliatRadioButton.Size = new System.Drawing.Size(63, 17);
            this.detaliatRadioButton.TabIndex = 1;
            this.detaliatRadioButton.Text = "Detaliat";
            this.detaliatRadioButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(74, 132);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(155, 132);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Renunta";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // PeriodForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(242, 169);
            this.Controls.Add(this.dateFromLabel);
            this.Controls.Add(this.dateFromPicker);
            this.Controls.Add(this.dateToLabel);
            this.Controls.Add(this.dateToPicker);
            this.Controls.Add(this.reportTypeGroupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::NorsaRia.Properties.Resources.ICON;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PeriodForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Perioada";
            this.reportTypeGroupBox.ResumeLayout(false);
            this.reportTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
