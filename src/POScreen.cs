using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

namespace SIS {
    /// <summary>
    /// Screen used to receive a purchase order
    /// </summary>
    public class POScreen : ListScreen {

        // Local variables and controls
        private ScrollableListItems items;
        private ScrollableListItem PO;
        private ScrollableListItem Article;
        private ScrollableListItem Quantity;
        private LineTextBox textPO;
        private LineTextBox textArticle;
        private LineTextBox textQuantity;
        private UnsignedIntegerValidator quantityValidator;
        private string lastBarcode = "";
        private string clearBarcode = "";
        private Timer clearBarcodeTimer;
        private delegate void ReadLabelEventDelegate(object sender, ReadLabelEventArgs e);
        private ReadLabelEventDelegate readLabelEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listForm">The parent form for this screen.</param>
        public POScreen(ListForm listForm)
            : base(listForm) {

            // Create and name text boxes
            textPO = new LineTextBox();
            textPO.Name = "textPO";
            textArticle = new LineTextBox();
            textArticle.Name = "textArticle";
            textQuantity = new LineTextBox();
            textQuantity.Name = "textQuantity";
            quantityValidator = new UnsignedIntegerValidator(1, 9999999, Properties.Resources.strEnterValidQuantityError);

            // Create the items to put in the form's list
            items = new ScrollableListItems();
            // Each label ends in a tab so the edit box lands in the second column. The "barcode"
            // tag is what makes ExecuteListItem run ValidateAll for these rows.
            PO = new ScrollableListItem(Properties.Resources.strPurchaseOrder + "\t", null, null, "barcode");
            PO.EditControl = textPO;
            items.Add(PO);
            Article = new ScrollableListItem(Properties.Resources.strArticle + "\t", null, null, "barcode");
            Article.EditControl = textArticle;
            items.Add(Article);
            Quantity = new ScrollableListItem(Properties.Resources.strQuantity + "\t", null, null, "barcode");
            Quantity.EditControl = textQuantity;
            items.Add(Quantity);

            // Calculate the width of the first column
            Graphics g = listForm.CreateGraphics();
            int columnWidth1, columnWidth2;
            SizeF size = g.MeasureString(Properties.Resources.strPurchaseOrder + "\t", listForm.List.Font);
            columnWidth1 = (int)Math.Ceiling(size.Width);
            if (columnWidth1 < Math.Ceiling(g.MeasureString(Properties.Resources.strArticle + "\t", listForm.List.Font).Width))
                columnWidth1 = (int)Math.Ceiling(g.MeasureString(Properties.Resources.strArticle + "\t", listForm.List.Font).Width);
            if (columnWidth1 < Math.Ceiling(g.MeasureString(Properties.Resources.strQuantity + "\t", listForm.List.Font).Width))
                columnWidth1 = (int)Math.Ceiling(g.MeasureString(Properties.Resources.strQuantity + "\t", listForm.List.Font).Width);
            g.Dispose();
            columnWidth1 += Config.LineSpaceWidth * 2;
            columnWidth2 = 320 - columnWidth1 - (Config.LineSpaceWidth * 2);

            // Create a two-column list
            ScrollableListColumns cols = new ScrollableListColumns();
            cols.Add(new ScrollableListColumn(null, columnWidth1, StringAlignment.Near));
            cols.Add(new ScrollableListColumn(null, columnWidth2, StringAlignment.Near));
            items.Columns = cols;

            // Create the timer that clears the barcode data
            clearBarcodeTimer = new Timer();
            clearBarcodeTimer.Tick += new EventHandler(clearBarcodeTimer_Tick);

            // Create delegates
            readLabelEvent = new ReadLabelEventDelegate(this.ReadLabelEvent);
        }

        /// <summary>
        /// The title, host function and record of this screen; Receiving sends the same fields
        /// under its own.
        /// </summary>
        protected virtual String TitleText {
            get { return Properties.Resources.strPOScreenTitle; }
        }
        internal virtual Utils.Function Function {
            get { return Utils.Function.PO; }
        }
        protected virtual Data CreateData(String po, String article, String quantity) {
            return new POData(listForm, po, article, quantity);
        }

        /// <summary>
        /// Creates the screen
        /// </summary>
        public override void Show() {
            // Every field is reset on each show, so a new order starts empty with the cursor on
            // Article.
            Utils.ConnectScannerServices(true, true);
            PO.Text = Properties.Resources.strPurchaseOrder + "\t";
            textPO.Text = "";
            Quantity.Text = Properties.Resources.strQuantity + "\t";
            textQuantity.Text = "";
            Article.Text = Properties.Resources.strArticle + "\t";
            textArticle.Text = "";
            this.listForm.List.SelectedItem = Article;
            listForm.TitleText = TitleText;
            listForm.LeftSoftKeyText = Properties.Resources.strClose;
            listForm.RightSoftKeyText = "";
            listForm.List.Items = items;
            clearBarcodeTimer.Interval = 2;
            // This subscription is paired with the removal in LeftSoftKeyPressed. Showing the
            // screen again without closing it would make each scan run the handler twice. Removing
            // with a new delegate works because delegates compare by target and method.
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
                // Scans arrive on a scanner thread. The cached delegate re-enters this method on
                // the UI thread before any control is touched.
                listForm.List.Invoke(this.readLabelEvent, new object[] { sender, e });
                return;
            }

