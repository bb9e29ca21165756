using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using MGES2;
using Xunit;

// The box reads and writes MGES2.xml in the working folder, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SearchBox.Tests
{
    /// <summary>
    /// Each test runs in a temporary working folder of its own and starts the box there as Main
    /// does.
    /// </summary>
    public abstract class BoxTest : IDisposable
    {
        protected readonly string Dir;
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly List<Form> boxes = new List<Form>();

        /// <summary>
        /// The box looks for a desktop search in HKEY_LOCAL_MACHINE, which Mono keeps in files under
        /// MONO_REGISTRY_PATH: the tests keep theirs in a temporary folder.
        /// </summary>
        static BoxTest()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "searchbox-registry-" + Guid.NewGuid().ToString("N")));
        }

        protected BoxTest()
        {
            Dir = Path.Combine(Path.GetTempPath(), "searchbox-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            boxes.ForEach(box => box.Dispose());
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(Dir, true);
        }

        protected static void WriteSettings(Settings settings)
        {
            using (FileStream fs = File.Create("MGES2.xml"))
            {
                new XmlSerializer(typeof(Settings)).Serialize(fs, settings);
            }
        }

        protected static Settings ReadSettings()
        {
            using (FileStream fs = File.OpenRead("MGES2.xml"))
            {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(fs);
            }
        }

        /// <summary>Creates Form1 as Main does, and shows it as Application.Run does.</summary>
        internal Form1 Start(bool show = true)
        {
            Form1 box = new Form1();
            boxes.Add(box);
            if (show)
            {
                box.Show();
                Application.DoEvents();
            }
            return box;
        }

        /// <summary>Starts the box with a search engine address that names scripts in the test's folder.</summary>
        internal Form1 StartWith(Settings settings)
        {
            settings.URL = Path.Combine(Dir, "search-");
            WriteSettings(settings);
            return Start();
        }

        /// <summary>
        /// Writes an executable script into the test's folder that appends its arguments to the
        /// file named as the script plus ".out".
        /// </summary>
        protected string Script(string name)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" >> \"$0.out\"\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>What the script printed once it ran; null when it has not run in 5 s.</summary>
        protected static string Ran(string script)
        {
            for (int i = 0; i < 100 && !File.Exists(script + ".out"); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            return File.Exists(script + ".out") ? File.ReadAllText(script + ".out").TrimEnd('\n') : null;
        }

        /// <summary>Raises an event of a control through its protected On method.</summary>
        internal static void Raise(Control control, string onEvent, EventArgs e)
        {
            typeof(Control).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        /// <summary>Types text into the box and presses Enter, as its KeyDown handler sees it.</summary>
        internal static void Type(Form1 box, string text)
        {
            TextBox textBox = Field<TextBox>(box, "textBox1");
            textBox.Text = text;
            Raise(textBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        /// <summary>The text of the message box that open shows; Mono's keeps it in msgbox_text.</summary>
        internal static string ShownMessage(Action open)
        {
            string text = null;
            Answer<Form>(form => { text = Field<string>(form, "msgbox_text"); form.Close(); }, open);
            return text;
        }

        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        internal static void Click(Form1 box, string menuItem)
        {
            Field<ToolStripMenuItem>(box, menuItem).PerformClick();
        }

        /// <summary>
        /// Runs open, and answers the first dialog of type T that it shows; answer must close it.
        /// </summary>
        internal static void Answer<T>(Action<T> answer, Action open) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && !(form is Form1) && form.Visible)
                    {
                        timer.Stop();
                        answer((T)form);
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                open();
            }
            finally
            {
                timer.Dispose();
            }
        }

        internal static void Ok(Form dialog)
        {
            dialog.AcceptButton.PerformClick();
        }

        internal static void Cancel(Form dialog)
        {
            dialog.CancelButton.PerformClick();
        }
    }
}
