using System.Buffers.Binary;
using System.IO;

namespace library.data {
	/// <summary>
	/// Reads big-endian data; swap says the machine's order must be swapped to read it.
	/// </summary>
	public class EndianReader : BinaryReader {
		private bool swap;

		public EndianReader(Stream input, bool swap) : base(input) {
			this.swap = swap;
		}

		public override int ReadInt32() {
			int value = base.ReadInt32();
			return swap ? BinaryPrimitives.ReverseEndianness(value) : value;
		}
	}
}
