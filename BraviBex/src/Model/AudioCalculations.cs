/*
 * Converts between decibel strings or values and linear gain factors, between sample counts,
 * milliseconds and clock strings, and between seconds and frame-based timecode. The methods share
 * no state; each one takes its inputs and returns a value. Frame-rate ids 0 to 9 choose 24, 25, 30
 * or 60 fps, and some ids also scale by 1.001 or count drop frames. IntGetTimeInFrames, both
 * GetFramesFromMillis overloads and GetTimeMsecFromFrame each carry their own switch over these
 * ids, so changing what an id means needs the same edit in each switch. The two GetTimeInFrames
 * entry points convert their input to seconds and pass it to IntGetTimeInFrames.
 */
using System;
using System.Runtime.CompilerServices;

namespace BraviBex.Model
{
    public static class AudioCalculations
    {
        public static int CrossingMidnightCheck = 86400000; // 1000 * 60 * 60 * 24;

        #region Conversions
        /// <summary>
        /// Turns a dB string into a linear factor 10^(dB/20), rounded to six decimals. For example,
        /// "-6" gives 0.501187 and "0" gives 1. Strings with extra text get a second, filtered
        /// parse, and strings with no usable number give 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetGainFc(string aValue)
        {
            try
            {
                double result = 0;
                // The first parse uses the current culture's number format, so the filtered retry
                // below is the only path that maps ',' to '.'.
                if (Double.TryParse(aValue, out result))
                    return Math.Round(Math.Pow(10.0, (result / 20.0)), 6);
                else
                {
                    // Only the exact trimmed, case-sensitive text "INF" maps to 1, which is the
                    // same gain as 0 dB.
                    if (aValue.Trim().Equals("INF"))
                        return 1;
                    // Keeps only digits, minus signs and decimal marks, with ',' written as '.',
                    // so "-6 dB" becomes "-6" and returns 0.501187.
                    string test = aValue.Trim();
                    string asval = string.Empty;
                    for (int i = 0; i < test.Length; i++)
                    {
                        if (Char.IsDigit(test[i]))
                            asval += test[i];
                        else if (test[i] == '-')
                            asval += test[i];
                        else if (test[i] == '.' || test[i] == ',')
                            asval += ".";

                    }
                    // If the filtered text still fails to parse, for example because it is empty
                    // or holds two minus signs, the result is 0.
                    if(Double.TryParse(asval,out result))
                        return Math.Round(Math.Pow(10.0, (result / 20.0)), 6);
                    else
                    {
                        if (asval.Trim().Equals("INF"))
                            return 1;
                        else
                            return 0;
                    }
                }
            }
            catch (Exception)
            {
                // A null argument passes TryParse as false, then throws on Trim and ends here with
                // 0.
                return 0;
            }
        }

