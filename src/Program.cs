/*
 * Starts the program: it sets the working directory to the executable's folder and, when started
 * without arguments, either brings an existing window to the front or records the install path in
 * the registry. It then picks a UI language, copies that language's strings into MainForm by field
 * name, locates the media library and runs the main form. AppSettings is first touched after the
 * directory change, so its settings file is read from the executable's folder.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

internal static class Program
{
    [DllImport("User32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    [DllImport("User32.dll")]
    private static extern void SetForegroundWindow(IntPtr hWnd);

    [DllImport("User32.dll")]
    private static extern void ShowWindow(IntPtr hWnd, Int32 cmdShow);

    [STAThread]
    public static void Main(String[] args)
    {
        Boolean first = false;
        String path;

        // This must come first, because AppSettings and the relative file names used later depend
        // on the current directory.
        Directory.SetCurrentDirectory(path = Path.GetDirectoryName(Application.ExecutablePath));

        if (args.Length == 0)
        {
            // Single-instance handling applies only to an argument-less start unless RunMultiple
            // is true.
            if (!AppSettings.GetState("RunMultiple"))
            {
                Thread.Sleep(200);
                // The current process has no window yet, so its MainWindowHandle is zero and it is
                // skipped, leaving only other instances to be activated.
                Process[] processes = Process.GetProcessesByName("MediaInfo");

                foreach (Process p in processes)
                {
                    // A process can exit or deny access between enumeration and this check; such
                    // failures skip that process.
                    try
                    {
                        IntPtr window = (!p.HasExited ? p.MainWindowHandle : IntPtr.Zero);

                        if (window != IntPtr.Zero)
                        {
                            // ShowWindow command 9 is the Win32 SW_RESTORE value, which brings a
                            // minimized window back before it is focused.
                            if (IsIconic(window))
                                ShowWindow(window, 9);

                            SetForegroundWindow(window);

                            return;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            DriveInfo info = new DriveInfo(path);

            // The path is stored only for a fixed drive that either has an empty volume label or
            // matches the first three characters of the system directory.
            if (info.DriveType == DriveType.Fixed)
                if (String.IsNullOrEmpty(info.VolumeLabel) || Common.TheSame(info.Name, Common.Substring(Environment.SystemDirectory, 3)))
                {
                    RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Alrotor'S.oftware\\MediaInfo Plus");
                    // first is true only when no path was recorded before; it later decides
                    // whether the help text is opened.
                    first = Common.IsEmpty((String) key.GetValue(null));
                    key.SetValue(null, path);
                    key.Close();
                }
        }

        String defaultName = CultureInfo.CurrentCulture.EnglishName;
        Int32 j = defaultName.IndexOf('(');

        // The culture's English name is cut at the parenthesis, so the region part is dropped
        // before it is compared with the language names.
        if (j > 0)
            defaultName = Common.Substring(defaultName, j);

        String setName = AppSettings.GetString("SetLanguage");
        Type langType = null;

        if (setName != "English")
        {
            Type french = typeof(French);
            Type russian = typeof(Russian);

            // An explicit French or Russian setting wins. Otherwise the culture name decides, and
            // with no match langType stays null and the built-in strings remain.
            langType = setName == "French" ? french : setName == "Russian" ? russian : defaultName == "French" ? french : defaultName == "Russian" ? russian : null;
        }

        if (langType != null)
            foreach (FieldInfo f in langType.GetFields (BindingFlags.Public | BindingFlags.Static))
                MainForm.SetTypeField(f.Name, f.GetValue(null));

        Application.EnableVisualStyles();

        // A found library path is written back to the settings so that it is saved with them.
        String library = MediaInfo.FindMediaPath(AppSettings.GetString("LibraryPath"), true);
        MainForm form = new MainForm(args);

        if (library == null)
        {
            // Without a library, the button handler runs first; the program quits only if
            // MediaInfo is still not open afterwards.
            form.Button_Clicked(null, null);

            if (!MediaInfo.IsOpen)
            {
                MessageBox.Show(MainForm.FindDll, MainForm.Caption);

                if (first)
                    OpenProcess("MediaInfo.txt");

                return;
            }
        }
        else
            AppSettings.SetString("LibraryPath", library);

        // When the Windows session ends, MainForm.Exit is called with false.
        SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

        Application.Run(form);
    }

    private static void SystemEvents_SessionEnding(Object sender, SessionEndingEventArgs ea)
    {
        MainForm.Exit(false);
    }

    public static void OpenProcess(String command)
    {
        try
        {
            // Process.Start opens the command through the shell, and any failure is ignored.
            Process.Start(command);
        }
        catch
        {
        }
    }
}

/// <summary>
/// Holds the Russian UI text; Main copies each field by name into MainForm when this language is
/// selected.
/// </summary>
internal static class Russian
{
    public static String Caption = "Медиа Инфо";
    public static String Copied = "Скопировано";

    public static String FindDll = "MediaInfo.dll (x86) не найдена";
    public static String Associated = "Выполнено для: {0}";
    public static String CannotMake = "Не могу выполнить.\nЗапустите как администратор";

    public static String Caption_File = "Открыть файл";
    public static String Filter_Video = "Видео файлы";
    public static String Filter_Audio = "Аудио файлы";
    public static String Filter_Media = "Медиа Инфо";
    public static String Filter_Files = "Вce файлы";

    public static String Control_ToPrev = "Прежние";
    public static String Control_MakeIt = "Выполнить";
    public static String Control_Exit = "Выйти";
    public static String Control_Open = "Открыть";
    public static String Control_Copy = "Скопировать";
    public static String Control_Plus = "Изменённый";
    public static String Control_Wrap = "Переносить";
    public static String Control_Site = "Сайт";

    public static String ToolTip_ForAll = "Отметить все. Shift - Убрать";
    public static String ToolTip_BoxAll = "Разделённые запятой расширения";
    public static String ToolTip_SetAll = "Вписать набранные расширения";
    public static String ToolTip_ToPrev = "На прежние значения. Shift - Текущие";
    public static String ToolTip_MakeIt = "Ассоциировать или убрать. Shift - Запомнить";
    public static String ToolTip_Site = "Посетить сайт автора";
    public static String ToolTip_Exit = "Выйти из программы (Alt-F4). Shift - Перезапустить";
    public static String ToolTip_Open = "Открыть файл для инфо (Ctrl-O). Shift - Ассоциировать";
    public static String ToolTip_Copy = "Скопировать в буфер обмена (Ctrl-C). Shift - Html";
    public static String ToolTip_Wrap = "Длинные строки на следующую строку (Alt-W)";
    public static String ToolTip_Plus = "Изменить оригинальный текст Media Info (Alt-M)";
}
