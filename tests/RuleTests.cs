/*
 * Calls the helpers the jobs rest on directly: the split of a settings line, SetInfoText in its
 * three text shapes and as HTML, the Registered panel's extension list and tick bits, the library
 * search and the bounds check. As in JobTests, each test starts in the exe's folder with freshly
 * loaded settings. SetInfoText writes into the box of whichever form is open at the time, so some
 * tests create a form first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The rules that the jobs rest on: the settings line, the three shapes of the info text, the
/// association lists, the library search and the window bounds.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Raw text with LF line ends, one padded and one unpadded Format line, a doubled blank line
    /// and a line that starts with a dash, so each rewrite has something to act on.
    /// </summary>
    const string Raw = "General\nComplete name : a.wav\nFormat        : Wave\n\n\nAudio\n- not shown\nFormat : PCM\n";

    public RuleTests()
    {
        Directory.SetCurrentDirectory(JobTests.Folder);
        AppSettings.LoadValues(true);
    }

    [Fact]
    public void GetPartsSplitsAtTheFirstSeparatorAfterWhiteSpace()
    {
        string name, data;
        // width carries the widest name seen so far: "a=b" leaves it at 3 and "Name" raises it to
        // 4.
        int width = 3;
        // A separator counts only after white space, so "a=b" stays in the name, and the text
        // after ';' is dropped.
        Assert.True(Common.GetParts("a=b = c ; note", '=', ';', out name, out data, ref width));
        Assert.Equal("a=b", name);
        Assert.Equal("c", data);
        Assert.Equal(3, width);
        Assert.True(Common.GetParts("Name = x", '=', ';', out name, out data, ref width));
        Assert.Equal(4, width);

        // These fail: no white space before '=', an empty value before the comment, and a line
        // with no separator at all. The last leaves name null.
        Assert.False(Common.GetParts("Name=x", '=', ';', out name, out data, ref width));
        Assert.False(Common.GetParts("Name = ; x", '=', ';', out name, out data, ref width));
        Assert.False(Common.GetParts("General", ':', '\0', out name, out data, ref width));
        Assert.Null(name);
    }

    [Fact]
    public void InfoTextTakesThreeShapesAndHtml()
    {
        using (var form = new MainForm(new string[0]))
        {
            // Default shape: CRLF line ends, a dash line under each heading as long as the
            // heading, names padded to the widest one, dash lines removed, and repeated blank
            // lines cut to one.
            MainForm.SetInfoText(Raw, false);
            Assert.Equal("General\r\n-------\r\nComplete name : a.wav\r\nFormat        : Wave\r\n\r\nAudio\r\n-----\r\nFormat        : PCM\r\n", form.Box().Text);

            // With ChangedPlus off, the underline is one dash longer and unpadded lines keep their
            // own spacing.
            AppSettings.SetState("ChangedPlus", false);
            MainForm.SetInfoText(Raw, false);
            Assert.Equal("General\r\n--------\r\nComplete name : a.wav\r\nFormat        : Wave\r\n\r\nAudio\r\n------\r\nFormat : PCM\r\n", form.Box().Text);

            AppSettings.SetState("Enhancement", false);
            MainForm.SetInfoText(Raw, false);
            Assert.Equal(Raw, form.Box().Text);

            // One table row per line, headings bold and underlined, and a non-breaking-space row
            // for the blank line.
            Assert.Equal(
                "<table>\r\n<tr><td><b><u>General</u></b></td></tr>\r\n" +
                "<tr><td>Complete name </td><td>: a.wav</td></tr>\r\n<tr><td>Format        </td><td>: Wave</td></tr>\r\n" +
                "<tr><td>&nbsp;</td></tr>\r\n<tr><td><b><u>Audio</u></b></td></tr>\r\n" +
                "<tr><td>Format        </td><td>: PCM</td></tr>\r\n</table>\r\n",
                MainForm.SetInfoText(Raw, true));
            // Blank input gives no HTML.
            Assert.Null(MainForm.SetInfoText(" ", true));
        }
    }

    [Fact]
    public void PanelListsKeyedExtensionsAndKeepsItsTicks()
    {
        using (new MainForm(new string[0]))
        using (new ClassKeys("mitesta", "mitestb"))
        {
            var panel = new Registered("V");
            // Controls[3] is the checked list whose items the panel reads.
            var list = (CheckedListBox)panel.Controls[3];

            // Store: bits by place in the typed list; an extension without a key is left out.
            panel.SetTypes("mitesta,nokey,mitestb", 4, 0);
            // Bit 4 is the third typed place, mitestb, which is second once nokey is dropped, so
            // Bits reads 2.
            Assert.Equal("mitesta,mitestb", panel.Exts);
            Assert.Equal(2, panel.Bits);

            panel.SetTypes(panel.Exts, -1, 1);
            // -1 sets every bit, so both places are ticked: 1 + 2 = 3.
            Assert.Equal(3, panel.Bits);
            panel.SetTypes(null, 0, 3);
            Assert.Equal(2, panel.Bits);

            // Typed: ticks follow the names; dots and doubled commas separate.
            panel.Controls[1].Text = ".mitestb,,mitesta.mitestb";
            // Dots and commas both separate, empty names are skipped, and a duplicate is kept
            // once. mitestb keeps its tick and is now first, so Bits is 1.
            panel.SetTypes(null, 0, 2);
            Assert.Equal("mitestb,mitesta", panel.Exts);
            Assert.Equal(1, panel.Bits);
            // The box text is rewritten with dots turned into commas and the doubled comma made
            // single.
            Assert.Equal(",mitestb,mitesta,mitestb", panel.Controls[1].Text);

            // Associations: ticks those registered now.
            MainForm.Associate("mitesta,mitestb", 1);
            // Only mitesta is registered now, and it is second in the list, so Bits is 2.
            panel.SetTypes(panel.Exts, 0, 4);
            Assert.Equal(2, panel.Bits);

            list.Items.Clear();
            // An empty list gives null rather than an empty string.
            Assert.Null(panel.Exts);
        }
    }

    [Fact]
    public void LibraryIsFoundInTheGivenFolderOrBelowIt()
    {
        // With true the folder itself is searched. With false, subfolders are searched as well, so
        // the exe folder is found from its parent. A new empty folder gives null.
        Assert.Equal(JobTests.Folder, MediaInfo.FindMediaPath(JobTests.Folder, true));
        Assert.Equal(JobTests.Folder, MediaInfo.FindMediaPath(Path.GetDirectoryName(JobTests.Folder), false));
        using (new InFolder())
            Assert.Null(MediaInfo.FindMediaPath(Directory.GetCurrentDirectory(), false));
    }

    [Fact]
    public void BoundsAreKeptInsideTheWorkArea()
    {
        Rectangle work = SystemInformation.WorkingArea;
        // An oversized rectangle becomes the working area, one past the bottom right is moved back
        // to its corner, and one already inside stays put.
        Assert.Equal(work, Common.TestBounds(new Rectangle(-50, -50, work.Width + 100, work.Height + 100)));
        Assert.Equal(new Rectangle(work.Right - 200, work.Bottom - 100, 200, 100), Common.TestBounds(new Rectangle(work.Right, work.Bottom + 5, 200, 100)));
        Assert.Equal(new Rectangle(work.Left + 1, work.Top + 1, 200, 100), Common.TestBounds(new Rectangle(work.Left + 1, work.Top + 1, 200, 100)));
    }
}
