// Stand-in for the Windows API and the C runtime that the program calls (kernel32's CloseHandle,
// CreateFileW, DeviceIoControl, GetDriveTypeW and GetUserDefaultUILanguage, and the C runtime's
// isgraph). A drive handle is opened on a drive of SimulatedDrive, and the two SCSI IOCTLs are
// routed to it. Not the Windows API itself: only what this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;

internal static unsafe class Module1
{
    static readonly Dictionary<IntPtr, char> handles = new Dictionary<IntPtr, char>();
    static int lastHandle = 0x100;

    public static int CloseHandle(void* handle)
    {
        lock (handles)
        {
            return handles.Remove((IntPtr)handle) ? 1 : 0;
        }
    }

    public static int isgraph(int ch)
    {
        return (ch >= 0x21 && ch <= 0x7e) ? 1 : 0;
    }

    public static ushort GetUserDefaultUILanguage()
    {
        return (ushort)CultureInfo.CurrentUICulture.LCID;
    }

    // Opens "\\.\X:" when drive X is in the drive file; INVALID_HANDLE_VALUE otherwise.
    public static void* CreateFileW(string fileName, uint desiredAccess, uint shareMode, void* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile)
    {
        char letter = char.ToUpperInvariant(fileName[4]);
        if (!SimulatedDrive.Exists(letter))
        {
            return (void*)-1;
        }
        lock (handles)
        {
            IntPtr handle = (IntPtr)(++lastHandle);
            handles[handle] = letter;
            return (void*)handle;
        }
    }

    public static int DeviceIoControl(void* device, uint ioControlCode, void* inBuffer, uint inBufferSize, void* outBuffer, uint outBufferSize, uint* bytesReturned, void* overlapped)
    {
        char letter;
        lock (handles)
        {
            if (!handles.TryGetValue((IntPtr)device, out letter))
            {
                return 0;
            }
        }
        *bytesReturned = outBufferSize;
        switch (ioControlCode)
        {
            case 0x4D014: // IOCTL_SCSI_PASS_THROUGH_DIRECT
                return SimulatedDrive.Execute(letter, (SCSI_PASS_THROUGH_DIRECT*)inBuffer) ? 1 : 0;
            case 0x41018: // IOCTL_SCSI_GET_ADDRESS
                return SimulatedDrive.GetAddress(letter, (SCSI_ADDRESS*)outBuffer) ? 1 : 0;
            default:
                return 0;
        }
    }

    // DRIVE_CDROM (5) for a drive of the drive file, else DRIVE_NO_ROOT_DIR (1).
    public static uint GetDriveTypeW(string rootPathName)
    {
        return SimulatedDrive.Exists(char.ToUpperInvariant(rootPathName[0])) ? 5u : 1u;
    }
}
