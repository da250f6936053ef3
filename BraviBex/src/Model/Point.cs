/*
 * Base class for timeline points, holding a mix type, a value and positions in samples,
 * milliseconds and frames. The positions are independent properties that the class does not keep
 * in step.
 */
namespace BraviBex.Model
{
    public abstract class Point
    {
        protected Point()
        {
        }
        public int MixType
        {
            get;
            set;
        }
        public double MixPositionInSamples
        {
            get;
            set;
        }
        /// <summary>
        /// Position on the timeline in msec.
        /// </summary>
        public double MixPositionInMsec
        {
            get;
            set;
        }
        public double MixPositionInFrames
        {
            get;
            set;
        }
        public double Value
        {
            get;
            set;
        }
    }
}
