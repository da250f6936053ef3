/*
 * Writes chunks of a project file at absolute stream offsets, and builds a clip table from
 * fadeFiles and ClipList. Each method seeks the writer to the given position and adds a ChunkEntry
 * to blocks. It then writes its bytes, and any exception is caught and reported through two
 * Fire_WriteLog calls. Six methods copy a string-table entry to the stream as raw hex bytes. The
 * two track methods write a parent header and a nested child header. WriteClipTable writes a
 * header pair, then one record per fade, then seeks back to patch both length fields. Multi-byte
 * integers are byte-swapped when bigEndian is true.
 */
using System;
using System.IO;
using System.Net;
using BraviBex.Model;

namespace BraviBex.Formats
{
	public partial class ProToolsv7 : BraviBex.Model.Project
	{
		/// <summary>
		/// Seeks to position, registers a chunk with type 80 and code 8962, then turns a
		/// string-table entry into bytes, two hex characters per byte. Byte order comes from the
		/// string itself, so nothing here is swapped for bigEndian.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteHeaderBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				// The offset is absolute, so the result does not depend on where earlier writes
				// left the stream. The stream must be seekable; a failed seek ends up in the catch
				// block before anything is added to blocks.
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)80;
				chunk.EventCode = 8962;
				chunk.Name = StringTable.Strings.Lookup(70156);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				// The entry is listed and counted before any byte is written. If the hex loop
				// later throws, the chunk stays in blocks even though its bytes may be incomplete.
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(70216);
				string pair;
				// Each pass consumes two characters: "0A1F" gives the bytes 10 and 31. An empty
				// entry writes nothing. An odd length makes the last Substring throw, and a
				// non-hex pair makes Convert.ToByte throw. In both cases the bytes already written
				// stay in the stream.
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				// The first log line is a fixed string-table message and the second is the
				// exception text, so the failing chunk can be told apart from the cause.
				Fire_WriteLog(this, StringTable.Strings.Lookup(70272), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same hex-copy pattern as WriteHeaderBlock, with type 82, code 8970 and its own
		/// string-table entries for name, data and error message.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteTrailerBlock2(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)82;
				chunk.EventCode = 8970;
				chunk.Name = StringTable.Strings.Lookup(70372);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(70424);
				string pair;
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(75044), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same hex-copy pattern, with type 81 and code 8965; only the chunk fields and
		/// string-table keys differ from the other copy methods.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteVersionBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)81;
				chunk.EventCode = 8965;
				chunk.Name = StringTable.Strings.Lookup(75136);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(75168);
				string pair;
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(75224), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same hex-copy pattern, with type 78 and code 8352. The number of bytes written is half
		/// the length of the looked-up hex string.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteInfoBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)78;
				chunk.EventCode = 8352;
				chunk.Name = StringTable.Strings.Lookup(75296);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(75362);
				string pair;
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(75654), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same hex-copy pattern, with type 79 and code 8354. A malformed entry is logged rather
		/// than thrown, so the caller keeps going.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteStatusBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)79;
				chunk.EventCode = 8354;
				chunk.Name = StringTable.Strings.Lookup(75758);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(75820);
				string pair;
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(75988), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same hex-copy pattern, with type 93 and code 9473, followed by the same two-message
		/// error logging.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteTimelineBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			string hexData = string.Empty;
			byte value = (byte)0;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)93;
				chunk.EventCode = 9473;
				chunk.Name = StringTable.Strings.Lookup(76090);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				hexData = StringTable.Strings.Lookup(76116);
				string pair;
				for (int pos = 0; pos < hexData.Length; pos += 2)
				{
					pair = hexData.Substring(pos, 2);
					value = System.Convert.ToByte(pair, 16);
					writer.Write(value);
				}
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(76652), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Writes a parent header and a child header. Each is a marker byte 90, a 16-bit 1, a
		/// 32-bit length and a 16-bit code, so 9 bytes. A 32-bit zero comes after the child. The
		/// length counts the bytes that follow it. For the parent that is 2 (code) + 9 (child
		/// header) + 4 (zero) = 15, and for the child 2 + 4 = 6, giving 22 bytes in all.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteFirstTrackBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			byte marker = (byte)90;
			int intValue = 0;
			short shortValue;
			string text = string.Empty;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)86;
				chunk.EventCode = 9256;
				chunk.Name = StringTable.Strings.Lookup(76718);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				writer.Write(marker);
				shortValue = (short)1;
				// BinaryWriter writes little-endian. Swapping first with HostToNetworkOrder makes
				// the bytes big-endian on a little-endian host: the short 1 becomes 00 01 instead
				// of 01 00.
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 15;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				// The code written is taken from the chunk entry, so the listing in blocks and the
				// bytes in the stream carry the same value.
				shortValue = chunk.EventCode;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				ChunkEntry childChunk = new ChunkEntry();
				childChunk.EventType = (byte)87;
				childChunk.EventCode = 4180;
				childChunk.Name = StringTable.Strings.Lookup(76778);
				// The child's position is read after the parent header is written, so it is
				// position + 9.
				childChunk.Position = writer.BaseStream.Position;
				childChunk.ChildCount = 1;
				childChunk.Description = string.Empty;
				blocks.Add(childChunk);
				blockCount++;
				writer.Write(marker);
				shortValue = (short)1;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 6;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				shortValue = childChunk.EventCode;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 0;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				// This trailing zero is the 4 bytes that the child's declared length of 6 counts
				// after its code.
				writer.Write(intValue);
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(76812), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Same 22-byte layout as WriteFirstTrackBlock, with parent type 91 and code 9262 and child
		/// type 92 and code 4184. The lengths 15 and 6 follow from the same byte count.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteSecondTrackBlock(BinaryWriter writer, long position, bool bigEndian)
		{
			byte marker = (byte)90;
			int intValue = 0;
			short shortValue;
			string text = string.Empty;
			try
			{
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)91;
				chunk.EventCode = 9262;
				chunk.Name = StringTable.Strings.Lookup(76912);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				writer.Write(marker);
				shortValue = (short)1;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 15;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				shortValue = chunk.EventCode;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				ChunkEntry childChunk = new ChunkEntry();
				childChunk.EventType = (byte)92;
				childChunk.EventCode = 4184;
				childChunk.Name = StringTable.Strings.Lookup(76970);
				childChunk.Position = writer.BaseStream.Position;
				childChunk.ChildCount = 1;
				childChunk.Description = string.Empty;
				blocks.Add(childChunk);
				blockCount++;
				writer.Write(marker);
				shortValue = (short)1;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 6;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				shortValue = childChunk.EventCode;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				intValue = 0;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
			}
			catch (System.Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(77002), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Writes a parent record and a child record, then one fade record for each entry in
		/// fadeFiles. The size fields of both records are patched after the loop. FadeKind
		/// selects one of three layouts; a value of 1 adds a third sub-record.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteClipTable(BinaryWriter writer, long position, bool bigEndian)
		{
			// These locals live across loop iterations. intValue and flag carry whatever was last
			// assigned into any switch case that does not set them.
			byte marker = (byte)90;
			int intValue = 0;
			double samples = 0;
			short shortValue;
			byte flag = (byte)0;
			string label = string.Empty;
			long sizePosition = (long)0;
			long endPosition = (long)0;
			long childSizePosition = (long)0;
			Clip clip = null;
			Clip otherClip = null;
			try
			{
				// The parent header is the same 9-byte shape used in the track blocks, but its
				// length field is only a placeholder until the patch after the loop.
				writer.BaseStream.Position = position;
				ChunkEntry chunk = new ChunkEntry();
				chunk.EventType = (byte)88;
				chunk.EventCode = 9257;
				chunk.Name = StringTable.Strings.Lookup(77100);
				chunk.Position = position;
				chunk.ChildCount = 1;
				chunk.Description = string.Empty;
				blocks.Add(chunk);
				blockCount++;
				writer.Write(marker);
				shortValue = (short)1;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				// The offset of the parent length field is saved so it can be overwritten once the
				// table's end is known.
				sizePosition = writer.BaseStream.Position;
				intValue = 15;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				shortValue = chunk.EventCode;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				ChunkEntry childChunk = new ChunkEntry();
				childChunk.EventType = (byte)89;
				childChunk.EventCode = 9257;
				childChunk.Name = StringTable.Strings.Lookup(77156);
				childChunk.Position = writer.BaseStream.Position;
				childChunk.ChildCount = 1;
				childChunk.Description = string.Empty;
				blocks.Add(childChunk);
				// Up to here this mirrors the track blocks. From here the child header is followed
				// by a fade count and the fade records instead of a zero.
				blockCount++;
				writer.Write(marker);
				shortValue = (short)1;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				// Saved for the same back-patch as the parent. Both lengths are measured to the
				// same end position.
				childSizePosition = writer.BaseStream.Position;
				intValue = 6;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				shortValue = (short)4180;
				if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
				writer.Write(shortValue);
				// The count written matches the number of records the loop writes. With zero fades
				// the patch produces the placeholder values again: the child gets 2 + 4 = 6, and
				// the parent gets 2 + 3 + 4 + 2 + 4 = 15.
				intValue = fadeFiles.Count;
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				for (int index = 0; index < fadeFiles.Count; index++)
				{
					// A new context per fade holds the current fade file, so its predicate methods
					// can be passed to ClipList.Find. Find returns the first matching clip or
					// null.
					FadeClipContext context = new FadeClipContext();
					context.fadeFile = fadeFiles[index];
					ChunkEntry fadeChunk = new ChunkEntry();
					fadeChunk.EventType = (byte)89;
					fadeChunk.EventCode = 4180;
					fadeChunk.Name = StringTable.Strings.Lookup(77190);
					fadeChunk.Position = writer.BaseStream.Position;
					fadeChunk.ChildCount = 1;
					fadeChunk.Description = string.Empty;
					// The child's ChildCount starts at 1 and grows by one per fade, so after three
					// fades it is 4.
					childChunk.ChildCount++;
					blocks.Add(fadeChunk);
					writer.Write(marker);
					shortValue = (short)2;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					// This declared record length depends on the layout. It is 135 when FadeKind
					// is 1, because that layout writes an extra sub-record, and 94 otherwise.
					if (context.fadeFile.FadeKind == 1) intValue = 135;
					else intValue = 94;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					shortValue = (short)4178;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					// The length prefix counts characters, while Write(char[]) writes them in the
					// writer's encoding. The prefix equals the byte count only when each character
					// encodes to one byte.
					label = fadeChunk.Name;
					intValue = label.Length;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					writer.Write(label.ToCharArray());
					// Here 3 or 2 is written, which matches the number of sub-records this fade
					// writes: three for FadeKind 1 and two for the others.
					if (context.fadeFile.FadeKind == 1) intValue = 3;
					else intValue = 2;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					// Each sub-record is 41 bytes. A 7-byte header declares 34 following bytes. An
					// inner header then carries 24, 4175 and 0, followed by a clip reference, a
					// flag, a zero int, a sample position, a flag, -2, 0, the bytes 1 and 0, and a
					// per-kind byte. The 41-byte size is exactly the gap between the record
					// lengths 135 and 94.
					writer.Write(marker);
					shortValue = (short)1;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					intValue = 34;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					shortValue = (short)4176;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					writer.Write(marker);
					shortValue = (short)3;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					intValue = 24;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					shortValue = (short)4175;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					shortValue = (short)0;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							// The clip reference depends on the layout. FadeKind 1 uses ClipId -
							// 2, FadeKind 2 uses ClipId - 1, and FadeKind 3 uses the loop
							// index.
							intValue = context.fadeFile.ClipId - 2;
							break;
						}
						case 2:
						{
							intValue = context.fadeFile.ClipId - 1;
							break;
						}
						case 3:
						{
							intValue = index;
							break;
						}
						default:
						{
							break;
						}
					}
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					flag = (byte)0;
					writer.Write(flag);
					intValue = 0;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					// For a FadeKind not handled here, the value written is the 0 set on line
					// 471.
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							// For FadeKind 1 the position depends on overlap. If the preceding
							// clip overlaps, the writer compares the fade-out start of the clip
							// two before (EditOutSamples minus FadeOut.Samples) with the preceding
							// clip's EditInSamples and writes the smaller. Example: 48000 - 4800 =
							// 43200 against 44100 writes 43200.
							otherClip = ClipList.Find(new Predicate<Clip>(context.MatchesClipBeforeFade));
							if (otherClip != null && otherClip.OverlapInMillis > 0)
							{
								clip = ClipList.Find((new Predicate<Clip>(context.MatchesClipTwoBeforeFade)));
								if (clip != null) samples = clip.EditOutSamples - clip.FadeOut.Samples;
								// samples is a double, so Convert.ToInt32 rounds to the nearest
								// integer, with ties to even. A value outside Int32 range throws,
								// which abandons the rest of the table through the catch block.
								if (clip != null && samples < otherClip.EditInSamples) intValue = Convert.ToInt32(samples);
								else intValue = Convert.ToInt32(otherClip.EditInSamples);
							}
							else
							{
								// If no preceding clip is found, intValue keeps the 0 written just
								// before this switch.
								if (otherClip != null) intValue = Convert.ToInt32(otherClip.EditInSamples);
							}
							// The flag byte written after each sample position depends on the
							// layout. It is 3 for FadeKind 1 and 2 and 1 for FadeKind 3 in the
							// first sub-record, and the reverse in the second.
							flag = (byte)3;
							break;
						}
						case 2:
						{
							// FadeKind 2 writes the matched clip's edit-out position and FadeKind
							// 3 its edit-in position. In both cases a missing match leaves the 0
							// from before the switch.
							clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipA));
							if (clip != null) intValue = Convert.ToInt32(clip.EditOutSamples);
							flag = (byte)3;
							break;
						}
						case 3:
						{
							clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipB));
							if (clip != null) intValue = Convert.ToInt32(clip.EditInSamples);
							flag = (byte)1;
							break;
						}
						default:
						{
							break;
						}
					}
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					writer.Write(flag);
					// Written as a signed 16-bit value; with bigEndian it lands as the bytes FF
					// FE.
					shortValue = (short)-2;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					shortValue = (short)0;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					flag = (byte)1;
					writer.Write(flag);
					flag = (byte)0;
					writer.Write(flag);
					// The last byte of the first sub-record is 0 for FadeKind 1 and 2 and 1 for
					// FadeKind 3. The second sub-record uses the opposite values.
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							flag = (byte)0;
							break;
						}
						case 2:
						{
							flag = (byte)0;
							break;
						}
						case 3:
						{
							flag = (byte)1;
							break;
						}
						default:
						{
							break;
						}
					}
					writer.Write(flag);
					// The second sub-record has the same 41-byte shape, so only the reference,
					// sample position and flags differ from the first.
					writer.Write(marker);
					shortValue = (short)1;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					intValue = 34;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					shortValue = (short)4176;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					writer.Write(marker);
					shortValue = (short)3;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					intValue = 24;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					shortValue = (short)4175;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					shortValue = (short)0;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							// The second sub-record swaps the references used by the first.
							// FadeKind 1 and 2 use the loop index here, and FadeKind 3 uses
							// ClipId - 1.
							intValue = index;
							break;
						}
						case 2:
						{
							intValue = index;
							break;
						}
						case 3:
						{
							intValue = context.fadeFile.ClipId - 1;
							break;
						}
						default:
						{
							break;
						}
					}
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					flag = (byte)0;
					writer.Write(flag);
					intValue = 0;
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					// For a FadeKind not handled here, the value written is the 0 set on line
					// 597.
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							// FadeKind 1 writes whichever is earlier: the preceding clip's
							// fade-out start or the matched clip's edit-in. When no preceding clip
							// is found, it falls back to the edit-in directly.
							clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipC));
							otherClip = ClipList.Find(new Predicate<Clip>(context.MatchesClipBeforeFadeB));
							if (otherClip != null)
							{
								samples = otherClip.EditOutSamples - otherClip.FadeOut.Samples;
								if (samples < clip.EditInSamples) intValue = System.Convert.ToInt32(samples);
								else intValue = System.Convert.ToInt32(clip.EditInSamples);
							}
							else
							{
								intValue = System.Convert.ToInt32(clip.EditInSamples);
							}
							flag = (byte)1;
							break;
						}
						case 2:
						{
							// As in the first sub-record, FadeKind 2 takes an edit-out position
							// and FadeKind 3 an edit-in position. Each comes from a different
							// predicate than before, and the flag values are swapped.
							clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipD));
							if (clip != null) intValue = Convert.ToInt32(clip.EditOutSamples);
							flag = (byte)1;
							break;
						}
						case 3:
						{
							clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipE));
							if (clip != null) intValue = Convert.ToInt32(clip.EditInSamples);
							flag = (byte)3;
							break;
						}
						default:
						{
							break;
						}
					}
					if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
					writer.Write(intValue);
					writer.Write(flag);
					shortValue = (short)-2;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					shortValue = (short)0;
					if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
					writer.Write(shortValue);
					flag = (byte)1;
					writer.Write(flag);
					flag = (byte)0;
					writer.Write(flag);
					switch (context.fadeFile.FadeKind)
					{
						case 1:
						{
							flag = (byte)1;
							break;
						}
						case 2:
						{
							flag = (byte)1;
							break;
						}
						case 3:
						{
							flag = (byte)0;
							break;
						}
						default:
						{
							break;
						}
					}
					writer.Write(flag);
					// Only FadeKind 1 writes this third sub-record, which points at ClipId
					// itself. This is why its record length and sub-record count are larger.
					if (context.fadeFile.FadeKind == 1)
					{
						// The third sub-record repeats the 41-byte shape, with ClipId as its
						// reference and the same earlier-of-two sample rule as the second
						// sub-record.
						writer.Write(marker);
						shortValue = (short)1;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						intValue = 34;
						if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
						writer.Write(intValue);
						shortValue = (short)4176;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						writer.Write(marker);
						shortValue = (short)3;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						intValue = 24;
						if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
						writer.Write(intValue);
						shortValue = (short)4175;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						shortValue = (short)0;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						intValue = context.fadeFile.ClipId;
						if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
						writer.Write(intValue);
						flag = (byte)0;
						writer.Write(flag);
						intValue = 0;
						if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
						writer.Write(intValue);
						// The position is the earlier of the preceding clip's fade-out start and
						// the matched clip's edit-in, computed as in the second sub-record but
						// with different predicates.
						otherClip = ClipList.Find(new Predicate<Clip>(context.MatchesClipBeforeFadeC));
						clip = ClipList.Find(new Predicate<Clip>(context.MatchesFadeClipF));
						if (otherClip != null)
						{
							samples = otherClip.EditOutSamples - otherClip.FadeOut.Samples;
							if (samples < clip.EditInSamples)
								intValue = System.Convert.ToInt32(samples);
							else
								intValue = System.Convert.ToInt32(clip.EditInSamples);
						}
						else
						{
							intValue = System.Convert.ToInt32(clip.EditInSamples);
						}
						flag = 3;
						if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
						writer.Write(intValue);
						writer.Write(flag);
						shortValue = (short)-2;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						shortValue = (short)0;
						if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
						writer.Write(shortValue);
						flag = (byte)1;
						writer.Write(flag);
						flag = (byte)0;
						writer.Write(flag);
						// The zero byte is written twice, so this sub-record ends with two zeros
						// where the others end with a per-kind byte, keeping it at 41 bytes.
						writer.Write(flag);
					}
					// Every fade record ends with a single byte 1 after its sub-records, whatever
					// its FadeKind.
					flag = (byte)1;
					writer.Write(flag);
				}
				// Each length is end minus the field offset minus the 4 bytes of the field itself,
				// so it counts only the bytes that follow it. The stream is then returned to the
				// end so later writes continue after the table.
				endPosition = writer.BaseStream.Position;
				writer.BaseStream.Position = sizePosition;
				intValue = System.Convert.ToInt32(endPosition - sizePosition - 4);
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				writer.BaseStream.Position = childSizePosition;
				intValue = System.Convert.ToInt32(endPosition - childSizePosition - 4);
				if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
				writer.Write(intValue);
				writer.BaseStream.Position = endPosition;
			}
			catch (System.Exception ex)
			{
				// On failure the stream is left wherever the exception happened. The two length
				// fields may still hold the placeholders 15 and 6, and entries already added to
				// blocks are kept.
				Fire_WriteLog(this, StringTable.Strings.Lookup(77196), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
	}
}
