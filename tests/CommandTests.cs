/*
 * Drives the box through its text field with typed commands and checks the outcome. A plain search
 * hands the encoded text to the engine, ! commands set, list, run and clear shortcuts, ? commands
 * start a desktop search found in the registry, and the autocomplete history stays bounded and
 * reordered. The engine address names scripts in each test's folder, so a run shows up as the
 * script's .out file.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MGES2;
using Microsoft.Win32;
using Xunit;

namespace SearchBox.Tests
{
    public class CommandTests : BoxTest
    {
        private static string Text(Form1 box)
        {
            return Field<TextBox>(box, "textBox1").Text;
        }

        private static string[] History(Form1 box)
        {
            return Field<TextBox>(box, "textBox1").AutoCompleteCustomSource.Cast<string>().ToArray();
        }

        [Fact]
        public void WebSearchHandsTheEncodedTextToTheEngineAndKeepsItInTheHistory()
        {
            // The address is Dir plus "search-" with the query appended, so "two words" encoded as
            // "two+words" names this script; run with no arguments it prints an empty line, and
            // Ran gives "".
            string engine = Script("search-two+words");
            Form1 box = StartWith(new Settings());

            Type(box, "two words");
            Assert.Equal("", Ran(engine));
            Assert.Equal("", Text(box));
            Assert.Equal(new[] { "two words" }, History(box));
        }

        [Fact]
        public void ShortcutsAreSetListedRunAndRemoved()
        {
            string tool = Script("tool");
            Form1 box = StartWith(new Settings());

            // The blanks around = are dropped but the value's trailing space stays, as both the
            // message and the listing show.
            Type(box, "!t =  " + tool + ";fixed ");
            Assert.Equal("Set \"!t\" for \"" + tool + ";fixed \"", Text(box));
            Assert.Equal("!t = " + tool + ";fixed \n", ShownMessage(() => Type(box, "!")));

            // The part after ; in the command is appended to the part after ; in the stored value,
            // so the tool gets "fixed typed".
            Type(box, "!t;typed");
            Assert.Equal("fixed typed", Ran(tool));
            Assert.Equal("", Text(box));
            Assert.Contains("!t;typed", History(box));

            // An empty value after = removes the shortcut.
            Type(box, "!t=");
            Assert.Equal("Cleared \"!t\"", Text(box));
            Assert.Empty(Field<System.Collections.ArrayList>(box, "ShortCutStrings"));
        }

        /// <summary>
        /// The cases are a second =, a blank name, a second ;, and an unknown name used or cleared.
        /// </summary>
        [Theory]
        [InlineData("!a=b=c", "Syntax Error")]
        [InlineData("! =x", "Syntax Error")]
        [InlineData("!x;a;b", "Syntax Error")]
        [InlineData("!nope;a", "Not Assigned")]
        [InlineData("!nope=", "Not Assigned")]
        public void BadShortcutCommandsAnswerWithTheError(string command, string answer)
        {
            Form1 box = StartWith(new Settings());
            Type(box, command);
            Assert.Equal(answer, Text(box));
        }

        [Fact]
        public void DesktopSearchRunsTheSearchFoundInTheRegistry()
        {
            string search = Script("WindowsSearch.exe");
            // InstallDir names the test's folder, so the script written there as WindowsSearch.exe
            // is what runs; finally deletes the key so later tests find none.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSN Apps\DS");
            key.SetValue("InstallDir", Dir);
            key.Close();
            try
            {
                Form1 box = StartWith(new Settings());
                // The ? is dropped and the rest follows "/url search:".
                Type(box, "?desk top");
                Assert.Equal("/url search:desk top", Ran(search));
                Assert.Equal("", Text(box));

                // Removing the .out file makes the next Ran wait for a new run.
                File.Delete(search + ".out");
                // With desktop search always on, plain text goes there without the ? prefix.
                Click(box, "desktopSearchToolStripMenuItem");
                Type(box, "more words");
                Assert.Equal("/url search:more words", Ran(search));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\MSN Apps\DS");
            }
        }

        [Fact]
        public void WithNoDesktopSearchNothingStartsAndTheTextIsKept()
        {
            string search = Script("WindowsSearch.exe");
            Form1 box = StartWith(new Settings());
            Type(box, "?desk top");
            // With no registry key nothing starts and the text stays, yet it still goes into the
            // history.
            Assert.Null(Ran(search));
            Assert.Equal("?desk top", Text(box));
            Assert.Equal(new[] { "?desk top" }, History(box));
        }

        [Fact]
        public void HistoryMovesARepeatToTheEndAndDropsTheOldestPastItsSize()
        {
            Settings settings = new Settings();
            settings.MaxHistorySize = 3;
            Form1 box = StartWith(settings);
            // With size 3 the history grows to a, b, c; the repeat b moves to the end giving a, c,
            // b; then d drops a, giving c, b, d.
            foreach (string search in new[] { "?a", "?b", "?c", "?b", "?d" })
            {
                Type(box, search);
            }
            Assert.Equal(new[] { "?c", "?b", "?d" }, History(box));
        }
    }
}
