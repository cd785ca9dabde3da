/*
 * Runs a drive search off the UI thread. It switches the form's cursor through Invoke, rescans
 * drives, and connects to each listed drive in turn, recording the indexes that CPribeVex reports
 * as supported. It then notifies the form and restores the cursor.
 */
using System;
using System.Windows.Forms;
using PribeVex;


class CSearchDriveThread
{
	private CMainForm m_form;
	//
	// constructer
	//
	public CSearchDriveThread(CMainForm form)
	{
		//
		// parent
		//
		m_form = form;
	}
	//
	// main loop of thread
	//
	public void Run()
	{
		int driveIndex;
		string driveString;
		DelegateCMainFormCursorChange del = new DelegateCMainFormCursorChange(m_form.CMainFormCursorChange);
		// Invoke runs the cursor change on the form's thread; false is passed here and true at the
		// very end.
		m_form.Invoke(del, new Object[]{false});
		//
		// initialize
		//
		m_form.DriveIndexList.Clear();
		m_form.DriveAccess.Initialize();
		int result = m_form.DriveAccess.ASPISearch();

		CPribeVex sup = new CPribeVex(m_form.DriveAccess);
        DelegateNotifySearchDriveThreadEnd notifySearchDriveThreadEnd = new DelegateNotifySearchDriveThreadEnd(m_form.NotifySearchDriveThreadEnd);

		//
		// aspi or scsi found?
		//
		if (result != -1)
		{
			//
			// read all the drive letter in the list view
			//
			driveIndex = 0;
			driveString = m_form.DriveAccess.GetDriveString(driveIndex);
			// The scan ends at the first index for which GetDriveString returns null.
			while (driveString != null)
			{
				//
				// Check the drive letter
				//
				m_form.ConnectSpecifiedDrive(driveIndex);
				if (sup.isSupportedDrive())
                {
					m_form.DriveIndexList.Add(driveIndex);
                }
				// Each drive is disconnected before the next index, so every support check runs on
				// its own connection.
				m_form.DisconnectDrive();
				driveIndex++;
				driveString = m_form.DriveAccess.GetDriveString(driveIndex);
			}
		}
		// Sent even when ASPISearch returned -1, in which case DriveIndexList stays empty.
		m_form.Invoke(notifySearchDriveThreadEnd);
		m_form.Invoke(del, new Object[]{true});
	}
}
