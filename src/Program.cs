using System;
using System.Windows.Forms;
using System.IO;
using Symbol.MT2000.Utils;
using Symbol.MT2000.ScannerServices;

namespace SIS
{
    static class Program
    {
      public static Symbol.MT2000.ScannerServices.ScannerServicesClient scannerServicesClient = null;

      /// <summary>
      /// This variable keeps track of whether the application should use the send
      /// raw or not.
      /// </summary>
      public static bool useSendRaw = true;
      public static byte previousHostMode = 5;

      private const string appName = "SIS";

      /// <summary>
      /// The main entry point for the application.
      /// </summary>
      [MTAThread]
      static void Main()
      {
          try{
            // Everything, including the main window, runs inside this scope, so the execution
            // manager is disposed only after the form closes or an early return.
            using (new AppExecutionManager(appName))
            {
              scannerServicesClient = new ScannerServicesClient(); // Create the Scanner Services Client

              Options.Load();
              
              //Check if scanner services is running.
              if (!ScannerServicesClient.IsServiceRunning)
              {
                Utils.MyMsgBox(null, Properties.Resources.strSIS, Properties.Resources.strErrorScannerServicesNotRunning);
                scannerServicesClient.Dispose();
                return;
              }

              // Try to get SCANNERSVC_MODE_NONE, this allows the data shipped to the 
              // application to be in normal format.
              if(!scannerServicesClient.Connect(true))  // Connect to scanner Services
              {
                Utils.MyMsgBox(null, Properties.Resources.strSIS, Properties.Resources.strErrorCantStartScannerServices);
                scannerServicesClient.Dispose();
                return;
              }
              
              // set SCANNERSVC mode to none
              if (scannerServicesClient.SetMode(Symbol.MT2000.ScannerServices.SCANNERSVC_MODE.SCANNERSVC_MODE_NONE) != Symbol.MT2000.ScannerServices.RESULTCODE.SCANNERSVC_RESULT_SUCCESS)
              {
                Utils.MyMsgBox(null, Properties.Resources.strSIS, Properties.Resources.strErrorCantSetScannerServicesMode);
                scannerServicesClient.Disconnect();
                scannerServicesClient.Dispose();
                return;
              }

              // Attempt to set the parameters rquired.

              // Turn on Raw Mode
              if (scannerServicesClient.SetAttributeByte(383, 18) != Symbol.MT2000.ScannerServices.RESULTCODE.SCANNERSVC_RESULT_SUCCESS)
              {
                Utils.MyMsgBox(null, Properties.Resources.strSIS, Properties.Resources.strErrorCantSetRawMode);
                scannerServicesClient.Disconnect();
                scannerServicesClient.Dispose();
                return;
              }

              // USB CDC Services "wakes up" on a reboot/switch from client to client, while serial utility
              //    libraries are more resilient to reboots and disconnects.  If you are using USB CDC
              //    (Universal Serial Bus Communication Device Class), connectivity (you can tell if your 
              //    device is using USB CDC by checking for the presence of the USB CDC Service (SPP over USB) under Settings-Connections-Connections-Advanced), 
              //    you should set the baud back to 9600 instead of 115200.  Serial clients such as telnet 
              //    should set this back to 115200.  115200 tends to work better with serial connections, 
              //    however, higher baud rate serial communications "break" if any other application
              //    uses the "slower" speed (such as USB CDC connectivity over 9600).

              Symbol.MT2000.ScannerServices.RawParameters rawparams = new RawParameters();
              rawparams.BaudRate = RawParameters.RawBaudRates.baudrate9600;

              Symbol.MT2000.ScannerServices.RawParameters rawparamsfromhost = new RawParameters();
              
              // On failure the message is shown and startup continues, leaving the host's
              // parameters as they are.
              if (scannerServicesClient.HostParameters.GetRawParameters(out rawparamsfromhost) != RESULTCODE.SCANNERSVC_RESULT_SUCCESS)
              {
                  Utils.MyMsgBox(null, Properties.Resources.strError, Properties.Resources.strErrorCantRetrieveBaudRate);
              }
              //Setting Host Parameters
              else if (rawparamsfromhost.BaudRate != rawparams.BaudRate)
              {
                rawparamsfromhost.BaudRate = rawparams.BaudRate;
                if (scannerServicesClient.HostParameters.StoreRawParameters(rawparamsfromhost) != RESULTCODE.SCANNERSVC_RESULT_SUCCESS)
                {
                  Utils.MyMsgBox(null, Properties.Resources.strError, Properties.Resources.strErrorCantSetBaudRate);
                }
              }


              // Disconnect.
              scannerServicesClient.Disconnect();

              // The data folder is created if needed, and the old debug log is removed on each
              // start, so a log only holds the current session.
              Directory.CreateDirectory(Global.AppDataPath);
              if (System.IO.File.Exists(Path.Combine(Global.AppDataPath, "debug.log")))
                File.Delete(Path.Combine(Global.AppDataPath, "debug.log"));

              SystemMonitor.Start();

              Application.Run(new MainForm());

              // Stop runs here only if Application.Run returns normally; an exception skips it and
              // the cleanup below, and the catch does both.
              SystemMonitor.Stop();

              // Disconnect
              if (scannerServicesClient != null)
              {
                // The client is reconnected only so Disconnect and Dispose run on a connected
                // instance; it was already disconnected before the main window opened.
                scannerServicesClient.Connect(false);
                scannerServicesClient.Disconnect();
                scannerServicesClient.Dispose();
                scannerServicesClient = null;
              }
            }
          }
          
          catch (Exception e)
          {
            // Any exception from startup or the main window is shown, then the monitor is
            // stopped and the scanner client released.
            Utils.MyMsgBox(null, Properties.Resources.strError, e.Message);
            SystemMonitor.Stop();
            if (scannerServicesClient != null)
            {
              scannerServicesClient.Disconnect();
              scannerServicesClient.Dispose();
              scannerServicesClient = null;
            }
          } 
      }
    }
}
