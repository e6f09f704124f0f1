/*
 * Static helpers around the shared Program.scannerServicesClient. They write text lines to the
 * host, read and parse its reply, judge that reply, beep, and connect or disconnect the client. A
 * request is an STX, a pause, and then lines sent by SendData. The answer is fetched by
 * WaitForRawData and passed to AnalyzeResponse. WaitForRawData and the command beep open a
 * connection when none exists and close it afterwards. Each failed send or read clears
 * Global.CommunicationOK, which the screens use to queue work instead of sending.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.ScannerServices;
using System.IO;

using SIS.Properties;

namespace SIS
{
    internal static class Utils
    {
        /// <summary>
        /// Beeps and shows the communication error if any line fails.
        /// </summary>
        internal static bool SendData(ref ListForm listForm,
            params string[] text)
        {
            return SendData(ref listForm, true, true, text);
        }

		/// <summary>
		/// Appends CR LF to each string and sends it separately, sleeping Parameters.SleepTime
		/// between lines but not after the last. It stops at the first failed line, and earlier
		/// lines stay sent. Example: ("ADJINV", "1", "A1", "5") makes four sends and three sleeps.
		/// With no strings it sends nothing and returns true.
		/// </summary>
		internal static bool SendData(ref ListForm listForm,
			bool BeepOnFailure, bool DisplayError, params string[] text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				if (!SendRaw(ref listForm, text[i] + "\r\n", BeepOnFailure,
					DisplayError))
				{
					return false;
				}

				if (i != text.Length - 1)
					System.Threading.Thread.Sleep(Parameters.SleepTime);
			}

			return true;
		}

        internal static bool SendRaw(ref ListForm listForm, string text)
        {
            return SendRaw(ref listForm, text, true, true);
        }

        /// <summary>
        /// One flag for both the beep and the message on failure; with false both are left to the
        /// caller.
        /// </summary>
        internal static bool SendRaw(ref ListForm listForm, string text, bool BeepAndDisplayError)
        {
            return SendRaw(ref listForm, text, BeepAndDisplayError, BeepAndDisplayError);
        }

        /// <summary>
        /// Encodes the text as ASCII and passes its character count as the length. On any result
        /// other than SSVC_SUCCESS it can beep and show the communication error, then clears
        /// Global.CommunicationOK. This method does not connect the client, so callers must connect
        /// first.
        /// </summary>
        internal static bool SendRaw(ref ListForm listForm, string text,
            bool BeepOnFailure, bool DisplayError)
        {
            RESULTCODE rc = RESULTCODE.SSVC_CONNECT_ERROR;
            ASCIIEncoding encoding = new ASCIIEncoding();

            // With Parameters.Debug on, each send is appended to debug.log under Options.RootPath,
            // with CR and LF shown as <CR> and <LF>. For example, "5\r\n" is logged as
            // "5<CR><LF>".
            if (Parameters.Debug)
            {
                StreamWriter logfile = new StreamWriter(Path.Combine(Options.RootPath, "debug.log"), true);
                logfile.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    " SEND " +
                    text.Replace("\r", "<CR>").Replace("\n", "<LF>"));
                logfile.Close();
            }

            rc = Program.scannerServicesClient.SendRawData(
                new RawData(
                encoding.GetBytes(text),
                text.Length,
                0), Parameters.WriteTimeout);

            if (rc != RESULTCODE.SSVC_SUCCESS)
            {
                if (BeepOnFailure)
                    Utils.Beep(Utils.BeepType.Error);
                if (DisplayError)
                    Utils.MyMsgBox(listForm, Resources.strError, Resources.strErrorCommunicationError);
                Global.CommunicationOK = false;

                return false;
            }

            return true;
        }

        internal static void WaitForRawData(ref ListForm listForm, out Response response)
        {
            WaitForRawData(ref listForm, out response, true, true);
        }

        internal static void WaitForRawData(ref ListForm listForm, out Response response,
            bool BeepAndDisplayError)
        {
            WaitForRawData(ref listForm, out response, BeepAndDisplayError, BeepAndDisplayError);
        }

        /// <summary>
        /// Reads one reply within Parameters.ReadTimeout, connecting only for the read if needed.
        /// On failure response becomes null, which callers test before AnalyzeResponse, and
        /// CommunicationOK is cleared. On success the ASCII text of the bytes is parsed into a
        /// Response built with '#' and '\r'.
        /// </summary>
        internal static void WaitForRawData(ref ListForm listForm, out Response response,
            bool BeepOnFailure, bool DisplayError)
        {
            bool dontDisconnect = true;

            response = new Response('#', '\r');

            // Receive data.
            RESULTCODE rc;
            RawData dataReceived = null;

            if (!Program.scannerServicesClient.IsConnected)
            {
                dontDisconnect = false;
                Program.scannerServicesClient.Connect(true);
            }
            rc = Program.scannerServicesClient.ReadRawData(out dataReceived, Parameters.ReadTimeout);

            if (rc != RESULTCODE.SSVC_SUCCESS)
            {
                if (BeepOnFailure)
                    Utils.Beep(Utils.BeepType.Error);
                if (DisplayError)
                    Utils.MyMsgBox(listForm, Resources.strError, Resources.strErrorCommunicationError);
                Global.CommunicationOK = false;

                response = null;
            }
            else
            {
                // In debug mode the received text goes to received_bytes.log, and the parsed form
                // goes to debug.log with CR and LF made visible.
                if (Parameters.Debug)
                {
                    StreamWriter logfile = new StreamWriter(Path.Combine(Options.RootPath, "received_bytes.log"), true);
                    logfile.WriteLine(Encoding.ASCII.GetString(dataReceived.Data, 0,
                        dataReceived.Data.Length) + "\t" + dataReceived.Data.ToString());
                    logfile.Close();
                }
                response.ParseString(Encoding.ASCII.GetString(dataReceived.Data, 0,
                    dataReceived.Data.Length));
                if (Parameters.Debug)
                {
                    StreamWriter logfile = new StreamWriter(Path.Combine(Options.RootPath, "debug.log"), true);
                    logfile.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                        " READ " +
                        response.ParsedString.Replace("\r", "<CR>").Replace("\n", "<LF>"));
                    logfile.Close();
                }
            }

            // Closes the connection only if this call opened it.
            if (dontDisconnect == false)
            {
                Program.scannerServicesClient.Disconnect();
            }
        }

        internal enum AnalysisResult
        {
            OK,
            OKWithMessage,
            Error
        }

        internal enum Function
        {
            RO,
            PO,
            RECEIVING,
            INVENTORY,
            ADJINV,
            BARCODE,
            TOOL
        }

        /// <summary>
        /// A reply containing "#" is OK for every function. Without it, only TOOL is examined
        /// further: "1" to "4" are checked in that order and the first found picks the message. For
        /// example, a reply containing both "3" and "1" reports the tool as already checked out.
        /// TOOL always returns OKWithMessage, even for an unrecognized reply. Every other function
        /// returns Error with the unrecognized-response message.
        /// </summary>
        internal static AnalysisResult AnalyzeResponse(Function function,
            Response response,
            ref string message)
        {
            // A null reply throws, so callers check for null from a failed WaitForRawData first.
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            if (response.Contains("#"))
            {
                return AnalysisResult.OK;
            }

            switch (function)
            {
                case Function.TOOL:
                    if (response.Contains("1"))
                    {
                        message = Resources.strToolAlreadyCheckedOut;
                        return AnalysisResult.OKWithMessage;
                    }
                    else if (response.Contains("2"))
                    {
                        message = Resources.strToolAlreadyCheckedIn;
                        return AnalysisResult.OKWithMessage;
                    }
                    else if (response.Contains("3"))
                    {
                        message = Resources.strTechnicianDoesNotExist;
                        return AnalysisResult.OKWithMessage;
                    }
                    else if (response.Contains("4"))
                    {
                        message = Resources.strToolDoesNotExist;
                        return AnalysisResult.OKWithMessage;
                    }
                    else
                    {
                        message = Resources.strUnrecognizedResponseFromHost;
                        return AnalysisResult.OKWithMessage;
                    }

                default:
                    message = Resources.strUnrecognizedResponseFromHost;
                    return AnalysisResult.Error;
            }
        }

        internal enum BeepType
        {
            OK,
            Error,
            Message
        }

        /// <summary>
        /// Maps each kind to its command in BeepOptions. Message uses ToolErrorBeep.
        /// </summary>
        internal static void Beep(BeepType beeptype)
        {
            switch (beeptype)
            {
                case BeepType.OK:
                    Utils.Beep(BeepOptions.OKBeep);
                    break;

                case BeepType.Error:
                    Utils.Beep(BeepOptions.ErrorBeep);
                    break;

                case BeepType.Message:
                    Utils.Beep(BeepOptions.ToolErrorBeep);
                    break;
            }
        }

        /// <summary>
        /// Connects only for the command when needed and disconnects afterwards, leaving the
        /// connection as it was found.
        /// </summary>
        internal static void Beep(UIF_COMMAND beepType)
        {
            bool dontDisconnect = true;

            if (!Program.scannerServicesClient.IsConnected)
            {
                dontDisconnect = false;
                Program.scannerServicesClient.Connect(true);
            }
            Program.scannerServicesClient.ExecuteUIFCommand(beepType);
            if (dontDisconnect == false)
            {
                Program.scannerServicesClient.Disconnect();
            }
        }

        /// <summary>
        /// If Connect fails, a message is shown and neither the mode nor an async read is set up.
        /// </summary>
        internal static void ConnectScannerServices(bool Decode, bool StartAsyncRead)
        {
            if (!Program.scannerServicesClient.IsConnected)
            {
                if (!Program.scannerServicesClient.Connect(Decode))
                {
                    Utils.MyMsgBox(null, Resources.strSIS, Resources.strErrorCantStartScannerServices);
                    return;
                }
            }

            // If the mode cannot be set, the shared client is disposed and replaced by a new one,
            // so later uses of Program.scannerServicesClient don't act on a disposed object.
            if (Program.scannerServicesClient.SetMode(SCANNERSVC_MODE.SCANNERSVC_MODE_DEFAULT) !=
                RESULTCODE.SSVC_SUCCESS)
            {
                Utils.MyMsgBox(null, Resources.strSIS, Resources.strErrorCantSetScannerServicesMode);
                Program.scannerServicesClient.Disconnect();
                Program.scannerServicesClient.Dispose();
                Program.scannerServicesClient = new ScannerServicesClient();
                return;
            }

            // Screens pass true so a label read is armed as soon as the client is ready.
            if (StartAsyncRead)
            {
                Program.scannerServicesClient.BeginReadLabel();
            }
        }

        internal static void DisconnectScannerServices()
        {
            if (Program.scannerServicesClient.IsConnected)
            {
                Program.scannerServicesClient.Disconnect();
            }
        }

        /// <summary>
        /// Records connection, decode and reading state before the box appears. MainForm
        /// disconnects the client on Deactivate, so if the client was connected before and is not
        /// after, it is reconnected with the same decode flag. An async read is restarted only if
        /// one was running.
        /// </summary>
        internal static void MyMsgBox(ListForm listForm, string Title, string Message)
        {
            bool ScannerConnected = Program.scannerServicesClient.IsConnected;
            bool ScannerCanDecode = Program.scannerServicesClient.CanDecode;
            bool ScannerIsReadingLabel = Program.scannerServicesClient.IsReadingLabel;

            MsgBox.Show(listForm, Title, Message);

            if (ScannerConnected && !Program.scannerServicesClient.IsConnected)
            {
                ConnectScannerServices(ScannerCanDecode, ScannerIsReadingLabel);
            }
        }

        /// <summary>
        /// ASCII STX control character, code 2. The screens send it alone before each request's
        /// lines.
        /// </summary>
        static public char STX = (char)2;
    }
}
