/*
 * Helpers for SHA1 hashing, locating a game's install folder through the registry, and finding
 * files inside it. GetGamePath first tries the uninstall registry keys named after the GameId's
 * integer value, then falls back to a folder under the launcher's install path. FindFile calls
 * GetGamePath on every call, so each lookup also writes to the log, and then checks the game root
 * and the packfiles\pc\cache folder. The hash methods share one provider and replace it after an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Telsavio.ModInstaller
{
	internal static class Utility
	{
		/// <summary>
		/// Shared by every hash call and replaced whenever a ComputeHash call throws.
		/// </summary>
		private static SHA1CryptoServiceProvider SHA1Provider = new SHA1CryptoServiceProvider();

		/// <summary>
		/// Each line is split on single spaces: token 0 is the hash, stored in uppercase, and token
		/// 1 is the file name, used as a case-insensitive key. A duplicate name throws from Add.
		/// </summary>
		public static Dictionary<string, string> LoadHashFile(string file)
		{
			var files = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			var lines = File.ReadAllLines(file);
			foreach (var line in lines)
			{
				var parts = line.Split(' ');
				files.Add(parts[1], parts[0].ToUpperInvariant());
			}
			return files;
		}

		public static string GenerateSHA1Hash(Stream input, bool retry = true)
		{
			try
			{
				var hash = SHA1Provider.ComputeHash(input);
				input.Close();
				// BitConverter gives "AB-CD-..."; removing the dashes leaves 40 uppercase hex
				// characters.
				return BitConverter.ToString(hash).Replace("-", "");
			}
			catch
			{
				// The provider is shared across calls, so after any failure it is replaced before
				// the one retry, which hashes the stream again from its start.
				SHA1Provider = new SHA1CryptoServiceProvider();
				if (retry == false)
				{
					throw;
				}
				// Rewinding needs a seekable stream. The retry passes false, so a second failure
				// is rethrown.
				input.Position = 0;
				return GenerateSHA1Hash(input, false);
			}
		}

		public static string GenerateSHA1Hash(string input)
		{
			var bytes = Encoding.UTF8.GetBytes(input);
			return GenerateSHA1Hash(bytes);
		}

		public static string GenerateSHA1Hash(byte[] input)
		{
			try
			{
				var hash = SHA1Provider.ComputeHash(input);
				return BitConverter.ToString(hash).Replace("-", "");
			}
			catch
			{
				SHA1Provider = new SHA1CryptoServiceProvider();
				// Hashes again with the new provider.
				return GenerateSHA1Hash(input);
			}
		}

		public static string GetGamePath(GameId gameId)
		{
			// The enum's integer value is put into {0} in each key name below.
			int id = (int)gameId;
			Program.logWriter.WriteLine("Checking for registry entry for game: {0}", gameId);
			string[] registryPaths =
			{
				@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {0}",
				@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {0}"
			};

			// The Wow6432Node key is the second place checked; the first key that has an
			// InstallLocation wins.
			foreach (string registryPath in registryPaths)
			{
				var gamePath = GetRegistryEntry(string.Format(registryPath, id), "InstallLocation");
				if (gamePath != null)
				{
					Program.logWriter.WriteLine("Found registry entry for game: {0}. Path: {1}",
						gameId, gamePath);
					return gamePath;
				}
			}

			Program.logWriter.WriteLine("Could not find registry entry for game: {0}", gameId);

			Program.logWriter.WriteLine("Checking steam folder for game: {0}", gameId);
			// Fallback: the launcher's InstallPath, first under the plain key and then under
			// Wow6432Node.
			var steamPath = GetRegistryEntry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam", "InstallPath");
			if (steamPath == null)
			{
				steamPath = GetRegistryEntry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Valve\Steam", "InstallPath");
			}
			if (steamPath != null)
			{
				// Every GameId other than SaintsRow3 maps to the second folder name.
				var gameDir = gameId == GameId.SaintsRow3
					                   ? "saints row the third"
					                   : "saints row the third - initiation station";
				var gamePath = Path.Combine(steamPath, "steamapps", "common", gameDir);
				if (Directory.Exists(gamePath))
				{
					Program.logWriter.WriteLine("Found game inside steam directory: {0}. Path: {1}",
						gameId, gamePath);
					return gamePath;
				}
			}

			Program.logWriter.WriteLine("Could not find game: {0}", gameId);
			return null;
		}

		public static string GetRegistryEntry(string key, string value)
		{
			// Registry.GetValue returns null when the key is missing and returns the default null
			// when the value is missing, so both cases come back as null.
			return (string)Registry.GetValue(key, value, null);
		}

		public static string FindFile(GameId game, string file)
		{
			var gamePath = GetGamePath(game);
			string[] searchPaths = null;
			switch (game)
			{
				case GameId.SaintsRow3:
				{
					searchPaths = new[]
					{
						Path.Combine("packfiles", "pc", "cache")
					};
					break;
				}

				case GameId.SaintsRow3InitiationStation:
				{
					searchPaths = new[]
					{
						Path.Combine("packfiles", "pc", "cache")
					};
					break;
				}
			}

			// Stays null for any GameId not listed in the switch.
			if (searchPaths == null)
			{
				return null;
			}

			if (gamePath == null)
			{
				return null;
			}

			// The game root is checked before the search paths, so a file present in both places
			// resolves to the root copy; null is returned when it is in neither.
			var fullPath = Path.Combine(gamePath, file);
			if (File.Exists(fullPath) == true)
			{
				return fullPath;
			}

			foreach (string path in searchPaths)
			{
				fullPath = Path.Combine(gamePath, path, file);
				if (File.Exists(fullPath) == true)
				{
					return fullPath;
				}
			}

			return null;
		}
	}
}
