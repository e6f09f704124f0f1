/*
 * Screen that takes one article, scanned or typed, and sends it to the host as a
 * barcode-conversion request. Show connects the shared scanner client, clears the row and
 * subscribes ReadLabelEvent. The left soft key disconnects the client and unsubscribes the
 * handler. A scan into the Article row, or Enter on it, runs ValidateAll. ValidateAll sends STX
 * and then two lines, the program name and the article, and reads the reply. When a send or read
 * fails, the reply is rejected, or Global.CommunicationOK is already false, the article is queued
 * in Global.batchItems as BarcodeData.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;

using SIS.Properties;

namespace SIS
{
    public class Barcode : ListScreen
    {
        ScrollableListItems items;
        ScrollableListItem Article;

        LineTextBox textArticle;

        public Barcode(ListForm listForm)
            : base(listForm)
        {
            // Initialize local data.

            textArticle = new LineTextBox();
            textArticle.Name = "textArticle";

            items = new ScrollableListItems();

            Article = new ScrollableListItem(Resources.strArticle + "\t", null, null, "barcode");
            Article.EditControl = textArticle;
            items.Add(Article);

            // The first column fits the measured Article label, rounded up, plus two line spaces.
            // The second gets the rest of 320 minus two more line spaces. Example: a label
            // measuring 52.1 gives 53. With a LineSpaceWidth of 3 that is 59, leaving 320 - 59 - 6
            // = 255.
            Graphics g = listForm.CreateGraphics();
            int firstColumnWidth = (int)Math.Ceiling(g.MeasureString(Resources.strArticle + "\t", listForm.List.Font).Width);
            g.Dispose();

            firstColumnWidth += Config.LineSpaceWidth * 2;

            int secondColumnWidth = 320 - firstColumnWidth - Config.LineSpaceWidth * 2;

            ScrollableListColumns columns = new ScrollableListColumns();
            columns.Add(new ScrollableListColumn(null, firstColumnWidth, StringAlignment.Near));
            columns.Add(new ScrollableListColumn(null, secondColumnWidth, StringAlignment.Near));
            this.items.Columns = columns;

            // Cached delegate used by Invoke to replay ReadLabelEvent on the list's thread.
            this.readLabelEvent = new ReadLabelEventDelegate(this.ReadLabelEvent);
        }

        public override void Show()
        {
            // Connect the scanner and start an asynchronous read operation.
            Utils.ConnectScannerServices(true, true);

            // The row is cleared on every Show, because this screen object is reused across
            // visits.
            Article.Text = Resources.strArticle + "\t";
            textArticle.Text = "";

            listForm.TitleText = Resources.strBarcodeScreenTitle;

            listForm.LeftSoftKeyText = Resources.strClose;
            listForm.RightSoftKeyText = "";

            this.listForm.List.Items = items;

            // Paired with the removal in LeftSoftKeyPressed. The equal delegate there is matched
            // by target and method, so each visit adds and removes one handler.
            Program.scannerServicesClient.ReadLabelEvent += new ScannerServicesClient.ReadLabelHandler(this.ReadLabelEvent);

            Program.scannerServicesClient.BeginReadLabel();
        }

        public override ListScreen LeftSoftKeyPressed()
        {
            Utils.DisconnectScannerServices();
            Program.scannerServicesClient.ReadLabelEvent -= new ScannerServicesClient.ReadLabelHandler(this.ReadLabelEvent);

            return null;
        }

        private delegate void ReadLabelEventDelegate(object sender, ReadLabelEventArgs e);

        private ReadLabelEventDelegate readLabelEvent;

        private void ReadLabelEvent(object sender, ReadLabelEventArgs e)
        {
            // When called from a thread other than the list's, the call is replayed there and this
            // pass ends.
            if (this.listForm.List.InvokeRequired)
            {
                this.listForm.List.Invoke(this.readLabelEvent, new object[] { sender, e });
                return;
            }

            // A scan is taken only while the Article row is selected. Otherwise it is dropped, but
            // the next read is still armed.
            if (listForm.List.SelectedItem == Article)
            {
                textArticle.Text = Options.TrimSpaces ? e.LabelData.Text.Trim() : e.LabelData.Text;
            }
            else
            {
                Program.scannerServicesClient.BeginReadLabel();
                return;
            }

            // A scan validates at once, so any non-blank scan is sent or queued without pressing
            // Enter.
            ValidateAll();

            Program.scannerServicesClient.BeginReadLabel();
        }

        /// <summary>
        /// Only items whose Tag is the string "barcode" trigger validation. This screen is returned
        /// either way.
        /// </summary>
        public override ListScreen ExecuteListItem(ScrollableListItem item)
        {
            if (item != null && (string)item.Tag == "barcode")
            {
                ValidateAll();
            }

            return this;
        }

        /// <summary>
        /// Only a blank trimmed article stops it early. There is no step that moves the selection
        /// before sending, unlike AdjustInventory's move to Quantity.
        /// </summary>
        private void ValidateAll()
        {
            // Becomes false only when this call connected the client itself. That connection is
            // closed before returning on both paths.
            bool wasConnected = true;

            if (Article.EditControl.Text.Trim() == "")
            {
                listForm.List.SelectedItem = Article;
                return;
            }

            if (!Program.scannerServicesClient.IsConnected)
            {
                wasConnected = false;
                Program.scannerServicesClient.Connect(true);
            }

            // While CommunicationOK is false, nothing is sent and the article goes straight to the
            // queue.
            if (Global.CommunicationOK)
            {
                // wHostReq wants an STX before the rest of the data.
                string STX = Utils.STX.ToString();

                // Send STX char. The <CR><LF> is sent manually afterwards. A failure clears
                // CommunicationOK, so the article is queued below.
                if (Utils.SendRaw(ref listForm, STX))
                {
                    System.Threading.Thread.Sleep(Parameters.SleepTime);

                    // Sends "BARCODECONVERSION" and then the article, each ending in CR LF, with
                    // one sleep between them.
                    Global.CommunicationOK = Utils.SendData(ref listForm,
                            new BarcodeData().Program,
                            Article.EditControl.Text);
                }

                if (Global.CommunicationOK)
                {
                    string message = "";
                    Response response;

                    // A failed read sets response to null and clears CommunicationOK, so the
                    // article is queued below.
                    Utils.WaitForRawData(ref listForm, out response);

                    if (response != null)
                    {
                        // With BARCODE, AnalyzeResponse returns OK only for a reply containing
                        // "#". Anything else is an Error, which leads to the queue below.
                        if (Utils.AnalyzeResponse(
                                Utils.Function.BARCODE,
                                response,
                                ref message) == Utils.AnalysisResult.Error)
                        {
                            Global.CommunicationOK = false;
                        }
                        else
                        {
                            // On success the row is emptied and Article stays selected for the
                            // next scan.
                            Utils.Beep(Utils.BeepType.OK);

                            Article.Text = Resources.strArticle + "\t";
                            this.textArticle.Text = "";

                            listForm.List.SelectedItem = Article;
                        }
                    }
                }
            }

            if (!Global.CommunicationOK)
            {
                // The saved-data message is shown only when the queue is null or empty, so only
                // the first queued article triggers it.
                if (Global.batchItems == null || Global.batchItems.Count == 0)
                {
                    Global.batchItems = new System.Collections.ArrayList();
                    Utils.MyMsgBox(listForm, Resources.strMessage, Resources.strDataSaved);
                }

                // The queued record holds the form and the article text as entered, untrimmed.
                BarcodeData data = new BarcodeData(listForm,
                    Article.EditControl.Text);

                Global.batchItems.Add(data);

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

            if (wasConnected == false)
            {
                Program.scannerServicesClient.Disconnect();
            }
        }
    }

    #region Form data
    public class BarcodeData : Data
    {
        Symbol.MT2000.UserInterface.ListForm form;
        string article;

        public Symbol.MT2000.UserInterface.ListForm Form
        {
            get { return form; }
            set { form = value; }
        }

        public override string Program
        {
            get 
            {
                // Sent as the first line of a live request. ValidateAll builds an empty instance
                // just to read it.
                return "BARCODECONVERSION";
            }
        }

        public string Article
        {
            get { return article; }
            set { article = value; }
        }

        public BarcodeData()
        {
        }

        public BarcodeData(ListForm Form, string Article)
        {
            this.Form = Form;
            this.Article = Article;
        }
    }
    #endregion
}
