using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace JigSawedME_2
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblAppCompanyName;
		private System.Windows.Forms.Label lblAppCopyright;
		private System.Windows.Forms.Label lblAppCurrentVersion;
		private System.Windows.Forms.Label lblCompanyName;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Label lblCurrentVersion;
		private System.Windows.Forms.LinkLabel lblWebsite;
		private System.Windows.Forms.Label lblProductName;
		private System.Windows.Forms.Button buttonClose;

		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			lblProductName.Text = Application.ProductName;
			lblAppCompanyName.Text = Application.CompanyName;
			lblAppCurrentVersion.Text = Application.ProductVersion;
			lblAppCopyright.Text = "2003 Pat Sample";      
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			Close();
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblCompanyName = new System.Windows.Forms.Label();
			this.lblProductName = new System.Windows.Forms.Label();
			this.lblAppCompanyName = new System.Windows.Forms.Label();
			this.lblCurrentVersion = new System.Windows.Forms.Label();
			this.lblAppCurrentVersion = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblAppCopyright = new System.Windows.Forms.Label();
			this.lblWebsite = new System.Windows.Forms.LinkLabel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCompanyName
			// 
			this.lblCompanyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCompanyName.Location = new System.Drawing.Point(8, 56);
			this.lblCompanyName.Name = "lblCompanyName";
			this.lblCompanyName.Size = new System.Drawing.Size(120, 23);
			this.lblCompanyName.TabIndex = 1;
			this.lblCompanyName.Text = "Company Name:";
			// 
			// lblProductName
			// 
			this.lblProductName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblProductName.Location = new System.Drawing.Point(16, 8);
			this.lblProductName.Name = "lblProductName";
			this.lblProductName.Size = new System.Drawing.Size(235, 34);
			this.lblProductName.TabIndex = 2;
			this.lblProductName.Text = "App.ProductName";
			this.lblProductName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAppCompanyName
			// 
			this.lblAppCompanyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAppCompanyName.Location = new System.Drawing.Point(128, 56);
			this.lblAppCompanyName.Name = "lblAppCompanyName";
			this.lblAppCompanyName.Size = new System.Drawing.Size(168, 23);
			this.lblAppCompanyName.TabIndex = 3;
			this.lblAppCompanyName.Text = "App.CompanyName";
			// 
			// lblCurrentVersion
			// 
			this.lblCurrentVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCurrentVersion.Location = new System.Drawing.Point(8, 88);
			this.lblCurrentVersion.Name = "lblCurrentVersion";
			this.lblCurrentVersion.Size = new System.Drawing.Size(104, 23);
			this.lblCurrentVersion.TabIndex = 4;
			this.lblCurrentVersion.Text = "Current Version:";
			// 
			// lblAppCurrentVersion
			// 
			this.lblAppCurrentVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAppCurrentVersion.Location = new System.Drawing.Point(128, 88);
			this.lblAppCurrentVersion.Name = "lblAppCurrentVersion";
			this.lblAppCurrentVersion.Size = new System.Drawing.Size(160, 23);
			this.lblAppCurrentVersion.TabIndex = 5;
			this.lblAppCurrentVersion.Text = "App.CurrentVersion";
			// 
			// lblCopyright
			// 
			this.lblCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCopyright.Location = new System.Drawing.Point(8, 120);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(100, 23);
			this.lblCopyright.TabIndex = 6;
			this.lblCopyright.Text = "Copyright:";
			// 
			// lblAppCopyright
			// 
			this.lblAppCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAppCopyright.Location = new System.Drawing.Point(128, 120);
			this.lblAppCopyright.Name = "lblAppCopyright";
			this.lblAppCopyright.Size = new System.Drawing.Size(160, 23);
			this.lblAppCopyright.TabIndex = 7;
			this.lblAppCopyright.Text = "App.Copyright";
			// 
			// lblWebsite
			// 
			this.lblWebsite.AutoSize = true;
			this.lblWebsite.Location = new System.Drawing.Point(50, 156);
			this.lblWebsite.Name = "lblWebsite";
			this.lblWebsite.Size = new System.Drawing.Size(143, 13);
			this.lblWebsite.TabIndex = 8;
			this.lblWebsite.TabStop = true;
			this.lblWebsite.Text = "http://www.puzzlesite.example";
			this.lblWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblWebsite_LinkClicked);
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new System.Drawing.Point(94, 184);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// AboutForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(263, 219);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.lblWebsite);
			this.Controls.Add(this.lblAppCopyright);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.lblAppCurrentVersion);
			this.Controls.Add(this.lblCurrentVersion);
			this.Controls.Add(this.lblAppCompanyName);
			this.Controls.Add(this.lblProductName);
			this.Controls.Add(this.lblCompanyName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About JigSawedME 2.5";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.AboutForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// The label's own Text is what gets handed to Process.Start, so editing that text changes
		/// what the link opens.
		/// </summary>
		private void lblWebsite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start (lblWebsite.Text);	
		}
	}
}
