/*
 * Reads the fixed-layout SSC header into the inherited AudioFormat properties and the SSC-only
 * fields, and writes a zero-filled file with such a header. GetInfo always reads from offset 0 in
 * one straight pass, taking fields in a fixed order and skipping reserved spans, so every read
 * depends on the byte count of all reads before it. CreateDummy fills _SSCFileStamp from the
 * clock, sizes the sample data from DataSize, BitRate and Channels, writes the header fields in
 * the same order and then streams zero samples in batches. Several slots that GetInfo reads as
 * values are written as zeros by CreateDummy.
 */
using System;
using System.Text;
using System.IO;
using BraviBex.Formats;
using static BraviBex.Model.AudioFile;
using BraviBex.Model;

namespace BraviBex.Audio_Formats
{
    /// <summary>
    /// Summary description for SscFormat.
    /// </summary>
    public class SscFormat : AudioFormat
    {
        public const int FORMAT_TAG = 12;
        /// <summary>
        /// Resolved from the string table once, when the type is first used.
        /// </summary>
        public static string FORMAT_DESCRIPTION = StringTable.Strings.Lookup(78594);

        private string _FileRealName;	// SSC only, the real filename of the ssc
        private int _SSCProcId;		    // SSC only, the SSC process ID
        private int _FrameRateId;	    // SSC only, the frame rate ID code
        private int _TakeType;		    // SSC only. same order as audio file type
        /// <summary>
        /// Filled either from the file by GetInfo, or from the clock and a random source by
        /// CreateDummy.
        /// </summary>
        private SSCStamp _SSCFileStamp;	// SSC only, the SSC stamp

        public string FileRealName { get => _FileRealName; set => _FileRealName = value; }
        public int SSCProcId { get => _SSCProcId; set => _SSCProcId = value; }
        public int FrameRateId { get => _FrameRateId; set => _FrameRateId = value; }
        public int TakeType { get => _TakeType; set => _TakeType = value; }
        public SSCStamp SSCFileStamp { get => _SSCFileStamp; set => _SSCFileStamp = value; }

