/*
 * Tests the drive access object against simulated drive files. It covers reading the serial
 * number, building each drive's description string and the TEST UNIT READY status as the disc is
 * taken out and put back.
 */
using PribeVex;
using Xunit;

public class DriveTests
{
    [Fact]
    public void SerialNumberIsReadFromTheDrive()
    {
        TestDrives.Write(TestDrives.DriveE + "disc=none\n");
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            // The expected serial is the serial= value written in DriveE.
            Assert.Equal("DA1234567890", access.GetDriveSerialNumber());
        }
    }

    [Fact]
    public void DriveNamesComeFromTheRegistryAndInquiry()
    {
        TestDrives.Write(TestDrives.DriveE + "[F]\nvendor=ACME\nproduct=CD-ROM\nrevision=2.10\nport=2\ntarget=3\n");
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            // Each string starts with the port in brackets, then a type word, then the target,
            // followed by vendor, product and revision padded into fixed-width columns.
            Assert.Equal("[ 1]SCSI     [0]:PIONEER DVD-RW DVR-X100 1.00", access.GetDriveString(0).TrimEnd());
            Assert.Equal("[ 2]unknown  [3]:ACME    CD-ROM          2.10", access.GetDriveString(1).TrimEnd());
            // An index past the two listed drives gives null.
            Assert.Null(access.GetDriveString(2));
        }
    }

    [Fact]
    public void UnitAttentionIsRetriedAndOtherSenseKeysFail()
    {
        TestDrives.WriteAudioDisc("0", 1000);
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            TestDrives.Write(TestDrives.DriveE + "disc=none\n");
            // The already-open access object reports ERROR once the file holds no disc. After a
            // new audio disc is written, the same object reports SUCCESS again.
            Assert.Equal(E_DRIVE_STATUS.ERROR, access.TestUnitReady());

            TestDrives.WriteAudioDisc("0", 1000);
            Assert.Equal(E_DRIVE_STATUS.SUCCESS, access.TestUnitReady());
        }
    }
}
