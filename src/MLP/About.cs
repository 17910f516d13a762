/*
 * A fixed-size dialog that cannot be maximized; it shows one credit label above an OK button whose
 * Click handler closes the form.
 */
using System.Windows.Forms;

namespace MLP
{
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblCredit;
		private System.Windows.Forms.Button cmdOK;

		public About()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblCredit = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCredit
			// 
			this.lblCredit.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCredit.Location = new System.Drawing.Point(8, 16);
			this.lblCredit.Name = "lblCredit";
			this.lblCredit.Size = new System.Drawing.Size(432, 16);
			this.lblCredit.TabIndex = 0;
			this.lblCredit.Text = "Music Logger Plus! by Lantemex - Version 2.0 (7th August 2005)";
			// 
			// cmdOK
			// 
			this.cmdOK.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdOK.Location = new System.Drawing.Point(176, 48);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(88, 23);
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(192)), ((System.Byte)(255)));
			this.ClientSize = new System.Drawing.Size(448, 80);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lblCredit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "About";
			this.Text = "About Music Logger Plus!";
			this.ResumeLayout(false);

		}
		#endregion

		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
