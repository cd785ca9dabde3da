/*
 * Shows progress while a disc is inspected and draws the disc picture as results arrive. Load
 * starts a worker thread running either CInspectionThread.Run or SelectTrackRun. The worker calls
 * back through delegates to set the remaining time, the progress bar, the end message and the
 * picture frames. Closing the dialog raises a stop flag and pumps messages until the worker ends.
 * Afterwards the drive is disconnected and, on success, the result form opens with the last
 * picture. CInspectionThread.DrawImage moves a laser point around the picture and widens the
 * enabled radius after each full turn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace PribeVex
{
    public class CCheckAudioCDForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBoxResult;
        private System.Windows.Forms.Label labelTrackNo;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelRemainingtime;
        private System.Windows.Forms.ProgressBar progressBarCheckAudioCd;

        private System.ComponentModel.IContainer components;
        private CMainForm m_form;
        private System.Drawing.Graphics g;
        private System.Drawing.Bitmap b_temp;
        
        /// <summary>
        /// Set only by a SUCCESS end result; FormClosed uses it to decide whether to open the
        /// result form.
        /// </summary>
        private bool m_isInspectionSuccessful;
        /// <summary>
        /// Read by the worker through StopRequested; EndInspection sets it.
        /// </summary>
        private bool m_stopThread;
        private System.Threading.Thread inspectionThread;
        /// <summary>
        /// Untouched copy of the designer image. Each new frame starts from a copy of it.
        /// </summary>
        private Bitmap pictureBoxBase;
        /// <summary>
        /// Back buffer that DrawpictureBoxResult paints into. It is null until
        /// RefreshpictureBoxResult is called with isRefreshPicture true.
        /// </summary>
        private Bitmap pictureBoxNow;
        private System.Reflection.Assembly assembly;
        private System.Resources.ResourceManager rm;


        public CCheckAudioCDForm(CMainForm form)
        {
            // If any step below throws, the finally block disposes the partly built form before
            // the exception propagates.
            bool isConstructed = false;
            try
            {

                m_form = form;
                InitializeComponent();
                System.Reflection.Assembly assemblytemp = System.Reflection.Assembly.GetExecutingAssembly();
                assembly = assemblytemp;
                System.Resources.ResourceManager rmtemp = new System.Resources.ResourceManager("PribeVex.Language", assemblytemp);
                rm = rmtemp;
                labelTrackNo.Text = (string)rmtemp.GetObject("CCheckAudioCDFormInsertDisc");
                buttonCancel.Text = (string)rm.GetObject("CCheckAudioCDFormCancel");
                labelRemainingtime.Text = "";
                // Copies the image so later frames can be rebuilt from a clean base even after the
                // displayed image is replaced and disposed.
                pictureBoxBase = new Bitmap(pictureBoxResult.Image);
                isConstructed = true;
            }
            finally
            {
                if (!isConstructed)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// time is in seconds. For example, 135 passes 2 minutes and 15 seconds as the two format
        /// arguments of the resource string.
        /// </summary>
        public void SetlabelRemainingtime(int time)
        {
            int minute = time / 60;

            labelRemainingtime.Text = string.Format((string)rm.GetObject("CCheckAudioCDFormRemainingTime"), minute, time - minute * 60);
        }

        /// <summary>
        /// ProgressBar.Value throws if pos lies outside the bar's Minimum..Maximum.
        /// </summary>
        public void SetprogressBarCheckAudioCd(int pos)
        {
            progressBarCheckAudioCd.Value = pos;
        }

        /// <summary>
        /// The worker reports its end state as an int. Codes that do not match SUCCESS or NO_DISC
        /// get the cancelled message.
        /// </summary>
        public void SetInspectionThreadEndResult(int result_num)
        {
            string labelTrackNoText;
            E_INSPEC_THREAD_RESULT iin_result = (E_INSPEC_THREAD_RESULT)result_num;

            switch (iin_result)
            {
                case E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_SUCCESS:
                    labelTrackNoText = (string)rm.GetObject("CCheckAudioCDFormFinished");
                    m_isInspectionSuccessful = true;
                    // The same button now just closes the dialog. Because the success flag is set,
                    // FormClosed then opens the result form.
                    buttonCancel.Text = "OK";
                    break;
                case E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_NO_DISC:
                    labelTrackNoText = (string)rm.GetObject("CCheckAudioCDFormNoAvailableDisc");
                    break;
                case E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_STOP_REQUESTED:
                default:
                    labelTrackNoText = (string)rm.GetObject("CCheckAudioCDFormCheckingCancel");
                    break;
            }
            
            labelTrackNo.Text = labelTrackNoText;
            labelRemainingtime.Text = " ";
            progressBarCheckAudioCd.Value = 100;
        }

        /// <summary>
        /// Paints one filled circle into the back buffer, not the shown image. The change becomes
        /// visible only when RefreshpictureBoxResult is called with isCopyTopictureBox true.
        /// </summary>
        public void DrawpictureBoxResult(System.Drawing.Color color,System.Drawing.Rectangle rectangle)
        {
            Brush brush = new SolidBrush(color);
            g = Graphics.FromImage(pictureBoxNow);
            g.FillEllipse(brush, rectangle);
            g.Dispose();
            brush.Dispose();
                        
        }

        /// <summary>
        /// Calling with true, false starts a clean frame. Calling with false, true shows the frame
        /// drawn so far. After a show, pictureBoxNow is the displayed bitmap, so further draws
        /// without a refresh paint straight onto it.
        /// </summary>
        public void RefreshpictureBoxResult(bool isRefreshPicture, bool isCopyTopictureBox)
        {
            if (isRefreshPicture)
            {
                pictureBoxNow = new Bitmap(pictureBoxBase);
            }
            if (isCopyTopictureBox)
            {
                // The frame shown until now is replaced by the new one and freed.
                Image shownPicture = pictureBoxResult.Image;
                pictureBoxResult.Image = pictureBoxNow;
                shownPicture.Dispose();
            }
        }

        public bool StopRequested
        {
            get
            {
                return m_stopThread;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCheckAudioCDForm));
            this.pictureBoxResult = new System.Windows.Forms.PictureBox();
            this.labelTrackNo = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelRemainingtime = new System.Windows.Forms.Label();
            this.progressBarCheckAudioCd = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxResult)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxResult
            // 
            this.pictureBoxResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureBoxResult, "pictureBoxResult");
            this.pictureBoxResult.Name = "pictureBoxResult";
            this.pictureBoxResult.TabStop = false;
            // 
            // labelTrackNo
            // 
            resources.ApplyResources(this.labelTrackNo, "labelTrackNo");
            this.labelTrackNo.Name = "labelTrackNo";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelRemainingtime
            // 
            resources.ApplyResources(this.labelRemainingtime, "labelRemainingtime");
            this.labelRemainingtime.Name = "labelRemainingtime";
            // 
            // progressBarCheckAudioCd
            // 
            resources.ApplyResources(this.progressBarCheckAudioCd, "progressBarCheckAudioCd");
            this.progressBarCheckAudioCd.Name = "progressBarCheckAudioCd";
            // 
            // CCheckAudioCDForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBarCheckAudioCd);
            this.Controls.Add(this.labelRemainingtime);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelTrackNo);
            this.Controls.Add(this.pictureBoxResult);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CCheckAudioCDForm";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CCheckAudioCDForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CCheckAudioCDForm_FormClosed);
            this.Load += new System.EventHandler(this.CCheckAudioCDForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void CCheckAudioCDForm_Load(object sender, System.EventArgs e)
        {
            // Both flags are reset on each load, so a reopened dialog does not inherit a stop
            // request or a success.
            m_isInspectionSuccessful = false;
            m_stopThread = false;

            CInspectionThread inspectionThreadParam = new CInspectionThread(m_form, this);
            // SelectTrackRun is used only when track mode is supported and at least one track is
            // chosen; otherwise the whole disc is run.
            if (m_form.IsSupportTrackMode() && (m_form.getValueTrackNumber().Count != 0))
            {
                inspectionThread = new Thread(new ThreadStart(inspectionThreadParam.SelectTrackRun));
            }
            else
            {
                inspectionThread = new Thread(new ThreadStart(inspectionThreadParam.Run));
            }
            inspectionThread.Start();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // Disabled so repeated clicks do nothing while Close waits for the worker in
            // EndInspection.
            buttonCancel.Enabled = false;
            this.Close();
        }


        private void EndInspection()
        {
            if (inspectionThread != null)
            {
                // Tells the worker to stop. The loop below then waits for it to finish.
                m_stopThread = true;
                if (inspectionThread.IsAlive)
                {
                    while (inspectionThread.IsAlive)
                    {
                        // Keeps handling messages while waiting. The worker updates this form
                        // through Invoke, which blocks until the UI thread runs the call, so a
                        // plain blocking wait here could leave both threads stuck.
                        Application.DoEvents();
                    }
                }
            }
        }

        private void CCheckAudioCDForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Runs only after FormClosing has waited for the worker, so the drive is disconnected
            // once no inspection is using it.
            DelegateDisconnectDrive DelegateDisconnectDrive1 = new DelegateDisconnectDrive(m_form.DisconnectDrive);
            m_form.Invoke(DelegateDisconnectDrive1);
            if (m_isInspectionSuccessful == true)
            {
                // Passes the currently displayed picture to the result form, which shows it as it
                // is.
                CCheckAudioCDResultForm form = new CCheckAudioCDResultForm(m_form, this.pictureBoxResult.Image);
                form.ShowDialog();
            }

        }

        private void CCheckAudioCDForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            EndInspection();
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

internal partial class CInspectionThread
{
    private PribeVex.CMainForm m_form;
    private PribeVex.CCheckAudioCDForm m_checkaudiocdform;
    private CPribeVex p;
    /// <summary>
    /// Shared by every instance because these fields are static. m_radius is the current disc
    /// radius that DrawImage reads on each pass.
    /// </summary>
    private static double m_highSpeedTimeCoef = 3.6;
    private static double m_radius;
    private static bool m_stopThread;
    private static uint m_measureUnit = 38;
    private System.Threading.Thread drawPoint;

    public CInspectionThread(PribeVex.CMainForm form, PribeVex.CCheckAudioCDForm checkaudiocdform)
    {
        m_form = form;
        m_checkaudiocdform = checkaudiocdform;
		// Gives this thread its own CPribeVex built on the main form's drive access.
		p = new CPribeVex(form.DriveAccess);
    }

    public void DrawImage()
    {
        double degree;
        double upDegree;
        PribeVex.DelegateDrawpictureBoxResult delegateDrawpictureBoxResult = new PribeVex.DelegateDrawpictureBoxResult(m_checkaudiocdform.DrawpictureBoxResult);
        PribeVex.DelegateRefreshpictureBoxResult delegateRefreshpictureBoxResult = new PribeVex.DelegateRefreshpictureBoxResult(m_checkaudiocdform.RefreshpictureBoxResult);

        // Disc radius 0 maps to about -0.61 in picture units, so at first no part of the disc is
        // enabled.
        CInspectionResult.GetInstance().SetEnableRadius(0.0D);

        degree = 0.0;
        while (m_stopThread == false)
        {
            CInspectionResult.GetInstance().SetLaserPoint(m_radius, degree);

            if (m_form.GetSpeed == E_SPEED.E_SPEED_HIGH)
            {
                upDegree = 6;
            }
            else
            {
                upDegree = 2;
            }
            // The step is scaled by 25 / radius so the point moves a similar distance per tick at
            // any radius. For example, high speed at radius 50 gives 6 / 50 * 25 = 3 degrees per
            // 10 ms tick.
            upDegree = (upDegree/m_radius)*25.0;
            degree = upDegree + degree;
            // On each full turn the angle restarts at 0, discarding any overshoot, and everything
            // up to the current radius becomes enabled.
            if (degree >= 360)
            {
                degree = 0;
                CInspectionResult.GetInstance().SetEnableRadius(m_radius);
            }
            CInspectionResult.GetInstance().CreateImage(m_checkaudiocdform, delegateDrawpictureBoxResult, delegateRefreshpictureBoxResult,true);
            System.Threading.Thread.Sleep(10);
        }

        // After the stop flag is set, one last frame is drawn with the whole disc enabled. The
        // false argument to CreateImage differs from the one used in the loop.
        CInspectionResult.GetInstance().ResetEnableRadius();
        CInspectionResult.GetInstance().CreateImage(m_checkaudiocdform, delegateDrawpictureBoxResult, delegateRefreshpictureBoxResult, false);
        System.Threading.Thread.Sleep(10);
    }
}
