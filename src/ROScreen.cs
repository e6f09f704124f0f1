using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

namespace SIS {
    /// <summary>
    /// Screen used to book parts on a repair order
    /// </summary>
    public class ROScreen : ListScreen {

        // Local variables and controls
        private ScrollableListItems items;
        private ScrollableListItem Technician;
        private ScrollableListItem RO;
        private ScrollableListItem Article;
        private ScrollableListItem Quantity;
        private LineTextBox textTechnician;
        private LineTextBox textRO;
        private LineTextBox textArticle;
        private LineTextBox textQuantity;
        private delegate void ReadLabelEventDelegate(object sender, ReadLabelEventArgs e);
        private ReadLabelEventDelegate readLabelEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listForm">The parent form for this screen.</param>
        public ROScreen(ListForm listForm)
            : base(listForm) {

            // Create and name text boxes
            textTechnician = new LineTextBox();
            textTechnician.Name = "textTechnician";
            textRO = new LineTextBox();
            textRO.Name = "textRO";
            textArticle = new LineTextBox();
            textArticle.Name = "textArticle";
            textQuantity = new LineTextBox();
            textQuantity.Name = "textQuantity";

            // Create the items to put in the form's list
            items = new ScrollableListItems();
            Technician = new ScrollableListItem(Properties.Resources.strTechnician + "\t", null, null, "barcode");
            Technician.EditControl = textTechnician;
            items.Add(Technician);
            RO = new ScrollableListItem(Properties.Resources.strRepairOrder + "\t", null, null, "barcode");
            RO.EditControl = textRO;
            items.Add(RO);
            Article = new ScrollableListItem(Properties.Resources.strArticle + "\t", null, null, "barcode");
            Article.EditControl = textArticle;
            items.Add(Article);
            Quantity = new ScrollableListItem(Properties.Resources.strQuantity + "\t", null, null, "barcode");
            Quantity.EditControl = textQuantity;
            items.Add(Quantity);

            // Calculate the width of the first column
            Graphics g = listForm.CreateGraphics();
            int columnWidth1 = 0, columnWidth2;
            foreach (String label in new String[] { Properties.Resources.strTechnician, Properties.Resources.strRepairOrder,
                Properties.Resources.strArticle, Properties.Resources.strQuantity }) {
                if (columnWidth1 < Math.Ceiling(g.MeasureString(label + "\t", listForm.List.Font).Width))
                    columnWidth1 = (int)Math.Ceiling(g.MeasureString(label + "\t", listForm.List.Font).Width);
            }
            g.Dispose();
            columnWidth1 += Config.LineSpaceWidth * 2;
            columnWidth2 = 320 - columnWidth1 - (Config.LineSpaceWidth * 2);

            // Create a two-column list
            ScrollableListColumns cols = new ScrollableListColumns();
            cols.Add(new ScrollableListColumn(null, columnWidth1, StringAlignment.Near));
            cols.Add(new ScrollableListColumn(null, columnWidth2, StringAlignment.Near));
            items.Columns = cols;

            // Create delegates
            readLabelEvent = new ReadLabelEventDelegate(this.ReadLabelEvent);
        }

        /// <summary>
        /// Creates the screen
        /// </summary>
        public override void Show() {
            // Every field is reset on each show, so a new order starts empty with the cursor on
            // Article.
            Utils.ConnectScannerServices(true, true);
            Technician.Text = Properties.Resources.strTechnician + "\t";
            textTechnician.Text = "";
            RO.Text = Properties.Resources.strRepairOrder + "\t";
            textRO.Text = "";
            Quantity.Text = Properties.Resources.strQuantity + "\t";
            textQuantity.Text = "";
            Article.Text = Properties.Resources.strArticle + "\t";
            textArticle.Text = "";
            this.listForm.List.SelectedItem = Article;
            listForm.TitleText = Properties.Resources.strROScreenTitle;
            listForm.LeftSoftKeyText = Properties.Resources.strClose;
            listForm.RightSoftKeyText = "";
            listForm.List.Items = items;
            Program.scannerServicesClient.ReadLabelEvent += new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
            Program.scannerServicesClient.BeginReadLabel();
        }

        /// <summary>
        /// Determines what to do when the left soft key was pressed
        /// </summary>
        /// <returns>null</returns>
        public override ListScreen LeftSoftKeyPressed() {
            Utils.DisconnectScannerServices();
            Program.scannerServicesClient.ReadLabelEvent -= new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
            return null;
        }

