/*
 * Runs the main window. On load a worker searches for drives, and NotifySearchDriveThreadEnd lists
 * the entries of m_driveIndexList in the combo box. Choosing a drive connects it and starts a
 * CSelectTrackThread worker with this form. The checked tracks are kept in m_trackNumber by the
 * ItemCheck handler, and the check reads them through getValueTrackNumber and the speed through
 * GetSpeed. Only one detection worker runs at a time: it is stopped before another starts, before
 * the check dialog opens and when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PribeVex
{
	/// <summary>
	/// Main window: the supported drives, the disc's tracks, the speed, and the start of a check.
	/// The search and the disc detection run on worker threads that change it through Invoke.
	/// </summary>
	public class CMainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox comboBoxDrive;
		private System.Windows.Forms.CheckedListBox checkedListBoxSelectTrack;
		private System.Windows.Forms.CheckBox checkBoxAllTrack;
		private System.Windows.Forms.RadioButton radioButtonNormalSpeed;
		private System.Windows.Forms.RadioButton radioButtonHighSpeed;
		private System.Windows.Forms.Button buttonStartCDCheck;
		private System.Windows.Forms.Button buttonAbout;
		private System.Windows.Forms.Label labelTips;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Created in CMainForm_Load, so it is null before that; FormClosing checks for this.
		/// </summary>
		private CDriveAccess m_driveAccess;
		/// <summary>
		/// Entry i belongs to combo item i, which is how a selection becomes a drive index.
		/// </summary>
		private List<int> m_driveIndexList = new List<int>();
		// Checked track numbers, 1-based and ascending; kept while the list is rebuilt.
		private List<byte> m_trackNumber = new List<byte>();
		private ushort m_lastDiscTrackCount;
		/// <summary>
		/// True only while StopSelectTrackThread waits for the detection worker to end; workers
		/// read it through StopRequested.
		/// </summary>
		private bool m_stopRequested;
		private Thread m_selectTrackThread;

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new CMainForm());
		}

		public CMainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMainForm));
         this.comboBoxDrive = new System.Windows.Forms.ComboBox();
         this.checkedListBoxSelectTrack = new System.Windows.Forms.CheckedListBox();
         this.checkBoxAllTrack = new System.Windows.Forms.CheckBox();
         this.radioButtonNormalSpeed = new System.Windows.Forms.RadioButton();
         this.radioButtonHighSpeed = new System.Windows.Forms.RadioButton();
         this.buttonStartCDCheck = new System.Windows.Forms.Button();
         this.buttonAbout = new System.Windows.Forms.Button();
         this.labelTips = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // comboBoxDrive
         // 
         this.comboBoxDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         resources.ApplyResources(this.comboBoxDrive, "comboBoxDrive");
         this.comboBoxDrive.Name = "comboBoxDrive";
         this.comboBoxDrive.SelectedIndexChanged += new System.EventHandler(this.comboBoxDrive_SelectedIndexChanged);
         // 
         // checkedListBoxSelectTrack
         // 
         this.checkedListBoxSelectTrack.CheckOnClick = true;
         resources.ApplyResources(this.checkedListBoxSelectTrack, "checkedListBoxSelectTrack");
         this.checkedListBoxSelectTrack.Name = "checkedListBoxSelectTrack";
         this.checkedListBoxSelectTrack.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxSelectTrack_ItemCheck);
         // 
         // checkBoxAllTrack
         // 
         resources.ApplyResources(this.checkBoxAllTrack, "checkBoxAllTrack");
         this.checkBoxAllTrack.Enabled = false;
         this.checkBoxAllTrack.Name = "checkBoxAllTrack";
         this.checkBoxAllTrack.UseVisualStyleBackColor = true;
         this.checkBoxAllTrack.Click += new System.EventHandler(this.checkBoxAllTrack_Click);
         // 
         // radioButtonNormalSpeed
         // 
         resources.ApplyResources(this.radioButtonNormalSpeed, "radioButtonNormalSpeed");
         this.radioButtonNormalSpeed.Checked = true;
         this.radioButtonNormalSpeed.Name = "radioButtonNormalSpeed";
         this.radioButtonNormalSpeed.TabStop = true;
         this.radioButtonNormalSpeed.UseVisualStyleBackColor = true;
         // 
         // radioButtonHighSpeed
         // 
         resources.ApplyResources(this.radioButtonHighSpeed, "radioButtonHighSpeed");
         this.radioButtonHighSpeed.Name = "radioButtonHighSpeed";
         this.radioButtonHighSpeed.UseVisualStyleBackColor = true;
         // 
         // buttonStartCDCheck
         // 
         resources.ApplyResources(this.buttonStartCDCheck, "buttonStartCDCheck");
         this.buttonStartCDCheck.Enabled = false;
         this.buttonStartCDCheck.Name = "buttonStartCDCheck";
         this.buttonStartCDCheck.UseVisualStyleBackColor = true;
         this.buttonStartCDCheck.Click += new System.EventHandler(this.buttonStartCDCheck_Click);
         // 
         // buttonAbout
         // 
         resources.ApplyResources(this.buttonAbout, "buttonAbout");
         this.buttonAbout.Name = "buttonAbout";
         this.buttonAbout.UseVisualStyleBackColor = true;
         this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
         // 
         // labelTips
         // 
         resources.ApplyResources(this.labelTips, "labelTips");
         this.labelTips.Name = "labelTips";
         // 
         // CMainForm
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.labelTips);
         this.Controls.Add(this.buttonAbout);
         this.Controls.Add(this.buttonStartCDCheck);
         this.Controls.Add(this.radioButtonHighSpeed);
         this.Controls.Add(this.radioButtonNormalSpeed);
         this.Controls.Add(this.checkBoxAllTrack);
         this.Controls.Add(this.checkedListBoxSelectTrack);
         this.Controls.Add(this.comboBoxDrive);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.MaximizeBox = false;
         this.Name = "CMainForm";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CMainForm_FormClosing);
         this.Load += new System.EventHandler(this.CMainForm_Load);
         this.ResumeLayout(false);
		
		}
		#endregion

		public CDriveAccess DriveAccess
		{
			get
			{
				return m_driveAccess;
			}
		}

		public List<int> DriveIndexList
		{
			get
			{
				return m_driveIndexList;
			}
		}

		public E_SPEED GetSpeed
		{
			get
			{
				return radioButtonHighSpeed.Checked ? E_SPEED.E_SPEED_HIGH : E_SPEED.E_SPEED_NORMAL;
			}
		}

		public bool StopRequested
		{
			get
			{
				return m_stopRequested;
			}
		}

		public void CMainFormCursorChange(bool isNormal)
		{
			this.Cursor = isNormal ? Cursors.Default : Cursors.WaitCursor;
		}

		/// <summary>
		/// Setting SelectedIndex to 0 raises SelectedIndexChanged, which connects the first drive
		/// and starts disc detection. With no drives, nothing is selected and no detection starts.
		/// </summary>
		public void NotifySearchDriveThreadEnd()
		{
			comboBoxDrive.Items.Clear();
			foreach (int index in m_driveIndexList)
			{
				comboBoxDrive.Items.Add(m_driveAccess.GetDriveString(index));
			}
			if (comboBoxDrive.Items.Count != 0)
			{
				comboBoxDrive.SelectedIndex = 0;
			}
		}

		public void ConnectSpecifiedDrive(int index)
		{
			m_driveAccess.ReleaseDrive();
			m_driveAccess.ChangeDrive(index);
		}

		public void DisconnectDrive()
		{
			m_driveAccess.ReleaseDrive();
		}

		public void ChangelabelTips(String tips)
		{
			labelTips.Text = tips;
		}

		public void SetbuttonStartCDCheck(bool value)
		{
			buttonStartCDCheck.Enabled = value;
		}

		public void SetcheckBoxAllTrack(bool value)
		{
			checkBoxAllTrack.Checked = value;
		}

		public void SetcheckBoxAllTrackEnable(bool value)
		{
			checkBoxAllTrack.Enabled = value;
		}

		public void ClearcheckedListBoxSelectTrackItems()
		{
			checkedListBoxSelectTrack.Items.Clear();
		}

		public void checkedListBoxSelectTrackItemsAdd(string items)
		{
			checkedListBoxSelectTrack.Items.Add(items);
		}

		public void checkedListBoxSelectTrackSetItemChecked(int index, bool value)
		{
			checkedListBoxSelectTrack.SetItemChecked(index, value);
		}

		/// <summary>
		/// Lists tracks 1 to numberofTrack, all of them checked.
		/// </summary>
		public void RefreshcheckedListBoxSelectTrack(int numberofTrack)
		{
			// m_trackNumber is emptied here and refilled by checkedListBoxSelectTrack_ItemCheck as
			// each SetItemChecked below checks an item. For 3 tracks it ends as 1, 2, 3.
			checkedListBoxSelectTrack.Items.Clear();
			m_trackNumber.Clear();
			System.Resources.ResourceManager rm = new System.Resources.ResourceManager("PribeVex.Language", typeof(CMainForm).Assembly);
			for (int i = 0; i < numberofTrack; i++)
			{
				checkedListBoxSelectTrack.Items.Add((string)rm.GetObject("CCheckAudioCDFormTrack") + (i + 1));
				checkedListBoxSelectTrack.SetItemChecked(i, true);
			}
			checkBoxAllTrack.Checked = true;
		}

		public List<byte> getValueTrackNumber()
		{
			return m_trackNumber;
		}

		public ushort getLastDiscTrackCount()
		{
			return m_lastDiscTrackCount;
		}

		public void setLastDiscTrackCount(ushort count)
		{
			m_lastDiscTrackCount = count;
		}

		/// <summary>
		/// Only the chosen tracks are checked while the all-tracks box is off.
		/// </summary>
		public bool IsSupportTrackMode()
		{
			return !checkBoxAllTrack.Checked;
		}

		private void CMainForm_Load(object sender, System.EventArgs e)
		{
			m_driveAccess = new CDriveAccess(true);
			CSearchDriveThread searchDrive = new CSearchDriveThread(this);
			// Runs the drive search on a worker, so the window can show while it works.
			new Thread(new ThreadStart(searchDrive.Run)).Start();
		}

		private void StopSelectTrackThread()
		{
			if (m_selectTrackThread != null)
			{
				m_stopRequested = true;
				// Waits by pumping messages rather than Join. The worker changes this form through
				// Invoke, which needs the UI thread free, and a blocking Join could wait on a
				// worker that waits on it.
				while (m_selectTrackThread.IsAlive)
				{
					Application.DoEvents();
				}
				// Lowered so the next worker does not start out stopped.
				m_stopRequested = false;
			}
		}

		/// <summary>
		/// Connects the chosen drive and waits on a worker thread for an audio disc in it.
		/// </summary>
		private void StartSelectTrackThread()
		{
			StopSelectTrackThread();
			// Needs a selected drive, because SelectedIndex -1 would index outside
			// m_driveIndexList.
			ConnectSpecifiedDrive(m_driveIndexList[comboBoxDrive.SelectedIndex]);
			CSelectTrackThread selectTrack = new CSelectTrackThread(this);
			m_selectTrackThread = new Thread(new ThreadStart(selectTrack.RealTimeDetect));
			m_selectTrackThread.Start();
		}

		private void comboBoxDrive_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			StartSelectTrackThread();
		}

		private void checkedListBoxSelectTrack_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Item i is track i + 1. ItemCheck fires before the state changes, so e.NewValue, not
			// CheckedItems, gives the new state.
			byte track = (byte)(e.Index + 1);
			if (e.NewValue == CheckState.Checked)
			{
				if (!m_trackNumber.Contains(track))
				{
					m_trackNumber.Add(track);
					// Kept ascending, so the check walks tracks in disc order and starts its
					// radius at the lowest.
					m_trackNumber.Sort();
				}
			}
			else
			{
				m_trackNumber.Remove(track);
			}
			// Start is enabled only with at least one track, and the all-tracks box follows
			// whether every item is checked. Setting Checked from code raises no Click, so this
			// does not loop back into checkBoxAllTrack_Click.
			buttonStartCDCheck.Enabled = (m_trackNumber.Count != 0);
			checkBoxAllTrack.Checked = (m_trackNumber.Count == checkedListBoxSelectTrack.Items.Count);
		}

		private void checkBoxAllTrack_Click(object sender, System.EventArgs e)
		{
			// Click fires after the box has toggled, so this is the new state. Each SetItemChecked
			// goes through ItemCheck, which updates m_trackNumber.
			bool isChecked = checkBoxAllTrack.Checked;
			for (int i = 0; i < checkedListBoxSelectTrack.Items.Count; i++)
			{
				checkedListBoxSelectTrack.SetItemChecked(i, isChecked);
			}
		}

		private void buttonStartCDCheck_Click(object sender, System.EventArgs e)
		{
			// Detection is stopped and the drive reconnected before the modal check, then
			// restarted once the dialog closes.
			StopSelectTrackThread();
			ConnectSpecifiedDrive(m_driveIndexList[comboBoxDrive.SelectedIndex]);
			new CCheckAudioCDForm(this).ShowDialog();
			StartSelectTrackThread();
		}

		private void buttonAbout_Click(object sender, System.EventArgs e)
		{
			new CAboutForm().ShowDialog();
		}

		private void CMainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The worker is stopped before the drive access is disposed, so it cannot use it
			// afterwards.
			StopSelectTrackThread();
			if (m_driveAccess != null)
			{
				m_driveAccess.Dispose();
			}
		}
	}
}
