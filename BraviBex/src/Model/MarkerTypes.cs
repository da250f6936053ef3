/*
 * Turns a MarkerType value into a fixed English display label. GetMarkerString is one switch with
 * a case per named marker. Any value without a case, including an integer cast to the enum that
 * names no member, becomes "Unknown".
 */
namespace BraviBex.Model
{
    using System;

    public static class MarkerTypes
    {
        /// <summary>
        /// Has no state and never returns null, since every path assigns a string literal.
        /// </summary>
        public static string GetMarkerString(MarkerType aType)
        {
            string text = string.Empty;
            switch (aType)
            {
                case MarkerType.Generic:
                    text = "Generic Marker";
                    break;

                case MarkerType.TrackStart:
                    text = "Start of Track";
                    break;

                case MarkerType.SubIndex:
                    text = "Sub Index Marker";
                    break;

                case MarkerType.TrackEnd:
                    text = "End of Track";
                    break;

                case MarkerType.EndOfCD:
                    text = "End of CD";
                    break;

                case MarkerType.SourceIn:
                    text = "Source In";
                    break;

                case MarkerType.SourceOut:
                    text = "Source Out";
                    break;

                case MarkerType.DestinationIn:
                    text = "Destination In";
                    break;

                case MarkerType.DestinationOut:
                    text = "Destination Out";
                    break;

                case MarkerType.PlaybackStarter:
                    text = "Playback Starter";
                    break;

                case MarkerType.LoopStart:
                    text = "Start of Loop";
                    break;

                case MarkerType.LoopEnd:
                    text = "End of Loop";
                    break;

                // A MarkerType member added later with no case here will display as Unknown.
                default:
                    text = "Unknown";
                    break;
            }
            return text;
        }
    }


}
