/*
 * Drives each work screen from the main menu with number keys, types into its rows, and checks the
 * records a Host receives. It also checks that the OK beep shows in the log. Host.Answering takes
 * the line count of the screen's record: its keyword plus one line per field. The tests also cover
 * F2 mode switches, host messages, queuing entries when no host answers and sending them later,
 * and moving to the first empty field.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SIS.Tests
{
    /// <summary>
    /// Each work screen reached from the main menu sends its record to the host and beeps OK.
    /// </summary>
    public class WorkScreenTests
    {
        [Fact]
        public void RepairOrder()
        {
            // RO plus four fields makes five lines.
            using (Host host = Host.Answering(5))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D1);
                device.Type(0, "T1");
                device.Type(1, "R1");
                device.Type(2, "A1");
                device.Type(3, "2");
                Assert.Equal(new[] { "RO\tT1\tR1\tA1\t2" }, host.Records);
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);
                // After sending, the first field keeps its value and the third is cleared for the
                // next entry.
                Assert.Equal("T1", device.Row(0).EditControl.Text);
                Assert.Equal("", device.Row(2).EditControl.Text);
            }
        }

        [Fact]
        public void PurchaseOrder()
        {
            using (Host host = Host.Answering(4))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D2);
                device.Type(0, "P1");
                device.Type(1, "A1");
                device.Type(2, "3");
                Assert.Equal(new[] { "PO\tP1\tA1\t3" }, host.Records);
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);
            }
        }

        [Fact]
        public void Receiving()
        {
            using (Host host = Host.Answering(4))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D3);
                Assert.Equal(Properties.Resources.strReceivingScreenTitle, device.TitleText);
                device.Type(0, "P1");
                device.Type(1, "A1");
                device.Type(2, "3");
                Assert.Equal(new[] { "RECEIVING\tP1\tA1\t3" }, host.Records);
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);
            }
        }

        [Fact]
        public void Inventory()
        {
            using (Host host = Host.Answering(3))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D4);
                device.Type(0, "A1");
                device.Type(1, "5");
                Assert.Equal(new[] { "INVENTORY\tA1\t5" }, host.Records);
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);
            }
        }

        [Fact]
        public void StockAdjustmentAddsAndRemoves()
        {
            using (Host host = Host.Answering(4))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D5);
                device.Type(0, "A1");
                device.Type(1, "2");
                // F2 switches the mode, seen as the second field of the record changing from 1 to
                // 2.
                device.Press(Keys.F2);
                device.Type(0, "A2");
                device.Type(1, "1");
                Assert.Equal(new[] { "ADJINV\t1\tA1\t2", "ADJINV\t2\tA2\t1" }, host.Records);
            }
        }

        [Fact]
        public void ToolsCheckOutAndInWithHostMessage()
        {
            int answers = 0;
            // No reply until four lines arrive. The counter gives OK to the first record, code 1
            // to the second and OK to the third, and records that draw a message are still
            // recorded.
            using (Host host = new Host(lines => lines.Count < 4 ? null : answers++ == 1 ? "#1\r" : "##\r"))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D6);
                device.Type(0, "T1");
                device.Type(1, "H1");
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);

                device.Type(0, "T1");
                device.Type(1, "H1");
                Assert.Contains("MsgBox " + Properties.Resources.strAttention + ": " + Properties.Resources.strToolAlreadyCheckedOut, device.Log);
                Assert.Contains("UIF " + BeepOptions.ToolErrorBeep, device.Log);

                // F2 switches to the other direction, seen as the third field changing from 2 to
                // 1.
                device.Press(Keys.F2);
                device.Type(0, "T1");
                device.Type(1, "H1");
                Assert.Equal(new[] { "TOOL\tT1\t2\tH1", "TOOL\tT1\t2\tH1", "TOOL\tT1\t1\tH1" }, host.Records);
            }
        }

        [Fact]
        public void BarcodeConversion()
        {
            using (Host host = Host.Answering(2))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D7);
                device.Type(0, "4006381333931");
                Assert.Equal(new[] { "BARCODECONVERSION\t4006381333931" }, host.Records);
                Assert.Contains("UIF " + BeepOptions.OKBeep, device.Log);
            }
        }

        [Fact]
        public void EntriesAreQueuedWithoutHostAndTransmittedLater()
        {
            using (Device device = Device.Start())
            {
                // Called after Start, so the program is pointed at a port where nothing listens
                // before the first entry is sent.
                Host.Away();
                device.Press(Keys.D7);
                device.Type(0, "X1");
                Assert.Contains("MsgBox " + Properties.Resources.strMessage + ": " + Properties.Resources.strDataSaved, device.Log);
                device.Press(Keys.F1);
                device.Press(Keys.D5);
                device.Press(Keys.F2);
                device.Type(0, "A1");
                device.Type(1, "4");
                device.Press(Keys.F1);
                device.Press(Keys.D6);
                device.Type(0, "T1");
                device.Type(1, "H1");
                // Barcode, adjustment and tool entries, queued in that order.
                Assert.Equal(3, Global.batchItems.Count);
                ToolData tool = (ToolData)Global.batchItems[2];
                Assert.Equal("H1", tool.Tool);
                Assert.Equal("2", tool.Checkin);
                device.Press(Keys.F1);

                // A barcode record is complete at two lines and the others at four. The records
                // arrive in queue order, and the queue is empty afterwards.
                using (Host host = new Host(lines => lines.Count == (lines[0] == "BARCODECONVERSION" ? 2 : 4) ? "##\r" : null))
                {
                    device.ChooseFromMenu(Properties.Resources.strTransmitStoredData);
                    Assert.Equal(new[] { "BARCODECONVERSION\tX1", "ADJINV\t2\tA1\t4", "TOOL\tT1\t2\tH1" }, host.Records);
                    Assert.Empty(Global.batchItems);
                    Assert.Contains(Properties.Resources.strAllStoredDataTransferredSuccessfully, device.Log);
                }
            }
        }

        [Fact]
        public void UnansweredEntryIsQueuedWithDebugLog()
        {
            using (Host host = new Host(lines => null))
            using (Device device = Device.Start())
            {
                // The folder is created first because debug.log is read from it; the short timeout
                // keeps the wait for the missing reply brief.
                Directory.CreateDirectory(Global.AppDataPath);
                Parameters.Debug = true;
                Parameters.ReadTimeout = 200;
                device.Press(Keys.D4);
                device.Type(0, "A1");
                device.Type(1, "5");
                Assert.Single(Global.batchItems);
                // Line ends appear spelled out in the log as <CR><LF>.
                Assert.Contains("SEND INVENTORY<CR><LF>", File.ReadAllText(Path.Combine(Global.AppDataPath, "debug.log")));
            }
        }

        [Fact]
        public void CommunicationTest()
        {
            using (Host host = Host.Answering(5))
            using (Device device = Device.Start())
            {
                device.ChooseFromMenu(Properties.Resources.strVerifyCommunication);
                // The verify entry sends a fixed five-line RO record.
                Assert.Equal(new[] { "RO\t999\tTEST_RO\tTEST_ART\t1" }, host.Records);
                Assert.Contains(Properties.Resources.strVerifyTestDataReceived, device.Log);
            }
        }

        [Fact]
        public void SelectionMovesToFirstEmptyFieldAndNothingIsSent()
        {
            using (Host host = Host.Answering(4))
            using (Device device = Device.Start())
            {
                device.Press(Keys.D2);
                // Enter with the first field empty sends nothing and moves the selection to that
                // field.
                device.Type(2, "3");
                Assert.Same(device.Row(0), device.List.SelectedItem);
                device.Press(Keys.F1);

                device.Press(Keys.D6);
                device.Type(1, "H1");
                Assert.Same(device.Row(0), device.List.SelectedItem);
                Assert.Empty(host.Records);
            }
        }
    }
}
