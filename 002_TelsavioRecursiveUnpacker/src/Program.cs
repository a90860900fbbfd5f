/*
 * Finds a game install through the Windows registry, then unpacks each .vpp_pc archive in its
 * packfiles\pc\cache folder into a folder under "output". It then unpacks each .str2_pc file at
 * the top level of those results into a folder of its own. Main picks the game from an optional
 * argument, GetGamePath resolves the folder, and the two Gibbed unpackers do the extraction.
 */
using System;
using Gibbed.Volition.Pack.VPP;
using Gibbed.Volition.Pack.STR2;
using Gibbed.Volition.FileFormats;
using System.IO;

namespace Telsavio.RecursiveUnpacker
{
    /// <summary>
    /// These numbers are formatted into the uninstall registry key names that GetGamePath checks.
    /// </summary>
    public enum GameId: int
    {
        SaintsRow3 = 55230,
        SaintsRow3InitiationStation = 55370
    }

    class Program
    {
        public static string GetRegistryEntry(string key, string value)
        {
            // Registry.GetValue returns null when the key or value is missing, so callers test for
            // null; a value that is not a string would make the cast throw.
            return ((string)Microsoft.Win32.Registry.GetValue(key, value, null));
        }

        public static string GetGamePath(GameId gameId)
        {
            int id = (int)gameId;

            // The native key is tried before the Wow6432Node one, and the first non-null
            // InstallLocation is returned without checking that the folder exists.
            foreach (string key in new string[] {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {0}",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {0}"
                })
            {
                string installLocation = GetRegistryEntry(string.Format(key, id), "InstallLocation");

                if (installLocation != null)
                {
                    return installLocation;
                }
            }

            // The fallback builds a path under the launcher's own install folder and returns it
            // only if that directory exists.
            string steamInstallPath = GetRegistryEntry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam", "InstallPath");

            if (steamInstallPath == null)
            {
                steamInstallPath = GetRegistryEntry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Valve\Steam", "InstallPath");
            }

            if (steamInstallPath != null)
            {
                string steamPath = Path.Combine(
                    steamInstallPath, "steamapps", "common", gameId == GameId.SaintsRow3 ?
                    @"saints row the third" :
                    @"saints row the third - initiation station");

                if (Directory.Exists(steamPath))
                {
                    return steamPath;
                }
            }

            return null;
        }

        static void Main(string[] args)
        {
            GameId gameId = GameId.SaintsRow3;
            if (args.Length == 1)
            {
                // TryParse accepts a member name or a numeric value, such as "55370"; any other
                // text or number falls back to the base game without a message.
                if (Enum.TryParse<GameId>(args[0], out gameId) == false || Enum.IsDefined(typeof(GameId), gameId) == false)
                {
                    gameId = GameId.SaintsRow3;
                }
                else
                {
                    Console.WriteLine("Selected game: {0}", gameId);
                }
            }
            // GetGamePath returns null when no install is found, and the tool then stops with a
            // message.
            string gamePath = GetGamePath(gameId);
            if (gamePath == null)
            {
                Console.WriteLine("Could not find {0} install.", gameId);
                Console.ReadLine();
                return;
            }
            string clientDataPath = Path.Combine(gamePath, @"packfiles", @"pc", @"cache");

            // GetFiles throws if the cache folder is missing, and the extension test below is
            // case-sensitive, so ".VPP_PC" would be skipped.
            string[] vppFiles = Directory.GetFiles(clientDataPath);
            foreach (string filePath in vppFiles)
            {
                string fileName = Path.GetFileName(filePath);
                string fileExt = Path.GetExtension(fileName);
                if (fileExt != ".vpp_pc")
                {
                    continue;
                }
                Console.WriteLine("Extracting {0}...", fileName);
                // The path is relative to the working directory, one folder per archive, named
                // with its extension, for example output\a.vpp_pc.
                Directory.CreateDirectory(Path.Combine("output", fileName));
                var vpp_unpacker = new Gibbed.Volition.Pack.VPP.Unpacker<Gibbed.Volition.FileFormats.PackageFileV6>();
                vpp_unpacker.Main(new string[] {"-o", filePath, Path.Combine("output", fileName)});

                // Only top-level files are listed, so .str2_pc files inside subfolders are not
                // unpacked.
                string[] unpackedFiles = Directory.GetFiles(Path.Combine("output", fileName));
                foreach (string unpackedFilePath in unpackedFiles)
                {
                    string unpackedFileName = Path.GetFileName(unpackedFilePath);
                    string unpackedFileExt = Path.GetExtension(unpackedFileName);
                    if (unpackedFileExt != ".str2_pc")
                    {
                        continue;
                    }
                    Console.WriteLine("Extracting {0}\\{1}...", fileName, unpackedFileName);
                    // For b.str2_pc this gives b.str2_pc.tmp; the move must come first because a
                    // directory cannot be created at the path of an existing file.
                    string temp_filePath = Path.ChangeExtension(unpackedFilePath, ".str2_pc.tmp");
                    File.Move(unpackedFilePath, temp_filePath);
                    Directory.CreateDirectory(unpackedFilePath);
                    var str2_unpacker = new Gibbed.Volition.Pack.STR2.Unpacker<Gibbed.Volition.FileFormats.PackageFileV6>();
                    str2_unpacker.Main(new string[] { "-o", temp_filePath, unpackedFilePath });
                    // The temporary file is removed only after a successful unpack, leaving just
                    // the directory.
                    File.Delete(temp_filePath);
                }
            }
            Console.WriteLine("done.");
            // Waits for Enter so the console stays open.
            Console.ReadLine();
        }
    }
}
