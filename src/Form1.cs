/*
 * Runs a small borderless text box that works as a launcher. Pressing Enter hands the text to
 * DoSearch, which does one of three things: a leading "!" defines, removes or starts a user
 * shortcut as a process; "?" input (or, with AlwaysDesktopSearch set, input without it) goes to a
 * desktop search found in the registry; anything else is URL-encoded and sent to a web search
 * prefix. The constructor loads settings from MGES2.xml before InitializeComponent, which reads
 * those fields, and Form1_FormClosing writes them back. Activation, key and mouse events queue
 * fade work on the thread pool, which steps the layered-window alpha between MinOpacity and
 * MaxOpacity. Main starts the form only when no other process from the same executable is running;
 * otherwise it brings that process forward.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Web;


namespace MGES2
{
    internal class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Screen location loaded from settings; InitializeComponent copies it to Location, and
        /// closing saves the current Location back.
        /// </summary>
        private Point pos;
        /// <summary>
        /// Opacity fractions: the dialogs set them as track bar value / 100, and the fades multiply
        /// by 255 to get a byte alpha. SubContextMenuStrip_Click keeps MinOpacity at or below
        /// MaxOpacity.
        /// </summary>
        private double MaxOpacity;
        private double MinOpacity;
        private bool AlwaysOnTop;
        private bool LockPosition;
        private bool AlwaysDesktopSearch;
        // string[0] = name, string[1] = controls
        private System.Collections.ArrayList ShortCutStrings;
        /// <summary>
        /// Autocomplete source for textBox1 and the persisted history. AddHistory keeps it at most
        /// MaxHistorySize long, with the oldest entry at index 0.
        /// </summary>
        private AutoCompleteStringCollection TypedHistory;
        /// <summary>
        /// Milliseconds MoveWindow pauses at the far end of its slide.
        /// </summary>
        private int SleepTime;
        private int MaxHistorySize;
        /// <summary>
        /// Callbacks for FormEntransparent and FormOpaque, created once in InitializeComponent and
        /// queued to the thread pool on each fade request.
        /// </summary>
        private WaitCallback WCTr;
        private WaitCallback WCOp;
        /// <summary>
        /// The number of the newest fade: an older fade stops at its next step, and the fades take
        /// FadeLock in turn, so the last one started sets the alpha.
        /// </summary>
        private int FadeCount;
        private object FadeLock = new object();
        /// <summary>
        /// Which desktop search the constructor found: 0 when none, 1 when the first registry key
        /// gave an install directory, 2 when the second gave a search prefix. DoSearch branches on
        /// it.
        /// </summary>
        private int MorGorNothig;
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, int lParam);
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, StringBuilder lpszClass, StringBuilder lpszWindow);
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        const int SW_SHOWNORMAL = 1;
        /// <summary>
        /// Window handle cached in the constructor, so the pool-thread fades never read
        /// Control.Handle, which WinForms checks for cross-thread access.
        /// </summary>
        private IntPtr ThisHandle;
        /// <summary>
        /// Prefix that DoSearch joins directly to the URL-encoded query, so a stored value must end
        /// where the query text belongs.
        /// </summary>
        private string URL_SEARCHENGINE = "http://www.google.co.jp/search?hl=ja&ie=UTF-8&oe=UTF-8&q=";
        /// <summary>
        /// For MorGorNothig 1 this holds a directory that DoSearch joins to an executable name; for
        /// 2 it holds a prefix that the encoded query is appended to.
        /// </summary>
        private string DesktopSearchPath = "";
        [DllImport("user32.dll")]
        private static extern bool SetLayeredWindowAttributes(IntPtr hwnd, int crKey, byte bAlpha, uint dwFlags);
        [DllImport("user32.dll")]
        private static extern bool GetLayeredWindowAttributes(IntPtr hwnd, out int pcrKey, out byte pbAlpha, out int pdwFlags);
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region フォームのコントロール
        private TextBox textBox1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem maxOpacitiyToolStripMenuItem;
        private ToolStripMenuItem minOpacityToolStripMenuItem;
        private ToolStripMenuItem showShortcutsToolStripMenuItem;
        private ToolStripMenuItem alwaysOnTopToolStripMenuItem;
        private ToolStripMenuItem lockPositionToolStripMenuItem;
        private ToolStripMenuItem desktopSearchToolStripMenuItem;
        private ToolStripMenuItem goToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem pasteGoToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem clearHistoryToolStripMenuItem;
        private ToolStripMenuItem MoveToolStripMenuItem;
        #endregion

        #region メインコンポーネントの初期化
        /// <summary>
        /// Builds the controls and wires events. It reads TypedHistory, AlwaysOnTop, LockPosition,
        /// AlwaysDesktopSearch, MaxOpacity and pos, so the constructor must assign them from
        /// settings first. The three check items start equal to their fields, and CheckOnClick plus
        /// the handler's toggle keep the check mark and the field in step.
        /// </summary>
        private void InitializeComponent()
        {
            // フォームの生成
            this.components = new System.ComponentModel.Container();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maxOpacitiyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.desktopSearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lockPositionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showShortcutsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minOpacityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.goToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteGoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MoveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem("Move");
            this.SetURLMenuItem = new System.Windows.Forms.ToolStripMenuItem("Set search engine");

            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();

            // 
            // textBox1
            // 
            this.textBox1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.textBox1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.textBox1.AutoCompleteCustomSource = this.TypedHistory;
            this.textBox1.ContextMenuStrip = this.contextMenuStrip1;
            // Mono's TextBox has a ContextMenu of its own, shown instead of the strip; on Windows it is null.
            this.textBox1.ContextMenu = null;
            this.textBox1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Size = new System.Drawing.Size(160, 27);
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;            
            this.textBox1.MouseLeave += new System.EventHandler(this.MGES_MouseLeave);
            this.textBox1.Click += new System.EventHandler(this.MGES_Activated);
            this.textBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox1_MouseDown);
            this.textBox1.KeyDown += new KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.KeyPress += new KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBox1.DoubleClick += new System.EventHandler(this.textBox1_DoubleClick);
            this.textBox1.MouseHover += new System.EventHandler(this.MGES_Activated);

            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.optionsToolStripMenuItem, this.goToolStripMenuItem, this.pasteToolStripMenuItem, this.pasteGoToolStripMenuItem, this.clearToolStripMenuItem, this.MoveToolStripMenuItem, this.exitToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(153, 158);

            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.maxOpacitiyToolStripMenuItem, this.minOpacityToolStripMenuItem, this.showShortcutsToolStripMenuItem, this.clearHistoryToolStripMenuItem, this.lockPositionToolStripMenuItem, this.alwaysOnTopToolStripMenuItem, this.desktopSearchToolStripMenuItem, this.SetURLMenuItem });
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.optionsToolStripMenuItem.Text = "&Options";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // maxOpacitiyToolStripMenuItem
            // 
            this.maxOpacitiyToolStripMenuItem.Name = "maxOpacitiyToolStripMenuItem";
            this.maxOpacitiyToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.maxOpacitiyToolStripMenuItem.Text = "Ma&x Opacitiy";
            this.maxOpacitiyToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // desktopSearchToolStripMenuItem
            // 
            this.desktopSearchToolStripMenuItem.CheckOnClick = true;
            this.desktopSearchToolStripMenuItem.Checked = this.AlwaysDesktopSearch;
            this.desktopSearchToolStripMenuItem.Name = "desktopSearchToolStripMenuItem";
            this.desktopSearchToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.desktopSearchToolStripMenuItem.Text = "&Desktop Search";
            this.desktopSearchToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // lockPositionToolStripMenuItem
            // 
            this.lockPositionToolStripMenuItem.CheckOnClick = true;
            this.lockPositionToolStripMenuItem.Checked = this.LockPosition;
            this.lockPositionToolStripMenuItem.Name = "lockPositionToolStripMenuItem";
            this.lockPositionToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.lockPositionToolStripMenuItem.Text = "&Lock Position";
            this.lockPositionToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // alwaysOnTopToolStripMenuItem
            // 
            this.alwaysOnTopToolStripMenuItem.CheckOnClick = true;
            this.alwaysOnTopToolStripMenuItem.Checked = this.AlwaysOnTop;
            this.alwaysOnTopToolStripMenuItem.Name = "alwaysOnTopToolStripMenuItem";
            this.alwaysOnTopToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.alwaysOnTopToolStripMenuItem.Text = "Always On &Top";
            this.alwaysOnTopToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // showShortcutsToolStripMenuItem
            // 
            this.showShortcutsToolStripMenuItem.Name = "showShortcutsToolStripMenuItem";
            this.showShortcutsToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.showShortcutsToolStripMenuItem.Text = "&Show Shortcuts";
            this.showShortcutsToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // minOpacityToolStripMenuItem
            // 
            this.minOpacityToolStripMenuItem.Name = "minOpacityToolStripMenuItem";
            this.minOpacityToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.minOpacityToolStripMenuItem.Text = "M&in Opacity";
            this.minOpacityToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            // 
            // goToolStripMenuItem
            // 
            this.goToolStripMenuItem.Name = "goToolStripMenuItem";
            this.goToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.goToolStripMenuItem.Text = "&Go";
            this.goToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.pasteToolStripMenuItem.Text = "&Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // pasteGoToolStripMenuItem
            // 
            this.pasteGoToolStripMenuItem.Name = "pasteGoToolStripMenuItem";
            this.pasteGoToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.pasteGoToolStripMenuItem.Text = "P&aste && Go";
            this.pasteGoToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.clearToolStripMenuItem.Text = "&Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "&Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ContextMenuStrip_Click);
            // 
            // clearHistoryToolStripMenuItem
            // 
            this.clearHistoryToolStripMenuItem.Name = "clearHistoryToolStripMenuItem";
            this.clearHistoryToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.clearHistoryToolStripMenuItem.Text = "&Clear History";
            this.clearHistoryToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            //
            // MoveToolStripMenuItem
            this.MoveToolStripMenuItem.Name = "MoveToolStripMenuItem";
            this.MoveToolStripMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);
            this.SetURLMenuItem.Click += new System.EventHandler(this.SubContextMenuStrip_Click);

            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.ClientSize = new System.Drawing.Size(160, 28);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Opacity = MaxOpacity;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = pos;
            this.Text = "MGES2";
            this.TopMost = AlwaysOnTop;
            this.Activated += new System.EventHandler(this.MGES_Activated);
            this.Deactivate += new System.EventHandler(this.MGES_Form_Deactivated);
            this.FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            this.Shown += new System.EventHandler(this.Form1_Shown);

            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

            this.WCTr = new WaitCallback(FormEntransparent);
            this.WCOp = new WaitCallback(FormOpaque);

            SetWindowLong(this.Handle, -20, (AlwaysOnTop ? 524424 : 524416));
        }
        #endregion

        [STAThread]
        static void Main()
        {
            //Become running instance if it has already executed
            Process instance = RunningInstance();
            //if instance is null there is no process running already.
            if (instance == null)
            {
                // Reached only when RunningInstance found no other copy, so just one form per
                // executable path runs its message loop.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            else
            {
                // A second launch shows and focuses the existing window, then returns without
                // creating a form.
                HandleRunningInstance(instance);
            }
        }
        /// <summary>
        /// Returns the first process with the same name but a different Id whose main module path
        /// equals this assembly's location after "/" is turned into "\". It returns null when there
        /// is none.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != current.Id)
                {
                    //Make sure that the process is running from the exe file.
                    if (Assembly.GetExecutingAssembly().Location.
                         Replace("/", @"\") == process.MainModule.FileName)
                    {
                        //Return the other process instance.
                        return process;
                    }
                }
            }
            //No other instance was found, return null.
            return null;
        }
        public static void HandleRunningInstance(Process instance)
        {
            // Restores the other instance's window in case it was minimized or hidden, then asks
            // for it to become the foreground window.
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
        #region コンストラクタ
        public Form1()
        {
            // GetSettings never returns without a Settings object, because any failure falls back
            // to defaults, so the field copies below need no null check on the object itself.
            Settings DeserializedSettings = GetSettings();
            this.pos = DeserializedSettings.XY;
            this.MaxOpacity = DeserializedSettings.MaxOpacity;
            this.MinOpacity = DeserializedSettings.MinOpacity;
            this.AlwaysOnTop = DeserializedSettings.AlwaysOnTop;
            this.ShortCutStrings = DeserializedSettings.ShortCutStrings;
            this.LockPosition = DeserializedSettings.LockPosition;
            AlwaysDesktopSearch = DeserializedSettings.AlwaysDesktopSearch;
            this.TypedHistory = DeserializedSettings.TypedHistory;
            this.SleepTime = DeserializedSettings.SleepTime;
            this.MaxHistorySize = DeserializedSettings.MaxHistorySize;
            // An empty or missing URL in the settings falls back to the built-in prefix.
            URL_SEARCHENGINE = (string.IsNullOrEmpty(DeserializedSettings.URL)) ?
                "http://www.google.co.jp/search?hl=ja&ie=UTF-8&oe=UTF-8&q=" : DeserializedSettings.URL;

            // Called after the fields above are set, because InitializeComponent binds them into
            // controls and window state.
            this.InitializeComponent();

            #region デスクトップサーチの検出
             Microsoft.Win32.RegistryKey mskey;
            // Looks for a desktop search under two registry locations in turn. The second is tried
            // only when the first key is absent, not when it exists with an empty value.
            mskey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MSN Apps\\DS");
            if (mskey != null)
            {
                this.DesktopSearchPath = (string)(mskey.GetValue("InstallDir"));
                if ((this.DesktopSearchPath != null) && (this.DesktopSearchPath != ""))
                {
                    this.MorGorNothig = 1;
                }
                mskey.Close();
            }
            else
            {
                mskey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Google\\Google Desktop\\API");
                if (mskey != null)
                {
                    this.DesktopSearchPath = (string)(mskey.GetValue("search_url"));
                    if ((this.DesktopSearchPath != null) && (this.DesktopSearchPath != ""))
                    {
                        this.MorGorNothig = 2;
                    }
                    mskey.Close();
                }
            }
            #endregion

            // Puts keyboard focus in the text box on start. Reading Handle here forces the window
            // to be created before the handle is cached for the fade threads.
            this.ActiveControl = this.textBox1;
            ThisHandle = this.Handle;
        }
        #endregion

        #region DoSearch
        /// <summary>
        /// Empty input does nothing. A lone "!" lists the shortcuts. "!name = target" stores a
        /// shortcut, and "!name =" deletes it. "!name" or "!name;args" starts the target. Only
        /// Win32Exception from Process.Start is caught, and it is shown in the box; other
        /// exceptions propagate.
        /// </summary>
        private void DoSearch(string str)
        {
            if (str.Length < 1)
            {
                return;
            }
            try
            {
                if (str == "!")
                {
                    textBox1.Clear();
                    string ShotCutString = "";
                    for (int i = 0; i < this.ShortCutStrings.Count; i++)
                    {
                        ShotCutString += ((string[])this.ShortCutStrings[i])[0] + " = " + ((string[])this.ShortCutStrings[i])[1] + "\n";
                    }
                    MessageBox.Show(ShotCutString);
                }
                else if (str.Substring(0, 1) == "!")
                {
                    if (str.IndexOf("=") != -1)
                    {
                        // The input must split into exactly two parts and the name must be more
                        // than "!". For example, "!ed = notepad" gives name "!ed" and target
                        // "notepad" after trimming; "a=b=c" or "! = x" gives Syntax Error.
                        string[] divString = str.Split(new char[] { '=' });
                        if ((divString.Length != 2) || (divString[0].Trim() == "!"))
                        {
                            ErrorOccured(0);
                            return;
                        }
                        divString[0] = divString[0].Trim();
                        // The text after "=" is checked before any trimming, so "!ed = " with a
                        // trailing space stores a shortcut with an empty target rather than
                        // deleting it.
                        if (divString[1] == "")            //remove shortcut
                        {
                            bool found = false;
                            for (int i = 0; i < this.ShortCutStrings.Count; i++)
                            {
                                if (divString[0] == ((string[])this.ShortCutStrings[i])[0])
                                {
                                    ShortCutStrings.RemoveAt(i);
                                    textBox1.Text = "Cleared \"" + divString[0] + "\"";
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                ErrorOccured(1);
                                return;
                            }
                        }
                        else
                        {
                            // Earlier entries with the same name are removed, then the new pair is
                            // appended at the end. Names keep their leading "!", which matches how
                            // they are looked up when run.
                            for (int i = 0; i < this.ShortCutStrings.Count; i++)
                            {
                                if (divString[0] == ((string[])this.ShortCutStrings[i])[0])
                                {
                                    ShortCutStrings.RemoveAt(i);
                                }
                            }
                            while (divString[1].StartsWith(" "))
                            {
                                divString[1] = divString[1].Substring(1);
                            }
                            ShortCutStrings.Add(new string[] { divString[0], divString[1] });
                            this.textBox1.Text = "Set \"" + divString[0] + "\" for \"" + divString[1] + "\"";
                        }
                    }
                    else
                    {
                        //divString[0] is shortcut string, divString[1] is arguments.
                        string[] divString = str.Split(new char[] { ';' });
                        if (divString.Length > 2)
                        {
                            ErrorOccured(0);
                            return;
                        }
                        divString[0] = divString[0].Trim();
                        string controls = "";
                        for (int i = 0; i < ShortCutStrings.Count; i++)
                        {
                            if (divString[0] == ((string[])ShortCutStrings[i])[0])
                            {
                                controls = ((string[])ShortCutStrings[i])[1];
                                break;
                            }
                        }
                        // An empty target and an unknown name both give controls == "", so both
                        // report Not Assigned.
                        if (controls == "")
                        {
                            ErrorOccured(2);
                            return;
                        }
                        string[] controlDivString = controls.Split(new char[] { ';' });
                        if (controlDivString.Length > 2)
                        {
                            ErrorOccured(0);
                            return;
                        }
                        // A stored target may be "path;args". Quotes are trimmed from the path,
                        // and its directory becomes the working directory when it has one. For a
                        // bare name such as "calc", GetDirectoryName yields "", so the working
                        // directory is left unset.
                        controlDivString[0] = controlDivString[0].Trim(new char[] { '"' });
                        ProcessStartInfo si = new ProcessStartInfo(controlDivString[0]);
                        string workdir = Path.GetDirectoryName(controlDivString[0]);
                        if (workdir != null && workdir != "")
                        {
                            si.WorkingDirectory = workdir;
                        }
                        // Stored arguments and typed arguments are joined with no separator. For
                        // example, target args "-o " plus typed "a.txt" give "-o a.txt", so any
                        // space must be part of one of them.
                        if (controlDivString.Length != 1 || divString.Length != 1)
                        {
                            string arg = "";
                            if (controlDivString.Length == 2)
                            {
                                arg += controlDivString[1];
                            }
                            if (divString.Length == 2)
                            {
                                arg += divString[1];
                            }
                            si.Arguments = arg;
                        }
                        Process.Start(si);
                        // History gets the full typed line, including the shortcut name and
                        // arguments, and the box is cleared only after Process.Start succeeded.
                        AddHistory(str);
                        this.textBox1.Clear();
                    }
                }
                else if ((str.Substring(0, 1) == "?" && !AlwaysDesktopSearch) || (str.Substring(0, 1) != "?" && AlwaysDesktopSearch))
                {
                    string orig = str;
                    if (AlwaysDesktopSearch)
                    {
                        str = str.Trim();
                    }
                    else
                    {
                        str = str.Substring(1).Trim();
                    }
                    // With MorGorNothig at 0, neither launch branch runs; the text stays in the
                    // box but is still added to history.
                    if (this.MorGorNothig == 1)
                    {
                        // A query longer than four characters that ends in a quote gets one more
                        // quote appended before it is passed on the command line.
                        if (str.Length > 4 && str.EndsWith("\""))
                        {
                            str += "\"";
                        }
                        Process.Start(this.DesktopSearchPath + @"\WindowsSearch.exe", "/url search:" + str);
                        textBox1.Clear();
                    }
                    else if (this.MorGorNothig == 2)
                    {
                        Process.Start(this.DesktopSearchPath + HttpUtility.UrlEncode(str));
                        textBox1.Clear();
                    }
                    AddHistory(orig);
                }
                else
                {
                    if (AlwaysDesktopSearch)
                    {
                        str = str.Substring(1);
                    }
                    // The web query is trimmed and URL-encoded, but history records it untrimmed
                    // (minus a leading "?" when AlwaysDesktopSearch is on).
                    string uestr = HttpUtility.UrlEncode(str.Trim());
                    Process.Start(this.URL_SEARCHENGINE + uestr);
                    this.textBox1.Clear();
                    AddHistory(str);
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                this.textBox1.Text = "ERROR (file not found or string too long)..." + e.ToString();
            }
        }
        #endregion

        #region ErrorOccured
        /// <summary>
        /// Code 0 shows Syntax Error, and codes 1 and 2 both show Not Assigned. Selecting the
        /// message means the next keystroke replaces it.
        /// </summary>
        private void ErrorOccured(int code)
        {
            string errStr = "";
            switch (code)
            {
                case 0:
                    errStr = "Syntax Error";
                    break;
                case 1:
                case 2:
                    errStr = "Not Assigned";
                    break;
                default:
                    break;
            }
            this.textBox1.Text = errStr;
            this.textBox1.SelectAll();
        }
        #endregion

        #region Settings
        /// <summary>
        /// Reads MGES2.xml from the current working directory. Any exception, such as a missing
        /// file or bad XML, yields a fresh Settings object with one "!calc" shortcut instead.
        /// </summary>
        private Settings GetSettings()
        {
            string filepath = "MGES2.xml";
            Settings DeserializeSettings;
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            try
            {
                using (FileStream fs = new FileStream(filepath, FileMode.Open))
                {
                    DeserializeSettings = (Settings)serializer.Deserialize(fs);
                }
                //change string for Forms
                string str2 = "";
                // Each shortcut name is added to the autocomplete history if it is not already
                // there, so typing "!" suggests the defined shortcuts.
                for (int j = 0; j < DeserializeSettings.ShortCutStrings.Count; j++)
                {
                    str2 = ((string[])DeserializeSettings.ShortCutStrings[j])[0];
                    if (!DeserializeSettings.TypedHistory.Contains(str2))
                    {
                        DeserializeSettings.TypedHistory.Add(str2);
                    }
                }
            }
            catch
            {
                //for exception
                DeserializeSettings = new Settings();
                DeserializeSettings.ShortCutStrings.Add(new string[] { "!calc", "calc" });
            }
            return DeserializeSettings;
        }
        #endregion

        #region AddHistory
        /// <summary>
        /// Removing the string first moves a repeated entry to the newest end instead of
        /// duplicating it. For example, with MaxHistorySize 3 and [a,b,c], adding b gives [a,c,b];
        /// then adding d gives [a,c,b,d], and a is trimmed.
        /// </summary>
        private void AddHistory(string str)
        {
            TypedHistory.Remove(str);//safety remove
            TypedHistory.Add(str);
            //remove old items when size is over
            while (TypedHistory.Count > MaxHistorySize)
            {
                // Guards the loop when MaxHistorySize is negative: the list empties, and the loop
                // stops instead of calling RemoveAt on an empty list.
                if (TypedHistory.Count > 0)
                {
                    TypedHistory.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }
        #endregion

        #region FormEntransparent, FormOpaque
        /// <summary>
        /// Fades out on a pool thread. The counter is incremented before waiting on the lock, so a
        /// newer fade request makes this loop's fade == FadeCount test fail and stop it. The next
        /// fade then reads the current alpha and continues from there.
        /// </summary>
        private void FormEntransparent(object state)
        {
            int fade = Interlocked.Increment(ref this.FadeCount);
            byte movevalue;
            // The step size depends on the opacity range. For example, Max 0.9 and Min 0.3 give a
            // range of 0.6, so the step is 5, from alpha 229 down to target 76: 31 steps of 10 ms
            // each.
            if ((MaxOpacity - MinOpacity) >= 0.5)
            {
                movevalue = 5;
            }
            else
            {
                movevalue = 3;
            }
            lock (this.FadeLock)
            {
                int deskey, DesFlag;
                byte AlphaValue;
                GetLayeredWindowAttributes(this.ThisHandle, out deskey, out AlphaValue, out DesFlag);
                byte targetAlphavalue = (byte)(MinOpacity * 255);
                while (AlphaValue > targetAlphavalue && fade == this.FadeCount)
                {
                    // The subtraction is done in int and clamped at 0 before the byte cast, so it
                    // cannot wrap around to a high alpha.
                    AlphaValue = (byte)Math.Max(AlphaValue - movevalue, 0);
                    // The key color packs 128 into each of three bytes, and the same flag value is
                    // used in FormOpaque. Only AlphaValue changes between calls.
                    SetLayeredWindowAttributes(this.ThisHandle, (128 << 16) | (128 << 8) | 128, AlphaValue, 3);
                    System.Threading.Thread.Sleep(10);
                }
            }
        }
        /// <summary>
        /// Mirror of FormEntransparent. It raises the alpha toward MaxOpacity * 255 in steps of 5
        /// or 3, clamped at 255, and stops early when a newer fade request bumps FadeCount.
        /// </summary>
        private void FormOpaque(object state)
        {
            int fade = Interlocked.Increment(ref this.FadeCount);
            byte movevalue;
            if ((MaxOpacity - MinOpacity) >= 0.5)
            {
                movevalue = 5;
            }
            else
            {
                movevalue = 3;
            }
            lock (this.FadeLock)
            {
                int deskey, DesFlag;
                byte AlphaValue;
                GetLayeredWindowAttributes(this.ThisHandle, out deskey, out AlphaValue, out DesFlag);
                byte targetAlphavalue = (byte)(MaxOpacity * 255);
                while (AlphaValue < targetAlphavalue && fade == this.FadeCount)
                {
                    AlphaValue = (byte)Math.Min(AlphaValue + movevalue, 255);
                    SetLayeredWindowAttributes(this.ThisHandle, (128 << 16) | (128 << 8) | 128, AlphaValue, 3);
                    System.Threading.Thread.Sleep(10);
                }
            }
        }
        #endregion

        #region MoveWindow
        /// <summary>
        /// Slides the form in one of four random directions: 25 steps of 8 px horizontally (200 px)
        /// or 4 px vertically (100 px), each 10 ms apart. It then waits SleepTime ms and slides
        /// back the same way. All of this runs on the calling thread, which is blocked for about
        /// 500 ms plus SleepTime.
        /// </summary>
        private void MoveWindow()
        {
            Random r = new Random();
            // Next(4) returns 0 to 3, which selects left, up, right or down in the branches below.
            // The return loop reverses the same choice, so the form ends where it started.
            int i = r.Next(4);
            Size hsw = new Size(8, 0), vsw = new Size(0, 4);
            for (int j = 0; j < 25; j++)
            {
                if (i < 1)
                {
                    Location -= hsw;
                }
                else if (1 <= i && i < 2)
                {
                    Location -= vsw;
                }
                else if (2 <= i && i < 3)
                {
                    Location += hsw;
                }
                else if (3 <= i && i <= 4)
                {
                    Location += vsw;
                }
                System.Threading.Thread.Sleep(10);
            }
            System.Threading.Thread.Sleep(this.SleepTime);
            for (int j = 0; j < 25; j++)
            {
                if (i < 1)
                {
                    Location += hsw;
                }
                else if (1 <= i && i < 2)
                {
                    Location += vsw;
                }
                else if (2 <= i && i < 3)
                {
                    Location -= hsw;
                }
                else if (3 <= i && i <= 4)
                {
                    Location -= vsw;
                }
                System.Threading.Thread.Sleep(10);
            }
        }
        #endregion

        #region メインのコントロール
        #region Key events
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // The fades set the layered alpha and leave Opacity as it is, so the alpha tells
            // whether the box is faded.
            int deskey, DesFlag;
            byte AlphaValue;
            GetLayeredWindowAttributes(this.ThisHandle, out deskey, out AlphaValue, out DesFlag);
            // Any key press while the box is faded queues a fade-in. The comparison uses the same
            // byte target that FormOpaque stops at.
            if (AlphaValue < (byte)(MaxOpacity * 255))
            {
                ThreadPool.QueueUserWorkItem(this.WCOp);
            }
            string str = textBox1.Text;
            // Enter runs the search only when there is text. Marking it handled keeps the key from
            // being processed further by the text box.
            if (str != "" && e.KeyCode == Keys.Enter)
            {
                DoSearch(str);
                e.Handled = true;
            }

        }
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
        }
        #endregion

        private void textBox1_DoubleClick(object sender, EventArgs e)
        {
            this.textBox1.SelectAll();
        }
        private void textBox1_MouseDown(object sender, MouseEventArgs e)
        {
            //Drag Window
            if (e.Button == MouseButtons.Left && !LockPosition)
            {
                // Releasing the mouse capture and sending this system command lets a left-drag on
                // the text box move the borderless window. LockPosition turns this off.
                ReleaseCapture();
                SendMessage(this.Handle, 0x112, 0xf012, 0);
            }
        }
        #endregion

        #region メインフォームのContextMenuの領域
        /// <summary>
        /// Dispatches on the item's Name. Options is wired here too but matches no branch, so
        /// clicking it only opens its submenu. Go and Paste &amp; Go with an empty box do nothing.
        /// </summary>
        private void ContextMenuStrip_Click(object sender, EventArgs e)
        {
            string str = ((ToolStripMenuItem)sender).Name;
            if (str == "goToolStripMenuItem")
            {
                string searchstr = this.textBox1.Text;
                if (searchstr != "")
                {
                    DoSearch(searchstr);
                    return;
                }
            }
            else if (str == "pasteToolStripMenuItem")
            {
                textBox1.Paste();
                return;
            }
            else if (str == "pasteGoToolStripMenuItem")
            {
                // Paste inserts clipboard text at the caret, so the search uses the whole
                // resulting box text, not just the pasted part.
                textBox1.Paste();
                string searchstr = this.textBox1.Text;
                if (searchstr != "")
                {
                    DoSearch(searchstr);
                    return;
                }
            }
            else if (str == "clearToolStripMenuItem")
            {
                this.textBox1.Clear();
                return;
            }
            else if (str == "exitToolStripMenuItem")
            {
                this.Close();
            }
        }
        /// <summary>
        /// Handles the Options submenu by item Name, except SetURLMenuItem, which is matched by
        /// reference. New opacity values take effect at the next fade rather than immediately.
        /// </summary>
        private void SubContextMenuStrip_Click(object sender, EventArgs e)
        {
            string str = ((ToolStripMenuItem)sender).Name;
            if (str == "maxOpacitiyToolStripMenuItem")
            {
                SettingForm settingForm = new SettingForm(this.MaxOpacity, "Maximum Opacity");
                if (settingForm.ShowDialog(this) == DialogResult.OK)
                {
                    // Keeps Min at or below Max. For example, setting Max to 0.4 while Min is 0.6
                    // lowers Min to 0.4; the Min branch below raises Max in the same way.
                    this.MaxOpacity = settingForm.trackBar1.Value / 100.0;
                    if (this.MaxOpacity < this.MinOpacity)
                    {
                        this.MinOpacity = this.MaxOpacity;
                    }
                }
                settingForm.Dispose();
                return;
            }
            else if (str == "minOpacityToolStripMenuItem")
            {
                SettingForm settingForm = new SettingForm(this.MinOpacity, "Minimum Opacity");
                if (settingForm.ShowDialog(this) == DialogResult.OK)
                {
                    this.MinOpacity = settingForm.trackBar1.Value / 100.0;
                    if (this.MaxOpacity < this.MinOpacity)
                    {
                        this.MaxOpacity = this.MinOpacity;
                    }
                }
                settingForm.Dispose();
                return;
            }
            else if (str == "showShortcutsToolStripMenuItem")
            {
                string ShotCutString = "";
                for (int i = 0; i < this.ShortCutStrings.Count; i++)
                {
                    ShotCutString += ((string[])this.ShortCutStrings[i])[0] + " = " + ((string[])this.ShortCutStrings[i])[1] + "\n";
                }
                MessageBox.Show(ShotCutString);
                return;
            }
            else if (str == "alwaysOnTopToolStripMenuItem")
            {
                // Updates the saved flag and the live TopMost property together. The check mark
                // has already been flipped by CheckOnClick.
                this.AlwaysOnTop = (this.TopMost = !this.AlwaysOnTop);
            }
            else if (str == "lockPositionToolStripMenuItem")
            {
                LockPosition = !LockPosition;
            }
            else if (str == "desktopSearchToolStripMenuItem")
            {
                AlwaysDesktopSearch = !AlwaysDesktopSearch;
            }
            else if (str == "clearHistoryToolStripMenuItem")
            {
                // Clears the autocomplete list in place, so textBox1's custom source and the saved
                // history both become empty.
                this.TypedHistory.Clear();
                return;
            }
            else if (str == "MoveToolStripMenuItem")
            {
                MoveWindow();
                return;
            }
            else if (sender == this.SetURLMenuItem)
            {
                SetSearchEngine();
            }
            return;
        }
        #endregion

        #region メインフォームのContexMenuのコントロール
        /// <summary>
        /// Created in InitializeComponent with text only and no Name, which is why
        /// SubContextMenuStrip_Click compares the sender by reference.
        /// </summary>
        private ToolStripMenuItem SetURLMenuItem;
        #endregion

        #region メインフォームのコントロール
        /// <summary>
        /// Wired to form activation and to the text box's Click and MouseHover. It forces
        /// alphanumeric IME input and queues a fade-in.
        /// </summary>
        private void MGES_Activated(object sender, EventArgs e)
        {
            textBox1.ImeMode = ImeMode.Alpha;
            ThreadPool.QueueUserWorkItem(this.WCOp);
        }
        private void MGES_Form_Deactivated(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(this.WCTr);
        }
        private void MGES_MouseLeave(object sender, EventArgs e)
        {
            // The box stays visible while it has focus. Leaving it unfocused fades it, and form
            // deactivation fades it regardless.
            if (!this.textBox1.Focused)
            {
                ThreadPool.QueueUserWorkItem(this.WCTr);
            }
        }

        /// <summary>
        /// Copies every setting, including the shared ShortCutStrings and TypedHistory objects,
        /// into a new Settings and overwrites MGES2.xml in the current directory. On failure a
        /// message is shown and closing still proceeds.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            #region Save Settings
            string filepath = "MGES2.xml";
            Settings mgessettings = new Settings();
            mgessettings.XY = this.Location;
            mgessettings.MaxOpacity = this.MaxOpacity;
            mgessettings.MinOpacity = this.MinOpacity;
            mgessettings.AlwaysOnTop = this.AlwaysOnTop;
            mgessettings.LockPosition = this.LockPosition;
            mgessettings.AlwaysDesktopSearch = this.AlwaysDesktopSearch;
            mgessettings.ShortCutStrings = this.ShortCutStrings;
            mgessettings.TypedHistory = this.TypedHistory;
            mgessettings.SleepTime = this.SleepTime;
            mgessettings.MaxHistorySize = this.MaxHistorySize;
            mgessettings.URL = this.URL_SEARCHENGINE;

            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            try
            {
                using (FileStream fs = new FileStream(filepath, FileMode.Create))
                {
                    serializer.Serialize(fs, mgessettings);
                }
            }
            catch
            {
                MessageBox.Show("failed to create xml file!!");
            }
            #endregion
        }

        #region SetSearchEngine
        /// <summary>
        /// Only an OK result with a non-empty NewURL replaces the prefix; cancelling or clearing
        /// the field keeps the old one.
        /// </summary>
        private void SetSearchEngine()
        {
            SearchEngineForm frm = new SearchEngineForm(URL_SEARCHENGINE);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                string urlstr = frm.NewURL;
                if (urlstr.Length > 0)
                {
                    this.URL_SEARCHENGINE = urlstr;
                }
            }
            frm.Dispose();
        }
        #endregion

        #endregion
        #region Timer code
        private bool fFirstShown = false;
        System.Windows.Forms.Timer timerFirst;

        /// <summary>
        /// Shown can be raised again, so fFirstShown makes the 3-second one-shot timer start only
        /// once.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            if (!fFirstShown)
            {
                timerFirst = new System.Windows.Forms.Timer();
                timerFirst.Interval = 3000;
                timerFirst.Tick += new EventHandler(timerFirst_Tick);
                timerFirst.Start();
                fFirstShown = true;
            }
        }

        /// <summary>
        /// The timer is stopped and disposed on its first tick, so this runs once. It then walks
        /// three window classes from the top level down and hands the innermost match to
        /// SetForegroundWindow. Taking the foreground from this form raises Deactivate, which
        /// starts the fade-out. If a lookup finds nothing, its zero handle is passed to the next
        /// call.
        /// </summary>
        private void timerFirst_Tick(object sender, EventArgs e)
        {
            timerFirst.Stop();
            timerFirst.Dispose();
            timerFirst = null;
            //makesure explorer
            IntPtr hShellWnd = FindWindowEx(IntPtr.Zero, // HWND hwndParent
                IntPtr.Zero, // HWND hwndChildAfter
                new StringBuilder("Progman"), // LPCTSTR lpszClass
                null); // LPCTSTR lpszWindow
            IntPtr hDesktopWnd = FindWindowEx(hShellWnd, // HWND hwndParent
                IntPtr.Zero, // HWND hwndChildAfter
                new StringBuilder("SHELLDLL_DefView"), // LPCTSTR lpszClass
                null); // LPCTSTR lpszWindow
            IntPtr hListView = FindWindowEx(hDesktopWnd, // HWND hwndParent
                IntPtr.Zero, // HWND hwndChildAfter
                new StringBuilder("SysListView32"), // LPCTSTR lpszClass
                null); // LPCTSTR lpszWindow
            SetForegroundWindow(hListView);
        }
        #endregion
    }
}
