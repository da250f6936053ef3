/*
 * Holds the settings of one fade or gain step: a numeric Id that selects its kind, the shape
 * values Alpha and Power, its length in several independent forms (two timecode strings, frames,
 * samples, milliseconds), a cut point and a mix gain. Type turns the Id into a readable name each
 * time it is read, DurationMSec formats Millis as text, the constructor fills starting values, and
 * Clone gives a full copy.
 */
using System;

namespace BraviBex.Model
{
    public class Fade : ICloneable
    {
        /// <summary>
        /// Kind code that the Type getter translates; the constructor starts it at -1.
        /// </summary>
        private int _id;
        /// <summary>
        /// Cache that only the Type getter writes; it stays null until Type is first read.
        /// </summary>
        private string _type;
        private double _alfa;
        private double _power;
        private string _time_in_msec;
        private string _time_in_frames;
        private long _frames;
        private long _samples;
        private double _millis;
        private double _cutmillis;
        private double _gain;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Type
        {
            get
            {
                // Codes come in groups: -1 and 0 on their own, then 11 to 17 for fades, 21 to 27
                // for crossfades, 31 to 37 for microfades and 41 to 47 for microresampling. Any
                // other Id, such as 18 or 38, matches no case, so _type keeps the name from the
                // previous read, or null if Type was never read before.
                switch (Id)
                {
                    case -1:
                        _type = "modify";
                        break;
                    case 0:
                        _type = "gain";
                        break;
                    case 11:
                        _type = "fade in linear";
                        break;
                    case 12:
                        _type = "fade in exponential";
                        break;
                    case 13:
                        _type = "fade in logarithmic";
                        break;
                    case 14:
                        _type = "fade in drop on";
                        break;
                    case 15:
                        _type = "fade out linear";
                        break;
                    case 16:
                        _type = "fade out exponential";
                        break;
                    case 17:
                        _type = "fade out logarithmic";
                        break;
                    case 21:
                        _type = "crossfade in linear";
                        break;
                    case 22:
                        _type = "crossfade in exponential";
                        break;
                    case 23:
                        _type = "crossfade in logarithmic";
                        break;
                    case 24:
                        _type = "crossfade in drop on";
                        break;
                    case 25:
                        _type = "crossfade out linear";
                        break;
                    case 26:
                        _type = "crossfade out exponential";
                        break;
                    case 27:
                        _type = "crossfade out logarithmic";
                        break;
                    case 31:
                        _type = "microfade start cos_1_2";
                        break;
                    case 32:
                        _type = "microfade start cos_1_3";
                        break;
                    case 33:
                        _type = "microfade start race1";
                        break;
                    case 34:
                        _type = "microfade start race2";
                        break;
                    case 35:
                        _type = "microfade end cos_1_2";
                        break;
                    case 36:
                        _type = "microfade end cos_1_3";
                        break;
                    case 37:
                        _type = "microfade end race1";
                        break;
                    case 41:
                        _type = "microresample linear";
                        break;
                    case 42:
                        _type = "microresample shape_1";
                        break;
                    case 43:
                        _type = "microresample shape_2";
                        break;
                    case 44:
                        _type = "microresample shape_3";
                        break;
                    case 45:
                        _type = "microresample shape_4";
                        break;
                    case 46:
                        _type = "microresample shape_5";
                        break;
                    case 47:
                        _type = "microresample cos";
                        break;
                }

                return _type;
            }
        }

        public double Alpha
        {
            get { return _alfa; }
            set { _alfa = value; }
        }
        public double Power
        {
            get { return _power; }
            set { _power = value; }
        }
        /// <summary>
        /// Nothing in this class keeps this string, TimeInFrames, FrameCount, Samples and Millis in
        /// step; each holds whatever its setter was last given.
        /// </summary>
        public string TimeInMillis
        {
            get { return _time_in_msec; }
            set { _time_in_msec = value; }
        }

        public string TimeInFrames
        {
            get { return _time_in_frames; }
            set { _time_in_frames = value; }
        }

        public long FrameCount
        {
            get { return _frames; }
            set { _frames = value; }
        }

        public long Samples
        {
            get { return _samples; }
            set { _samples = value; }
        }

        public double Millis
        {
            get { return _millis; }
            set { _millis = value; }
        }

        public double CutMillis
        {
            get { return _cutmillis; }
            set { _cutmillis = value; }
        }
        public double MixGaindb
        {
            get { return _gain; }
            set { _gain = value; }
        }

        /// <summary>
        /// Built from Millis with the current culture's number format, so Millis 12.5 gives "12.5
        /// ms", or "12,5 ms" where the decimal mark is a comma.
        /// </summary>
        public string DurationMSec
        {
            get { return Millis.ToString() + " ms"; }
        }
        
        /// <summary>
        /// Starts as code -1, so Type reads "modify"; Power is 1, every other number is zero, and
        /// the two timecodes hold zero in their string forms.
        /// </summary>
        public Fade()
        {
            Samples = 0;
            Millis = 0;
            TimeInMillis = "00:00:00.000";
            TimeInFrames = "00:00:00:00";
            FrameCount = 0;
            MixGaindb = 0;
            Id = -1;
            Alpha = 0;
            Power = 1;
            CutMillis = 0;
        }
        /// <summary>
        /// MemberwiseClone copies every field, and all of them are value types or immutable
        /// strings, so changing the copy never changes the original.
        /// </summary>
        public object Clone()
        {
            return (MemberwiseClone());
        }

    }
}
