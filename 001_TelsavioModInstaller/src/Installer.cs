/*
 * Installs mods by rebuilding game package files and copying them over the game's copies, and
 * restores the game from the archives kept under mods\archives. Each public entry point creates a
 * ProgressDialog and passes RunTask a background method plus its arguments; those methods get the
 * arguments back as objects and cast them. A mod package file is unzipped into a fresh temp folder
 * and then goes through the same folder install, called with closeWindow false so the dialog stays
 * open for cleanup. Results go to Program.OutputPath when it is set, otherwise over the file
 * Utility.FindFile locates in the game.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace Telsavio.ModInstaller
{
	public static class Installer
	{
		public static void InstallFromFolder(string folder, GameId game)
		{
			var progressDialog = new ProgressDialog();
			progressDialog.RunTask(BackgroundInstallFromFolder, folder, game);
		}

		public static void InstallFromFile(string file, GameId game)
		{
			var progressDialog = new ProgressDialog();
			progressDialog.RunTask(BackgroundInstallFromFile, file, game);
		}

		/// <summary>
		/// Matches the three-argument callback passed to RunTask and closes the dialog when the
		/// install finishes.
		/// </summary>
		private static void BackgroundInstallFromFolder(ProgressDialog dialog, object o, object p)
		{
			BackgroundInstallFromFolder(dialog, o, p, true);
		}

		/// <summary>
		/// closeWindow false leaves the dialog open so the caller can keep reporting on it.
		/// </summary>
		private static void BackgroundInstallFromFolder(ProgressDialog dialog, object o, object p, bool closeWindow)
		{
			var folder = (string)o;
			var game = (GameId)p;

			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Building new game data...");
			// Only direct subfolders are used, and each folder's name is the package file name to
			// rebuild; loose files in the root are ignored.
			var packageFolders = Directory.GetDirectories(folder);
			// One progress step per package folder, advanced after each copy.
			dialog.SetProgressBarSettings(0, packageFolders.Length, 1, ProgressBarStyle.Continuous);
			var outputDir = Path.Combine(Utility.GetGamePath(game), "mods", "output");
			foreach (string packageFolder in packageFolders)
			{
				var packageName = Path.GetFileName(packageFolder);
				var packagePath = Archive.GetFile(game, packageName);
				// A package is extracted only when it is not extracted already. When its file
				// cannot be found, the method returns at once: earlier folders stay installed, and
				// the output cleanup, the "Done!" text and closing the dialog are all skipped.
				if (Archive.IsExtracted(game, packageName) == false)
				{
					if (packagePath == null)
					{
						MessageBox.Show(string.Format("Unable to find package file {0}. Aborting...", packageName),
							"Mod Installer for Saints Row: The Third");
						return;
					}

					Archive.Extract(game, packageName);
				}

				// The copies below read the built package from mods\output\<packageName> under the
				// game path.
				Archive.Build(game, packageName, packageFolder);
				if (Program.OutputPath != null)
				{
					// Overwrite is true, so a file from an earlier install is replaced.
					File.Copy(Path.Combine(outputDir, packageName), Path.Combine(Program.OutputPath, packageName), true);
				}
				else
				{
					File.Copy(Path.Combine(outputDir, packageName), Utility.FindFile(game, packageName), true);
				}
				dialog.Step();
			}
			// A mod without package folders builds nothing, so mods\output may not exist.
			if (Directory.Exists(outputDir) == true)
			{
				Directory.Delete(outputDir, true);
			}
			dialog.SetText("Done!");
			if (closeWindow == true)
			{
				dialog.CloseDialog();
			}
		}

		private static void BackgroundInstallFromFile(ProgressDialog dialog, object o, object p)
		{
			var file = (string)o;
			var game = (GameId)p;
			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Unpacking mod package...");
			// GetTempFileName creates an empty file with a unique name; deleting it and creating a
			// directory under the same name yields a new, empty folder.
			var tempDir = Path.GetTempFileName();
			File.Delete(tempDir);
			Directory.CreateDirectory(tempDir);
			var tempRoot = Path.GetFullPath(tempDir);
			// The trailing separator matters for the prefix check below: with root C:\T\tmp5.tmp,
			// the path C:\T\tmp5.tmpX\a would match without it, but does not match C:\T\tmp5.tmp\.
			if (tempRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
			{
				tempRoot += Path.DirectorySeparatorChar;
			}
			using (var zipStream = new ZipInputStream(File.OpenRead(file)))
			{
				byte[] buffer = new byte[4096];
				ZipEntry entry;
				while ((entry = zipStream.GetNextEntry()) != null)
				{
					var name = entry.Name;
					var outputPath = Path.GetFullPath(Path.Combine(tempDir, name));
					// Entries whose resolved path falls outside the temp folder, such as a name
					// starting with "..\", are skipped.
					if (outputPath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase) == false)
					{
						continue;
					}
					var directory = Path.GetDirectoryName(outputPath);
					// The parent folder is created for every entry, but only file entries get
					// written.
					Directory.CreateDirectory(directory);
					if (entry.IsFile == true)
					{
						using (FileStream streamWriter = File.Create(outputPath))
						{
							// Copies the current entry's data from the zip stream, reusing the one
							// buffer.
							ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
						}
					}
				}
			}

			BackgroundInstallFromFolder(dialog, tempDir, game, false);
			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Cleaning up...");
			Directory.Delete(tempDir, true);
			dialog.CloseDialog();
		}

		public static void ResetGame(GameId game)
		{
			var progressDialog = new ProgressDialog();
			progressDialog.RunTask(BackgroundResetGame, game);
		}

		/// <summary>
		/// Copies every .vpp_pc file in mods\archives over the matching game file, or into
		/// OutputPath when it is set, one progress step per archive.
		/// </summary>
		private static void BackgroundResetGame(ProgressDialog dialog, object o)
		{
			var game = (GameId)o;
			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Restoring original game data...");
			var archiveDir = Path.Combine(Utility.GetGamePath(game), "mods", "archives");
			var archives = Directory.GetFiles(archiveDir, "*.vpp_pc");
			dialog.SetProgressBarSettings(0, archives.Length, 1, ProgressBarStyle.Continuous);
			foreach (string archive in archives)
			{
				string file = Path.GetFileName(archive);
				if (Program.OutputPath != null)
				{
					File.Copy(archive, Path.Combine(Program.OutputPath, file), true);
				}
				else
				{
					File.Copy(archive, Utility.FindFile(game, file), true);
				}
				dialog.Step();
			}
			dialog.SetText("Done!");
			dialog.CloseDialog();
		}
	}
}
