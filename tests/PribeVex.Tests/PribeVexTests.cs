/*
 * Tests CPribeVex over simulated drive E: rejecting another vendor, refusing data discs or a stop
 * request in CheckAudioCdRom, and the media code returned when the drive answers and when its
 * command fails.
 */
using Xunit;

public class PribeVexTests
{
    [Fact]
    public void OtherVendorIsNotSupported()
    {
        TestDrives.Write("[E]\nvendor=ACME\ndisc=none\n");
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            Assert.False(new CPribeVex(access).isSupportedDrive());
        }
    }

    [Fact]
    public void CheckAudioCdRomRefusesDataDiscsAndStopRequests()
    {
        TestDrives.Write(TestDrives.DriveE + "disc=data\ntracks=0\nleadout=1000\n");
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            CPribeVex drive = new CPribeVex(access);
            Assert.False(drive.CheckAudioCdRom(false));

            TestDrives.WriteAudioDisc("0", 1000);
            Assert.True(drive.CheckAudioCdRom(false));
            // With the stop argument set to true, the call returns false even though an audio disc
            // is loaded.
            Assert.False(drive.CheckAudioCdRom(true));
        }
    }

    [Fact]
    public void MediaCodeIsFfffWhenTheCommandFails()
    {
        TestDrives.WriteAudioDisc("0", 1000);
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            CPribeVex drive = new CPribeVex(access);
            Assert.Equal(0x0008, drive.GetMediaCode());
            TestDrives.Write("");
            // An empty drive file leaves nothing to answer the command, so the fallback 0xffff
            // comes back.
            Assert.Equal(0xffff, drive.GetMediaCode());
        }
    }
}
