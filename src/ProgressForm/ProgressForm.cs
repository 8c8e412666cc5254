/*
 * Small fixed tool window showing a caption, a progress bar and a percentage label during a long
 * operation. Increment advances the bar, recomputes the label through UpdateProgress and calls
 * Refresh so the window repaints at once. The range starts at 0 to 100 and can be changed with
 * SetMinMax.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ProgressForm
{
    /// <summary>
    /// Summary description for ProgressForm.
    /// </summary>
    internal sealed class ProgressForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar progbar;
        private System.Windows.Forms.Label lblCompleted;
        private System.Windows.Forms.Label lblValue;
        private System.ComponentModel.Container components = null;

        public ProgressForm()
        {
            InitForm();
            progbar.Minimum = 0;
            progbar.Maximum = 100;
            progbar.Step = 1;				
        }

        public void Increment(int value)
        {
            // ProgressBar.Increment clamps the value to the range, so calls past the maximum leave
            // the bar full.
            progbar.Increment(value);
            UpdateProgress();
            this.Refresh();
        }

        public void SetProgressText(string text)
        {
            lblValue.Text = text;
            this.Refresh();
        }

        /// <summary>
        /// Neither the value nor the label changes here; the percentage is updated on the next
        /// Increment.
        /// </summary>
        public void SetMinMax(int min, int max)
        {
            progbar.Minimum = min;
            progbar.Maximum = max;
        }
		
        private void UpdateProgress()
        {
            int min = progbar.Minimum;
            // The percentage is relative to the range: min 0, max 200 and value 50 give 25, shown
            // as "25%". When min equals max, the division is 0 by 0.0 and yields NaN.
            double percent = ((progbar.Value - min) / (double)(progbar.Maximum - min)) * 100;
            double realPercent = Math.Round(percent);
            lblCompleted.Text = realPercent.ToString()+"%";
        }
        
        /// <summary>
        /// Initialize the size, control layout and stuff of the form
        /// </summary>
        private void InitForm()
        {
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            this.components = new System.ComponentModel.Container();
            this.lblCompleted = new System.Windows.Forms.Label();
            this.lblValue = new System.Windows.Forms.Label();
            this.progbar = new System.Windows.Forms.ProgressBar();

            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Size = new System.Drawing.Size(270, 100);
            this.Text = "UKTJ";
 
            this.progbar.BackColor = SystemColors.Control;
            this.progbar.Location = new System.Drawing.Point(24, 30);
            this.progbar.Size = new System.Drawing.Size(192, 16);
            this.progbar.TabIndex = 0;
            this.progbar.Text = "progbar";	            
            this.progbar.Step = 1;
 
            this.lblValue.Location = new System.Drawing.Point(26, 10);
            this.lblValue.Size = new System.Drawing.Size(230, 16);
            this.lblValue.TabIndex = 4;
            this.lblValue.TabStop = false;
            this.lblValue.Text = "";
 
            this.lblCompleted.Location = new System.Drawing.Point(218, 32);
            this.lblCompleted.Size = new System.Drawing.Size(56, 16);
            this.lblCompleted.TabIndex = 2;
            this.lblCompleted.TabStop = false;
            this.lblCompleted.Text = "";

            this.Controls.Add(this.lblCompleted);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.progbar);            
        }
    }
}