        /// <summary>
        /// Reads the label data
        /// </summary>
        private void ReadLabelEvent(object sender, ReadLabelEventArgs e) {
            // Handle cross-threading issues
            if (listForm.List.InvokeRequired) {
                listForm.List.Invoke(this.readLabelEvent, new object[] { sender, e });
                return;
            }

            // Set the barcode into the right text box
            String text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            if (this.listForm.List.SelectedItem == Technician)
                textTechnician.Text = text;
            else if (this.listForm.List.SelectedItem == RO)
                textRO.Text = text;
            else if (this.listForm.List.SelectedItem == Article)
                textArticle.Text = text;
            else if (this.listForm.List.SelectedItem == Quantity)
                textQuantity.Text = text;
            else {
                // No row takes the scan; it is dropped, but the next read is armed.
                Program.scannerServicesClient.BeginReadLabel();
                return;
            }
            ValidateAll();

            // Read again
            Program.scannerServicesClient.BeginReadLabel();
        }

        /// <summary>
        /// Determines what to do when a list item was selected; usually
        /// performing the associated action.
        /// </summary>
        /// <param name="item"></param>
        public override ListScreen ExecuteListItem(ScrollableListItem item) {
            if (item != null && (String)item.Tag == "barcode")
                ValidateAll();
            return this;
        }

        /// <summary>
        /// Validates all fields.
        /// </summary>
        private void ValidateAll() {
            bool wasConnected = true;
            int i;

            // Force user to complete everything
            if (this.listForm.List.SelectedItem == Article) {
                this.listForm.List.SelectedItem = Quantity;
                return;
            }
            foreach (ScrollableListItem item in new ScrollableListItem[] { Technician, RO, Article, Quantity }) {
                if (item.EditControl.Text.Trim() == "") {
                    this.listForm.List.SelectedItem = item;
                    return;
                }
            }

            // Make sure the quantity is an integer
            for (i = 0; i < Quantity.EditControl.Text.Length; i++) {
                if (!Char.IsNumber(Quantity.EditControl.Text, i)) {
                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidQuantityError);
                    return;
                }
            }

            // Start the scanner threads if they're not already running
            if (!Program.scannerServicesClient.IsConnected) {
                wasConnected = false;
                Program.scannerServicesClient.Connect(true);
            }

            // Transmit the data
            Response response;
            // After one failure Global.CommunicationOK stays false, and later lines go straight
            // to storage.
            if (Global.CommunicationOK) {
                // Send the start sequence, then the fields in a fixed order: program name ("RO"),
                // technician, repair order, article, quantity.
                if (Utils.SendRaw(ref listForm, Utils.STX.ToString())) {
                    System.Threading.Thread.Sleep(Parameters.SleepTime);
                    Global.CommunicationOK = Utils.SendData(ref listForm, new string[] { new ROData().Program,
                        Technician.EditControl.Text, RO.EditControl.Text, Article.EditControl.Text, Quantity.EditControl.Text });
                }
                else {
                    Global.CommunicationOK = false;
                }
                if (Global.CommunicationOK) {
                    String result = "";
                    Utils.WaitForRawData(ref listForm, out response);
                    if (response != null) {
                        if (Utils.AnalyzeResponse(Utils.Function.RO, response, ref result) == Utils.AnalysisResult.Error) {
                            Global.CommunicationOK = false;
                        }
                        else {
                            // Beep
                            Utils.Beep(Utils.BeepType.OK);

                            // Clear the quantity and article; the technician and the repair
                            // order are kept for the next part.
                            Quantity.Text = Properties.Resources.strQuantity + "\t";
                            textQuantity.Text = "";
                            Article.Text = Properties.Resources.strArticle + "\t";
                            textArticle.Text = "";
                            this.listForm.List.SelectedItem = Article;
                        }
                    }
                }
            }

            // Store the data if the communications failed
            if (!Global.CommunicationOK) {
                // The "data saved" message appears only when the first line is stored.
                if (Global.batchItems == null || Global.batchItems.Count == 0) {
                    Global.batchItems = new ArrayList();
                    Utils.MyMsgBox(this.listForm, Properties.Resources.strMessage, Properties.Resources.strDataSaved);
                }

                // Create an ROData object and store it
                ROData roData = new ROData(listForm, Technician.EditControl.Text, RO.EditControl.Text, Article.EditControl.Text, Quantity.EditControl.Text);
                Global.batchItems.Add(roData);

                // Advance the user to the next part of the screen
                Quantity.Text = Properties.Resources.strQuantity + "\t";
                textQuantity.Text = "1";
                Article.Text = Properties.Resources.strArticle + "\t";
                textArticle.Text = "";
                this.listForm.List.SelectedItem = Article;
                if (!wasConnected)
                    Program.scannerServicesClient.Disconnect();
                return;
            }

            // Disconnect the scanner services
            if (!wasConnected)
                Program.scannerServicesClient.Disconnect();
        }
    }
}
