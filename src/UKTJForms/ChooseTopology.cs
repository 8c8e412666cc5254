/*
 * Dialog that lists topology names after a leading "Valitse.." placeholder and reports the pick
 * through chosenTopology or GetChosenTopology. The Closing handler records the pick on every
 * close, so callers need the dialog result to tell OK from Cancel.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace UKTJForms
{
	public class ChooseTopology : System.Windows.Forms.Form
	{
		public string chosenTopology;

		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Form1_Closing casts the selection to string, so every entry in topologies must be a
		/// string.
		/// </summary>
		public ChooseTopology(System.Collections.ArrayList topologies)
		{
			InitializeComponent();
			comboBox1.Items.Add("Valitse..");
			for (int i=0; i < topologies.Count; i++)
			{
				comboBox1.Items.Add(topologies[i]);
			}
			comboBox1.SelectedIndex = 0;
		}

		/// <summary>
		/// Kertoo valitun topologian
		/// </summary>
		public string GetChosenTopology()
		{
			return chosenTopology;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(120, 16);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(240, 21);
			this.comboBox1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Valitse topologia:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(184, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(280, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// Form1
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 104);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Form1";
			this.Text = "Valitse topologia";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.ResumeLayout(false);

		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Index 0 is the placeholder and -1 means nothing is selected; both give null. This
			// also runs on Cancel, so an item picked before cancelling is still stored.
			if (this.comboBox1.SelectedIndex < 1)
			{
				chosenTopology = null;
			} else
			{
				this.chosenTopology = (string) this.comboBox1.SelectedItem;
			}
		}
	}
}
