using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;

namespace BraviBex.Model
{
    public static class HelperMethods
    {
        /// <summary>
        /// Returns a new 8-byte array holding the first eight input bytes in reverse order, so
        /// 01..08 becomes 08..01. An input shorter than eight bytes throws
        /// IndexOutOfRangeException, and bytes past the eighth are ignored.
        /// </summary>
        public static byte[] ReverseByteOrder(byte[] aBytes)
        {
            byte[] results = new byte[8];

            results[7] = aBytes[0];
            results[6] = aBytes[1];
            results[5] = aBytes[2];
            results[4] = aBytes[3];
            results[3] = aBytes[4];
            results[2] = aBytes[5];
            results[1] = aBytes[6];
            results[0] = aBytes[7];

            return results;
        }

        public static double ConvertStringToDouble(string aString)
        {
            double result;
            string decimalseparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (aString != string.Empty)
            {
                // Replaces whichever mark the culture does not use with the one it does, so "1.5"
                // parses as 1.5 in a comma culture (as "1,5") and in a dot culture. An empty
                // string gives 0 instead of a FormatException.
                if (decimalseparator == ",")
                    aString = aString.Replace('.', ',');
                else
                    aString = aString.Replace(',', '.');

                result = Convert.ToDouble(aString);
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public static string ConvertDoubleToString(double aValue)
        {
            // F10 always shows ten decimals and no group separators in the current culture, so 1234.5
            // becomes "1234.5000000000" in an English culture.
            string result = aValue.ToString("F10");
            string decimalseparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Only a comma decimal mark is turned into a dot; there are no group separators to
            // change with it.
            if (decimalseparator == ",")
                result = result.Replace(',', '.');

            return result;
        }

        public static long ConvertStringToLong(string aString)
        {
            long result;
            // Null and empty text both map to 0. Any other text goes to Convert.ToInt64, which
            // throws on non-numeric text or on values outside the long range.
            if (aString != null && aString != string.Empty)
            {
                result = Convert.ToInt64(aString);
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public static string ConvertURLtoPath(string anURL)
        {
            string newPath = string.Empty;
            string tag = @"file://";
            string hostname = @"localhost/";
            if (anURL != null && anURL != string.Empty)
            {
                // trim the host name
                int index = anURL.ToLower().IndexOf(tag);
                if (index > -1)
                {
                    int start = index + tag.Length;
                    if (string.Compare(anURL, start, hostname, 0, hostname.Length, StringComparison.OrdinalIgnoreCase) == 0)
                        start += hostname.Length;
                    newPath = anURL.Remove(0, start);
                }
                else
                {
                    //is not a url
                }

                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    // On non-Unix platforms the leading character is dropped and slashes become
                    // the directory separator, so "/C:/a/b.wav" becomes "C:\a\b.wav". On Unix the
                    // path keeps its leading slash.
                    if (newPath.Length >= 1)
                        newPath = newPath.Remove(0, 1);
                    newPath = newPath.Replace(@"/", Path.DirectorySeparatorChar.ToString());
                }
                else
                {
                    //Linux
                }


            }
            return newPath;
        }

        public static string FindFile(AudioFile anAudioFile, string aProjectDir)
        {
            return String.Empty;
        }

        /// <summary>
        /// Searches a folder tree for a specific set of files
        /// </summary>
        /// <param name="aFileList">List of files to find in folder</param>
        /// <param name="aStartFolder">Start of search</param>
        /// <returns>NameValueCollection with file list and full paths</returns>
        public static NameValueCollection FindFilesInFolder(List<string> aFileList, string aStartFolder)
        {
            // Keys are the requested patterns. NameValueCollection.Add appends, so a pattern
            // matched in several folders keeps every full path under one key.
            NameValueCollection result = new NameValueCollection();
            Stack<string> stackPath = new Stack<string>();
            stackPath.Push(aStartFolder);

            // Walks the tree depth-first with an explicit stack instead of recursion, and the
            // start folder itself is searched too.
            while (stackPath.Count > 0)
            {
                string currentPath = stackPath.Pop();
                try
                {
                    foreach (string file in aFileList)
                    {
                        string[] files = Directory.GetFiles(currentPath, file);
                        foreach (string foundFile in files)
                        {
                            result.Add(file, foundFile);
                        }
                    }

                    string[] folders = Directory.GetDirectories(currentPath);
                    foreach (string folder in folders)
                    {
                        stackPath.Push(folder);
                    }
                }
                catch (Exception ex)
                {
                    // If a folder cannot be read, the error goes to the console and the walk
                    // continues with the folders still on the stack. Subfolders of the failing
                    // folder are not visited if the failure happens before they are pushed.
                    Console.WriteLine(ex);
                }
            }
            return result;
        }


        /// <summary>
        /// Tries to get the target format from a frame setting file.
        /// </summary>
        /// <returns>-1 on failure</returns>
        public static int GetTargetFormatIndexFromSettingsFile(string aFileName)
        {
            System.IO.Stream stream = null;
            try
            {
                stream = System.IO.File.OpenRead(aFileName);
                XmlReaderSettings settings = new XmlReaderSettings();
                // Ignoring DTDs and setting no resolver means no external resource is loaded while
                // the settings file is parsed.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XPathDocument doc = new XPathDocument(XmlReader.Create(stream, settings));
                XPathNavigator nav = doc.CreateNavigator();
                XPathExpression exp;

                exp = XPathExpression.Compile(@"UserSettings/TargetFormatIndex");
                XPathNodeIterator nodeItter = nav.Select(exp);

                string tfi;
                // Only the first matching node is parsed and returned. No match, a missing file,
                // malformed XML or non-integer text all give -1.
                while (nodeItter.MoveNext())
                {
                    tfi = nodeItter.Current.Value;
                    int result = int.Parse(tfi);
                    return result;
                }
                return -1;
            }
            catch (System.Exception)
            {
                return -1;
            }
            finally
            {
                // Closing in finally releases the file on every return path, including the returns
                // inside try.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public static string RemoveFormatExtension(string aFileName)
        {
            int index = -1;
            string result = aFileName;
            // Matching is case-insensitive, and at most one of the listed extensions is removed,
            // so "Take1.WAV" becomes "Take1" while "song.flac" is returned unchanged.
            if (aFileName.ToLower().EndsWith(@".aiff"))
            {
                index = aFileName.ToLower().LastIndexOf(@".aiff");
            }
            else if (aFileName.ToLower().EndsWith(@".aif"))
            {
                index = aFileName.ToLower().LastIndexOf(@".aif");
            }
            else if (aFileName.ToLower().EndsWith(@".wav"))
            {
                index = aFileName.ToLower().LastIndexOf(@".wav");
            }
            else if (aFileName.ToLower().EndsWith(@".mp3"))
            {
                index = aFileName.ToLower().LastIndexOf(@".mp3");
            }
            else if (aFileName.ToLower().EndsWith(@".mp4"))
            {
                index = aFileName.ToLower().LastIndexOf(@".mp4");
            }
            else if (aFileName.ToLower().EndsWith(@".m4a"))
            {
                index = aFileName.ToLower().LastIndexOf(@".m4a");
            }
            if (index > -1)
                result = aFileName.Remove(index);
            return result;
        }
    }

}
