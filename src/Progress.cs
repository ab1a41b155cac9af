/*
 * A small always-on-top dialog with two labelled progress bars; the bars and labels are public so
 * the code that shows it can set them directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TORBEVIK
{
    /// <summary>
    /// Shown by LoadTree while it loads the publications (bar 1) and their chapters (bar 2).
    /// </summary>
    public class Progress : Form
    {
        private IContainer components = null;
        public ProgressBar progressBar1;
        public ProgressBar progressBar2;
        public Label label1;
        public Label label2;

        public Progress()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox off and a fixed dialog border leave the user no way to close or resize the
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new ProgressBar();
            this.progressBar2 = new ProgressBar();
            this.label1 = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(100, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Loading Document";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(12, 30);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(300, 20);
            this.progressBar1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 62);
            this.label2.Name = "label2";
            this.label2.Size = new Size(100, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Loading Chapter";
            // 
            // progressBar2
            // 
            this.progressBar2.Location = new Point(12, 80);
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new Size(300, 20);
            this.progressBar2.TabIndex = 3;
            // 
            // Progress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 114);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "Progress";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Loading Publications";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
