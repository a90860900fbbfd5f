/*
 * Tests the mod installer against the Steam folder and games that the GameTest base installs
 * before each test. They cover the backups Archive.Update makes, installing from a zip mod package
 * or from a folder, resetting from those backups, loading packages.lst hash files, SHA1 hashing
 * over a stream whose reads fail, and finding the game and its files. Package contents are checked
 * by unpacking them with GameTest.Unpack, and Program.OutputPath is null at the start of each
 * test.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Telsavio.ModInstaller;
using Xunit;

namespace Telsavio.Tests
{
	public class InstallerTests : GameTest
	{
		[Fact]
		public void StartupCheckBacksUpEveryListedPackage()
		{
			Archive.Update(GameId.SaintsRow3);

			foreach (var package in new[] { "misc.vpp_pc", "streams.vpp_pc" })
			{
				Assert.Equal(File.ReadAllBytes(CachePath(GameId.SaintsRow3, package)),
					File.ReadAllBytes(Archive.GetFile(GameId.SaintsRow3, package)));
			}
		}

		[Fact]
		public void StartupCheckReplacesMismatchedBackupAndItsExtractedFolder()
		{
			Archive.Update(GameId.SaintsRow3);
			// Makes the misc backup differ from the game's package so the next Update must replace
			// it; its extracted folder must then be removed, while the extracted folder of
			// streams.vpp_pc, whose backup is untouched, must stay.
			File.WriteAllText(Archive.GetFile(GameId.SaintsRow3, "misc.vpp_pc"), "corrupt");
			var staleFolder = GamePath(GameId.SaintsRow3, "mods", "extracted", "misc.vpp_pc");
			var currentFolder = GamePath(GameId.SaintsRow3, "mods", "extracted", "streams.vpp_pc");
			Directory.CreateDirectory(staleFolder);
			Directory.CreateDirectory(currentFolder);

			Archive.Update(GameId.SaintsRow3);

			Assert.Equal(File.ReadAllBytes(CachePath(GameId.SaintsRow3, "misc.vpp_pc")),
				File.ReadAllBytes(Archive.GetFile(GameId.SaintsRow3, "misc.vpp_pc")));
			Assert.False(Directory.Exists(staleFolder));
			Assert.True(Directory.Exists(currentFolder));
		}

		[Fact]
		public void InstallFromModPackageRebuildsThePackageInTheGame()
		{
			Archive.Update(GameId.SaintsRow3);
			var escapedName = Path.GetRandomFileName();
			var modFile = Path.Combine(this.TempPath, "test.sr3mod");
			using (var zip = new ZipOutputStream(File.Create(modFile)))
			{
				// The last name leads out of the extraction folder; the test later checks that no
				// file of that random name appears in the system temp folder.
				foreach (var name in new[] { "misc.vpp_pc/strings.txt", "misc.vpp_pc/new.txt", "../" + escapedName })
				{
					zip.PutNextEntry(new ZipEntry(name));
					var bytes = System.Text.Encoding.UTF8.GetBytes("modded " + name);
					zip.Write(bytes, 0, bytes.Length);
				}
			}

			Installer.InstallFromFile(modFile, GameId.SaintsRow3);

			var entries = Unpack(CachePath(GameId.SaintsRow3, "misc.vpp_pc"));
			// readme.txt comes through unchanged from the game's package, strings.txt is replaced
			// and new.txt is added, all in name order.
			Assert.Equal(new[] { "new.txt", "readme.txt", "strings.txt" }, entries.Keys);
			Assert.Equal("SaintsRow3 stand-in game\n", entries["readme.txt"]);
			Assert.Equal("modded misc.vpp_pc/strings.txt", entries["strings.txt"]);
			Assert.Equal("modded misc.vpp_pc/new.txt", entries["new.txt"]);
			Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), escapedName)));
			// With OutputPath null the rebuilt package goes into the game's cache, and no
			// mods/output folder may remain.
			Assert.False(Directory.Exists(GamePath(GameId.SaintsRow3, "mods", "output")));
		}

		[Fact]
		public void InstallFromFolderWritesToTheOutputPath()
		{
			Archive.Update(GameId.SaintsRow3InitiationStation);
			var original = File.ReadAllBytes(CachePath(GameId.SaintsRow3InitiationStation, "streams.vpp_pc"));
			// Sends rebuilt packages to this folder instead of the game's cache, so the final
			// assertion expects the cache copy to be unchanged.
			Program.OutputPath = Path.Combine(this.TempPath, "output");
			Directory.CreateDirectory(Program.OutputPath);
			// A folder with no package subfolder is installed first; it has to go through without
			// an exception before the real install.
			Installer.InstallFromFolder(CreateFolder("readme.txt", "no package folders"), GameId.SaintsRow3InitiationStation);

			Installer.InstallFromFolder(CreateFolder("streams.vpp_pc/streams.txt", "modded streams"), GameId.SaintsRow3InitiationStation);

			var package = Path.Combine(Program.OutputPath, "streams.vpp_pc");
			Assert.Equal("modded streams", Unpack(package)["streams.txt"]);
			// The str2_pc package nested in streams.vpp_pc is unpacked again to check that its
			// content survived the rebuild.
			Assert.Equal("SaintsRow3InitiationStation music\n", Unpack(Path.Combine(package + ".unpacked", "sounds.str2_pc"))["sound_music.txt"]);
			Assert.Equal(original, File.ReadAllBytes(CachePath(GameId.SaintsRow3InitiationStation, "streams.vpp_pc")));
		}

		[Fact]
		public void ResetPutsTheBackedUpPackagesBack()
		{
			Archive.Update(GameId.SaintsRow3);
			var original = File.ReadAllBytes(CachePath(GameId.SaintsRow3, "misc.vpp_pc"));
			File.WriteAllText(CachePath(GameId.SaintsRow3, "misc.vpp_pc"), "modded");

			Installer.ResetGame(GameId.SaintsRow3);

			Assert.Equal(original, File.ReadAllBytes(CachePath(GameId.SaintsRow3, "misc.vpp_pc")));
		}

		[Fact]
		public void HashFileKeysIgnoreCaseAndHashesAreUpperCase()
		{
			var file = Path.Combine(this.TempPath, "packages.lst");
			File.WriteAllText(file, "abc012 Misc.vpp_pc\n");

			var hashes = Utility.LoadHashFile(file);

			// Shows that the name is looked up ignoring case and that the hash "abc012" comes back
			// as "ABC012".
			Assert.Equal("ABC012", hashes["misc.VPP_PC"]);
		}

		/// <summary>
		/// Every read after the first fails, as a disk read error would, for as many reads as given.
		/// </summary>
		[Fact]
		public void HashIsRetriedOnceFromTheStartOfTheStream()
		{
			var bytes = new byte[10000];
			var expected = Utility.GenerateSHA1Hash(bytes);

			// With one failure the first pass throws, the retry starts again at position 0 and
			// succeeds; with int.MaxValue failures the retry throws as well and the IOException
			// escapes.
			Assert.Equal(expected, Utility.GenerateSHA1Hash(new FailingStream(bytes, 1)));
			Assert.Throws<IOException>(() => Utility.GenerateSHA1Hash(new FailingStream(bytes, int.MaxValue)));
			Assert.Equal(expected, Utility.GenerateSHA1Hash(new MemoryStream(bytes)));
		}

		private class FailingStream : MemoryStream
		{
			/// <summary>
			/// Number of reads still to fail; the first read at position 0 is let through without
			/// using one up.
			/// </summary>
			private int failures;

			public FailingStream(byte[] bytes, int failures) : base(bytes)
			{
				this.failures = failures;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Any read at a position past 0 throws while failures remain, including the read
				// that finds the end of the stream.
				if (this.Position > 0 && this.failures-- > 0)
				{
					throw new IOException("read error");
				}
				return base.Read(buffer, offset, count);
			}
		}

		[Fact]
		public void GameIsFoundInTheSteamFolderAndFilesInTheGameRootFirst()
		{
			var gamePath = Utility.GetGamePath(GameId.SaintsRow3);
			// With the game's uninstall key gone, the path has to be found under the Steam folder
			// instead, which the first assertion checks.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App 55230");

			Assert.Equal(Path.Combine(this.TempPath, "steam", "steamapps", "common", "saints row the third"), Utility.GetGamePath(GameId.SaintsRow3));
			File.WriteAllText(Path.Combine(gamePath, "misc.vpp_pc"), "root copy");
			// A copy in the game root is chosen over the cache, while streams.vpp_pc, which is
			// only in the cache, resolves to its cache path.
			Assert.Equal(Path.Combine(gamePath, "misc.vpp_pc"), Utility.FindFile(GameId.SaintsRow3, "misc.vpp_pc"));
			Assert.Equal(CachePath(GameId.SaintsRow3, "streams.vpp_pc"), Utility.FindFile(GameId.SaintsRow3, "streams.vpp_pc"));
		}
	}
}
