/*
 * Writes the block table of a binary project file. Three writers each put a 13-byte block header
 * at a given offset and record a ChunkEntry in the shared blocks list and blockCount.
 * WriteSessionData then walks that list to write an index section, patches its own length field,
 * and stores its offset at offset 27, so the block writers must run first or their blocks are left
 * out of the index. Every multi-byte value goes through HostToNetworkOrder when bigEndian is set.
 * Alongside are a byte-level file name filter, a rolling XOR transform with a save helper, and
 * small record and predicate types.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using BraviBex.Model;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BraviBex.Formats
{
	public partial class ProToolsv7 : Project
	{
		
		/// <summary>
		/// Seeks to position and writes a region block header: marker byte, short 1, int 6, short
		/// event code, int 0, which is 13 bytes; the 6 equals the bytes after it (2 for the code
		/// plus 4 for the trailing zero). The entry is added to blocks with ChildCount 1 before
		/// anything is written, so if a write throws, the index still lists it. Any exception is
		/// logged as two messages and swallowed, so the caller gets no signal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteRegionEntry(System.IO.BinaryWriter fp, long position, bool bigEndian)
		{
			var marker = (byte)90;
			var intValue = 0;
			short shortValue;
			var text = string.Empty;
			try
			{
				fp.BaseStream.Position = position;
				var entry = new ChunkEntry();
				entry.EventType = 84;
				entry.EventCode = 9252;
				entry.Name = StringTable.Strings.Lookup(77292);
				entry.Position = position;
				entry.ChildCount = 1;
				entry.Description = string.Empty;
				blocks.Add(entry);
				blockCount ++;
				fp.Write(marker);
				shortValue = 1;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 6;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				shortValue = entry.EventCode;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 0;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(77344), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}
		
		
		/// <summary>
		/// Same 13-byte layout as the region header, differing only in event type 85, code 9254 and
		/// the name and log strings; if the header layout changes, the three writers must change
		/// together.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteVideoEntry(System.IO.BinaryWriter fp, long position, bool bigEndian)
		{
			var marker = (byte)90;
			var intValue = 0;
			short shortValue;
			var text = string.Empty;
			try
			{
				fp.BaseStream.Position = position;
				var entry = new ChunkEntry();
				entry.EventType = 85;
				entry.EventCode = 9254;
				entry.Name = StringTable.Strings.Lookup(77436);
				entry.Position = position;
				entry.ChildCount = 1;
				entry.Description = string.Empty;
				blocks.Add(entry);
				blockCount ++;
				fp.Write(marker);
				shortValue = 1;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 6;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				shortValue = entry.EventCode;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 0;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(77484), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}
		
		
		/// <summary>
		/// Same 13-byte layout again with type 90 and code 9258; since the index is written in
		/// ascending EventType order, this entry comes after the region (84) and video (85)
		/// entries.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteAudioEntry(System.IO.BinaryWriter fp, long position, bool bigEndian)
		{
			var marker = (byte)90;
			var intValue = 0;
			short shortValue;
			var text = string.Empty;
			try
			{
				fp.BaseStream.Position = position;
				var entry = new ChunkEntry();
				entry.EventType = 90;
				entry.EventCode = 9258;
				entry.Name = StringTable.Strings.Lookup(77572);
				entry.Position = position;
				entry.ChildCount = 1;
				entry.Description = string.Empty;
				blocks.Add(entry);
				blockCount ++;
				fp.Write(marker);
				shortValue = 1;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 6;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				shortValue = entry.EventCode;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = 0;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(77622), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}
		
		
		/// <summary>
		/// Writes the index section at position after first storing that offset as a 32-bit value
		/// at offset 27. The header is marker, short 2, a length field, short 2 and blockCount,
		/// followed by one record per block, grouped by EventType. It reads blocks and blockCount,
		/// so blocks added after it runs are not listed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteSessionData(System.IO.BinaryWriter fp, long position, bool bigEndian, bool hasVideo)
		{
			var marker = (byte)90;
			var intValue = 0;
			short shortValue;
			byte byteValue = 0;
			string text = string.Empty;
			long sizePosition = 0;
			long endPosition = 0;

			try
			{
				// Convert.ToInt32 throws OverflowException for offsets past int.MaxValue; that
				// lands in the catch below with nothing written at 27.
				fp.BaseStream.Position = 27;
				intValue = Convert.ToInt32(position);
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				fp.BaseStream.Position = position;
				fp.Write(marker);
				shortValue = 2;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				// Remember where the length int goes; the 231 written next is a placeholder that
				// is overwritten at the end with the real byte count.
				sizePosition = fp.BaseStream.Position;
				intValue = 231;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				shortValue = 2;
				if (bigEndian)
					shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
				fp.Write(shortValue);
				intValue = blockCount;
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);

				// Find the largest EventType so the loop below can visit types 0..max in ascending
				// order, with blocks of one type kept in list order; types [90, 84, 85] come out
				// as 84, 85, 90. Entries with a negative type are never matched.
				var maxType = 0;
				int index;
				for (index = 0; index < blocks.Count; index++)
				{
					if (blocks[index].EventType > maxType)
						maxType = blocks[index].EventType;
				}
				for (int type = 0; type <= maxType; type++)
				{
					for (index = 0; index < blocks.Count; index++)
					{
						ChunkEntry entry = blocks[index];
						if (entry.EventType == type)
						{
							// Type 89 with code 9257 gets a two-part header: int 2, the code, -1,
							// flag 0, int 0, then code 4180 pointing at the block's own Position
							// with flag 1 and a trailing int 0.
							if (entry.EventType == 89 && entry.EventCode == 9257)
							{
								intValue = 2;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								shortValue = entry.EventCode;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								intValue = -1;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								byteValue = 0;
								fp.Write(byteValue);
								intValue = 0;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								shortValue = 4180;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								intValue = Convert.ToInt32(entry.Position);
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								byteValue = 1;
								fp.Write(byteValue);
								intValue = 0;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
							}
							else
							{
								intValue = 1;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								shortValue = entry.EventCode;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								intValue = -1;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								// Generic header: int 1, code, -1, then a flag byte that is 1 only
								// for the eight codes listed here (including the three header
								// codes written above) and 0 for all others.
								if (entry.EventCode  == 4117 || entry.EventCode  == 4180 || entry.EventCode  == 4181 || entry.EventCode  == 4184 || entry.EventCode  == 8201 || entry.EventCode  == 9252 || entry.EventCode  == 9254 || entry.EventCode  == 9258)
								{
									byteValue = 1;
								}
								else
								{
									byteValue = 0;
								}
								fp.Write(byteValue);
								intValue = 0;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
							}
							
							// ChildCount is followed by one name record per child. The children
							// are the block at index and the ChildCount−1 blocks right after it in
							// list order, whatever their type, so a parent's children must sit
							// contiguously after it: firstIndex 3 with ChildCount 3 names blocks
							// 3, 4 and 5.
							intValue = entry.ChildCount;
							if (bigEndian)
								intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
							fp.Write(intValue);
							int childCount = entry.ChildCount;
							int firstIndex = index;
							int child = 0; 
							while (child < childCount)
							{
								// Reassigning index also moves the outer for loop, so after the
								// group it resumes past the last child and children are not
								// written again as standalone blocks. With ChildCount 0 nothing is
								// written here and index stays put; running past the list end
								// throws and is caught below.
								index = firstIndex + child;
								entry = blocks[index];
								// Name record: byte 1, short 4, short 1, int Position, byte 1,
								// short length+1, int length, the chars, byte 0, short 0. For a
								// 7-char name the shorts hold 8 and the int 7. Convert.ToInt16
								// throws for names of 32767 chars or more.
								byteValue = 1;
								fp.Write(byteValue);
								shortValue = 4;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								shortValue = 1;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								intValue = Convert.ToInt32(entry.Position);
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								byteValue = 1;
								fp.Write(byteValue);
								text =entry.Name;
								shortValue = Convert.ToInt16(text.Length + 1);
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								intValue = text.Length;
								if (bigEndian)
									intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
								fp.Write(intValue);
								// Chars go through the writer's encoding; the length fields count
								// chars, so they equal the byte count only when each char encodes
								// to one byte.
								fp.Write(text.ToCharArray());
								byteValue = 0;
								fp.Write(byteValue);
								shortValue = 0;
								if (bigEndian)
									shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
								fp.Write(shortValue);
								child++;
							}
							entry = blocks[firstIndex];
							// Blocks with code 8201 and more than one child also get one edit
							// record per child after the first; child 0 has none.
							if (entry.EventCode == 8201 && childCount > 1)
							{
								//Write the Edit track entry
								child = 1; 
								while (child < childCount)
								{
									// When video is present (hasVideo and VideoClipCount > 0), the
									// last child's edit record is skipped; index is still set to
									// the last child so the outer loop resumes after the group, as
									// on the normal exit.
									if (hasVideo && VideoClipCount > 0 && child == childCount - 1)
									{
										index = firstIndex + childCount - 1;
										break; //don't export the last edit if the file contains video media
									}

									index = firstIndex + child;
									entry = blocks[index];
									// Edit record: int 4, code 8201, -1, flag 1, the child number,
									// then sub-entries 4125 and 4124 at the child's Position and
									// 4122 at Position+7, a trailing 0, and the count 6 before six
									// name records.
									intValue = 4;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									shortValue = 8201;
									if (bigEndian)
										shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
									fp.Write(shortValue);
									intValue = -1;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									byteValue = 1;
									fp.Write(byteValue);
									
									intValue = child;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									shortValue = 4125;
									if (bigEndian)
										shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
									fp.Write(shortValue);
									intValue = Convert.ToInt32(entry.Position);
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									byteValue = 0;
									fp.Write(byteValue);
									intValue = 0;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);

									shortValue = 4124;
									if (bigEndian)
										shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
									fp.Write(shortValue);
									intValue = Convert.ToInt32(entry.Position);
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									byteValue = 0;
									fp.Write(byteValue);
									intValue = 0;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);

									shortValue = 4122;
									if (bigEndian)
										shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
									fp.Write(shortValue);
									intValue = Convert.ToInt32(entry.Position + 7);
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									byteValue = 1;
									fp.Write(byteValue);
									intValue = 0;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									intValue = 6;
									if (bigEndian)
										intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
									fp.Write(intValue);
									// Starting one below the group base makes the first increment
									// land on it: child 1 reads ExtraChunkHeaders 0..5, child 2
									// reads 6..11. ExtraChunkHeaders must hold six entries per
									// edit written, in child order; too few throws and is caught
									// below.
									int headerIndex = (child - 1) * 6 - 1; //We have six tracknames written per Edit
									int nameIndex;
									for (nameIndex = 1; nameIndex <= 6; nameIndex++)
									{
										headerIndex++;
										byteValue = 1;
										fp.Write(byteValue);
										shortValue = 4;
										if (bigEndian)
											shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
										fp.Write(shortValue);
										shortValue = 1;
										if (bigEndian)
											shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
										fp.Write(shortValue);
										intValue = Convert.ToInt32(ExtraChunkHeaders[headerIndex].Position);
										if (bigEndian)
											intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
										fp.Write(intValue);
										byteValue = 1;
										fp.Write(byteValue);
										text = ExtraChunkHeaders[headerIndex].Name;
										shortValue = Convert.ToInt16(text.Length + 1);
										if (bigEndian)
											shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
										fp.Write(shortValue);
										intValue = text.Length;
										if (bigEndian)
											intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
										fp.Write(intValue);
										fp.Write(text.ToCharArray());
										byteValue = 0;
										fp.Write(byteValue);
										shortValue = 0;
										if (bigEndian)
											shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
										fp.Write(shortValue);
									}
									child++;
								}
							}
						}
					}
				}
				
				
				// Patch the length field with the bytes written after it: a size field at 100 and
				// an end at 400 give 400−100−4 = 296. The stream is then put back at the end so
				// later writes append. If an exception occurs before this point, the 231
				// placeholder stays.
				endPosition = fp.BaseStream.Position;
				fp.BaseStream.Position = sizePosition;
				intValue = Convert.ToInt32(endPosition - sizePosition - 4);
				if (bigEndian)
					intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
				fp.Write(intValue);
				fp.BaseStream.Position = endPosition;
			}
			catch (Exception e)
			{
				// Errors are logged as a string-table message plus the exception text and
				// swallowed; whatever was already written stays in the stream.
				Fire_WriteLog(this, StringTable.Strings.Lookup(77712), true);
				Fire_WriteLog(this, e.Message, true);
			}
		}

		/// <summary>
		/// Works on encoded bytes, not chars: each byte in the listed set is replaced by byte 95,
		/// all other bytes pass through, and the result is decoded back. A char whose encoding
		/// contains a listed byte is therefore changed, while a string with none of them comes back
		/// as a plain encode-then-decode round trip would give it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string SanitizeFileName(string fileName)
		{
			// Bytes come from the system's default code page and are turned back into a string
			// with the same code page.
			var bytes = System.Text.Encoding.Default.GetBytes(fileName);
			for (var i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] == 127 || bytes[i] == 164 ||
					bytes[i] == 173 || bytes[i] == 175 ||
					bytes[i] == 178 || bytes[i] == 179 ||
					bytes[i] == 180 || bytes[i] == 181 ||
					bytes[i] == 184 || bytes[i] == 185 ||
					bytes[i] == 188 || bytes[i] == 189 ||
					bytes[i] == 190 || bytes[i] == 208 ||
					bytes[i] == 215 || bytes[i] == 221 ||
					bytes[i] == 222 || bytes[i] == 240 ||
					bytes[i] == 247 || bytes[i] == 253 ||
					bytes[i] == 254)
				{
					//Characters that haven't been translated yet.
					bytes[i] = 95;
				}
			}
			return System.Text.Encoding.Default.GetString(bytes);
		}
		
		

		
		/// <summary>
		/// Reads input from the start in 256-byte chunks and XORs each byte with a running seed
		/// that starts at 0, grows by 35 per byte, wraps at 256 and carries across chunks. Bytes 0,
		/// 1 and 2 use 0, 35 and 70; byte 8 uses 280 mod 256 = 24. Because the key sequence depends
		/// only on byte position, running the output through again restores the input. Returns the
		/// new stream positioned at its end, or null after logging an error.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private MemoryStream XorTransformStream(MemoryStream input)
		{
			try
			{
				//decrypt the file
				byte[] byte_IN = new byte[256];
				byte step;
				byte seed = 0;
				input.Position = 0;
				BinaryReader binRead = new BinaryReader(input);
				MemoryStream msOut = new MemoryStream();
				byte_IN = binRead.ReadBytes(256);
				step = 35;
				// ReadBytes returns a shorter array for the last chunk and an empty one at end of
				// stream, which ends the loop; an empty input yields an empty output stream.
				while (byte_IN.Length > 0)
				{
					for (int i = 0; i < byte_IN.Length; i++)
					{
						byte_IN[i] = (byte) (byte_IN[i] ^ seed);
						seed += step;
					}
					msOut.Write(byte_IN, 0, byte_IN.Length);
					byte_IN = binRead.ReadBytes(256);
				}
				// Closing the reader also closes input, so input cannot be read after this call.
				binRead.Close();
				return msOut;
			}
			catch (Exception e)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(77790), true);
				Fire_WriteLog(this, e.Message, true);
				return null;
			}
		}
		
		
		/// <summary>
		/// Writes the buffer only up to the current Position, not Length, so the stream must sit at
		/// its end, as XorTransformStream leaves it. FileMode.Create replaces an existing file, and
		/// exceptions propagate to the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveStreamToFile(MemoryStream input, string fileName)
		{
			//Save file
			FileStream fout = new FileStream(fileName, FileMode.Create);
			fout.Write(input.GetBuffer(), 0, (int)input.Position);
			fout.Close();
		}

		
		/// <summary>
		/// Not used in this module
		/// </summary>
		public override bool LoadNewProject(Project aProject)
		{
		    // Returns false for every project passed in.
		    return false;
		}

		/// <summary>
		/// Returns the looked-up string as soon as one track in TrackList uses the Samples time
		/// base; with no such track, or an empty list, it returns an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string DetectTimeSignature(string aFileName)
		{
			string result = string.Empty;
			bool hasSampleTrack = false;

			foreach (Track track in TrackList)
			{
				if (track.TimeBase == (int)TimeBaseType.Samples)
				{
					hasSampleTrack = true;
					break;
				}
			}
			if (hasSampleTrack)
				result = StringTable.Strings.Lookup(77872);

			return result;
		}

		/// <summary>
		/// One block recorded by the writers above. Position is where its header starts, and
		/// ChildCount is how many consecutive list entries, itself first, are named under it in the
		/// index. CompareTo orders by EventType only, so entries of equal type compare as equal.
		/// </summary>
		private class ChunkEntry : IComparable<ChunkEntry>
		{

			public short EventCode;
			public int EventType;
			public long Position;
			public string Name;
			public int ChildCount;
			public string Description;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public int CompareTo(ChunkEntry other)
			{
				return this.EventType.CompareTo(other.EventType);
			}
		}
		/// <summary>
		/// ParentIndex is checked by the MatchesFolder predicates below, where -1 and -2 match any
		/// parent.
		/// </summary>
		private class FolderEntry
		{
			public string Title;
			public string Folder;
			public int ParentIndex;
			public byte Flags;
			public int Length;
		}

		/// <summary>
		/// ClipId is the key the FadeClipContext predicates compare clip ids against.
		/// </summary>
		private class FadeFile
		{
			public string SourceName;
			public string TargetName;
			public byte FadeType;
			public int StartTime;
			public int ClipId;
			public int FadeKind;
			public int FileNr;
		}
		private struct AudioFile2
		{
			public int Channel;
			public int Number;
			public string FileName;
			public string FolderPath;
			public long Offset;
			public byte Type;
			public byte Mode;
			public double Gain;
			public double Pan;
			public byte FormatCode;
			public double Duration;
			public int Color;
		}

		private struct AutomationLane
		{
			public int Id;
			public byte Kind;
			public string Label;
			public int Start;
			public int Length;
			public double Gain;
			public double Pan;
			public double Pitch;
			public double Tempo;
			public double Fade;
			public double Offset;
			public bool IsMuted;
			public bool IsLocked;
			public byte Level;
		}

		private struct EnvelopeEntry
		{
			public int Index;
			public int Count;
			public string Title;
			public double Attack;
			public double Release;
			public double Threshold;
		}

		private struct ClipFadeInfo
		{
			public int Channel;
			public int Number;
			public int GroupId;
			public int Width;
			public int Height;
			public byte FadeType;
			public int FilterCount;
			public double X;
			public double Y;
			public double Scale;
			public double Rotation;
			public double Opacity;
			public double Brightness;
			public double Contrast;
			public double Saturation;
		}

		private struct FolderEntry2
		{
			public byte Type;
			public int Position;
			public int ParentIndex;
			public string Name;
			public string FolderPath;
		}

		/// <summary>
		/// Matches tracks and clips whose number equals the held track's NrOrig, not its Nr;
		/// videoTrack must be set before either predicate is called.
		/// </summary>
		private sealed class VideoTrackFilter
		{

			public BraviBex.Model.Track videoTrack;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesTrack(Track t)
			{
				return t.Nr == videoTrack.NrOrig;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesClip(Clip c)
			{
				return c.TrackNr == videoTrack.NrOrig;
			}

		}

		private sealed class AudioDirectoryContext
		{
			public List<DirectoryEntry> dirList;
		}

		/// <summary>
		/// MatchesFolder needs an exact, case-sensitive folder match and a parent index equal to
		/// parentIndex, or -1 or -2, which match any parent. With parentIndex 3 it accepts
		/// ParentIndex 3, -1 and -2 but not 2.
		/// </summary>
		private sealed class AudioFolderContext
		{
			public int parentIndex;
			public string folder;
			public AudioDirectoryContext AudioDirectories;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFolder(FolderEntry directory)
			{
				return directory.Folder == folder && (directory.ParentIndex == parentIndex || directory.ParentIndex == -2 || directory.ParentIndex == -1);
			}

		}

		/// <summary>
		/// MatchesFile compares the file's directory with dirList[Index].Path case-insensitively by
		/// lowercasing both; Index must be inside dirList and neither string may be null.
		/// </summary>
		private sealed class AudioFileContext
		{

			public AudioFolderContext FolderContext;
			public AudioDirectoryContext DirectoryContext;
			public int Index;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFile(AudioFile fAudio)
			{
				return fAudio.FileDirectory.ToLower() == DirectoryContext.dirList[Index].Path.ToLower();
			}

		}

		private sealed class ExportContext
		{
			public List<DirectoryEntry> dirList;
		}

		/// <summary>
		/// Same folder-matching rule as AudioFolderContext, applied to the directories held in an
		/// ExportContext.
		/// </summary>
		private sealed class FolderCursor
		{

			public int parentIndex;
			public string folder;
			public ExportContext VideoDirectories;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFolder(FolderEntry directory)
			{
				return directory.Folder == folder && (directory.ParentIndex == parentIndex || directory.ParentIndex == -2 || directory.ParentIndex == -1);
			}

		}

		/// <summary>
		/// Same directory comparison as AudioFileContext, applied to a VideoFile against
		/// VideoDirectoryContext.dirList[Index].
		/// </summary>
		private sealed class ScanState
		{

			public FolderCursor VideoFolderContext;
			public ExportContext VideoDirectoryContext;
			public int Index;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFile(VideoFile fVideo)
			{
				return fVideo.FileDirectory.ToLower() == VideoDirectoryContext.dirList[Index].Path.ToLower();
			}

		}

		/// <summary>
		/// Predicates keyed on fadeFile.ClipId: the A to F variants match that id exactly, the
		/// "Before" ones match ClipId−1 and the "TwoBefore" one ClipId−2. With ClipId 10 they match
		/// clips 10, 9 and 8.
		/// </summary>
		private sealed class FadeClipContext
		{

			public FadeFile fadeFile;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesClipBeforeFade(Clip c)
			{
				return c.Id == (fadeFile.ClipId - 1);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesClipTwoBeforeFade(Clip c)
			{
				return c.Id == (fadeFile.ClipId - 2);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipA(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipB(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipC(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesClipBeforeFadeB(Clip c)
			{
				return c.Id == (fadeFile.ClipId - 1);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipD(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipE(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesClipBeforeFadeC(Clip c)
			{
				return c.Id == (fadeFile.ClipId - 1);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeClipF(Clip c)
			{
				return c.Id == fadeFile.ClipId;
			}

		}

		/// <summary>
		/// Path is the value the MatchesFile predicates compare against, case-insensitively.
		/// </summary>
		private struct DirectoryEntry
		{
			public string Name;
			public string Path;
		}

	}
}
