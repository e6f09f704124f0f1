// Stand-in for the utilities of the device SDK (Symbol.MT2000.Utils), written for running the
// program on a PC: not the device's library. Only the members the program calls. The battery is
// read from a Linux power_supply folder, POWER_SUPPLY (default /sys/class/power_supply/BAT0).
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace Symbol.MT2000.Utils
{
    /// <summary>
    /// Lets one instance per name run: a named mutex held until Dispose.
    /// </summary>
    public class AppExecutionManager : IDisposable
    {
        private Mutex mutex;

        public AppExecutionManager(string name)
        {
            bool createdNew;
            mutex = new Mutex(true, name, out createdNew);
            if (!createdNew)
            {
                mutex.Close();
                mutex = null;
                throw new InvalidOperationException(name + " is already running.");
            }
        }

        public void Dispose()
        {
            if (mutex == null) return;
            mutex.ReleaseMutex();
            mutex.Close();
            mutex = null;
        }
    }

    public static class Xml
    {
        public static void WriteElement(XmlWriter writer, string name, string value)
        {
            writer.WriteElementString(name, value);
        }

        /// <summary>
        /// The text of the child element, or the fallback when it is missing.
        /// </summary>
        public static string ReadElement(XmlNode node, string name, string fallback)
        {
            XmlNode child = node.SelectSingleNode(name);
            return child == null ? fallback : child.InnerText;
        }
    }

    /// <summary>
    /// Battery readings, taken from the files of the POWER_SUPPLY folder at each call; a missing
    /// file reads as 0.
    /// </summary>
    public static class BatteryState
    {
        private static long Number(string name)
        {
            long value;
            return long.TryParse(Read(name), out value) ? value : 0;
        }

        private static string Read(string name)
        {
            string folder = Environment.GetEnvironmentVariable("POWER_SUPPLY");
            if (string.IsNullOrEmpty(folder)) folder = "/sys/class/power_supply/BAT0";
            try
            {
                return File.ReadAllText(Path.Combine(folder, name)).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Charge in percent.</summary>
        public static int Level
        {
            get { return (int)Number("capacity"); }
        }

        public static bool Charging
        {
            get { return Read("status") == "Charging"; }
        }

        /// <summary>Design capacity in mAh.</summary>
        public static int Capacity
        {
            get { return (int)(Number("charge_full_design") / 1000); }
        }

        /// <summary>Volts.</summary>
        public static double Voltage
        {
            get { return Math.Round(Number("voltage_now") / 1000000.0, 2); }
        }

        /// <summary>Degrees Celsius.</summary>
        public static double Temperature
        {
            get { return Number("temp") / 10.0; }
        }

        public static DateTime ManufactureDate
        {
            get
            {
                try
                {
                    return new DateTime((int)Number("manufacture_year"), (int)Number("manufacture_month"), (int)Number("manufacture_day"));
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MinValue;
                }
            }
        }
    }

    /// <summary>
    /// The device's system monitor; on a PC there is nothing to watch.
    /// </summary>
    public static class SystemMonitor
    {
        public static void Start()
        {
        }

        public static void Stop()
        {
        }
    }
}
