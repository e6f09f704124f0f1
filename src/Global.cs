/*
 * Holds process-wide static state: the executable's folder, a per-application folder under the
 * user's ApplicationData, a shared batch list, and a communication flag that starts true.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Symbol.MT2000.UserInterface;
using System.Windows.Forms;

namespace SIS
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	internal class Global
	{
		public static string AppPath
		{
		    get
		    {
		        return appPath;
		    }
		}
		public static string AppDataPath
		{
		    get
		    {
		        return appDataPath;
		    }
		}

		static string appPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
		/// <summary>
		/// This needs appPath initialized first, because static initializers run in textual order;
		/// an app folder ending in "SIS" yields ApplicationData plus "SIS".
		/// </summary>
		static string appDataPath = System.IO.Path.Combine(
				System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ),
				appPath.Substring(appPath.LastIndexOf(Path.DirectorySeparatorChar) + 1)
				);
		
		public static ArrayList batchItems;

		public static bool CommunicationOK = true;
		public Global()
		{
		}

	}
}
