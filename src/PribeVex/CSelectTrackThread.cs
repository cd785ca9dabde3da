using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using PribeVex;


namespace PribeVex
{
	#region
	/// <summary>
	/// delegate
	/// </summary>
	delegate void DelegateCMainFormCursorChange(bool isNormal);
	delegate void DelegateChangeCheckAudioCDFormlabelRemainingtime(int time);
	delegate void DelegateChangeprogressBarCheckAudioCd(int pos);
	delegate void DelegateDisconnectDrive();
	delegate void DelegateDrawpictureBoxResult(Color color, Rectangle rectangle);
	delegate void DelegateInspectionThreadEnd(int result_num);
	delegate void DelegateNotifySearchDriveThreadEnd();
	delegate void DelegateRefreshpictureBoxResult(bool isRefreshPicture, bool isCopyTopictureBox);
	delegate void DelegatetextBoxCDCheckResult(string temp, Color color);
	delegate void DelegateClearcheckedListBoxSelectTrackItems();
	delegate void DelegateSetcheckBoxAllTrackEnable(bool value);
	delegate void DelegatecheckedListBoxSelectTrackItemsAdd(string items);
	delegate void DelegateSetcheckBoxAllTrack(bool value);
	delegate void DelegateSetbuttonStartCDCheck(bool value);
	delegate void DelegatecheckedListBoxSelectTrackSetItemChecked(int index, bool value);
	delegate void DelegateChangelabelTrackNo(int state, ushort track);
	delegate void DelegateChangeLabelTips(String tips);
	delegate void DelegateRefreshcheckedListBoxSelectTrack(int numberofTrack);
	#endregion
}


/// <summary>
/// Runs on a worker thread and changes the form only through Invoke.
/// </summary>
class CSelectTrackThread
{
	private CMainForm m_form;
	private CPribeVex p;
	private Assembly assembly;
	private ResourceManager rm;
	//
	// constructer
	//
	public CSelectTrackThread(CMainForm form)
	{
		m_form = form;
		// drive interface
		p = new CPribeVex(form.DriveAccess);
		assembly = Assembly.GetExecutingAssembly();
		rm = new ResourceManager("PribeVex.Language", assembly);

	}

