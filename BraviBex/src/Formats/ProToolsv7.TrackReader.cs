/*
 * Parses three length-prefixed sections of a session file: the marker list, the per-track mixer
 * data with volume and pan automation, and the region list with its automation lanes, filling the
 * project's marker, track and lane collections. Each section starts at a caller-given stream
 * offset and reads a 9-byte header, then an element count. Most blocks give their own byte size,
 * and the readers seek past each block to its end, so bytes inside it that are not read are
 * skipped. BinaryReader reads little-endian, so every multi-byte field is passed through
 * IPAddress.NetworkToHostOrder when bigEndian is set. ReadTracks3 indexes into audioTracks and
 * midiTracks, and ReadRegions3 reads envelopes and clipFades, so those lists must be filled before
 * these readers run. Any exception ends the section: it is logged through Fire_WriteLog, and
 * whatever was added before the failure stays in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using BraviBex.Model;
using System.Windows.Forms;
using System.Net;
using System.Runtime.CompilerServices;

namespace BraviBex.Formats
{
  public partial class ProToolsv7 : Project
  {
    /// <summary>
    /// Reads count marker blocks and adds them to the project through AddMarker. A marker whose
    /// start and end times differ becomes a pair: a CLIP_START_MARK followed by a CLIP_END_MARK.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadMarkers(BinaryReader reader, long position, bool bigEndian)
    {
      bool addMarkers = true;
      int count;
      int blockSize = 0;
      long nextPosition = 0L;
      long startTime = 0L;
      long endTime = 0L;
      try
      {
        // The section header is a byte, an int16, an int32 and an int16, all skipped, followed by
        // the int32 marker count.
        reader.BaseStream.Position = position;
        reader.ReadByte();
        reader.ReadInt16();
        reader.ReadInt32();
        reader.ReadInt16();
        count = reader.ReadInt32();
        // With a count of zero the loop body never runs and no markers are added.
        if (bigEndian)
          count = IPAddress.NetworkToHostOrder(count);
        for (int index = 0; index < count; index++)
        {
          Marker marker = new Marker();
          reader.ReadByte();
          reader.ReadInt16();
          // blockSize counts the bytes after this size field. The loop ends by seeking to
          // nextPosition, so a marker is realigned even when the fixed-size reads below do not
          // cover its whole block.
          blockSize = reader.ReadInt32();
          if (bigEndian)
            blockSize = IPAddress.NetworkToHostOrder(blockSize);
          // A negative size would move the stream backwards. The throw goes to the catch below,
          // which logs the error and stops reading the remaining markers.
          if (blockSize < 0)
            throw new InvalidDataException("Invalid marker block size.");
          nextPosition = reader.BaseStream.Position + (long) blockSize;
          reader.ReadInt16();
          reader.ReadInt16();
          int flags = reader.ReadInt32();
          if (bigEndian)
            flags = IPAddress.NetworkToHostOrder(flags);
          // The name is a 32-bit length followed by that many UTF-8 bytes.
          int length = reader.ReadInt32();
          if (bigEndian)
            length = IPAddress.NetworkToHostOrder(length);
          byte[] bytes = reader.ReadBytes(length);
          char[] chars = Encoding.UTF8.GetChars(bytes);
          marker.Name = new string(chars);
          // Both times are 64-bit values. Swapping the whole Int64 keeps the big-endian and
          // little-endian cases equal.
          if (bigEndian)
          {
            startTime = reader.ReadInt64();
            startTime = IPAddress.NetworkToHostOrder(startTime);
          }
          else
          {
            startTime = reader.ReadInt64();
          }
          marker.TimeRead = startTime;
          if (bigEndian)
          {
            endTime = reader.ReadInt64();
            endTime = IPAddress.NetworkToHostOrder(endTime);
          }
          else
          {
            endTime = reader.ReadInt64();
          }
          marker.TimeWrite = endTime;
          // Skips a fixed 59-byte run between the end time and the description length.
          reader.ReadBytes(59);
          length = reader.ReadInt32();
          if (bigEndian)
            length = IPAddress.NetworkToHostOrder(length);
          // A description is read only when its length is between 1 and 511. Otherwise it is left
          // empty and its bytes are not consumed, which the final seek to nextPosition makes up
          // for.
          if (length > 0 && length < 512)
          {
            bytes = reader.ReadBytes(length);
            chars = Encoding.UTF8.GetChars(bytes);
            marker.Description = new string(chars);
          }
          else
          {
            marker.Description = string.Empty;
          }
          // addMarkers is set to true at the top and never changed, so every parsed marker is
          // added.
          if (addMarkers)
          {
            marker.TypeRead = Marker.EnumMarkerRead.MARKER;
            marker.TypeWrite = Marker.EnumMarkerWrite.MARKER;
            marker.MarkerData = true;
            marker.PQData = false;
            marker.Locked = false;
            marker.CopyPermit = -1;
            marker.Preemphasis = -1;
            marker.ISRC = string.Empty;
            // Example: start 1000 and end 5000 give a CLIP_START_MARK with TimeRead 1000, whose
            // TimeWrite stays 5000, and a second marker with TimeRead and TimeWrite both set to
            // 5000. The end marker's Description is the marker name, not the parsed description.
            if (!(marker.TimeRead == marker.TimeWrite))
            {
              marker.TypeRead = Marker.EnumMarkerRead.CLIP_START_MARK;
              marker.TypeWrite = Marker.EnumMarkerWrite.MARKER;
              this.AddMarker(marker);
              Marker endMarker = new Marker();
              endMarker.TypeRead = Marker.EnumMarkerRead.CLIP_END_MARK;
              endMarker.TypeWrite = Marker.EnumMarkerWrite.MARKER;
              endMarker.TimeRead = marker.TimeWrite;
              endMarker.TimeWrite = endMarker.TimeRead;
              endMarker.Name = marker.Name;
              endMarker.Description = marker.Name;
              endMarker.MarkerData = true;
              endMarker.PQData = false;
              endMarker.Locked = false;
              endMarker.CopyPermit = -1;
              endMarker.Preemphasis = -1;
              endMarker.ISRC = string.Empty;
              this.AddMarker(endMarker);
            }
            else
            {
              this.AddMarker(marker);
            }
          }
          // Jumps to the start of the next marker block, whatever the reads above consumed.
          reader.BaseStream.Position = nextPosition;
        }
      }
      catch (Exception ex)
      {
        this.Fire_WriteLog((object) this, "ReadSpNo: failed", true);
        this.Fire_WriteLog((object) this, ex.Message, true);
      }
    }

    /// <summary>
    /// Walks count track blocks and maps them onto Track objects that already exist, in order.
    /// Blocks of type 4125 take the next audioTracks entry, and blocks of type 4128 or 9265 take
    /// the next midiTracks entry. The method sets mute, solo, channel layout and volume and pan
    /// automation, and moves the tracks into auxTracks or videoTracks.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadTracks3(BinaryReader reader, long position, bool bigEndian)
    {
      byte tag = 0;
      int count = 0;
      int blockSize = 0;
      int midiLength = 0;
      int sectionSize = 0;
      int chunkSize = 0;
      int subSize = 0;
      long blockStart = 0L;
      long trackStart = 0L;
      long sectionStart = 0L;
      long chunkStart = 0L;
      long subStart = 0L;
      int baseTime = 0;
      double pointPosition = 0.0;
      int pointValue;
      int audioIndex = 0;
      int midiIndex = 0;
      try
      {
        // Same 9-byte section header as the marker list, then the int32 block count.
        reader.BaseStream.Position = position;
        tag = reader.ReadByte();
        reader.ReadInt16();
        reader.ReadInt32();
        reader.ReadInt16();
        count = reader.ReadInt32();
        if (bigEndian)
          count = IPAddress.NetworkToHostOrder(count);
        // The combined list is used only to cap count at the number of audio plus MIDI tracks.
        // With 5 audio and 2 MIDI tracks, a stored count of 9 is cut to 7.
        List<Track> allTracks = new List<Track>();
        allTracks.AddRange((IEnumerable<Track>) this.audioTracks);
        allTracks.AddRange((IEnumerable<Track>) this.midiTracks);
        if (count > allTracks.Count)
          count = allTracks.Count;
        int index = 0;
        short trackType;
        Track track;
        int trackSize;
        int nameLength;
        byte[] nameBytes;
        int skipSize;
        int muteValue;
        int extraCount;
        int peeked;
        int volumeCount;
        int pointIndex;
        int groupCount;
        int groupIndex;
        int delta;
        VolumePoint volumePoint;
        int listIndex;
        int panCount;
        short panDelta;
        PanPoint panPoint;
        string baseName;
        Track rightTrack;
        VolumePoint copiedPoint;
        PanPoint copiedPan;
        byte[] midiNameBytes;
        string midiName;
        for (; index < count && count <= allTracks.Count; ++index)
        {
          tag = reader.ReadByte();
          reader.ReadInt16();
          // blockStart is taken after the size field, and the seek at the end of the loop goes to
          // blockStart + blockSize. Block types matched by neither branch are skipped this way.
          blockSize = reader.ReadInt32();
          if (bigEndian)
            blockSize = IPAddress.NetworkToHostOrder(blockSize);
          blockStart = reader.BaseStream.Position;
          trackType = reader.ReadInt16();
          if (bigEndian)
            trackType = IPAddress.NetworkToHostOrder(trackType);
          // Audio track block. Its nested sub-blocks each start with a tag byte, an int16 and an
          // int32 size, the same layout as the outer block.
          if ((int) trackType == 4125)
          {
            track = this.audioTracks[audioIndex];
            ++audioIndex;
            tag = reader.ReadByte();
            reader.ReadInt16();
            // audioIndex has already been incremented here, so TmpNr is the track's one-based
            // position plus one.
            track.TmpNr = audioIndex + 1;
            track.TrackType = (byte)TrackType.Audio;
            track.Mute = false;
            trackSize = reader.ReadInt32();
            if (bigEndian)
              trackSize = IPAddress.NetworkToHostOrder(trackSize);
            trackStart = reader.BaseStream.Position;
            reader.ReadInt16();
            tag = reader.ReadByte();
            reader.ReadInt16();
            sectionSize = reader.ReadInt32();
            if (bigEndian)
              sectionSize = IPAddress.NetworkToHostOrder(sectionSize);
            sectionStart = reader.BaseStream.Position;
            reader.ReadInt16();
            tag = reader.ReadByte();
            reader.ReadInt16();
            chunkSize = reader.ReadInt32();
            if (bigEndian)
              chunkSize = IPAddress.NetworkToHostOrder(chunkSize);
            reader.ReadInt16();
            nameLength = reader.ReadInt32();
            if (bigEndian)
              nameLength = IPAddress.NetworkToHostOrder(nameLength);
            nameBytes = reader.ReadBytes(nameLength);
            reader.ReadInt16();
            tag = reader.ReadByte();
            reader.ReadInt16();
            subSize = reader.ReadInt32();
            if (bigEndian)
              subSize = IPAddress.NetworkToHostOrder(subSize);
            subStart = reader.BaseStream.Position;
            // Skips the sub-block without parsing it. The byte that follows it is the solo flag,
            // where 1 means soloed.
            reader.BaseStream.Position = subStart + (long) subSize;
            tag = reader.ReadByte();
            track.Solo = tag == (byte) 1;
            // The byte at the end of the section is the channel layout. A value of 1 later splits
            // the track into left and right halves.
            reader.BaseStream.Position = sectionStart + (long) sectionSize;
            track.MonoOrStereo = (int) reader.ReadByte();
            reader.ReadInt16();
            tag = reader.ReadByte();
            Track target = track;
            int muteFlag;
            // The flag is inverted: a zero byte means muted and any other value means not muted.
            if (tag != (byte) 0)
              muteFlag = 0;
            else
              muteFlag = 1;
            target.Mute = muteFlag != 0;
            tag = reader.ReadByte();
            reader.ReadInt16();
            skipSize = reader.ReadInt32();
            if (bigEndian)
              skipSize = IPAddress.NetworkToHostOrder(skipSize);
            // Skips a whole sized block without reading it.
            reader.BaseStream.Position += (long) skipSize;
            tag = reader.ReadByte();
            reader.ReadInt16();
            chunkSize = reader.ReadInt32();
            if (bigEndian)
              chunkSize = IPAddress.NetworkToHostOrder(chunkSize);
            chunkStart = reader.BaseStream.Position;
            reader.ReadInt16();
            tag = reader.ReadByte();
            reader.ReadInt16();
            subSize = reader.ReadInt32();
            if (bigEndian)
              subSize = IPAddress.NetworkToHostOrder(subSize);
            subStart = reader.BaseStream.Position;
            reader.ReadByte();
            reader.ReadInt32();
            muteValue = reader.ReadInt32();
            if (bigEndian)
              muteValue = IPAddress.NetworkToHostOrder(muteValue);
            // A second mute source. Any value other than 0 and 65535 forces Mute on, but it never
            // clears a mute set by the earlier flag.
            if (muteValue != 0 && muteValue != 65535)
            {
              track.Mute = true;
            }
            reader.BaseStream.Position = subStart + (long) subSize;
            extraCount = reader.ReadInt32();
            if (bigEndian)
              extraCount = IPAddress.NetworkToHostOrder(extraCount);
            // A positive extra count is followed by 3 bytes (an int16 and a byte), which are
            // skipped.
            if (extraCount > 0)
            {
              reader.ReadInt16();
              reader.ReadByte();
            }
            // Skips single bytes until PeekChar returns 90, which marks the start of the volume
            // automation block. If the stream ends first, ReadByte throws and the catch logs the
            // failure.
            while (!(reader.PeekChar() == 90))
              reader.ReadByte();
            peeked = reader.PeekChar();
            tag = reader.ReadByte();
            reader.ReadInt16();
            subSize = reader.ReadInt32();
            if (bigEndian)
              subSize = IPAddress.NetworkToHostOrder(subSize);
            subStart = reader.BaseStream.Position;
            reader.ReadInt16();
            // volumeCount is the total number of volume points, not the number of groups. The
            // inner loop also advances pointIndex for each point after a group's first one, so a
            // single group of 3 points with volumeCount 3 ends both loops together.
            volumeCount = reader.ReadInt32();
            if (bigEndian)
              volumeCount = IPAddress.NetworkToHostOrder(volumeCount);
            pointIndex = 0;
            for (; pointIndex < volumeCount; ++pointIndex)
            {
              groupCount = reader.ReadInt32();
              if (bigEndian)
                groupCount = IPAddress.NetworkToHostOrder(groupCount);
              groupIndex = 0;
              for (; groupIndex < groupCount; ++groupIndex)
              {
                // The first point of a group stores a full 64-bit sample position, and only its
                // low 32 bits are kept. Big-endian data puts those bits in the second int32 and
                // little-endian data in the first.
                if (groupIndex == 0)
                {
                  if (bigEndian)
                  {
                    reader.ReadInt32();
                    baseTime = reader.ReadInt32();
                    baseTime = IPAddress.NetworkToHostOrder(baseTime);
                  }
                  else
                  {
                    baseTime = reader.ReadInt32();
                    reader.ReadInt32();
                  }
                  reader.ReadInt16();
                  pointValue = reader.ReadInt32();
                  if (bigEndian)
                    pointValue = IPAddress.NetworkToHostOrder(pointValue);
                  pointPosition = (double) baseTime;
                }
                else
                {
                  // Later points in a group store an unsigned 16-bit offset from the group's base
                  // time. With base 48000 and delta 480 the point lands at sample 48480.
                  ++pointIndex;
                  delta = (int) reader.ReadUInt16();
                  if (bigEndian)
                    delta = (int) (ushort) IPAddress.NetworkToHostOrder((short) delta);
                  pointPosition = (double) ((long) baseTime + (long) delta);
                  pointValue = reader.ReadInt32();
                  if (bigEndian)
                    pointValue = IPAddress.NetworkToHostOrder(pointValue);
                }
                volumePoint = new VolumePoint();
                volumePoint.MixPositionInSamples = pointPosition;
                // Converts samples to milliseconds. At a SampleRate of 48000, sample 48480 becomes
                // 1010 ms.
                volumePoint.MixPositionInMsec = volumePoint.MixPositionInSamples / this.SampleRate * 1000.0;
                volumePoint.Value = (double) pointValue;
                track.VolumePointList.Add(volumePoint);
              }
            }
            reader.ReadByte();
            // Only the last volumeCount entries of the list are the points added above. Each one
            // is paired, in order, with one fine-value byte that follows the point list.
            listIndex = track.VolumePointCount - volumeCount;
            for (; listIndex < track.VolumePointCount; ++listIndex)
            {
              byte fineValue = reader.ReadByte();
              // The raw value and the fine byte are added and divided by 10, so a value of 120
              // with a fine byte of 5 passes 12.5 to GetGainFc. The result replaces Value, and the
              // project's MaxVolGain keeps the highest result seen.
              double gainValue = (track.VolumePointList[listIndex].Value + (double) fineValue) / 10.0;
              track.VolumePointList[listIndex].Value = AudioCalculations.GetGainFc(gainValue);
              if (track.VolumePointList[listIndex].Value > this.MaxVolGain)
              {
                this.MaxVolGain = track.VolumePointList[listIndex].Value;
              }
            }
            reader.BaseStream.Position = subStart + (long) subSize;
            reader.ReadByte();
            reader.ReadInt16();
            chunkSize = reader.ReadInt32();
            if (bigEndian)
              chunkSize = IPAddress.NetworkToHostOrder(chunkSize);
            // Two sized blocks are skipped whole. The third block holds the pan automation
            // sub-block.
            reader.BaseStream.Position = reader.BaseStream.Position + (long) chunkSize;
            reader.ReadByte();
            reader.ReadInt16();
            chunkSize = reader.ReadInt32();
            if (bigEndian)
              chunkSize = IPAddress.NetworkToHostOrder(chunkSize);
            reader.BaseStream.Position = reader.BaseStream.Position + (long) chunkSize;
            reader.ReadByte();
            reader.ReadInt16();
            chunkSize = reader.ReadInt32();
            if (bigEndian)
              chunkSize = IPAddress.NetworkToHostOrder(chunkSize);
            chunkStart = reader.BaseStream.Position;
            reader.ReadInt16();
            reader.ReadByte();
            reader.ReadInt16();
            subSize = reader.ReadInt32();
            if (bigEndian)
              subSize = IPAddress.NetworkToHostOrder(subSize);
            subStart = reader.BaseStream.Position;
            reader.ReadInt16();
            panCount = reader.ReadInt32();
            if (bigEndian)
              panCount = IPAddress.NetworkToHostOrder(panCount);
            pointIndex = 0;
            // Pan points use the same grouped layout as volume points. The differences are that
            // the offset from the base time is a signed 16-bit value and the value is converted by
            // ToGainRatio.
            for (; pointIndex < panCount; ++pointIndex)
            {
              groupCount = reader.ReadInt32();
              if (bigEndian)
                groupCount = IPAddress.NetworkToHostOrder(groupCount);
              groupIndex = 0;
              for (; groupIndex < groupCount; ++groupIndex)
              {
                if (groupIndex == 0)
                {
                  if (bigEndian)
                  {
                    reader.ReadInt32();
                    baseTime = reader.ReadInt32();
                    baseTime = IPAddress.NetworkToHostOrder(baseTime);
                    pointPosition = Convert.ToDouble(baseTime);
                  }
                  else
                  {
                    baseTime = reader.ReadInt32();
                    reader.ReadInt32();
                    pointPosition = Convert.ToDouble(baseTime);
                  }
                  reader.ReadInt16();
                  pointValue = reader.ReadInt32();
                  if (bigEndian)
                    pointValue = IPAddress.NetworkToHostOrder(pointValue);
                }
                else
                {
                  ++pointIndex;
                  panDelta = reader.ReadInt16();
                  if (bigEndian)
                    panDelta = IPAddress.NetworkToHostOrder(panDelta);
                  pointPosition = (double) ((long) baseTime + (long) panDelta);
                  pointValue = reader.ReadInt32();
                  if (bigEndian)
                    pointValue = IPAddress.NetworkToHostOrder(pointValue);
                }
                panPoint = new PanPoint();
                panPoint.MixPositionInSamples = pointPosition;
                panPoint.MixPositionInMsec = panPoint.MixPositionInSamples / this.SampleRate * 1000.0;
                panPoint.Value = this.ToGainRatio(pointValue);
                track.PanPointList.Add(panPoint);
              }
            }
            // Layout 1 is handled as stereo. This track becomes the left half, and the next
            // audioTracks entry is cloned to become the right half. That entry is consumed, so
            // audioIndex advances a second time.
            if (track.MonoOrStereo == 1)
            {
              baseName = track.Name;
              track.Name = baseName + " - Left";
              this.auxTracks.Add(track);
              rightTrack = (Track) this.audioTracks[audioIndex].Clone();
              // The right half gets its own copies of the left half's automation points, cloned
              // one by one, so later edits to one half's points do not change the other's.
              if (track.VolumePointCount > 0)
              {
                rightTrack.VolumePointList = new List<VolumePoint>();
                foreach (VolumePoint sourcePoint in track.VolumePointList)
                {
                  copiedPoint = (VolumePoint) sourcePoint.Clone();
                  rightTrack.VolumePointList.Add(copiedPoint);
                }
              }
              if (track.PanPointCount > 0)
              {
                rightTrack.PanPointList = new List<PanPoint>();
                foreach (PanPoint sourcePan in track.PanPointList)
                {
                  copiedPan = (PanPoint) sourcePan.Clone();
                  rightTrack.PanPointList.Add(copiedPan);
                }
              }
              // Mute is copied only when the left half is muted. An unmuted left half leaves the
              // clone's own Mute value unchanged.
              if (track.Mute)
                rightTrack.Mute = true;
              ++audioIndex;
              rightTrack.TmpNr = audioIndex;
              rightTrack.Name = baseName + " - Right";
              reader.BaseStream.Position = trackSize + blockStart;
              this.auxTracks.Add(rightTrack);
            }
            else
            {
              this.auxTracks.Add(track);
            }
          }
          else if ((int) trackType == 4128)
          {
            // Non-audio blocks of types 4128 and 9265 take the next midiTracks entry, set TmpNr to
            // the block type, and read a name and fixed fields. The track is appended to
            // videoTracks. The seek after the branch ends the block, whatever was read.
            track = this.midiTracks[midiIndex];
            ++midiIndex;
            track.TmpNr = 4128;
            track.TrackType = 1;
            reader.ReadByte();
            reader.ReadInt16();
            reader.ReadInt32();
            trackStart = reader.BaseStream.Position;
            reader.ReadInt16();
            nameLength = reader.ReadInt32();
            if (bigEndian)
              nameLength = IPAddress.NetworkToHostOrder(nameLength);
            midiNameBytes = reader.ReadBytes(nameLength);
            midiName = Encoding.UTF8.GetString(midiNameBytes);
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadInt16();
            midiLength = reader.ReadInt32();
            if (bigEndian)
              midiLength = IPAddress.NetworkToHostOrder(midiLength);
            reader.ReadInt16();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            this.videoTracks.Add(track);
          }
          else if ((int) trackType == 9265)
          {
            track = this.midiTracks[midiIndex];
            ++midiIndex;
            track.TmpNr = 9265;
            track.TrackType = 1;
            reader.ReadByte();
            reader.ReadInt16();
            reader.ReadInt32();
            trackStart = reader.BaseStream.Position;
            reader.ReadInt16();
            nameLength = reader.ReadInt32();
            if (bigEndian)
              nameLength = IPAddress.NetworkToHostOrder(nameLength);
            midiNameBytes = reader.ReadBytes(nameLength);
            midiName = Encoding.UTF8.GetString(midiNameBytes);
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadInt16();
            midiLength = reader.ReadInt32();
            if (bigEndian)
              midiLength = IPAddress.NetworkToHostOrder(midiLength);
            reader.ReadInt16();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            this.videoTracks.Add(track);
          }
          // This seek to the block end also replaces the position set in the stereo branch.
          reader.BaseStream.Position = (long) blockSize + blockStart;
        }
        // Audio tracks that no block consumed are still appended to auxTracks. If an exception
        // occurs in the loop, this step is skipped.
        listIndex = audioIndex;
        for (; listIndex < this.audioTracks.Count; ++listIndex)
          this.auxTracks.Add(this.audioTracks[listIndex]);
      }
      catch (Exception ex)
      {
        this.Fire_WriteLog((object) this, "ReadSpTk: failed", true);
        this.Fire_WriteLog((object) this, ex.Message, true);
      }
    }

    /// <summary>
    /// Reads regionCount region blocks. Each one becomes a new Track appended to audioTracks, and
    /// each of its automation lanes is appended to automationLanes. remaining, laneRemaining and
    /// headerRemaining count the unread bytes of the region, the lane and the lane header, so that
    /// unparsed tails can be skipped.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReadRegions3(BinaryReader reader, long position, bool bigEndian)
    {
      int regionCount = 0;
      int laneCount = 0;
      int remaining = 0;
      int laneRemaining = 0;
      int headerRemaining = 0;
      int rawGain = 0;
      byte gainSpec = 0;
      byte startSpec = 0;
      byte endSpec = 0;
      byte spareSpec = 0;
      byte value = 0;
      double startValue = 0.0;
      double endValue = 0.0;
      double sum = 0.0;
      int gainBytes = 0;
      int skipBytes = 0;
      int startBytes = 0;
      int endBytes = 0;
      try
      {
        reader.BaseStream.Position = position;
        reader.ReadByte();
        reader.ReadInt16();
        reader.ReadInt32();
        reader.ReadInt16();
        regionCount = reader.ReadInt32();
        if (bigEndian)
          regionCount = IPAddress.NetworkToHostOrder(regionCount);
        for (int regionIndex = 0; regionIndex < regionCount; ++regionIndex)
        {
          Track track = new Track();
          // Nr is one more than the current count, and the track is appended at the end of each
          // iteration, so regions are numbered consecutively. Each lane stores this number in its
          // Id.
          track.Nr = this.audioTracks.Count + 1;
          track.NrOld = track.Nr;
          track.NrOrig = track.Nr;
          track.TmpNr = 0;
          byte tag = reader.ReadByte();
          reader.ReadInt16();
          remaining = reader.ReadInt32();
          if (bigEndian)
            remaining = IPAddress.NetworkToHostOrder(remaining);
          reader.ReadInt16();
          int nameLength = reader.ReadInt32();
          if (bigEndian)
            nameLength = IPAddress.NetworkToHostOrder(nameLength);
          byte[] nameBytes = reader.ReadBytes(nameLength);
          string name = !bigEndian ? Encoding.UTF8.GetString(nameBytes) : Encoding.UTF8.GetString(nameBytes);
          track.Name = name;
          // Subtracts the name bytes plus the 6 bytes of the int16 and the 4-byte name length from
          // the region's remaining size.
          remaining = remaining - nameLength - 6;
          laneCount = reader.ReadInt32();
          if (bigEndian)
            laneCount = IPAddress.NetworkToHostOrder(laneCount);
          remaining -= 4;
          for (int laneIndex = 0; laneIndex < laneCount; ++laneIndex)
          {
            AutomationLane lane;
            lane = new AutomationLane();
            lane.Id = track.Nr;
            reader.ReadByte();
            reader.ReadInt16();
            laneRemaining = reader.ReadInt32();
            if (bigEndian)
              laneRemaining = IPAddress.NetworkToHostOrder(laneRemaining);
            reader.ReadInt16();
            // The lane's block header (a byte, an int16, an int32 and an int16) is 9 bytes. Its
            // own size field already excludes the first 7 of them, so laneRemaining only drops by
            // the trailing 2.
            remaining -= 9;
            laneRemaining -= 2;
            reader.ReadByte();
            reader.ReadInt16();
            headerRemaining = reader.ReadInt32();
            if (bigEndian)
              headerRemaining = IPAddress.NetworkToHostOrder(headerRemaining);
            remaining -= 7;
            laneRemaining -= 7;
            reader.ReadInt16();
            // Muted and locked are single bytes, where any nonzero value means true.
            byte flag = reader.ReadByte();
            int mutedFlag;
            if (flag == (byte) 0)
              mutedFlag = 0;
            else
              mutedFlag = 1;
            lane.IsMuted = mutedFlag != 0;
            flag = reader.ReadByte();
            int lockedFlag;
            if (flag == (byte) 0)
              lockedFlag = 0;
            else
              lockedFlag = 1;
            lane.IsLocked = lockedFlag != 0;
            // The int32 read here is stored in lane.Length, and later used as an index into
            // envelopes or clipFades.
            int entryIndex = reader.ReadInt32();
            if (bigEndian)
              entryIndex = IPAddress.NetworkToHostOrder(entryIndex);
            lane.Length = entryIndex;
            reader.ReadByte();
            remaining -= 9;
            laneRemaining -= 9;
            headerRemaining -= 9;
            // Save writes the edit-in as this fixed 8-byte field (int 0, then the sample position)
            // in a session it marks as 7.X, so that version reads it here as well.
            if (this.FormatID.Equals("Pro Tools 7.X") || this.FormatID.Equals("ProToolsSessionv9") || this.FormatID.Equals("ProToolsSessionv10") || this.FormatID.Equals("ProToolsSessionv11") || this.FormatID.Equals("ProToolsSessionv12"))
            {
              // Reads the 8-byte field and keeps only its low 32 bits as Gain. Big-endian data
              // holds them in the second int32 and little-endian data in the first.
              if (bigEndian)
              {
                reader.ReadInt32();
                rawGain = reader.ReadInt32();
                rawGain = IPAddress.NetworkToHostOrder(rawGain);
                lane.Gain = (double) rawGain;
              }
              else
              {
                rawGain = reader.ReadInt32();
                lane.Gain = (double) rawGain;
                reader.ReadInt32();
              }
              remaining -= 8;
              laneRemaining -= 8;
              headerRemaining -= 8;
            }
            else
            {
              // Other formats pack four one-byte specifiers, in reversed order when the data is
              // big-endian. They give how many variable-length bytes follow for gain, start and
              // end.
              if (bigEndian)
              {
                spareSpec = reader.ReadByte();
                endSpec = reader.ReadByte();
                startSpec = reader.ReadByte();
                gainSpec = reader.ReadByte();
              }
              else
              {
                gainSpec = reader.ReadByte();
                startSpec = reader.ReadByte();
                endSpec = reader.ReadByte();
                spareSpec = reader.ReadByte();
              }
              remaining -= 4;
              laneRemaining -= 4;
              headerRemaining -= 4;
              // The high nibble of the gain specifier is the byte count. For example, 33 falls in
              // 32–47 and means two bytes follow. Values above 80 mean none follow.
              if ((int) gainSpec >= 0 && (int) gainSpec <= 15)
              {
                gainBytes = 0;
              }
              else if ((int) gainSpec >= 16 && (int) gainSpec <= 31)
              {
                gainSpec -= 16;
                gainBytes = 1;
              }
              else if ((int) gainSpec >= 32 && (int) gainSpec <= 47)
              {
                gainSpec -= 32;
                gainBytes = 2;
              }
              else if ((int) gainSpec >= 48 && (int) gainSpec <= 63)
              {
                gainSpec -= 48;
                gainBytes = 3;
              }
              else if ((int) gainSpec >= 64 && (int) gainSpec <= 80)
              {
                gainSpec -= 64;
                gainBytes = 4;
              }
              else
              {
                gainBytes = 0;
              }
              sum = 0.0;
              int byteIndex = 0;
              // The bytes are combined little-endian. Bytes 16 then 2 give 16 + 2 × 256 = 528.
              for (; byteIndex < gainBytes; ++byteIndex)
              {
                value = reader.ReadByte();
                --remaining;
                --laneRemaining;
                --headerRemaining;
                if (byteIndex == 0)
                  sum += (double) value;
                else if (byteIndex == 1)
                  sum += (double) value * 256.0;
                else if (byteIndex == 2)
                  sum += (double) value * 65536.0;
                else if (byteIndex == 3)
                  sum += (double) (value * 16777216);
              }
              lane.Gain = sum;
              // For the start specifier, the high nibble is the number of bytes in the value and
              // the low nibble is the number of bytes to skip first. For example, 35 skips 3 bytes
              // and then reads a 2-byte value.
              if ((int) startSpec >= 0 && (int) startSpec <= 15)
              {
                skipBytes = 0;
                startBytes = 0;
              }
              else if ((int) startSpec >= 16 && (int) startSpec <= 31)
              {
                skipBytes = (int) startSpec - 16;
                startBytes = 1;
              }
              else if ((int) startSpec >= 32 && (int) startSpec <= 47)
              {
                skipBytes = (int) startSpec - 32;
                startBytes = 2;
              }
              else if ((int) startSpec >= 48 && (int) startSpec <= 63)
              {
                skipBytes = (int) startSpec - 48;
                startBytes = 3;
              }
              else if ((int) startSpec >= 64 && (int) startSpec <= 80)
              {
                skipBytes = (int) startSpec - 64;
                startBytes = 4;
              }
              else
              {
                skipBytes = 0;
                startBytes = 0;
              }
              sum = 0.0;
              byteIndex = 0;
              for (; byteIndex < skipBytes; ++byteIndex)
              {
                value = reader.ReadByte();
                --remaining;
                --laneRemaining;
                --headerRemaining;
              }
              sum = 0.0;
              byteIndex = 0;
              for (byteIndex = 1; byteIndex <= startBytes; ++byteIndex)
              {
                value = reader.ReadByte();
                --remaining;
                --laneRemaining;
                --headerRemaining;
                if (byteIndex == 1)
                  sum += (double) value;
                else if (byteIndex == 2)
                  sum += (double) value * 256.0;
                else if (byteIndex == 3)
                  sum += (double) value * 65536.0;
                else if (byteIndex == 4)
                  sum += (double) value * 16777216.0;
              }
              startValue = sum;
              // The end specifier is a direct byte count from 0 to 4. Any other value means no
              // bytes follow.
              switch (endSpec)
              {
                case 0:
                  endBytes = 0;
                  break;
                case 1:
                  endBytes = 1;
                  break;
                case 2:
                  endBytes = 2;
                  break;
                case 3:
                  endBytes = 3;
                  break;
                case 4:
                  endBytes = 4;
                  break;
                default:
                  endBytes = 0;
                  break;
              }
              sum = 0.0;
              byteIndex = 0;
              for (byteIndex = 1; byteIndex <= endBytes; ++byteIndex)
              {
                value = reader.ReadByte();
                --remaining;
                --laneRemaining;
                --headerRemaining;
                if (byteIndex == 1)
                  sum += (double) value;
                else if (byteIndex == 2)
                  sum += (double) value * 256.0;
                else if (byteIndex == 3)
                  sum += (double) value * 65536.0;
                else if (byteIndex == 4)
                  sum += (double) value * 16777216.0;
              }
              endValue = sum;
            }
            value = reader.ReadByte();
            lane.Level = value;
            --remaining;
            --laneRemaining;
            --headerRemaining;
            // Skips whatever is left of the lane header. A negative leftover makes ReadBytes
            // throw, and the catch then logs the failure and stops.
            reader.ReadBytes(headerRemaining);
            remaining -= headerRemaining;
            laneRemaining -= headerRemaining;
            headerRemaining = 0;
            lane.Kind = reader.ReadByte();
            --remaining;
            --laneRemaining;
            // A lane of kind 0 takes its label and timing from envelopes. Other kinds take their
            // timing from clipFades. In both cases the entry must be in range, and a lane whose
            // index is out of range keeps only the values read from the file.
            if ((int) lane.Kind == 0 && lane.Length < this.envelopes.Count)
            {
              lane.Label = this.envelopes[lane.Length].Title;
              lane.Start = this.envelopes[lane.Length].Count;
              lane.Fade = this.envelopes[lane.Length].Release;
              lane.Offset = this.envelopes[lane.Length].Threshold;
              // Pitch is Offset minus Fade, and Pan is Gain plus Pitch. For example, Offset 5000,
              // Fade 3000 and Gain 1000 give Pitch 2000 and Pan 3000.
              lane.Pitch = lane.Offset - lane.Fade;
              lane.Pan = lane.Gain + lane.Pitch;
              lane.Tempo = endValue - startValue;
            }
            else if (lane.Length < this.clipFades.Count)
            {
              lane.Start = this.clipFades[lane.Length].Number;
              lane.Fade = this.clipFades[lane.Length].X;
              lane.Offset = this.clipFades[lane.Length].Y;
              lane.Pitch = lane.Offset - lane.Fade;
              // Save writes a fade-out lane from the clip end and its length as Rotation, as here.
              if (this.FormatID.Equals("Pro Tools 7.X") || this.FormatID.Equals("ProToolsSessionv13") || this.FormatID.Equals("ProToolsSessionv14") || this.FormatID.Equals("ProToolsSessionv17") || this.FormatID.Equals("ProToolsSessionv18"))
              {
                lane.Tempo = this.clipFades[lane.Length].Scale - this.clipFades[lane.Length].Rotation;
                // Gain is reduced by Rotation and clamped at zero. Gain 1000 with Rotation 200
                // becomes 800, and with Rotation 1500 it becomes 0.
                lane.Gain = lane.Gain - this.clipFades[lane.Length].Rotation;
                if (lane.Gain < 0.0)
                  lane.Gain = 0.0;
              }
              else
              {
                // In the remaining formats, Tempo is set only for fades whose FadeType is 1.
                if ((int) this.clipFades[lane.Length].FadeType == 1)
                {
                  lane.Tempo = lane.Pitch - this.clipFades[lane.Length].Rotation;
                }
              }
              lane.Pan = lane.Gain + lane.Pitch;
            }
            this.automationLanes.Add(lane);
            // Skips the rest of the lane block so that the next lane starts on its header.
            reader.ReadBytes(laneRemaining);
            remaining -= laneRemaining;
            laneRemaining = 0;
          }
          // If any region bytes remain after the lanes, the next byte is the region's time base.
          // When it is Samples, the project's TimeBase is switched to Samples as well. With no
          // bytes left the region defaults to 1.
          if (remaining > 0)
          {
            track.TimeBase = reader.ReadByte();
            if (track.TimeBase == (int)TimeBaseType.Samples)
              this.TimeBase = (byte)TimeBaseType.Samples;
            --remaining;
          }
          else
          {
            track.TimeBase = 1;
          }
          // Skips any remaining region bytes, then adds the track.
          reader.ReadBytes(remaining);
          remaining = 0;
          this.audioTracks.Add(track);
        }
      }
      catch (Exception ex)
      {
        this.Fire_WriteLog((object) this, "ReadSpTr: failed", true);
        this.Fire_WriteLog((object) this, ex.Message, true);
      }
    }
  }
}
