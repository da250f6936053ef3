/*
 * A Point subclass carrying left, right and gain values; it sets MixType to 1, clones by shallow
 * copy, and sorts by ascending MixPositionInSamples.
 */
using System;

namespace BraviBex.Model
{
    public class VolumePoint : Point, ICloneable, IComparable<VolumePoint>
    {
        public VolumePoint()
        {
            MixType = 1;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public double ValueLeft { get; set; }

        public double ValueRight { get; set; }

        public double Gain { get; set; }

        public int CompareTo(VolumePoint other)
        {
            return MixPositionInSamples.CompareTo(other.MixPositionInSamples);
        }
    }
}