            // Set the barcode into the right text box
            if (this.listForm.List.SelectedItem == PO)
                textPO.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            else if (this.listForm.List.SelectedItem == Article)
                textArticle.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            else if (this.listForm.List.SelectedItem == Quantity)
                textQuantity.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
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
        /// Clears the barcode timer in order to simulate delayed barcode entry
        /// </summary>
        private void clearBarcodeTimer_Tick(object sender, EventArgs e) {
            // The timer is stopped first so each enabling produces a single tick.
            clearBarcodeTimer.Enabled = false;
            if (lastBarcode.Length > 0 && clearBarcode == lastBarcode) {
                Article.Text = "Article:";
                lastBarcode = "";
                Quantity.Text = "Quantity:";
            }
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
            if (PO.EditControl.Text.Trim() == "") {
                this.listForm.List.SelectedItem = PO;
                return;
            }
            if (Article.EditControl.Text.Trim() == "") {
                this.listForm.List.SelectedItem = Article;
                return;
            }
            if (Quantity.EditControl.Text.Trim() == "") {
                this.listForm.List.SelectedItem = Quantity;
                return;
            }

            // Make sure the quantity is an integer
            for (i = 0; i < Quantity.EditControl.Text.Length; i++) {
                if (!Char.IsNumber(Quantity.EditControl.Text, i)) {
                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidQuantityError);
                    return;
                }
            }
            // The quantity must also lie in the validator's range, so zero is refused.
            if (!quantityValidator.Validate(Quantity.EditControl.Text)) {
                Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidQuantityError);
                return;
            }

            // Start the scanner threads if they're not already running
            if (!Program.scannerServicesClient.IsConnected) {
                wasConnected = false;
                Program.scannerServicesClient.Connect(true);
            }

            // Transmit the data
            Response response;
            // After one failure Global.CommunicationOK stays false. Later lines then skip the host
            // and go straight to storage until the flag is set back to true.
            if (Global.CommunicationOK) {
                // Send the start sequence
                String s = Utils.STX.ToString();
                // Data goes out only after the start sequence was sent, with a pause of
                // Parameters.SleepTime in between. If the start sequence fails, the line is stored
                // below.
                if (Utils.SendRaw(ref listForm, s)) {
                    System.Threading.Thread.Sleep(Parameters.SleepTime);
                    // The fields are sent in a fixed order: program name ("PO" or "RECEIVING"),
                    // order, article, quantity.
                    Global.CommunicationOK = Utils.SendData(ref listForm, new string[] { CreateData(null, null, null).Program,
                        PO.EditControl.Text, Article.EditControl.Text, Quantity.EditControl.Text });
                }
                else {
                    Global.CommunicationOK = false;
                }
                if (Global.CommunicationOK) {
                    String result = "";
                    Utils.WaitForRawData(ref listForm, out response);
                    if (response != null) {
                        // A response judged as an error marks the link as failed, so the same line
                        // is stored by the block below.
                        if (Utils.AnalyzeResponse(Function, response, ref result) == Utils.AnalysisResult.Error) {
                            Global.CommunicationOK = false;
                        }
                        else {
                            // Beep
                            Utils.Beep(Utils.BeepType.OK);

                            // Clear the quantity, article and move to the beginning of the next question
                            Quantity.Text = Properties.Resources.strQuantity + "\t";
                            textQuantity.Text = "";
                            Article.Text = Properties.Resources.strArticle + "\t";
                            textArticle.Text = "";
                            // The order number is kept so several articles can be received against
                            // it in a row.
                            this.listForm.List.SelectedItem = Article;
                        }
                    }
                }
            }

            // Store the data if the communications failed and reset the validators
            if (!Global.CommunicationOK) {
                // The "data saved" message appears only when the first line is stored. A null or
                // empty list is replaced by a fresh one.
                if (Global.batchItems == null || Global.batchItems.Count == 0) {
                    Global.batchItems = new ArrayList();
                    Utils.MyMsgBox(this.listForm, Properties.Resources.strMessage, Properties.Resources.strDataSaved);
                }

                // Create a POData object and store it
                Data poData = CreateData(PO.EditControl.Text, Article.EditControl.Text, Quantity.EditControl.Text);
                Global.batchItems.Add(poData);

                // Advance the user to the next part of the screen
                Quantity.Text = Properties.Resources.strQuantity + "\t";
                textQuantity.Text = "1"; // instead of clearing all data, we set a default one, since technicians usually receive the parts one at a time.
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