        /// <summary>
        /// aPosition is ignored: reading always restarts at offset 0. Nothing here catches
        /// exceptions, so a short or malformed header throws to the caller.
        /// </summary>
        public override void GetInfo(BinaryReader aReader, long aPosition)
        {
            aReader.BaseStream.Position = 0;
            aReader.ReadBytes(8);
            byte[] bytes = aReader.ReadBytes(64);
            string s = Encoding.UTF8.GetString(bytes);
            // The 64-byte name field must contain a zero character. Otherwise IndexOf returns -1
            // and Remove throws ArgumentOutOfRangeException.
            FileRealName = s.Remove(s.IndexOf('\0'));
            byte[] bytes1 = aReader.ReadBytes(128);
            string s1 = Encoding.UTF8.GetString(bytes1);
            // The description is taken only when a zero character appears after index 0; an empty
            // or unterminated field leaves BWFDescriptionPart2 as it was.
            if (s1.IndexOf('\0') > 0)
                BWFDescriptionPart2 = s1.Remove(s1.IndexOf('\0'));
            // Four 32-bit values, 16 bytes in all, are read and discarded.
            long tc1 = aReader.ReadInt32();
            long tc11 = aReader.ReadInt32();
            tc1 = aReader.ReadInt32();
            tc11 = aReader.ReadInt32();

            _SSCFileStamp = new SSCStamp();
            _SSCFileStamp.day = aReader.ReadByte();
            _SSCFileStamp.month = aReader.ReadByte();
            _SSCFileStamp.year = aReader.ReadByte();
            _SSCFileStamp.hour = aReader.ReadByte();
            _SSCFileStamp.min = aReader.ReadByte();
            _SSCFileStamp.sec = aReader.ReadByte();
            _SSCFileStamp.tick = aReader.ReadByte();
            _SSCFileStamp.xtra = aReader.ReadByte();

            // Eight bytes are skipped before the process id.
            aReader.ReadInt64();
            SSCProcId = aReader.ReadInt32();
            SampleRate = aReader.ReadUInt32();
            // Only the codes 24, 25, 28, 29, 30 and 31 set FrameRateId, to 0 through 5 in that
            // order; any other code leaves its previous value.
            switch (aReader.ReadInt32())
            {
                case 24: FrameRateId = 0; break;
                case 25: FrameRateId = 1; break;
                case 28: FrameRateId = 2; break;
                case 29: FrameRateId = 3; break;
                case 30: FrameRateId = 4; break;
                case 31: FrameRateId = 5; break;
            }
            // Four one-byte time fields and a 16-bit sample count follow. Only hours, minutes,
            // seconds and frames go into the string passed, with FrameRateId, to
            // AudioCalculations.GetTimeMsecFromFrame.
            SSCSMPTE sh = new SSCSMPTE();
            sh.Hours = aReader.ReadByte();
            sh.Minutes = aReader.ReadByte();
            sh.Seconds = aReader.ReadByte();
            sh.Frames = aReader.ReadByte();
            sh.Samples = aReader.ReadInt16();
            string session = String.Format(StringTable.Strings.Lookup(78476), sh.Hours).ToString() + StringTable.Strings.Lookup(78492) + String.Format(StringTable.Strings.Lookup(78498), sh.Minutes).ToString() + StringTable.Strings.Lookup(78514) + String.Format(StringTable.Strings.Lookup(78520), sh.Seconds).ToString() + StringTable.Strings.Lookup(78536) + String.Format(StringTable.Strings.Lookup(78542), sh.Frames).ToString();
            double msecFromFrame = AudioCalculations.GetTimeMsecFromFrame(session, FrameRateId);
            TakeType = aReader.ReadInt32();
            // Channels keeps only the low byte of the 32-bit field; the 32-bit values after it and
            // after BitRate are skipped.
            Channels = (byte)aReader.ReadInt32();
            aReader.ReadInt32();
            BitRate = (ushort)aReader.ReadInt32();
            aReader.ReadInt32();
            aReader.ReadBytes(244); // skip reserved fields
            DataOffset = aReader.ReadInt32();
            DataSize = aReader.ReadInt32();
            // SampleCount is set only for 16, 20 and 24 bits, counting samples across all
            // channels; for example, 6000 bytes at 24 bits gives 2000. Other bit depths leave
            // SampleCount unchanged.
            switch (BitRate)
            {
                case 16: SampleCount = DataSize / 2; break;
                case 20:
                case 24: SampleCount = DataSize / 3; break;
            }
            // The stream is 522 bytes in at this point, so a DataOffset of 0 gives DataStart 522.
            DataStart = DataOffset + aReader.BaseStream.Position;
        }

        /// <summary>
        /// Returns true without reading or writing aFileName.
        /// </summary>
        public bool Write(string aFileName)
        {
            return (true);
        }

        /// <summary>
        /// Bit-depth conversion is done by AudioConverter; this format converts no sample data itself.
        /// </summary>
        public override bool BitConvert()
        {
            return false;
        }

        public override void SetHeader()
        {
        }

