/*
 * Writes fixed, prebuilt records into a seekable output stream at offsets the caller chooses, with
 * one method for each record kind. Each method seeks the writer to the given offset, adds a
 * ChunkEntry describing the record to the shared blocks collection and increments blockCount, then
 * fetches a string of hex digits from StringTable and writes it out two characters per byte.
 * blocks and blockCount are the state all methods share, so each call leaves one more entry
 * behind. Failures are caught and logged through Fire_WriteLog rather than thrown, and no method
 * returns a success flag.
 */
using BraviBex.Model;
using System;
using System.Linq;
using System.IO;
using BraviBex.Model.Tracks;
using System.Windows.Forms;


namespace BraviBex.Formats
{
	public partial class ProToolsv7 : Project
	{

		#region "Pro Tools Custom Write Methods"
		/// <summary>
		/// Records one chunk of EventType 52 at BaseStreamPosition and writes its fixed byte
		/// content there. The bytes overwrite whatever the stream already holds from that offset
		/// onward; they are not inserted. After a normal return the writer sits just past the last
		/// byte written, so a caller can get the record's length from the stream position.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord52(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				// Seeking needs a seekable stream. On a stream that cannot seek, setting Position
				// throws NotSupportedException, which the catch below logs. Because the seek runs
				// first, nothing is added to blocks in that case.
				tempBW.BaseStream.Position = BaseStreamPosition;

				// The entry's Position is the same offset the bytes are written at. ChildCount is
				// 1 for every record this file writes.
				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 52;
				tempEntry.EventCode = 8277;
				tempEntry.Name = StringTable.Strings.Lookup(54758);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				// The entry is added and counted before any byte is written. If parsing or writing
				// below fails, the collection still holds an entry whose bytes are missing or only
				// partly written.
				blocks.Add(tempEntry);
				blockCount++;

				// The record's content is a string of hexadecimal digit pairs kept in the string
				// table, not in code.
				TempByteString = StringTable.Strings.Lookup(54808);

