using System.Reflection;
using System.Windows.Forms;
using PribeVex;
using Xunit;

public class AboutFormTests
{
    [Fact]
    public void ShowsVersionCopyrightAndLinkAndOkCloses()
    {
        CAboutForm about = new CAboutForm();
        Assert.Equal(", Version 1.0.0", TestDrives.Find<Label>(about, "labelAboutVersion").Text);
        Assert.Equal("Copyright (C) PribeVex developers", TestDrives.Find<Label>(about, "labelAboutCopyright").Text);
        Assert.Equal("http://vendor.example/bizdrive/", TestDrives.Find<LinkLabel>(about, "linkLabelWebSite").Text);

        DialogResult result = DialogResult.None;
        TestDrives.WhileModal(() => result = about.ShowDialog(), form =>
        {
            // The timer hands over every open form, so matching about keeps the click off other
            // windows, and Visible skips ticks that come before the dialog is on screen.
            if (form == about && form.Visible)
            {
                TestDrives.Find<Button>(form, "buttonOkAbout").PerformClick();
            }
        });
        Assert.Equal(DialogResult.OK, result);
    }
}
