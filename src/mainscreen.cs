/*
 * Holds the application's persisted settings and its main menu screen. Options and BeepOptions are
 * static classes whose setters raise a shared Changed flag only when the new value differs from
 * the current one. Save writes the values as XML to a ".new" file, copies it over the real file
 * and clears Changed, while Load reads the file back into the fields and returns false when the
 * root element is missing or any step throws. Options.Load also pushes the loaded beep volume to
 * the scanner services client and sets the resource culture. MainScreen loads Parameters and
 * BeepOptions when it is constructed, builds the list of work screens and a soft-key popup menu,
 * and routes a chosen entry to the screen registered under its tag. Its menu also runs a
 * communication test and sends the stored batch items one at a time, removing each only after its
 * response is accepted.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using Symbol.MT2000.ScannerServices;
using Symbol.MT2000.UserInterface;
using Symbol.MT2000.Utils;

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace SIS
{
    /// <summary>
    /// Static settings store; every setter compares with the current value first, so assigning an
    /// equal value leaves Changed untouched.
    /// </summary>
    public static class Options
    {
        public static string RootPath = Global.AppDataPath;
        /// <summary>
        /// Relative path "Application\SIS\sisoptions.xml", resolved against the current directory;
        /// Save creates its folder when needed and Load checks for the file through its full path.
        /// </summary>
        private static string OptionsFileName = Path.Combine(@"Application\SIS", "sisoptions.xml");
        /// <summary>
        /// Culture names read from the "languages" elements; Save writes one "languages" element
        /// per entry in list order, and Load appends what it reads.
        /// </summary>
        public static ArrayList Languages = new ArrayList();

		/// <summary>
		/// Default culture name "en", which Load uses for the resource culture when no options file
		/// exists.
		/// </summary>
		private static string language = "en";
        public static string Language
        {
            get { return language; }
            set
            {
                if (value != language)
                {
                    language = value;
                    changed = true;
                }
            }
        }

        private static bool trimSpaces = true;
        public static bool TrimSpaces
        {
            get
            {
                return trimSpaces;
            }
            set
            {
                if (value != trimSpaces)
                {
                    trimSpaces = value;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Kept in the file as the enum's integer value and sent to the scanner as a byte by Load.
        /// </summary>
        private static BeeperVolumes beepVolume = BeeperVolumes.LOW;
        public static BeeperVolumes BeepVolume
        {
            set
            {
                if (value != beepVolume)
                {
                    beepVolume = value;
                    changed = true;
                }
            }
            get
            {
                return beepVolume;
            }
        }

        /// <summary>
        /// Shared dirty flag for all three setters; only a successful Save clears it, and Load
        /// never sets it because it assigns the backing fields directly.
        /// </summary>
        private static bool changed = false;
        public static bool Changed { get { return changed; } }

        /// <summary>
        /// Returns true only when directory creation, writing, copying and deleting all succeed;
        /// any exception is swallowed and yields false, and Changed stays as it was.
        /// </summary>
        public static bool Save()
        {
            #region Save
            XmlTextWriter writer = null; // discard compiler warning
            try {
                // make sure that the target directory exists
                string sOptionsDir = Path.GetDirectoryName(OptionsFileName);
                if (!Directory.Exists(sOptionsDir)) Directory.CreateDirectory(sOptionsDir);
                // The new file is written beside the old one, which it replaces only once it is
                // complete, so a failed write keeps the saved settings.
                string sNewFileName = OptionsFileName + ".new";
                // Write new file
                writer = new XmlTextWriter(sNewFileName, System.Text.Encoding.UTF8);
                // Set the formatting which makes it easier to read in a simple text editor.
                // Specify the tab character. Note that changing the default setting for indents, 
                // does not work on the device.
                writer.Formatting = Formatting.Indented;
                // One tab per nesting level, so each element sits on its own line.
                writer.IndentChar = '\t';
                writer.Indentation = 1;
                // Write the XML file header
                writer.WriteStartDocument();
                // Layout: an "options" root holding language, trim_spaces and beep_volume, then
                // one "languages" wrapper per entry with a "culturename" child; Load reads exactly
                // these names.
                writer.WriteStartElement("options");
                Xml.WriteElement(writer, "language", language);
                // bool.ToString gives "True" or "False", both of which Convert.ToBoolean in Load
                // accepts.
                Xml.WriteElement(writer, "trim_spaces", trimSpaces.ToString());
                // Written as the underlying integer, so a volume whose value is 2 is stored as "2"
                // and cast back by Load.
                Xml.WriteElement(writer, "beep_volume", ((int)beepVolume).ToString());
                foreach (string lang in Languages)
                {
                    writer.WriteStartElement("languages");
                    Xml.WriteElement(writer, "culturename", lang);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                // Closed and nulled before the copy so the .new file is no longer held open and
                // the finally block does not close it a second time.
                writer.Close();
                writer = null;
                // Replace the old file; the full path, since Mono's File.Delete misses a relative
                // path written with backslashes.
                File.Copy(sNewFileName, OptionsFileName, true);
                File.Delete(Path.GetFullPath(sNewFileName));
                // Cleared only after the old file has been replaced; an exception in any earlier
                // step leaves it true.
                changed = false;
                return true;
            }
            catch {
                return false;
            }
            finally {
                // A writer is still set here only when an exception interrupted the writing, so
                // the partly written .new file is released.
                if (writer != null) writer.Close();
            }
            #endregion
        }

        /// <summary>
        /// Reads the options file into the static fields, sets the resource culture and applies the
        /// beep volume to the scanner. Returns true for a missing file, where the defaults are
        /// kept, or for a full read, and false when the root element is missing or any step throws.
        /// </summary>
        public static bool Load()
        {
            #region Load
            XmlDocument xml;
            XmlTextReader reader = null;

            try
            {
                // With no file, the built-in defaults stay in place and the resource culture is
                // set from the default language.
                // The full path, since Mono's File.Exists misses a relative path written with
                // backslashes.
                if (!File.Exists(Path.GetFullPath(OptionsFileName)))
                {
                    Properties.Resources.Culture = new CultureInfo(language);
                    return true; // Defaults
                }

                // read the XML file
                reader = new XmlTextReader(OptionsFileName);
                // With no resolver, external entities or DTDs referenced by the file are not
                // fetched while loading.
                reader.XmlResolver = null;

                xml = new XmlDocument();
                xml.Load(reader);

                XmlNode node = xml.SelectSingleNode("options");
                // A file without an "options" root returns false before any field is changed.
                if (node == null) return false;

                // The fallback passed here is the device's current culture name, not the "en"
                // field default.
                language = Xml.ReadElement(node, "language", CultureInfo.CurrentCulture.Name);
                // The culture is replaced only when none is set yet or its name differs from the
                // current culture; e.g. with current culture "de-DE" and Culture already "de-DE",
                // a saved language "en" leaves Culture as "de-DE".
                if ((Properties.Resources.Culture == null) || (Properties.Resources.Culture.Name != CultureInfo.CurrentCulture.Name)) {
                    Properties.Resources.Culture = new CultureInfo(language);
                }
                // Text other than "True" or "False" (any case) makes Convert.ToBoolean throw,
                // which ends in the catch block with false; language, already assigned above,
                // keeps its new value.
                trimSpaces = Convert.ToBoolean(Xml.ReadElement(node, "trim_spaces", "true"));
                // The integer is cast to BeeperVolumes without a range check; "1" is the fallback
                // passed for a missing element.
                beepVolume = (BeeperVolumes)Convert.ToInt32(
                                 Xml.ReadElement(node, "beep_volume", "1"));

                // Set beep volume automatically
                bool bConnectedHere = true;
                // Connects only when the client is not already connected, and bConnectedHere
                // ensures that only a connection opened here is closed again, leaving an existing
                // connection open.
                if (Program.scannerServicesClient.IsConnected) bConnectedHere = false;
                else Program.scannerServicesClient.Connect(true);
                // A result other than success shows an error box, but Load carries on and can
                // still return true.
                RESULTCODE result = Program.scannerServicesClient.SetAttributeByte(
                                        (ushort)ScannerServicesAttributes.BEEP_VOLUME, (byte)beepVolume);
                if(result != RESULTCODE.SS_SUCCESS) 
                    Utils.MyMsgBox(null, Properties.Resources.strError, Properties.Resources.strErrorUnableToSetVolume);
                if (bConnectedHere) Program.scannerServicesClient.Disconnect();

                // Every "languages" element anywhere in the document is read; entries with an
                // empty culturename are skipped.
                XmlNodeList nodes = xml.SelectNodes("descendant::languages");
                foreach(XmlNode n in nodes)
                {
                    string sLang = Xml.ReadElement(n, "culturename", "");
                    // Appends without clearing, so each Load call adds its entries to whatever
                    // Languages already holds.
                    if (sLang.Length > 0) Languages.Add(sLang);
                }
                return true;
            }
            catch {
                // Defaults are applied only when no resource culture has been set yet; language
                // becomes Languages[0], which is the current culture name added here only if the
                // list was empty before.
                if (Properties.Resources.Culture == null)
                {
                    // Defaults
                    Languages.Add(CultureInfo.CurrentCulture.Name);
                    language = (string)Languages[0];
                    Properties.Resources.Culture = new CultureInfo(language);
                }
                return false;
            }
            finally {
                // Runs on every path, including the early returns inside the try block.
                if (reader != null) reader.Close();
            }
            #endregion
        }
    } // Class Options

    /// <summary>
    /// Static store of five UIF_COMMAND beep settings, using the same compare-then-flag setters and
    /// the same file scheme as Options.
    /// </summary>
    public static class BeepOptions
    {
        public static string RootPath = Global.AppDataPath;
        /// <summary>
        /// Absolute file under RootPath, unlike the relative path used by Options.
        /// </summary>
        private static string OptionsFileName = Path.Combine(RootPath, "sisbeepoptions.xml");

        private static UIF_COMMAND okbeep = UIF_COMMAND.BEEP_ON_ENTER;
        public static UIF_COMMAND OKBeep
        {
            get { return okbeep; }
            set
            {
                if (value != okbeep)
                {
                    okbeep = value;
                    changed = true;
                }
            }
        }

        private static UIF_COMMAND errorbeep = UIF_COMMAND.BEEP_BAD_TONE;
        public static UIF_COMMAND ErrorBeep
        {
            get { return errorbeep; }
            set
            {
                if (value != errorbeep)
                {
                    errorbeep = value;
                    changed = true;
                }
            }
        }

        private static UIF_COMMAND toolerrorbeep = UIF_COMMAND.BEEP_ERROR;
        public static UIF_COMMAND ToolErrorBeep
        {
            get { return toolerrorbeep; }
            set
            {
                if (value != toolerrorbeep)
                {
                    toolerrorbeep = value;
                    changed = true;
                }
            }
        }

        private static UIF_COMMAND fastwarble = UIF_COMMAND.BEEP_FAST_WARBLE;
        public static UIF_COMMAND FastWarble
        {
            get { return fastwarble; }
            set
            {
                if (value != fastwarble)
                {
                    fastwarble = value;
                    changed = true;
                }
            }
        }

        private static UIF_COMMAND slowwarble = UIF_COMMAND.BEEP_SLOW_WARBLE;
        public static UIF_COMMAND SlowWarble
        {
            get { return slowwarble; }
            set
            {
                if (value != slowwarble)
                {
                    slowwarble = value;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Set by any of the five setters when a value actually changes; cleared only by a
        /// successful Save.
        /// </summary>
        private static bool changed = false;
        public static bool Changed { get { return changed; } }

        /// <summary>
        /// Same scheme as Options.Save: write a new file, replace the old one with it, and clear
        /// Changed only on success.
        /// </summary>
        public static bool Save()
        {
            #region Save
            // Only okbeep, errorbeep and toolerrorbeep are written below; FastWarble and
            // SlowWarble are not stored and start at their field defaults on every run.
            XmlTextWriter writer = null; // discard compiler warning
            try
            {
                // make sure that the target directory exists
                string sOptionsDir = Path.GetDirectoryName(OptionsFileName);
                if (!Directory.Exists(sOptionsDir)) Directory.CreateDirectory(sOptionsDir);
                string sNewFileName = OptionsFileName + ".new";
                // Write new file
                writer = new XmlTextWriter(sNewFileName, System.Text.Encoding.UTF8);
                // Set the formatting which makes it easier to read in a simple text editor.
                // Specify the tab character. Note that changing the default setting for indents, 
                // does not work on the device.
                writer.Formatting = Formatting.Indented;
                writer.IndentChar = '\t';
                writer.Indentation = 1;
                // Write the XML file header
                writer.WriteStartDocument();

                // Write the root element
                writer.WriteStartElement("beepoptions");

                // Each command is written as its integer value; Load reads it back through a byte
                // cast, so only the low byte survives a round trip.
                Xml.WriteElement(writer, "okbeep", Convert.ToInt32(okbeep).ToString());
                Xml.WriteElement(writer, "errorbeep", Convert.ToInt32(errorbeep).ToString());
                Xml.WriteElement(writer, "toolerrorbeep", Convert.ToInt32(toolerrorbeep).ToString());

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
                writer = null;
                File.Copy(sNewFileName, OptionsFileName, true);
                File.Delete(sNewFileName);
				changed = false;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null) writer.Close();
            }
            #endregion
        }

        /// <summary>
        /// Unlike Options.Load there is no existence check: a missing file throws inside the try
        /// and returns false, and the field defaults stay in place.
        /// </summary>
        public static bool Load()
        {
            #region Load
            XmlDocument xml;
            XmlTextReader reader = null; // discard compiler warning
			
            try
            {
                // read the XML file
                reader = new XmlTextReader(OptionsFileName);
                reader.XmlResolver = null;

                xml = new XmlDocument();
                xml.Load(reader);

                XmlNode node = xml.SelectSingleNode("beepoptions");
                // A file without a "beepoptions" root returns false with no field changed.
                if (node == null) return false;
				
				// The integer is narrowed to a byte before the enum cast; in the default unchecked
				// context "257" becomes 1, and non-numeric text throws and returns false. "0", "1"
				// and "2" are the fallbacks passed for missing elements.
				okbeep = (UIF_COMMAND)(byte)Convert.ToInt32(Xml.ReadElement(node, "okbeep", "0"));
                errorbeep = (UIF_COMMAND)(byte)Convert.ToInt32(Xml.ReadElement(node, "errorbeep", "1"));
                toolerrorbeep = (UIF_COMMAND)(byte)Convert.ToInt32(Xml.ReadElement(node, "toolerrorbeep", "2"));
				
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            #endregion
        }
    } // class BeepOptions

    #region MainScreen
    /// <summary>
    /// Main menu screen: a list of the seven work screens plus a soft-key popup menu for settings,
    /// updates, a communication test and batch transmission.
    /// </summary>
    public class MainScreen : ListScreen
    {
        /// <summary>
        /// Rebuilt by every RefreshScreen, so the transmit entry reflects the batch size at the
        /// last refresh.
        /// </summary>
        private MenuDataList menu;
        /// <summary>
        /// Backing list whose Items collection is handed to the form in Show.
        /// </summary>
        private ScrollableList list = new ScrollableList();
        /// <summary>
        /// Reused while adding each entry in RefreshScreen.
        /// </summary>
        private ScrollableListItem listItem;

        #region Constructor
        /// <summary>
        /// Loads Parameters and BeepOptions once, when the screen object is created; Options is not
        /// loaded here.
        /// </summary>
        public MainScreen(ListForm listForm)
            : base(listForm)
        {
            Parameters.Load();
            BeepOptions.Load();
        }
        #endregion

        public override void Show()
        {
            // Passing true builds a fresh list, so entries are not duplicated when the screen is
            // shown again.
            RefreshScreen(true);
            // Assign done -- repeated here in case user returns to Main; otherwise, bad things happen
            listForm.List.Items = list.Items;
        }

        public override void Done()
        {
        }

        /// <summary>
        /// Looks the chosen item's Tag up in the form's Screens table, so the tags set in
        /// RefreshScreen must match keys registered there. An unknown tag shows an error naming it
        /// and returns this, so the main screen stays active.
        /// </summary>
        public override ListScreen ExecuteListItem(ScrollableListItem item)
        {
            if ((item != null) && listForm.Screens.ContainsKey(item.Tag.ToString()))
            {
                return (listForm.Screens[(string)item.Tag]);
            }
            Utils.MyMsgBox(listForm, Properties.Resources.strError, string.Format(Properties.Resources.strErrorScreenNotFound, item.Tag));
            return this;
        }

        public override ListScreen LeftSoftKeyPressed()
        {
            // Opens the popup with its first entry selected; the left soft key is highlighted only
            // while the menu is open.
            menu.SelectedItemIndex = 0;
            listForm.HighlightLeftSoftKey = true;
            MenuDataItem selectedMenu = PopupMenu.Show(listForm, menu, new Point(15, 215), LocationCorner.Bottom_Left);
            listForm.HighlightLeftSoftKey = false;
            // With a null result nothing runs and the method returns this.
            if (selectedMenu != null)
            {
				// A single STX character, sent as a raw no-data packet before each real record.
				string sNoDataPackage = Utils.STX.ToString();
                bool sendOK = false;
                Response res = null;
                string info = "";

                // Commands come from the MenuDataItems built in RefreshScreen; update,
                // transmissiontest and transmit are handled here, and every other command is a key
                // into listForm.Screens.
                switch (selectedMenu.Command)
                {
                    case "update":
                        frmUpdate frmDownload = new frmUpdate();
                        frmDownload.ShowDialog();
                        return this;
                    case "transmissiontest":
						
                        // When the client cannot connect, an error is shown and null is returned
                        // instead of this.
                        if (!Program.scannerServicesClient.Connect(true))
                        {
                            Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCantStartScannerServices);
                            return null;
                        }

                        // The raw STX packet goes first; if it fails, the method beeps, reports
                        // the error, disconnects and stays on this screen.
                        if (!Utils.SendRaw(ref listForm, sNoDataPackage, false))
                        {
                            listForm.ShowSpinner = false;
                            Utils.Beep(Utils.BeepType.Error);
                            Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                            Program.scannerServicesClient.Disconnect();
                            return this;
                        }
						
                        // Read RO data
                        // Program+"\t"+sUser+"\t"+sRO+"\t"+sArticle+"\t"+sQty
                        Thread.Sleep(Parameters.SleepTime);
                        // Sends a fixed test record RO, 999, TEST_RO, TEST_ART, 1 in the field
                        // order noted above.
                        sendOK = Utils.SendData(ref listForm, false, false,
                                                      "RO", "999", "TEST_RO", "TEST_ART", "1");
                        if (sendOK)
                            Utils.WaitForRawData(ref listForm, out res, false);
                        // Because && binds tighter than ||, this fails when the send failed, no
                        // response arrived, or the response analyses as Error; e.g. a sent record
                        // with a null response fails without AnalyzeResponse being called.
                        if (!sendOK || res == null || res != null &&
                            Utils.AnalyzeResponse(Utils.Function.RO, res, ref info) == Utils.AnalysisResult.Error)
                        {
                            Global.CommunicationOK = false;
                            listForm.ShowSpinner = false;
                            Utils.Beep(Utils.BeepType.Error);
                            Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                            Program.scannerServicesClient.Disconnect();
                            return this;
                        }

                        // Success only confirms that the test record was accepted;
                        // Global.CommunicationOK is not set to true on this path.
                        Utils.MyMsgBox(listForm, Properties.Resources.strMessage, Properties.Resources.strVerifyTestDataReceived);
						Program.scannerServicesClient.Disconnect();
                        break;
                    case "transmit":
                        // A missing or empty batch shows a message and stays on the screen without
                        // connecting.
                        if ((Global.batchItems == null) || (Global.batchItems.Count == 0))
                        {
                            Utils.MyMsgBox(listForm, Properties.Resources.strNoData, Properties.Resources.strNothingToTransmit);
                            break;
                        }
                        
                        if (!Program.scannerServicesClient.Connect(true))
                        {
                            Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCantStartScannerServices);
                            return null;
                        }

                        // The spinner stays on for the whole batch and is turned off on every exit
                        // path below.
                        listForm.ShowSpinner = true;

                        // Items are sent strictly from the head of the list; each pass sends the
                        // STX packet, then the item's record, then waits for the response and
                        // checks it.
                        while (Global.batchItems.Count != 0)
                        {
                            Object obj = Global.batchItems[0];

                            // Send a "No data" packet
                            if (!Utils.SendRaw(ref listForm, sNoDataPackage, false))
                            {
                                listForm.ShowSpinner = false;
                                Utils.Beep(Utils.BeepType.Error);
                                Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                Program.scannerServicesClient.Disconnect();
                                return this;
                            }

                            // Send the real data
                            // Give the virtual wedge some time to process preceding NoData package
                            Thread.Sleep(Parameters.SleepTime);
                            Data data = (Data)obj;
                            // The item's type is found by comparing its Program with the Program
                            // of a new instance of each data class, and the object is then cast to
                            // that class. An item matching no branch sends only the STX packet and
                            // is still beeped and removed below.
                            if (data.Program == new ROData().Program)
                            {
                                ROData ro = (ROData)obj;
                                // The record is sent through the form stored with the item, while
                                // the response is awaited on the main list form.
                                ListForm lform = ro.Form;
                                // Program+"\t"+sUser+"\t"+sRO+"\t"+sArticle+"\t"+sQty
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              ro.Program, ro.Technician, ro.RO, ro.Article, ro.Quantity);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                // Same failure test as in the communication test: no send, no
                                // response, or an Error analysis stops the whole batch.
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.RO, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new POData().Program)
                            {
                                POData po = (POData)obj;
                                ListForm lform = po.Form;
                                // Program+"\t"+sPO+"\t"+sArticle+"\t"+sQty
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              po.Program, po.PO, po.Article, po.Quantity);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.PO, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new InventoryData().Program)
                            {
                                InventoryData inventory = (InventoryData)obj;
                                ListForm lform = inventory.Form;
                                // Program+"\t"+sArticle+"\t"+sQty;
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              inventory.Program, inventory.Article, inventory.Quantity);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.INVENTORY, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new ReceivingData().Program)
                            {
                                ReceivingData receiving = (ReceivingData)obj;
                                ListForm lform = receiving.Form;
                                // Program+"\t"+sPO+"\t"+sArticle+"\t"+sQty
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              receiving.Program, receiving.PO, receiving.Article, receiving.Quantity);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.RECEIVING, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new AdjustInventoryData().Program)
                            {
                                AdjustInventoryData adjustInventory = (AdjustInventoryData)obj;
                                ListForm lform = adjustInventory.Form;
                                // Program+"\t"+sDirection+"\t"+sArticle+"\t"+sQty;
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              adjustInventory.Program, adjustInventory.Direction, adjustInventory.Article, adjustInventory.Quantity);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.ADJINV, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new ToolData().Program)
                            {
                                ToolData tool = (ToolData)obj;
                                ListForm lform = tool.Form;
                                // Program+"\t"+technician+"\t"+sChecking+"\t"+sTool, as the tools screen sends it
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              tool.Program, tool.Technician, tool.Checkin, tool.Tool);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.TOOL, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            else if (data.Program == new BarcodeData().Program)
                            {
                                BarcodeData barcode = (BarcodeData)obj;
                                ListForm lform = barcode.Form;
                                // Program+"\t"+sArticle
                                sendOK = Utils.SendData(ref lform, false, false,
                                                              barcode.Program, barcode.Article);
                                if (sendOK)
                                    Utils.WaitForRawData(ref listForm, out res, false);
                                if (!sendOK || res == null || res != null &&
                                    Utils.AnalyzeResponse(Utils.Function.BARCODE, res, ref info) == Utils.AnalysisResult.Error)
                                {
                                    Global.CommunicationOK = false;
                                    listForm.ShowSpinner = false;
                                    Utils.Beep(Utils.BeepType.Error);
                                    Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCommunicationError);
                                    Program.scannerServicesClient.Disconnect();
                                    return this;
                                }
                            }
                            // Reached only after the item's response passed; the item is removed
                            // only now, so a failure returns with the failed item still at the
                            // head and the later ones untouched, ready for another attempt.
                            Utils.Beep(Utils.BeepType.OK);
                            Global.batchItems.RemoveAt(0);
                            // A pause of SleepTime plus 2000 milliseconds separates items; none
                            // follows the last one.
                            if (Global.batchItems.Count != 0)
                                Thread.Sleep(Parameters.SleepTime + 2000);
                        }

                        // Set only after every item went through; a failure above sets it to false
                        // instead.
                        Global.CommunicationOK = true;
                        listForm.ShowSpinner = false;
                        Program.scannerServicesClient.Disconnect();
                        Utils.MyMsgBox(listForm, Properties.Resources.strMessage, Properties.Resources.strAllStoredDataTransferredSuccessfully);
                        break;
                    default: 
                        // The remaining commands (batterystatus, options, beepoptions, parameters,
                        // about) are looked up in Screens by the command string and returned as
                        // the next screen.
                        return listForm.Screens[selectedMenu.Command];
                }
            }
            return this;
        }

        #region RefreshScreen()
        /// <summary>
        /// Builds the seven screen entries, the form's title and soft-key texts, and a new popup
        /// menu. With clearlist false, the entries are added to the existing list rather than
        /// replacing it.
        /// </summary>
        public void RefreshScreen(bool clearlist)
        {
            if (clearlist)
            {
                list = new ScrollableList();
            }

            list.ShowShortcuts = true;

            // Each Tag must be a key of listForm.Screens, since ExecuteListItem uses it to pick
            // the next screen.
            listItem = new ScrollableListItem(Properties.Resources.strROScreenTitle);
            listItem.Shortcut = "1";
            listItem.Tag = "ro";
            list.Items.Add(listItem);

			listItem = new ScrollableListItem(Properties.Resources.strPOScreenTitle);
            listItem.Shortcut = "2";
            listItem.Tag = "po";
            list.Items.Add(listItem);

            listItem = new ScrollableListItem(Properties.Resources.strReceivingScreenTitle);
            listItem.Shortcut = "3";
            listItem.Tag = "receiving";
            list.Items.Add(listItem);

            listItem = new ScrollableListItem(Properties.Resources.strInventoryScreenTitle);
            listItem.Shortcut = "4";
            listItem.Tag = "inventory";
            list.Items.Add(listItem);

            listItem = new ScrollableListItem(Properties.Resources.strAdjustInventoryScreenTitle);
            // This shortcut and the next two are derived from the item count, giving 5, 6 and 7
            // after the four fixed entries.
            listItem.Shortcut = (list.Items.Count + 1).ToString();
            listItem.Tag = "adjustinventory";
            list.Items.Add(listItem);

            listItem = new ScrollableListItem(Properties.Resources.strToolsScreenTitle);
            listItem.Shortcut = (list.Items.Count + 1).ToString();
            listItem.Tag = "tools";
            list.Items.Add(listItem);

            listItem = new ScrollableListItem(Properties.Resources.strBarcodeScreenTitle);
            listItem.Shortcut = (list.Items.Count + 1).ToString();
            listItem.Tag = "barcode";
            list.Items.Add(listItem);

            listForm.TitleText = Properties.Resources.strMainTitle;
            listForm.LeftSoftKeyText = Properties.Resources.strMenu;
            // The right soft key is left blank on the main screen.
            listForm.RightSoftKeyText = "";

            // A new menu on every refresh, so its entries always match the batch state at that
            // moment.
            menu = new MenuDataList();
            menu.ShowIcons = true;
            menu.Add(new MenuDataItem(Properties.Resources.strBatteryStatus, "batterystatus", null, Properties.Resources.battery));
            // The transmit entry is listed only while Global.batchItems holds at least one item.
            if ((Global.batchItems != null) && (Global.batchItems.Count > 0))
                menu.Add(new MenuDataItem(Properties.Resources.strTransmitStoredData, "transmit", null, Properties.Resources.feed__arrow));
            menu.Add(new MenuDataItem(Properties.Resources.strVerifyCommunication, "transmissiontest", null, Properties.Resources.feed__exclamation));
            menu.Add(new MenuDataItem(Properties.Resources.strOptions, "options", null, Properties.Resources.settings));
            menu.Add(new MenuDataItem(Properties.Resources.strBeepOptions, "beepoptions", null, Properties.Resources.settings));
            menu.Add(new MenuDataItem(Properties.Resources.strParameters, "parameters", null, Properties.Resources.parameters));
            menu.Add(new MenuDataItem(Properties.Resources.strUpdateTitle, "update", null, Properties.Resources.update));
            menu.Add(new MenuDataItem(Properties.Resources.strAboutScreenTitle, "about", null, Properties.Resources.about));
        }
        #endregion
    }
    #endregion
}
