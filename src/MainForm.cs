/*
 * Builds and runs the main window of a media information viewer: a read-only text box shows the
 * report that MediaInfo.GetInfo returns for a file chosen by dialog, by drag-and-drop or as the
 * first command-line argument. A bottom bar of buttons and check boxes, plus the shortcuts in
 * ProcessDialogKey, change display options that AppSettings persists along with the form bounds
 * and colours. A hidden first child panel holds two Registered controls fed with the video and
 * audio extension lists, and static helpers here write or remove shell verbs under
 * HKEY_CLASSES_ROOT. The background is a diagonal gradient whose two colours are computed once
 * into static fields and recomputed only after ResetColor clears them. UI strings are public
 * static fields looked up by name through reflection, so labels, tooltips and filter names depend
 * on the Control_, ToolTip_ and Filter_ prefixes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Specialized;

/// <summary>
/// Child order matters throughout: Controls[0] is the hidden SelfPainted panel, Controls[1] hosts
/// the text box, and Controls[2] is the bottom bar that buttons and check boxes are placed on.
/// </summary>
internal class MainForm : Form {
	/// <summary>
	/// Set by the first Exit call so that later calls, including the one from OnClosing during
	/// Application.Exit, do nothing, and PaintBack stops drawing.
	/// </summary>
	private	static bool		exitIsDone;
	private static ToolTip	toolTip;
	private static TextBox 	textBox;
	private static ColorDialog	colorDialog;
	internal static OpenFileDialog	fileDialog;
//------------------
	private static Color	backColor;
	/// <summary>
	/// Gradient end colour; stays empty until the first PaintBack computation, which
	/// OnPaintBackground uses to detect the first paint.
	/// </summary>
	private static Color	nextColor;
//------------------
	private static int		right;
	/// <summary>
	/// Extension that ShowInfo found to mismatch the file's content, shown once as a tooltip after
	/// the next background paint.
	/// </summary>
	private static string	showType;
	private static string	filePath;
	private static string	infoText;
	[DllImport("User32.dll")]
	private static extern IntPtr SendMessage (IntPtr hWnd,int message,IntPtr wParam,IntPtr lParam);

	/// <summary>
	/// Saves settings and disposes the media library exactly once, then restarts the application if
	/// restart is allowed and Shift is held, otherwise exits.
	/// </summary>
	public static void Exit (bool canRestart) {
		if (exitIsDone)
			return;

		exitIsDone = true;

		AppSettings.SaveValues(false);
		MediaInfo.Dispose();

		if (canRestart && Common.HasShift)
			Application.Restart();
		else
			Application.Exit();
	}

	/// <summary>
	/// Reads a public static string field of this class by name; returns null when no such field
	/// exists, so a missing Control_ or ToolTip_ entry yields null text.
	/// </summary>
	private static string GetString (string name) {
		System.Reflection.FieldInfo	f = typeof(MainForm).GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

		return (f == null) ? null : (string)f.GetValue(null);
	}

	/// <summary>
	/// Overwrites a public static field by name and ignores unknown names; a value of the wrong
	/// type makes FieldInfo.SetValue throw.
	/// </summary>
	public static void SetTypeField (string name, object data) {
		System.Reflection.FieldInfo	f = typeof(MainForm).GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

		if (f != null)
			f.SetValue(null, data);
	}
//-------------
	public MainForm (string[] args) {
		// A default font taller than 13 pixels selects the wider control sizes used below.
		bool	isBigFont = (DefaultFont.Height > 13);
		int		pad;
		UserControl		host;
//---------------
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		Icon = new Icon(GetType(), "Project");

		Font = AppSettings.GetFont("GeneralFont", "Arial", 9);

		// Read after Font is assigned, so the padding and bar height follow the configured general
		// font.
		pad = FontHeight;
		DockPadding.All = pad;

		toolTip = new ToolTip();
		toolTip.ShowAlways = true;
//-------------
		host = new SelfPainted();
		host.BorderStyle = BorderStyle.FixedSingle;
		host.Parent = this;
		host.Visible = false;
		host.Bounds = new Rectangle(pad, pad, (isBigFont ? 460 : 420), 300);
//-------------
		textBox = new TextBox();
		host = new UserControl();
		host.Parent = this;
		textBox.Parent = host;
		textBox.ReadOnly = true;
		textBox.Multiline = true;
		textBox.Dock = DockStyle.Fill;
		host.Dock = DockStyle.Fill;
		textBox.ScrollBars = ScrollBars.Vertical;
		textBox.BackColor = SystemColors.Window;
		textBox.Font = AppSettings.GetFont("TextBoxFont", "Lucida Console", 10);
//-------------
		host = new UserControl();
		host.BackColor = Color.Transparent;
		host.Height = pad * 2 + 12;
		host.Dock = DockStyle.Bottom;
		host.Parent = this;
//-------------
		var	wrapBox = AddCheckBox("Wrap");
		CancelButton = AddButton("Exit");
		AcceptButton = AddButton("Open");
		AddButton("Copy");
		var	plusBox = AddCheckBox("Plus");
		plusBox.TextAlign = ContentAlignment.MiddleRight;
		plusBox.CheckAlign = ContentAlignment.MiddleRight;
		// Three states map to settings: Unchecked turns Enhancement off, Indeterminate turns it on
		// with ChangedPlus off, Checked turns both on.
		plusBox.ThreeState = true;
		var siteBox = new LinkLabel();
		// Added through AddControl directly rather than SetControl(ButtonBase), so it is not part
		// of the right-to-left layout; OnSizeChanged centres it.
		AddControl(host, siteBox, "Site");
		siteBox.Top += 1;
		siteBox.LinkClicked += LinkLabel_Clicked;
		siteBox.TextAlign = ContentAlignment.MiddleCenter;
		siteBox.LinkBehavior = LinkBehavior.HoverUnderline;
//-------------
		textBox.WordWrap = wrapBox.Checked = AppSettings.GetState("WordWrapped");

		plusBox.CheckState = (!AppSettings.GetState("Enhancement") ? CheckState.Unchecked : (AppSettings.GetState("ChangedPlus") ? CheckState.Checked : CheckState.Indeterminate));
//-------------
		string	s = AppSettings.GetString("MFormBounds");

		if (Common.IsEmpty(s)) {
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = (isBigFont ? new Size(777, 500) : new Size(700, 450));
		} else {
			StartPosition = FormStartPosition.Manual;
			// Bounds are stored as an invariant RectangleConverter string by GetFormBounds and
			// passed through Common.TestBounds before use.
			Bounds = Common.TestBounds((Rectangle)(new RectangleConverter()).ConvertFromInvariantString(s));
		}
		MinimumSize = (isBigFont ? new Size(680, 500) : new Size(600, 450));
//-------------
		ShowInfo(args.Length == 0 ? null : args[0]);

		// Set last because State_Changed uses it as the signal that construction has finished.
		AllowDrop = true;
	}


//-------------
	private static void LinkLabel_Clicked (object obj, LinkLabelLinkClickedEventArgs ea) {
		// Opens the project page through Program.OpenProcess, adding a language query when Caption
		// matches Russian.Caption.
		Program.OpenProcess("http://www.tools.example/IndexF.html" + (Caption == Russian.Caption ? "?Lang=Russian" : null));
	}

	private void State_Changed (object sender, EventArgs ea) {
		if (!AllowDrop)
			return;

		var	box = (CheckBox)sender;
		// Wrap stores the setting and reapplies the text box indent; Plus stores its three-state
		// value as two settings and rebuilds the report from the cached text of the current file.
		if (box.Name == "Wrap") {
			AppSettings.SetState("WordWrapped", textBox.WordWrap = box.Checked);
			SetTextBoxIndent();
		} else {
			CheckState	state = box.CheckState;

			AppSettings.SetState("Enhancement", state != CheckState.Unchecked);
			AppSettings.SetState("ChangedPlus", state == CheckState.Checked);

			ShowInfo(filePath);
		}
		textBox.Focus();
	}

	internal void Button_Clicked (object sender, EventArgs ea) {
		// A null sender means the library was not found and the Open path is reused to let the
		// user locate MediaInfo.dll.
		bool	findLibrary = (sender == null);
//------------------
		bool	hasShift =  Common.HasShift;

		string	name = (findLibrary) ? "Open" : ((Control)sender).Name;

		// Exit does not return here; with the name "Exit" neither branch below runs.
		if (name == "Exit")
			Exit(true);

		if (name == "Copy") {
			// Shift copies the whole report rendered as an HTML table; otherwise the selection, or
			// all text when nothing is selected.
			string	copy = (hasShift) ? SetInfoText(infoText, true) : ((textBox.SelectionLength == 0) ? textBox.Text : textBox.SelectedText);

			if (!Common.IsEmpty(copy)) {
				Clipboard.SetText(copy);
				ShowText("Copied", true);
			}
			textBox.Focus();
		}
//------------------
		if (name == "Open") {
			// FilterIndex of the "Media" entry in the filter list Video|Audio|Media|Files, reduced
			// by one for each missing extension list; with no audio extensions the list is
			// Video|Media|Files and the index becomes 2.
			int		index = 3;
			bool	missV, missA;
			string	vExts = AppSettings.GetString("VExtensions");
			string	aExts = AppSettings.GetString("AExtensions");

			// A list shorter than three characters counts as missing and is set to empty, which
			// AddToFilter skips.
			if (missV = (Common.Length(vExts) < 3)) {
				index--;
				vExts = "";
			}
			if (missA = (Common.Length(aExts) < 3)) {
				index--;
				aExts = "";
			}
//------------------
			if (hasShift && !findLibrary) {
				Registered	registV, registA;
				Control		host = Controls[0];
				Control.ControlCollection	cols = host.Controls;

				if (cols.Count == 0) {
					Size	size = host.ClientSize;
					int		pad = FontHeight / 2;
					int		mid = size.Width / 2;
					registV = new Registered("V");
					registA = new Registered("A");
					registA.Left = mid - pad;
					// Each control is half the panel width plus half a font height wide, with the
					// audio one starting half a font height left of centre.
					registV.Size = registA.Size = new Size(mid + pad, size.Height);
					registA.Parent = registV.Parent = host;
				} else {
					registV = (Registered)cols[0];
					registA = (Registered)cols[1];
				}
				// Stored association bitmasks are used only when the matching extension list is
				// present; otherwise zero is passed.
				registV.SetTypes(vExts, (missV ? 0 : AppSettings.GetInt32("VAssociated")), 0);
				registA.SetTypes(aExts, (missA ? 0 : AppSettings.GetInt32("AAssociated")), 0);

				host.Visible = true;
				host.Focus();
				return;
			}
//------------------
			OpenFileDialog	dialog = fileDialog;
			if (dialog == null) {
				string	filter = null;

				AddToFilter("Video", vExts, ref filter);
				AddToFilter("Audio", aExts, ref filter);
				AddToFilter("Media", "MediaInfo.dll", ref filter);
				AddToFilter("Files", null, ref filter);

				fileDialog = dialog = new OpenFileDialog();
				dialog.RestoreDirectory = true;
				dialog.Filter = filter;
			}
//------------
			if (findLibrary) {
				dialog.Title = FindDll;
				dialog.FilterIndex = index;
				dialog.FileName = "MediaInfo.dll";
				dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			} else {
				dialog.Title = Caption_File;
				dialog.FilterIndex = AppSettings.GetInt32("FilterIndex");
				dialog.FileName = filePath;
				dialog.InitialDirectory = AppSettings.GetString("FilesFolder");
			}
//------------
			if (dialog.ShowDialog() == DialogResult.OK) {
				string	path = dialog.FileName;
				
				// Choosing MediaInfo.dll in either mode records its folder as the library path
				// instead of showing a report.
				if (findLibrary || Common.TheSame(Path.GetFileName(path), "MediaInfo.dll")) {
					string	p = MediaInfo.FindMediaPath(Path.GetDirectoryName(path), true);

					if (p != null)
						AppSettings.SetString("LibraryPath", p);
				} else {
					// Saved only for ordinary files, so the forced Media index used for locating
					// the library is not remembered.
					AppSettings.SetString("FilterIndex", dialog.FilterIndex.ToString());

					ShowInfo(path);
				}
			}
			textBox.Focus();
		}
	}


	/// <summary>
	/// Builds the HKEY_CLASSES_ROOT path of this program's shell verb for an extension: the
	/// extension's default value names the class key, or "&lt;ext&gt;file" is used when it is
	/// empty, e.g. "mp4" with no default gives "mp4file\shell\" followed by the product name.
	/// Returns null when the extension key does not exist.
	/// </summary>
	public static string GetPath (string ext) {
		RegistryKey	rKey = Registry.ClassesRoot.OpenSubKey("." + ext, false);
		if (rKey == null)
			return null;

		string	name = (string)rKey.GetValue(null);
		rKey.Close();

		return Path.Combine((Common.IsEmpty(name) ? ext + "file" : name), @"shell\" + Application.ProductName);
	}

	/// <summary>
	/// Returns true only when the verb key exists; with delete set it also removes that key and all
	/// its subkeys.
	/// </summary>
	public static bool Registered (string ext, bool delete) {
		string	subKey = GetPath(ext);
		if (subKey == null)
			return false;

		RegistryKey	mainKey = Registry.ClassesRoot;
		RegistryKey	sKey = mainKey.OpenSubKey(subKey, false);
		if (sKey == null)
			return false;

		sKey.Close();

		if (delete)
			mainKey.DeleteSubKeyTree(subKey);

		return true;
	}

	/// <summary>
	/// Bit k of the mask decides the k-th comma-separated extension: for "avi,mkv" with bits 2,
	/// avi's verb is removed and mkv's verb is created with a command line of the quoted executable
	/// path and "%l".
	/// </summary>
	public static bool Associate (string types, int bits) {
		if (Common.IsEmpty(types))
			return true;

		RegistryKey	mainKey = Registry.ClassesRoot;
		string[]	vals = types.Split(",".ToCharArray());

		for (int k = 0; k != vals.Length; k++) {
			string	type = vals[k];
			RegistryKey	sKey1 = null;
			RegistryKey	sKey2 = null;

			try {
				string	subKey = GetPath(type);

				// An extension whose HKEY_CLASSES_ROOT key is missing gives a null path; removal
				// then returns false quietly, while creation throws and ends the loop with false.
				if ((bits & (1 << k)) == 0) {
					Registered(type, true);
				} else {
					sKey1 = mainKey.CreateSubKey(subKey);
					sKey2 = sKey1.CreateSubKey("command");
					sKey2.SetValue(null, "\"" + Application.ExecutablePath + "\" \"%l\"");
				}
			} catch {
				// Any failure stops at once, leaving the extensions already processed in their
				// changed state; the finally block still closes open keys.
				return false;
			} finally {
				if (sKey1 != null)
					sKey1.Close();

				if (sKey2 != null)
					sKey2.Close();
			}
		}

		return true;
	}

//------------------
	private static void AddToFilter (string name, string types, ref string filterText) {
		if (types == "")
			return;

		string	filter = ((types == null) ? "*.*" : (types.Contains(".") ? types : null));

		if (filter == null) {
			string[]	exts = types.Split(",".ToCharArray());

			foreach (string ext in exts) {
				if (filter != null)
					filter += ';';

				filter += "*." + ext;
			}
		}

		if (filterText != null)
			filterText += '|';

		filterText += GetString("Filter_" + name) + '|' + filter;
	}

//------------------
	protected override void OnHandleCreated (EventArgs ea) {
		// A null Tag marks the first showing: the form starts fully transparent and hidden until
		// OnVisibleChanged restores opacity once.
		if (Tag == null) {
			AllowTransparency = true;
			Opacity = 0;
		}
		base.OnHandleCreated(ea);
	}

	protected override void OnLoad (EventArgs ea) {
		if (Tag == null)
			Visible = false;

		SetTextBoxIndent();
				
		base.OnLoad(ea);
	}

	protected override void OnVisibleChanged (EventArgs ea) {
		base.OnVisibleChanged(ea);

		if (Visible && Tag == null) {
			// An empty Tag makes these first-show steps run only once.
			Tag = "";
			Opacity = 1;
			AllowTransparency = false;
		}
	}

	protected override void OnActivated (EventArgs ea) {
		base.OnActivated(ea);

		textBox.Focus();
	}


//------------
	private static string GetDragAndDropPath (DragEventArgs dea) {
		// Only a drop of exactly one file yields a path; anything else gives null, which ShowInfo
		// treats as "just refresh the caption".
		string[]	paths = dea.Data.GetDataPresent(DataFormats.FileDrop) ? (string[])dea.Data.GetData(DataFormats.FileDrop) : null;

		if (paths == null || paths.Length != 1)
			return null;

		return paths[0];
	}

	protected override void OnDragOver (DragEventArgs dea) {
		base.OnDragOver(dea);

		if (GetDragAndDropPath(dea) != null)
			dea.Effect = DragDropEffects.Copy;
	}

	protected override void OnDragDrop (DragEventArgs dea) {
		base.OnDragDrop(dea);

		ShowInfo(GetDragAndDropPath(dea));

		Activate();
	}


//------------
	protected override void OnSizeChanged (EventArgs ea) {
		base.OnSizeChanged(ea);

		GetFormBounds();

		// The Site label is shown only when the gap between Wrap and Plus exceeds 30 pixels, and
		// is centred in that gap, since Wrap sits at the bar's left edge.
		Control.ControlCollection	cols = Controls[2].Controls;
		Control	site = cols["Site"];
		Control	plus = cols["Plus"];
		Control	wrap = cols["Wrap"];

		site.Visible = (plus.Left - wrap.Right > 30);
		site.Left = (plus.Left + wrap.Width - site.Width) / 2;
	}

	/// <summary>
	/// Bounds are saved on every move and resize, but GetFormBounds skips maximised and minimised
	/// states.
	/// </summary>
	protected override void OnMove (EventArgs ea) {
		base.OnMove(ea);

		GetFormBounds();
	}


//------------
	protected override void OnClosing (System.ComponentModel.CancelEventArgs ea) {
		Exit(true);
		base.OnClosing(ea);
	}

	protected override bool ProcessDialogKey (Keys keyData) {
		Keys	keyCode  = (keyData & Keys.KeyCode);
		Keys	modifier = (keyData & Keys.Modifiers);

		// Numpad 5 without NumLock arrives as Clear, so it is mapped back to NumPad5 for window
		// moving.
		if (keyCode == Keys.Clear)
			keyCode = Keys.NumPad5;

		Control host = Controls[0];
//------------
		if (keyCode == Keys.Escape) {
			if (host.Visible)
				host.Visible = false;
			else if (textBox.SelectionLength != 0)
				textBox.SelectionLength = 0;
			else
				if (!textBox.Focused)
					textBox.Focus();
				else {
					return base.ProcessDialogKey(keyData);
				}
			return true;
		}
//------------
		if (keyCode >= Keys.Space) {
			bool	isAlt = (modifier == Keys.Alt);
			bool	hasAlt = ((modifier & Keys.Alt) != 0);
			bool	hasShift = ((modifier & Keys.Shift) != 0);
			bool	hasCtrl =  ((modifier & Keys.Control) != 0);
//------------
		if (keyCode == Keys.F4) {
			Exit(true); return true;
		}
		if (keyCode == Keys.F1) {
			Program.OpenProcess("MediaInfo.txt"); return true;
		}
		if (keyCode == Keys.F2) {
			Program.OpenProcess("MediaInfo.ini"); return true;
		}
		if (keyCode == Keys.F3) {
			Program.OpenProcess(Path.GetDirectoryName(Application.ExecutablePath)); return true;
		}
//------------
			Control.ControlCollection	cols = Controls[2].Controls;
//------------
		if (hasCtrl) {
			bool	isS = (keyCode == Keys.S);

			// Ctrl+S saves and Ctrl+D reloads settings, Shift passed through in both cases; both
			// force the background colour to be recomputed.
			if (isS || keyCode == Keys.D) {
				if (isS)
					AppSettings.SaveValues(hasShift);
				else {
					AppSettings.LoadValues(hasShift);
					fileDialog = null;
				}

				ResetColor(true);
				return true;
			}

			string	name = (keyCode == Keys.O) ? "Open" : ((keyCode == Keys.C) ? "Copy" : null);

			if (name != null) {
				((Button)cols[name]).PerformClick();
				return true;
			}
		}
//------------
		if (isAlt) {
			bool	useDark = AppSettings.GetState("UseDarkMode");
			string	name = (keyCode == Keys.W) ? "Wrap" :
						((keyCode == Keys.M) ? "Plus" :
						((keyCode == Keys.T) ? "TopLeftEdge" :
						((keyCode == Keys.E) ? "RealFileExt" :
						((keyCode == Keys.R) ? "RunMultiple" :
						((keyCode == Keys.U) ? "UseDarkMode" :
						((keyCode == Keys.A) ? "ActiveColor" :
						((keyCode == Keys.O) ? (useDark ? "RandomBlack" : "RandomLight") : null)))))));
			if (name != null) {
				CheckBox	box = cols[name] as CheckBox;

				if (box != null) {
					CheckState	state = box.CheckState;

					// Cycles Unchecked → Checked → Indeterminate (three-state boxes only) →
					// Unchecked, which triggers State_Changed.
					box.CheckState	= ((state == CheckState.Unchecked) ? CheckState.Checked :
										((state == CheckState.Checked && box.ThreeState) ? CheckState.Indeterminate : CheckState.Unchecked));
				} else {
					AppSettings.SetState(name, !AppSettings.GetState(name));

					// Each toggled setting gets its own follow-up: RunMultiple is saved at once,
					// TopLeftEdge reapplies the indent, all others recompute the background
					// colour.
					if (name == "RunMultiple")	AppSettings.SaveValues(false);
					else
					if (name == "TopLeftEdge")	SetTextBoxIndent();
					else						ResetColor(false);

					ShowHelp(name);
				}
				return true;
			}
//------------
			if (keyCode == Keys.C) {
				ColorDialog	dialog = colorDialog;

				if (dialog == null) {
					colorDialog = dialog = new ColorDialog();

					dialog.FullOpen = true;
					dialog.AnyColor = true;
				}
				dialog.Color = backColor;

				if (dialog.ShowDialog(this) == DialogResult.OK) {
					Color	c = dialog.Color;

					if (!Common.IsEmpty(c)) {
						if (AppSettings.GetState("ActiveColor")) {
							int	hue, lum, sat;
							Common.ColorRGBToHLS(c.ToArgb(), out hue, out lum, out sat);
							AppSettings.SetString((useDark ? "InBlackLuma" : "InLightLuma"), lum.ToString());
						}
						else
							AppSettings.SetString((useDark ? "InBlackMode" : "InLightMode"), new ColorConverter().ConvertToInvariantString(c));
						ResetColor(true);
					}
				}
				return true;
			}
//------------
			if (keyCode == Keys.N) {
				ResetColor(false);
				return true;
			}
		}
//------------
			bool	isDigit = ((keyCode >= Keys.PageUp && keyCode <= Keys.Down));
			bool	isNum = ((keyCode > Keys.NumPad0 && keyCode <= Keys.NumPad9));

			// Alt plus numpad 1–9 or a navigation key moves the window to a screen position; the
			// numpad digit is the position value and Ctrl is passed on.
			if (hasAlt && (isNum || isDigit)) {
				Common.MoveInScreen(this, (ScreenPosition)(isNum ? (keyCode - Keys.NumPad0) : (int)Enum.Parse(typeof(MoveKeys), keyCode.ToString())), hasCtrl);
				return true;
			}
		}
		return base.ProcessDialogKey (keyData);
	}

	/// <summary>
	/// Clearing backColor makes the next paint recompute both gradient colours, including a new
	/// random hue when that option is on.
	/// </summary>
	private void ResetColor (bool help) {
		backColor = Color.Empty;
		Refresh();

		if (help) ShowHelp("ActiveColor");
	}


//------------
	protected override void OnPaintBackground (PaintEventArgs ea) {
		// Read before PaintBack fills nextColor, so it is true only on the first computed paint,
		// when help is shown if no file is loaded.
		bool	nextIsEmpty = Common.IsEmpty(nextColor);

		if (PaintBack(ClientRectangle, ea.Graphics)) {
			if (showType != null)
				ShowText(showType, false);
			showType = null;

			if (nextIsEmpty && Common.IsEmpty(filePath))
				ShowHelp("ActiveColor");
		}
	}

	/// <summary>
	/// Returns false without drawing after exit or for an empty rectangle. When backColor is empty
	/// it derives the colours: a stored named, HTML or invariant colour string (default gray or
	/// linen, parse failures keep the default), optionally with a random hue 0–239, or in
	/// ActiveColor mode the window-manager colorisation colour at full alpha with stored luminance.
	/// </summary>
	public static bool PaintBack (Rectangle	rect, Graphics grfx) {
		int	width  = rect.Width;
		int	height = rect.Height;

		if (exitIsDone || width <= 0 || height <= 0)
			return false;

		Color	color = backColor;
		string	setting;

		if (Common.IsEmpty(color)) {
			RegistryKey	rKey;
			bool	useDark = AppSettings.GetState("UseDarkMode");

			if (!AppSettings.GetState("ActiveColor")) {
				setting = AppSettings.GetString(useDark ? "InBlackMode" : "InLightMode");

				color = (useDark ? Color.Gray : Color.Linen);

				if (!Common.IsEmpty(setting)) {
					Color	temp = Color.FromName(setting);

					if (temp.IsKnownColor)
						color = temp;
					else {
						try {
							try {
								color = ColorTranslator.FromHtml(setting);
							} catch {
								color = (Color)(new ColorConverter()).ConvertFromInvariantString(setting);
							}
						} catch {
						}
					}
				}
				if (AppSettings.GetState(useDark ? "RandomBlack" : "RandomLight"))
					color = Common.GetHueColor(color, random.Next(0, 240));

				backColor = Common.IsEmpty(color) ? SystemColors.Control : color;
			} else {
				rKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\DWM", false);
				if (rKey != null) {
					object	dwmColor = rKey.GetValue("ColorizationColor");
					rKey.Close();

					// The registry DWORD is read as an ARGB integer; the alpha is replaced with
					// 255 so the gradient is opaque.
					if (dwmColor != null)
						color = Color.FromArgb(255, Color.FromArgb((int)dwmColor));
				}

				if (Common.IsEmpty(color))
					color = SystemColors.ActiveCaption;
//-------------
				backColor = Common.GetLumColor(color, AppSettings.GetInt32(useDark ? "InBlackLuma" : "InLightLuma"));
			}
			// The second colour is backColor with luma adjusted by 80; when backColor's brightness
			// is above 0.55 the two are swapped.
			nextColor = Common.ColorAdjustLuma(backColor, 80);

			if (backColor.GetBrightness() > 0.55) {
				color = backColor;
				backColor = nextColor;
				nextColor = color;
			}
		}

		using (var brush = new LinearGradientBrush(rect, backColor, nextColor, LinearGradientMode.ForwardDiagonal))
			grfx.FillRectangle(brush, rect);

		return true;
	}

    /// <summary>
    /// Fills both the tooltip and the text from the ToolTip_&lt;name&gt; and Control_&lt;name&gt;
    /// fields and sets Name, which the bar lookups by name rely on.
    /// </summary>
    public static void SetControl (Control control, string name) {
		toolTip.SetToolTip(control, GetString("ToolTip_" + name));
		control.Text = GetString("Control_" + (control.Name = name));
	}

//------------
	private void AddControl (Control parent, Control control, string name) {
		SetControl(control, name);
		control.Parent = parent;
		// Height is font height plus 12 and the control sits on the parent's bottom edge.
		control.Top  = parent.Height - (control.Height = FontHeight + 12);
	}

	private Button AddButton (string name) {
		return (Button)SetControl(new Button(), name);
	}

	private  CheckBox AddCheckBox (string name) {
		return (CheckBox)SetControl(new CheckBox(), name);
	}

	/// <summary>
	/// The first control placed is anchored left and sets right to the bar width; each later one is
	/// anchored right, placed at right minus its width, and leaves a font-height gap, so with a
	/// 700-wide bar and font height 15 a 100-wide button sits at 600 and the next starts left of
	/// 585.
	/// </summary>
	private Control SetControl (ButtonBase control, string name) {
		var	box  = control as CheckBox;
		var	host = Controls[2];
//----------
		AddControl(host, control, name);

		bool	isBigFont = (DefaultFont.Height > 13);

		if (box == null) {
			control.Width = (isBigFont ? 110 : 100);
			control.Click += Button_Clicked;
		} else {
			box.Top += 1;
			box.Width = (isBigFont ? 130 : 120);
			box.CheckStateChanged += State_Changed;
		}

		if (right == 0) {
			control.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			right = host.Width;
		} else {
			control.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			control.Left = right -= control.Width;
			right -= FontHeight;
		}

		return control;
	}

	private static void ShowHelp (string name) {
		// Shows "name : stored value" for a setting as a tooltip via ShowText.
		ShowText(Common.AddNext(name, AppSettings.GetString(name), " : "), false);
	}
 
 	private static void ShowText (string name, bool named) {
		// Named text is looked up as a field; otherwise shown as given, near the text box's
		// top-left corner for three seconds.
		toolTip.Show(named ? GetString(name) : name, textBox, new Point(-12, -12), 3000);
    }

	private void ShowInfo (string path) {
		string	add = null;

		if (path != null) {
			// Reopening the same file reuses the cached report instead of calling
			// MediaInfo.GetInfo again.
			bool	same = (path == filePath && !Common.IsEmpty(infoText));
			string	text = (same ? infoText : MediaInfo.GetInfo(path));

			Controls[0].Visible = false;

			// An empty report leaves filePath and the shown text unchanged, so the caption keeps
			// naming the previous file.
			if (!Common.IsEmpty(text)) {
				SetInfoText(infoText = text, false);

				AppSettings.SetString("FilesFolder", Path.GetDirectoryName(filePath = path));

				// For files named .avi or .mkv, the first four bytes (read little-endian) are
				// compared with the other format's signature, and a mismatch adds the real type to
				// the caption, e.g. " (avi)".
				if (AppSettings.GetState("RealFileExt")) {
					string	ext = Path.GetExtension(path).TrimStart('.');

					bool	isAvi = Common.TheSame(ext, "avi");
					bool	isMkv = Common.TheSame(ext, "mkv");

					if (isAvi || isMkv) {
						BinaryReader	reader = null;
						try {
							reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));

							uint	signature = reader.ReadUInt32();
							if (!isAvi && signature == 0x46464952U)		// RIFF
								add = "avi";

							if (!isMkv && signature == 0xA3DF451A)			// 1A 45 DF A3
								add = "mkv";

							if (!same)
								showType = add;

							if (add != null)
								add = string.Format(" ({0})", add);
						} catch {
						}
						if (reader != null)
							reader.Close();
					}
				}
				// A new file recomputes the background colour; the same file keeps it.
				if (!same)
					ResetColor(false);
			}
		}
		Text = Common.AddNext(Caption, Path.GetFileName(filePath), ". ") + add;
	}

	/// <summary>
	/// Rebuilds the report as plain text into the text box, or with html set returns it as an HTML
	/// table. Blank runs collapse to one, lines starting with '-' are dropped, "key: value" lines
	/// are stored as "section.key" pairs and other lines become section headers.
	/// </summary>
	public static string SetInfoText (string text, bool html) {
		if (Common.IsEmpty(text))
			return null;

		if (AppSettings.GetState("Enhancement") || html) {
			var	coll = new StringCollection();
			var	nvcs = new NameValueCollection();

			// Without ChangedPlus or html, the trimmed lines themselves go into the output, with
			// headers underlined by dashes one longer than the header.
			bool	addNvc = (AppSettings.GetState("ChangedPlus") || html);

			string	prev = null;
			bool	wasEmpty = false;
			int		width = 0;

			foreach (string s in text.Split("\n".ToCharArray())) {
				text = s.Trim();
				bool	isEmpty = Common.IsEmpty(text);

				if (!(wasEmpty && isEmpty)) {
					if ((wasEmpty = isEmpty)) {
						if (!addNvc)
							coll.Add(text);
					} else if (!Common.StartsWith(text, '-')) {
						string	key, val;

						if (!addNvc)
							coll.Add(text);

						if (Common.GetParts(text, ':', '\0', out key, out val, ref width))
							nvcs.Add(Common.AddNext(prev, key, "."), val);
                        else {
							nvcs.Add((prev = text), "");
							if (!addNvc)
								coll.Add(new string('-', text.Length + 1));
						}
					}
				}
			}
//--------------
			if (addNvc) {
				if (html)
					coll.Add("<table>");
				prev = AppSettings.GetString("SectionHtml");
				// Width comes from Common.GetParts; with width 12 a line renders like "Format
				// : AVC", and the HTML row splits it at " : " into two cells.
				var	format = "{0,-" + width + "} : {1}";
				var	tabled = "<tr><td>" + format.Replace(" : ", " </td><td>: ") + "</td></tr>";

				foreach (string key in nvcs.AllKeys) {
					string	val = nvcs[key];
					// An entry with an empty value is rendered as a section header, preceded by a
					// blank row unless it is the first output line.
					if (Common.IsEmpty(val)) {
						if (coll.Count > 1)
							coll.Add(html ? "<tr><td>&nbsp;</td></tr>" : "");
						coll.Add(string.Format((html ? prev : "{0}"), key));

						if (!html)
							coll.Add(new string('-', key.Length));
					} else {
						// Only the part after the first dot is shown, removing the section prefix.
						int	p = key.IndexOf('.');
						if (p >= 0) p++;
						coll.Add(string.Format((html ? tabled : format), ((p < 0) ? key : key.Substring(p)), val));
					}
				}
				if (html)
					coll.Add("</table>");
				coll.Add("");
			}

			var	list = new string[coll.Count];
			coll.CopyTo(list, 0);
			text = String.Join("\r\n", list);

			// In html mode the text box is left untouched and the caller gets the text; otherwise
			// null is returned and the caret moves to the start.
			if (html) return text;
		}
		textBox.Text = text;
		textBox.Select(0, 0);
		return null;
	}

	private void GetFormBounds () {
		if (WindowState == FormWindowState.Normal)
			AppSettings.SetString("MFormBounds", (new RectangleConverter()).ConvertToInvariantString(Bounds));
	}

	/// <summary>
	/// Sends a message to the text box window only when the TopLeftEdge setting is on; turning the
	/// setting off does not send anything.
	/// </summary>
	public static void SetTextBoxIndent () {
		if (AppSettings.GetState("TopLeftEdge"))
			SendMessage(textBox.Handle, 0xD3, new IntPtr(1), new IntPtr(2));
	}

//--------------
	public static string
		Caption			= "Media Info",
		Copied			= "Copied",

		FindDll			= "MediaInfo.dll (x86) is not found",
		Associated		= "Done for: {0}",
		CannotMake		= "Cannot make it.\nRun as administrator",

		Caption_File	= "Open file",

		Filter_Video	= "Video files",
		Filter_Audio	= "Audio files",
		Filter_Media	= "Media Info",
		Filter_Files	= "All files",

		Control_ForAll	= "+",
		Control_SetAll	= ">",
		Control_MakeIt  = "Make it",
		Control_ToPrev  = "Previous",
		Control_Exit	= "Exit",
		Control_Open	= "Open",
		Control_Copy	= "Copy",
		Control_Site	= "Site",
		Control_Plus	= "Changed",
		Control_Wrap	= "Word wrap",

		ToolTip_ForAll	= "Set for all. Shift - Clear",
		ToolTip_BoxAll	= "Comma separated extensions",
		ToolTip_SetAll	= "Fill from typed extensions",
		ToolTip_ToPrev	= "Reset to previous. Shift - Associated",
		ToolTip_MakeIt  = "Associate or remove. Shift - Remember",
		ToolTip_Exit	= "Exit from program (Alt-F4). Shift - Restart",
		ToolTip_Open	= "Open file for info (Ctrl-O). Shift - Associate",
		ToolTip_Copy	= "Copy into clipboard (Ctrl-C). Shift - Html",
		ToolTip_Site	= "Visit author's web site",
		ToolTip_Wrap	= "Long lines - to the next line (Alt-W)",
		ToolTip_Plus	= "Show modified media info text (Alt-M)";
//--------------
	private static Random	random = new Random(DateTime.Now.Millisecond);
}
