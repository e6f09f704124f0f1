/*
 * Runs a two-field scanner entry screen for an article code and a quantity. Each scan fills the
 * edit box of the selected row, then ValidateAll moves the selection from article to quantity and,
 * once both are filled and the quantity passes its validator, sends STX followed by the program
 * tag, article and quantity, then waits for and analyzes the reply. If communication is off or any
 * step fails, the entry is appended to Global.batchItems instead. Show connects scanner services,
 * subscribes to label reads and starts the first read; LeftSoftKeyPressed undoes both, so the two
 * calls must come in pairs.
 */
using System;

using Symbol.MT2000.ScannerServices;
using Symbol.MT2000.UserInterface;
using System.Collections;

namespace SIS
{
    public class Inventory : Symbol.MT2000.UserInterface.ListScreen
    {
        private ScrollableListItems items;
        private ScrollableListItem Article;
        private ScrollableListItem Quantity;
        private LineTextBox textArticle;
        private LineTextBox textQuantity;
        private UnsignedDecimalValidator quantityValidator;
        private ReadLabelEventDelegate readLabelEvent;
        private System.Windows.Forms.Timer clearBarcodeTimer;
        private int count;
        private string lastBarcode = "";
        private string clearBarcode = "";

        public Inventory(Symbol.MT2000.UserInterface.ListForm listForm)
            : base(listForm)
        {
            textArticle = new Symbol.MT2000.UserInterface.LineTextBox();
            textArticle.Name = "textArticle";

            textQuantity = new Symbol.MT2000.UserInterface.LineTextBox();
            textQuantity.Name = "textQuantity";
            // Quantities are limited to unsigned decimals up to 9999999; the resource string is
            // the message for an invalid entry.
            quantityValidator = new UnsignedDecimalValidator(9999999, Properties.Resources.strEnterValidQuantityError);

            items = new Symbol.MT2000.UserInterface.ScrollableListItems();
            // The "barcode" tag marks rows that ExecuteListItem acts on; both rows carry it.
            Article = new ScrollableListItem(Properties.Resources.strArticle + "\t", null, null, "barcode");
            Article.EditControl = textArticle;
            items.Add(Article);
            Quantity = new ScrollableListItem(Properties.Resources.strQuantity + "\t", null, null, "barcode");
            Quantity.EditControl = textQuantity;
            Quantity.Validator = quantityValidator;
            items.Add(Quantity);

            // Get the minimum button column widths.
            System.Drawing.Graphics g = listForm.CreateGraphics();
            int labelWidth, dataWidth;

            labelWidth = (int)Math.Ceiling(g.MeasureString(Properties.Resources.strArticle + "\t", listForm.List.Font).Width);
            if (labelWidth <
                (int)Math.Ceiling(g.MeasureString(Properties.Resources.strQuantity + "\t", listForm.List.Font).Width))
                labelWidth = (int)Math.Ceiling(g.MeasureString(
                    Properties.Resources.strQuantity + "\t", listForm.List.Font).Width);
            g.Dispose();
            labelWidth += Symbol.MT2000.UserInterface.Config.LineSpaceWidth * 2;
            // The data column gets what remains of 320 after the label column and two more
            // LineSpaceWidth units; with labelWidth 90 and LineSpaceWidth L, dataWidth is 230 −
            // 2L.
            dataWidth = 320 - labelWidth - Symbol.MT2000.UserInterface.Config.LineSpaceWidth * 2;

            items.Columns = new Symbol.MT2000.UserInterface.ScrollableListColumns {
                new Symbol.MT2000.UserInterface.ScrollableListColumn(null, labelWidth, System.Drawing.StringAlignment.Near),
                new Symbol.MT2000.UserInterface.ScrollableListColumn(null, dataWidth, System.Drawing.StringAlignment.Near) };

            clearBarcodeTimer = new System.Windows.Forms.Timer();
            clearBarcodeTimer.Tick += new EventHandler(clearBarcodeTimer_Tick);
            // The delegate is cached so ReadLabelEvent can marshal itself onto the UI thread with
            // Invoke.
            readLabelEvent = new ReadLabelEventDelegate(ReadLabelEvent);
        }

