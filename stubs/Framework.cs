// Stand-in: Teile neuerer .NET-Versionen, die net48 und Mono 6.8 nicht haben und die der Code aufruft.
// Jedes Mitglied tut die Arbeit des Originals mit den Mitteln, die Mono mitbringt.
using System.ComponentModel;
using System.IO.Compression;

namespace System.Runtime.CompilerServices
{
	/// <summary>Nötig für records und init-Setter.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal static class IsExternalInit { }
}

namespace System
{
	public static class FrameworkExtensions
	{
		extension(Enum)
		{
			/// <summary>Alle Werte eines Enums, typisiert.</summary>
			public static T[] GetValues<T>() where T : struct, Enum => (T[])Enum.GetValues(typeof(T));
		}

		extension(char)
		{
			public static bool IsAsciiDigit(char c) => c >= '0' && c <= '9';
			public static bool IsAsciiHexDigit(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		extension(decimal value)
		{
			/// <summary>Anzahl der Nachkommastellen (Skalierung) des Dezimalwerts.</summary>
			public byte Scale => (byte)((decimal.GetBits(value)[3] >> 16) & 0xFF);
		}

		extension(Environment)
		{
			public static int ProcessId => Diagnostics.Process.GetCurrentProcess().Id;
		}
	}
}

namespace System.IO.Compression
{
	/// <summary>zlib-Datenstrom (RFC 1950) zum Schreiben: Kopf, Deflate-Daten, Adler-32.</summary>
	public sealed class ZLibStream : Stream
	{
		private readonly Stream FBase;
		private readonly bool FLeaveOpen;
		private DeflateStream? FDeflate;
		private uint FA = 1, FB = 0;

		public ZLibStream(Stream stream, CompressionLevel level, bool leaveOpen = false)
		{
			FBase = stream;
			FLeaveOpen = leaveOpen;
			FBase.WriteByte(0x78);
			FBase.WriteByte(level == CompressionLevel.Optimal ? (byte)0xDA : (byte)0x01);
			FDeflate = new DeflateStream(FBase, level, true);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				FA = (FA + buffer[i]) % 65521;
				FB = (FB + FA) % 65521;
			}
			FDeflate!.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && FDeflate != null)
			{
				FDeflate.Dispose();
				FDeflate = null;
				uint adler = (FB << 16) | FA;
				FBase.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
				if (!FLeaveOpen)
					FBase.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only compression is supported: CanRead is false and Read throws. .NET's ZLibStream can
		/// also decompress when it is built with CompressionMode.Decompress, but this constructor
		/// takes only a CompressionLevel.
		/// </summary>
		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() => FDeflate?.Flush();
		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
