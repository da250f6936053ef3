using System;
using System.Collections.Generic;

namespace BraviBex.Model
{
    /// <summary>
    /// Defines the attributes and methodes of an Pro Tools Track.
    /// </summary>
    public class Track : IComparable<Track>, ICloneable, IDisposable
    {
        private int _nr;
        private int _nrOrig;
        private int _nrOld;
        private string _name;
        private string _format = null;
        private byte _trackType;
        private List<VolumePoint> _volumePointList = null;
        private List<PanPoint> _panPointList = null;
        private int _monoOrStereo = 0;
        private int _stereoCount = 0;
        private int _monoCount = 0;
        private int _unknownCount = 0;
        private List<Clip> _clipList;
        private bool _mute;
        private bool _solo;
        private long _gain;
        private int _overlap;
        private int _spanCount;
        private bool _checked;
        private int _tmpNr;
        private int _tmpNrOld;
        private byte _timeBase;
        private int _newNrSSC;
        private bool _isAlternativeTrack = false;

        /// <summary>
        /// The Track number of the Pro Tools Track.
        /// </summary>
        public int Nr
        {
            get { return _nr; }
            set { _nr = value; }
        }

        /// <summary>
        /// The original Track number of the Pro Tools Track.
        /// </summary>
        public int NrOrig
        {
            get { return _nrOrig; }
            set { _nrOrig = value; }
        }

        /// <summary>
        /// The old Track number of the Pro Tools Track.
        /// </summary>
        public int NrOld
        {
            get { return _nrOld; }
            set { _nrOld = value; }
        }

        /// <summary>
        /// The name of the Pro Tools Track.
        /// </summary>
        public string Name
        {
            // An empty or null name falls back to "Track " plus Format, and the fallback is
            // stored, so later Nr changes no longer alter it.
            get { if (_name == null || _name == String.Empty) _name = "Track " + Format; return _name; }
            // Everything from the first null character on is cut off, so fixed-length, zero-padded
            // names keep only their readable part.
            set { _name = value;
                int index = _name.IndexOf('\0');
                if (index > -1) _name = _name.Remove(index);
                  }
        }

