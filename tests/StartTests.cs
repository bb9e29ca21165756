/*
 * Checks how the box takes its settings at start and gives them back at close, and how its two
 * setting dialogs change them. Each test writes MGES2.xml, starts the box and reads its private
 * fields by reflection. Dialogs are answered by a timer while the menu click that opened them
 * waits. A broken file must leave the box on its defaults.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MGES2;
using Xunit;

namespace SearchBox.Tests
{
    public class StartTests : BoxTest
    {
        [Fact]
        public void StartReadsTheSettingsFileAndFallsBackToDefaultsWhenItIsBroken()
        {
            Settings settings = new Settings();
            settings.XY = new Point(300, 200);
            settings.MaxOpacity = 0.8;
            settings.MinOpacity = 0.3;
            settings.ShortCutStrings.Add(new string[] { "!ed", "editor" });
            // StartWith is not used here because it would overwrite this address.
            settings.URL = "http://localhost/find?q=";
            WriteSettings(settings);

            Form1 box = Start();
            Assert.Equal(new Point(300, 200), box.Location);
            Assert.Equal(0.8, Field<double>(box, "MaxOpacity"));
            Assert.Equal(0.3, Field<double>(box, "MinOpacity"));
            Assert.Equal("http://localhost/find?q=", Field<string>(box, "URL_SEARCHENGINE"));
            Assert.Equal(new[] { "!ed", "editor" }, (string[])Field<System.Collections.ArrayList>(box, "ShortCutStrings")[0]);
            // Loading a shortcut also puts its name into TypedHistory.
            Assert.Contains("!ed", Field<AutoCompleteStringCollection>(box, "TypedHistory").Cast<string>());

            // A truncated file fails to deserialize, so the next start must fall back to defaults,
            // one of them a single !calc shortcut.
            System.IO.File.WriteAllText("MGES2.xml", "<Settings><XY>");
            box = Start();
            Assert.Equal(new Point(100, 100), box.Location);
            Assert.Equal(1.0, Field<double>(box, "MaxOpacity"));
            Assert.Equal(0.5, Field<double>(box, "MinOpacity"));
            Assert.Equal(new Settings().URL, Field<string>(box, "URL_SEARCHENGINE"));
            Assert.Equal(new[] { "!calc", "calc" }, (string[])Field<System.Collections.ArrayList>(box, "ShortCutStrings").Cast<string[]>().Single());
        }

        [Fact]
        public void OpacityDialogsSetTheOpacitiesAndKeepThemFromCrossing()
        {
            Settings settings = new Settings();
            settings.MaxOpacity = 0.8;
            settings.MinOpacity = 0.5;
            WriteSettings(settings);
            Form1 box = Start();

            int shown = -1;
            // The bar opens at 80 for 0.8; setting max to 0.4, below min 0.5, pulls min down to
            // 0.4 too.
            Answer<SettingForm>(dialog => { shown = dialog.trackBar1.Value; dialog.trackBar1.Value = 40; Ok(dialog); },
                () => Click(box, "maxOpacitiyToolStripMenuItem"));
            Assert.Equal(80, shown);
            Assert.Equal(0.4, Field<double>(box, "MaxOpacity"));
            Assert.Equal(0.4, Field<double>(box, "MinOpacity"));

            // Raising min to 0.9, above max 0.4, pushes max up to match.
            Answer<SettingForm>(dialog => { dialog.trackBar1.Value = 90; Ok(dialog); },
                () => Click(box, "minOpacityToolStripMenuItem"));
            Assert.Equal(0.9, Field<double>(box, "MinOpacity"));
            Assert.Equal(0.9, Field<double>(box, "MaxOpacity"));

            // Cancel leaves both values as they were, even though the bar was moved to 10.
            Answer<SettingForm>(dialog => { dialog.trackBar1.Value = 10; Cancel(dialog); },
                () => Click(box, "maxOpacitiyToolStripMenuItem"));
            Assert.Equal(0.9, Field<double>(box, "MaxOpacity"));
            Assert.Equal(0.9, Field<double>(box, "MinOpacity"));
        }

        [Fact]
        public void SetSearchEngineKeepsANewAddressAndIgnoresAnEmptyOne()
        {
            Form1 box = Start();
            string shown = null;
            // The dialog opens on the current address, here the default.
            Answer<SearchEngineForm>(dialog => { shown = dialog.NewURL; Field<TextBox>(dialog, "textBox1").Text = "http://localhost/s?q="; Ok(dialog); },
                () => Click(box, "SetURLMenuItem"));
            Assert.Equal(new Settings().URL, shown);
            Assert.Equal("http://localhost/s?q=", Field<string>(box, "URL_SEARCHENGINE"));

            // An empty address confirmed with OK is ignored and the old one kept.
            Answer<SearchEngineForm>(dialog => { Field<TextBox>(dialog, "textBox1").Text = ""; Ok(dialog); },
                () => Click(box, "SetURLMenuItem"));
            Assert.Equal("http://localhost/s?q=", Field<string>(box, "URL_SEARCHENGINE"));
        }

        [Fact]
        public void ClosingSavesTheSettingsAndTheNextStartReadsThemBack()
        {
            Settings settings = new Settings();
            settings.MaxOpacity = 0.7;
            settings.MinOpacity = 0.2;
            settings.URL = "http://localhost/find?q=";
            WriteSettings(settings);
            Form1 box = Start();
            // A location set after start is what Close saves into XY.
            box.Location = new Point(250, 150);
            box.Close();

            Settings saved = ReadSettings();
            Assert.Equal(new Point(250, 150), saved.XY);
            // A second box started in the same folder reads back the file the first one wrote.
            Form1 next = Start();
            Assert.Equal(new Point(250, 150), next.Location);
            Assert.Equal(0.7, Field<double>(next, "MaxOpacity"));
            Assert.Equal(0.2, Field<double>(next, "MinOpacity"));
            Assert.Equal("http://localhost/find?q=", Field<string>(next, "URL_SEARCHENGINE"));
        }
    }
}