	//
	// main loop of thread
	//
	public void RealTimeDetect()
	{
		ushort numberOfTrack;
		ushort i;

		DelegateSetbuttonStartCDCheck del3 = new DelegateSetbuttonStartCDCheck(m_form.SetbuttonStartCDCheck);
		DelegateChangeLabelTips delChangeLabelTips = new DelegateChangeLabelTips(m_form.ChangelabelTips);
		DelegatecheckedListBoxSelectTrackSetItemChecked delcheckedListBoxSelectTrackSetItemChecked = new DelegatecheckedListBoxSelectTrackSetItemChecked(m_form.checkedListBoxSelectTrackSetItemChecked);
		DelegatecheckedListBoxSelectTrackItemsAdd delcheckedListBoxSelectTrackItemsAdd = new DelegatecheckedListBoxSelectTrackItemsAdd(m_form.checkedListBoxSelectTrackItemsAdd);
		DelegateRefreshcheckedListBoxSelectTrack delRefreshcheckedListBoxSelectTrack = new DelegateRefreshcheckedListBoxSelectTrack(m_form.RefreshcheckedListBoxSelectTrack);
		DelegateSetcheckBoxAllTrack delcheckBoxAllTrackSetValue = new DelegateSetcheckBoxAllTrack(m_form.SetcheckBoxAllTrack);
		DelegateClearcheckedListBoxSelectTrackItems delClearcheckedListBoxSelectTrackItems = new DelegateClearcheckedListBoxSelectTrackItems(m_form.ClearcheckedListBoxSelectTrackItems);
		DelegateSetcheckBoxAllTrackEnable delcheckBoxAllTrackSetEnable = new DelegateSetcheckBoxAllTrackEnable(m_form.SetcheckBoxAllTrackEnable);

		// Repeats until a disc passes CheckAudioCdRom. The only other exit is a stop request, and
		// the wait loops poll without sleeping.
		for (; ; ) {
			// need to rotate the disc to get supported cdtext info
			if (p.GetMediaCode() == 0xffff) {
				// media is audio or mixed mode, and cdtext is not supported
				// so eject, and need to insert the audio disc that have cdtext.
				p.DiscEject();
				// This drive cannot use mixed mode(CD-DA and CD-ROM) or CD-DA disc. Please use a normal CD-ROM disc and use again.
				Object[] tips = { (String)rm.GetObject("CCheckAudioCDFormInsertDisc") };
				m_form.Invoke(delChangeLabelTips, tips);
			}

			// reset CD inspection
			p.SetCdInspection(0);
			// wait untill disc insert
			while (!p.isDiscExist()) {
				// stop by user
				if (m_form.StopRequested) {
					// reset CD inspection
					p.SetCdInspection(2);
					// Prevent(1) has not been applied yet, so returning here leaves the drive
					// unlocked. This also skips the final DisconnectDrive.
					return;
				}
			}

			Object[] tips2 = { (String)rm.GetObject("CCheckAudioCDFormReadingDiscInfo") };
			m_form.Invoke(delChangeLabelTips, tips2);
			// prevent drive open
			p.Prevent(1);

			// StopRequested is read once and passed as a value, so a stop requested during the
			// check is not seen by it.
			if (!p.CheckAudioCdRom(m_form.StopRequested)) {
				// prevent drive open
				p.Prevent(0);
				// eject drive
				p.DiscEject();
				// reset CD inspection
				p.SetCdInspection(2);
				Object[] tips3 = { (String)rm.GetObject("CCheckAudioCDFormNoAvailableDisc") };
				m_form.Invoke(delChangeLabelTips, tips3);
				// wait untill disc insert
				while (!p.isDiscExist()) {
					// stop by user
					if (m_form.StopRequested) {
						// The lock is already released and inspection reset in this branch.
						return;
					}
				}
			} else {
				// The drive stays locked by Prevent(1) until the list has been rebuilt.
				break;
			}
		}

		// Clear checkedListBoxSelectTrack's items 
		m_form.Invoke(delClearcheckedListBoxSelectTrackItems);
		
		// checkBoxAllTrack Enable
		Object[] isEnable = { true };
		m_form.Invoke(delcheckBoxAllTrackSetEnable, isEnable);

		// first time use
		if (m_form.getValueTrackNumber().Count == 0) {
			// refresh checkedListBoxSelectTrack
			Object[] numberOfTrack1 = { p.GetNumberOfTrack() };
			// No saved selection exists, so the list is rebuilt from the drive's own track count
			// and start is enabled.
			m_form.Invoke(delRefreshcheckedListBoxSelectTrack, numberOfTrack1);
			// set buttonStartCDCheck enable = true, 
			Object[] value1 = { true };
			m_form.Invoke(del3, value1);
		} else {
			// no first time use
			// get information from drive
			numberOfTrack = p.GetNumberOfTrack();
			
			// Only the track count is compared. A different disc with the same number of tracks
			// keeps the earlier selection.
			if (numberOfTrack != m_form.getLastDiscTrackCount()) {
				// refresh checkedListBoxSelectTrack
				Object[] numberOfTrack1 = { numberOfTrack };
				m_form.Invoke(delRefreshcheckedListBoxSelectTrack, numberOfTrack1);
				// set buttonStartCDCheck enable = true, 
				Object[] value1 = { true };
				m_form.Invoke(del3, value1);
			} else {

				List<byte> trackSelected = new List<byte>();

				// refresh checkedListBoxSelectTrack
				trackSelected = m_form.getValueTrackNumber();
				// register checkeditem
				for (i = 0; i < numberOfTrack; i++) {
					// Labels are 1-based: track index 0 shows as the resource prefix followed by
					// "1".
					Object[] items = { (String)rm.GetObject("CCheckAudioCDFormTrack") + (i + 1) };
					m_form.Invoke(delcheckedListBoxSelectTrackItemsAdd, items);
				}
				// set checkbox selectalltrack
				if (trackSelected.Count == numberOfTrack) {
					// The all-tracks box is checked only when every track is selected, for example
					// 12 of 12.
					Object[] op = { true };
					m_form.Invoke(delcheckBoxAllTrackSetValue, op);
				} else {
					Object[] op = { false };
					m_form.Invoke(delcheckBoxAllTrackSetValue, op);
				}

				// check
				foreach (byte index in trackSelected) {
					// Saved track numbers are 1-based and map to list index number-1, so track 3
					// checks item 2. Each number must lie in 1..numberOfTrack.
					Object[] op = { index - 1, true };
					m_form.Invoke(delcheckedListBoxSelectTrackSetItemChecked, op);
				}

				// set buttonStartCDCheck
				if (trackSelected.Count == 0) {
					// track is not selected, buttonStartCDCheck unavailable
					Object[] value = { false };
					// Start stays disabled until at least one track is selected.
					m_form.Invoke(del3, value);
				} else {
					// track is selected, buttonStartCDCheck available
					Object[] value = { true };
					m_form.Invoke(del3, value);
				}
			}
		}
		// save last time track count 
		m_form.setLastDiscTrackCount(p.GetNumberOfTrack());
		// not prevent drive open
		p.Prevent(0);
		// Clears the tip only after the list is ready.
		Object[] emptytips = {""};
		m_form.Invoke(delChangeLabelTips, emptytips);
		// disconnect drive, and release drive handle
		m_form.DisconnectDrive();

	}

}