        /// <summary>
        /// All Audio Tracks were saved with this name.
        /// </summary>
        public string Format
        {
            // Defaults to Nr zero-padded to four digits, e.g. Nr 7 gives "0007"; it is cached on
            // first read, so set Nr before reading Format or Name.
            get { if (_format == null || _format == String.Empty) _format = String.Format("{0:0000}", Nr); return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// The Type of the Track.
        /// </summary>
        public byte TrackType
        {
            get { return _trackType; }
            set { _trackType = value; }
        }

        /// <summary>
        /// A collection, that holds all Points of the Volume Automation of an Pro Tools Track.
        /// </summary>
        public List<VolumePoint> VolumePointList
        {
            // Created on first access, so callers never see null here; VolumePointCount still
            // reports 0 without forcing creation.
            get { if (_volumePointList == null) _volumePointList = new List<VolumePoint>(); return _volumePointList; }
            set { _volumePointList = value; }
        }

        /// <summary>
        /// A collection, that holds all Points of the Pan Automation of an Pro Tools Track.
        /// </summary>
        public List<PanPoint> PanPointList
        {
            get { if (_panPointList == null) _panPointList = new List<PanPoint>(); return _panPointList; }
            set { _panPointList = value; }
        }

        /// <summary>
        /// Determines wether the Audio Track is mono or stereo.
        /// </summary>
        public int MonoOrStereo
        {
            get
            {
                // A cached positive value is returned as is; zero or below means the layout has to
                // be derived again.
                if (_monoOrStereo <= 0)
                {
                    // Stereo wins over mono: one right-channel clip makes the whole track stereo
                    // (2).
                    if (StereoCount > 0)
                        _monoOrStereo = 2;
                    else if (MonoCount > 0)
                        _monoOrStereo = 1;
                    else
                        _monoOrStereo = -1;

                    // With neither count positive, the first clip with a positive TrackChannel
                    // decides, so a value above 2 can come out here; with no such clip the result
                    // stays -1.
                    if (_monoOrStereo <= 0)
                    {
                        foreach (Clip clip in ClipList)
                        {
                            if (clip.TrackChannel > 0)
                            {
                                _monoOrStereo = clip.TrackChannel;
                                break;
                            }
                        }
                    }
                }
                return _monoOrStereo;
            }
            set { _monoOrStereo = value; }
        }

        /// <summary>
        /// Determines wether a Track is mute or not.
        /// </summary>
        public bool Mute
        {
            get { return _mute; }
            set { _mute = value; }
        }

        /// <summary>
        /// Determines wether a Track is solo or not.
        /// </summary>
        public bool Solo
        {
            get { return _solo; }
            set { _solo = value; }
        }

        /// <summary>
        /// The Channel Gain (Volume) of an Audio Track.
        /// </summary>
        public long Gain
        {
            get { return _gain; }
            set { _gain = value; }
        }

        /// <summary>
        /// The Tracks overlap attribute.
        /// </summary>
        public int Overlap
        {
            get { return _overlap; }
            set { _overlap = value; }
        }

        /// <summary>
        /// The Tracks SpanCount attribute.
        /// </summary>
        public int SpanCount
        {
            get { return _spanCount; }
            set { _spanCount = value; }
        }

        /// <summary>
        /// Determines the number of all Audio Clips of an Audio Track.
        /// </summary>
        public int ClipCount
        {
            get { if (_clipList != null) return _clipList.Count; else return 0; }
        }

        /// <summary>
        /// Determines the number of all Volume Points of an Audio Track.
        /// </summary>
        public int VolumePointCount
        {
            get { if (_volumePointList != null) return _volumePointList.Count; else return 0; }
            // The setter ignores its value; the count always comes from the list.
            set { }
        }

        /// <summary>
        /// Determines the number of all Pan Points of an Audio Track.
        /// </summary>
        public int PanPointCount
        {
            get { if (_panPointList != null) return _panPointList.Count; else return 0; }
            set { }
        }

        /// <summary>
        /// Determines the number of all Audio Clips of the Audio Track, that are assigned to the right Channel of a Wave File (Stereo Clips).
        /// </summary>
        public int StereoCount
        {
            get
            {
                // The count is cached and only recomputed while it is zero, so clips added or
                // changed after a positive result are not counted.
                if (_stereoCount == 0)
                {
                    foreach (Clip clip in ClipList)
                    {
                        // TrackChannel 2 marks a clip on the right channel of a wave file.
                        if (clip.TrackChannel == 2 /*Stereo (R)*/)
                        {
                            _stereoCount++;
                        }
                    }
                }
                return _stereoCount;
            }
        }

        /// <summary>
        /// Determines the number of all Audio Clips of the Audio Track, that are assigned to the left Channel of a Wave File (Mono Clips).
        /// </summary>
        public int MonoCount
        {
            get
            {
                // Same caching as StereoCount; this reads _clipList directly and throws if
                // ClipList was set to null or the track was disposed.
                if (_monoCount == 0)
                {
                    foreach (Clip clip in _clipList)
                    {
                        if (clip.TrackChannel == 1)
                        {
                            _monoCount++;
                        }
                    }
                }
                return _monoCount;
            }
        }

        /// <summary>
        /// Determines the number of all Audio Clips of the Audio Track, that are assigned to an unknown Channel of a Wave File.
        /// </summary>
        public int UnknownCount
        {
            get
            {
                if (_unknownCount == 0)
                {
                    foreach (Clip clip in _clipList)
                    {
                        // Any channel other than 1 or 2, including 0 and negatives, counts as
                        // unknown.
                        if (clip.TrackChannel != 2 && clip.TrackChannel != 1)
                            _unknownCount++;
                    }
                }
                return _unknownCount;
            }
        }

        /// <summary>
        /// A collection, that holds all Audio Clips of an Audio Track.
        /// </summary>
        public List<Clip> ClipList
        {
            get { return _clipList; }
            set { _clipList = value; }
        }

        /// <summary>
        /// Determines wether an Audio Track is checked or not.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; }
        }

        /// <summary>
        /// The Track number of the Pro Tools Track.
        /// </summary>
        public int TmpNr
        {
            get { return _tmpNr; }
            set { _tmpNr = value; }
        }

        /// <summary>
        /// The former temporary number of the Pro Tools Track.
        /// </summary>
        public int TmpNrOld
        {
            get { return _tmpNrOld; }
            set { _tmpNrOld = value; }
        }

        /// <summary>
        /// Time-code rate of this track.
        /// </summary>
        public byte TimeBase
        {
            get { return _timeBase; }
            set { _timeBase = value; }
        }

        /// <summary>
        /// Determines the position (hashcode) of the track in the SSC.
        /// </summary>
        public int NewNrSSC
        {
            get { return _newNrSSC; }
            set { _newNrSSC = value; }
        }

                                                                                /// <summary>
                                                                                /// Wird dieser Track in einem neuen Video Track verschoben, weil sich bestimmte Clips im Track überlappen?
                                                                                /// </summary>
        public bool IsAlternativeTrack
        {
            get { return _isAlternativeTrack; }
            set { _isAlternativeTrack = value; }
        }

        /// <summary>
        /// Standard Konstruktor.
        /// </summary>
        public Track()
        {
            // MonoOrStereo is reset to -1 below, which the getter treats like zero and recomputes
            // on first read.
            _monoOrStereo = 0;
            _stereoCount = 0;
            _monoCount = 0;
            _unknownCount = 0;
            _isAlternativeTrack = false;
            _volumePointList = null;
            _panPointList = null;
            // The clip list always starts empty and non-null; the automation lists stay null until
            // first accessed.
            _clipList = new List<Clip>();
            MonoOrStereo = -1;
            Mute = false;
            Solo = false;
            Gain = 0;
            SpanCount = 0;
            Overlap = 0;
            // New tracks start checked; TmpNr -1 marks that no temporary number has been assigned
            // yet.
            Checked = true;
            TmpNr = -1;
            Nr = 0;
        }

        /// <summary>
        /// Fügt einem Audio Track einen Audio Clip hinzu.
        /// </summary>
        /// <param name="aClip"></param>
        public void AddClip(Clip aClip)
        {
            // The clip takes the track's current number as both its new and old track number, so
            // set Nr before adding clips.
            aClip.TrackNr = Nr;
            aClip.TrackNrOld = Nr;
            // If ClipList was set to null, the clip is not stored but still gets the track
            // numbers.
            if (_clipList != null)
            {
                _clipList.Add(aClip);
            }
        }

        /// <summary>
        /// Sortiert die Audio Clips des Tracks nach der Position (StartSample).
        /// </summary>
        public void SortClips()
        {
            // Uses the clips' own ordering; the summary states it is by start sample.
            _clipList.Sort();
        }

        /// <summary>
        /// Sortiert die Punkte der Automationen (Volume und Pan).
        /// </summary>
        public void SortPoints()
        {
            if (_volumePointList != null)
                _volumePointList.Sort();
            if (_panPointList != null)
                _panPointList.Sort();
        }

        /// <summary>
        /// Correct the Fade-In/Fade-Out Values, if the are longer than the Clips.
        /// </summary>
        protected void CorrectFadeAndDuration()
        {
            // Each fade is first clamped to the clip duration, then the fade-out is shortened so
            // both together fit, e.g. duration 100, fade-in 70, fade-out 50 leaves fade-out at 30.
            foreach (Clip clip in _clipList)
            {
                if (clip.FadeIn != null && clip.FadeIn.Millis > clip.DurationMillis)
                    clip.FadeIn.Millis = clip.DurationMillis;
                if (clip.FadeOut != null && clip.FadeOut.Millis > clip.DurationMillis)
                    clip.FadeOut.Millis = clip.DurationMillis;

                if (clip.FadeIn != null && clip.FadeOut != null &&
                    clip.FadeIn.Millis + clip.FadeOut.Millis > clip.DurationMillis)
                    clip.FadeOut.Millis = clip.DurationMillis - clip.FadeIn.Millis;
            }
        }

        #region >>> IComparable implementation <<<

        /// <summary>
        /// Standard Methode zum Vergleich von Audio Tracks (nach Track Number sortieren).
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Track other)
        {
            // Orders tracks by Nr only; other must not be null, and equal numbers compare as
            // equal.
            return Nr.CompareTo(other.Nr);
        }

