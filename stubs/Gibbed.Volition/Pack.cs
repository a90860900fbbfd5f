// Stand-in for the outside Gibbed.Volition library's packer and unpackers: see FileFormats.cs.
using System.Collections.Generic;
using System.IO;
using Gibbed.Volition.FileFormats;
using Gibbed.Volition.FileFormats.Package;

namespace Gibbed.Volition.Pack
{
	public abstract class PackerBase<TPackage, TEntry>
		where TPackage : PackageFileV6
		where TEntry : Entry, new()
	{
		public abstract int Main(string[] args);

		/// <summary>
		/// Writes each file of the name and source path pairs, in their order, into a new package.
		/// </summary>
		protected void Build(TPackage package, IEnumerable<KeyValuePair<string, string>> files, string outputPath)
		{
			var data = new List<byte[]>();
			long offset = 0;
			foreach (var file in files)
			{
				var bytes = File.ReadAllBytes(file.Value);
				package.Entries.Add(new TEntry { Name = file.Key, Offset = offset, Size = bytes.Length });
				data.Add(bytes);
				offset += bytes.Length;
			}

			using (var output = File.Create(outputPath))
			{
				package.Serialize(output);
				foreach (var bytes in data)
				{
					output.Write(bytes, 0, bytes.Length);
				}
			}
		}
	}

	/// <summary>
	/// Main takes "-o" to overwrite existing files, the package path and the output folder, and
	/// writes every entry into that folder under its name.
	/// </summary>
	public abstract class UnpackerBase<TPackage>
		where TPackage : PackageFileV6, new()
	{
		public int Main(string[] args)
		{
			var overwrite = false;
			var paths = new List<string>();
			foreach (var arg in args)
			{
				if (arg == "-o")
				{
					overwrite = true;
				}
				else
				{
					paths.Add(arg);
				}
			}

			using (var input = File.OpenRead(paths[0]))
			{
				var package = new TPackage();
				package.Deserialize(input);
				var dataStart = input.Position;
				var reader = new BinaryReader(input);
				Directory.CreateDirectory(paths[1]);
				foreach (var entry in package.Entries)
				{
					var outputPath = Path.Combine(paths[1], entry.Name);
					if (overwrite == false && File.Exists(outputPath) == true)
					{
						continue;
					}
					input.Position = dataStart + entry.Offset;
					File.WriteAllBytes(outputPath, reader.ReadBytes((int)entry.Size));
				}
			}
			return 0;
		}
	}
}

namespace Gibbed.Volition.Pack.VPP
{
	public class Unpacker<TPackage> : UnpackerBase<TPackage>
		where TPackage : PackageFileV6, new()
	{
	}
}

namespace Gibbed.Volition.Pack.STR2
{
	public class Unpacker<TPackage> : UnpackerBase<TPackage>
		where TPackage : PackageFileV6, new()
	{
	}
}
