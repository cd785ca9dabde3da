using System;
using System.Text;

/// <summary>
/// Drive logic over one CDriveAccess: drive check, disc check, TOC and the vendor measurement.
/// </summary>
unsafe class CPribeVex
{
	private CDriveAccess m_driveAccess;

	public CPribeVex(CDriveAccess driveAccess)
	{
		m_driveAccess = driveAccess;
	}

	//
	// true when the drive's INQUIRY vendor is the supported vendor
	//
	public bool isSupportedDrive()
	{
		if (m_driveAccess.Inquiry() != E_DRIVE_STATUS.SUCCESS)
		{
			return false;
		}
		byte[] vendor = new byte[8];
		for (int i = 0; i < vendor.Length; i++)
		{
			vendor[i] = m_driveAccess.GetRBuffer()[8 + i];
		}
		return Encoding.ASCII.GetString(vendor).Trim() == "PIONEER";
	}

	public bool isDiscExist()
	{
		return m_driveAccess.TestUnitReady() == E_DRIVE_STATUS.SUCCESS;
	}

	public void DiscEject()
	{
		m_driveAccess.StartStopUnit(true, false);
	}

	public void Prevent(int prevent)
	{
		m_driveAccess.PreventAllowMediumRemoval(prevent != 0);
	}

	//
	// CD inspection mode: 0 = reset, 1 = measuring, 2 = reset at the end
	//
	public void SetCdInspection(int mode)
	{
		m_driveAccess.McDirect2(0x01, (byte)mode, 0, 0);
	}

	//
	// current profile, 0xffff when GET CONFIGURATION fails
	//
	public ushort GetMediaCode()
	{
		if (m_driveAccess.GetConfiguration(1, 0) != E_DRIVE_STATUS.SUCCESS)
		{
			return 0xffff;
		}
		return CDriveAccess.GetBufferDataUshort(m_driveAccess.GetRBuffer() + 6);
	}

	//
	// reads the TOC; false when it cannot be read or holds no track
	//
	public bool ReadTrackInfo(S_TRACK_INFO trackInfo)
	{
		if (m_driveAccess.ReadToc() != E_DRIVE_STATUS.SUCCESS)
		{
			return false;
		}
		byte* toc = m_driveAccess.GetRBuffer();
		trackInfo.ftn = toc[2];
		trackInfo.ltn = toc[3];
		int count = (CDriveAccess.GetBufferDataUshort(toc) - 2) / 8;
		S_TRACK_DATA previous = null;
		for (int i = 0; i < count; i++)
		{
			byte* entry = toc + 4 + i * 8;
			uint lba = CDriveAccess.GetBufferDataUlong(entry + 4);
			if (previous != null)
			{
				previous.elba = lba - 1;
			}
			if (entry[2] == 0xaa)
			{
				break;
			}
			previous = new S_TRACK_DATA();
			previous.slba = lba;
			previous.ctrl = (byte)(entry[1] & 0x0f);
			trackInfo.data[entry[2]] = previous;
		}
		return trackInfo.ltn >= trackInfo.ftn && trackInfo.ftn > 0;
	}

	public ushort GetNumberOfTrack()
	{
		S_TRACK_INFO trackInfo = new S_TRACK_INFO();
		if (!ReadTrackInfo(trackInfo))
		{
			return 0;
		}
		return (ushort)(trackInfo.ltn - trackInfo.ftn + 1);
	}

	//
	// true when the disc holds audio tracks only
	//
	public bool CheckAudioCdRom(bool isStopRequested)
	{
		if (isStopRequested)
		{
			return false;
		}
		S_TRACK_INFO trackInfo = new S_TRACK_INFO();
		if (!ReadTrackInfo(trackInfo))
		{
			return false;
		}
		for (int track = trackInfo.ftn; track <= trackInfo.ltn; track++)
		{
			if ((trackInfo.data[track].ctrl & 0x04) != 0)
			{
				return false;
			}
		}
		return true;
	}

	//
	// measures start..stop into data.measureData; isValid when the command and the error data are valid
	//
	public void Measure(S_RAW_DATA data, byte playSpeed, uint start, uint stop)
	{
		bool isSuccess = m_driveAccess.McDirect(0x01, playSpeed, 0, start, stop) == E_DRIVE_STATUS.SUCCESS;
		byte* reply = m_driveAccess.GetRBuffer();
		S_MEASURE_DATA measureData = data.measureData;
		measureData.endAddress = CDriveAccess.GetBufferDataUlong(reply);
		measureData.c1UncorrectableFramesNum = CDriveAccess.GetBufferDataUshort(reply + 4);
		measureData.c2UncorrectableBytes = CDriveAccess.GetBufferDataUshort(reply + 6);
		measureData.teIntegrationMax = CDriveAccess.GetBufferDataUshort(reply + 8);
		measureData.tePeak = CDriveAccess.GetBufferDataUshort(reply + 10);
		measureData.isErrorDataValid = (reply[12] & 1) != 0;
		measureData.isTeDataValid = (reply[12] & 2) != 0;
		data.isValid = isSuccess && measureData.isErrorDataValid;
	}
}
