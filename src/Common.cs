/*
 * Null-tolerant string helpers and the splitter for "name = value" lines, color shifts done
 * through Shlwapi's HLS conversions, and placement of forms inside the working area. MediaInfo
 * keeps one native MediaInfo handle in a static field: FindMediaPath creates it, GetInfo uses it
 * for each file, and Dispose releases it. The two enums share one numbering, so equal values name
 * the same direction.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
/// <summary>
/// Values follow the numeric keypad: 1 End, 2 Down, 3 PageDown, 4 Left, 6 Right, 7 Home, 8 Up, 9
/// PageUp. Next and Prior are aliases sharing 3 and 9.
/// </summary>
internal enum MoveKeys { End = 1, Down, PageDown, Next = PageDown, Left, Right = Left + 2, Home, Up, PageUp, Prior = PageUp }
/// <summary>
/// Same keypad numbering as MoveKeys, so Top and MoveKeys.Up are both 8; 5, which MoveKeys skips,
/// is Center.
/// </summary>
internal enum ScreenPosition { Top = 8, Left = 4, Right = 6, Bottom = 2, LeftTop = 7, RightTop = 9, LeftBottom = 1, RightBottom = 3, Center = 5 }
internal static class Common {
    [DllImport("Shlwapi.dll")]
    public static extern int ColorHLSToRGB(short hue, short lum, short sat);
    [DllImport("Shlwapi.dll")]
    public static extern void ColorRGBToHLS(int rgb, out int hue, out int lum, out int sat);
    [DllImport("Shlwapi.dll")]
    public static extern int ColorAdjustLuma(int rgb, int value, bool scale);
    /// <summary>
    /// Null passes through unchanged, which lets Length and IsEmpty accept null.
    /// </summary>
    public static string Trim(string str) {
        return (str != null ? str.Trim() : str);
    }
    public static int Length(string str) {
        return (str != null ? str.Length : 0);
    }
    public static bool IsEmpty(string str) {
        return (Length(Trim(str)) == 0);
    }
    public static bool TheSame(string a, string b) {
        return (String.Compare(a, b, true) == 0);
    }
    /// <summary>
    /// Tests the raw first character, so StartsWith(" #x", '#') is false.
    /// </summary>
    public static bool StartsWith(string str, char chr) {
        return (!IsEmpty(str) && (str[0] == chr));
    }
    /// <summary>
    /// Keeps the first count characters and trims them. A negative count or a shorter string keeps
    /// the whole string, only trimmed, which covers IndexOf returning -1 in GetParts.
    /// </summary>
    public static string Substring(string str, int count) {
        return Trim((count >= 0 && Length(str) > count) ? str.Substring(0, count) : str);
    }
    /// <summary>
    /// Blank parts are dropped: AddNext(null, "mp4", ",") gives "mp4", and AddNext("mp4", "mkv",
    /// ",") gives "mp4,mkv".
    /// </summary>
    public static string AddNext(string prev, string next, string plus) {
        return IsEmpty(next) ? prev : (IsEmpty(prev) ? next : prev + plus + next);
    }
    /// <summary>
    /// Cuts the line at rem, then splits it at the first chr that has whitespace right before it.
    /// For "url=x = y" the first '=' follows 'l' and is skipped, so name is "url=x" and data is
    /// "y". "a=b" yields nothing. maxLength keeps the longest name across calls. Returns true only
    /// for non-blank data, though name may still be set when it returns false.
    /// </summary>
    public static bool GetParts(string line, char chr, char rem, out string name, out string data, ref int maxLength) {
        name = data = null;
        line = Substring(line, line.IndexOf(rem));
        int start = 0, idx;
        while ((idx = line.IndexOf(chr, start)) > 0 && !char.IsWhiteSpace(line, idx - 1)) {
            start = idx + 1;
        }
        if (idx > 0) {
            name = Substring(line, idx);
            data = line.Substring(idx + 1).Trim();
            maxLength = Math.Max(maxLength, name.Length);
        }
        return !IsEmpty(data);
    }
    public static bool IsEmpty(Color color) {
        return color.IsEmpty || color.ToArgb() == 0;
    }
    /// <summary>
    /// Keeps the luminance and replaces the hue. Saturation is raised to at least 24, since a grey
    /// with saturation 0 shows no hue.
    /// </summary>
    public static Color GetHueColor(Color color, int hue) {
        int oldHue, lum, sat;
        ColorRGBToHLS(color.ToArgb(), out oldHue, out lum, out sat);
        return FromRGB(ColorHLSToRGB((short)hue, (short)lum, (short)Math.Max(sat, 24)));
    }
    public static Color GetLumColor(Color color, int lum) {
        int hue, oldLum, sat;
        ColorRGBToHLS(color.ToArgb(), out hue, out oldLum, out sat);
        return FromRGB(ColorHLSToRGB((short)hue, (short)lum, (short)Math.Max(sat, 4)));
    }
    /// <summary>
    /// value is multiplied by 10, so 5 is passed as 50.
    /// </summary>
    public static Color ColorAdjustLuma(Color color, int value) {
        return FromRGB(ColorAdjustLuma(color.ToArgb(), (value * 10), true));
    }
    /// <summary>
    /// Reads the low byte as blue, the next as green and the third as red, and drops the top byte,
    /// so the color is opaque. On a little-endian machine, 0x00112233 gives R 0x11, G 0x22, B 0x33.
    /// </summary>
    public static Color FromRGB(int rgb) {
        byte[] bytes = BitConverter.GetBytes(rgb);
        return Color.FromArgb(bytes[2], bytes[1], bytes[0]);
    }
    public static bool HasShift {
        get { return ((Control.ModifierKeys & Keys.Shift) != 0); }
    }
    /// <summary>
    /// Size is cut first so the moves below can fit it. In a 1000-wide area, X 900 with width 300
    /// gives Right 1200, so X becomes 700.
    /// </summary>
    public static Rectangle TestBounds(Rectangle test) {
        Rectangle work = SystemInformation.WorkingArea;
        if (test.Width > work.Width) {
            test.Width = work.Width;
        }
        if (test.Height > work.Height) {
            test.Height = work.Height;
        }
        if (test.Left < work.Left) {
            test.X = work.Left;
        }
        if (test.Right > work.Right) {
            test.X = work.Right - test.Width;
        }
        if (test.Top < work.Top) {
            test.Y = work.Top;
        }
        if (test.Bottom > work.Bottom) {
            test.Y = work.Bottom - test.Height;
        }
        return test;
    }
    /// <summary>
    /// With full set, or for Center, the form snaps to that edge; otherwise it is nudged 10 pixels
    /// toward it, without clamping.
    /// </summary>
    public static void MoveInScreen(Form form, ScreenPosition edge, bool full) {
        Rectangle rect = form.DesktopBounds;
        if (full || edge == ScreenPosition.Center) {
            Rectangle screen = SystemInformation.WorkingArea;
            int maxX = screen.Width - rect.Width;
            int maxY = screen.Height - rect.Height;
            switch (edge) {
                case ScreenPosition.Top: rect.Y = 0; break;
                case ScreenPosition.Left: rect.X = 0; break;
                case ScreenPosition.Right: rect.X = maxX; break;
                case ScreenPosition.Bottom: rect.Y = maxY; break;
                case ScreenPosition.LeftTop: rect.X = 0; rect.Y = 0; break;
                case ScreenPosition.RightTop: rect.X = maxX; rect.Y = 0; break;
                case ScreenPosition.LeftBottom: rect.X = 0; rect.Y = maxY; break;
                case ScreenPosition.RightBottom: rect.X = maxX; rect.Y = maxY; break;
                case ScreenPosition.Center: rect.X = maxX / 2; rect.Y = maxY / 2; break;
            }
        } else {
            switch (edge) {
                case ScreenPosition.Top: rect.Y -= 10; break;
                case ScreenPosition.Left: rect.X -= 10; break;
                case ScreenPosition.Right: rect.X += 10; break;
                case ScreenPosition.Bottom: rect.Y += 10; break;
                case ScreenPosition.LeftTop: rect.X -= 10; rect.Y -= 10; break;
                case ScreenPosition.RightTop: rect.X += 10; rect.Y -= 10; break;
                case ScreenPosition.LeftBottom: rect.X -= 10; rect.Y += 10; break;
                case ScreenPosition.RightBottom: rect.X += 10; rect.Y += 10; break;
            }
        }
        form.DesktopBounds = rect;
    }
}
static class MediaInfo {
    private static IntPtr handle;
    [DllImport("MediaInfo.dll")]
    private static extern IntPtr MediaInfo_New();
    [DllImport("MediaInfo.dll")]
    private static extern void MediaInfo_Close(IntPtr handle);
    [DllImport("MediaInfo.dll")]
    private static extern void MediaInfo_Delete(IntPtr handle);
    [DllImport("MediaInfo.dll")]
    private static extern IntPtr MediaInfo_Inform(IntPtr handle, IntPtr reserved);
    [DllImport("MediaInfo.dll")]
    private static extern int MediaInfo_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string filePath);
    public static bool IsOpen {
        get { return (handle != IntPtr.Zero); }
    }
    public static void Dispose() {
        if (IsOpen) {
            MediaInfo_Delete(handle);
        }
    }
    /// <summary>
    /// Depth-first search for a folder whose MediaInfo.dll yields a handle. A blank folder searches
    /// the current directory's subfolders. Only the outer call passes start, so the Program Files
    /// fallback runs once. Returns the folder, or null.
    /// </summary>
    public static string FindMediaPath(string folder, bool start) {
        bool empty = Common.IsEmpty(folder);
        if (System.IO.File.Exists(System.IO.Path.Combine(folder, "MediaInfo.dll"))) {
            if (!empty) {
                // The folder is added to the process PATH so the DllImport can load MediaInfo.dll
                // by name. The trailing ';' makes the contains test match whole entries.
                string path = Environment.GetEnvironmentVariable("path") ?? "";
                if(!path.EndsWith(";")){ path += ";"; }
                if (!path.ToLower().Contains(folder.ToLower() + ";")) {
                    Environment.SetEnvironmentVariable("path", path + folder);
                }
            }
            try {
                handle = MediaInfo_New();
                if (IsOpen) {
                    return folder;
                }
            } catch { }
        }
        if (empty || System.IO.Directory.Exists(folder)) {
            try {
                foreach (string dir in System.IO.Directory.GetDirectories(empty ? System.IO.Directory.GetCurrentDirectory() : folder)) {
                    string path = FindMediaPath(dir, false);
                    if (path != null) {
                        return path;
                    }
                }
            } catch { }
        }
        if (start) {
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string path = FindMediaPath(pf + " (x86)", false);
            return (path != null ? path : FindMediaPath(pf, false));
        }
        return null;
    }
    /// <summary>
    /// Returns null when there is no handle, the file is missing, opening fails or a call throws.
    /// The report is copied to a managed string before Close.
    /// </summary>
    public static string GetInfo(string filePath) {
        try {
            if (IsOpen && System.IO.File.Exists(filePath) && (MediaInfo_Open(handle, filePath) != 0)) {
                string info = Marshal.PtrToStringUni(MediaInfo_Inform(handle, IntPtr.Zero));
                MediaInfo_Close(handle);
                return info;
            }
        } catch { }
        return null;
    }
}
