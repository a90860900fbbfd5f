using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gibbed.Volition.FileFormats;
using Gibbed.Volition.Pack.VPP;
using Telsavio.ModInstaller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telsavio.Tests
{
	/// <summary>
	/// Installs both stand-in games under a new Steam folder, from the working folder that holds
	/// the shipped packages.lst files, as the installer is started.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string TempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		protected GameTest()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Assert.Equal(0, Steam.Program.Main(new[] { Path.Combine(this.TempPath, "steam") }));
			Program.OutputPath = null;
		}

		public void Dispose()
		{
			Program.OutputPath = null;
			Directory.Delete(this.TempPath, true);
		}

		protected static string GamePath(GameId game, params string[] parts)
		{
			return Path.Combine(Utility.GetGamePath(game), Path.Combine(parts));
		}

		protected static string CachePath(GameId game, string package)
		{
			return GamePath(game, "packfiles", "pc", "cache", package);
		}

		protected string CreateFolder(params string[] files)
		{
			var folder = Path.Combine(this.TempPath, Path.GetRandomFileName());
			for (int i = 0; i < files.Length; i += 2)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, files[i])));
				File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
			}
			return folder;
		}

		/// <summary>
		/// Unpacks into a folder beside the package, named after it with ".unpacked" added, and
		/// returns each entry's name and text in name order.
		/// </summary>
		protected static Dictionary<string, string> Unpack(string package)
		{
			var folder = package + ".unpacked";
			new Unpacker<PackageFileV6>().Main(new[] { "-o", package, folder });
			return Directory.GetFiles(folder).OrderBy(file => file).ToDictionary(Path.GetFileName, File.ReadAllText);
		}
	}
}
