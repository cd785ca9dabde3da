/*
 * Tests the main window's drive search, disc detection and track selection against simulated
 * drives. A drive from an unsupported vendor is left out of the drive list. A data disc is refused
 * and ejected while the window keeps watching for the next disc. Checking and unchecking tracks
 * keeps the all-tracks box, the start button and the chosen track numbers in step, and GetSpeed
 * follows the speed radio buttons.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using PribeVex;
using Xunit;

public class MainFormTests
{
    [Fact]
    public void SearchListsOnlySupportedDrivesAndTheAudioDiscsTracks()
    {
        // Drive E holds three tracks and drive F, from another vendor, holds one; only E should
        // reach the combo box.
        TestDrives.Write(TestDrives.DriveE + "disc=audio\ntracks=0 1000 2000\nleadout=3000\n[F]\nvendor=ACME\nport=2\ndisc=audio\ntracks=0\nleadout=1000\n");
        CMainForm main = TestDrives.OpenMain();
        try
        {
            ComboBox drives = TestDrives.Find<ComboBox>(main, "comboBoxDrive");
            CheckedListBox tracks = TestDrives.Find<CheckedListBox>(main, "checkedListBoxSelectTrack");
            Assert.Single(drives.Items);
            Assert.StartsWith("[ 1]SCSI     [0]:PIONEER", (string)drives.Items[0]);
            // The cursor is back to default once the search has finished.
            Assert.Equal(Cursors.Default, main.Cursor);
            Assert.Equal(new[] { "Track 1", "Track 2", "Track 3" }, new[] { tracks.Items[0], tracks.Items[1], tracks.Items[2] });
            Assert.Equal(3, tracks.CheckedItems.Count);
            Assert.True(TestDrives.Find<CheckBox>(main, "checkBoxAllTrack").Checked);
            Assert.True(TestDrives.Find<Button>(main, "buttonStartCDCheck").Enabled);
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void DataDiscIsEjectedAndTheNextAudioDiscIsListed()
    {
        TestDrives.Write(TestDrives.DriveE + "disc=data\ntracks=0 1000\nleadout=2000\n");
        // OpenMain is not used here, because it waits for tracks that a data disc never lists.
        CMainForm main = new CMainForm();
        main.Show();
        try
        {
            Label tips = TestDrives.Find<Label>(main, "labelTips");
            TestDrives.Pump(() => tips.Text == "This disc cannot be checked. Insert an audio CD.");
            using (CDriveAccess access = TestDrives.OpenDriveE())
            {
                // A fresh access object finds no ready unit, which shows that the disc was
                // ejected.
                Assert.Equal(E_DRIVE_STATUS.ERROR, access.TestUnitReady());
            }

            // The new audio disc is picked up while Pump runs the message loop, with no click
            // needed.
            TestDrives.WriteAudioDisc("0 1000", 2000);
            CheckedListBox tracks = TestDrives.Find<CheckedListBox>(main, "checkedListBoxSelectTrack");
            TestDrives.Pump(() => tracks.Items.Count == 2 && tips.Text == "");
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void TrackChoiceSetsStartAndTheAllTracksBox()
    {
        TestDrives.WriteAudioDisc("0 1000 2000", 3000);
        CMainForm main = TestDrives.OpenMain();
        try
        {
            CheckedListBox tracks = TestDrives.Find<CheckedListBox>(main, "checkedListBoxSelectTrack");
            CheckBox allTracks = TestDrives.Find<CheckBox>(main, "checkBoxAllTrack");
            Button start = TestDrives.Find<Button>(main, "buttonStartCDCheck");

            // Unchecking the second track clears the all-tracks box but keeps the start button
            // enabled.
            tracks.SetItemChecked(1, false);
            Assert.False(allTracks.Checked);
            Assert.True(start.Enabled);
            // The chosen tracks come back as 1-based numbers with track 2 skipped.
            Assert.Equal(new byte[] { 1, 3 }, main.getValueTrackNumber());
            Assert.True(main.IsSupportTrackMode());

            tracks.SetItemChecked(0, false);
            tracks.SetItemChecked(2, false);
            // With no track checked, the start button is disabled.
            Assert.False(start.Enabled);

            // a user's click: the box toggles, then its Click event
            typeof(CheckBox).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(allTracks, new object[] { EventArgs.Empty });
            // CheckBox has no PerformClick, so OnClick is invoked through reflection. Checking the
            // box this way selects all three tracks and re-enables start.
            Assert.Equal(3, tracks.CheckedItems.Count);
            Assert.True(start.Enabled);
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void HighSpeedIsReadThroughGetSpeed()
    {
        CMainForm main = new CMainForm();
        // Normal speed is the default before any radio button is changed.
        Assert.Equal(E_SPEED.E_SPEED_NORMAL, main.GetSpeed);
        TestDrives.Find<RadioButton>(main, "radioButtonHighSpeed").Checked = true;
        Assert.Equal(E_SPEED.E_SPEED_HIGH, main.GetSpeed);
        main.Dispose();
    }
}
