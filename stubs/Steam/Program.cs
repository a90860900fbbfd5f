// Stand-in for Steam and the game, which are not rebuilt here: installs two small stand-in games
// under a Steam folder the way Steam lays them out, with placeholder executables and a few small
// packages in the stand-in format of stubs/Gibbed.Volition, and writes the registry values that
// Steam writes. Mono keeps that registry in the folder that MONO_REGISTRY_PATH names.
using System;
using System.Collections.Generic;
using System.IO;
using Gibbed.Volition.FileFormats;
using Gibbed.Volition.FileFormats.Package;
using Gibbed.Volition.Pack;
using Microsoft.Win32;

namespace Steam
{
	public static class Program
	{
		// GameId name, Steam app id, folder under steamapps\common, executable.
		private static readonly string[][] Games =
		{
			new[] { "SaintsRow3", "55230", "saints row the third", "saintsrowthethird.exe" },
			new[] { "SaintsRow3InitiationStation", "55370", "saints row the third - initiation station", "InitiationStation.exe" },
		};

		/// <summary>
		/// Arguments: the Steam folder, then the GameId names of the games to install (all when
		/// none is given).
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("Usage: Steam.exe <steam folder> [GameId name...]");
				return 1;
			}

			var steamPath = Path.GetFullPath(args[0]);
			foreach (var game in Games)
			{
				if (args.Length > 1 && Array.IndexOf(args, game[0], 1) < 0)
				{
					continue;
				}

				var gamePath = Path.Combine(steamPath, "steamapps", "common", game[2]);
				Install(gamePath, game[0], game[3]);
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App " + game[1],
					"InstallLocation", gamePath);
				Console.WriteLine("Installed {0} in {1}", game[0], gamePath);
			}
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam", "InstallPath", steamPath);
			return 0;
		}

		private static void Install(string gamePath, string name, string executable)
		{
			var cachePath = Path.Combine(gamePath, "packfiles", "pc", "cache");
			var sourcePath = Path.Combine(gamePath, "download");
			Directory.CreateDirectory(cachePath);
			Directory.CreateDirectory(sourcePath);
			File.WriteAllBytes(Path.Combine(gamePath, executable), new byte[0]);

			var packer = new Packer();
			packer.Pack(Path.Combine(sourcePath, "sounds.str2_pc"), sourcePath,
				"sound_common.txt", name + " common sounds\n",
				"sound_music.txt", name + " music\n");
			packer.Pack(Path.Combine(cachePath, "misc.vpp_pc"), sourcePath,
				"readme.txt", name + " stand-in game\n",
				"strings.txt", "hello=Hello\ngoodbye=Goodbye\n");
			packer.Pack(Path.Combine(cachePath, "streams.vpp_pc"), sourcePath,
				"streams.txt", name + " streams\n",
				"sounds.str2_pc", null);
			Directory.Delete(sourcePath, true);
		}

		private class Packer : PackerBase<PackageFileV6, Entry>
		{
			/// <summary>
			/// Takes pairs of entry name and text; a null text packs the file of that name already
			/// in the source folder.
			/// </summary>
			public void Pack(string outputPath, string sourcePath, params string[] entries)
			{
				var files = new List<KeyValuePair<string, string>>();
				for (int i = 0; i < entries.Length; i += 2)
				{
					var file = Path.Combine(sourcePath, entries[i]);
					if (entries[i + 1] != null)
					{
						File.WriteAllText(file, entries[i + 1]);
					}
					files.Add(new KeyValuePair<string, string>(entries[i], file));
				}
				this.Build(new PackageFileV6(), files, outputPath);
			}

			public override int Main(string[] args)
			{
				return 0;
			}
		}
	}
}
