/*
 * Keeps a per-game mods folder under the game path: mods/archives holds verified copies of package
 * files, mods/extracted holds their unpacked contents, and mods/output receives rebuilt packages.
 * Update runs a check that hashes each archive copy against the game's packages.lst, discards bad
 * copies along with their extracted folders, then recopies them from the game install. Extract and
 * Build unpack a package with the V6 unpacker and repack its contents, overlaid with new files,
 * through CustomPacker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gibbed.Volition.FileFormats;
using Gibbed.Volition.Pack.VPP;

namespace Telsavio.ModInstaller
{
	public static class Archive
	{
		private const string MessageTitle = "Mod Installer for Saints Row: The Third";

		/// <summary>
		/// Returns null instead of a path when no archive copy has been made yet, which Extract
		/// treats as failure.
		/// </summary>
		public static string GetFile(GameId game, string file)
		{
			string path = Path.Combine(Utility.GetGamePath(game), "mods", "archives", file);
			if (!File.Exists(path))
			{
				return null;
			}
			return path;
		}

		public static bool IsExtracted(GameId game, string packageFile)
		{
			string outputPath = Path.Combine(Utility.GetGamePath(game), "mods", "extracted", packageFile);
			if (Directory.Exists(outputPath))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The unpacker is driven through its command-line entry point, given -o followed by the
		/// input and output paths.
		/// </summary>
		public static bool Extract(GameId game, string packageFile)
		{
			string outputPath = Path.Combine(Utility.GetGamePath(game), "mods", "extracted", packageFile);
			Directory.CreateDirectory(outputPath);

			string inputPath = GetFile(game, packageFile);
			if (inputPath == null)
			{
				return false;
			}

			Unpacker<PackageFileV6> unpacker = new Unpacker<PackageFileV6>();
			unpacker.Main(new string[] { "-o", inputPath, outputPath });
			return true;
		}

		/// <summary>
		/// Files in newFilePath replace extracted files of the same name and are added otherwise;
		/// e.g. extracted a.txt, b.txt plus new b.txt, c.txt packs a.txt, the new b.txt and c.txt.
		/// Only top-level files of each folder are read, and the package is written to mods/output
		/// under its own name.
		/// </summary>
		public static void Build(GameId game, string packageFile, string newFilePath)
		{
			// Keyed by file name, so packed entries come out sorted by name.
			SortedDictionary<string, string> files = new SortedDictionary<string, string>();
			string extractedPath = Path.Combine(Utility.GetGamePath(game), "mods", "extracted", packageFile);
			string outputPath = Path.Combine(Utility.GetGamePath(game), "mods", "output");
			Directory.CreateDirectory(outputPath);

			var localFiles = Directory.GetFiles(extractedPath);
			foreach (string file in localFiles)
			{
				files.Add(Path.GetFileName(file), file);
			}

			localFiles = Directory.GetFiles(newFilePath);
			foreach (string file in localFiles)
			{
				string name = Path.GetFileName(file);
				if (files.ContainsKey(name))
				{
					files[name] = file;
				}
				else
				{
					files.Add(name, file);
				}
			}

			var packer = new CustomPacker();
			packer.Pack(files, Path.Combine(outputPath, packageFile));
		}

		/// <summary>
		/// Always returns true; how the update went is reported by BackgroundUpdate through the
		/// dialog and message boxes.
		/// </summary>
		public static bool Update(GameId game)
		{
			var dlg = new ProgressDialog();
			dlg.RunTask(BackgroundUpdate, game);
			return true;
		}

		/// <summary>
		/// Returns null when the game folder is unknown or missing, otherwise the names from
		/// packages.lst whose archive copy is absent or whose SHA-1 differs. Mismatched copies are
		/// deleted so the later File.Copy, which does not overwrite, finds no existing file, and
		/// extracted folders of every bad package are removed so they get extracted afresh.
		/// </summary>
		static string[] BackgroundCheck(ProgressDialog dialog, object o)
		{
			GameId game = (GameId)o;
			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Checking archive files for {0}...", game);

			List<string> corruptArchives = new List<string>();
			if (Utility.GetGamePath(game) == "" || !Directory.Exists(Utility.GetGamePath(game)))
			{
				return null;
			}

			var modPath = Path.Combine(Utility.GetGamePath(game), "mods");
			var archivesPath = Path.Combine(modPath, "archives");
			var extractedPath = Path.Combine(modPath, "extracted");
			if (!Directory.Exists(archivesPath))
			{
				Directory.CreateDirectory(archivesPath);
			}

			// Read relative to the working directory, in a folder named after the enum member,
			// e.g. SaintsRow3.
			string path = Path.Combine(game.ToString(), "packages.lst");
			var hashes = Utility.LoadHashFile(path);
			dialog.SetProgressBarSettings(0, hashes.Count, 1, ProgressBarStyle.Continuous);
			foreach (string packageFile in hashes.Keys)
			{
				var filepath = Path.Combine(archivesPath, packageFile);
				dialog.SetText("Checking {0}...", packageFile);
				var extractedPackagePath = Path.Combine(extractedPath, packageFile);

				if (!File.Exists(filepath))
				{
					corruptArchives.Add(packageFile);
					if (Directory.Exists(extractedPackagePath))
					{
						Directory.Delete(extractedPackagePath, true);
					}
				}
				else
				{
					var hash = Utility.GenerateSHA1Hash(File.OpenRead(filepath));
					if (hashes[packageFile] != hash)
					{
						File.Delete(filepath);
						corruptArchives.Add(packageFile);
						if (Directory.Exists(extractedPackagePath))
						{
							Directory.Delete(extractedPackagePath, true);
						}
					}
				}
				dialog.Step();
			}

			return corruptArchives.ToArray();
		}

		/// <summary>
		/// Each failure path shows a message and exits the application instead of closing the
		/// dialog.
		/// </summary>
		static void BackgroundUpdate(ProgressDialog dialog, object o)
		{
			var corruptArchives = BackgroundCheck(dialog, o);
			if (corruptArchives == null)
			{
				MessageBox.Show(string.Format("Failed to find {0} directory.", o), MessageTitle);
				Application.Exit();
				return;
			}
			if (corruptArchives.Length == 0)
			{
				dialog.CloseDialog();
				return;
			}

			GameId game = (GameId)o;
			dialog.SetProgressBarSettings(0, 100, 1, ProgressBarStyle.Marquee);
			dialog.SetText("Copying {0} files to archive...", game);

			if (Utility.GetGamePath(game) == null || !Directory.Exists(Utility.GetGamePath(game)))
			{
				return;
			}

			var modPath = Path.Combine(Utility.GetGamePath(game), "mods");
			var archivesPath = Path.Combine(modPath, "archives");

			string path = Path.Combine(game.ToString(), "packages.lst");
			var hashes = Utility.LoadHashFile(path);
			dialog.SetProgressBarSettings(0, corruptArchives.Length, 1, ProgressBarStyle.Continuous);
			foreach (string packageFile in corruptArchives)
			{
				dialog.SetText("Copying {0}...", packageFile);

				var originalFilePath = Utility.FindFile(game, packageFile);
				if (originalFilePath == null)
				{
					MessageBox.Show(string.Format("A required file is missing.\r\nPlease verify the integrity of your game cache in Steam and try again.\r\n\r\nFile: {0}", packageFile), MessageTitle);
					Application.Exit();
					return;
				}
				// The game's own file is checked against the same list before copying, so a
				// changed install is reported rather than copied.
				var originalFileHash = Utility.GenerateSHA1Hash(File.OpenRead(originalFilePath));
				if (hashes[packageFile] != originalFileHash)
				{
					MessageBox.Show(string.Format("A required file could not be verified. It is either corrupt or there has been a game update.\r\nPlease verify the integrity of your game cache in Steam and check for an update to this program.\r\n\r\nFile: {0}\r\nOn disk hash: {1}\r\nExpected hash: {2}", originalFilePath, originalFileHash, hashes[packageFile]), MessageTitle);
					Application.Exit();
					return;
				}

				var filepath = Path.Combine(archivesPath, packageFile);
				File.Copy(originalFilePath, filepath);

				dialog.Step();
			}
			dialog.SetText("Done!");
			dialog.CloseDialog();
		}
	}

	public enum GameId
	{
		SaintsRow3 = 55230,
		SaintsRow3InitiationStation = 55370,
	};
}
