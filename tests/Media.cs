using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Writes the media files that the tests give the program.
/// </summary>
static class Media
{
    /// <summary>
    /// A 16-bit mono PCM WAV of a tenth of a second, in the temp folder.
    /// </summary>
    public static string Wave(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), name);
        using (var w = new BinaryWriter(File.Create(path)))
        {
            int data = 4410 * 2;
            w.Write(0x46464952); w.Write(36 + data); w.Write(0x45564157);
            w.Write(0x20746D66); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
            w.Write(0x61746164); w.Write(data);
            for (int i = 0; i < data / 2; i++)
                w.Write((short)(Math.Sin(i * 0.06) * 8000));
        }
        return path;
    }
}

/// <summary>
/// Hands keys and drops to the main form as Windows Forms does.
/// </summary>
static class FormInput
{
    public static TextBox Box(this MainForm form)
    {
        return (TextBox)form.Controls[1].Controls[0];
    }

    public static bool Key(this MainForm form, Keys keys)
    {
        return (bool)Call(form, "ProcessDialogKey", keys);
    }

    public static void Drop(this MainForm form, params string[] paths)
    {
        Call(form, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
    }

    static object Call(MainForm form, string name, object argument)
    {
        return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { argument });
    }
}

/// <summary>
/// A new temp folder as the current one, where the settings file is written; the exe's folder
/// again at the end.
/// </summary>
class InFolder : IDisposable
{
    public InFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(path);
        Directory.SetCurrentDirectory(path);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(JobTests.Folder);
    }
}

/// <summary>
/// HKEY_CLASSES_ROOT keys of made-up extensions, removed at the end with the verbs put under them.
/// </summary>
class ClassKeys : IDisposable
{
    readonly string[] exts;

    public ClassKeys(params string[] exts)
    {
        this.exts = exts;
        foreach (string ext in exts)
            Registry.ClassesRoot.CreateSubKey("." + ext).Close();
    }

    public void Dispose()
    {
        foreach (string ext in exts)
        {
            Registry.ClassesRoot.DeleteSubKeyTree("." + ext, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ext + "file", false);
        }
    }
}
