/*
 * Keeps every setting as a string in one in-memory name/value collection and converts to bool, int
 * or font only when a value is read. The first use of the class runs the static constructor, which
 * loads the defaults and then overlays MediaInfo.ini from the current directory. SaveValues writes
 * the whole collection back to that file in "key = value" form.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;

internal static class AppSettings
{
    /// <summary>
    /// Only keys created by InitValues are known, and LoadValues accepts no others, so every lookup
    /// of a listed key returns a non-null string.
    /// </summary>
    private static NameValueCollection appSettings = new NameValueCollection();

    static AppSettings()
    {
        // LoadValues resolves MediaInfo.ini against the current directory, so that directory must
        // be set before the first access to this class.
        LoadValues(false);
    }

    public static void SetState(String name, Boolean data)
    {
        SetString(name, data.ToString());
    }

    public static String GetString(String name)
    {
        return (appSettings[name]);
    }

    public static void SetString(String name, String data)
    {
        appSettings[name] = data;
    }

    public static Int32 GetInt32(String name)
    {
        return (Int32.Parse(GetString(name)));
    }

    public static Boolean GetState(String name)
    {
        return (Boolean.Parse(GetString(name)));
    }

    /// <summary>
    /// A stored value is parsed in the invariant FontConverter format, such as "Arial, 9pt". An
    /// empty value falls back to the given family and size.
    /// </summary>
    public static Font GetFont(String name, String fontName, Single size)
    {
        String s = GetString(name);

        if (!Common.IsEmpty(s))
            return ((Font) new FontConverter().ConvertFromInvariantString(s));

        return (new Font(fontName, size));
    }

    /// <summary>
    /// This also resets every value, so LoadValues and SaveValues(true) start from these defaults.
    /// </summary>
    public static void InitValues()
    {
        SetString("RunMultiple", "False");
        SetString("WordWrapped", "False");
        SetString("Enhancement", "True");
        SetString("ChangedPlus", "True");
        SetString("RealFileExt", "True");

        SetString("TopLeftEdge", "True");
        SetString("ActiveColor", "True");
        SetString("UseDarkMode", "False");

        SetString("RandomBlack", "False");
        SetString("RandomLight", "False");
        SetString("InBlackMode", "Gray");
        SetString("InLightMode", "Linen");
        SetString("InBlackLuma", "100");
        SetString("InLightLuma", "200");

        SetString("GeneralFont", "Arial, 9pt");
        SetString("TextBoxFont", "Lucida Console, 10pt");

        SetString("MFormBounds", "");
        SetString("FilterIndex", "1");

        SetString("VExtensions", "avi,mkv");
        SetString("AExtensions", "mp3,wav");
        SetString("VAssociated", "3");
        SetString("AAssociated", "0");

        SetString("SetLanguage", "");

        SetString("SectionHtml", "<tr><td><b><u>{0}</u></b></td></tr>");

        SetString("FilesFolder", "");

        SetString("LibraryPath", "");
    }

    public static void LoadValues(Boolean useDefault)
    {
        InitValues();

        String fileName = "MediaInfo.ini";

        // With useDefault, or when there is no file, the defaults just set remain in effect.
        if (useDefault || !File.Exists(fileName))
            return;

        StreamReader s = null;

        try
        {
            String text;
            Int32 width = 0;
            s = new StreamReader(fileName);

            while ((text = s.ReadLine()) != null)
            {
                String key;
                String value;

                // Lines that Common.GetParts rejects are skipped, which lets the file hold blank
                // or unparsed lines.
                if (!Common.GetParts(text, '=', ';', out key, out value, ref width))
                    continue;

                // Unknown keys are dropped. An empty default such as MFormBounds is still
                // non-null, so it can be overwritten.
                if (GetString(key) != null)
                    SetString(key, value);
            }
        }
        catch
        {
        }

        if (s != null)
            s.Close();
    }

    public static void SaveValues(Boolean useDefault)
    {
        if (useDefault)
            InitValues();

        StreamWriter w = null;

        try
        {
            Int32 index = 0;
            w = new StreamWriter("MediaInfo.ini");

            foreach (String key in appSettings.AllKeys)
            {
                // Keys keep their insertion order, so a blank line goes before the 1st, 3rd, 5th
                // key and so on, grouping the entries in pairs.
                if (index++ % 2 == 0)
                    w.WriteLine();

                w.WriteLine(key + " = " + GetString(key));
            }
        }
        catch
        {
        }

        if (w != null)
            w.Close();
    }
}
