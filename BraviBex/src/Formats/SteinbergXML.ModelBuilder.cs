/*
 * Builds the project model from the collections held in fields such as audioTrackInfos,
 * automationLaneInfos, audioEventInfos and audioClips. Each audio track info becomes a Track whose
 * volume and pan points come from its matching automation lanes. Each audio event on that track
 * becomes a Clip that shares one AudioFile per matching source and may carry fades. Marker entries
 * then become video tracks with their own clips and VideoFile records. Along the way ReadProject
 * keeps project-wide totals up to date, and small context objects hold the current track or event
 * so List.Find and FindAll predicates can match against them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BraviBex.Model;
using System.Xml.Serialization;
using BraviBex;
using System.Runtime.CompilerServices;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// Runs the whole conversion in one pass and returns true only if every track, event and
        /// file was built without an exception. Results go into TrackList, AudioFileList,
        /// VideoTrackList, VideoFileList and AddClip. It also updates running totals: EditInFirst
        /// and EditInFirstSamples, EditOutLast and EditOutLastSamples, MaxClipGain, ProjectSize,
        /// the Bit8 to Bit32 flags and CrossingMidnight. Entries added before a failure stay in
        /// those lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadProject()
        {
            // Set to true only after both the audio and video loops have finished, so any throw
            // inside them leaves the result false.
            bool bReturn = false;
            try
            {
                this.Fire_WriteLog(this, "Convert content...", false);
                // Track numbers follow the order of audioTrackInfos, not the source Index.
                for (int i = 0; i < this.audioTrackInfos.Count; ++i)
                {
                    SteinbergXML.AudioTrackContext trackContext = new SteinbergXML.AudioTrackContext();
                    SteinbergXML.AudioTrackInfo trackInfo = this.audioTrackInfos[i];
                    trackContext.track = new BraviBex.Model.Track();
                    // Nr is one past the current TrackList count, so tracks are numbered 1, 2, 3…
                    // in the order they are added. NrOld starts equal to Nr.
                    trackContext.track.Nr = this.TrackList.Count + 1;
                    trackContext.track.NrOld = trackContext.track.Nr;
                    // NrOrig keeps the source Index, so the new sequential number can be traced
                    // back to the parsed track.
                    trackContext.track.NrOrig = trackInfo.Index;
                    trackContext.track.Name = trackInfo.Name;
                    trackContext.track.TrackType = 0;
                    trackContext.track.Mute = trackInfo.IsLocked;
                    trackContext.track.Solo = trackInfo.IsMuted;
                    // MatchesAutoTrackNr reads trackContext.track, so this lookup has to come
                    // after the track is created and numbered.
                    List<SteinbergXML.AutoTrackInfo> autoTrackInfos = this.automationLaneInfos.FindAll(new Predicate<SteinbergXML.AutoTrackInfo>(trackContext.MatchesAutoTrackNr));
                    for (int j = 0; j < autoTrackInfos.Count; ++j)
                    {
                        SteinbergXML.AutoTrackInfo autoTrackInfo = autoTrackInfos[j];
                        // Lanes without events add nothing. Lanes whose Type is neither 4 nor 6
                        // are ignored.
                        if (autoTrackInfo.Events.Count > 0)
                        {
                            if (autoTrackInfo.Type == 4)
                            {
                                for (int k = 0; k < autoTrackInfo.Events.Count; ++k)
                                {
                                    SteinbergXML.AutomationPoint point = autoTrackInfo.Events[k];
                                    BraviBex.Model.VolumePoint volumePoint = new BraviBex.Model.VolumePoint();
                                    volumePoint.MixPositionInMsec = point.X;
                                    // Position X is in milliseconds and is turned into samples at
                                    // the project rate with rounding. For example, 1500 ms at
                                    // 48000 Hz gives 1.5 × 48000 = 72000 samples.
                                    volumePoint.MixPositionInSamples = Math.Round(volumePoint.MixPositionInMsec / 1000.0 * this.SampleRate);
                                    // The automation Y value goes through ToFaderVolume's
                                    // three-segment curve. For example, Y = 0.75 gives 0.91 there.
                                    volumePoint.Value = this.ToFaderVolume(point.Y);
                                    trackContext.track.VolumePointList.Add(volumePoint);
                                }
                            }
                            else if (autoTrackInfo.Type == 6)
                            {
                                for (int l = 0; l < autoTrackInfo.Events.Count; ++l)
                                {
                                    SteinbergXML.AutomationPoint point2 = autoTrackInfo.Events[l];
                                    BraviBex.Model.PanPoint panPoint = new BraviBex.Model.PanPoint();
                                    panPoint.MixPositionInMsec = point2.X;
                                    panPoint.MixPositionInSamples = Math.Round(panPoint.MixPositionInMsec / 1000.0 * this.SampleRate);
                                    // Y runs from 0 to 1 and the pan value runs from 2 down to 0.
                                    // The three exact cases give the same results as the general
                                    // formula; they only pin those values without float
                                    // arithmetic.
                                    if (point2.Y == 0.0)
                                    {
                                        panPoint.Value = 2.0;
                                    }
                                    else if (point2.Y == 0.5)
                                    {
                                        panPoint.Value = 1.0;
                                    }
                                    else if (point2.Y == 1.0)
                                    {
                                        panPoint.Value = 0.0;
                                    }
                                    else
                                    {
                                        // This is a linear reversal. For example, Y = 0.25 gives
                                        // 2.0 − 0.5 = 1.5, and Y = 0.9 gives 0.2.
                                        panPoint.Value = 2.0 - point2.Y * 2.0;
                                    }
                                    trackContext.track.PanPointList.Add(panPoint);
                                }
                            }
                        }
                    }
                    // The track is added before its clips are built, so clip.TrackNr below can use
                    // its final Nr.
                    this.TrackList.Add(trackContext.track);
                    // MatchesEventTrackNr compares each event against this track through
                    // trackContext. Events that match no track are never converted.
                    List<SteinbergXML.AudioEventInfo> eventInfos = this.audioEventInfos.FindAll(new Predicate<SteinbergXML.AudioEventInfo>(trackContext.MatchesEventTrackNr));
                    using (List<SteinbergXML.AudioEventInfo>.Enumerator enumerator = eventInfos.GetEnumerator())
                    {
                        // One eventContext is reused for every event of this track. The four
                        // predicates are bound to it once, so each Find call below matches against
                        // whatever audioEvent was assigned last. The assignment must therefore
                        // happen before any lookup in the loop body.
                        SteinbergXML.AudioEventContext eventContext = new SteinbergXML.AudioEventContext();
                        eventContext.TrackMatcher = trackContext;
                        Predicate<BraviBex.Model.AudioFile> audioFileMatch = new Predicate<BraviBex.Model.AudioFile>(eventContext.MatchesAudioFile);
                        Predicate<SteinbergXML.AudioClip> audioClipMatch = new Predicate<SteinbergXML.AudioClip>(eventContext.MatchesAudioFileInfo);
                        Predicate<SteinbergXML.AutomationEvent> fadeInMatch = new Predicate<SteinbergXML.AutomationEvent>(eventContext.MatchesFadeIn);
                        Predicate<SteinbergXML.AutomationEvent> fadeOutMatch = new Predicate<SteinbergXML.AutomationEvent>(eventContext.MatchesFadeOut);
                        while (enumerator.MoveNext())
                        {
                            eventContext.audioEvent = enumerator.Current;
                            BraviBex.Model.Clip clip = new BraviBex.Model.Clip();
                            // The clip number is one past ClipCount at this moment.
                            clip.Nr = this.ClipCount + 1;
                            clip.Name = eventContext.audioEvent.FilePath;
                            clip.TrackNr = trackContext.track.Nr;
                            // TrackNrOld keeps the event's source track number, while TrackNr,
                            // TrackLeft and TrackRight all point at the new track number.
                            clip.TrackNrOld = eventContext.audioEvent.TrackNr;
                            clip.TrackLeft = clip.TrackNr;
                            clip.TrackRight = clip.TrackNr;
                            clip.TrackName = eventContext.audioEvent.Name;
                            clip.TrackMute = false;
                            clip.TrackSolo = false;
                            clip.Mute = eventContext.audioEvent.IsLocked;
                            clip.Locked = eventContext.audioEvent.IsMuted;
                            clip.Layer = eventContext.audioEvent.Mode;
                            clip.Priority = eventContext.audioEvent.Channel;
                            // The linear gain is copied to both channels, and the dB value is
                            // computed once and shared.
                            clip.LevelFcL = eventContext.audioEvent.Gain;
                            clip.LevelFcR = eventContext.audioEvent.Gain;
                            clip.LeveldbL = BraviBex.Model.AudioCalculations.GetGaindB(eventContext.audioEvent.Gain);
                            clip.LeveldbR = clip.LeveldbL;
                            // MaxClipGain keeps the highest clip dB seen across all tracks. It
                            // only ever rises here.
                            if (clip.LeveldbL > this.MaxClipGain)
                            {
                                this.MaxClipGain = clip.LeveldbL;
                            }
                            // Clips that match an existing AudioFile reuse it, so each source file
                            // is read and counted in ProjectSize and the bit flags once.
                            BraviBex.Model.AudioFile audioFile = this.AudioFileList.Find(audioFileMatch);
                            if (audioFile == null)
                            {
                                SteinbergXML.MediaFileContext fileContext = new SteinbergXML.MediaFileContext();
                                fileContext.AudioFileMatcher = eventContext;
                                fileContext.TrackMatcher = trackContext;
                                audioFile = new BraviBex.Model.AudioFile();
                                // The clip record is found through eventContext, which holds the
                                // current event. Its properties are dereferenced right away, so a
                                // missing match throws and the outer catch ends the conversion
                                // with false.
                                fileContext.tempAudioFile = this.audioClips.Find(audioClipMatch);
                                // If the record has no Format or Path, those values and the
                                // Checksum are copied from another record that
                                // MatchesTempAudioFile accepts. If none is found, the empty values
                                // stay as they are.
                                if (fileContext.tempAudioFile.Format == null || fileContext.tempAudioFile.Path == null || fileContext.tempAudioFile.Format == string.Empty || fileContext.tempAudioFile.Path == string.Empty)
                                {
                                    SteinbergXML.AudioClip otherClip = this.audioClips.Find(new Predicate<SteinbergXML.AudioClip>(fileContext.MatchesTempAudioFile));
                                    if (otherClip != null)
                                    {
                                        fileContext.tempAudioFile.Format = otherClip.Format;
                                        fileContext.tempAudioFile.Path = otherClip.Path;
                                        fileContext.tempAudioFile.Checksum = otherClip.Checksum;
                                    }
                                }
                                // Format and Path are joined with no separator. GetHeader then
                                // reads the file there to fill the AudioFile fields.
                                string filePath = fileContext.tempAudioFile.Format + fileContext.tempAudioFile.Path;
                                audioFile.GetHeader(filePath);
                                // Nr and FileId are both one past the list count before Add,
                                // giving 1-based ids in order of first use.
                                audioFile.Nr = this.AudioFileList.Count + 1;
                                audioFile.FileId = this.AudioFileList.Count + 1;
                                audioFile.OMFSourceId1 = fileContext.tempAudioFile.Id;
                                // Any field that GetHeader left empty, or numeric field below one,
                                // is filled from the clip record so the AudioFile still has values
                                // when the file could not be read.
                                if (audioFile.FileName == string.Empty)
                                {
                                    audioFile.FileName = fileContext.tempAudioFile.Path;
                                }
                                if (audioFile.FileBaseName == string.Empty)
                                {
                                    audioFile.FileBaseName = fileContext.tempAudioFile.Name;
                                }
                                if (audioFile.FileDirectory == string.Empty)
                                {
                                    audioFile.FileDirectory = fileContext.tempAudioFile.Format;
                                }
                                if (audioFile.FilePath == string.Empty)
                                {
                                    audioFile.FilePath = audioFile.FileDirectory + audioFile.FileName;
                                }
                                if (audioFile.SampleCount < 1.0)
                                {
                                    audioFile.SampleCount = fileContext.tempAudioFile.SampleRate;
                                }
                                if (audioFile.SampleRate < 1.0)
                                {
                                    audioFile.SampleRate = fileContext.tempAudioFile.Channels;
                                }
                                if (audioFile.BitRate < 1)
                                {
                                    audioFile.BitRate = fileContext.tempAudioFile.Kind;
                                }
                                if (audioFile.Channels < 1)
                                {
                                    audioFile.Channels = Convert.ToByte(fileContext.tempAudioFile.BitDepth);
                                }
                                // ProjectSize adds each distinct file's DataSize once, because
                                // only newly created files reach this line.
                                if (audioFile.DataSize > 0.0)
                                {
                                    this.ProjectSize += audioFile.DataSize;
                                }
                                // Only one flag is set per file, and flags are never cleared here.
                                // Across all files they record every bit depth seen. Other BitRate
                                // values set nothing.
                                if (audioFile.BitRate == 8)
                                {
                                    this.Bit8 = true;
                                }
                                else if (audioFile.BitRate == 16)
                                {
                                    this.Bit16 = true;
                                }
                                else if (audioFile.BitRate == 24)
                                {
                                    this.Bit24 = true;
                                }
                                else if (audioFile.BitRate == 32)
                                {
                                    this.Bit32 = true;
                                }
                                this.AudioFileList.Add(audioFile);
                            }
                            // If the event had no FilePath, the clip falls back to the file's base
                            // name.
                            if (clip.Name == null || clip.Name == string.Empty)
                            {
                                clip.Name = audioFile.FileBaseName;
                            }
                            clip.File = audioFile;
                            // Audio event Start is in milliseconds. Offset and Length below are in
                            // samples.
                            clip.EditInMillis = eventContext.audioEvent.Start;
                            clip.EditInTime = BraviBex.Model.AudioCalculations.GetTimeMsecFromMillis(clip.EditInMillis);
                            // A positive FileSampleRate takes priority over the project
                            // SampleRate. Convert.ToInt64 rounds to the nearest whole number, so
                            // 250 ms at 44100 Hz gives 11025 samples.
                            if (clip.FileSampleRate > 0.0)
                            {
                                clip.EditInSamples = Convert.ToInt64(clip.EditInMillis / 1000.0 * clip.FileSampleRate);
                            }
                            else
                            {
                                clip.EditInSamples = Convert.ToInt64(clip.EditInMillis / 1000.0 * this.SampleRate);
                            }
                            // Audio clips get empty frame strings. Only the video clips below
                            // compute frames from FrameRateId.
                            clip.EditInFrames = "";
                            // An EditInFirst of 0.0 counts as not yet set, so the first clip seeds
                            // it. After that, a clip replaces it when its sample position is
                            // earlier, and the millisecond and sample values always change
                            // together.
                            if (this.EditInFirst == 0.0)
                            {
                                this.EditInFirst = clip.EditInMillis;
                                this.EditInFirstSamples = clip.EditInSamples;
                            }
                            else if (clip.EditInSamples < this.EditInFirstSamples)
                            {
                                this.EditInFirst = clip.EditInMillis;
                                this.EditInFirstSamples = clip.EditInSamples;
                            }
                            // CrossingMidnight is counted per position rather than per clip, so a
                            // single clip can add up to four: edit-in, source-in, edit-out and
                            // source-out.
                            if (clip.EditInMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Offset is in samples and the cast drops any fraction. Milliseconds
                            // follow from it, for example 22050 samples at 44100 Hz gives 500 ms.
                            clip.SourceInSamples = (long)eventContext.audioEvent.Offset;
                            if (clip.FileSampleRate > 0.0)
                            {
                                clip.SourceInMillis = (double)clip.SourceInSamples / clip.FileSampleRate * 1000.0;
                            }
                            else
                            {
                                clip.SourceInMillis = (double)clip.SourceInSamples / this.SampleRate * 1000.0;
                            }
                            clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(clip.SourceInSamples, this.SampleRate);
                            clip.SourceInFrames = "";
                            if (clip.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Length is in samples and is always divided by the project rate. For
                            // example, 96000 samples at 48000 Hz gives a duration of 2000 ms.
                            clip.DurationSamples = Convert.ToInt64(eventContext.audioEvent.Length);
                            clip.DurationMillis = eventContext.audioEvent.Length / this.SampleRate * 1000.0;
                            clip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(clip.DurationSamples, this.SampleRate);
                            clip.DurationFrames = "";
                            // Edit-out is the edit-in time plus the duration, so a clip at 1000 ms
                            // with 2000 ms of audio ends at 3000 ms.
                            clip.EditOutMillis = clip.EditInMillis + clip.DurationMillis;
                            clip.EditOutTime = AudioCalculations.GetTimeMsecFromMillis(clip.EditOutMillis);
                            if (clip.FileSampleRate > 0.0)
                            {
                                clip.EditOutSamples = Convert.ToInt64(clip.EditOutMillis / 1000.0 * clip.FileSampleRate);
                            }
                            else
                            {
                                clip.EditOutSamples = Convert.ToInt64(clip.EditOutMillis / 1000.0 * this.SampleRate);
                            }
                            clip.EditOutFrames = "";
                            // EditOutLast and EditOutLastSamples keep the latest clip end. The
                            // comparison uses samples, and both values are updated together.
                            if (clip.EditOutSamples > this.EditOutLastSamples)
                            {
                                this.EditOutLastSamples = clip.EditOutSamples;
                                this.EditOutLast = clip.EditOutMillis;
                            }
                            if (clip.EditOutMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Source-out is source-in plus duration in samples, then turned into
                            // milliseconds at the project rate.
                            clip.SourceOutSamples = clip.SourceInSamples + clip.DurationSamples;
                            clip.SourceOutMillis = (double)clip.SourceOutSamples / this.SampleRate * 1000.0;
                            clip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(clip.SourceOutSamples, this.SampleRate);
                            clip.SourceOutFrames = "";
                            if (clip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            clip.SymmetricXFade = eventContext.audioEvent.IsEnabled;
                            // A FadeInId of zero or less means no fade. A found fade event with
                            // Gain of zero or less also gives no fade.
                            if (eventContext.audioEvent.FadeInId > 0)
                            {
                                SteinbergXML.AutomationEvent fadeEvent = this.automationEvents.Find(fadeInMatch);
                                if (fadeEvent != null && fadeEvent.Gain > 0.0)
                                {
                                    BraviBex.Model.Fade fade = new BraviBex.Model.Fade();
                                    fade.Id = this.MapFadeCurveCode(fadeEvent);
                                    // The fade event's Gain is used as a length in samples and
                                    // rounded up. For example, 4410.2 becomes 4411 samples, which
                                    // is about 100.02 ms at 44100 Hz.
                                    fade.Samples = (long)Math.Ceiling(fadeEvent.Gain);
                                    fade.Millis = (double)fade.Samples / this.SampleRate * 1000.0;
                                    fade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fade.Samples, this.SampleRate);
                                    fade.TimeInFrames = "";
                                    fade.FrameCount = 0L;
                                    // The fade's MixGaindb comes from the Y value of the last
                                    // point. A fade event with an empty Points list would throw
                                    // here.
                                    fade.MixGaindb = AudioCalculations.GetGaindB(fadeEvent.Points[fadeEvent.Points.Count - 1].Y);
                                    clip.FadeIn = fade;
                                }
                            }
                            // This mirrors the fade-in block, but uses FadeOutId and the
                            // fadeOutMatch predicate.
                            if (eventContext.audioEvent.FadeOutId > 0)
                            {
                                SteinbergXML.AutomationEvent fadeEvent2 = this.automationEvents.Find(fadeOutMatch);
                                if (fadeEvent2 != null && fadeEvent2.Gain > 0.0)
                                {
                                    BraviBex.Model.Fade fade2 = new BraviBex.Model.Fade();
                                    fade2.Id = this.MapFadeCurveCode(fadeEvent2);
                                    fade2.Samples = (long)Math.Ceiling(fadeEvent2.Gain);
                                    fade2.Millis = (double)fade2.Samples / this.SampleRate * 1000.0;
                                    fade2.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fade2.Samples, this.SampleRate);
                                    fade2.TimeInFrames = "";
                                    fade2.FrameCount = 0L;
                                    fade2.MixGaindb = AudioCalculations.GetGaindB(fadeEvent2.Points[fadeEvent2.Points.Count - 1].Y);
                                    clip.FadeOut = fade2;
                                }
                            }
                            // Only files with exactly two channels set TrackChannel. Otherwise it
                            // keeps whatever Clip starts with.
                            if (clip.File.Channels == 2)
                            {
                                clip.TrackChannel = 2;
                            }
                            // The clip is stored both on its track and in the project-wide clip
                            // collection through AddClip.
                            trackContext.track.ClipList.Add(clip);
                            this.AddClip(clip);
                        }
                    }
                }
                // The video pass runs only when importedTimedEvents exists, because the video file
                // lookup below searches that list.
                if (this.importedTimedEvents != null)
                {
                    for (int n = 0; n < this.importedMarkers.Count; ++n)
                    {
                        SteinbergXML.VideoTrackContext videoTrackContext = new SteinbergXML.VideoTrackContext();
                        SteinbergXML.AudioTrackInfo videoTrackInfo = this.importedMarkers[n];
                        videoTrackContext.videoTrack = new Track();
                        // Video tracks are numbered from VideoTrackCount, separately from the
                        // audio tracks.
                        videoTrackContext.videoTrack.Nr = this.VideoTrackCount + 1;
                        videoTrackContext.videoTrack.NrOld = videoTrackContext.videoTrack.Nr;
                        videoTrackContext.videoTrack.NrOrig = videoTrackInfo.Index;
                        videoTrackContext.videoTrack.Name = videoTrackInfo.Name;
                        this.VideoTrackList.Add(videoTrackContext.videoTrack);
                        // MatchesVideoEvent selects the entries in clips that belong to this video
                        // track.
                        List<SteinbergXML.AudioEventInfo> videoEvents = this.clips.FindAll(new Predicate<SteinbergXML.AudioEventInfo>(videoTrackContext.MatchesVideoEvent));
                        for (int q = 0; q < videoEvents.Count; ++q)
                        {
                            // Unlike the audio loop, each video event gets a fresh context, so the
                            // predicates are created per event too.
                            SteinbergXML.VideoEventContext videoEventContext = new SteinbergXML.VideoEventContext();
                            videoEventContext.VideoTrackMatcher = videoTrackContext;
                            videoEventContext.videoEvent = videoEvents[q];
                            BraviBex.Model.Clip clip2 = new BraviBex.Model.Clip();
                            clip2.Nr = this.VideoClipCount + 1;
                            clip2.Name = videoEventContext.videoEvent.FilePath;
                            if (clip2.Name == null || clip2.Name == string.Empty)
                            {
                                // Unnamed video clips are labelled by number, for example "Video
                                // 3".
                                clip2.Name = "Video " + clip2.Nr;
                            }
                            clip2.TrackNr = videoTrackContext.videoTrack.Nr;
                            clip2.TrackNrOld = videoEventContext.videoEvent.TrackNr;
                            clip2.TrackLeft = clip2.TrackNr;
                            clip2.TrackRight = clip2.TrackNr;
                            clip2.TrackName = videoEventContext.videoEvent.Name;
                            clip2.TrackMute = false;
                            clip2.TrackSolo = false;
                            clip2.Mute = videoEventContext.videoEvent.IsLocked;
                            clip2.Locked = videoEventContext.videoEvent.IsMuted;
                            // VideoFile records are deduplicated the same way as audio files.
                            BraviBex.Model.VideoFile videoFile = this.VideoFileList.Find(new Predicate<BraviBex.Model.VideoFile>(videoEventContext.MatchesVideoFile));
                            if (videoFile == null)
                            {
                                // If no record matches, videoFile stays null and the clip is kept
                                // with no File.
                                SteinbergXML.AudioClip videoClip = this.importedTimedEvents.Find(new Predicate<SteinbergXML.AudioClip>(videoEventContext.MatchesVideoAudioFile));
                                if (videoClip != null)
                                {
                                    videoFile = new BraviBex.Model.VideoFile();
                                    string filePath = videoClip.Format + videoClip.Path;
                                    videoFile.GetHeader(filePath);
                                    videoFile.Nr = this.VideoFileList.Count + 1;
                                    videoFile.FileId = this.VideoFileList.Count + 1;
                                    videoFile.OMFSourceId1 = videoClip.Id;
                                    // Empty fields from GetHeader are filled from the record in
                                    // the same way as for audio files.
                                    if (videoFile.FileBaseName == string.Empty)
                                    {
                                        videoFile.FileBaseName = videoClip.Name;
                                    }
                                    if (videoFile.FileDirectory == string.Empty)
                                    {
                                        videoFile.FileDirectory = videoClip.Format;
                                    }
                                    if (videoFile.FileName == string.Empty)
                                    {
                                        videoFile.FileName = videoClip.Path;
                                    }
                                    if (videoFile.FilePath == string.Empty)
                                    {
                                        videoFile.FilePath = videoFile.FileDirectory + videoFile.FileName;
                                    }
                                    if (videoFile.SampleCount < 1.0)
                                    {
                                        videoFile.SampleCount = videoClip.SampleRate;
                                    }
                                    if (videoFile.SampleRate < 1.0)
                                    {
                                        videoFile.SampleRate = videoClip.Channels;
                                    }
                                    if (videoFile.BitRate < 1)
                                    {
                                        videoFile.BitRate = videoClip.Kind;
                                    }
                                    if (videoFile.Channels < 1)
                                    {
                                        videoFile.Channels = Convert.ToByte(videoClip.BitDepth);
                                    }
                                    if (videoFile.DataSize > 0.0)
                                    {
                                        this.ProjectSize += videoFile.DataSize;
                                    }
                                    if (videoFile.BitRate == 8)
                                    {
                                        this.Bit8 = true;
                                    }
                                    else if (videoFile.BitRate == 16)
                                    {
                                        this.Bit16 = true;
                                    }
                                    else if (videoFile.BitRate == 24)
                                    {
                                        this.Bit24 = true;
                                    }
                                    else if (videoFile.BitRate == 32)
                                    {
                                        this.Bit32 = true;
                                    }
                                    this.VideoFileList.Add(videoFile);
                                }
                            }
                            clip2.File = videoFile;
                            // Video events carry Start, Offset and Length in milliseconds, so the
                            // sample counts here are derived from them, not the other way round.
                            clip2.EditInMillis = videoEventContext.videoEvent.Start;
                            clip2.EditInTime = AudioCalculations.GetTimeMsecFromMillis(clip2.EditInMillis);
                            if (clip2.FileSampleRate > 0.0)
                            {
                                // Math.Round uses banker's rounding before the cast. For example,
                                // 40 ms at 48000 Hz gives exactly 1920 samples.
                                clip2.EditInSamples = (long)Math.Round(clip2.EditInMillis / 1000.0 * clip2.FileSampleRate);
                            }
                            else
                            {
                                clip2.EditInSamples = (long)Math.Round(clip2.EditInMillis / 1000.0 * (this.SampleRate));
                            }
                            // Frame strings are built from milliseconds and the project
                            // FrameRateId.
                            clip2.EditInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip2.EditInMillis, this.FrameRateId);
                            // Video clips compare only milliseconds and leave EditInFirstSamples
                            // untouched, so it can lag behind EditInFirst when a video clip is
                            // earliest.
                            if (this.EditInFirst == 0.0)
                            {
                                this.EditInFirst = clip2.EditInMillis;
                            }
                            else if (clip2.EditInMillis < this.EditInFirst)
                            {
                                this.EditInFirst = clip2.EditInMillis;
                            }
                            if (clip2.EditInMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Offset is taken directly as milliseconds here, whereas audio events
                            // treat it as samples.
                            clip2.SourceInMillis = videoEventContext.videoEvent.Offset;
                            if (clip2.FileSampleRate > 0.0)
                            {
                                clip2.SourceInSamples = (long)Math.Round(clip2.SourceInMillis / 1000.0 * clip2.FileSampleRate);
                            }
                            else
                            {
                                clip2.SourceInSamples = (long)Math.Round(clip2.SourceInMillis / 1000.0 * (this.SampleRate));
                            }
                            clip2.SourceInTime = AudioCalculations.GetTimeMsecFromMillis(clip2.SourceInMillis);
                            clip2.SourceInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip2.SourceInMillis, this.FrameRateId);
                            if (clip2.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            clip2.DurationMillis = videoEventContext.videoEvent.Length;
                            if (clip2.FileSampleRate > 0.0)
                            {
                                clip2.DurationSamples = (long)Math.Round(clip2.DurationMillis / 1000.0 * clip2.FileSampleRate);
                            }
                            else
                            {
                                clip2.DurationSamples = (long)Math.Round(clip2.DurationMillis / 1000.0 * (this.SampleRate));
                            }
                            clip2.DurationTime = AudioCalculations.GetTimeMsecFromMillis(clip2.DurationMillis);
                            clip2.DurationFrames = AudioCalculations.GetTimeInFramesFromMillis(clip2.DurationMillis, this.FrameRateId);
                            clip2.EditOutMillis = clip2.EditInMillis + clip2.DurationMillis;
                            clip2.EditOutTime = AudioCalculations.GetTimeMsecFromMillis(clip2.EditOutMillis);
                            if (clip2.FileSampleRate > 0.0)
                            {
                                clip2.EditOutSamples = (long)Math.Round(clip2.EditOutMillis / 1000.0 * clip2.FileSampleRate);
                            }
                            else
                            {
                                clip2.EditOutSamples = (long)Math.Round(clip2.EditOutMillis / 1000.0 * (this.SampleRate));
                            }
                            clip2.EditOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip2.EditOutMillis, this.FrameRateId);
                            // The comparison uses milliseconds here, while the audio loop compares
                            // samples. Both values are still set together.
                            if (clip2.EditOutMillis > this.EditOutLast)
                            {
                                this.EditOutLastSamples = clip2.EditOutSamples;
                                this.EditOutLast = clip2.EditOutMillis;
                            }
                            if (clip2.EditOutMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Source-out in samples is turned back into milliseconds and time at
                            // the project SampleRate, even when FileSampleRate was used for the
                            // sample counts.
                            clip2.SourceOutSamples = clip2.SourceInSamples + clip2.DurationSamples;
                            clip2.SourceOutMillis = (double)clip2.SourceOutSamples / this.SampleRate * 1000.0;
                            clip2.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(clip2.SourceOutSamples, this.SampleRate);
                            clip2.SourceOutFrames = AudioCalculations.GetTimeInFramesFromSamples(clip2.SourceOutSamples, this.SampleRate, this.FrameRateId);
                            if (clip2.SourceOutMillis > AudioCalculations.CrossingMidnightCheck)
                            {
                                base.CrossingMidnight++;
                            }
                            // Video clips go only onto their track's ClipList and are not passed
                            // to AddClip.
                            videoTrackContext.videoTrack.ClipList.Add(clip2);
                        }
                    }
                }
                // This point is reached only when both passes finish without throwing.
                this.Fire_WriteLog(this, "Converting content done!", false);
                bReturn = true;
            }
            catch (Exception ex)
            {
                // Any exception is logged as two error lines, and the method returns false with
                // whatever was already added left in place.
                this.Fire_WriteLog(this, "SteinbergXML.convert", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
            return bReturn;
        }

        /// <summary>
        /// Maps a 0–1 automation value to a 0–2 volume. It first scales the value by 32767, then
        /// applies one of three segments that meet each other with no jumps. Up to 18688 the curve
        /// is quadratic and rises to 0.5. From 18688 to 25856 it is linear from 0.5 to 1.0. Above
        /// that it is linear up to 2.0 at 32767.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ToFaderVolume(double a)
        {
            // After scaling, an input of 1.0 gives 32767.0 and 0.5 gives 16383.5.
            double num = a * 32767.0;
            double num2 = 0.0;
            double num3 = 0.0;
            // Quadratic segment: 16383.5 squared times the coefficient is about 0.384, and the
            // value reaches 0.5 at 18688.
            if (num < 18688.0)
            {
                num2 = 1.43167471E-09;
                num3 = num2 * num * num;
            }
            else if (num < 25856.0)
            {
                // Linear segment: 24575.25 gives 24575.25/14336 − 0.80357 ≈ 0.911. At 18688 the
                // result is 0.5, and just below 25856 it approaches 1.0.
                num2 = 6.975446428E-05;
                num3 = num2 * num - 0.80357142857;
            }
            else if (num == 25856.0)
            {
                // These two exact points return the same values the formulas would, 1.0 at 25856
                // and 2.0 at 32767.
                num3 = 1.0;
            }
            else if (num == 32767.0)
            {
                num3 = 2.0;
            }
            else
            {
                // Upper segment: a slope of 1/6911 lifts 25856 to 1.0 and 32767 to 2.0.
                num2 = 0.00014469686;
                num3 = num2 * num - 2.74128201418;
            }
            return num3;
        }

        /// <summary>
        /// Each branch solves the matching ToFaderVolume segment for the scaled value, using the
        /// reciprocal coefficients 698482688, 14336 and 6911, then divides by 32767. For example,
        /// 0.75 gives (0.75 + 0.80357) × 14336 = 22272, which divided by 32767 is about 0.680.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double FromFaderVolume(double a)
        {
            double num = 0.0;
            if (a < 0.5)
            {
                // Inputs below 0.5 invert the quadratic segment. For example, 0.25 gives
                // sqrt(174620672) ≈ 13214.4, which is about 0.403 after scaling.
                num = Math.Sqrt(a * 698482688.0);
            }
            else if (a < 1.0)
            {
                num = (a + 0.80357142857) * 14336.0;
            }
            else
            {
                // Inputs of 1.0 or more invert the upper segment, plus a 0.5 offset that only this
                // branch adds. For example, 2.0 gives about 32767.5, which is slightly above 1.0
                // after scaling.
                num = (a + 2.74128201418) * 6911.0 + 0.5;
            }
            // Divides by 32767 to bring the result back to the 0–1 input range of ToFaderVolume.
            num /= 32767.0;
            return num;
        }
    }
}
