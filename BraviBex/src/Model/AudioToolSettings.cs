/*
 * Holds eight public read-write properties, integer codes, flags and strings, in a serializable
 * class that has no logic, defaults or validation of its own.
 */
using System;

namespace BraviBex.Model
{
    [Serializable]
    public class AudioToolSettings
    {
        public int Format { get; set; }
        public int Options32Bit { get; set; }
        public bool SplitFiles { get; set; }
        public string SplitFormat { get; set; }
        public bool MergeFiles { get; set; }
        public int DestinationFolder { get; set; }
        public string SelectedFolder { get; set; }
        public bool OverwriteFilesInFolder { get; set; }
    }
}
