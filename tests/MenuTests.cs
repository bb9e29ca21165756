/*
 * Works the box's context menu items, its mouse handling and its fade by clicking menu items
 * through reflection and raising events on the text box. Searches are checked through the engine
 * script's .out file, the move item by watching LocationChanged, and the fade by reading the
 * window's layered alpha through user32. Option items are checked by closing the box and reading
 * MGES2.xml back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MGES2;
using Xunit;

namespace SearchBox.Tests
{
    public class MenuTests : BoxTest
    {
        /// <summary>
        /// Reads the alpha byte of the box's layered window, which follows Form.Opacity.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetLayeredWindowAttributes(IntPtr hwnd, out int pcrKey, out byte pbAlpha, out int pdwFlags);

        [Fact]
        public void RightClickShowsTheBoxOwnMenu()
        {
            Form1 box = Start();
            TextBox textBox = Field<TextBox>(box, "textBox1");
            // Mono keeps a text box's own menu in Control.context_menu, and shows it instead of the strip.
            Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(textBox));
            // WM_CONTEXTMENU, as a right-click sends it.
            Message contextMenu = Message.Create(textBox.Handle, 0x7B, textBox.Handle, (IntPtr)((120 << 16) | 110));
            // The message goes straight into WndProc; its lParam puts x = 110 in the low word and
            // y = 120 in the high word.
            typeof(TextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(textBox, new object[] { contextMenu });
            ContextMenuStrip menu = Field<ContextMenuStrip>(box, "contextMenuStrip1");
            Assert.True(menu.Visible);
            // Closing the menu keeps it from staying open over later tests.
            menu.Close();
        }

        [Fact]
        public void GoSearchesTheTextAndDoesNothingWithAnEmptyBox()
        {
            string engine = Script("search-hello");
            Form1 box = StartWith(new Settings());
            TextBox textBox = Field<TextBox>(box, "textBox1");

            // With an empty box Go adds nothing to TypedHistory, so nothing was searched.
            Click(box, "goToolStripMenuItem");
            Assert.Empty(Field<AutoCompleteStringCollection>(box, "TypedHistory"));

            textBox.Text = "hello";
            Click(box, "goToolStripMenuItem");
            // Ran gives "" because the script, named by the address plus the query, got no
            // arguments.
            Assert.Equal("", Ran(engine));
            Assert.Equal("", textBox.Text);
        }

        [Fact]
        public void PastePutsTheClipboardInTheBoxAndPasteAndGoRunsIt()
        {
            string engine = Script("search-hello");
            Form1 box = StartWith(new Settings());
            TextBox textBox = Field<TextBox>(box, "textBox1");
            Clipboard.SetText("hello");

            Click(box, "pasteToolStripMenuItem");
            Assert.Equal("hello", textBox.Text);
            // Paste alone only fills the box, so Ran waits its full 5 s and returns null.
            Assert.Null(Ran(engine));

            textBox.Clear();
            Click(box, "pasteGoToolStripMenuItem");
            Assert.Equal("", Ran(engine));
            Assert.Contains("hello", Field<AutoCompleteStringCollection>(box, "TypedHistory").Cast<string>());
        }

        [Fact]
        public void ClearEmptiesTheBox()
        {
            Form1 box = Start();
            Field<TextBox>(box, "textBox1").Text = "some words";
            Click(box, "clearToolStripMenuItem");
            Assert.Equal("", Field<TextBox>(box, "textBox1").Text);
        }

        [Fact]
        public void MoveTakesTheBoxAwayAndBringsItBack()
        {
            Settings settings = new Settings();
            settings.SleepTime = 50;
            WriteSettings(settings);
            Form1 box = Start();
            Point start = box.Location;
            int farthest = 0;
            box.LocationChanged += delegate
            {
                // The distance is the sum of the x and y offsets from where the box started.
                farthest = Math.Max(farthest, Math.Abs(box.Left - start.X) + Math.Abs(box.Top - start.Y));
            };

            Click(box, "MoveToolStripMenuItem");
            // The box must reach 100 or 200 in that sum and end where it began.
            Assert.Contains(farthest, new[] { 100, 200 });
            Assert.Equal(start, box.Location);
        }

        [Fact]
        public void ExitClosesTheBoxAndSavesTheSettings()
        {
            Form1 box = Start();
            Click(box, "exitToolStripMenuItem");
            // Exit must dispose the box; no file was written first, so the one saved at exit holds
            // the default engine address.
            Assert.True(box.IsDisposed);
            Assert.Equal(new Settings().URL, ReadSettings().URL);
        }

        [Fact]
        public void OptionsFlipTheirSettingsAndClearHistoryEmptiesTheAutocompleteList()
        {
            Settings settings = new Settings();
            settings.TypedHistory.Add("an old search");
            WriteSettings(settings);
            Form1 box = Start();

            // The box starts on top by default, so one click turns AlwaysOnTop off, while the next
            // two items turn their options on.
            Click(box, "alwaysOnTopToolStripMenuItem");
            Assert.False(box.TopMost);
            Click(box, "lockPositionToolStripMenuItem");
            Click(box, "desktopSearchToolStripMenuItem");
            Click(box, "clearHistoryToolStripMenuItem");
            Assert.Empty(Field<TextBox>(box, "textBox1").AutoCompleteCustomSource);
            // Closing writes MGES2.xml, which the asserts below read back.
            box.Close();

            Settings saved = ReadSettings();
            Assert.False(saved.AlwaysOnTop);
            Assert.True(saved.LockPosition);
            Assert.True(saved.AlwaysDesktopSearch);
            Assert.Empty(saved.TypedHistory);
        }

        [Fact]
        public void ShowShortcutsListsOneLinePerShortcut()
        {
            Settings settings = new Settings();
            settings.ShortCutStrings.Add(new string[] { "!ed", "editor;-n " });
            settings.ShortCutStrings.Add(new string[] { "!calc", "calc" });
            WriteSettings(settings);
            Form1 box = Start();

            // Each shortcut gives one line of name, " = " and value, in stored order, with the
            // value's trailing space kept.
            Assert.Equal("!ed = editor;-n \n!calc = calc\n", ShownMessage(() => Click(box, "showShortcutsToolStripMenuItem")));
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms until done accepts the alpha, then waits 100 ms and reads
        /// again, so a step still under way shows in the result.
        /// </summary>
        private static byte WaitForAlpha(Form1 box, Func<byte, bool> done)
        {
            int key, flags;
            byte alpha = 0;
            for (int i = 0; i < 100; i++)
            {
                GetLayeredWindowAttributes(box.Handle, out key, out alpha, out flags);
                if (done(alpha))
                {
                    break;
                }
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            GetLayeredWindowAttributes(box.Handle, out key, out alpha, out flags);
            return alpha;
        }

        [Fact]
        public void LeavingTheUnfocusedBoxFadesItAndAKeyBringsItBack()
        {
            Settings settings = new Settings();
            settings.MaxOpacity = 0.8;
            settings.MinOpacity = 0.3;
            WriteSettings(settings);
            // Not yet shown, so the text box has no focus.
            Form1 box = Start(false);
            TextBox textBox = Field<TextBox>(box, "textBox1");

            // A mouse leave on the unfocused box starts the fade down toward MinOpacity.
            Raise(textBox, "OnMouseLeave", EventArgs.Empty);
            // 0.3 x 255 gives 76; the fade goes down from 255 in steps of 5.
            Assert.Equal(75, WaitForAlpha(box, alpha => alpha <= 76));

            // Any key brings the box back up toward MaxOpacity.
            Raise(textBox, "OnKeyDown", new KeyEventArgs(Keys.A));
            // 0.8 x 255 gives 204; the way up from 75 in steps of 5 stops at 205.
            Assert.Equal(205, WaitForAlpha(box, alpha => alpha >= 204));
        }

        [Fact]
        public void DoubleClickSelectsAllTheText()
        {
            Form1 box = Start();
            TextBox textBox = Field<TextBox>(box, "textBox1");
            textBox.Text = "some words";
            // The caret goes to the start with nothing selected, so a full selection afterwards
            // comes from the double click.
            textBox.Select(0, 0);
            Raise(textBox, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(textBox.Text.Length, textBox.SelectionLength);
        }
    }
}
