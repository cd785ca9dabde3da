using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace PribeVex
{
	/// <summary>
	/// Summary description for CAboutForm.
	/// </summary>
	public class CAboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelAboutTool;
		private System.Windows.Forms.Button buttonOkAbout;
		private System.Windows.Forms.Label labelAboutVersion;
		private System.Windows.Forms.Label labelAboutCopyright;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.LinkLabel linkLabelWebSite;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;

		public CAboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			//
			// Set application version number
			//
			this.labelAboutVersion.Text = ", Version " + Application.ProductVersion;

			//
			// Copyright
			//
			AssemblyCopyrightAttribute copyrightAttr = (AssemblyCopyrightAttribute)AssemblyCopyrightAttribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
			this.labelAboutCopyright.Text = copyrightAttr.Copyright;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAboutForm));
         this.labelAboutTool = new System.Windows.Forms.Label();
         this.buttonOkAbout = new System.Windows.Forms.Button();
         this.labelAboutVersion = new System.Windows.Forms.Label();
         this.labelAboutCopyright = new System.Windows.Forms.Label();
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         this.linkLabelWebSite = new System.Windows.Forms.LinkLabel();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
         this.SuspendLayout();
         // 
         // labelAboutTool
         // 
         resources.ApplyResources(this.labelAboutTool, "labelAboutTool");
         this.labelAboutTool.Name = "labelAboutTool";
         // 
         // buttonOkAbout
         // 
         resources.ApplyResources(this.buttonOkAbout, "buttonOkAbout");
         this.buttonOkAbout.Name = "buttonOkAbout";
         this.buttonOkAbout.UseVisualStyleBackColor = true;
         this.buttonOkAbout.Click += new System.EventHandler(this.buttonOkAbout_Click);
         // 
         // labelAboutVersion
         // 
         resources.ApplyResources(this.labelAboutVersion, "labelAboutVersion");
         this.labelAboutVersion.Name = "labelAboutVersion";
         // 
         // labelAboutCopyright
         // 
         resources.ApplyResources(this.labelAboutCopyright, "labelAboutCopyright");
         this.labelAboutCopyright.Name = "labelAboutCopyright";
         // 
         // pictureBox1
         // 
         resources.ApplyResources(this.pictureBox1, "pictureBox1");
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.TabStop = false;
         // 
         // linkLabelWebSite
         // 
         resources.ApplyResources(this.linkLabelWebSite, "linkLabelWebSite");
         this.linkLabelWebSite.Name = "linkLabelWebSite";
         this.linkLabelWebSite.TabStop = true;
         this.linkLabelWebSite.Click += new System.EventHandler(this.linkLabelWebSite_Click);
         // 
         // CAboutForm
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.linkLabelWebSite);
         this.Controls.Add(this.pictureBox1);
         this.Controls.Add(this.labelAboutVersion);
         this.Controls.Add(this.buttonOkAbout);
         this.Controls.Add(this.labelAboutCopyright);
         this.Controls.Add(this.labelAboutTool);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "CAboutForm";
         this.ShowIcon = false;
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
		
		}
		#endregion

		/// <summary>
		/// Setting DialogResult on a form shown with ShowDialog closes it and returns OK to the
		/// caller.
		/// </summary>
		private void buttonOkAbout_Click(object sender, System.EventArgs e)
		{
			//
			// close dialog
			//
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			
		}
		//
		// Load linked website
		//
		private void linkLabelWebSite_Click(object sender, EventArgs e)
		{
			// Any exception from Process.Start is swallowed, so a failure to open the link leaves
			// the dialog unchanged.
			try
			{
				Process.Start("http://vendor.example/bizdrive/");
			}
			catch (Exception)
			{
			}
		}

	}
}
