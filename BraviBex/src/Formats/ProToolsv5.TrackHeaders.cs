/*
 * Writes fixed chunk headers and hex-defined byte payloads into an output stream at offsets the
 * caller picks, and each write also records a ChunkEntry in the shared blocks list and increments
 * blockCount. The two header writers emit the same 13-byte layout and differ in level, block type,
 * name and log text. The two payload writers turn a looked-up hex string into raw bytes. Each
 * method seeks before writing, so the caller controls placement and can overwrite earlier bytes.
 * Exceptions are logged through Fire_WriteLog and not rethrown.
 */
#region "...using..."
using System;
using BraviBex.Model;
using System.IO;


#endregion
namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
		/// <summary>
		/// Writes a 13-byte header: the marker byte, a short 1, an int 6, the block type as a
		/// short, and an int 0 (1 + 2 + 4 + 2 + 4 bytes).
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

		private void WriteTrackHeader(BinaryWriter writer, long position, bool bigEndian)
        {
			byte marker = 90;
			int intValue = 0;
			short shortValue;
			try
            {
                // Seeking needs a seekable stream. If it throws here, nothing is added to blocks.
                // If a later write fails, the entry stays listed even though its bytes are
                // incomplete.
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 16;
                entry.BlockType = 4184;
                entry.Name = StringTable.Strings.Lookup(104520);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                // blocks and blockCount are both updated here, so they stay in step only while
                // every writer increments blockCount each time it adds an entry.
                blocks.Add(entry);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                // BinaryWriter always writes little-endian. On a little-endian host,
                // HostToNetworkOrder swaps the bytes, so the int 6 comes out as 00 00 00 06
                // instead of 06 00 00 00.
                if (bigEndian)
                    shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 6;
                if (bigEndian)
                    intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // BlockType is written as the header's type field, so the listed block and the
                // bytes on disk carry the same value.
                shortValue = entry.BlockType;
                if (bigEndian)
                    shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0;
                if (bigEndian)
                    intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                // Logs a looked-up message and then the exception text, both flagged true.
                // Swallowing the exception lets the caller go on to the next block.
                Fire_WriteLog(this, StringTable.Strings.Lookup(104552), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

		/// <summary>
		/// Uses the same byte layout as WriteTrackHeader, but with level 19 and block type 8196.
		/// The short field therefore holds 8196 instead of 4184.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

		private void WriteTrackHeaderAlt(BinaryWriter writer, long position, bool bigEndian)
        {
			byte marker = 90;
			int intValue = 0;
			short shortValue;
			try
            {
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 19;
                entry.BlockType = 8196;
                entry.Name = StringTable.Strings.Lookup(104624);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian)
                    shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 6;
                if (bigEndian)
                    intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = entry.BlockType;
                if (bigEndian)
                    shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0;
                if (bigEndian)
                    intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(104668), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

		/// <summary>
		/// Records a level-37 entry and writes the bytes spelled out by a hex string from the
		/// string table. The bigEndian flag has no effect on single bytes.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

		private void WriteHexPayload(BinaryWriter writer, long position, bool bigEndian)
        {
			string hex = string.Empty;
			byte value = 0;
			try
            {
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 37;
                entry.BlockType = 8232;
                entry.Name = StringTable.Strings.Lookup(104752);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // Each pair of characters becomes one byte. For example, "0A1F" writes 0x0A then
                // 0x1F, and an empty string writes nothing.
                hex = StringTable.Strings.Lookup(104774);
				string pair;

				int index = 0;
                
                // With an odd-length string, the last Substring call throws
                // ArgumentOutOfRangeException. Any bytes already written stay in the stream, and
                // the catch logs the error.
                for (; index < hex.Length; index += 2)
                {
                    pair = hex.Substring(index, 2);
                    // Characters that are not hex digits raise FormatException, which also ends
                    // the loop early.
                    value = System.Convert.ToByte(pair, 16);
                    writer.Write(value);
                }
            }
            catch (Exception ex)
            {
                // Uses its own lookup key, so a log reader can tell which payload failed.
                Fire_WriteLog(this, StringTable.Strings.Lookup(105186), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

		/// <summary>
		/// Works the same way as WriteHexPayload, with level 38, block type 8233 and a different
		/// hex string and log message.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

		private void WriteHexPayloadSecond(BinaryWriter writer, long position, bool bigEndian)
        {
			string hex = string.Empty;
			byte value = 0;
			try
            {
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 38;
                entry.BlockType = 8233;
                entry.Name = StringTable.Strings.Lookup(105248);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                hex = StringTable.Strings.Lookup(105270);
				string pair;

				int index = 0;
                // Pairs are read in order, so a bad pair at position n leaves n/2 bytes written
                // before the catch runs.
                for (; index < hex.Length; index += 2)
                {
                    pair = hex.Substring(index, 2);
                    value = System.Convert.ToByte(pair, 16);
                    writer.Write(value);
                }
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(105402), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
