/*
 * Keeps four communication settings in static fields (read timeout, write timeout, sleep time and
 * a debug flag) and persists them to an XML file at a relative path. Setters raise Changed only
 * when a value actually differs. Save writes every value and clears Changed only on success. Load
 * reads each element with a built-in default and leaves Changed alone. Both return false on any
 * exception instead of throwing.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using Symbol.MT2000.Utils;

namespace SIS
{
    #region Parameters
    public static class Parameters
    {
        #region Constant and String Declarations
        public static string RootPath = Global.AppDataPath;
        /// <summary>
        /// Resolves to Application\SIS\sisparameters.xml relative to the current directory.
        /// </summary>
        private static string ParametersFileName = System.IO.Path.Combine("Application\\SIS", "sisparameters.xml");
        #endregion

        #region Variable Declarations
        /// <summary>
        /// These defaults match the fallback strings Load uses when an element is absent: 3000,
        /// 3000, 500 and false.
        /// </summary>
        private static uint readTimeout = 3000;
        private static uint writeTimeout = 3000;
        private static int sleepTime = 500;
        private static bool changed = false;
        private static bool debug = false;
        #endregion

        #region Properties
        public static bool Debug
        {
            get { return debug; }
            set
            {
                // Assigning the current value again leaves Changed untouched; for example, setting
                // Debug to false while it is false keeps Changed false.
                if (value != debug)
                {
                    debug = value;
                    changed = true;
                }
            }
        }
        public static uint WriteTimeout
        {
            get { return writeTimeout; }
            set
            {
                if (value != writeTimeout)
                {
                    writeTimeout = value;
                    changed = true;
                }
            }
        }

        public static uint ReadTimeout
        {
            get { return readTimeout; }
            set
            {
                if (value != readTimeout)
                {
                    readTimeout = value;
                    changed = true;
                }
            }
        }
        public static int SleepTime
        {
            get { return sleepTime; }
            set
            {
                if (value != sleepTime)
                {
                    sleepTime = value;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Read-only; only a successful Save clears it, and Load does not reset it.
        /// </summary>
        public static bool Changed
        {
            get { return changed; }
        }

        #endregion

        #region Save and Load Functions
        /// <summary>
        /// Saves the current Options to XML file.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public static bool Save()
        {
            XmlTextWriter xmlWriter = null;
            try
            {
                // Make sure containing directory exists.
                string path = Path.GetDirectoryName(ParametersFileName);
                // The new file is written beside the old one, which it replaces only once it is
                // complete, so a failure keeps the saved parameters.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // The temporary file is sisparameters.xml.new in the same folder.
                string newFileName = ParametersFileName + ".new";

                // Open new file.
                xmlWriter = new XmlTextWriter(newFileName, Encoding.UTF8);

                // Set formatting style.
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.IndentChar = '\t';
                xmlWriter.Indentation = 1;

                // Add header info.
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("parameters");

                // Write settings.
                Symbol.MT2000.Utils.Xml.WriteElement(xmlWriter, "read_timeout", readTimeout.ToString());
                Symbol.MT2000.Utils.Xml.WriteElement(xmlWriter, "sleep_time", sleepTime.ToString());
                Symbol.MT2000.Utils.Xml.WriteElement(xmlWriter, "write_timeout", writeTimeout.ToString());
                // bool.ToString writes "True" or "False", which Convert.ToBoolean in Load reads
                // back regardless of case.
                Symbol.MT2000.Utils.Xml.WriteElement(xmlWriter, "debug", debug.ToString());
                
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                xmlWriter.Flush();
                xmlWriter.Close();

                // Nulling the writer after Close keeps the finally block from closing it a second
                // time.
                xmlWriter = null;

                // Replace the old file; the full path, since Mono's File.Delete misses a relative
                // path written with backslashes.
                File.Copy(newFileName, ParametersFileName, true);
                File.Delete(Path.GetFullPath(newFileName));

                // Reached only after the copy and delete succeed; any exception returns false with
                // Changed still set.
                changed = false;
                return true;
            }
            catch { return false; }
            finally { if (xmlWriter != null) xmlWriter.Close(); }
        }

        /// <summary>
        /// Loads Options from XML file.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        public static bool Load()
        {
            XmlTextReader xmlReader = null;
            try
            {
                // Open file and select root element.
                xmlReader = new XmlTextReader(ParametersFileName);
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlReader);
                // Selects the document's root element only if it is named "parameters".
                XmlNode params_node = doc.SelectSingleNode("parameters");

                // Return false if no root element exists.
                if (params_node == null) return false;

                // Retrieve settings.
                sleepTime = Convert.ToInt32(Symbol.MT2000.Utils.Xml.ReadElement(params_node, "sleep_time", "500"));
                // Fields are assigned one by one, so a bad value keeps earlier updates: a valid
                // sleep_time followed by write_timeout "abc" updates sleepTime, then throws and
                // returns false, leaving both timeouts and debug as they were.
                writeTimeout = Convert.ToUInt32(Symbol.MT2000.Utils.Xml.ReadElement(params_node, "write_timeout", "3000"));
                readTimeout = Convert.ToUInt32(Symbol.MT2000.Utils.Xml.ReadElement(params_node, "read_timeout", "3000"));
                // Loaded values go straight to the fields, bypassing the setters, so Changed is
                // not raised.
                debug = Convert.ToBoolean(Symbol.MT2000.Utils.Xml.ReadElement(params_node, "debug", "false"));

                return true;
            }
            catch { return false; }
            finally { if (xmlReader != null) xmlReader.Close(); }
        }
        #endregion
    }
    #endregion
}
