using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

using SIS.Properties;

namespace SIS
{
	/// <summary>
	/// Fetches one file from the host over the raw-data link and saves it beside the program.
	/// The transfer starts as soon as the form is shown.
	/// </summary>
	public class frmUpdate : Form
	{
		private Label labelStatus;
		private Button buttonClose;

		public frmUpdate()
		{
			InitializeComponent();
			this.Shown += new EventHandler(frmUpdate_Shown);
		}

		private void frmUpdate_Shown(object sender, EventArgs e)
		{
			ReceiveFile();
		}

		/// <summary>
		/// Asks the host for the update and saves what it sends. The host answers
		/// "#name\r#size\r" followed by size bytes; these may come in any number of reads.
		/// </summary>
		private void ReceiveFile()
		{
			bool disconnectScannerServices = false;
			ListForm listForm = null;

			ShowStatus(Resources.strWaitingForData);
			if (!Program.scannerServicesClient.IsConnected)
			{
				disconnectScannerServices = true;
				Program.scannerServicesClient.Connect(true);
			}

			// Send the start sequence, then the request, as the screens send their records.
			bool sendOK = Utils.SendRaw(ref listForm, Utils.STX.ToString());
			if (sendOK)
			{
				Thread.Sleep(Parameters.SleepTime);
				sendOK = Utils.SendData(ref listForm, "UPDATE");
			}
			if (!sendOK)
			{
				ShowStatus(Resources.strErrorCommunicationError);
			}
			else
			{
				MemoryStream received = new MemoryStream();
				Response header = null;
				int headerLength = 0;
				long fileSize = 0;
				string fileInfo = "";
				RawData rawData;

				// Each read waits up to the read timeout; the loop ends when all the bytes are in
				// or a read fails.
				while ((header == null || received.Length - headerLength < fileSize)
					&& Program.scannerServicesClient.ReadRawData(out rawData, Parameters.ReadTimeout) == RESULTCODE.SSVC_SUCCESS)
				{
					received.Write(rawData.Data, 0, rawData.Data.Length);
					if (header != null)
					{
						continue;
					}

					// ASCII gives one character per byte, so positions in the text are positions in
					// the bytes. The header ends at the second CR.
					string text = Encoding.ASCII.GetString(received.GetBuffer(), 0, (int)received.Length);
					int nameEnd = text.IndexOf('\r');
					int sizeEnd = nameEnd < 0 ? -1 : text.IndexOf('\r', nameEnd + 1);
					if (sizeEnd < 0)
					{
						continue;
					}
					headerLength = sizeEnd + 1;
					header = new Response('#', '\r');
					header.ParseString(text.Substring(0, headerLength));
					fileSize = Convert.ToInt64(header.Responses(1));

					fileInfo = Resources.strFilename + " " + header.Responses(0) + "\r\n" +
						Resources.strFileSize + " " + fileSize.ToString() + " " + Resources.strBytes;
					ShowStatus(fileInfo + "\r\n" + Resources.strReadingData);
				}

				if (header == null)
				{
					ShowStatus(Resources.strFilenameNotReceived);
				}
				else if (received.Length - headerLength < fileSize)
				{
					ShowStatus(fileInfo + "\r\n" + Resources.strErrorDuringTransfer);
				}
				else
				{
					using (FileStream file = new FileStream(Path.Combine(Global.AppPath, header.Responses(0)), FileMode.Create, FileAccess.Write))
					{
						file.Write(received.GetBuffer(), headerLength, (int)fileSize);
					}
					ShowStatus(fileInfo + "\r\n" + Resources.strFileSaved + "\r\n" + Resources.strRestartScanner);
				}
			}

			if (disconnectScannerServices)
			{
				Program.scannerServicesClient.Disconnect();
			}
			buttonClose.Focus();
		}

		/// <summary>
		/// The transfer runs on the form's thread, so the label is painted at once.
		/// </summary>
		private void ShowStatus(string text)
		{
			labelStatus.Text = text;
			labelStatus.Refresh();
			Application.DoEvents();
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void InitializeComponent()
		{
			this.labelStatus = new Label();
			this.buttonClose = new Button();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			this.labelStatus.Dock = DockStyle.Fill;
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// buttonClose
			// 
			this.buttonClose.Dock = DockStyle.Bottom;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Text = Resources.strClose;
			this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
			// 
			// frmUpdate
			// 
			this.AcceptButton = this.buttonClose;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(320, 240);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.buttonClose);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.Name = "frmUpdate";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resources.strUpdateTitle;
			this.ResumeLayout(false);
		}
	}
}
