using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telsavio.Tests
{
	public class UnpackerTests : GameTest
	{
		/// <summary>
		/// The stand-in Steam runs again as its own process, which writes the test's own registry
		/// to disk for the unpacker's process; before that, no game is found.
		/// </summary>
		[Fact]
		public void UnpacksEveryPackageOfTheChosenGame()
		{
			Assert.False(Directory.Exists(RunUnpacker("")));
			Run("Steam.exe", "\"" + Path.Combine(this.TempPath, "steam") + "\"", this.TempPath);
			var output = RunUnpacker("");
			Assert.Equal("SaintsRow3 stand-in game\n", File.ReadAllText(Path.Combine(output, "misc.vpp_pc", "readme.txt")));
			Assert.Equal("SaintsRow3 music\n", File.ReadAllText(Path.Combine(output, "streams.vpp_pc", "sounds.str2_pc", "sound_music.txt")));
			Assert.Equal(new[] { Path.Combine(output, "streams.vpp_pc", "streams.txt") }, Directory.GetFiles(Path.Combine(output, "streams.vpp_pc")));

			output = RunUnpacker("55370");
			Assert.Equal("SaintsRow3InitiationStation streams\n", File.ReadAllText(Path.Combine(output, "streams.vpp_pc", "streams.txt")));
		}

		/// <summary>
		/// Runs the unpacker's exe in a new working folder and returns its output folder.
		/// </summary>
		private string RunUnpacker(string arguments)
		{
			var workPath = Path.Combine(this.TempPath, Path.GetRandomFileName());
			Directory.CreateDirectory(workPath);
			Run("TelsavioRecursiveUnpacker.exe", arguments, workPath);
			return Path.Combine(workPath, "output");
		}

		private void Run(string exe, string arguments, string workPath)
		{
			exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
			var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				WorkingDirectory = workPath,
				UseShellExecute = false,
				RedirectStandardInput = true,
			};
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(this.TempPath, "registry");
			using (var process = Process.Start(startInfo))
			{
				process.StandardInput.Close();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}
	}
}
