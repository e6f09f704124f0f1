/*
 * Screen that records an inventory adjustment: an article and a quantity, each scanned or typed,
 * and an add or remove direction toggled by the right soft key. Show connects the shared scanner
 * client, resets both rows and subscribes ReadLabelEvent. The left soft key disconnects the client
 * and unsubscribes the handler. A scan, or Enter on a tagged row, runs ValidateAll, which moves
 * the user from Article to Quantity. Once both are valid, it sends STX and then four lines to the
 * host and reads the reply. On any communication failure, or while Global.CommunicationOK is
 * already false, the entry is queued as AdjustInventoryData in Global.batchItems instead.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

using SIS.Properties;

namespace SIS
{
    /// <summary>
    /// MainForm builds each screen once and reuses it, so Show must reset every field. State such
    /// as Add carries over between visits.
    /// </summary>
    public class AdjustInventory : ListScreen
    {
        ScrollableListItems items;
        ScrollableListItem Article;
        ScrollableListItem Quantity;

        LineTextBox textArticle;
        LineTextBox textQuantity;

        UnsignedDecimalValidator quantityValidator;

        /// <summary>
        /// True sends direction code "1" and false sends "2". Show does not reset it, so the last
        /// choice stays across visits.
        /// </summary>
        bool Add = true;  // If false, then subtract instead.

        public AdjustInventory(ListForm listForm)
            : base(listForm)
        {
            // Initialize local data.

            this.textArticle = new LineTextBox();
            this.textArticle.Name = "textArticle";

            this.textQuantity = new LineTextBox();
            this.textQuantity.Name = "textQuantity";

            // Quantity goes through this validator before anything is sent. If Validate fails,
            // ValidateAll returns with nothing sent or queued.
            this.quantityValidator = new UnsignedDecimalValidator(9999999,
                Resources.strEnterValidQuantityError);

            this.items = new ScrollableListItems();

            // Each label ends in a tab, and the same label-plus-tab string is measured below to
            // size the first column.
            this.Article = new ScrollableListItem(Resources.strArticle + "\t", null, null, "barcode");
            this.Article.EditControl = this.textArticle;
            this.items.Add(this.Article);

            this.Quantity = new ScrollableListItem(Resources.strQuantity + "\t", null, null, "barcode");
            this.Quantity.EditControl = this.textQuantity;
            this.Quantity.Validator = this.quantityValidator;
            this.items.Add(this.Quantity);

            // The first column is as wide as the longer of the two labels, rounded up, plus two
            // line spaces. The second column gets what remains of 320 after two more line spaces.
            // Example: labels measuring 48.3 and 61.7 give 62. With a LineSpaceWidth of 4 that
            // becomes 70, and the second column is 320 - 70 - 8 = 242.
            Graphics g = listForm.CreateGraphics();
            int firstColumnWidth = (int)Math.Ceiling(g.MeasureString(Resources.strArticle + "\t", listForm.List.Font).Width);
            if (firstColumnWidth < (int)Math.Ceiling(g.MeasureString(Resources.strQuantity + "\t", listForm.List.Font).Width))
                firstColumnWidth = (int)Math.Ceiling(g.MeasureString(Resources.strQuantity + "\t",
                    listForm.List.Font).Width);
            // The Graphics from CreateGraphics is only needed for measuring, so it is disposed
            // right after.
            g.Dispose();

            firstColumnWidth += Config.LineSpaceWidth * 2;

            int secondColumnWidth = 320 - firstColumnWidth - Config.LineSpaceWidth * 2;

            ScrollableListColumns columns = new ScrollableListColumns();
            columns.Add(new ScrollableListColumn(null, firstColumnWidth, StringAlignment.Near));
            columns.Add(new ScrollableListColumn(null, secondColumnWidth, StringAlignment.Near));
            this.items.Columns = columns;

            this.clearBarcodeTimer = new Timer();
            this.clearBarcodeTimer.Tick += new EventHandler(this.clearBarcodeTimer_Tick);

            // Cached delegate for Invoke, so ReadLabelEvent can call itself again on the list's
            // thread when the scanner raises it from another thread.
            this.readLabelEvent = new ReadLabelEventDelegate(this.ReadLabelEvent);
        }

        public override void Show()
        {
            // Connect the scanner and start an asynchronous read operation.

            Utils.ConnectScannerServices(true, true);

            // Both rows are reset on every Show, so values left from an earlier visit are dropped.
            this.Quantity.Text = Resources.strQuantity + "\t";
            this.textQuantity.Text = "";

            this.Article.Text = Resources.strArticle + "\t";
            this.textArticle.Text = "";

            // Scans fill the selected row, so selecting Article here makes the first scan land in
            // the article.
            this.listForm.List.SelectedItem = this.Article;

            this.listForm.TitleText = Resources.strAdjustInventoryScreenTitle;

            this.listForm.LeftSoftKeyText = Resources.strClose;
            this.listForm.RightSoftKeyText = this.Add ? Resources.strAdd : Resources.strRemove;

            this.listForm.List.Items = this.items;

            clearBarcodeTimer.Interval = 2;

            // Attached on each Show and detached in LeftSoftKeyPressed with an equal delegate. C#
            // matches delegates by target and method, so each visit adds one handler and removes
            // one.
            Program.scannerServicesClient.ReadLabelEvent += new ScannerServicesClient.ReadLabelHandler(this.ReadLabelEvent);

            Program.scannerServicesClient.BeginReadLabel();
        }

        /// <summary>
        /// Closes the scanner connection and drops the scan handler, so later scans no longer reach
        /// this screen's rows.
        /// </summary>
        public override ListScreen LeftSoftKeyPressed()
        {
            Utils.DisconnectScannerServices();

            Program.scannerServicesClient.ReadLabelEvent -= new ScannerServicesClient.ReadLabelHandler(this.ReadLabelEvent);

            return null;
        }

        /// <summary>
        /// Flips the direction and relabels the key to match. The entry fields are left alone, so a
        /// half-filled adjustment keeps its values.
        /// </summary>
        public override ListScreen RightSoftKeyPressed()
        {
            Add = !Add;

            if (Add)
                this.listForm.RightSoftKeyText = Resources.strAdd;
            else
                this.listForm.RightSoftKeyText = Resources.strRemove;

            return this;
        }

        private delegate void ReadLabelEventDelegate(object sender, ReadLabelEventArgs e);

        private ReadLabelEventDelegate readLabelEvent;

        private void ReadLabelEvent(object sender, ReadLabelEventArgs e)
        {
            // When called from a thread other than the list's, the call is replayed on the list's
            // thread and this pass ends.
            if (this.listForm.List.InvokeRequired)
            {
                this.listForm.List.Invoke(this.readLabelEvent, new object[] { sender, e });
                return;
            }

            // A scan fills whichever row is selected. With no row selected, it is ignored, but the
            // next read is still armed.
            if (listForm.List.SelectedItem == Article)
            {
                // With Options.TrimSpaces set, leading and trailing spaces of the label are
                // removed before it is stored.
                this.textArticle.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            }
            else if (listForm.List.SelectedItem == Quantity)
            {
                this.textQuantity.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            }
            else
            {
                Program.scannerServicesClient.BeginReadLabel();
                return;
            }

            // Each accepted scan validates at once. Scanning the article moves the selection to
            // Quantity, and scanning the quantity may send the adjustment.
            ValidateAll();

            // The next read is armed only after ValidateAll returns, including after any host
            // exchange it made.
            Program.scannerServicesClient.BeginReadLabel();
        }

        /// <summary>
        /// Only items whose Tag is the string "barcode" trigger validation. Either way this screen
        /// is returned.
        /// </summary>
        public override ListScreen ExecuteListItem(ScrollableListItem item)
        {
            if (item != null && (string)item.Tag == "barcode")
            {
                ValidateAll();
            }

            return this;
        }

        System.Windows.Forms.Timer clearBarcodeTimer;

        private void clearBarcodeTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The checks run in a fixed order: empty article, empty quantity, invalid quantity, then
        /// the Article-row check. Pressing Enter on a filled Article row therefore only moves to
        /// Quantity. Emptiness is tested on trimmed text, but the text as entered is what gets sent
        /// or queued.
        /// </summary>
        private void ValidateAll()
        {
            // Becomes false only when this call had to connect the client itself.
            bool wasConnected = true;

            if (Article.EditControl.Text.Trim() == "")
            {
                listForm.List.SelectedItem = Article;
                return;
            }

            if (Quantity.EditControl.Text.Trim() == "")
            {
                listForm.List.SelectedItem = Quantity;
                return;
            }

            if (!quantityValidator.Validate(Quantity.EditControl.Text))
                return;

            // Reached with both fields valid. If Article is still selected, the user is taken to
            // Quantity instead of sending. For example, after a queued entry Quantity holds "1",
            // so scanning the next article moves to Quantity rather than sending at once.
            if (listForm.List.SelectedItem == Article)
            {
                listForm.List.SelectedItem = Quantity;
                return;
            }

            if (!Program.scannerServicesClient.IsConnected)
            {
                wasConnected = false;
                Program.scannerServicesClient.Connect(true);
            }

            // While CommunicationOK is false nothing is sent, and the entry goes straight to the
            // queue below.
            if (Global.CommunicationOK)
            {
                // wHostReq wants an STX before the rest of the data.
                string STX = Utils.STX.ToString();

                // Send STX char. The <CR><LF> is sent manually afterwards.
                if (Utils.SendRaw(ref listForm, STX))
                {
                    // The same Parameters.SleepTime gap that SendData leaves between lines also
                    // separates the STX from the first line.
                    System.Threading.Thread.Sleep(Parameters.SleepTime);

                    // Sends four lines: the program name, "1" for add or "2" for remove, the
                    // article and the quantity.
                    Global.CommunicationOK = Utils.SendData(ref listForm,
                        new AdjustInventoryData().Program, (Add ? "1" : "2"),
                        Article.EditControl.Text,
                        Quantity.EditControl.Text);
                }
                else
                {
                    Global.CommunicationOK = false;
                }

                if (Global.CommunicationOK)
                {
                    string message = "";
                    Response response;

                    // A failed read leaves response null and clears CommunicationOK, which leads
                    // to the queue path below.
                    Utils.WaitForRawData(ref listForm, out response);

                    if (response != null)
                    {
                        // For ADJINV, only a reply containing "#" counts as OK. Any other reply is
                        // an Error, and the entry is queued rather than dropped.
                        if (Utils.AnalyzeResponse(
                                Utils.Function.ADJINV,
                                response,
                                ref message) == Utils.AnalysisResult.Error)
                        {
                            Global.CommunicationOK = false;
                        }
                        else
                        {
                            // On success both rows are emptied and Article is selected for the
                            // next entry.
                            Utils.Beep(Utils.BeepType.OK);

                            Quantity.Text = Resources.strQuantity + "\t";
                            this.textQuantity.Text = "";

                            Article.Text = Resources.strArticle + "\t";
                            this.textArticle.Text = "";

                            listForm.List.SelectedItem = Article;
                        }
                    }
                }
            }

            // Also reached when the send worked but the reply was null or not accepted, so such an
            // adjustment is queued too.
            if (!Global.CommunicationOK)
            {
                // The saved-data message appears only when the queue is null or empty, that is,
                // for the first queued entry. An empty list is replaced by a new one.
                if (Global.batchItems == null || Global.batchItems.Count == 0)
                {
                    Global.batchItems = new System.Collections.ArrayList();
                    Utils.MyMsgBox(listForm, Resources.strMessage, Resources.strDataSaved);
                }

                // The queued record holds the form and the field texts as entered, with the same
                // direction code the live send would use.
                AdjustInventoryData data = new AdjustInventoryData(listForm,
                    (Add ? "1" : "2"),
                    Article.EditControl.Text,
                    Quantity.EditControl.Text);

                Global.batchItems.Add(data);

                Quantity.Text = Resources.strQuantity + "\t";
                // After queuing, Quantity is preset to "1", unlike the empty value left after a
                // successful send.
                this.textQuantity.Text = "1";

                Article.Text = Resources.strArticle + "\t";
                this.textArticle.Text = "";

                listForm.List.SelectedItem = Article;
                // A connection opened here is closed after queuing too.
                if (wasConnected == false)
                {
                    Program.scannerServicesClient.Disconnect();
                }
                return;
            }

            // Closes a connection this call opened, on the path where nothing was queued.
            if (wasConnected == false)
            {
                Program.scannerServicesClient.Disconnect();
            }
        }
    }

    #region Form data
    /// <summary>
    /// Queued adjustment record. It holds the direction ("1" add, "2" remove), the article and the
    /// quantity as strings.
    /// </summary>
    public class AdjustInventoryData : Data
    {
        Symbol.MT2000.UserInterface.ListForm form;
        string direction, article, quantity;

        public Symbol.MT2000.UserInterface.ListForm Form
        {
            get { return form; }
            set { form = value; }
        }

        /// <summary>
        /// Sent as the first line of a live adjustment. ValidateAll builds an empty instance just
        /// to read this value.
        /// </summary>
        public override string Program
        {
            get 
            {
                return "ADJINV";
            }
        }

        public string Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public string Article
        {
            get { return article; }
            set { article = value; }
        }

        public string Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }

        public AdjustInventoryData()
        {
        }

        public AdjustInventoryData(ListForm Form, string Direction, string Article, string Quantity)
        {
            this.Form = Form;
            this.Direction = Direction;
            this.Article = Article;
            this.Quantity = Quantity;
        }
    }
    #endregion
}
