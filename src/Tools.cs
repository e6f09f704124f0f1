/*
 * Runs a barcode screen for checking tools in or out: a technician line and a tool line are filled
 * by scans or typing, and once both hold text the pair is sent to the host or, failing that,
 * queued. Show connects scanner services, hooks ReadLabelEvent and starts a read, and the left
 * soft key undoes both, so Show must come before any scan is handled. Each scan lands in the
 * selected line and calls ValidateAll, which either selects the first empty line or submits.
 * ToolData carries a queued record into Global.batchItems.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using Symbol.MT2000.UserInterface;
using Symbol.MT2000.Utils;
using Symbol.MT2000.ScannerServices;
using System.Net.Sockets;
using System.Threading;

namespace SIS
{
	public class Tools : ListScreen
	{
		private ScrollableListItems items;
		private ScrollableListItem Technician;
		private ScrollableListItem Tool;
		private LineTextBox textTechnician;
		private LineTextBox textInOut;
		private LineTextBox textTool;

		private ReadLabelEventDelegate readLabelEvent;
		
		/// <summary>
		/// False at start, so the screen opens in check-out mode; it is sent as "1" when true and
		/// "2" when false.
		/// </summary>
		private bool CheckIn = false;

		//                    ####
		// Constructor        #  #
		//                    ####
		public Tools(ListForm listForm) : base(listForm)
		{
			#region Text Controls
			textTechnician = new LineTextBox();
			textTechnician.Name = "textTechnician";
			
			textInOut = new LineTextBox();
			textInOut.Name = "textInOut";

			textTool = new LineTextBox();
			textTool.Name = "textTool";
			#endregion
			
			items = new ScrollableListItems();

			Technician = new ScrollableListItem(Properties.Resources.strTechnician + "\t", null, null, "barcode");
			Technician.EditControl = textTechnician;
			items.Add(Technician);
		
			Tool = new ScrollableListItem(Properties.Resources.strToolNumber + "\t", null, null , "barcode");
			Tool.EditControl = textTool;
			items.Add(Tool);

			#region AutoSize Columns
			// The first column is the wider measured label, rounded up, plus two line spaces, and
			// the second is 320 minus that and two more line spaces; labels of 70.2 and 85.6 with
			// a line space of 2 give 90 and 226.
			Graphics g = listForm.CreateGraphics();
			SizeF sizeF = g.MeasureString(Properties.Resources.strTechnician + "\t", listForm.List.Font);
			int firstColumnWidth = (int)Math.Ceiling(sizeF.Width);
			if(firstColumnWidth < (int)Math.Ceiling(g.MeasureString(Properties.Resources.strToolNumber + "\t", listForm.List.Font).Width))
			{
				firstColumnWidth = (int)Math.Ceiling(g.MeasureString(Properties.Resources.strToolNumber + "\t", listForm.List.Font).Width);
			}
			g.Dispose();
			firstColumnWidth = firstColumnWidth + Symbol.MT2000.UserInterface.Config.LineSpaceWidth * 2;
			int secondColumnWidth = 320 - firstColumnWidth - Symbol.MT2000.UserInterface.Config.LineSpaceWidth * 2;
		
			ScrollableListColumns columns = new ScrollableListColumns();
			columns.Add(new ScrollableListColumn(null, firstColumnWidth, StringAlignment.Near));
			columns.Add(new ScrollableListColumn(null, secondColumnWidth, StringAlignment.Near));
			items.Columns = columns;
			#endregion

			readLabelEvent = new ReadLabelEventDelegate(ReadLabelEvent);

		}
		
		//          ####
		// Function #    #
		//          ####
		public override void Show()
		{
			Utils.ConnectScannerServices(true, true);
			
			Tool.EditControl.Text = "";
			Tool.Text = Properties.Resources.strToolNumber + "\t";
			Technician.EditControl.Text = "";
			Technician.Text = Properties.Resources.strTechnician + "\t";
			listForm.List.SelectedItem = Technician;

			listForm.TitleText = Properties.Resources.strToolsScreenTitle;
			listForm.LeftSoftKeyText =  Properties.Resources.strClose;
			listForm.RightSoftKeyText = CheckIn ? Properties.Resources.strToolCheckIn : Properties.Resources.strToolCheckOut;
			listForm.List.Items = items;
			// The handler is hooked and the first read started only after the lines are cleared
			// and the list is in place, so an early scan finds Technician selected.
			Program.scannerServicesClient.ReadLabelEvent += new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
			Program.scannerServicesClient.BeginReadLabel();
		}

		//              #######
		// Left Key     #           
		//              #####  
		public override ListScreen LeftSoftKeyPressed()
		{
			Utils.DisconnectScannerServices();
			// A new delegate for the same method and target detaches the one added in Show,
			// because delegate removal matches by target and method.
			Program.scannerServicesClient.ReadLabelEvent -= new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
			return null;
		}

		//              #######
		// Right Key    ##   ##
		//              #######
		public override ListScreen RightSoftKeyPressed()
		{
			// Each press flips the mode and relabels the key to match; returning this keeps the
			// same screen shown.
			CheckIn = !CheckIn;
			if(CheckIn)
			{
				listForm.RightSoftKeyText = Properties.Resources.strToolCheckIn;
			}
			else
			{
				listForm.RightSoftKeyText = Properties.Resources.strToolCheckOut;
			}
			return this;
		}

		//                                 #
		// Read Barcode                    #
		//                               ###
		private void ReadLabelEvent(object sender, ReadLabelEventArgs e)
		{
			// Scanner events can arrive on another thread, so the call is re-posted to the list's
			// thread through the stored delegate and this pass ends; the re-entered call does the
			// work.
			if (listForm.List.InvokeRequired)
			{
				listForm.List.Invoke(readLabelEvent, sender, e);
				return;
			}
			
			if(listForm.List.SelectedItem == Technician)
			{
				textTechnician.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
			}
			else if(listForm.List.SelectedItem == Tool)
			{
				textTool.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
			}
			else
			{
				// When no input line is selected, the scan is dropped, but the next read is still
				// armed.
				Program.scannerServicesClient.BeginReadLabel();
				return;
			}
			
			// After a technician scan with the tool line empty this only selects Tool; after the
			// tool scan both lines are full and the pair is submitted.
			ValidateAll();

			Program.scannerServicesClient.BeginReadLabel();
		}

		private delegate void ReadLabelEventDelegate(object sender, ReadLabelEventArgs e);
					
		//                #######
		// Select         #       
		//                #####   
		public override ListScreen ExecuteListItem(ScrollableListItem item)
		{
			// Selecting a line runs the same check as a scan, so text typed by hand is submitted
			// this way.
			ValidateAll();
			return this;
		}

		private void clearBarcodeTimer_Tick(object sender, EventArgs e)
		{
		}

		//////////////////////////////////////////////////////////////////////////////////////////
		//                                                                                      //
		//                                    FUNCTIONS                                         //
		//                                                                                      //
		//////////////////////////////////////////////////////////////////////////////////////////
		


		//                                #######
		// Validate                       #     #
		//                                #######
		private void ValidateAll()
		{
			// Records whether the link was open on entry, so that a link opened here is closed
			// again on every exit past the two empty-line checks.
			bool wasConnected = true;
			if(Technician.EditControl.Text.Trim() == "")
			{
				listForm.List.SelectedItem = Technician;
				return;
			}

			if(Tool.EditControl.Text.Trim() == "")
			{
				listForm.List.SelectedItem = Tool;
				return;
			}

			//Connect scanner if needed
			if(!Program.scannerServicesClient.IsConnected)
			{
				wasConnected = false;
				Program.scannerServicesClient.Connect(true);
			}

			// When CommunicationOK is already false, nothing is sent and the record goes straight
			// to the batch below.
			if(Global.CommunicationOK)
			{
				// A lone STX goes first and the data follows only after Parameters.SleepTime; if
				// the STX send fails, the record is batched.
				string msg = Utils.STX.ToString();
				if(Utils.SendRaw(ref listForm, msg) == true)
				{
					Thread.Sleep(Parameters.SleepTime);
					// Fields are the program name from ToolData, the technician, the action code
					// ("1" check-in, "2" check-out) and the tool.
					Global.CommunicationOK = Utils.SendData(ref listForm
                                        , new ToolData().Program
					                    , Technician.EditControl.Text
					                    , (CheckIn ? "1" : "2")
										, Tool.EditControl.Text);

					Response res = null;
					if(Global.CommunicationOK)
					{
						string errorMessage = "";
						// If res comes back null, nothing further happens: the lines keep their
						// text and the record is neither confirmed nor batched.
						Utils.WaitForRawData(ref listForm, out res);
						
						if(res != null)
						{
							Utils.AnalysisResult analysis = Utils.AnalyzeResponse(Utils.Function.TOOL, res, ref errorMessage);
							// An error reply clears CommunicationOK, which sends the record down
							// the batch path and leaves the flag false when the method returns.
							if(analysis == Utils.AnalysisResult.Error)
							{
								Global.CommunicationOK = false;
							}
							else
							{
								// The host's message (tool already out or in, unknown technician
								// or tool) gets the tool error beep and is shown.
								if(analysis == Utils.AnalysisResult.OKWithMessage)
								{
									Utils.Beep(Utils.BeepType.Message);
									Utils.MyMsgBox(listForm, Properties.Resources.strAttention, errorMessage);
								}
								else
								{
									Utils.Beep(Utils.BeepType.OK);
								}
								// After any non-error reply the lines are reset and Technician is
								// reselected, ready for the next pair.
								Tool.EditControl.Text = "";
								Tool.Text = Properties.Resources.strToolNumber + "\t";
								Technician.EditControl.Text = "";
								Technician.Text = Properties.Resources.strTechnician + "\t";
								listForm.List.SelectedItem = Technician;
							}
						}
					}
				}
				else
				{
					Global.CommunicationOK = false;
				}
			}

			//Save to batch
			if(Global.CommunicationOK == false)
			{
				// The saved-data notice appears only when the batch is missing or empty, so it
				// shows once per new batch rather than for each queued record.
				if(Global.batchItems == null || Global.batchItems.Count == 0)
				{
					Global.batchItems = new ArrayList();
					Utils.MyMsgBox(listForm, Properties.Resources.strMessage, Properties.Resources.strDataSaved);
				}
				ToolData data = new ToolData(listForm, Technician.EditControl.Text,
					Tool.EditControl.Text, (CheckIn ? "1" : "2"));
				Global.batchItems.Add(data);
				
				Tool.EditControl.Text = "";
				Tool.Text = Properties.Resources.strToolNumber + "\t";
				Technician.EditControl.Text = "";
				Technician.Text = Properties.Resources.strTechnician + "\t";
				listForm.List.SelectedItem = Technician;
				// A link opened here is closed after a batch save too.
				if(wasConnected == false)
				{
					Program.scannerServicesClient.Disconnect();
				}
				return;
			}

			if(wasConnected == false)
			{
				Program.scannerServicesClient.Disconnect();
			}


		}
	}

	/// <summary>
	/// Holds one tool transaction for the batch; the parameterless constructor is used here just to
	/// read Program.
	/// </summary>
	public class ToolData : Data
	{
		private ListForm _Form;
        private string _Technician;
		private string _Tool;
        private string _Checkin;

		public ListForm Form
		{
			get {return _Form;}
			set {_Form = value;}
		}

		public string Technician
		{
			get {return _Technician;}
			set {_Technician = value;}
		}

		/// <summary>
		/// Fixed program name, sent as the first data field and the same for every instance.
		/// </summary>
		public override string Program
		{
			get{return "TOOL";}
		}

		public string Tool
		{
			get {return _Tool;}
			set {_Tool = value;}
		}

		public string Checkin
		{
			get {return _Checkin;}
			set {_Checkin = value;}
		}

		public ToolData()
		{
		}

		public ToolData(ListForm Form, string Technician,
			string Tool, string Checkin)
		{
			this.Form = Form;
			this.Technician = Technician;
			this.Tool = Tool;
			this.Checkin = Checkin;
		}


	}
}
