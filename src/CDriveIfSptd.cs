/*
 * Talks to optical drives through the Windows SCSI pass-through interface. ASPISearch walks drive
 * letters A to Z. For each CD-ROM drive it fills m_pDriveInfo, opens the drive with OpenDrive and
 * asks the driver for its SCSI address. It then sends one 96-byte command through ScsiCmdExec,
 * builds a display name from the reply and registry data, stores the entry in m_DriveArray and
 * closes the handles again. ScsiCmdExec opens the drive on demand, so m_pDriveInfo must name a
 * drive before it is called; its results land in m_DriveStatus, m_pRBuf and m_executeTime.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;

using Microsoft.Win32;

class CDriveIfSptd : CDriveInterface
{
    /// <summary>
    /// Handle used for every DeviceIoControl call; null means not open, and OpenDrive opens it
    /// again whenever it is null.
    /// </summary>
    unsafe private void* m_fileHandle;

    /// <summary>
    /// Second handle to the same drive, opened only when AutoPlay disabling was requested; it is
    /// held until ReleaseDrive and is not used to send commands here.
    /// </summary>
    unsafe private void* m_fileHandleForDisableAutoPlay;  

    // true : AutoPlay is disabled
    bool m_isAutoPlayDisabled;
    /// <summary>
    /// Seconds spent in the most recent DeviceIoControl pass-through call, measured in ScsiCmdExec.
    /// </summary>
    double m_executeTime;

    //
    // Constructor
	// In: auto play disabled flag
    //
    public CDriveIfSptd(bool isAutoPlayDisabled) 
    {
      m_isAutoPlayDisabled = isAutoPlayDisabled;
    }
#region
    //
	// Initialize
	//
	public override bool Initialize()
	{
		return true;
	}

    public override double GetExecuteTime()
    {
	    return m_executeTime;
    }

    //
	// ReleaseDrive
	//
	unsafe public override void ReleaseDrive()
	{
		void* pHandle;

		pHandle = m_fileHandle;
		if (pHandle != null)
		{
			Module1.CloseHandle(pHandle);
			// Nulling the field lets the next OpenDrive reopen the drive; ASPISearch relies on
			// this when it moves on to the next letter.
			m_fileHandle = null;
		}

		pHandle = m_fileHandleForDisableAutoPlay;
		if (pHandle != null)
		{
			Module1.CloseHandle(pHandle);
			m_fileHandleForDisableAutoPlay = null;
		}
	}
#endregion
	/// <summary>
	/// Win32 access, share, creation and drive-type values passed to CreateFileW and compared with
	/// GetDriveTypeW.
	/// </summary>
	const uint GENERIC_READ = 0x80000000;
	const uint GENERIC_WRITE = 0x40000000;
	const uint FILE_SHARE_READ = 1;
	const uint FILE_SHARE_WRITE = 2;
	const uint OPEN_EXISTING = 3;
	const uint DRIVE_CDROM = 5;
	const uint IOCTL_SCSI_PASS_THROUGH_DIRECT = 0x4D014;
	const uint IOCTL_SCSI_GET_ADDRESS = 0x41018;

	//
	// OpenDrive: opens the selected drive when it is not open yet
	//
	unsafe private void OpenDrive()
	{
		// For DriveLetter E the device path becomes \\.\E:.
		string name = @"\\.\" + m_pDriveInfo.DriveLetter + ":";
		if (m_fileHandle == null)
		{
			m_fileHandle = Module1.CreateFileW(name, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, null, OPEN_EXISTING, 0, null);
		}
		if (m_isAutoPlayDisabled && m_fileHandleForDisableAutoPlay == null)
		{
			m_fileHandleForDisableAutoPlay = Module1.CreateFileW(name, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, null, OPEN_EXISTING, 0, null);
		}
	}

	//
	// ScsiCmdExec: SCSI pass through
	// In: cdb, cdb length, direction (0: out, 1: in, 2: no data), data length
	//
	unsafe public override void ScsiCmdExec(byte* cdb, byte cdblen, byte dir, UInt32 len)
	{
		OpenDrive();

		SCSI_PASS_THROUGH_DIRECT_WITH_BUFFER sptdwb = new SCSI_PASS_THROUGH_DIRECT_WITH_BUFFER();
		// Length is the size of the inner structure alone; the size of the whole wrapper is passed
		// separately as the buffer size below.
		sptdwb.sptd.Length = (ushort)sizeof(SCSI_PASS_THROUGH_DIRECT);
		sptdwb.sptd.CdbLength = cdblen;
		sptdwb.sptd.SenseInfoLength = 24;
		sptdwb.sptd.DataIn = dir;
		sptdwb.sptd.DataTransferLength = len;
		sptdwb.sptd.TimeOutValue = 60;
		// dir 0 sends data from m_pWBuf; any other value, including 2 for no data, points the
		// driver at m_pRBuf.
		sptdwb.sptd.DataBuffer = (dir == 0) ? m_pWBuf : m_pRBuf;
		// The offset of SenseBuf inside the wrapper makes the driver write sense bytes into this
		// same structure, because both the input and output buffer are &sptdwb.
		sptdwb.sptd.SenseInfoOffset = (uint)(sptdwb.SenseBuf - (byte*)&sptdwb);
		// Copies at most 16 bytes, the size of the fixed Cdb array.
		for (int i = 0; i < cdblen && i < 16; i++)
		{
			sptdwb.sptd.Cdb[i] = cdb[i];
		}

		uint returned = 0;
		uint size = (uint)sizeof(SCSI_PASS_THROUGH_DIRECT_WITH_BUFFER);
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		int ok = Module1.DeviceIoControl(m_fileHandle, IOCTL_SCSI_PASS_THROUGH_DIRECT, &sptdwb, size, &sptdwb, size, &returned, null);
		// Only the driver call itself is timed, not the setup above.
		m_executeTime = watch.Elapsed.TotalSeconds;

		// Success needs both a nonzero DeviceIoControl return and a zero ScsiStatus; otherwise
		// Status 4 is stored, HostAdapterStatus gets 0x11 only when the call itself failed, and
		// the sense bytes are copied out.
		if (ok != 0 && sptdwb.sptd.ScsiStatus == 0)
		{
			m_DriveStatus.Status = 1;
			return;
		}
		m_DriveStatus.Status = 4;
		m_DriveStatus.HostAdapterStatus = (byte)(ok != 0 ? 0 : 0x11);
		m_DriveStatus.TargetStatus = sptdwb.sptd.ScsiStatus;
		for (int i = 0; i < m_DriveStatus.SenseArea.Length; i++)
		{
			m_DriveStatus.SenseArea[i] = sptdwb.SenseBuf[i];
		}
	}

	//
	// ASPISearch: lists every CD drive with its name
	// Out: index of the supported drive, -1 when no drive was found
	//
	unsafe public override int ASPISearch()
	{
		// Each search starts from an empty list, and the registry entries are read once and shared
		// by every drive found.
		m_DriveArray.Clear();
		List<string> hostAdapters = new List<string>();
		GetHostAdapter(ref hostAdapters);

		for (char letter = 'A'; letter <= 'Z'; letter++)
		{
			if (Module1.GetDriveTypeW(letter + ":\\") != DRIVE_CDROM)
			{
				continue;
			}
			// A fresh S_DRIVEINFO per letter, so each entry added to m_DriveArray is a separate
			// object.
			m_pDriveInfo = new S_DRIVEINFO();
			m_pDriveInfo.DriveLetter = letter;
			OpenDrive();

			SCSI_ADDRESS address = new SCSI_ADDRESS();
			uint returned = 0;
			// The return value is not checked; if the driver writes nothing, HostID and TargetID
			// stay 0 from the zeroed address.
			Module1.DeviceIoControl(m_fileHandle, IOCTL_SCSI_GET_ADDRESS, null, 0, &address, (uint)sizeof(SCSI_ADDRESS), &returned, null);
			m_pDriveInfo.HostID = address.PortNumber;
			m_pDriveInfo.TargetID = address.TargetId;

			// Six-byte command with cdb[4] and the transfer length both 96, so the reply lands in
			// m_pRBuf, where GetDriveName reads bytes 8 to 55.
			byte* cdb = stackalloc byte[6];
			cdb[0] = 0x12;
			cdb[4] = 96;
			ScsiCmdExec(cdb, 6, 1, 96);
			m_pDriveInfo.strDrive = GetDriveName(ref hostAdapters);
			m_DriveArray.Add(m_pDriveInfo);
			// Handles are closed before the next letter so that OpenDrive opens that drive instead
			// of reusing this one.
			ReleaseDrive();
		}
		return SearchPioneerDrive();
	}
	/// <summary>
	/// Collects one string for each \DosDevices\ value under HKLM\System\MountedDevices whose data
	/// starts with a backslash. The string is the text after the 12-character prefix plus the data
	/// decoded from byte 8 up to the first #. For a name \DosDevices\E: whose data from byte 8
	/// reads ABC#XYZ, the entry is E:ABC. The list is not cleared first, and the method returns 0
	/// when the key cannot be opened.
	/// </summary>
	public int GetHostAdapter(ref List<string> strArray)
	{
		RegistryKey rkRootKey = Registry.LocalMachine.OpenSubKey(@"System\MountedDevices");
		string[] name;
		byte[] data;
		if (rkRootKey != null)
		{
			string v;
			name = rkRootKey.GetValueNames();
			for (int i = 0; i < name.Length; i++)
			{
				v = name[i];
				if (v.Contains(@"\DosDevices\") == true)
				{
					string drivelettor = v.Substring(12);
					data = (byte[])rkRootKey.GetValue(v);
					if (data[0] == '\\')//Do not check scsi Long Length
					{
						char[] del = { '#' };
						string[] tmpdata = System.Text.Encoding.Default.GetString(data, 8, data.Length - 8).Split(del);

						drivelettor = drivelettor + tmpdata[0];
						strArray.Add(drivelettor);
					}
				}
			}
			rkRootKey.Close();
			return strArray.Count;
		}
		return 0; /* No scsi devices */
	}
    //
    //	GetDriveName
	// In/Out:	strArray
	// Out:	    strName
	//	
	unsafe private string GetDriveName(ref List<string> strArray)
	{
	    // Copies reply bytes 8 to 55 of m_pRBuf, 48 bytes, into tmp and decodes them with the
	    // default code page.
	    int vstr;
	    byte[] tmp=new byte[48];
        for (vstr = 0; vstr+8 < 56; vstr++)
        {
            tmp[vstr] = ((byte*)m_pRBuf)[vstr + 8];
        }
	    string strInquiry = System.Text.Encoding.Default.GetString(tmp, 0, tmp.Length);
	    for(vstr=0;vstr<strArray.Count;vstr++)
	    {
            string str = strArray[vstr];
			// Clearing bit 0x20 turns an ASCII lowercase letter into uppercase, so e (0x65)
			// becomes E (0x45) before comparing with the first character of each entry.
			int logicalDrive = m_pDriveInfo.DriveLetter & (~0x20);
			if (str[0] == logicalDrive)
			{
				// With HostID 1 and TargetID 0 this gives [ 1], then 8 characters of the registry
				// text after its two-character drive prefix, a space, [0]: and 39 characters of
				// reply text.
				return string.Format("[{0,2:d}]{1} [{2,1:d}]:{3}", m_pDriveInfo.HostID, GetGraphicalString(str.Substring(2), 0, 8), m_pDriveInfo.TargetID, GetGraphicalString(strInquiry, 0, 39));
			}
        }
        // unknown followed by two spaces fills the same 9 columns as the 8 registry characters and
        // the space in the matched form.
        return string.Format("[{0,2:d}]unknown  [{1,1:d}]:{2}", m_pDriveInfo.HostID, m_pDriveInfo.TargetID, GetGraphicalString(strInquiry, 0, 39));
    }
    /// <summary>
    /// Builds exactly length characters from strorg, starting at top. Characters for which
    /// Module1.isgraph returns 0 are dropped unless they are spaces, and the result is padded with
    /// spaces once strorg runs out. For strorg AB, top 0 and length 4, when both letters pass the
    /// test, the result is AB plus two spaces.
    /// </summary>
    string GetGraphicalString(string strorg, int top, int length)
    {
	    
	    int i;
	    int pos = top;
	    string str = "";
	    for (i = 0; i < length; pos++) 
	    {
		    if (pos >= strorg.Length)
		    {
			    int rest;
			    for (rest = length - i; rest > 0; rest--)
			    {
				    str = String.Concat(str, " ");
                }
                break; // add space
            }

		    char ch = strorg[pos];
		    if ((Module1.isgraph(ch)!=0) ||(ch==' ')) 
		    {
			    str = String.Concat(str, ch);
			    i++;
            }
        }
	    return str;
    }
}

