/*
 * Drives MainForm the way a user would and checks the results: the caption, the info text box, the
 * clipboard, the registry, the settings file, the painted background and the window bounds. Keys
 * and drops reach the form's non-public handlers through the FormInput helpers. Each test class
 * constructor makes the exe's folder current and reloads the settings, so every test starts from
 * the values LoadValues(true) gives. AppSettings and MediaInfo are used through static members,
 * which is why the assembly attribute turns off parallel runs. Some tests switch the current
 * folder with InFolder or make registry keys with ClassKeys, and both are undone on dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the program, each through MainForm as Program.Main makes it, on default
/// settings and with the exe's folder as the current one.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Taken from the assembly that holds MainForm, so it is the program's folder rather than the
    /// test runner's. InFolder.Dispose and RuleTests return to it.
    /// </summary>
    internal static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);

    public JobTests()
    {
        // As Program.Main does: the settings and the library are looked for beside the exe.
        Directory.SetCurrentDirectory(Folder);
        // xUnit builds a new instance for each test, so this reload runs before every test and
        // undoes the values that earlier tests set.
        AppSettings.LoadValues(true);
    }

    [Fact]
    public void StartFindsTheLibraryAndShowsAFile()
    {
        // Loads the library as startup does, from the configured LibraryPath. The form below can
        // only fill its text once MediaInfo is open.
        Assert.Equal("", MediaInfo.FindMediaPath(AppSettings.GetString("LibraryPath"), true));
        Assert.True(MediaInfo.IsOpen);

        // A path in the argument array is shown at once, like a file named on the command line.
        using (var form = new MainForm(new[] { Media.Wave("start.wav") }))
        {
            Assert.Equal("Media Info. start.wav", form.Text);
            // A section heading in the text shows that the library actually read the WAV.
            Assert.Contains("\r\nAudio\r\n", form.Box().Text);
        }
    }

    [Fact]
    public void OnlyOneDroppedFileIsShown()
    {
        using (var form = new MainForm(new string[0]))
        {
            string caption = form.Text;
            // Dropping two files at once is expected to be ignored, so the caption stays as it
            // was.
            form.Drop(Media.Wave("one.wav"), Media.Wave("two.wav"));
            Assert.Equal(caption, form.Text);
            form.Drop(Media.Wave("one.wav"));
            Assert.Equal("Media Info. one.wav", form.Text);
        }
    }

    [Fact]
    public void RealTypeIsNamedInTheCaptionUntilAltE()
    {
        string wav = Media.Wave("riff.wav");
        // The copy has WAV content under a .mkv name.
        string mkv = Path.ChangeExtension(wav, "mkv");
        File.Copy(wav, mkv, true);
        string avi = Path.Combine(Path.GetTempPath(), "ebml.avi");
        // Writes a few header bytes under an .avi name. The assertions expect the library to
        // report a type that differs from that name.
        File.WriteAllBytes(avi, new byte[] { 0x1A, 0x45, 0xDF, 0xA3, 0x8F, 0x42, 0x82, 0x88, 0x6D, 0x61, 0x74, 0x72, 0x6F, 0x73, 0x6B, 0x61, 0x42, 0x87, 0x81, 0x04 });

        using (var form = new MainForm(new[] { mkv }))
        {
            // When the content does not match the extension, the real type follows the file name
            // in brackets.
            Assert.Equal("Media Info. riff.mkv (avi)", form.Text);
            form.Drop(avi);
            Assert.Equal("Media Info. ebml.avi (mkv)", form.Text);
            // Alt-E is expected to turn the bracketed type off, so the same mkv then shows its
            // plain name.
            form.Key(Keys.Alt | Keys.E);
            form.Drop(mkv);
            Assert.Equal("Media Info. riff.mkv", form.Text);
        }
    }

    [Fact]
    public void AltMCyclesTheTextModesAndAltWWraps()
    {
        using (var form = new MainForm(new[] { Media.Wave("modes.wav") }))
        {
            // In the default mode a heading is underlined with one dash per letter. The first
            // Alt-M turns ChangedPlus off and lengthens the underline by one dash. The second
            // turns Enhancement off and shows the raw text with no underline.
            Assert.Contains("\r\nAudio\r\n-----\r\n", form.Box().Text);
            form.Key(Keys.Alt | Keys.M);
            Assert.False(AppSettings.GetState("ChangedPlus"));
            Assert.Contains("\r\nAudio\r\n------\r\n", form.Box().Text);
            form.Key(Keys.Alt | Keys.M);
            Assert.False(AppSettings.GetState("Enhancement"));
            Assert.DoesNotContain("-----", form.Box().Text);

            // Alt-W turns word wrap on in the box and stores that as WordWrapped.
            form.Key(Keys.Alt | Keys.W);
            Assert.True(form.Box().WordWrap);
            Assert.True(AppSettings.GetState("WordWrapped"));
        }
    }

    [Fact]
    public void CtrlCCopiesTheSelectionThenAllAfterEsc()
    {
        using (var form = new MainForm(new[] { Media.Wave("copy.wav") }))
        {
            // The Copy button takes a click only when it can be seen.
            form.Show();
            // Selects the first seven characters, which are the word General that opens the text.
            form.Box().Select(0, 7);
            form.Key(Keys.Control | Keys.C);
            Assert.Equal("General", Clipboard.GetText());
            // Escape is expected to clear the selection, after which Ctrl-C copies the whole text.
            form.Key(Keys.Escape);
            form.Key(Keys.Control | Keys.C);
            Assert.Equal(form.Box().Text, Clipboard.GetText());
        }
    }

    [Fact]
    public void MakeItRegistersTheTickedAndRemovesTheOthers()
    {
        // Makes two extension keys under HKEY_CLASSES_ROOT and deletes them, together with their
        // file-type keys, at the end.
        using (new ClassKeys("mitesta", "mitestb"))
        {
            // The number is a bit mask over the places in the comma list: 1 ticks the first place,
            // 2 the second. An unticked extension is unregistered.
            Assert.True(MainForm.Associate("mitesta,mitestb", 1));
            Assert.True(MainForm.Registered("mitesta", false));
            Assert.False(MainForm.Registered("mitestb", false));
            // The open command runs the exe with the file path as its quoted argument.
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(MainForm.GetPath("mitesta") + "\\command"))
                Assert.Equal("\"" + Application.ExecutablePath + "\" \"%l\"", command.GetValue(null));

            Assert.True(MainForm.Associate("mitesta,mitestb", 2));
            Assert.False(MainForm.Registered("mitesta", false));
            Assert.True(MainForm.Registered("mitestb", false));

            // An unticked extension whose key is gone counts as not registered.
            Assert.True(MainForm.Associate("mitestnokey,mitesta", 2));
            // Here mitesta is in second place, so bit 2 ticks it and it is registered again.
            Assert.True(MainForm.Registered("mitesta", false));
        }
    }

    [Fact]
    public void CtrlSSavesAndCtrlDReloadsOnlyKnownKeys()
    {
        using (var form = new MainForm(new string[0]))
        using (new InFolder())
        {
            // Saves Red with Ctrl-S, then appends lines to the saved file by hand and changes the
            // live value to Blue.
            AppSettings.SetString("InLightMode", "Red");
            form.Key(Keys.Control | Keys.S);
            // Appends an unknown key, a value with a trailing comment and a FilesFolder line.
            File.AppendAllText("MediaInfo.ini", "Unknown = 1\r\nFilterIndex = 2 ; a comment\r\nFilesFolder=/tmp\r\n");
            AppSettings.SetString("InLightMode", "Blue");

            // Ctrl-D reloads from the file. The saved Red returns, the comment is cut off, the
            // unknown key is not taken in, and FilesFolder reads back empty.
            form.Key(Keys.Control | Keys.D);
            Assert.Equal("Red", AppSettings.GetString("InLightMode"));
            Assert.Equal("2", AppSettings.GetString("FilterIndex"));
            Assert.Equal("", AppSettings.GetString("FilesFolder"));
            Assert.Null(AppSettings.GetString("Unknown"));

            // Ctrl-Shift-D is expected to restore the defaults, in which InLightMode is Linen.
            form.Key(Keys.Control | Keys.Shift | Keys.D);
            Assert.Equal("Linen", AppSettings.GetString("InLightMode"));
            // Alt-R turns RunMultiple on and the file is written again. The unknown key from the
            // earlier reload is not written back.
            form.Key(Keys.Alt | Keys.R);
            Assert.Contains("RunMultiple = True", File.ReadAllText("MediaInfo.ini"));
            Assert.DoesNotContain("Unknown", File.ReadAllText("MediaInfo.ini"));
        }
    }

    [Fact]
    public void BackgroundFollowsTheColourKeys()
    {
        using (var form = new MainForm(new string[0]))
        {
            // Active colour at InLightLuma 200 of 240; light colours put the lighter end first.
            form.Key(Keys.Alt | Keys.N);
            // Each check repaints through PaintBack into a fresh bitmap. Corners (0,0) and (99,99)
            // sample the two ends of the background.
            Assert.InRange(Painted().GetPixel(99, 99).GetBrightness(), 0.82, 0.85);
            form.Key(Keys.Alt | Keys.U);
            Assert.InRange(Painted().GetPixel(0, 0).GetBrightness(), 0.40, 0.43);

            // Alt-A gives gray at the top left and a lighter far corner. Alt-U then gives Linen at
            // the far corner and a lighter top left.
            form.Key(Keys.Alt | Keys.A);
            Bitmap gray = Painted();
            Near(Color.Gray, gray.GetPixel(0, 0));
            Assert.True(gray.GetPixel(99, 99).GetBrightness() > 0.85);
            form.Key(Keys.Alt | Keys.U);
            Bitmap linen = Painted();
            Near(Color.Linen, linen.GetPixel(99, 99));
            Assert.True(linen.GetPixel(0, 0).GetBrightness() > Color.Linen.GetBrightness());

            // A random hue keeps the luminance; Alt-N draws another.
            form.Key(Keys.Alt | Keys.O);
            // The three draws are kept as ARGB values. More than one distinct value shows that
            // Alt-N gave a new hue, while the brightness stays in a narrow band.
            var colours = new HashSet<int>();
            for (int i = 0; i < 3; i++)
            {
                form.Key(Keys.Alt | Keys.N);
                Color c = Painted().GetPixel(99, 99);
                Assert.InRange(c.GetBrightness(), 0.92, 0.96);
                colours.Add(c.ToArgb());
            }
            Assert.True(colours.Count > 1);
        }
    }

    [Fact]
    public void AltKeysMoveTheWindowAndCtrlAltSnapsIt()
    {
        Rectangle work = SystemInformation.WorkingArea;
        using (var form = new MainForm(new string[0]))
        {
            // From (50,40), Alt-Home moves up and left by 10 to (40,30), and Alt-NumPad6 moves
            // right by 10 to (50,30).
            form.DesktopBounds = new Rectangle(50, 40, 600, 450);
            form.Key(Keys.Alt | Keys.Home);
            Assert.Equal(new Point(40, 30), form.DesktopBounds.Location);
            form.Key(Keys.Alt | Keys.NumPad6);
            Assert.Equal(new Point(50, 30), form.DesktopBounds.Location);
            // Ctrl-Alt-PageDown snaps to the bottom right of the working area and Ctrl-Alt-Clear
            // centres the window. For a 1920x1040 area at the origin, the centred location is
            // (660,295).
            form.Key(Keys.Control | Keys.Alt | Keys.PageDown);
            Assert.Equal(new Point(work.Width - 600, work.Height - 450), form.DesktopBounds.Location);
            form.Key(Keys.Control | Keys.Alt | Keys.Clear);
            Assert.Equal(new Point((work.Width - 600) / 2, (work.Height - 450) / 2), form.DesktopBounds.Location);
        }

        // Saved bounds far off screen are expected to be pulled back inside the working area when
        // the form is built.
        AppSettings.SetString("MFormBounds", "5000, 5000, 600, 450");
        using (var form = new MainForm(new string[0]))
            Assert.True(work.Contains(form.Bounds));
    }

    [Fact]
    public void RussianTextsReachEveryControl()
    {
        // Keeps the English value of every public static field of MainForm, so the finally block
        // can restore them for the tests that follow.
        FieldInfo[] fields = typeof(MainForm).GetFields(BindingFlags.Public | BindingFlags.Static);
        object[] english = Array.ConvertAll(fields, f => f.GetValue(null));
        try
        {
            // As Program.Main does for SetLanguage = Russian.
            foreach (FieldInfo f in typeof(Russian).GetFields(BindingFlags.Public | BindingFlags.Static))
                MainForm.SetTypeField(f.Name, f.GetValue(null));

            using (var form = new MainForm(new[] { Media.Wave("russian.wav") }))
            {
                Assert.Equal("Медиа Инфо. russian.wav", form.Text);
                // Controls[2] holds the Open button. The Registered panel built here picks up the
                // texts too.
                Assert.Equal("Открыть", form.Controls[2].Controls["Open"].Text);
                Assert.Equal("Выполнить", new Registered("V").Controls["MakeIt"].Text);
            }
        }
        finally
        {
            // Restores the English texts even when an assertion fails.
            for (int i = 0; i < fields.Length; i++)
                fields[i].SetValue(null, english[i]);
        }
    }

    [Fact]
    public void HelpFileLiesBesideTheExe()
    {
        // The help text is expected to mention F1.
        Assert.Contains("F1", File.ReadAllText(Path.Combine(Folder, "MediaInfo.txt")));
    }

    [Fact]
    public void ExitSavesTheSettingsOnce()
    {
        using (new InFolder())
        {
            try
            {
                AppSettings.SetString("FilterIndex", "3");
                MainForm.Exit(false);
                AppSettings.SetString("FilterIndex", "4");
                // The second Exit must not write again, so the file keeps 3 rather than 4.
                MainForm.Exit(false);
                Assert.Contains("FilterIndex = 3", File.ReadAllText("MediaInfo.ini"));
            }
            finally
            {
                // Exit frees the library and stops painting: the tests after this one need both.
                typeof(MainForm).GetField("exitIsDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                // Reopens the library from the exe folder.
                MediaInfo.FindMediaPath(Folder, false);
            }
        }
    }

    /// <summary>
    /// Passes when each RGB channel is within 2 of the expected value.
    /// </summary>
    static void Near(Color expected, Color actual)
    {
        Assert.InRange(actual.R, expected.R - 2, expected.R + 2);
        Assert.InRange(actual.G, expected.G - 2, expected.G + 2);
        Assert.InRange(actual.B, expected.B - 2, expected.B + 2);
    }

    /// <summary>
    /// Paints the form background into a 100x100 bitmap, so that (0,0) and (99,99) sample its two
    /// ends.
    /// </summary>
    static Bitmap Painted()
    {
        var bitmap = new Bitmap(100, 100);
        using (Graphics g = Graphics.FromImage(bitmap))
            MainForm.PaintBack(new Rectangle(0, 0, 100, 100), g);
        return bitmap;
    }
}