        public override void Show()
        {
            Utils.ConnectScannerServices(true, true);
            // Every Show clears both fields and selects Article, so a reopened screen starts a
            // fresh entry.
            Quantity.Text = Properties.Resources.strQuantity + "\t";
            this.textQuantity.Text = "";
            Article.Text = Properties.Resources.strArticle + "\t";
            this.textArticle.Text = "";
            listForm.List.SelectedItem = Article;
            listForm.TitleText = Properties.Resources.strInventoryScreenTitle;
            listForm.LeftSoftKeyText = Properties.Resources.strClose;
            listForm.RightSoftKeyText = "";
            listForm.List.Items = items;
            // A handler is added on every Show and removed once per LeftSoftKeyPressed; unpaired
            // calls would leave extra handlers that process each scan more than once.
            Program.scannerServicesClient.ReadLabelEvent += new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
            Program.scannerServicesClient.BeginReadLabel();
        }

        public override ListScreen LeftSoftKeyPressed()
        {
            Utils.DisconnectScannerServices();
            // A new delegate instance removes the earlier one because delegates with the same
            // target and method compare equal.
            Program.scannerServicesClient.ReadLabelEvent -= new ScannerServicesClient.ReadLabelHandler(ReadLabelEvent);
            return null;
        }

        private void ReadLabelEvent(object sender, Symbol.MT2000.ScannerServices.ReadLabelEventArgs e)
        {
            count++;

            // Reads may arrive on a scanner thread; the handler re-invokes itself synchronously on
            // the list's UI thread and returns, so only the UI-thread call touches controls.
            if (listForm.List.InvokeRequired)
            {
                listForm.List.Invoke(readLabelEvent, sender, e);
                return;
            }

            if (listForm.List.SelectedItem == Article)
            {
                // Only the edit box receives the scan; the row label text stays unchanged.
                this.textArticle.Text = (Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text);
            }
            else if (listForm.List.SelectedItem == Quantity)
            {
                this.textQuantity.Text = (Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text);

            }
            else
            {
                // When neither row is selected, the scan is ignored, but the next read is started.
                Program.scannerServicesClient.BeginReadLabel();
                return;
            }

            // The next read is started only after ValidateAll returns, so a slow send or reply
            // wait delays scanning.
            ValidateAll();
            Program.scannerServicesClient.BeginReadLabel();
        }

        private void clearBarcodeTimer_Tick(object sender, EventArgs e)
        {
            // The timer acts as a one-shot: it disables itself, and labels are reset only when
            // clearBarcode still equals a non-empty lastBarcode.
            clearBarcodeTimer.Enabled = false;
            if (!String.IsNullOrEmpty(lastBarcode))
            {
                // if enough time has passed to be sure the user doesn't still have his
                // finger on the trigger, go ahead and clear the barcode text.
                if (clearBarcode == lastBarcode)
                {
                    this.Article.Text = "Article:";
                    lastBarcode = "";
                    this.Quantity.Text = "Quantity:";
                }
            }
        }

        public override ListScreen ExecuteListItem(ScrollableListItem item)
        {
            // For the row with a validator (Quantity), an empty row Text skips validation; every
            // path returns this, so the screen stays open.
            if (item != null && (string)item.Tag == "barcode")
            {
                if (item != null && item.Validator != null)
                    if (item.Text == "")
                        return this;
                ValidateAll();
            }
            return this;
        }

