using System;
using System.IO;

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
