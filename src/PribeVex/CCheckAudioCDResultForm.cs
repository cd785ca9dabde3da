/*
 * Shows the check result once an inspection succeeds. On Load it wraps SettextBoxCDCheckResultText
 * in a delegate, and the shared CInspectionResult writes the level, explanation and track list
 * through it. The form then displays the disc picture handed over by the progress dialog. Closing
 * it only closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;

namespace PribeVex
{
    public class CCheckAudioCDResultForm : System.Windows.Forms.Form
    {
        System.Windows.Forms.RichTextBox richTextBoxCDCheckResult;
        System.Windows.Forms.PictureBox pictureBoxCDCheckResult;
        System.Windows.Forms.Button buttonClose;

        private System.ComponentModel.Container components;
        private CMainForm m_form;
        private System.Drawing.Image m_image;

        public CCheckAudioCDResultForm(CMainForm form, System.Drawing.Image image)
        {
            bool isConstructed = false;
            try
            {
                InitializeComponent();
                m_form = form;
                // Stores the picture as given; the form itself makes no copy.
                m_image = image;
                isConstructed = true;
            }
            finally
            {
                if (!isConstructed)
                {
                    // Disposes the partly built form if InitializeComponent throws.
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Sets the selection colour first so the appended text takes that colour.
        /// </summary>
        public void SettextBoxCDCheckResultText(string temp, Color color)
        {
            richTextBoxCDCheckResult.SelectionColor = color;
            richTextBoxCDCheckResult.AppendText(temp);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCheckAudioCDResultForm));
            this.richTextBoxCDCheckResult = new System.Windows.Forms.RichTextBox();
            this.pictureBoxCDCheckResult = new System.Windows.Forms.PictureBox();
            this.buttonClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCDCheckResult)).BeginInit();
            this.SuspendLayout();
            // 
            // richTextBoxCDCheckResult
            // 
            resources.ApplyResources(this.richTextBoxCDCheckResult, "richTextBoxCDCheckResult");
            this.richTextBoxCDCheckResult.Name = "richTextBoxCDCheckResult";
            this.richTextBoxCDCheckResult.ReadOnly = true;
            // 
            // pictureBoxCDCheckResult
            // 
            this.pictureBoxCDCheckResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureBoxCDCheckResult, "pictureBoxCDCheckResult");
            this.pictureBoxCDCheckResult.Name = "pictureBoxCDCheckResult";
            this.pictureBoxCDCheckResult.TabStop = false;
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.button1_Click);
            // 
            // CCheckAudioCDResultForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.richTextBoxCDCheckResult);
            this.Controls.Add(this.pictureBoxCDCheckResult);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CCheckAudioCDResultForm";
            this.Load += new System.EventHandler(this.CCheckAudioCDResultForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCDCheckResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void CCheckAudioCDResultForm_Load(object sender, System.EventArgs e)
        {
            PribeVex.DelegatetextBoxCDCheckResult delegatetextBoxCDCheckResult = new PribeVex.DelegatetextBoxCDCheckResult(SettextBoxCDCheckResultText);
            // Must run after InitializeComponent has created the text box, which is why it is
            // called from Load.
            CInspectionResult.GetInstance().GetResultText(this, delegatetextBoxCDCheckResult, m_form);
            pictureBoxCDCheckResult.Image = m_image;
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(System.Boolean A_0)
        {
            if ((A_0 != false))
            {
                try
                {
                    if (((components != null)))
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        
    }
}
