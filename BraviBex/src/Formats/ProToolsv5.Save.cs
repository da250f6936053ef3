/*
 * Serializes the project into a binary session file with a .ptx extension, and translates fade ids
 * into alpha and power settings. Save resets the block lists, then calls a fixed chain of writers,
 * handing each one the writer's current stream position and the byte-order flag, so blocks are
 * laid end to end in call order. The finished memory stream then goes through DecryptStream and
 * SaveStreamToFile. InitHeader writes a fixed preamble. Each of the four block writers here
 * records a ChunkEntry in blocks, then writes a 0x5a marker byte, a 16-bit value, a 32-bit length
 * and the block type before its content. WritePathBlock and WriteAudioBlock back-patch that length
 * after their variable-size content, and InitHeader and these block writers catch and log their
 * own errors instead of stopping Save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using BraviBex.Model;

namespace BraviBex.Formats
{
	/// <summary>
	/// Pro Tools v5.3.x
	/// </summary>
	public partial class ProToolsv5 : Project
	{
		/// <summary>
		/// Convert the fade.
		/// </summary>
		/// <param name='aFade'>
		/// A fade.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ConvertFade(Fade aFade)
		{
			// Rewrites the fade in place from its Id. The tens digit picks Alpha and the sign of
			// Power: 1x gives Alpha 0 and negative, 2x gives Alpha 0 and positive, 3x gives Alpha
			// 1 and positive, and 4x gives Alpha 1 and negative. The units digit 1 to 7 picks the
			// magnitude 600, 800, 1000, 1500, 3000, 5000 or 10000, so Id 24 gives Alpha 0 and
			// Power 1500, and Id 46 gives Alpha 1 and Power -5000.
			switch (aFade.Id)
			{
				 case 11:
					aFade.Alpha = 0d;
					aFade.Power = -600d;
					break;
				 case 12:
					aFade.Alpha = 0d;
					aFade.Power = -800d;
					break;
				 case 13:
					aFade.Alpha = 0d;
					aFade.Power = -1000d;
					break;
				 case 14:
					aFade.Alpha = 0d;
					aFade.Power = -1500d;
					break;
				 case 15:
					aFade.Alpha = 0d;
					aFade.Power = -3000d;
					break;
				 case 16:
					aFade.Alpha = 0d;
					aFade.Power = -5000d;
					break;
				 case 17:
					aFade.Alpha = 0d;
					aFade.Power = -10000d;
					break;
				 // Single-digit ids act as aliases: 5 shares the settings of 21. Further down, 3,
				 // 1, 7, 4 and 2 share those of 31, 32, 33, 34 and 36. No single-digit id reaches
				 // 35, 37 or any negative-power group.
				 case 5:
				 case 21:
					aFade.Alpha = 0d;
					aFade.Power = 600d;
					break;
				 case 22:
					aFade.Alpha = 0d;
					aFade.Power = 800d;
					break;
				 case 23:
					aFade.Alpha = 0d;
					aFade.Power = 1000d;
					break;
				 case 24:
					aFade.Alpha = 0d;
					aFade.Power = 1500d;
					break;
				 case 25:
					aFade.Alpha = 0d;
					aFade.Power = 3000d;
					break;
				 case 26:
					aFade.Alpha = 0d;
					aFade.Power = 5000d;
					break;
				 case 27:
					aFade.Alpha = 0d;
					aFade.Power = 10000d;
					break;
				 case 3:
				 case 31:
					aFade.Alpha = 1d;
					aFade.Power = 600d;
					break;
				 case 1:
				 case 32:
					aFade.Alpha = 1d;
					aFade.Power = 800d;
					break;
				 case 7:
				 case 33:
					aFade.Alpha = 1d;
					aFade.Power = 1000d;
					break;
				 case 4:
				 case 34:
					aFade.Alpha = 1d;
					aFade.Power = 1500d;
					break;
				 case 35:
					aFade.Alpha = 1d;
					aFade.Power = 3000d;
					break;
				 case 2:
				 case 36:
					aFade.Alpha = 1d;
					aFade.Power = 5000d;
					break;
				 case 37:
					aFade.Alpha = 1d;
					aFade.Power = 10000d;
					break;
				 case 41:
					aFade.Alpha = 1d;
					aFade.Power = -600d;
					break;
				 case 42:
					aFade.Alpha = 1d;
					aFade.Power = -800d;
					break;
				 case 43:
					aFade.Alpha = 1d;
					aFade.Power = -1000d;
					break;
				 case 44:
					aFade.Alpha = 1d;
					aFade.Power = -1500d;
					break;
				 case 45:
					aFade.Alpha = 1d;
					aFade.Power = -3000d;
					break;
				 case 46:
					aFade.Alpha = 1d;
					aFade.Power = -5000d;
					break;
				 case 47:
					aFade.Alpha = 1d;
					aFade.Power = -10000d;
					break;
				 // Any other Id, such as 0, 6, 8, 9 or a number outside the four groups, clears
				 // Alpha and Power and also sets Id to 0, so the fade leaves here unmapped.
				 default:
					aFade.Alpha = 0d;
					aFade.Power = 0d;
					aFade.Id = 0; // ignore fade id
					break;
			}
		}

		/// <summary>
		/// Create a Pro Tools 5.3.x session.
		/// </summary>
		/// <param name='aFolder'>
		/// Folder where the session is created.
		/// </param>
		/// <param name='aFileName'>
		/// Session name with extension.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Save(string aFolder, string aFileName)
		{
			// An exception thrown directly in this body, such as a null aFileName or a failure
			// while saving the file, reaches the catch below and becomes false. The block writers
			// in this file catch and log their own errors, so a failure inside one of them leaves
			// that block partly written and the save still goes on.
			try
			{
			    Folder = aFolder;

			    // A name already ending in .ptx is kept and anything else gets the extension
			    // appended, so "Mix" becomes "Mix.ptx". The comparison is case-sensitive, so
			    // "Mix.PTX" becomes "Mix.PTX.ptx".
			    if (!aFileName.EndsWith(".ptx"))
			    {
			        aFileName += ".ptx";
			    }

                // Both lists are rebuilt on every call so entries from an earlier save are not
                // carried into this one; each block writer appends its ChunkEntry to blocks in
                // write order.
                blocks = new List<ChunkEntry>();
                SubRecords = new List<ChunkEntry>();

			    Fire_WriteLog(this, "Creating Pro Tools file in " + Folder + aFileName, false);

			    // When this flag is set, every multi-byte integer passes through
			    // IPAddress.HostToNetworkOrder before BinaryWriter, which itself always writes
			    // little-endian, stores it. On a little-endian machine this reverses the bytes, so
			    // the int 4 lands in the file as 00 00 00 04. Save always passes true.
			    bool littleEndian = true;

			    // The whole session is built in memory, and this method writes to disk only after
			    // every writer has run.
			    MemoryStream ms = new MemoryStream();
			    BinaryWriter bw = new BinaryWriter(ms);

			    // The header goes at position 0, and every later writer receives
			    // bw.BaseStream.Position, so each block begins exactly where the previous one
			    // ended. The call order below is therefore the byte order of the file, and adding,
			    // removing or reordering a call shifts every block after it.
			    InitHeader(bw, 0, littleEndian);
			    WriteLocaleBlock(bw, bw.BaseStream.Position, littleEndian);
			    WritePathBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteAudioBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteTextBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteHeaderChunk(bw, bw.BaseStream.Position, littleEndian);
			    WriteProjectFile(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexPayload2(bw, bw.BaseStream.Position, littleEndian);
			    WritePool(bw, bw.BaseStream.Position, littleEndian, false);
			    WriteSettingsRecord(bw, bw.BaseStream.Position, littleEndian);
			    WriteMixerRecord(bw, bw.BaseStream.Position, littleEndian);
			    WriteViewRecord(bw, bw.BaseStream.Position, littleEndian);
			    WriteDefaultRecords(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexBlockA(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexBlockB(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexBlockC(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexBlockD(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexBlockE(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexChunkFirst(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexChunkSecond(bw, bw.BaseStream.Position, littleEndian);
			    WriteSessionHeader(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexChunkThird(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexChunkFourth(bw, bw.BaseStream.Position, littleEndian);
			    WriteFrameRateHeader(bw, bw.BaseStream.Position, littleEndian);
			    WriteClipList(bw, bw.BaseStream.Position, littleEndian);
			    WriteSummaryRecordA(bw, bw.BaseStream.Position, littleEndian);
			    WriteSummaryRecordB(bw, bw.BaseStream.Position, littleEndian);
			    WriteFadeSection(bw, bw.BaseStream.Position, littleEndian);
			    WriteVideoHeader(bw, bw.BaseStream.Position, littleEndian, false);
			    WriteTrackList(bw, bw.BaseStream.Position, littleEndian);
			    WriteTrackIndex(bw, bw.BaseStream.Position, littleEndian, false);
			    WriteVideoInfo(bw, bw.BaseStream.Position, littleEndian, false);
			    WriteMarkerBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexPayload3(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexTrailer(bw, bw.BaseStream.Position, littleEndian);
			    WriteGroupBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteRegionBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteTrackHeader(bw, bw.BaseStream.Position, littleEndian);
			    WriteTrackHeaderAlt(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexPayload(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexPayloadSecond(bw, bw.BaseStream.Position, littleEndian);
			    WriteSessionTracks(bw, bw.BaseStream.Position, littleEndian, false, false);
			    WriteCodecBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteSettingsBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteMixBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteTailBlock(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType21(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType51(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType49(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType70(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType22(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType23(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType25(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType24(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType26(bw, bw.BaseStream.Position, littleEndian, false);
			    WriteBlockType27(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType28(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType29(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType30(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType31(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType55(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType56(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType63(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType64(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType77(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType66(bw, bw.BaseStream.Position, littleEndian);
			    WriteBlockType65(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord61(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord62(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord59(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord68(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord69(bw, bw.BaseStream.Position, littleEndian);
			    WriteHeaderRecord40(bw, bw.BaseStream.Position, littleEndian);
			    WriteHeaderRecord41(bw, bw.BaseStream.Position, littleEndian);
			    WriteMarkerRecords(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord67(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord73(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord74(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord76(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord80(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord82(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord81(bw, bw.BaseStream.Position, littleEndian);
			    WriteRecord78(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexSectionA(bw, bw.BaseStream.Position, littleEndian);
			    WriteHexSectionB(bw, bw.BaseStream.Position, littleEndian);
			    WriteTrackHeaders(bw, bw.BaseStream.Position, littleEndian);
			    WriteSecondaryTrackHeaders(bw, bw.BaseStream.Position, littleEndian);
			    WriteFadeClips(bw, bw.BaseStream.Position, littleEndian);
			    WriteFooterChunk(bw, bw.BaseStream.Position, littleEndian);
			    WriteFooterChunkAlt(bw, bw.BaseStream.Position, littleEndian);
			    WriteEndChunk(bw, bw.BaseStream.Position, littleEndian);
			    WriteClipBlock(bw, bw.BaseStream.Position, littleEndian, false);

			    // The finished memory stream is passed through DecryptStream, and its result, not
			    // ms, is what gets saved.
			    MemoryStream end = DecryptStream(ms);

			    string path = Path.Combine(aFolder, aFileName);

				// Folder and the file name are joined with Path.Combine, so the file lands inside
				// the folder whether or not it ends with a path separator.
				SaveStreamToFile(end, path);
			    Fire_WriteLog(this, "Pro Tools file created", false);

			    // Success is reported once SaveStreamToFile returns without throwing.
			    return true;
			}
			catch (Exception ex)
			{
				// Two log entries are written, a fixed label and the exception text, and false
				// tells the caller the export failed.
				Fire_WriteLog(this, "Error exporting Pro Tools v53 session", true);
				Fire_WriteLog(this, ex.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Initializes the header.
		/// </summary>
		/// <param name='bw'>
		/// Binary Writer
		/// </param>
		/// <param name='bPos'>
		/// Position in the stream.
		/// </param>
		/// <param name='littleEndian'>
		/// Is little endian?
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitHeader(BinaryWriter bw, long bPos, bool littleEndian)
		{
			int num = 0;
			byte b = 0;
			short num2 = 0;
			byte b2 = 0x5a; //90
			string st = string.Empty;

			try
			{
				// Writes a fixed 31-byte preamble at bPos, which Save sets to 0. It holds five
				// 32-bit constants, the 0x5a byte, a 16-bit 1, and then the 32-bit values 4 and
				// 0x31f2. None of it depends on the project, and unlike the block writers it adds
				// no ChunkEntry.
				bw.BaseStream.Position = bPos;

				num = 0x03137658;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = -0x43611c3c;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x290b6eb0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = -0x6b0925c4;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x015277a6;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				// A single byte has no byte order, so the 0x5a marker is written without the swap.
				bw.Write(b2);

				num2 = 0x0001;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num = 0x00000004;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x000031f2;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed, so Save carries on from wherever the stream
				// stopped.
				Fire_WriteLog(this, "Error init ptx header file:", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Locale block of the session
		/// Movie
		/// </summary>
		/// <param name='bw'>
		/// Binary Write.
		/// </param>
		/// <param name='bPos'>
		/// Position in the stream.
		/// </param>
		/// <param name='littleEndian'>
		/// Is little endian?
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteLocaleBlock(BinaryWriter bw, long bPos, bool littleEndian)
		{
			byte b2 = 0x5a; //90
			byte b = 0x01;
			int num = 0x00;
			short num2 = 0x0000;
			string st = string.Empty;

			try
			{
				// Registers the block as Movie at the current stream position. This writer does
				// not seek to bPos and relies on the stream already being there.
				ChunkEntry ih = new ChunkEntry();
				ih.Level = 0x01;
				ih.BlockType = 0x03;
				ih.Name = "Movie";
				ih.StartPosition = bw.BaseStream.Position;
				ih.ChildCount = 1;
				ih.Description = string.Empty;
				blocks.Add(ih);
				blockCount++;

				// Block prefix: the 0x5a marker, a 16-bit 2, a 32-bit length and the 16-bit block
				// type.
				bw.Write(b2);

				num2 = 0x0002;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// The length is the constant 99 and is never back-patched, so editing the fields
				// below does not update it, unlike in WritePathBlock and WriteAudioBlock.
				num = 0x00000063;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = ih.BlockType;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				b = 0x01;
				bw.Write(b);

				st = "None";

				// Strings are written as a 32-bit character count followed by the characters with
				// no terminator, so "None" becomes a count of 4 and then four bytes. The writer
				// from Save uses BinaryWriter's default UTF-8 encoding, so the character count
				// equals the byte count only for ASCII text like the literals here.
				char[] chars = st.ToCharArray();

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(chars);

				num = 0x00000003;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x00000007;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x00000001;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x00000000;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				st = "@#96kHz";

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				b = 0x01;
				bw.Write(b);

				st = "//";

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				b = 0x00;
				bw.Write(b);

				st = "!0";

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				b = 0x02;
				bw.Write(b);

				b = 0x00;
				bw.Write(b);

				// The flag picks which literal is written, and the count follows it: 9 for the
				// first string, 11 for the second.
				if (littleEndian) st = "8,880,000";
				else st = "000,008,880";

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				// Takes the language part of the UI culture name, so "fr-CA" gives "fr" and the
				// invariant culture's empty name gives "". Split returns at least one element, so
				// index 0 always exists.
				string lang = CultureInfo.CurrentUICulture.Name.Split('-')[0];

				if (lang != null)
				{
					// The languages de, fr, it and ru map to 5, 6, 7 and 8 after lower-casing, and
					// every other language writes 0. A French-Canadian UI, for example, writes 6
					// as the block's last field.
					if (lang.ToLower().Equals("de"))
					{
						num = 0x0000005;
					}
					else if (lang.ToLower().Equals("fr"))
					{
						num = 0x0000006;
					}
					else if (lang.ToLower().Equals("it"))
					{
						num = 0x0000007;
					}
					else if (lang.ToLower().Equals("ru"))
					{
						num = 0x0000008;
					}
					else
					{
						num = 0x00000000;
					}
				}
				else
				{
					num = 0x00000000;
				}

				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed, and the next writer starts from wherever the
				// stream stopped.
				Fire_WriteLog(this, "Error writing block 05.", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Path block of the session
		/// MetaFrame
		/// </summary>
		/// <param name='bw'>
		/// Binary Write.
		/// </param>
		/// <param name='bPos'>
		/// Position in the stream.
		/// </param>
		/// <param name='littleEndian'>
		/// Is little endian?
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WritePathBlock(BinaryWriter bw, long bPos, bool littleEndian)
		{
			byte b2 = 0x5a; //90
			int num = 0x00;
			short num2;
			byte b = 0x00;
			string st = string.Empty;
			long marker1 = 0;
			long marker2 = 0;

			try
			{
				// Unlike WriteLocaleBlock, this writer seeks to bPos and records bPos as the
				// start; because Save passes the current position, the two agree.
				bw.BaseStream.Position = bPos;

				ChunkEntry ih = new ChunkEntry();
				ih.Level = 0x3c;
				ih.BlockType = 0x2067;
				ih.Name = "MetaFrame";
				ih.StartPosition = bPos;
				ih.ChildCount = 1;
				ih.Description = string.Empty;
				blocks.Add(ih);
				blockCount++;

				bw.Write(b2);

				num2 = 0x0005;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// marker1 is the offset of the 32-bit length field, and the 0xe7 written there is
				// a placeholder that is overwritten once the block's end is known.
				marker1 = bw.BaseStream.Position;

				num = 0x000000e7;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = ih.BlockType;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num2 = 0x00;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x002ac12a;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x4e870a08; 
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = -0x36ca0000; 
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 10;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				// Writes the strings "\Guid1" to "\Guid5"; the backslash is one character, so each
				// count is 6.
				for (int i = 1; i <= 5; i++)
				{
					st = "\\Guid" + i;

					num = st.Length;
					if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());
				}

				// Five 32-bit zeros follow, then one more zero before the folder path.
				for (int i = 1; i <= 5; i++)
				{
					num = 0;
					if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
				}

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				// Splits Folder on backslashes and writes the part count, then an empty string in
				// place of the first part, then each later part. For example, "C:\Audio\Song\"
				// splits into "C:", "Audio", "Song" and "", so the count is 4 and the strings
				// written are "", "Audio", "Song" and "". A Folder without backslashes writes a
				// count of 1 and only the empty string.
				string[] paths = Folder.Split('\\');

				num = paths.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				st = "";

				num = st.Length;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				for (int i = 1; i < paths.Length; i++)
				{
					st = paths[i];

					// Path parts are counted with UTF8.GetByteCount, which matches the bytes the
					// UTF-8 writer emits even when a folder name has non-ASCII characters.
					num = Encoding.UTF8.GetByteCount(st);
					if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());
				}

				// The session title with a trailing dot is written as one more string, counted the
				// same way.
				string name = Title + ".";

				st = name;

				num = Encoding.UTF8.GetByteCount(st);
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);
				bw.Write(st.ToCharArray());

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = 0;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num = 0;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				// The three constants from the start of the block are written again here
				// unchanged.
				num = 0x002ac12a;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x4e870a08;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = -0x36ca0000;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x00000001; 
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = 0;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				b = 0x00;
				bw.Write(b);

				// marker2 is the end of the block. The value stored at marker1 counts every byte
				// after the length field, which is why 4 is subtracted: with marker1 at 100 and
				// marker2 at 400 the field holds 296. Convert.ToInt32 throws OverflowException if
				// the span exceeds int range, and the catch below logs it.
				marker2 = bw.BaseStream.Position;

				bw.BaseStream.Position = marker1;
				num = Convert.ToInt32(marker2 - marker1 - 4);
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				// Returning to marker2 is required. Save hands the next writer
				// bw.BaseStream.Position, so leaving the stream at marker1 + 4 would make the next
				// block overwrite this one.
				bw.BaseStream.Position = marker2;
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, "Error writing block 06.", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Audio block of the session
		/// </summary>
		/// <param name='bw'>
		/// Binary Write.
		/// </param>
		/// <param name='bPos'>
		/// Position in the stream.
		/// </param>
		/// <param name='littleEndian'>
		/// Is little endian?
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteAudioBlock(BinaryWriter bw, long bPos, bool littleEndian)
		{
			byte b2 = 0x5a; //90
			int num = 0x00;
			short num2;
			byte b = 0x00;
			string st = string.Empty;
			long marker1 = 0;
			long marker2 = 0;

			try
			{
				bw.BaseStream.Position = bPos;

				ChunkEntry ih = new ChunkEntry();
				ih.Level = 0x0a;
				ih.BlockType = 0x1028;
				ih.Name = string.Empty;
				ih.StartPosition = bPos;
				ih.ChildCount = 1;
				ih.Description = string.Empty;
				blocks.Add(ih);
				blockCount++;

				bw.Write(b2);

				num2 = 0x0005;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// Same scheme as WritePathBlock: 0x73 is a placeholder length that is overwritten
				// at the end.
				marker1 = bw.BaseStream.Position;

				num = 0x00000073;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = ih.BlockType;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// The format byte comes only from the first entry of AudioFileList. TypeId 4
				// writes 4 and TypeId 8 writes 2; any other TypeId, a null first entry, or a null
				// or empty list writes 3.
				if (AudioFileList != null && AudioFileList.Count > 0)
				{
					AudioFile af = AudioFileList[0];
					if (af == null)
					{
						b = 0x03;
					}
					else
					{
						switch (af.TypeId)
						{
							 case 4:
								b = 0x04;
								break;
							 case 8:
								b = 0x02;
								break;
							 default:
								b = 0x03;
								break;
						}
					}
				}
				else
				{
					b = 0x03;
				}

				bw.Write(b);

				// A negative BitRate falls back to 16; otherwise BitRate is cast to a single byte,
				// so 24 is written as 24.
				if (BitRate < 0)
				{
					b = 16;
				}
				else
				{
					b = (byte)BitRate;
				}

				bw.Write(b);

				num = (int)this.SampleRate;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num = 0x00000000;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = 0x0001;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// The two 16-bit fields and the six names are written only when the flag is set,
				// so the block is shorter otherwise, and the back-patched length stays correct
				// either way. Inside this branch the swap is unconditional because the flag is
				// already known to be true.
				if (littleEndian)
				{
					num2 = 0x0000;
					num2 = IPAddress.HostToNetworkOrder(num2);
					bw.Write(num2);

					// 6 is the number of names written right after it.
					num2 = 0x0006;
					num2 = IPAddress.HostToNetworkOrder(num2);
					bw.Write(num2);

					st = "Normal";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());

					st = "Chunky";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());

					st = "Other";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());

					st = "Pre Fade";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());

					st = "Sweetening";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());

					st = "Pickups";

					num = st.Length;
					num = IPAddress.HostToNetworkOrder(num);
					bw.Write(num);
					bw.Write(st.ToCharArray());
				}

				num = 0x00000000;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = 0x0002;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// Patches the length as in WritePathBlock, counting the bytes after the length
				// field, but with a plain int cast. The stream is then returned to marker2 so the
				// next writer appends after this block.
				marker2 = bw.BaseStream.Position;

				num = (int)(marker2 - marker1 - 4);

				bw.BaseStream.Position = marker1;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				bw.BaseStream.Position = marker2;
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, "Error writing block 00.", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// This writes a fixed-size block with no length patching. Only the BlockType field comes
		/// from the block entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteTextBlock(BinaryWriter bw, long bPos, bool littleEndian)
		{
			byte b = 0x5a; //90
			int num = 0x00;
			short num2;
			byte b2 = 0x00;

			try
			{
				bw.BaseStream.Position = bPos;

				// Registered as "MIDI Track" with type 8230, which is 0x2026, at bPos.
				ChunkEntry ih = new ChunkEntry();
				ih.Level = 35;
				ih.BlockType = 8230;
				ih.Name = "MIDI Track";
				ih.StartPosition = bPos;
				ih.ChildCount = 1;
				ih.Description = string.Empty;
				blocks.Add(ih);
				blockCount++;

				// Here b holds the 0x5a marker and b2 the payload bytes, the reverse of how the
				// other writers use these names.
				bw.Write(b);

				num2 = 0x0002;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				// 17 is exactly the number of bytes after this field: 2 for the block type, then
				// 1, 4, 2, 1, 1 and three 2-byte shorts. With the 7-byte prefix the whole block is
				// 24 bytes, and adding or removing a field below means changing this number by
				// hand.
				num = 17;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = ih.BlockType;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				b2 = 0x00;
				bw.Write(b2);

				num = 6;
				if (littleEndian) num = IPAddress.HostToNetworkOrder(num);
				bw.Write(num);

				num2 = 0;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				b2 = 0x00;
				bw.Write(b2);

				b2 = 0x5c;
				bw.Write(b2);

				num2 = 0;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num2 = 32;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);

				num2 = 32;
				if (littleEndian) num2 = IPAddress.HostToNetworkOrder(num2);
				bw.Write(num2);
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed, and the rest of Save continues.
				Fire_WriteLog(this, "Error loading block ", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
	}
}