				string tempStr;
				// Steps two characters at a time: a string such as 0A1F gives i = 0 and i = 2,
				// writing 0x0A and then 0x1F. With an odd length the last Substring runs past the
				// end and throws ArgumentOutOfRangeException. A pair that is not hex makes
				// Convert.ToByte throw FormatException. Either error stops the write midway, and
				// the bytes already written stay in the stream. An empty string writes nothing.
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				// The error is logged and swallowed, so the caller goes on to its next record. The
				// log gets a fixed lookup message first, then the exception's own text.
				Fire_WriteLog(this, StringTable.Strings.Lookup(54964), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 57 record in the same way as WriteHexRecord52. Only the entry's
		/// type, code, name lookup, content lookup and error-message lookup differ.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord57(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 57;
				tempEntry.EventCode = 8290;
				tempEntry.Name = StringTable.Strings.Lookup(55054);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				// Each call adds one entry here, even when BaseStreamPosition repeats an offset an
				// earlier call already wrote to. No check is made for duplicates.
				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(55118);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(55946), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 32 record, with EventCode 8227, at the given offset. It registers
		/// the record in blocks before its bytes go out.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord32(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 32;
				tempEntry.EventCode = 8227;
				tempEntry.Name = StringTable.Strings.Lookup(56048);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(56078);

				string tempStr;
				// Each pass turns one digit pair into one byte, so the record's length in bytes is
				// half the length of the looked-up string.
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				// A failure here shows only in the log, and by then blockCount already includes
				// this record.
				Fire_WriteLog(this, StringTable.Strings.Lookup(56542), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 39 record with EventCode 8235, following the same seek, register
		/// and emit sequence.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord39(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				// Position is set on every call instead of relying on where the previous write
				// stopped. This lets callers write records in any order of offsets.
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 39;
				tempEntry.EventCode = 8235;
				tempEntry.Name = StringTable.Strings.Lookup(56612);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(56648);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(56828), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 21 record with EventCode 8211 at the given offset.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord21(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 21;
				tempEntry.EventCode = 8211;
				tempEntry.Name = StringTable.Strings.Lookup(56904);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				// The content key is separate from the Name key above. The two lookups are
				// independent, so changing one string does not affect the other.
				TempByteString = StringTable.Strings.Lookup(56962);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(57158), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 51 record with EventCode 8272.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord51(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				// Seekable streams such as FileStream and MemoryStream accept an offset beyond
				// their current length. Writing there extends the stream.
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 51;
				tempEntry.EventCode = 8272;
				tempEntry.Name = StringTable.Strings.Lookup(57254);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(57300);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(57596), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 49 record with EventCode 8267, using the same structure as the
		/// other writers.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord49(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 49;
				tempEntry.EventCode = 8267;
				tempEntry.Name = StringTable.Strings.Lookup(57682);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				// Adding the entry before the bytes means blocks lists this record even if the
				// digit loop below throws partway through.
				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(57716);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(57812), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 70 record with EventCode 8315 at the given offset.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord70(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 70;
				tempEntry.EventCode = 8315;
				tempEntry.Name = StringTable.Strings.Lookup(57886);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(57932);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					// Substring always takes exactly two characters, so every digit pair must line
					// up on an even index. A single stray character shifts every later pair.
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(58004), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 22 record with EventCode 8214.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord22(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 22;
				tempEntry.EventCode = 8214;
				tempEntry.Name = StringTable.Strings.Lookup(58090);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(58134);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				// The error message comes from its own lookup key, so each record kind logs its
				// own message before the exception text.
				Fire_WriteLog(this, StringTable.Strings.Lookup(58874), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 23 record with EventCode 8215.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord23(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 23;
				tempEntry.EventCode = 8215;
				tempEntry.Name = StringTable.Strings.Lookup(58958);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(59000);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(59256), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 25 record with EventCode 8217.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord25(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 25;
				tempEntry.EventCode = 8217;
				tempEntry.Name = StringTable.Strings.Lookup(59338);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(59392);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(59544), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 24 record with EventCode 8216.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord24(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 24;
				tempEntry.EventCode = 8216;
				tempEntry.Name = StringTable.Strings.Lookup(59638);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(59682);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(59758), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Works like the other writers, except that the content can vary. IsRightChannel true
		/// selects one hex string and false selects another. The entry's type, code and name are
		/// the same in both cases.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteConditionalHexRecord26(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent, bool IsRightChannel)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 26;
				tempEntry.EventCode = 8218;
				tempEntry.Name = StringTable.Strings.Lookup(59842); 
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				// Here the count is incremented before the entry is added. If blocks.Add threw,
				// blockCount would be one higher than the number of entries, whereas the writers
				// that add first leave both unchanged in that case.
				blockCount++;
				blocks.Add(tempEntry);

				// Both branches feed the same digit-pair loop. Each string only has to be valid
				// hex of even length; the two need not have the same length.
				if(IsRightChannel)
					TempByteString = StringTable.Strings.Lookup(59888);
				else
					TempByteString = StringTable.Strings.Lookup(60040);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(60192), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 27 record with EventCode 8219. Like the conditional writer above,
		/// it increments blockCount before adding the entry.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord27(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 27;
				tempEntry.EventCode = 8219;
				tempEntry.Name = StringTable.Strings.Lookup(60278);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blockCount++;
				blocks.Add(tempEntry);

				TempByteString = StringTable.Strings.Lookup(60330);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(60486), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 28 record with EventCode 8220.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord28(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 28;
				tempEntry.EventCode = 8220;
				tempEntry.Name = StringTable.Strings.Lookup(60578);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(60622);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(60770), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 29 record with EventCode 8221.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord29(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 29;
				tempEntry.EventCode = 8221;
				tempEntry.Name = StringTable.Strings.Lookup(60854);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(60924);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(61072), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 30 record with EventCode 8222.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord30(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 30;
				tempEntry.EventCode = 8222;
				tempEntry.Name = StringTable.Strings.Lookup(61182);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(61240);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(61388), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 31 record with EventCode 8223.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord31(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 31;
				tempEntry.EventCode = 8223;
				tempEntry.Name = StringTable.Strings.Lookup(61486);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(61554);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(61758), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 55 record with EventCode 8286.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord55(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 55;
				tempEntry.EventCode = 8286;
				tempEntry.Name = StringTable.Strings.Lookup(61866);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(61918);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(62066), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 56 record with EventCode 8287.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord56(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 56;
				tempEntry.EventCode = 8287;
				tempEntry.Name = StringTable.Strings.Lookup(62158);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(62222);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(62370), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Writes the EventType 63 record with EventCode 8298. Like every writer here, it leaves
		/// the stream positioned after its last byte on success and reports any failure only
		/// through the log.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHexRecord63(BinaryWriter tempBW, long BaseStreamPosition, bool IsStereoWithCent)
		{
			string TempByteString = string.Empty;
			byte TempByte = 0;

			try
			{
				tempBW.BaseStream.Position = BaseStreamPosition;

				ChunkEntry tempEntry = new ChunkEntry();
				tempEntry.EventType = 63;
				tempEntry.EventCode = 8298;
				tempEntry.Name = StringTable.Strings.Lookup(62474);
				tempEntry.Position = BaseStreamPosition;
				tempEntry.ChildCount = 1;
				tempEntry.Description = string.Empty;

				blocks.Add(tempEntry);
				blockCount++;

				TempByteString = StringTable.Strings.Lookup(62540);

				string tempStr;
				for (int i = 0; i < TempByteString.Length; i += 2)
				{
					tempStr = TempByteString.Substring(i, 2);
					TempByte = Convert.ToByte(tempStr, 16);
					tempBW.Write(TempByte);
				}
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(62724), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		#endregion


	}

}
