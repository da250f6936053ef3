/*
 * A pan automation point that sorts by sample position and copies itself memberwise; new points
 * start with MixType 2.
 */
using System;

namespace BraviBex.Model
{
    public class PanPoint : Point, ICloneable, IComparable<PanPoint>
    {
        public PanPoint()
        {
            this.MixType = 2;
        }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Points at the same sample position compare as equal.
        /// </summary>
        public int CompareTo(PanPoint other)
        {
            return this.MixPositionInSamples.CompareTo(other.MixPositionInSamples);
        }
    }
}
