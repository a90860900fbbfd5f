/*
 * Exposes the library's V6 packing base as a direct Pack call that builds a new package from
 * name-to-path pairs.
 */
using System.Collections.Generic;
using Gibbed.Volition.FileFormats;
using Gibbed.Volition.FileFormats.Package;
using Gibbed.Volition.Pack;

namespace Telsavio.ModInstaller
{
	public class CustomPacker : PackerBase<PackageFileV6, Entry>
	{
		public void Pack(IEnumerable<KeyValuePair<string, string>> files, string outputPath)
		{
			this.Build(new PackageFileV6(), files, outputPath);
		}

		public override int Main(string[] args)
		{
			return 0;
		}
	}
}
