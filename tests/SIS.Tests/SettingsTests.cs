/*
 * Drives the screens behind the main menu's soft-key menu, chosen by entry text through
 * ChooseFromMenu. Settings tests change a value with Right, save with F2, change the value in
 * memory, and then check that Load restores what was saved. Battery and update tests feed their
 * data through a fake power_supply folder and a Host, and the remaining tests read what each
 * screen shows.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Symbol.MT2000.ScannerServices;
using Xunit;

namespace SIS.Tests
{
    /// <summary>
    /// The screens of the main menu's soft-key menu.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void OptionsAreSavedAndReadBack()
        {
            using (Device device = Device.Start())
            {
                // Selects the third row of the Options screen, changes it with Right, and saves
                // with F2, which returns to the main menu.
                device.ChooseFromMenu(Properties.Resources.strOptions);
                device.List.SelectedItem = device.Row(2);
                device.Press(Keys.Right);
                device.Press(Keys.F2);
                Assert.Equal(Properties.Resources.strMainTitle, device.TitleText);

                // TrimSpaces is set to true in memory, so reading false after Load shows that the
                // saved file holds false. The next two lines save true again.
                Options.TrimSpaces = true;
                Assert.True(Options.Load());
                Assert.False(Options.TrimSpaces);
                Options.TrimSpaces = true;
                Options.Save();
            }
        }

        [Fact]
        public void OptionsOfferOnlyCultureFoldersAsLanguages()
        {
            // A folder in the program folder whose name is no culture; the language row must never
            // offer it.
            string folder = Path.Combine(Global.AppPath, "notaculture");
            Directory.CreateDirectory(folder);
            try
            {
                using (Device device = Device.Start())
                {
                    device.ChooseFromMenu(Properties.Resources.strOptions);
                    string first = device.Row(0).EditControl.Text;
                    // Right cycles the language row. The loop stops when the first value comes
                    // back, and 50 presses is only a bound.
                    for (int i = 0; i < 50; i++)
                    {
                        device.Press(Keys.Right);
                        Assert.NotEqual("notaculture", device.Row(0).EditControl.Text);
                        if (device.Row(0).EditControl.Text == first) break;
                    }
                    device.Press(Keys.F2);
                    Assert.Equal(Properties.Resources.strMainTitle, device.TitleText);
                }
            }
            finally
            {
                // In finally so the folder is removed even when an assertion fails.
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void BeepOptionsAreSavedAndReadBack()
        {
            using (Device device = Device.Start())
            {
                UIF_COMMAND before = BeepOptions.OKBeep;
                device.ChooseFromMenu(Properties.Resources.strBeepOptions);
                // Right changes the OK beep; saving with F2 plays the new choice, which shows in
                // the log as a UIF entry.
                device.Press(Keys.Right);
                device.Press(Keys.F2);
                UIF_COMMAND chosen = BeepOptions.OKBeep;
                Assert.NotEqual(before, chosen);
                Assert.Contains("UIF " + chosen, device.Log);

                BeepOptions.OKBeep = before;
                Assert.True(BeepOptions.Load());
                Assert.Equal(chosen, BeepOptions.OKBeep);
                BeepOptions.OKBeep = before;
                // The saved beep file is deleted so the choice does not carry into other tests.
                File.Delete(Path.Combine(Global.AppDataPath, "sisbeepoptions.xml"));
            }
        }

        [Fact]
        public void ParametersAreCheckedSavedAndReadBack()
        {
            using (Device device = Device.Start())
            {
                device.ChooseFromMenu(Properties.Resources.strParameters);
                // "x" in the third row is no number, so F2 keeps the screen open, logs the delay
                // message and leaves that row selected.
                device.Row(2).EditControl.Text = "x";
                device.Press(Keys.F2);
                Assert.Contains(Properties.Resources.strEnterValidDelay, device.Log);
                Assert.Same(device.Row(2), device.List.SelectedItem);

                device.Row(0).EditControl.Text = "1500";
                device.Row(2).EditControl.Text = "7";
                device.Press(Keys.F2);
                Assert.Equal(Properties.Resources.strMainTitle, device.TitleText);
                Assert.Equal(1500u, Parameters.ReadTimeout);

                // Overwritten in memory so that only Load can bring 1500 back.
                Parameters.ReadTimeout = 5;
                Assert.True(Parameters.Load());
                Assert.Equal(1500u, Parameters.ReadTimeout);
                Assert.Equal(7, Parameters.SleepTime);
            }
        }

        [Fact]
        public void BatteryStatusIsReadFromThePowerSupplyFolder()
        {
            string folder = Path.Combine(Environment.CurrentDirectory, "BAT0");
            Directory.CreateDirectory(folder);
            string[] files = { "capacity", "87", "status", "Charging", "charge_full_design", "2500000", "temp", "312",
                "manufacture_year", "2024", "manufacture_month", "7", "manufacture_day", "1" };
            // Each value gets a trailing newline, which the battery reader trims.
            for (int i = 0; i < files.Length; i += 2) File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1] + "\n");
            // Set before Start so the battery screen reads this folder.
            Environment.SetEnvironmentVariable("POWER_SUPPLY", folder);
            using (Device device = Device.Start())
            {
                device.ChooseFromMenu(Properties.Resources.strBatteryStatus);
                Assert.Equal(Properties.Resources.strBatteryStatus, device.TitleText);
                Assert.EndsWith("\t87%", device.Row(0).Text);
                Assert.EndsWith("\t" + Properties.Resources.strYes, device.Row(1).Text);
                // charge_full_design 2500000 divided by 1000 gives 2500 mAh, and temp 312 divided
                // by 10 gives 31.2 °C. The expected 31.2 is built by concatenation, so it uses the
                // same decimal separator as the screen.
                Assert.EndsWith("\t2500 mAh", device.Row(2).Text);
                Assert.EndsWith("\t" + 31.2 + " °C", device.Row(4).Text);
                Assert.EndsWith("\t" + new DateTime(2024, 7, 1).ToString("MMM yyyy"), device.Row(5).Text);

                File.WriteAllText(Path.Combine(folder, "capacity"), "40\n");
                // Battery values are read again at each call, so after rewriting capacity, F1
                // refreshes the row to 40%.
                device.Press(Keys.F1);
                Assert.EndsWith("\t40%", device.Row(0).Text);
            }
        }

        [Fact]
        public void AboutShowsTitleVersionCopyrightAndFolder()
        {
            using (Device device = Device.Start())
            {
                device.ChooseFromMenu(Properties.Resources.strAboutScreenTitle);
                Assert.Equal("SIS", device.Row(0).Text);
                Assert.StartsWith("Version ", device.Row(1).Text);
                Assert.Contains("Copyright", device.Row(2).Text);
                // The row text doubles as the failure message, showing the folder that lacked
                // SIS.exe.
                Assert.True(File.Exists(Path.Combine(device.Row(3).Text, "SIS.exe")), device.Row(3).Text);
            }
        }

        [Fact]
        public void UpdateFetchesAFile()
        {
            string saved = Path.Combine(Global.AppPath, "update.txt");
            // Deleted first so the file's existence can only mean the download finished.
            File.Delete(saved);
            // Replies to an UPDATE request with the file name, the length 11 (that of "hello
            // world") and then the content.
            using (Host host = new Host(lines => lines[0] == "UPDATE" ? "#update.txt\r#11\rhello world" : null))
            using (Device device = Device.Start())
            {
                // Also closes the update form, but only once the file is on disk, so
                // ChooseFromMenu returns after the download.
                device.CloseWhen = form => form.GetType() == typeof(Form) || form is frmUpdate && File.Exists(saved);
                device.ChooseFromMenu(Properties.Resources.strUpdateTitle);
                Assert.Equal("hello world", File.ReadAllText(saved));
                File.Delete(saved);
            }
        }
    }
}
