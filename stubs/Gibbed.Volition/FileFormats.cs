// Stand-in for the outside Gibbed.Volition library, which no registry serves: a small working
// replacement with a simple package format of its own, written from the mod installer's and the
// recursive unpacker's calls. It does not read the game's real package files.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gibbed.Volition.FileFormats.Package
{
	/// <summary>
	/// One entry of a package; Offset counts from the end of the entry table.
	/// </summary>
	public class Entry
	{
		public string Name;
		public long Offset;
		public long Size;
	}
}

namespace Gibbed.Volition.FileFormats
{
	using Gibbed.Volition.FileFormats.Package;

	/// <summary>
	/// Layout: "VPK6", the entry count, then a table of name, offset and size for each entry, then
	/// the entries' data without compression.
	/// </summary>
	public class PackageFileV6
	{
		private const string Magic = "VPK6";
		public List<Entry> Entries = new List<Entry>();

		public void Serialize(Stream output)
		{
			var writer = new BinaryWriter(output, Encoding.UTF8);
			writer.Write(Encoding.ASCII.GetBytes(Magic));
			writer.Write(this.Entries.Count);
			foreach (var entry in this.Entries)
			{
				writer.Write(entry.Name);
				writer.Write(entry.Offset);
				writer.Write(entry.Size);
			}
			writer.Flush();
		}

		/// <summary>
		/// Leaves the stream at the start of the data.
		/// </summary>
		public void Deserialize(Stream input)
		{
			var reader = new BinaryReader(input, Encoding.UTF8);
			if (Encoding.ASCII.GetString(reader.ReadBytes(Magic.Length)) != Magic)
			{
				throw new InvalidDataException("not a package file");
			}
			var count = reader.ReadInt32();
			this.Entries.Clear();
			for (int i = 0; i < count; ++i)
			{
				this.Entries.Add(new Entry { Name = reader.ReadString(), Offset = reader.ReadInt64(), Size = reader.ReadInt64() });
			}
		}
	}
}
