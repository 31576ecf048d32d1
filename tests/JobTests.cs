using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

    static JobTests()
    {
        // As Program.Main does: the settings and the library are looked for beside the exe.
        Directory.SetCurrentDirectory(Folder);
    }

    [Fact]
    public void StartFindsTheLibraryAndShowsAFile()
    {
        Assert.Equal("", MediaInfo.FindMediaPath(AppSettings.GetString("LibraryPath"), true));
        Assert.True(MediaInfo.IsOpen);

        string wav = Media.Wave("start.wav");
        using (var form = new MainForm(new[] { wav }))
        {
            Assert.Equal("Media Info. start.wav", form.Text);
            Assert.Contains("\r\nAudio\r\n", form.Controls[1].Controls[0].Text);
        }
    }
}
