/*
 * Holds drive records, an abstract drive interface and the CDriveAccess front end that owns the
 * transfer buffers. CDriveAccess allocates two 64 KiB unmanaged buffers when it is constructed.
 * Initialize then creates a CDriveIfSptd and hands it those buffers through SetPointer. Most
 * public CDriveAccess calls forward to that interface, so they need Initialize to have run first.
 * The interface keeps the enumerated drive list and a reference to the selected entry. The vendor
 * commands fill the write buffer and send it with WriteBuffer, then fetch the reply into the read
 * buffer with ReadBuffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// One drive entry. strDrive is the text returned by GetDriveString and searched by
/// SearchPioneerDrive.
/// </summary>
public class S_DRIVEINFO
{
    public byte HostID;
    public byte TargetID;
    public Char DriveLetter;

    public String strDrive;
} 

/// <summary>
/// Status bytes that CDriveAccess.ScsiCmdExec checks after each command. SenseArea holds 24 sense
/// bytes, read one at a time through GetSenseData.
/// </summary>
internal class S_DRIVESTATUS
{
    public byte HostAdapterStatus;
    public byte TargetStatus;
    public byte Status;
    public byte[] SenseArea = new byte[24];
}

/// <summary>
/// The base class keeps the drive list and the current selection. Its ScsiCmdExec, ASPISearch and
/// Initialize are no-op defaults that return 0 or false.
/// </summary>
unsafe internal abstract class CDriveInterface : IDisposable
{
    protected System.Collections.Generic.List<S_DRIVEINFO> m_DriveArray;

    /// <summary>
    /// Selected drive. It is always an element of m_DriveArray or null, because GetDriveIndex finds
    /// it by reference comparison.
    /// </summary>
    protected S_DRIVEINFO m_pDriveInfo;

    protected S_DRIVESTATUS m_DriveStatus;

    // buffer
    protected byte* m_pRBuf;
    /// <summary>
    /// Neither buffer is owned here: both start null and are set by SetPointer to memory that
    /// CDriveAccess allocates and frees.
    /// </summary>
    protected byte* m_pWBuf;

    public S_DRIVEINFO m_S_DRIVEINFO;

    public CDriveInterface()
    {
        m_pRBuf = (byte*)0;
        m_pWBuf = (byte*)0;
        m_DriveArray = new System.Collections.Generic.List<S_DRIVEINFO>();

        m_pDriveInfo = new S_DRIVEINFO();

        m_DriveStatus = new S_DRIVESTATUS();
    }

    /// <summary>
    /// Only the upper bound is checked. An index at or past Count returns null, and a negative
    /// index makes the List indexer throw.
    /// </summary>
    public String GetDriveString(int index)
    {
        if (index < m_DriveArray.Count)
        { 
            return m_DriveArray[index].strDrive;
        }
        return null;
    }

    public String GetDriveLetter(int index)
    {
        if (index < m_DriveArray.Count)
        {
            // For example, a stored letter 'd' yields "D:".
            return m_DriveArray[index].DriveLetter.ToString().ToUpper() + ":";
        }
        return null;
    }

    public S_DRIVEINFO GetDriveInfomation(int index)
    {
	    if (index < m_DriveArray.Count)
	    {
            return this.m_DriveArray[index];
	    }
	    return null;
    }

    virtual public void ScsiCmdExec
    (byte* cdb, byte cdblen, byte dir, UInt32 len)
    {
    }

    /// <summary>
    /// Replaces the whole list with a single entry and selects it. strDrive stays null for that
    /// entry, so GetDriveString returns null for it.
    /// </summary>
    virtual public Boolean ChangeDrive(byte hid, byte tid, [MarshalAs(UnmanagedType.U2)] Char driveletter)
    {
        this.m_DriveArray.Clear();

		S_DRIVEINFO driveInfo = new S_DRIVEINFO();
		driveInfo.HostID = hid;
		driveInfo.TargetID = tid;
		driveInfo.DriveLetter = driveletter;
		m_DriveArray.Add(driveInfo);

		this.m_pDriveInfo = m_DriveArray[0];
		return true;
    }

	/// <summary>
	/// When the index is out of range, the selection is cleared as well as false being returned, so
	/// GetDriveIndex will then return -1.
	/// </summary>
	virtual public Boolean ChangeDrive(int index)
	{
		if (index < m_DriveArray.Count)
		{
			this.m_pDriveInfo = m_DriveArray[index];
			return true;
		}
		this.m_pDriveInfo = null;
		return false;
	}

    virtual public int ASPISearch()
    {
		return 0;
    }
    virtual public Boolean Initialize()
    {
		return false;
    }

    public void SetPointer(byte* pRBuffer, byte* pWBuffer)
    {
        this.m_pRBuf = pRBuffer;
        this.m_pWBuf = pWBuffer;
    }

    public S_DRIVESTATUS GetDriveStatus()
    {
        return this.m_DriveStatus;
    }

    public byte GetSenseData(int index)
    {
        return this.m_DriveStatus.SenseArea[index];
    }

    public int GetDriveIndex()
    {
        for (int num = 0; num < this.m_DriveArray.Count; num++)
        {
            if (this.m_pDriveInfo == this.m_DriveArray[num])
            {
                return num;
            }
        }
        return -1;   // ドライブ情報未取得
    }

    virtual public double GetExecuteTime()
    {
        return 0.0;
    }

    /// <summary>
    /// Picks the first entry containing "PIONEER DVD-RW", otherwise the first containing "PIONEER",
    /// otherwise index 0. When the list is empty, ~0 gives -1.
    /// </summary>
    protected int SearchPioneerDrive()
    {
        for (int num = 0; num < this.m_DriveArray.Count; num++)
        {
            if (this.m_DriveArray[num].strDrive.Contains("PIONEER DVD-RW"))
            {
                return num;
            }
        }

        for (int num = 0; num < this.m_DriveArray.Count; num++)
        {
            if (this.m_DriveArray[num].strDrive.Contains("PIONEER"))
            {
                return num;
            }
        }

        int result = 0;
        if (this.m_DriveArray.Count == 0)
        {
            result = ~result;
        }
        return result;
    }

    /// <summary>
    /// Only the list is cleared here. The buffers belong to CDriveAccess and are freed there.
    /// </summary>
    virtual protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.m_DriveArray.Clear();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public abstract void ReleaseDrive();
}

unsafe public partial class CDriveAccess : IDisposable
{
    /// <summary>
    /// These buffers are allocated in the constructor, each 0x10000 bytes, and shared with the
    /// drive interface. Dispose frees them.
    /// </summary>
    byte* m_pRBuffer;
    byte* m_pWBuffer;

    CDriveInterface m_DriveInterface;
    /// <summary>
    /// m_DriveInterface stays null until Initialize runs. Forwarding calls made before that throw
    /// NullReferenceException.
    /// </summary>
    public CDriveAccess(bool isAutoPlayDisabled)
    {
        m_DriveInterface = null;
        m_pRBuffer = (byte*)Marshal.AllocHGlobal(0x10000).ToPointer();
        m_pWBuffer = (byte*)Marshal.AllocHGlobal(0x10000).ToPointer();
        this.m_isAutoPlayDisabled = isAutoPlayDisabled;
    }

    private bool m_isAutoPlayDisabled;

    //! SCSIコマンドの実行
    public E_DRIVE_STATUS ScsiCmdExec(byte* cdb, byte cdblen, byte dir, int len)
    {
        // The command is re-issued for as long as the result is status 4, host adapter status 0,
        // target status 2 and sense byte 2 equal to 0x06. Status 1 ends the loop with SUCCESS, and
        // any other combination returns ERROR. The loop sets no retry limit.
        while (true)
        {
            this.m_DriveInterface.ScsiCmdExec(cdb, cdblen, dir, (uint)len);
            if (this.m_DriveInterface.GetDriveStatus().Status == 1)
                break;

            if (this.m_DriveInterface.GetDriveStatus().Status != 4)
                return E_DRIVE_STATUS.ERROR;

            if (this.m_DriveInterface.GetDriveStatus().HostAdapterStatus != 0)
                return E_DRIVE_STATUS.ERROR;

            if (this.m_DriveInterface.GetDriveStatus().TargetStatus != 2)
                return E_DRIVE_STATUS.ERROR;

            if (this.m_DriveInterface.GetSenseData(2) != 0x06)
                return E_DRIVE_STATUS.ERROR;
        }
        return E_DRIVE_STATUS.SUCCESS;
    }


    public E_DRIVE_STATUS McDirect(byte command, byte playSpeed, byte retry, uint address, uint address2)
    {
        //! コマンドコードをセットする
        m_pWBuffer[0] = command;

        //! 再生倍速をセットする
        m_pWBuffer[1] = playSpeed;

        // Bytes 13 to 31 of the 32-byte transfer are not written here, so they keep whatever the
        // write buffer held before.
        m_pWBuffer[2] = 0;

        m_pWBuffer[3] = 0;

        //! リトライ回数をセットする
        m_pWBuffer[4] = retry;

        //! 開始アドレスをセットする
        m_pWBuffer[5] = (byte)((int)address >> 24);

        // The arithmetic shift on the int cast can sign-extend, but the byte cast keeps only the
        // low 8 bits. For example, address 0x00012345 is stored as 00 01 23 45 in bytes 5 to 8.
        m_pWBuffer[6] = (byte)(((int)address & 0x00ff0000) >> 16);
        m_pWBuffer[7] = (byte)(((int)address & 0x0000ff00) >> 8);
        m_pWBuffer[8] = (byte)(address & 0x000000ff);

        //! 停止アドレスをセットする
        m_pWBuffer[9] = (byte)((int)address2 >> 24);
        m_pWBuffer[10] = (byte)(((int)address2 & 0x00ff0000) >> 16);
        m_pWBuffer[11] = (byte)(((int)address2 & 0x0000ff00) >> 8);
        m_pWBuffer[12] = (byte)(address2 & 0x000000ff);

        //! 59 E0 を送信する
        E_DRIVE_STATUS eRet = this.WriteBuffer(2, 0xe0, 0, 32);
        // Any status other than the zero value is returned without sending the read.
        if (eRet != 0)
            return eRet;

        return this.ReadBuffer(2, 0xe0, 0, 32);
    }

    /// <summary>
    /// Layout is command, param1, param2, then param3 big-endian in bytes 3 to 6. It is sent to
    /// buffer 0xE1 with the same write-then-read sequence as McDirect.
    /// </summary>
    public E_DRIVE_STATUS McDirect2(byte command, byte param1, byte param2, uint param3)
    {
        //! コマンドコードをセットする
        m_pWBuffer[0] = command;

        m_pWBuffer[1] = param1;

        m_pWBuffer[2] = param2;

        m_pWBuffer[3] = (byte)((int)param3 >> 24);

        m_pWBuffer[4] = (byte)(((int)param3 & 0x00ff0000) >> 16);
        m_pWBuffer[5] = (byte)(((int)param3 & 0x0000ff00) >> 8);
        m_pWBuffer[6] = (byte)(param3 & 0x000000ff);

        //! 59 E1 を送信する
        E_DRIVE_STATUS eRet = this.WriteBuffer(2, 0xe1, 0, 32);
        if (eRet != 0)
            return eRet;

        return this.ReadBuffer(2, 0xe1, 0, 32);
    }

    /// <summary>
    /// Disposing the old interface discards its drive list. The two buffers survive and are handed
    /// to the new interface.
    /// </summary>
    public void Initialize()
    {
        if (this.m_DriveInterface != null)
        {
            this.m_DriveInterface.Dispose();
        }
        this.m_DriveInterface = new CDriveIfSptd(this.m_isAutoPlayDisabled);

        this.m_DriveInterface.Initialize();

        // This call must follow the creation of the interface, because a new interface starts with
        // null buffer pointers.
        this.m_DriveInterface.SetPointer(m_pRBuffer, m_pWBuffer);
    }

    public byte* GetRBuffer()
    {
        return m_pRBuffer;
    }

    public byte* GetWBuffer()
    {
        return m_pWBuffer;
    }

    /// <summary>
    /// Indexes at or past 0x10000 are ignored silently.
    /// </summary>
    public void SetWBufferData(uint index, byte data)
    {
        if (index < 0x10000)
        {
            this.m_pWBuffer[index] = data;
	    }
    }

    static public UInt32 GetBufferDataUlong(byte* bufferPointer)
    {
        // Reads 4 bytes big-endian. For example, 00 01 02 03 gives 0x00010203, which is 66051.
        return ((bufferPointer[0] * 256u + bufferPointer[1]) * 256u + bufferPointer[2]) * 256u + bufferPointer[3];
    }

    static public ushort GetBufferDataUshort(byte* bufferPointer)
    {
        // Reads 2 bytes big-endian. For example, 01 08 gives 0x0108.
        return (ushort)(((uint)bufferPointer[0] << 8) + bufferPointer[1]);
    }

    //! ASPIルーチンを初期化し、ドライブ検索を行う
    public int ASPISearch()
    {
        return this.m_DriveInterface.ASPISearch();
    }

    //! ドライブ情報を返す。
    public String GetDriveString(int index)
    {
        return this.m_DriveInterface.GetDriveString(index);
    }

    //! ドライブレターを返す
    public String GetDriveLetter(int index)
    {
        return this.m_DriveInterface.GetDriveLetter(index);
    }

    //! ドライブ情報を返す
    public S_DRIVEINFO GetDriveInfomation(int index)
    {
        return this.m_DriveInterface.GetDriveInfomation(index);
    }

    //! ドライブを変更する
    public void ChangeDrive(byte hid, byte tid, [MarshalAs(UnmanagedType.U2)] Char driveletter)
    {
		// Re-initializing here drops any list built by ASPISearch, leaving only the single entry
		// built from hid, tid and the drive letter.
		this.Initialize();
        this.m_DriveInterface.ChangeDrive(hid, tid, driveletter);
    }

	public void ChangeDrive(int index)
	{
        this.m_DriveInterface.ChangeDrive(index);
	}

    public int GetDriveIndex()
    {
        return this.m_DriveInterface.GetDriveIndex();
    }

    public double GetExecuteTime()
    {
        return this.m_DriveInterface.GetExecuteTime();
    }

    public void ReleaseDrive()
    {
        this.m_DriveInterface.ReleaseDrive();
    }

    public string GetDriveSerialNumber()
    {
        // No serial number when the command fails or the reply does not begin with feature 0108.
        if (this.GetConfiguration(0, 0x108) != E_DRIVE_STATUS.SUCCESS || GetBufferDataUshort(this.m_pRBuffer + 8) != 0x0108)
        {
            return string.Empty;
        }

        // The 12 bytes at offset 12 of the reply are decoded as ASCII without trimming padding or
        // NUL bytes.
        byte[] snAry = new byte[12];

        for (int i = 0; i < snAry.Length; i++)
        {
            snAry[i] = *(byte*)(this.m_pRBuffer + 12 + i);
        }

        return Encoding.ASCII.GetString(snAry);
    }


    /// <summary>
    /// The pointers are set to null after being freed, so a second Dispose skips the frees. The
    /// interface field is not cleared, so a second call disposes it again.
    /// </summary>
    virtual protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.m_DriveInterface != null)
            {
                this.m_DriveInterface.Dispose();
            }

            if (this.m_pRBuffer != (byte*)0)
            {
                Marshal.FreeHGlobal(new IntPtr(m_pRBuffer));
                m_pRBuffer = (byte*)0;
            }

            if (this.m_pWBuffer != (byte*)0)
            {
                Marshal.FreeHGlobal(new IntPtr(m_pWBuffer));
                m_pWBuffer = (byte*)0;
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