        /// <summary>
        /// Creates aFileName with a header followed by zero samples, and replaces _SSCFileStamp and
        /// DataSize. Returns false before any file is created when BitRate, after an unset value
        /// defaults to 16, is not 8, 16, 20, 24 or 32.
        /// </summary>
        public override bool CreateDummy(string aFileName)
        {
            int buffersize = 512 * 1024;
            int numSamples;
            int sampleSize = 0;
            long writepos;
            bool isBitOdd = false;
            bool isSizeOdd = false;
            int value32 = 0;

            // Default to 16, if not set
            if (BitRate <= 0)
                BitRate = 16;

            BinaryWriter Writer = null;

            try
            {
                _SSCFileStamp = new SSCStamp();
                _SSCFileStamp.day = (byte)DateTime.Now.Day;
                _SSCFileStamp.month = (byte)DateTime.Now.Month;
                // The year is stored in one byte as years since 1900.
                _SSCFileStamp.year = (byte)(DateTime.Now.Year - 1900);
                _SSCFileStamp.hour = (byte)DateTime.Now.Hour;
                _SSCFileStamp.min = (byte)DateTime.Now.Minute;
                _SSCFileStamp.sec = (byte)DateTime.Now.Second;
                Random RS = new Random();
                // Random.Next excludes its upper bound, so tick and xtra fall in 0 to 254.
                _SSCFileStamp.tick = (byte)RS.Next(0, 255);
                _SSCFileStamp.xtra = (byte)RS.Next(0, 255);

                switch (BitRate)
                {
                    case 8:
                        // sampleSize is the byte size of one frame with all channels together; for
                        // example, 16-bit stereo gives 4.
                        sampleSize = 1 * Channels; break;
                    case 16:
                        sampleSize = 2 * Channels; break;
                    case 20:
                    case 24:
                        sampleSize = 3 * Channels; break;
                    case 32:
                        sampleSize = 4 * Channels; break;
                    default:
                        return false;
                }
                numSamples = (int)DataSize / sampleSize;
                // An odd DataSize rounds up by one frame and recomputes DataSize; an even one is
                // recomputed the same way. Both paths divide by Channels, so Channels must be
                // nonzero.
                numSamples = numSamples * Channels; // number of samples* channel count
                // For example, 16-bit stereo with DataSize 1000 gives 250 frames and 500 samples,
                // and the even branch recomputes 500 * 4 / 2 = 1000. DataSize 1001 gives 250, then
                // 500, then 502 samples and a new DataSize of 1004.
                if ((DataSize % 2) > 0)
                {
                    isSizeOdd = true;
                    numSamples += Channels;
                    DataSize = (numSamples * sampleSize / Channels);
                }
                else
                {
                    isSizeOdd = false;
                    DataSize = (numSamples * sampleSize / Channels);
                }

                Tag = 1; // SSC
                short blockAlign = (short)(Channels * BitRate / 8);
                int avgBytesPerSec = (int)(SampleRate * blockAlign);
                // When the recomputed DataSize is odd, one extra zero byte follows the last
                // sample.
                if ((DataSize % 2) > 0)
                    isBitOdd = true;
                else
                    isBitOdd = false;

                FileStream fs = File.Create(aFileName);
                Writer = new BinaryWriter(fs);
                // A char array is written through the writer's encoding, UTF-8 by default, with no
                // length prefix, unlike Write(string).
                Writer.Write(StringTable.Strings.Lookup(78558).ToCharArray());

                // The name field holds up to 63 characters of the path with one string-table
                // substring removed, then zero padding, so it always has at least one zero
                // character, which GetInfo needs. The field is 64 bytes only when each character
                // encodes to one byte.
                char[] r1 = new char[64];
                string fileName = aFileName.Replace(StringTable.Strings.Lookup(78580), "");
                int i = 0;
                for (i = 0; i < fileName.Length && i < 63; i++)
                {
                    r1[i] = fileName[i];
                }
                for (; i < 64; i++)
                {
                    r1[i] = '\0';
                }
                Writer.Write(r1);

                // The field is all zeros, so GetInfo finds the zero at index 0 and leaves the
                // description unset.
                char[] r2 = new char[128];
                for (i = 0; i < 128; i++)
                {
                    r2[i] = '\0';
                }
                Writer.Write(r2);

                // Each date is a 4-byte value, 16 in all, matching the 16 bytes GetInfo skips.
                Writer.Write((int)DateTimeOffset.Now.ToUnixTimeSeconds());	// SSC process creation date (obsolete)
                Writer.Write((int)DateTimeOffset.Now.ToUnixTimeSeconds());	// SSC process modification date (obsolete)
                Writer.Write((int)DateTimeOffset.Now.ToUnixTimeSeconds());	// SSC process invoked date (obsolete)
                Writer.Write((int)DateTimeOffset.Now.ToUnixTimeSeconds());	// Time when SSC file created

                // The eight stamp bytes go in the order GetInfo reads them.
                Writer.Write(SSCFileStamp.day);
                Writer.Write(SSCFileStamp.month);
                Writer.Write(SSCFileStamp.year);
                Writer.Write(SSCFileStamp.hour);
                Writer.Write(SSCFileStamp.min);
                Writer.Write(SSCFileStamp.sec);
                Writer.Write(SSCFileStamp.tick);
                Writer.Write(SSCFileStamp.xtra);

                byte zero8 = 0;
                // These eight zero bytes sit where GetInfo skips a 64-bit value.
                for (i = 0; i < 8; i++)	// reserved fields
                {
                    Writer.Write(zero8);
                }

                // GetInfo reads this 32-bit slot as SSCProcId, so a dummy file reads back with 0
                // there.
                Writer.Write(0);			// index of log 
                Writer.Write((int)SampleRate);
                Writer.Write(FrameRateId);
                // Six zero bytes fill the place where GetInfo reads the four time-code bytes and
                // the 16-bit sample count.
                for (i = 0; i < 6; i++)	// reserved fields
                {
                    Writer.Write(zero8);
                }

                Writer.Write(TakeType);
                // These 264 bytes span what GetInfo reads after TakeType: channels, three more
                // 32-bit values, 244 reserved bytes and DataOffset, all of which read back as
                // zero.
                for (i = 0; i < 264; i++)	// reserved fields
                {
                    Writer.Write(zero8);
                }

                // The recomputed DataSize goes last in the header, where GetInfo reads DataSize,
                // so nothing needs patching after the samples.
                value32 = Convert.ToInt32(DataSize);
                Writer.Write(value32);
                writepos = Writer.BaseStream.Position;

                byte value8;

                // Each case writes 1 to 4 zero bytes per sample in batches of at most buffersize
                // samples; buffersize only shrinks to the remaining count, so the loop ends
                // exactly at zero.
                switch (BitRate)
                {
                    case 8:
                        while (numSamples > 0)
                        {
                            value8 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (i = 0; i < buffersize; i++)
                            {
                                Writer.Write(value8);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            // After the last batch, an odd size adds one more sample and an odd
                            // DataSize adds one padding byte.
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value8);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte iv = 0;
                                Writer.Write(iv);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 16:
                        while (numSamples > 0)
                        {
                            Bit16 value16;
                            value16.Byte1 = 0;	//  0x0000
                            value16.Byte2 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (i = 0; i < buffersize; i++)
                            {
                                Writer.Write(value16.Byte1);
                                Writer.Write(value16.Byte2);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value16.Byte1);
                                Writer.Write(value16.Byte2);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte iv = 0;
                                Writer.Write(iv);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 20:
                    case 24:
                        while (numSamples > 0)
                        {
                            Bit24 value24;
                            value24.Byte1 = 0;	//  0x000000
                            value24.Byte2 = 0;
                            value24.Byte3 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (i = 0; i < buffersize; i++)
                            {
                                Writer.Write(value24.Byte1);
                                Writer.Write(value24.Byte2);
                                Writer.Write(value24.Byte3);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value24.Byte1);
                                Writer.Write(value24.Byte2);
                                Writer.Write(value24.Byte3);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte iv = 0;
                                Writer.Write(iv);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 32:
                        while (numSamples > 0)
                        {
                            Bit32 value32Bits;
                            value32Bits.Byte1 = 0;	//  0x00000000
                            value32Bits.Byte2 = 0;
                            value32Bits.Byte3 = 0;
                            value32Bits.Byte4 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (i = 0; i < buffersize; i++)
                            {
                                Writer.Write(value32Bits.Byte1);
                                Writer.Write(value32Bits.Byte2);
                                Writer.Write(value32Bits.Byte3);
                                Writer.Write(value32Bits.Byte4);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value32Bits.Byte1);
                                Writer.Write(value32Bits.Byte2);
                                Writer.Write(value32Bits.Byte3);
                                Writer.Write(value32Bits.Byte4);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte iv = 0;
                                Writer.Write(iv);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing the writer also closes the FileStream it wraps. When File.Create throws,
                // Writer is still null and there is nothing to close.
                if (Writer != null)
                {
                    Writer.Flush();
                    Writer.Close();
                }
            }

            return true;
        }
    }
}
