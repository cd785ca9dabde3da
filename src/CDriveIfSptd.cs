using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;

using Microsoft.Win32;

class CDriveIfSptd : CDriveInterface
{
    unsafe private void* m_fileHandle;

    unsafe private void* m_fileHandleForDisableAutoPlay;  

    // true : AutoPlay is disabled
    bool m_isAutoPlayDisabled;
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
		// Each handle is closed at most once and then nulled, so a repeated ReleaseDrive does
		// nothing.
		if (pHandle != null)
		{
			Module1.CloseHandle(pHandle);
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
	/// Appends to strArray and returns its total count, including entries already present. Returns
	/// 0 if the registry key cannot be opened.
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
					// Drops the 12-character "\DosDevices\" prefix, so "\DosDevices\E:" becomes
					// "E:".
					string drivelettor = v.Substring(12);
					data = (byte[])rkRootKey.GetValue(v);
					// Only values whose data begins with a backslash are used.
					if (data[0] == '\\')//Do not check scsi Long Length
					{
						char[] del = { '#' };
						// Skips 8 bytes, decodes with the ANSI code page and keeps only the text
						// before the first '#'.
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
	    int vstr;
	    byte[] tmp=new byte[48];
        for (vstr = 0; vstr+8 < 56; vstr++)
        {
            // Copies 48 bytes from offset 8 of the read buffer, so the buffer must hold at least
            // 56 bytes.
            tmp[vstr] = ((byte*)m_pRBuf)[vstr + 8];
        }
	    string strInquiry = System.Text.Encoding.Default.GetString(tmp, 0, tmp.Length);
	    for(vstr=0;vstr<strArray.Count;vstr++)
	    {
            string str = strArray[vstr];
			// Clearing bit 0x20 upper-cases an ASCII letter, e.g. 'e' (0x65) becomes 'E' (0x45).
			int logicalDrive = m_pDriveInfo.DriveLetter & (~0x20);
			if (str[0] == logicalDrive)
			{
				// Substring(2) skips the drive letter and colon added by GetHostAdapter.
				return string.Format("[{0,2:d}]{1} [{2,1:d}]:{3}", m_pDriveInfo.HostID, GetGraphicalString(str.Substring(2), 0, 8), m_pDriveInfo.TargetID, GetGraphicalString(strInquiry, 0, 39));
			}
        }
        return string.Format("[{0,2:d}]unknown  [{1,1:d}]:{2}", m_pDriveInfo.HostID, m_pDriveInfo.TargetID, GetGraphicalString(strInquiry, 0, 39));
    }
    string GetGraphicalString(string strorg, int top, int length)
    {
	    
	    int i;
	    int pos = top;
	    string str = "";
	    // Keeps characters accepted by isgraph, plus spaces, and pads with spaces when the source
	    // runs out. The result is always exactly length characters.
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
