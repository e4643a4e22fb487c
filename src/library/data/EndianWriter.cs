using System.Buffers.Binary;
using System.IO;

namespace library.data {
	/// <summary>
	/// Writes big-endian data; swap says the machine's order must be swapped to write it.
	/// </summary>
	public class EndianWriter : BinaryWriter {
		private bool swap;

		public EndianWriter(Stream output, bool swap) : base(output) {
			this.swap = swap;
		}

		public void WriteEndian(int value) {
			Write(swap ? BinaryPrimitives.ReverseEndianness(value) : value);
		}
	}
}
