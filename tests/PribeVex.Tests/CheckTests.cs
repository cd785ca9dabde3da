/*
 * Runs disc checks from the main window against a simulated drive E whose error zones TestDrives
 * writes, then reads the grade text and colour map from the result form. RunCheck closes the
 * progress form once its button reads OK. It then copies the result form's text and image before
 * closing that form too. The tests cover grading a whole disc, checking one chosen track,
 * cancelling midway and producing the result in Japanese.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using PribeVex;
using Xunit;

public class CheckTests
{
    // Four tracks: C1 only (B), some C2 (C), more than 15 C2 bytes (D), clean (A).
    const string Zones = "errors=500 599 40 0 0 0\nerrors=1300 1320 80 6 0 0\nerrors=2500 2537 120 30 0 0\n";

    /// <summary>
    /// Starts a check from the main window, presses OK when it ends and returns the result text and
    /// map; finished tells whether the check ended with the finished text.
    /// </summary>
    static string RunCheck(CMainForm main, out Bitmap map)
    {
        string text = null;
        Bitmap image = null;
        TestDrives.WhileModal(() => TestDrives.Find<Button>(main, "buttonStartCDCheck").PerformClick(), form =>
        {
            // When the check ends, the progress form's cancel button also serves as its OK button,
            // so its text tells the two states apart.
            Button ok = form is CCheckAudioCDForm ? TestDrives.Find<Button>(form, "buttonCancel") : null;
            if (ok != null && ok.Text == "OK" && ok.Enabled)
            {
                Assert.Equal("The check is finished.", TestDrives.Find<Label>(form, "labelTrackNo").Text);
                // Disabling the button stops later 50 ms ticks from asserting and closing again
                // while the queued Close is still pending.
                ok.Enabled = false;
                // BeginInvoke posts the close, so it runs after this timer tick returns rather
                // than inside it.
                form.BeginInvoke((MethodInvoker)form.Close);
            }
            // Testing text against null means only the first tick that sees the result form copies
            // it and queues its close.
            if (form is CCheckAudioCDResultForm && text == null)
            {
                // Line breaks are turned into single \n so the assertions can be written with one
                // newline character.
                text = TestDrives.Find<RichTextBox>(form, "richTextBoxCDCheckResult").Text.Replace("\r\n", "\n");
                // The map is copied into a new Bitmap so the pixels read later do not depend on
                // the form's own image after it closes.
                image = new Bitmap(TestDrives.Find<PictureBox>(form, "pictureBoxCDCheckResult").Image);
                form.BeginInvoke((MethodInvoker)form.Close);
            }
        });
        map = image;
        return text;
    }

    static int CountPixels(Bitmap map, Color color)
    {
        int count = 0;
        for (int x = 0; x < map.Width; x++)
        {
            for (int y = 0; y < map.Height; y++)
            {
                // Comparing ToArgb values matches colours by their channels alone, because Color
                // equality also compares whether a colour is named.
                count += map.GetPixel(x, y).ToArgb() == color.ToArgb() ? 1 : 0;
            }
        }
        return count;
    }

    [Fact]
    public void WholeDiscCheckGradesEachTrackByItsWorstBlock()
    {
        // Tracks start at 0, 1000, 2000 and 3000 with the lead-out at 4000, so the three zones
        // fall in tracks 1, 2 and 3 in turn and track 4 has none, giving the B, C, D, A order
        // asserted below.
        TestDrives.WriteAudioDisc("0 1000 2000 3000", 4000, Zones);
        CMainForm main = TestDrives.OpenMain();
        try
        {
            Bitmap map;
            string text = RunCheck(main, out map);
            // The disc's level is its worst track, here D from track 3.
            Assert.StartsWith("Result : Level D\nBad condition.", text);
            Assert.Contains("Track 01 \t: B\n  Track 02 \t: C\n  Track 03 \t: D\n  Track 04 \t: A\n", text);
            // Each of the three colours must appear at least once on the map; where it appears is
            // not checked.
            Assert.True(CountPixels(map, Color.FromArgb(0, 240, 0)) > 0);
            Assert.True(CountPixels(map, Color.FromArgb(255, 165, 0)) > 0);
            Assert.True(CountPixels(map, Color.FromArgb(255, 0, 0)) > 0);
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void ChosenTracksAreCheckedAloneAndKeptForTheSameDisc()
    {
        TestDrives.WriteAudioDisc("0 1000 2000 3000", 4000, Zones);
        CMainForm main = TestDrives.OpenMain();
        try
        {
            CheckedListBox tracks = TestDrives.Find<CheckedListBox>(main, "checkedListBoxSelectTrack");
            // Unchecking tracks 1, 3 and 4 leaves only track 2, so the result lists that track
            // alone and the disc takes its grade, C.
            tracks.SetItemChecked(0, false);
            tracks.SetItemChecked(2, false);
            tracks.SetItemChecked(3, false);
            Bitmap map;
            string text = RunCheck(main, out map);
            Assert.StartsWith("Result : Level C\n", text);
            Assert.EndsWith("\n  Track 02 \t: C\n", text);

            // the detection that follows the check rebuilds the list without this marker
            tracks.Items.Add("marker");
            // Waits until detection has rebuilt the list back to four tracks, dropping the marker,
            // and has cleared the tips label.
            TestDrives.Pump(() => tracks.Items.Count == 4 && TestDrives.Find<Label>(main, "labelTips").Text == "");
            Assert.Equal(new object[] { "Track 2" }, new object[] { tracks.CheckedItems[0] });
            Assert.Single(tracks.CheckedItems);
            // getValueTrackNumber gives 1-based track numbers, so the one kept choice shows as 2.
            Assert.Equal(new byte[] { 2 }, main.getValueTrackNumber());
            // With only one of four tracks chosen, the all-tracks box stays cleared.
            Assert.False(TestDrives.Find<CheckBox>(main, "checkBoxAllTrack").Checked);
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void CancelStopsTheCheckAndOpensNoResult()
    {
        // A single track running to a lead-out at 300000 makes the check long enough for the
        // cancel to arrive while it is still running.
        TestDrives.WriteAudioDisc("0", 300000);
        CMainForm main = TestDrives.OpenMain();
        try
        {
            string label = null;
            Image frame = null;
            bool resultShown = false, cancelled = false;
            TestDrives.WhileModal(() => TestDrives.Find<Button>(main, "buttonStartCDCheck").PerformClick(), form =>
            {
                resultShown |= form is CCheckAudioCDResultForm;
                Button cancel = form is CCheckAudioCDForm ? TestDrives.Find<Button>(form, "buttonCancel") : null;
                // Cancel is pressed once, on the first tick after the progress bar has moved, so
                // the check has already started drawing its map.
                if (cancel != null && !cancelled && TestDrives.Find<ProgressBar>(form, "progressBarCheckAudioCd").Value > 0)
                {
                    // The map frame shown at this moment is kept so the test can later see that it
                    // was freed.
                    frame = TestDrives.Find<PictureBox>(form, "pictureBoxResult").Image;
                    // The label is read in FormClosed, because the form has already closed by the
                    // time WhileModal returns.
                    form.FormClosed += (sender, e) => label = TestDrives.Find<Label>(form, "labelTrackNo").Text;
                    // The click is posted so that it runs after this tick ends.
                    form.BeginInvoke((MethodInvoker)cancel.PerformClick);
                    cancelled = true;
                }
            });
            Assert.Equal("The check was cancelled.", label);
            // resultShown collects every tick, so a result form appearing at any point fails the
            // test.
            Assert.False(resultShown);
            // a frame of the map is freed once the next one replaces it
            Assert.Throws<ArgumentException>(() => frame.Width);
        }
        finally
        {
            main.Close();
        }
    }

    [Fact]
    public void ResultIsInJapaneseUnderAJapaneseUILanguage()
    {
        // One error zone inside a single 1000-block track should grade B, and the assertions below
        // check that grade in Japanese.
        TestDrives.WriteAudioDisc("0", 1000, "errors=100 199 40 0 0 0\n");
        CMainForm main = TestDrives.OpenMain();
        CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        // The culture is switched only after the main window is open, so it applies to the check
        // and result forms created later, and the old culture is put back in finally.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
        try
        {
            Bitmap map;
            string text = RunCheck(main, out map);
            Assert.StartsWith("チェック結果 ： レベルB\nおおむね良好です。", text);
            Assert.EndsWith("トラック 01 \t: B\n", text);
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = culture;
            main.Close();
        }
    }
}
