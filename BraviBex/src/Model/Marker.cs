using System;

namespace BraviBex.Model
{
    public class Marker : IComparable<Marker>, ICloneable
    {
        /// <summary>
        /// Marker types read from a project (TypeRead), numbered as MarkerType.
        /// </summary>
        public static class EnumMarkerRead
        {
            public const byte MARKER = (byte)MarkerType.Generic;
            public const byte START_MARK = (byte)MarkerType.SourceIn;
            public const byte END_MARK = (byte)MarkerType.SourceOut;
            public const byte CLIP_START_MARK = (byte)MarkerType.DestinationIn;
            public const byte CLIP_END_MARK = (byte)MarkerType.DestinationOut;
        }

        /// <summary>
        /// Marker types to write (TypeWrite), numbered as MarkerType.
        /// </summary>
        public static class EnumMarkerWrite
        {
            public const byte MARKER = (byte)MarkerType.Generic;
            public const byte CUE_MARK = (byte)MarkerType.TrackStart;
            public const byte SCENE_MARK = (byte)MarkerType.SubIndex;
            public const byte CHAPTER_MARK = (byte)MarkerType.TrackEnd;
            public const byte COMMENT_MARK = (byte)MarkerType.EndOfCD;
            public const byte START_MARK = (byte)MarkerType.SourceIn;
            public const byte END_MARK = (byte)MarkerType.SourceOut;
            public const byte CLIP_START_MARK = (byte)MarkerType.DestinationIn;
            public const byte CLIP_END_MARK = (byte)MarkerType.DestinationOut;
            public const byte SYNC_MARK = (byte)MarkerType.PlaybackStarter;
            public const byte LOOP_START_MARK = (byte)MarkerType.LoopStart;
            public const byte LOOP_END_MARK = (byte)MarkerType.LoopEnd;
        }

        #region Fields
        bool mMarkerData;
        bool mPQData;
        byte mTypeRead;
        byte mTypeWrite;
        double mTimeRead;
        double mTimeWrite;
        string mName;
        string mDescription;
        bool mLocked;
        int mCopyPermit;
        int mPreemphasis;
        string mISRC;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ISRC code for the track.
        /// </summary>
        /// <value>The ISRC code.</value>
        public string ISRC { get { return mISRC; } set { mISRC = value; } }

        /// <summary>
        /// Gets or sets the pre-emphasis flag of the track.
        /// </summary>
        /// <value>The pre-emphasis flag.</value>
        public int Preemphasis { get { return mPreemphasis; } set { mPreemphasis = value; } }

        /// <summary>
        /// Gets or sets the copy permition flag of the track.
        /// </summary>
        /// <value>The copy permition.</value>
        public int CopyPermit { get { return mCopyPermit; } set { mCopyPermit = value; } }

        /// <summary>
        /// Gets or sets the flag whether the marker is locked or not.
        /// If <c>true</c> the marker can't be edited or deleted from the UI,
        /// otherwise it can be.
        /// </summary>
        /// <value>The flag.</value>
        public bool Locked { get { return mLocked; } set { mLocked = value; } }

        /// <summary>
        /// Gets or sets the description string for the marker.
        /// </summary>
        /// <value>The description string.</value>
        public string Description { get { return mDescription; } set { mDescription = value; } }

        /// <summary>
        /// Gets or sets the name string for the marker.
        /// The name is cut at the first null character.
        /// </summary>
        /// <value>The name string.</value>
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                // A null value throws here, so Name can't be set to null. It still starts as null,
                // because the constructor never sets it.
                int index = mName.IndexOf('\0');
                if (index > -1)
                {
                    // Everything from the first null character on is dropped. For example,
                    // "Intro\0\0ab" is stored as "Intro", and a name starting with '\0' becomes
                    // empty.
                    mName = mName.Remove(index);
                }
            }
        }

        /// <summary>
        /// Gets or sets the time of the marker in seconds, when writing the project.
        /// </summary>
        /// <value>The time in seconds.</value>
        public double TimeWrite { get { return mTimeWrite; } set { mTimeWrite = value; } }

        /// <summary>
        /// Gets or sets the time of the marker in seconds, when reading the project.
        /// </summary>
        /// <value>The time in seconds.</value>
        public double TimeRead { get { return mTimeRead; } set { mTimeRead = value; } }

        /// <summary>
        /// Gets or sets the type of the marker to write, as defined in the constants of 
        /// EnumMarkerWrite.
        /// </summary>
        /// <value>The marker's type.</value>
        public byte TypeWrite { get { return mTypeWrite; } set { mTypeWrite = value; } }

        /// <summary>
        /// Gets or sets the type of the marker read, as defined in the constants of 
        /// EnumMarkerRead.
        /// </summary>
        /// <value>The marker's type.</value>
        public byte TypeRead { get { return mTypeRead; } set { mTypeRead = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether this marker has PQ subchannel data.
        /// </summary>
        public bool PQData { get { return mPQData; } set { mPQData = value; } }
        /// <summary>
        /// Gets or sets a value indicating whether this marker has marker data.
        /// </summary>
        public bool MarkerData { get { return mMarkerData; } set { mMarkerData = value; } }

        #endregion

        /// <summary>
        /// Creates a new instance of the <see cref="Marker"/> class.
        /// </summary>
        public Marker()
        {
            // New markers carry marker data but no PQ data, with copy permit 0 and pre-emphasis 1.
            // Times default to 0, and Name and Description stay null until set.
            PQData = false;
            MarkerData = true;
            CopyPermit = 0;
            Preemphasis = 1;
            // A fixed default code is stored until the caller replaces it.
            ISRC = "JPG000000000";
            Locked = false;
            TypeRead = 0;
            TypeWrite = 0;
        }

        #region IClonable Members
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // This is a shallow copy. Every field is a value type or an immutable string, so the
            // copy can be edited without touching the original.
            return this.MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Sorts the markers according to their time (entry point).
        /// </summary>
        /// <param name="other">The other marker to compare to.</param>
        /// <returns>An integer representing a comparison.</returns>
        public int CompareTo(Marker other)
        {
            // A null other throws NullReferenceException on the first property read.
            int ret = 0;

            // Markers tie only when both read and write times match. Then the result is positive
            // only if this write type is larger. For example, two markers at 2.0 s with write
            // types 3 and 1 give 1 when the type-3 marker is compared.
            if (this.TimeRead == other.TimeRead &&
                this.TimeWrite == other.TimeWrite)
            {
                ret = this.TypeWrite.CompareTo(other.TypeWrite);
            }
            else
            {
                // Every other case orders by read time alone. So equal read times with different
                // write times return 0, and the write time never orders markers at different
                // read times.
                ret = this.TimeRead.CompareTo(other.TimeRead);
            }

            return ret;
        }
    }
}
