/*
 * Builds the CDBs of the drive commands and sends each through ExecCdb, which pins the bytes and
 * passes their count to ScsiCmdExec as the CDB length. Callers such as CPribeVex then read any
 * reply through GetRBuffer.
 */
using System;

unsafe public partial class CDriveAccess
{
    //! CDB を送信する (dir: 0 = 送信, 1 = 受信, 2 = データなし)
    private E_DRIVE_STATUS ExecCdb(byte dir, int len, params byte[] cdb)
    {
        fixed (byte* pCdb = cdb)
        {
            return this.ScsiCmdExec(pCdb, (byte)cdb.Length, dir, len);
        }
    }

    //! TEST UNIT READY
    public E_DRIVE_STATUS TestUnitReady()
    {
        return this.ExecCdb(2, 0, 0x00, 0, 0, 0, 0, 0);
    }

    //! INQUIRY (96 バイト)
    public E_DRIVE_STATUS Inquiry()
    {
        return this.ExecCdb(1, 96, 0x12, 0, 0, 0, 96, 0);
    }

    //! START STOP UNIT
    public E_DRIVE_STATUS StartStopUnit(bool loadEject, bool start)
    {
        // Byte 4 holds LoEj in bit 1 and Start in bit 0. loadEject with start false gives 2, the
        // eject that CPribeVex.DiscEject sends; both true give 3.
        return this.ExecCdb(2, 0, 0x1b, 0, 0, 0, (byte)((loadEject ? 2 : 0) | (start ? 1 : 0)), 0);
    }

    //! PREVENT ALLOW MEDIUM REMOVAL
    public E_DRIVE_STATUS PreventAllowMediumRemoval(bool prevent)
    {
        return this.ExecCdb(2, 0, 0x1e, 0, 0, 0, (byte)(prevent ? 1 : 0), 0);
    }

    //! READ TOC (フォーマット 0, LBA アドレス, 100 トラック分)
    public E_DRIVE_STATUS ReadToc()
    {
        // 804 is a 4-byte header plus 100 entries of 8 bytes. It goes big-endian into bytes 7-8 as
        // 0x03, 0x24 and is also the receive length.
        return this.ExecCdb(1, 804, 0x43, 0, 0, 0, 0, 0, 0, 804 >> 8, 804 & 0xff, 0);
    }

    //! GET CONFIGURATION
    public E_DRIVE_STATUS GetConfiguration(byte rt, ushort startingFeature)
    {
        // The starting feature goes big-endian into bytes 2-3, so 0x0108 becomes 0x01, 0x08. Bytes
        // 7-8 (0x01, 0x00) give the 256-byte allocation length.
        return this.ExecCdb(1, 256, 0x46, rt, (byte)(startingFeature >> 8), (byte)startingFeature, 0, 0, 0, 1, 0, 0);
    }

    //! WRITE BUFFER (ライトバッファの内容を送信する)
    public E_DRIVE_STATUS WriteBuffer(byte mode, byte bufferId, uint offset, uint length)
    {
        // Offset and length fill 24-bit big-endian fields, so only their low 24 bits reach the
        // CDB, while ExecCdb gets the full length.
        return this.ExecCdb(0, (int)length, 0x3b, mode, bufferId, (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset, (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0);
    }

    //! READ BUFFER (リードバッファに受信する)
    public E_DRIVE_STATUS ReadBuffer(byte mode, byte bufferId, uint offset, uint length)
    {
        return this.ExecCdb(1, (int)length, 0x3c, mode, bufferId, (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset, (byte)(length >> 16), (byte)(length >> 8), (byte)length, 0);
    }
}
