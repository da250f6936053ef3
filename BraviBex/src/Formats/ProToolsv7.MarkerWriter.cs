/*
 * Writes fixed-layout binary records for a Pro Tools v7 session export into a BinaryWriter, one
 * record per method, each starting at the offset q given by the caller. Every writer first seeks
 * to q, then appends a ChunkEntry to the shared blocks list and increments blockCount, so the list
 * and the counter grow together. The hex-record writers copy a looked-up hex string out as raw
 * bytes. The header records and the marker list build their fields one at a time, byte-swapping
 * each multi-byte value through IPAddress.HostToNetworkOrder when k is true. The marker list
 * writes placeholder size and count fields, then seeks back to patch them once the real lengths
 * are known. On any exception a writer logs a looked-up message and the exception text, and leaves
 * the stream wherever the failure stopped it.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;
using BraviBex.Model;

namespace BraviBex.Formats
{
	/// <summary>
	/// Handles export of Pro Tools v7 sessions
	/// </summary>
	public partial class ProToolsv7 : Project
	{
/// <summary>
/// Registers a block of type 64, code 8308, then writes the looked-up hex string as raw bytes, two
/// characters per byte. A string "0A1F" becomes the bytes 0x0A and 0x1F. Their order is exactly as
/// the string holds them, whatever k is.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord64(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				// The seek comes first so the bytes land at q, and q is also stored as the block's
				// Position.
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 64;
				headerchunkItem.EventCode = 8308;
				headerchunkItem.Name = StringTable.Strings.Lookup(62830);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				// The block is added before any byte is written, so a later failure still leaves
				// its entry in blocks and in blockCount.
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(62896);
				// The loop steps two characters at a time. An odd-length string makes Substring
				// throw on the last single character. Convert.ToByte throws FormatException on a
				// non-hex pair. Either way the catch logs it, and the bytes already written stay
				// in the stream.
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				// Two log lines are written: a fixed looked-up message, then the exception's own
				// text.
				Fire_WriteLog(this, StringTable.Strings.Lookup(63624), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Same pattern as the type 64 writer, here with block type 77 and code 8351 and its own hex
/// payload and error message.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord77(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 77;
				headerchunkItem.EventCode = 8351;
				headerchunkItem.Name = StringTable.Strings.Lookup(63730);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				// The payload length in bytes is half the string length, for example 40 characters
				// give 20 bytes.
				strHexValues = StringTable.Strings.Lookup(63780);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(63936), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 66, code 8300. Like the other hex writers, it ignores byte
/// order because the bytes come straight from the string.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord66(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 66;
				headerchunkItem.EventCode = 8300;
				headerchunkItem.Name = StringTable.Strings.Lookup(64026);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(64088);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(64236), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 65, code 8299; the stream position after it is q plus half the
/// payload string length.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord65(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 65;
				headerchunkItem.EventCode = 8299;
				headerchunkItem.Name = StringTable.Strings.Lookup(64338);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(64398);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(64546), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 61, code 8296, following the same seek, register and copy
/// steps.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord61(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 61;
				headerchunkItem.EventCode = 8296;
				headerchunkItem.Name = StringTable.Strings.Lookup(64646);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(64710);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(64858), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 62, code 8297.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord62(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 62;
				headerchunkItem.EventCode = 8297;
				headerchunkItem.Name = StringTable.Strings.Lookup(64960);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(65022);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(65170), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 59, code 8294.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord59(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 59;
				headerchunkItem.EventCode = 8294;
				headerchunkItem.Name = StringTable.Strings.Lookup(65272);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(65314);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(66502), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 68, code 8305.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord68(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 68;
				headerchunkItem.EventCode = 8305;
				headerchunkItem.Name = StringTable.Strings.Lookup(66586);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(66642);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(67370), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 69, code 8306.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord69(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 69;
				headerchunkItem.EventCode = 8306;
				headerchunkItem.Name = StringTable.Strings.Lookup(67466);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(67520);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(68248), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Writes a 13-byte record of type 40, code 8237. It holds the lead byte 90, an Int16 of 1, an
/// Int32 size of 6, the Int16 event code and an Int32 of 0. The size 6 equals the bytes that follow
/// the size field: 2 for the code plus 4 for the trailing Int32.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHeaderRecord40(BinaryWriter f, long q, bool k)
{
    byte headerEndmarker99 = 90;
    Int32 headerEndmarker100 = 0;
    Int16 headerEndmarker101;
    string strHexValues = string.Empty;
    try
    {
        // Unlike the hex writers, every field is built here, so k decides the byte order of each
        // multi-byte value.
        f.BaseStream.Position = q;
        ChunkEntry headerchunkItem = new ChunkEntry();
        headerchunkItem.EventType = 40;
        headerchunkItem.EventCode = 8237;
        headerchunkItem.Name = StringTable.Strings.Lookup(68342);
        headerchunkItem.Position = q;
        headerchunkItem.ChildCount = 1;
        headerchunkItem.Description = string.Empty;
        blocks.Add(headerchunkItem);
        blockCount++;
        f.Write(headerEndmarker99);
        headerEndmarker101 = 1;
        // BinaryWriter always writes little-endian, so swapping first yields big-endian output on
        // a little-endian host. For example, the Int16 1 is written as 00 01 with k and as 01 00
        // without it.
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        headerEndmarker100 = 6;
        if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
        f.Write(headerEndmarker100);
        // The block's event code is reused as the on-disk code, so changing EventCode above also
        // changes the bytes written.
        headerEndmarker101 = headerchunkItem.EventCode;
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        headerEndmarker100 = 0;
        if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
        f.Write(headerEndmarker100);
    }
    catch (Exception ex)
    {
        Fire_WriteLog(this, StringTable.Strings.Lookup(68378), true);
        Fire_WriteLog(this, ex.Message, true);
    }
}

/// <summary>
/// Same 13-byte layout as record 40, with type 41 and code 8238. Only the registered name, the code
/// and the error message differ.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHeaderRecord41(BinaryWriter f, long q, bool k)
{
    byte headerEndmarker99 = 90;
    Int32 headerEndmarker100 = 0;
    Int16 headerEndmarker101;
    string strHexValues = string.Empty;
    try
    {
        f.BaseStream.Position = q;
        ChunkEntry headerchunkItem = new ChunkEntry();
        headerchunkItem.EventType = 41;
        headerchunkItem.EventCode = 8238;
        headerchunkItem.Name = StringTable.Strings.Lookup(68454);
        headerchunkItem.Position = q;
        headerchunkItem.ChildCount = 1;
        headerchunkItem.Description = string.Empty;
        blocks.Add(headerchunkItem);
        blockCount++;
        f.Write(headerEndmarker99);
        headerEndmarker101 = 1;
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        headerEndmarker100 = 6;
        if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
        f.Write(headerEndmarker100);
        headerEndmarker101 = headerchunkItem.EventCode;
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        headerEndmarker100 = 0;
        if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
        f.Write(headerEndmarker100);
    }
    catch (Exception ex)
    {
        Fire_WriteLog(this, StringTable.Strings.Lookup(68488), true);
        Fire_WriteLog(this, ex.Message, true);
    }
}

/// <summary>
/// Writes the marker list record, type 42 and code 8240. It starts with the same lead-byte, Int16
/// and size header as the other records, then a marker count, then one nested record per written
/// marker. Size and count fields are written as placeholders and patched by seeking back. The
/// stream is left positioned at the end of the list.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteMarkerList(BinaryWriter f, long q, bool k)
{
    // The lead byte value 90 starts the list, each marker record, and the small sub-record inside
    // each marker.
    byte headerEndmarker99 = 90;
    Int64 headerEndmarker102 = 0;
    Int32 headerEndmarker100 = 0;
    Int16 headerEndmarker101;
    byte headerEndmarker104 = 0;
    string strHexValues = string.Empty;
    // Stream offsets used for back-patching: 95 is the list size field, 97 the list count field,
    // and 98 the current marker's size field. Both 96 and 103 hold an end position: 96 for the
    // list and 103 for a marker.
    Int64 headerEndmarker95 = 0;
    Int64 headerEndmarker96 = 0;
    Int64 headerEndmarker97 = 0;
    Int64 headerEndmarker98 = 0;
    Int64 headerEndmarker103 = 0;
    // Counts only the markers actually emitted. It drives both the MaxNrOfMarkers cap and the
    // count patched in at the end.
    int iNumberOfMarkersWritten = 0;
    try
    {
        f.BaseStream.Position = q;
        ChunkEntry headerchunkItem = new ChunkEntry();
        headerchunkItem.EventType = 42;
        headerchunkItem.EventCode = 8240;
        headerchunkItem.Name = StringTable.Strings.Lookup(68560);
        headerchunkItem.Position = q;
        headerchunkItem.ChildCount = 1;
        headerchunkItem.Description = string.Empty;
        blocks.Add(headerchunkItem);
        blockCount++;
        f.Write(headerEndmarker99);
        // The list header carries an Int16 of 3, where the plain header records carry 1.
        headerEndmarker101 = 3;
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        // The offset is taken before the size field is written, so it points at the 4-byte slot to
        // patch later.
        headerEndmarker95 = f.BaseStream.Position;
        // The placeholder 6 is already correct for an empty list: 2 bytes of code plus the 4-byte
        // zero count written in the else branch.
        headerEndmarker100 = 6;
        if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
        f.Write(headerEndmarker100);
        headerEndmarker101 = headerchunkItem.EventCode;
        if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
        f.Write(headerEndmarker101);
        // With no markers the placeholder size stays as written and only a zero count follows,
        // giving a 17-byte record.
        if (MarkerList.Count > 0)
        {
            // The count slot first receives MarkerList.Count and is overwritten later with the
            // number actually written. Skipped marker types and the cap can make it smaller. For
            // example, 5 entries with one type 6 give a final count of 4.
            headerEndmarker97 = f.BaseStream.Position;
            headerEndmarker100 = MarkerList.Count;
            if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
            f.Write(headerEndmarker100);
            for (int a = 0; a < MarkerList.Count; a++)
            {
                // The cap is checked before each entry. Once MaxNrOfMarkers markers are written,
                // the remaining entries are not examined; a cap of 0 or less writes none.
                if (iNumberOfMarkersWritten >= MaxNrOfMarkers) break;
                BraviBex.Model.Marker currentMarker = MarkerList[a];
                // Entries of type 6, 8 and 11 are never written on their own. They only supply the
                // end time for a preceding marker of type 5, 7 or 10.
                if ((currentMarker.TypeWrite == 6) || (currentMarker.TypeWrite == 8) || (currentMarker.TypeWrite == 11))
                {
                }
                else
                {
                    iNumberOfMarkersWritten++;
                    f.Write(headerEndmarker99);
                    // Each marker record opens with the lead byte and an Int16 of 6, followed by
                    // its own size slot.
                    headerEndmarker101 = 6;
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    // This offset is remembered so the marker's size can be patched once its
                    // variable-length name and description are written.
                    headerEndmarker98 = f.BaseStream.Position;
                    headerEndmarker100 = 6;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker101 = 8311;
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    // The ordinal comes from the position in MarkerList, not from the written
                    // count, so skipped entries still advance it. A list of types [5, 6, 5] writes
                    // ordinals 1 and 3.
                    headerEndmarker101 = (Int16)(a + 1);
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    headerEndmarker100 = 259;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    // The length prefix is the character count of the sanitized name. The
                    // characters follow through the writer's encoding, with no terminator.
                    strHexValues = SanitizeFileName(currentMarker.Name);
                    headerEndmarker100 = strHexValues.Length;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    f.Write(strHexValues.ToCharArray());
                    // The first of two 64-bit times, taken from the marker's TimeWrite.
                    headerEndmarker102 = Convert.ToInt64(currentMarker.TimeWrite);
                    if (k) headerEndmarker102 = IPAddress.HostToNetworkOrder(headerEndmarker102);
                    f.Write(headerEndmarker102);
                    // The value is reloaded because the swap above may have reversed its bytes.
                    // This also makes the second time default to the start time.
                    headerEndmarker102 = Convert.ToInt64(currentMarker.TimeWrite);
                    switch (currentMarker.TypeWrite)
                    {

                        // Looks forward from this entry for the first type 6 entry and uses its
                        // time as the second value. If none is found, the second time stays equal
                        // to the first. For example, a type 5 marker at 48000 followed later by a
                        // type 6 at 96000 writes 48000, then 96000.
                        case 5:
                            for (int h = a; h < MarkerList.Count; h++)
                            {
                                if (MarkerList[h].TypeWrite == 6)
                                {
                                    headerEndmarker102 = Convert.ToInt64(MarkerList[h].TimeWrite);
                                    break;
                                }
                            }

                            break;
                        // Same forward search, pairing a type 7 marker with the next type 8 entry.
                        case 7:
                            for (int h = a; h < MarkerList.Count; h++)
                            {
                                if (MarkerList[h].TypeWrite == 8)
                                {
                                    headerEndmarker102 = Convert.ToInt64(MarkerList[h].TimeWrite);
                                    break;
                                }
                            }

                            break;
                        // Same forward search, pairing a type 10 marker with the next type 11
                        // entry.
                        case 10:
                            for (int h = a; h < MarkerList.Count; h++)
                            {
                                if (MarkerList[h].TypeWrite == 11)
                                {
                                    headerEndmarker102 = Convert.ToInt64(MarkerList[h].TimeWrite);
                                    break;
                                }
                            }

                            break;
                        // Any other type writes its start time twice.
                        default:
                            {

                                break;
                            }
                    }
                    // The swap happens only now, after the switch, so the pairing searches compare
                    // and copy values in host order.
                    if (k) headerEndmarker102 = IPAddress.HostToNetworkOrder(headerEndmarker102);
                    f.Write(headerEndmarker102);
                    // Fixed bytes between the time pair and the description, stored as a hex
                    // string with two characters per byte. An odd length throws, and the catch below
                    // logs the exception; a non-hex pair is written as 0.
                    strHexValues = StringTable.Strings.Lookup(68604);
                    for (int i = 0; i < strHexValues.Length; i += 2)
                    {
                        string sub = strHexValues.Substring(i, 2);
                        byte.TryParse(sub, System.Globalization.NumberStyles.HexNumber, null, out headerEndmarker104);
                        f.Write(headerEndmarker104);
                    }
                    // The description uses the same sanitize, character-count prefix and
                    // raw-characters form as the name.
                    strHexValues = SanitizeFileName(currentMarker.Description);
                    headerEndmarker100 = strHexValues.Length;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    f.Write(strHexValues.ToCharArray());
                    // Fixed trailer: four zero bytes, then Int32 fields 0, -1, 0, 0, 0, -1, 0, 0,
                    // 0, an Int16 of -2 and an Int32 of 1, each swapped when k is set.
                    headerEndmarker104 = 0;
                    f.Write(headerEndmarker104);
                    f.Write(headerEndmarker104);
                    f.Write(headerEndmarker104);
                    f.Write(headerEndmarker104);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = -1;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = -1;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker100 = 0;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker101 = -2;
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    headerEndmarker100 = 1;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    // Each marker ends with a 13-byte sub-record shaped like header records 40 and
                    // 41: lead byte, Int16 1, size 6, code 9478 and an Int32 of -1. Its size 6
                    // again counts the code plus the last Int32.
                    f.Write(headerEndmarker99);
                    headerEndmarker101 = 1;
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    headerEndmarker100 = 6;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    headerEndmarker101 = 9478;
                    if (k) headerEndmarker101 = IPAddress.HostToNetworkOrder(headerEndmarker101);
                    f.Write(headerEndmarker101);
                    headerEndmarker100 = -1;
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    // The marker's size is the bytes from just after its size slot to the current
                    // end. For example, a slot at 120 and an end at 250 give 250 - 120 - 4 = 126.
                    headerEndmarker103 = f.BaseStream.Position;
                    f.BaseStream.Position = headerEndmarker98;
                    // Convert.ToInt32 throws OverflowException if the span exceeds the Int32
                    // range. The catch then logs it and leaves this placeholder unpatched.
                    headerEndmarker100 = Convert.ToInt32(headerEndmarker103 - headerEndmarker98 - 4);
                    if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
                    f.Write(headerEndmarker100);
                    // Returning to the end position lets the next marker append after this one
                    // instead of over the patched slot.
                    f.BaseStream.Position = headerEndmarker103;
                }
            }

            // The list size is patched the same way as each marker: the end position minus the
            // size-slot offset minus 4. The count slot is then set to the written total, and the
            // stream returns to the end.
            headerEndmarker96 = f.BaseStream.Position;
            f.BaseStream.Position = headerEndmarker95;
            headerEndmarker100 = Convert.ToInt32(headerEndmarker96 - headerEndmarker95 - 4);
            if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
            f.Write(headerEndmarker100);
            f.BaseStream.Position = headerEndmarker97;
            headerEndmarker100 = iNumberOfMarkersWritten;
            if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
            f.Write(headerEndmarker100);
            f.BaseStream.Position = headerEndmarker96;

        }
        else
        {
            // Only the zero count is written, so the record ends right after it.
            headerEndmarker100 = 0;
            if (k) headerEndmarker100 = IPAddress.HostToNetworkOrder(headerEndmarker100);
            f.Write(headerEndmarker100);
        }
    }
    catch (Exception ex)
    {
        // A failure partway through the list leaves the size and count slots holding their
        // placeholder values. Any marker bytes already written stay in the stream.
        Fire_WriteLog(this, StringTable.Strings.Lookup(68848), true);
        Fire_WriteLog(this, ex.Message, true);
    }
}

/// <summary>
/// Hex-payload writer for block type 67, code 8301, using the same seek, register and
/// two-characters-per-byte copy as the other hex writers.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord67(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 67;
				headerchunkItem.EventCode = 8301;
				headerchunkItem.Name = StringTable.Strings.Lookup(68932);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(68962);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(69354), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 73, code 8323.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord73(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 73;
				headerchunkItem.EventCode = 8323;
				headerchunkItem.Name = StringTable.Strings.Lookup(69424);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(69474);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(69630), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 74, code 8335.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord74(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 74;
				headerchunkItem.EventCode = 8335;
				headerchunkItem.Name = StringTable.Strings.Lookup(69720);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(69772);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(69876), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		
/// <summary>
/// Hex-payload writer for block type 76, code 8350. As in every writer here, a failure is logged
/// rather than thrown back to the caller.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)] private void WriteHexRecord76(BinaryWriter f, long q, bool k)
		{
			
			string strHexValues = string.Empty;
			byte byteHexValue = 0;
			try
			{
				f.BaseStream.Position = q;
				ChunkEntry headerchunkItem = new ChunkEntry();
				headerchunkItem.EventType = 76;
				headerchunkItem.EventCode = 8350;
				headerchunkItem.Name = StringTable.Strings.Lookup(69968);
				headerchunkItem.Position = q;
				headerchunkItem.ChildCount = 1;
				headerchunkItem.Description = string.Empty;
				blocks.Add(headerchunkItem);
				blockCount++;
				strHexValues = StringTable.Strings.Lookup(70020);
				for(int i = 0; i < strHexValues.Length; i += 2)
				{
					string sub = strHexValues.Substring(i, 2);
					byteHexValue = Convert.ToByte(sub, 16);
					f.Write(byteHexValue);
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, StringTable.Strings.Lookup(70064), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
	}
}
