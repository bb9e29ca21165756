using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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

        /// <summary>Creates Form1 and shows it, as Application.Run in Main does.</summary>
        internal Form1 Start()
        {
            Form1 box = new Form1();
            boxes.Add(box);
            box.Show();
            Application.DoEvents();
            return box;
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
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T && form.Visible)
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