// Windows SCSI pass-through structures (ntddscsi.h layout)
[StructLayout(LayoutKind.Sequential)]
unsafe internal struct SCSI_PASS_THROUGH_DIRECT
{
    public ushort Length;
    public byte ScsiStatus;
    public byte PathId;
    public byte TargetId;
    public byte Lun;
    public byte CdbLength;
    public byte SenseInfoLength;
    public byte DataIn;
    public uint DataTransferLength;
    public uint TimeOutValue;
    public void* DataBuffer;
    public uint SenseInfoOffset;
    public fixed byte Cdb[16];
}

[StructLayout(LayoutKind.Sequential)]
unsafe internal struct SCSI_PASS_THROUGH_DIRECT_WITH_BUFFER
{
    /// <summary>
    /// SenseBuf follows sptd and Filler in the same block, which is where SenseInfoOffset in
    /// ScsiCmdExec points; it holds 32 bytes, more than the 24 requested by SenseInfoLength.
    /// </summary>
    public SCSI_PASS_THROUGH_DIRECT sptd;
    public uint Filler;
    public fixed byte SenseBuf[32];
}

[StructLayout(LayoutKind.Sequential)]
internal struct SCSI_ADDRESS
{
    /// <summary>
    /// Filled by IOCTL_SCSI_GET_ADDRESS in ASPISearch, which reads only PortNumber and TargetId.
    /// </summary>
    public uint Length;
    public byte PortNumber;
    public byte PathId;
    public byte TargetId;
    public byte Lun;
}