        /// <summary>
        /// Same formula as the string overload without any parsing: 20 gives 10 and -20 gives 0.1.
        /// Math.Pow and Math.Round return infinity on overflow rather than throwing, so a huge dB
        /// value returns infinity, not 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetGainFc(double aValue)
        {
            try
            {
                return Math.Round(Math.Pow(10.0, (aValue / 20.0)), 6);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Formats a millisecond count as "hh:mm:ss:fff", with two-digit hours, minutes and seconds
        /// and three-digit milliseconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeMsecFromMillis(double aMillis)
        {
            string result = "00:00:00:000";
            float value;
            bool negativeTime = false;
            // The value is narrowed to float first. The (long) cast below then applies to value
            // before the multiplication, so fractional milliseconds are dropped: 1500.9 becomes
            // 1500.
            value = (float)aMillis;
            if (aMillis < 0)
            {
                negativeTime = true;
                value = Math.Abs(value);
            }
            else
            {
                negativeTime = false;
            }

            TimeSpan test = new TimeSpan((long)value * TimeSpan.TicksPerMillisecond);

            // For negative input the text gets a leading "-", and the hour field is TimeSpan.Hours
            // (0 to 23) with no day carry, so -1500 gives "-00:00:01:500".
            if (negativeTime)
            {
                result = string.Concat(negativeTime ? "-" : string.Empty) + string.Format("{0:0#}", test.Hours) +
                         ":" + string.Format("{0:0#}", test.Minutes) + ":" + string.Format("{0:0#}", test.Seconds) +
                         ":" + string.Format("{0:00#}", test.Milliseconds);
            }
            else
            {
                // Whole days are folded into the hour field, so 90061001 ms (1 day, 1 h, 1 min, 1
                // s, 1 ms) gives "25:01:01:001" instead of wrapping to "01".
                var hours = test.Hours;
                if (test.Days > 0)
                {
                    hours += test.Days * 24;
                }
                result = string.Concat(string.Format("{0:0#}", hours) + ":" + string.Format("{0:0#}", test.Minutes) + ":" +
                         string.Format("{0:0#}", test.Seconds) +
                         ":" + string.Format("{0:00#}", test.Milliseconds));
            }
            return result;
        }

        /// <summary>
        /// Converts samples to milliseconds as count / rate * 1000 and then formats them like
        /// GetTimeMsecFromMillis. For example, 48000 samples at 48000 Hz give "00:00:01:000".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeMsecFromSamples(double aSampleCount, double aSampleRate)
        {
            string result = "00:00:00:000";
            float value;
            bool negativeTime = false;

            // A rate of zero or less treats the sample count itself as milliseconds.
            if (aSampleRate > 0)
                value = ((float)aSampleCount / (float)aSampleRate) * 1000;
            else
                value = ((float)aSampleCount);

            // The sign comes from the sample count, so a negative count is shown with "-" and its
            // magnitude.
            if (aSampleCount < 0)
            {
                negativeTime = true;
                value = Math.Abs(value);
            }
            else
            {
                negativeTime = false;
            }

            TimeSpan test = new TimeSpan((long)value * TimeSpan.TicksPerMillisecond);

            if (negativeTime)
            {
                result = string.Concat(negativeTime ? "-" : string.Empty) + string.Format("{0:0#}", test.Hours) +
                         ":" + string.Format("{0:0#}", test.Minutes) + ":" + string.Format("{0:0#}", test.Seconds) +
                         ":" + string.Format("{0:00#}", test.Milliseconds);
            }
            else
            {
                var hours = test.Hours;
                if (test.Days > 0)
                {
                    hours += test.Days * 24;
                }
                result = string.Concat(string.Format("{0:0#}", hours) + ":" + string.Format("{0:0#}", test.Minutes) + ":" + string.Format("{0:0#}", test.Seconds) +
                         ":" + string.Format("{0:00#}", test.Milliseconds));
            }
            return result;
        }

        /// <summary>
        /// Returns the magnitude in milliseconds: both 48000 and -48000 samples at 48000 Hz return
        /// 1000. A rate of zero or less returns the absolute sample count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetMillisFromSamples(double aSampleCount, double aSampleRate)
        {
            float value;
            bool negativeTime = false;

            if(aSampleRate > 0)
                value = ((float)aSampleCount / (float)aSampleRate) * 1000;
            else
                value = ((float)aSampleCount);

            if (aSampleCount < 0)
            {
                negativeTime = true;
                value = Math.Abs(value);
            }
            else
            {
                negativeTime = false;
            }
            return Convert.ToDouble (value);
        }

        /// <summary>
        /// A rate of zero or less leaves the time at 0 seconds, which formats as an all-zero
        /// timecode for ids 0 to 9.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeInFramesFromSamples(double aTime, double aSampleRate, int aFrameRateID)
        {
            var milliSeconds = 0D;
            if (aSampleRate > 0)
                milliSeconds = (aTime / aSampleRate) * 1000;

            return IntGetTimeInFrames(milliSeconds / 1000, aFrameRateID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeInFramesFromMillis(double aMilliSeconds, int aFrameRateID)
        {
            double a = aMilliSeconds / 1000;

            return IntGetTimeInFrames(a, aFrameRateID);
        }

        /// <summary>
        /// Takes a time in seconds and splits it into hours, minutes, seconds and a frame number
        /// within the second. It returns "hh:mm:ss:ff", or "hh;mm;ss;ff" when the id counts drop
        /// frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string IntGetTimeInFrames(double a, int aFrameRateID)
        {
            string result = "00:00:00:00";
            int fps = 0;
            bool dropFrame = false;
            int h = 0, m = 0, s = 0;
            int s2 = 0, m2 = 0, h2 = 0;

            // Input is capped at 86400 s, so any longer time formats as 24 hours.
            if (a > 86400) // > 24 hour 
                a = 86400; // set to 24 hour

            // Ids 0, 2, 4, 5 and 9 divide the time by 1.001. Ids 5, 7 and 9 set dropFrame. Id -1
            // returns the all-zero string at once.
            switch (aFrameRateID)
            {
                case -1:
                    return result;
                case 0: // 24 drop 
                {
                    fps = 24;
                    dropFrame = false;
                    a = a / 1.001;
                    break;
                }
                case 1:// 24 nondrop 
                {
                    fps = 24;
                    dropFrame = false;
                    break;
                }
                case 2: // 24 sound drop 
                {
                    fps = 25;
                    dropFrame = false;
                    a = a / 1.001;
                    break;
                }
                case 3: // 24 sound nondrop 
                fps = 25;
                    dropFrame = false;
                    break;
                case 4: // 30 drop 
                {
                    fps = 30;
                    a = a / 1.001;
                    dropFrame = false;
                    break;
                }
                case 5: // 30 sound drop 
                {
                    fps = 30;
                    a = a / 1.001;
                    dropFrame = true;
                    break;
                }
                case 6: // 30 nondrop 
                {
                    fps = 30;
                    dropFrame = false;
                    break;
                }
                case 7: // 30 sound nondrop 
                {
                    fps = 30;
                    dropFrame = true;
                    break;
                }
                case 8: // 60 drop 
                {
                    fps = 60;
                    dropFrame = false;
                    break;
                }
                case 9: // 60 sound drop 
                {

                    fps = 60;
                    a = a / 1.001;
                    dropFrame = true;
                    break;
                }
            }
            // After these three steps a holds only the fraction of a second. For example, 3661.5 s
            // at id 1 gives h=1, m=1, s=1 and a=0.5.
            if (a / 3600d >= 1)
            {
                h = (int)Math.Floor(a / 3600d);
                a -= (3600 * h);
            }
            if (a / 60d >= 1)
            {
                m = (int)Math.Floor(a / 60d);
                a -= m * 60d;
            }
            if (a >= 1)
            {
                s = (int)Math.Floor(a);
                a -= s;
            }
            int ns2, add, step;
            // The frame within the second, which may be fractional. Continuing the example, 0.5 *
            // 24 = 12, so the result is "01:01:01:12".
            double _fc = a * fps;
            if (_fc >= fps)
            {
                s2 = (int)(Math.Floor(_fc / fps));
                s += s2 * fps;
                if (s >= 60)
                {
                    m2 = (int)(Math.Floor((double)(s / 60)));
                    s -= m2 * 60;
                }
                m += m2;
                if (m >= 60)
                {
                    h2 = (int)Math.Floor((double)m / 60);
                    m -= h2 * 60;
                }
                h += h2;
            }

            // Drop-frame counting skips two frame numbers per minute, except in every tenth
            // minute. Those frames are added to _fc, and the carries may move the clock into a
            // minute that needs more skipped frames.
            if (dropFrame)
            {
                ns2 = h * 60 + m;
                // Total minutes minus every tenth minute, times two. For example, 10 minutes give
                // (10 - 1) * 2 = 18 frames.
                ns2 = (ns2 - (int)System.Math.Floor(ns2 / 10d)) * 2;

                add = ns2;
                step = add;
                // Each pass adds step frames and carries whole seconds, minutes and hours. It then
                // recounts the frames owed for the new time and repeats with only the difference,
                // stopping once the count no longer grows.
                do
                {
                    _fc += step;
                    if (_fc >= fps)
                    {
                        s2 = (int)(Math.Floor((double)(_fc / fps)));
                        _fc = _fc - s2 * fps;
                    }
                    s += s2;
                    s2 = 0;
                    if (s >= 60)
                    {
                        m2 = (int)(Math.Floor(s / 60d));
                        s -= m2 * 60;
                    }
                    m += m2;
                    m2 = 0;
                    if (m >= 60)
                    {
                        h2 = (int)Math.Floor((double)m / 60);
                        m -= h2 * 60;
                    }
                    h += h2;
                    h2 = 0;

                    ns2 = h * 60 + m;
                    ns2 = (ns2 - (int)System.Math.Floor(ns2 / 10d)) * 2;
                    ns2 = ns2 - add;
                    // Trace for 600 s at id 7: add = 18, so _fc becomes 18 with no carry. The
                    // recount is still 18, ns2 becomes 0 and the loop ends, giving "00;10;00;18".
                    if (ns2 > 0) { add = add + ns2; step = ns2; }
                    
                }
                while (ns2 > 0);
            }

            // A final single carry, in case any step above left 60 seconds or 60 minutes.
            if (s >= 60)
            {
                m++;
                s -= 60;
            }
            if (m >= 60)
            {
                h++;
                m -= 60;
            }
            // The "0#" format rounds the double _fc to a whole number, so 12.4 is shown as "12".
            if (dropFrame)
                result = string.Format("{0:0#}", h) + ";" + string.Format("{0:0#}", m) + ";" + string.Format("{0:0#}", s) +
                         ";" + string.Format("{0:0#}", _fc);
            else
                result = string.Format("{0:0#}", h) + ":" + string.Format("{0:0#}", m) + ":" + string.Format("{0:0#}", s) +
                         ":" + string.Format("{0:0#}", _fc);
            return result;
        }

        /// <summary>
        /// Converts milliseconds to whole frames: fps * ms / 1000, truncated. For example, 1000 ms
        /// at id 1 gives 24 frames. Ids 0, 2, 4, 5 and 9 divide by 1.001.
        /// Unknown ids and zero input give 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetFramesFromMillis(double aTimeInMillis, int aFrameRateID)
        {
            double millis = 0;
            double _fc = 0;
            double secs = 0;
            millis = aTimeInMillis;
            if (millis != 0)
            {
                switch (aFrameRateID)
                {
                    case 0:
                    {
                        _fc = 24 * millis / 1.001;
                        break;
                    }
                    case 1:
                    {
                        _fc = 24 * millis;
                        break;
                    }
                    case 2:
                    {
                        _fc = 25 * millis / 1.001;
                        break;
                    }
                    case 3:
                    {
                        _fc = 25 * millis;
                        break;
                    }
                    case 4:
                    case 5:
                    {
                        _fc = 30 * millis / 1.001;
                        break;
                    }
                    case 6:
                    case 7:
                    {
                        _fc = 30 * millis;
                        break;
                    }
                    case 8:
                    {
                        _fc = 60 * millis;
                        break;
                    }
                    case 9:
                    {
                        _fc = 60 * millis / 1.001;
                        break;
                    }
                    default:
                    {
                        _fc = 0;
                        break;
                    }
                }
            }
            // _fc holds fps times milliseconds, so dividing by 1000 gives frames. For example,
            // 1001 ms at id 0 gives 24 * 1001 / 1.001 = 24000, then 24 frames. Truncation goes
            // toward zero, so -1500 ms at id 1 gives -36.
            secs = _fc / 1000;
            double l = Math.Truncate(secs);
            return Convert.ToInt64(l);
        }

        /// <summary>
        /// Same count as the overload above, but it also returns the fraction of a frame that was
        /// cut off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetFramesFromMillis(double aTimeInMillis, int aFrameRateID, out double aRest)
        {
            double millis = 0;
            double _fc = 0;
            double secs = 0;
            millis = aTimeInMillis;
            if (millis != 0)
            {
                switch (aFrameRateID)
                {
                    case 0:
                        {
                            _fc = 24 * millis / 1.001;
                            break;
                        }
                    case 1:
                        {
                            _fc = 24 * millis;
                            break;
                        }
                    case 2:
                        {
                            _fc = 25 * millis / 1.001;
                            break;
                        }
                    case 3:
                        {
                            _fc = 25 * millis;
                            break;
                        }
                    case 4:
                    case 5:
                        {
                            _fc = 30 * millis / 1.001;
                            break;
                        }
                    case 6:
                    case 7:
                        {
                            _fc = 30 * millis;
                            break;
                        }
                    case 8:
                        {
                            _fc = 60 * millis;
                            break;
                        }
                    case 9:
                        {
                            _fc = 60 * millis / 1.001;
                            break;
                        }
                    default:
                        {
                            _fc = 0;
                            break;
                        }
                }
            }
            secs = _fc / 1000;
            double l = Math.Truncate(secs);
            // The fraction left by truncation, in [0, 1) for positive input and in (-1, 0] for
            // negative input. For example, 1020 ms at id 1 gives 24.48 frames: it returns 24, with
            // about 0.48 in aRest.
            aRest = secs - l;
            return Convert.ToInt64(l);
        }
        
        /// <summary>
        /// Reads a negative value as a 32-bit unsigned number: Int32.MaxValue * 2 + 2 equals 2^32,
        /// so the result is 2^32 + value. For example, -1 gives 4294967295 and Int32.MinValue gives
        /// 2147483648. Non-negative values are returned unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetUsgLong(long aValue)
        {
            double result = 0;
            if(aValue < 0)
                result = Int32.MaxValue+ aValue + Int32.MaxValue + 2;
            else
                result = aValue;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetInternalFadeId(byte aCurveValue)
        {
            int result = 0;
            switch (aCurveValue)
            {
                case 0x00: result = 0; break; // CUT
                case 0x01: result = 33; break; // eInPWR_OutPWR, // 33
                case 0x02: result = 13; break; // eInPwr,          // 13 
                case 0x03: result = 23; break; // eInPWR_OutRX,    // 23 Sharp In & Out
                case 0x04: result = 14; break; // eInRX,           // 14
                case 0x05: result = 24; break; // eInRX_OutPWR     // 24
                case 0x06: result = 16; break; // eInLGX,          // 16
                case 0x07: result = 26; break; // eInLGX_OutPWR    // 26
                // Any curve byte above 0x07 returns -1.
                default: result = -1; break;
            }
            return result;
        }

        /// <summary>
        /// The inverse of GetGainFc: 20 * log10(factor). For example, 10 gives 20 and 0.5 gives
        /// about -6.02.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetGaindB(double aValue)
        {
            double result = aValue;
            // A factor of zero or less would make the logarithm negative infinity or NaN. The
            // clamp makes such input return about -144 dB instead.
            if (aValue <= 0)
            {
                result = 6.30957344480193E-08;
            }
            result = 20.0 * (Math.Log(result) / Math.Log(10));
            return result;
        }

        /// <summary>
        /// Accepts timecode with ':' or ';' separators, or a bare frame count, and returns
        /// milliseconds. In the separated form, the first three fields go through int.Parse, so
        /// fewer than three fields or non-numeric fields throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetTimeMsecFromFrame(string aTime, int aFrameRateId)
        {
            string[] _spl;
            int _h = 0, _m = 0, _s = 0;
            long _f = 0;
            bool dropFrame = false;
            string _fp = aTime.Replace(";", ":");
            double fps = 0;
            if (_fp.IndexOf(":") > -1)
            {
                _spl = _fp.Split(':');
                _h = int.Parse(_spl[0]);
                _m = int.Parse(_spl[1]);
                _s = int.Parse(_spl[2]);
            }
            else
            {
                // Without a separator the whole string is a frame count: "1800" at id 1 gives 1800
                // / 24 = 75 s, or 75000 ms. A string that is not numeric gives 0.
                if (long.TryParse(aTime, out _f))
                {
                    _h = 0;
                    _m = 0;
                    _s = 0;
                }
                else
                {
                    _h = 0;
                    _m = 0;
                    _s = 0;
                    _f = 0;
                }
            }

            switch (aFrameRateId)
            {
                case 0: // 24 drop 
                {
                    fps = 24;
                    dropFrame = false;
                    break;
                }
                case 1: // 24 nondrop 
                {
                    fps = 24;
                    dropFrame = false;
                    break;
                }
                case 2: // 24 sound drop 
                {
                    fps = 25;
                    dropFrame = false;
                    break;
                }
                case 3: // 24 sound nondrop 
                {
                    fps = 25;
                    dropFrame = false;
                    break;
                }
                case 4: // 30 drop
                {
                    fps = 30;
                    dropFrame = false;
                    break;
                }
                case 5: // 30 sound drop 
                {
                    fps = 30;
                    dropFrame = true;
                    break;
                }
                case 6: // 30 nondrop 
                {
                    fps = 30;
                    dropFrame = false;
                    break;
                }
                case 7: // 30 sound nondrop 
                {
                    fps = 30;
                    dropFrame = true;
                    break;
                }
                case 8: // 60 drop 
                {
                    fps = 60;
                    dropFrame = false;
                    break;
                }
                case 9: // 60 drop sound
                {
                    fps = 60;
                    dropFrame = false;
                    break;
                }

            }
            // Seconds plus frames divided by fps, scaled to milliseconds.
            double result = (double)(_h * 3600 + _m * 60 + _s + (_f / fps)) * 1000;
            // Only ids 5 and 7 reach this branch. It subtracts the skipped frames as milliseconds:
            // "00;10;00;00" at id 7 gives 600000 - 18 * 1000 / 30 = 599400.
            if (dropFrame)
            {
                double ns2, efdp;
                ns2 = _h * 60 + _m;
                ns2 = (ns2 - (System.Math.Floor(ns2 / 10))) * 2;

                efdp = (ns2 * 1000) / fps;
                result = result - efdp;
            }
            // Ids 0, 2, 4 and 5 stretch the result by 1.001. For example, "1800" at id 4 gives
            // 60000 * 1.001 = 60060.
            switch (aFrameRateId)
            {
                case 0: // 24 drop 
                case 2:
                case 4: // 30 drop 
                case 5: // 30 sound drop 
                    result *= 1.001;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Parses "hh:mm:ss:mmm", or the same with ',' before the milliseconds, into total
        /// milliseconds. For example, "01:02:03,456" gives 3723456. Any other number of fields
        /// returns 0, a non-numeric field throws FormatException, and a null string throws on
        /// Replace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetMillisFromTime(string aTime)
        {
            long result = 0;
            aTime = aTime.Replace(',', ':');
            string[] arrTime = aTime.Split(':');
            if (arrTime.Length == 4)
            {
                result = Convert.ToInt64(arrTime[0]) * 3600000;
                result = result + Convert.ToInt64(arrTime[1]) * 60000;
                result = result + Convert.ToInt64(arrTime[2]) * 1000;
                result = result + Convert.ToInt64(arrTime[3]);
            }
            return result;
        }
    }
}
