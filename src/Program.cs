/*
 * Starts the Windows Forms application: it installs a handler for UI-thread exceptions, may show
 * an update dialog driven by command-line arguments, then derives the install folder, version and
 * window title and creates the logger. It loads settings and, only if that works, opens the fiscal
 * printer on the configured COM port and asks it for device info. The main form always runs, told
 * by a flag whether startup succeeded. Other code reads this shared state through the static
 * properties, which are empty until Main fills them.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;
using System.Linq;
using System.Globalization;

using NorsaRia.GUI;
using NorsaRia.Utils;

namespace NorsaRia
{
	static class Program
	{
		private static string applicationPath = null;
		private static Settings settings;
		private static MainForm mainForm = null;
		private static string formText;
		public static string FiscalSerial ;
		private static GenericFiscalPrinter fiscalPrinter = null;

		private static string applicationVersion;

		public static string ApplicationPath
		{
			get { return applicationPath; }
		}

		public static NorsaRia.GUI.MainForm MainForm
		{
			get { return mainForm; }
		}
		public static NorsaRia.Utils.Settings Settings
		{
			get { return settings; }
		}
		public static string FormText
		{
			get { return formText; }
		}
		public static string SettingsPath
		{
			get
			{
				// The config file sits in the same folder as the executable, so ApplicationPath
				// must be set before this is read.
				return string.Format(CultureInfo.InvariantCulture, "{0}\\NorsaRia.config.xml", ApplicationPath);
			}
		}

		public static GenericFiscalPrinter FiscalPrinter
		{
			get { return fiscalPrinter; }
		}

		public static string ApplicationVersion
		{
			get { return applicationVersion; }
		}




		public static Logger Logger = null;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Installed first so that exceptions raised in the update dialog below are also
			// caught.
			Application.ThreadException += new ThreadExceptionEventHandler(new ThreadExceptionHandler().Application_ThreadException);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			if (args.Count() >= 2)
			{
				// The dialog is shown only when the first argument is exactly "OK" and a second,
				// non-empty argument is passed.
				if (args[0] == "OK" && !String.IsNullOrEmpty(args[1]))
				{
					using (UpdateReusitForm urf=new UpdateReusitForm(args[1]))
					{
						urf.ShowDialog();
					}					
				}
			}
		

			applicationPath = Path.GetDirectoryName(Application.ExecutablePath);

			System.Version v = Assembly.GetExecutingAssembly().GetName().Version;
			applicationVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", v.Major, v.Minor);

			formText = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", Application.ProductName, applicationVersion);

			Logger = new Logger();
			settings = new Settings();
			// if settings load is not OK we cannot proceed!
			bool settingsLoadStatus = LoadSettings();
			if (settingsLoadStatus)
			{
				// test if fiscal printer is connected and responds on the configured COM port
				fiscalPrinter = GenericFiscalPrinter.GetFiscalPrinterInstance("DATECS", Program.settings.FiscalPrinter.ComPort, 115200);
				CommunicationStatus fpStatus = fiscalPrinter.GetDeviceInfo(false);
				// The else belongs to the inner if, so only a communication error clears the flag,
				// and any other error leaves startup marked as successful.
				if (fpStatus.HasError)
					if (fpStatus.ErrorType == CommunicationErrorType.CommnuincationError)
					{
						MessageBox.Show(string.Join("\r\n", fpStatus.Errors), FormText, MessageBoxButtons.OK, MessageBoxIcon.Error);
						settingsLoadStatus = false;
					}
					else
						settingsLoadStatus = true;
			}

			// The form is created even when startup failed, and it gets the flag instead.
			mainForm = new NorsaRia.GUI.MainForm(settingsLoadStatus);
			Application.Run(mainForm);
		}

		public static Validation SaveSettings()
		{
			return settings.Save();
		}

		public static bool LoadSettings()
		{
			// Load assigns the static field through its out parameter, so later SaveSettings calls
			// act on the loaded object.
			return settings.Load(out settings);
		}


	}

	class ThreadExceptionHandler
	{
		public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			try
			{
				// No log yet while the update confirmation shows: Main creates the logger after it.
				if (Program.Logger != null)
					Program.Logger.WriteMessage(DateTime.Now, typeof(Program), "ThreadExceptionHandler Error occured while executing program", e.Exception);
				MessageBox.Show(string.Format("Unexpected error: {0}", e.Exception.Message), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The empty catch below keeps a failure in logging, showing the message or
				// restarting from raising a new exception in this handler.
				Application.Restart();
			}
			catch
			{
			}
		}
	}
}
