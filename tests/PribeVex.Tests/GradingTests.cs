/*
 * Tests per-track and whole-disc grading by feeding measurements into the shared CInspectionResult
 * instance and reading the text that a result form builds from it. Sample fills in one S_RAW_DATA,
 * Set stores it and ResultText shows every track. Clear has to come first, because the instance
 * keeps its data between calls.
 */
using System.Drawing;
using System.Windows.Forms;
using PribeVex;
using Xunit;

public class GradingTests
{
    static S_RAW_DATA Sample(byte track, ushort c1, ushort c2, ushort teIntegrationMax, ushort tePeak, bool isTeDataValid)
    {
        S_RAW_DATA data = new S_RAW_DATA();
        data.trackNumber = track;
        // Radius and validity are fixed so that only the counters under test change from one
        // sample to the next.
        data.radius = 30;
        data.isValid = true;
        data.measureData.c1UncorrectableFramesNum = c1;
        data.measureData.c2UncorrectableBytes = c2;
        data.measureData.teIntegrationMax = teIntegrationMax;
        data.measureData.tePeak = tePeak;
        data.measureData.isTeDataValid = isTeDataValid;
        return data;
    }

    /// <summary>
    /// The result form's text for the results gathered, with every track listed.
    /// </summary>
    static string ResultText()
    {
        CMainForm main = new CMainForm();
        // Listing all tracks makes the text include every track stored.
        main.SetcheckBoxAllTrack(true);
        // The map is never examined, so a 1 by 1 bitmap is passed in.
        CCheckAudioCDResultForm form = new CCheckAudioCDResultForm(main, new Bitmap(1, 1));
        form.Show();
        string text = TestDrives.Find<RichTextBox>(form, "richTextBoxCDCheckResult").Text.Replace("\r\n", "\n");
        form.Close();
        main.Dispose();
        return text;
    }

    static void Set(S_RAW_DATA data)
    {
        CInspectionResult.GetInstance().SetData(ref data);
    }

    [Fact]
    public void RulesApplyInOrderAndEachTrackKeepsItsWorst()
    {
        // Earlier tests leave samples in the shared instance, so it is emptied first.
        CInspectionResult.GetInstance().Clear();
        Set(Sample(1, 100, 15, 0, 0, true));      // 15 C2 bytes with many C1: C
        Set(Sample(1, 26, 0, 0, 0, true));        // a B block after it keeps C
        Set(Sample(2, 26, 0, 0, 0, true));        // more than 25 C1: B
        Set(Sample(3, 25, 0, 1141, 45, false));   // TE not valid, 25 C1: A
        Set(Sample(4, 0, 0, 1141, 45, true));     // TE rule: D
        Set(Sample(5, 0, 0, 1140, 45, true));     // TE just under its limit: A
        Set(Sample(6, 0, 16, 0, 0, true));        // more than 15 C2: D
        string text = ResultText();
        // The disc takes its worst track, and tracks 4 and 6 are D.
        Assert.StartsWith("Result : Level D\n", text);
        Assert.EndsWith("Track 01 \t: C\n  Track 02 \t: B\n  Track 03 \t: A\n  Track 04 \t: D\n  Track 05 \t: A\n  Track 06 \t: D\n", text);
    }

    [Fact]
    public void UnreadableZoneGradesD()
    {
        TestDrives.WriteAudioDisc("0", 1000, "errors=100 199 0 0 0 0 unreadable\n");
        using (CDriveAccess access = TestDrives.OpenDriveE())
        {
            CPribeVex drive = new CPribeVex(access);
            drive.SetCdInspection(1);
            CInspectionResult.GetInstance().Clear();
            S_RAW_DATA clean = Sample(1, 0, 0, 0, 0, true);
            // The span 0 to 37 stays clear of the zone at 100 to 199 that is written as
            // unreadable, so this sample grades A.
            drive.Measure(clean, 0, 0, 37);
            Set(clean);
            Assert.StartsWith("Result : Level A\n", ResultText());

            S_RAW_DATA unreadable = Sample(1, 0, 0, 0, 0, true);
            // The span 190 to 227 overlaps the unreadable zone.
            drive.Measure(unreadable, 0, 190, 227);
            Set(unreadable);
            // Clear is not called again, so track 1 keeps the worse of its two samples, D.
            Assert.EndsWith("Track 01 \t: D\n", ResultText());
        }
    }
}
