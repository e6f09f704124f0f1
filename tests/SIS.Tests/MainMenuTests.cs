/*
 * Checks that the form opens on the main menu with seven work-screen rows, each tagged in order
 * with shortcut keys 1 to 7, and that key 7 opens the barcode screen.
 */
using System.Windows.Forms;
using Xunit;

namespace SIS.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void OpensOnTheMainMenuWithTheWorkScreens()
        {
            using (Device device = Device.Start())
            {
                Assert.Equal(Properties.Resources.strMainTitle, device.TitleText);
                string[] tags = { "ro", "po", "receiving", "inventory", "adjustinventory", "tools", "barcode" };
                Assert.Equal(tags.Length, device.List.Items.Count);
                for (int i = 0; i < tags.Length; i++)
                {
                    Assert.Equal(tags[i], device.Row(i).Tag);
                    // Shortcuts count from 1, so row index 6 answers to key 7, which is pressed
                    // next.
                    Assert.Equal((i + 1).ToString(), device.Row(i).Shortcut);
                }

                device.Press(Keys.D7);
                Assert.Equal(Properties.Resources.strBarcodeScreenTitle, device.TitleText);
            }
        }
    }
}
