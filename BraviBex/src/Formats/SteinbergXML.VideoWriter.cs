/*
 * Writes the video section of a project as XML, using only the first entry of VideoFileList. That
 * entry becomes one streams element holding a title, a marker block, a video_stream element with
 * path, directory and pixel formats, and a file element with frame data. Each id is the video
 * file's FileId added to a base id from the caller. The file element points back at its
 * video_stream through the shared videoStreamId offset. Errors are reported through Fire_WriteLog
 * and are not thrown.
 */
using System;
using System.Xml;

using BraviBex.Model;

namespace BraviBex.Formats
{ 
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// The three base ids come from the caller and are offset here by the file's FileId, so
        /// each id stays unique per video file as long as the bases do not overlap.
        /// </summary>
        private void WriteVideoBase(XmlWriter writer, long streamId, long fileId, long videoStreamId)
        {
            try
            {
                // With an empty list nothing is written at all, not even an empty streams element.
                if (VideoFileList.Count > 0)
                {
                    // The bound of 1 means only index 0 is processed, so any further entries in
                    // VideoFileList never reach the output.
                    for (int index = 0; index < 1; index++)
                    {
                        VideoFile tVideoFile = VideoFileList[index];

                        // This streams element stays open until the final WriteEndElement inside
                        // the loop, so video_stream and file are written as its children.
                        writer.WriteStartElement("streams");
                        writer.WriteAttributeString("type", "ham");
                        // Example: streamId 100 and FileId 5 give the id "105".
                        writer.WriteAttributeString("id", Convert.ToString(streamId + tVideoFile.FileId));
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "title");
                        // Writing the value through WriteString lets the XmlWriter escape
                        // characters such as & or < in the file name.
                        writer.WriteStartAttribute("value");
                        writer.WriteString(tVideoFile.FileBaseName);
                        writer.WriteEndAttribute();
                        writer.WriteEndElement();

                        // Both markers carry zero in and out times regardless of the video file.
                        writer.WriteStartElement("binary");
                        writer.WriteAttributeString("name", "Marker");
                        writer.WriteStartElement("marker");
                        writer.WriteAttributeString("intime", "00:00:00:00");
                        writer.WriteAttributeString("outtime", "00:00:00:00");
                        writer.WriteEndElement();
                        writer.WriteStartElement("marker");
                        writer.WriteAttributeString("intime", "00:00:00:00");
                        writer.WriteAttributeString("outtime", "00:00:00:00");
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        // The video_stream id uses the videoStreamId base, so it can be matched by
                        // the stream reference written later in the file element.
                        writer.WriteStartElement("video_stream");
                        writer.WriteAttributeString("type", "video");
                        writer.WriteAttributeString("format", "hd");
                        writer.WriteAttributeString("id", Convert.ToString(videoStreamId + tVideoFile.FileId));

                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "path");
                        writer.WriteStartAttribute("value");
                        writer.WriteString(tVideoFile.FileName);
                        writer.WriteEndAttribute();
                        writer.WriteEndElement();

                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "directory");
                        writer.WriteStartAttribute("value");
                        writer.WriteString(tVideoFile.FileDirectory);
                        writer.WriteEndAttribute();
                        writer.WriteEndElement();

                        // This attribute element holds the pixel format entries as child elements
                        // rather than a value, and is closed by the first of the two end calls
                        // after the branch.
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "pixelformats");
                        // A TypeId of 23 selects four 16:9 entries, and every other value selects
                        // four 4:3 entries with different sizes.
                        if (tVideoFile.TypeId == 23)
                        {
                            writer.WriteStartElement("interlaced");
                            writer.WriteAttributeString("videosize", "720x480");
                            writer.WriteAttributeString("aspectratio", "16:9");
                            writer.WriteEndElement();

                            writer.WriteStartElement("progressive");
                            writer.WriteAttributeString("videosize", "1280x720");
                            writer.WriteAttributeString("aspectratio", "16:9");
                            writer.WriteEndElement();

                            writer.WriteStartElement("interlaced");
                            writer.WriteAttributeString("videosize", "1920x1080");
                            writer.WriteAttributeString("aspectratio", "16:9");
                            writer.WriteEndElement();

                            writer.WriteStartElement("progressive");
                            writer.WriteAttributeString("videosize", "1920x1080");
                            writer.WriteAttributeString("aspectratio", "16:9");
                            writer.WriteEndElement();
                        }
                        else
                        {
                            writer.WriteStartElement("interlaced");
                            writer.WriteAttributeString("videosize", "720x480");
                            writer.WriteAttributeString("aspectratio", "4:3");
                            writer.WriteEndElement();

                            writer.WriteStartElement("progressive");
                            writer.WriteAttributeString("videosize", "720x480");
                            writer.WriteAttributeString("aspectratio", "4:3");
                            writer.WriteEndElement();

                            writer.WriteStartElement("interlaced");
                            writer.WriteAttributeString("videosize", "1280x720");
                            writer.WriteAttributeString("aspectratio", "4:3");
                            writer.WriteEndElement();

                            writer.WriteStartElement("progressive");
                            writer.WriteAttributeString("videosize", "1920x1080");
                            writer.WriteAttributeString("aspectratio", "4:3");
                            writer.WriteEndElement();
                        }
                        // Closes pixelformats. The next call closes video_stream, so these two
                        // must stay in this order for the nesting to match.
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("type", "video");
                        writer.WriteAttributeString("format", "hd");
                        // Example: fileId 200 and FileId 5 give the id "205".
                        writer.WriteAttributeString("id", Convert.ToString(fileId + tVideoFile.FileId));

                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "stream");
                        // This repeats the id given to video_stream above, which ties the file
                        // element to that stream.
                        writer.WriteAttributeString("hd", Convert.ToString(videoStreamId + tVideoFile.FileId));
                        writer.WriteEndElement();

                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "frame_count");
                        writer.WriteAttributeString("value", Convert.ToString(tVideoFile.FrameCount));
                        writer.WriteEndElement();

                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "frame_rate");
                        // The frame rate is written under a "num" attribute, not under "value" as
                        // frame_count is.
                        writer.WriteAttributeString("num", Convert.ToString(tVideoFile.FrameRate));
                        writer.WriteEndElement();

                        // The four attribute elements that follow, including first_tc and last_tc,
                        // nest inside fields_per_frame until the end call below them.
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "fields_per_frame");
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "num");
                        writer.WriteAttributeString("value", "2");
                        writer.WriteEndElement();
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "den");
                        writer.WriteAttributeString("value", "1");
                        writer.WriteEndElement();
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "first_tc");
                        writer.WriteAttributeString("value", "00:00:00:00");
                        writer.WriteEndElement();
                        writer.WriteStartElement("attribute");
                        writer.WriteAttributeString("name", "last_tc");
                        writer.WriteAttributeString("value", "00:00:00:00");
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        // Closes the file element. The call after it closes the streams element
                        // opened at the start of the loop.
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }
                }
            }
            catch (Exception e) 
            {
                // The exception is logged in two entries, a fixed message and then its own text,
                // and is not rethrown, so the caller carries on as after a normal return.
                Fire_WriteLog(this, "An exception occurred while writing the stream list.", true);
                Fire_WriteLog(this, e.Message, true);
            }
        }
    }
}