        #endregion

        #region >>> ICloneable implementation <<<

        /// <summary>
        /// Stellt das Kopieren des Audio Tracks zur Verfügung.
        /// </summary>
        /// <returns>Gibt einen Audio Track zurück.</returns>
        public object Clone()
        {
            // Clips, automation points, gain, channel layout and numbers other than NrOrig are not
            // copied; the copy starts with empty automation lists, Nr 0 and no clips.
            Track track = new Track();
            track.NrOrig = NrOrig;
            // Reading Name here may fix the source's fallback name from its Format first.
            track.Name = Name;
            track.Mute = Mute;
            track.Solo = Solo;
            track.Overlap = Overlap;
            track.SpanCount = SpanCount;
            track.VolumePointList = new List<VolumePoint>();
            track.PanPointList = new List<PanPoint>();
            return track;
        }

        /// <summary>
        /// Sucht einen Audio Clip innerhalb der Track-Clip-Liste mit der übergebenen Nummer.
        /// </summary>
        /// <param name="aClipNumber">Eine unverwechselbare Nummer, mit der ein Audio Clip identifiziert wird.</param>
        /// <returns>Gibt den gefundenen Audio Clip zurück.</returns>
        public Clip FindClipByNr(int aClipNumber)
        {
            // Returns the first clip with a matching number, or null when none matches.
            return ClipList.Find(delegate(Clip c) 
            { 
                return c.Nr == aClipNumber; 
            });
        }

        #endregion

        /// <summary>
        /// Gibt die Schlüsselwörter einer ausgewählten Track Klasse aus.
        /// </summary>
        /// <returns>Schlüsselwörter</returns>
        public override string ToString()
        {
            // For example Format "0007" and Name "Vox" give "#0007_Vox".
            return "#" + Format + "_" + Name;
        }

        /// <summary>
        /// Gibt den von der Track-Klasse belegten Speicher (Arbeitsspeicher) einschließlich aller Unterobjekten frei (Rekursiv).
        /// </summary>
        public void Dispose()
        {
            // Clips drop their file and automation references; afterwards ClipList is null, so
            // AddClip stores nothing and MonoCount or UnknownCount throw.
            foreach (Clip clip in ClipList)
            {
                clip.File = null;
                clip.VolumePointList = null;
                clip.PanPointList = null;
            }
            ClipList = null;
            // The automation lists are nulled, yet reading them afterwards creates new empty
            // lists.
            VolumePointList = null;
            PanPointList = null;
        }
    }
}
