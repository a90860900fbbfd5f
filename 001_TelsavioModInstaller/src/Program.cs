/*
 * Entry point: reads command-line switches into static state, then runs MainForm. OutputPath is
 * read by Installer, ExpertMode is passed to the form, and logWriter is the log shared across the
 * program.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Telsavio.ModInstaller
{
	public static class Program
	{
		public static string OutputPath = null;
		public static bool ExpertMode = false;
		/// <summary>
		/// Opened when the class initializes, relative to the working directory, and truncated on
		/// each run.
		/// </summary>
		public static StreamWriter logWriter = new StreamWriter("modinstaller.log", false);

		[STAThread]
		private static void Main(string[] args)
		{
			// AutoFlush writes each log line to the file as soon as it is written.
			logWriter.AutoFlush = true;
			for (int i = 0; i < args.Length; ++i)
			{
				var arg = args[i];
				// "--output=C:\mods" gives two parts; "--output=" gives one part and
				// "--output=a=b" gives three, so both of those show usage.
				var parts = arg.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);
				// Matching is case-insensitive; any unknown switch shows usage and exits without
				// opening the form.
				switch (parts[0].ToLowerInvariant())
				{
					case "--output":
					{
						if (parts.Length != 2)
						{
							Usage();
							return;
						}

						OutputPath = parts[1];
						if (Directory.Exists(OutputPath) == false)
						{
							Directory.CreateDirectory(OutputPath);
						}
						break;
					}

					case "--expert":
					{
						ExpertMode = true;
						break;
					}

					default:
					{
						Usage();
						return;
					}
				}
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(ExpertMode));
		}

		private static void Usage()
		{
			MessageBox.Show("Command line parameters:\r\n" +
				"--output=<path> - output the newly built package files to this directory instead of the game dir\r\n" +
				"--expert - enable installing mods from folders",
				"Mod Installer for Saints Row: The Third");
		}
	}
}