        /// <summary>
        /// Order of checks: empty article selects Article; empty quantity selects Quantity; an
        /// invalid quantity stops; with Article selected the selection moves to Quantity. Only
        /// otherwise is the entry sent. Example: a scanned article with quantity "5" already
        /// present only moves to Quantity; the next scan or execute there sends it.
        /// </summary>
        private void ValidateAll()
        {
            // Records whether this method opened the scanner connection, so it closes only a
            // connection it opened itself.
            Boolean wasConnected = true;

            if (Article.EditControl.Text.Trim() == "")
            {
                listForm.List.SelectedItem = Article;
                return;
            }
            else if (Quantity.EditControl.Text.Trim() == "")
            {
                listForm.List.SelectedItem = Quantity;
                return;
            }

            // validate the item
            if (!this.quantityValidator.Validate(Quantity.EditControl.Text))
                return;


            if (listForm.List.SelectedItem == Article)
            {
                listForm.List.SelectedItem = Quantity;
                return;
            }

            // If the scanner service was not connected, it is connected here and disconnected
            // before this method returns, on the batch path as well.
            if (!Program.scannerServicesClient.IsConnected)
            {
                wasConnected = false;
                Program.scannerServicesClient.Connect(true);
            }

            // Nothing in this screen sets CommunicationOK back to true once it is false, so later
            // entries go straight to the batch.
            if (Global.CommunicationOK)
            {
                String stx = Utils.STX.ToString();
                if (Utils.SendRaw(ref listForm, stx))
                {
                    // Waits SleepTime milliseconds (500 by default) between the STX and the data.
                    System.Threading.Thread.Sleep(Parameters.SleepTime);

                    Global.CommunicationOK = SIS.Utils.SendData(ref listForm, new InventoryData().Program,
                        Article.EditControl.Text, Quantity.EditControl.Text);
                }
                else
                {
                    Global.CommunicationOK = false;
                }

                if (Global.CommunicationOK)
                {
                    string errMess = "";
                    Response response;
                    Utils.WaitForRawData(ref listForm, out response);
                    // A null response leaves CommunicationOK true, so the entry is neither cleared
                    // nor batched and stays on screen.
                    if (response != null)
                    {
                        // An Error result clears the flag, which sends the same entry into the
                        // batch block below.
                        if (Utils.AnalyzeResponse(Utils.Function.INVENTORY, response, ref errMess) == Utils.AnalysisResult.Error)
                        {
                            Global.CommunicationOK = false;
                        }
                        else
                        {
                            Utils.Beep(Utils.BeepType.OK);
                            this.Quantity.Text = Properties.Resources.strQuantity + "\t";
                            this.textQuantity.Text = "";
                            this.Article.Text = Properties.Resources.strArticle + "\t";
                            this.textArticle.Text = "";
                            listForm.List.SelectedItem = Article;
                        }
                    }
                }
            }

            // save batchitem for export
            if (!Global.CommunicationOK)
            {
                // The message appears only when starting a batch; a null or empty list is replaced
                // by a new one.
                if (Global.batchItems == null || Global.batchItems.Count == 0)
                {
                    Global.batchItems = new ArrayList();
                    Utils.MyMsgBox(listForm, Properties.Resources.strMessage, Properties.Resources.strDataSaved);
                }
                InventoryData data = new InventoryData(listForm, Article.EditControl.Text, Quantity.EditControl.Text);
                Global.batchItems.Add(data);

                this.Quantity.Text = Properties.Resources.strQuantity + "\t";
                // After batching, quantity is prefilled with "1", whereas a successful send leaves
                // it empty.
                this.textQuantity.Text = "1";
                this.Article.Text = Properties.Resources.strArticle + "\t";
                this.textArticle.Text = "";
                listForm.List.SelectedItem = Article;

                // Disconnects here as well because this path returns before the final check.
                if (!wasConnected)
                    Program.scannerServicesClient.Disconnect();
                return;
            }

            if (!wasConnected)
                Program.scannerServicesClient.Disconnect();
        }

        #region Handlers for events
        private delegate void ReadLabelEventDelegate(object sender, Symbol.MT2000.ScannerServices.ReadLabelEventArgs e);

        #endregion
    }
}
