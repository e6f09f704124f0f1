// Stand-in for the scanner services of the device SDK (Symbol.MT2000.ScannerServices), written
// for running the program on a PC: not the device's library. Only the members the program calls.
// Attributes and host parameters are kept in memory, the beeper prints "UIF <command>" to
// standard error, labels are the lines of standard input, and the raw-data link to the host PC
// is a TCP connection to HOST_ADDRESS (host:port, default localhost:5100).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Symbol.MT2000.ScannerServices
{
    public enum RESULTCODE
    {
        SS_SUCCESS = 0,
        SSVC_SUCCESS = 0,
        SCANNERSVC_RESULT_SUCCESS = 0,
        SSVC_CONNECT_ERROR,
        SSVC_NOT_CONNECTED,
        SSVC_TIMEOUT
    }

    public enum SCANNERSVC_MODE
    {
        SCANNERSVC_MODE_DEFAULT,
        SCANNERSVC_MODE_NONE
    }

    public enum UIF_COMMAND
    {
        BEEP_ON_ENTER = 0,
        BEEP_BAD_TONE = 1,
        BEEP_ERROR = 2,
        BEEP_FAST_WARBLE = 3,
        BEEP_SLOW_WARBLE = 4
    }

    public enum BeeperVolumes
    {
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }

    public enum ScannerServicesAttributes : ushort
    {
        BEEP_VOLUME = 140
    }

    public class RawData
    {
        private byte[] data;

        public RawData(byte[] data, int length, byte flags)
        {
            this.data = new byte[length];
            Array.Copy(data, this.data, length);
        }

        public byte[] Data
        {
            get { return data; }
        }
    }

    public class RawParameters
    {
        public enum RawBaudRates
        {
            baudrate9600,
            baudrate19200,
            baudrate38400,
            baudrate57600,
            baudrate115200
        }

        public RawBaudRates BaudRate = RawBaudRates.baudrate115200;
    }

    public class HostParameters
    {
        private RawParameters stored = new RawParameters();

        public RESULTCODE GetRawParameters(out RawParameters parameters)
        {
            parameters = new RawParameters();
            parameters.BaudRate = stored.BaudRate;
            return RESULTCODE.SS_SUCCESS;
        }

        public RESULTCODE StoreRawParameters(RawParameters parameters)
        {
            stored.BaudRate = parameters.BaudRate;
            return RESULTCODE.SS_SUCCESS;
        }
    }

    public class LabelData
    {
        public string Text;
    }

    public class ReadLabelEventArgs : EventArgs
    {
        public LabelData LabelData = new LabelData();
    }

    public class ScannerServicesClient : IDisposable
    {
        public delegate void ReadLabelHandler(object sender, ReadLabelEventArgs e);

        /// <summary>
        /// Raised on the reader thread for each label, one per BeginReadLabel.
        /// </summary>
        public event ReadLabelHandler ReadLabelEvent;

        private readonly object gate = new object();
        private readonly Dictionary<ushort, byte> attributes = new Dictionary<ushort, byte>();
        private readonly HostParameters hostParameters = new HostParameters();
        private bool connected;
        private bool canDecode;
        private bool armed;
        private Thread reader;
        private TcpClient link;

        public static bool IsServiceRunning
        {
            get { return true; }
        }

        public HostParameters HostParameters
        {
            get { return hostParameters; }
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public bool CanDecode
        {
            get { return canDecode; }
        }

        public bool IsReadingLabel
        {
            get { return armed; }
        }

        public bool Connect(bool decode)
        {
            connected = true;
            canDecode = decode;
            return true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public void Dispose()
        {
            Disconnect();
            CloseLink();
        }

        public RESULTCODE SetMode(SCANNERSVC_MODE mode)
        {
            return connected ? RESULTCODE.SS_SUCCESS : RESULTCODE.SSVC_NOT_CONNECTED;
        }

        public RESULTCODE SetAttributeByte(ushort attribute, byte value)
        {
            attributes[attribute] = value;
            return RESULTCODE.SS_SUCCESS;
        }

        public RESULTCODE GetAttributeByte(ushort attribute, out byte value)
        {
            attributes.TryGetValue(attribute, out value);
            return RESULTCODE.SS_SUCCESS;
        }

        /// <summary>
        /// The beeper: prints the command.
        /// </summary>
        public RESULTCODE ExecuteUIFCommand(UIF_COMMAND command)
        {
            Console.Error.WriteLine("UIF " + command);
            return RESULTCODE.SS_SUCCESS;
        }

        /// <summary>
        /// Arms one read: the next line of standard input raises ReadLabelEvent. A line waits
        /// until a read is armed and a handler listens.
        /// </summary>
        public void BeginReadLabel()
        {
            lock (gate)
            {
                armed = true;
                Monitor.PulseAll(gate);
                if (reader == null)
                {
                    reader = new Thread(ReadLabels);
                    reader.IsBackground = true;
                    reader.Start();
                }
            }
        }

        private void ReadLabels()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lock (gate)
                {
                    while (!armed || ReadLabelEvent == null) Monitor.Wait(gate, 100);
                    armed = false;
                }
                ReadLabelEventArgs e = new ReadLabelEventArgs();
                e.LabelData.Text = line;
                ReadLabelHandler handler = ReadLabelEvent;
                if (handler != null) handler(this, e);
            }
        }

        public RESULTCODE SendRawData(RawData data, uint timeout)
        {
            if (!connected) return RESULTCODE.SSVC_NOT_CONNECTED;
            try
            {
                // A link that the host closed is opened again.
                if (link != null && link.Client.Poll(0, SelectMode.SelectRead) && link.Client.Available == 0)
                    CloseLink();
                if (link == null) link = OpenLink(timeout);
                link.SendTimeout = (int)Math.Max(1, timeout);
                link.GetStream().Write(data.Data, 0, data.Data.Length);
                return RESULTCODE.SSVC_SUCCESS;
            }
            catch (Exception)
            {
                CloseLink();
                return RESULTCODE.SSVC_CONNECT_ERROR;
            }
        }

        /// <summary>
        /// Returns the bytes that arrive within the timeout (milliseconds).
        /// </summary>
        public RESULTCODE ReadRawData(out RawData data, uint timeout)
        {
            data = null;
            if (!connected || link == null) return RESULTCODE.SSVC_NOT_CONNECTED;
            try
            {
                if (!link.Client.Poll((int)Math.Min(timeout, int.MaxValue / 1000) * 1000, SelectMode.SelectRead))
                    return RESULTCODE.SSVC_TIMEOUT;
                byte[] buffer = new byte[65536];
                int count = link.GetStream().Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    CloseLink();
                    return RESULTCODE.SSVC_CONNECT_ERROR;
                }
                data = new RawData(buffer, count, 0);
                return RESULTCODE.SSVC_SUCCESS;
            }
            catch (Exception)
            {
                CloseLink();
                return RESULTCODE.SSVC_CONNECT_ERROR;
            }
        }

        private static TcpClient OpenLink(uint timeout)
        {
            string address = Environment.GetEnvironmentVariable("HOST_ADDRESS");
            if (string.IsNullOrEmpty(address)) address = "localhost:5100";
            int colon = address.LastIndexOf(':');
            TcpClient client = new TcpClient();
            if (!client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).Wait((int)Math.Max(1, timeout)))
            {
                client.Close();
                throw new IOException("host not reached: " + address);
            }
            client.NoDelay = true;
            return client;
        }

        private void CloseLink()
        {
            if (link != null) link.Close();
            link = null;
        }
    }
}
