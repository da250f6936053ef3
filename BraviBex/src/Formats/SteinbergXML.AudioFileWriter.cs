/*
 * Writes the project's audio file list as XML, one nested element tree per entry of AudioFileList,
 * in list order. Each tree has the same fixed shape: a name element, a constant element, a file
 * record with type-dependent children, and a second record that holds a nested event with
 * sample-format data plus a further group. Element and attribute names and most constant values
 * come from StringTable.Strings.Lookup. Numeric ids are formed by adding one of the caller's five
 * offsets to the file's FileId, so records of different kinds point at one another by number. Any
 * exception is caught and reported through Fire_WriteLog rather than thrown.
 */
using System;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : BraviBex.Model.Project
    {

        /// <summary>
        /// Appends sibling elements at the writer's current position, one per file, and closes
        /// every element it opens when no exception occurs. Each of the five offsets is added to
        /// FileId to form one kind of id. For example, with pathIdOffset 1000, fileIdOffset 2000
        /// and FileId 7, the ids are 1007 and 2007. Ids from different offsets can collide if the
        /// offsets are closer together than the span of FileId values. NoInlining stops the JIT
        /// from inlining this method into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteAudioFileEntries(XmlWriter writer, long pathIdOffset, long clipIdOffset, long fileIdOffset, long eventIdOffset, long dataIdOffset)
        {
            // A single try covers the whole loop, so an exception on any file ends the loop at
            // that file and no later files are written.
            try
            {
                // An empty list writes nothing; otherwise files are emitted strictly in list
                // order.
                for (int index = 0; index < base.AudioFileList.Count; index++)
                {
                    AudioFile audioFile = base.AudioFileList[index];
                    // Outer element for this file. It stays open until the last WriteEndElement of
                    // the loop body and ends up holding four children: the name element, a
                    // constant element, the fileIdOffset record and the clipIdOffset record.
                    writer.WriteStartElement(StringTable.Strings.Lookup(183720));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183730), StringTable.Strings.Lookup(183744));
                    // Id of the outer element is pathIdOffset + FileId.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183768), System.Convert.ToString(pathIdOffset + audioFile.FileId));
                    writer.WriteStartElement(StringTable.Strings.Lookup(183776));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183792), StringTable.Strings.Lookup(183804));
                    // FileBaseName goes out through WriteStartAttribute, WriteString and
                    // WriteEndAttribute, so the writer escapes characters such as & or < in the
                    // text; FileName and FileDirectory below use the same pattern.
                    writer.WriteStartAttribute(StringTable.Strings.Lookup(183816));
                    writer.WriteString(audioFile.FileBaseName);
                    writer.WriteEndAttribute();
                    writer.WriteEndElement();
                    // Holds two constant child elements and no per-file data; it is closed before
                    // the next sibling starts.
                    writer.WriteStartElement(StringTable.Strings.Lookup(183830));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183846), StringTable.Strings.Lookup(183858));
                    writer.WriteStartElement(StringTable.Strings.Lookup(183874));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183884), StringTable.Strings.Lookup(183896));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183908), StringTable.Strings.Lookup(183922));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(183930));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183944), StringTable.Strings.Lookup(183956));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183972), StringTable.Strings.Lookup(183986));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // File record with id fileIdOffset + FileId. Later children of the
                    // clipIdOffset record write this same sum to refer back to it, so every place
                    // computing it must use the same offset.
                    writer.WriteStartElement(StringTable.Strings.Lookup(184036));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184046), StringTable.Strings.Lookup(184060));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184076), System.Convert.ToString(fileIdOffset + audioFile.FileId));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184084), StringTable.Strings.Lookup(184096));
                    writer.WriteStartElement(StringTable.Strings.Lookup(184108));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184124), StringTable.Strings.Lookup(184136));
                    writer.WriteStartAttribute(StringTable.Strings.Lookup(184148));
                    writer.WriteString(audioFile.FileName);
                    writer.WriteEndAttribute();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(184162));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184178), StringTable.Strings.Lookup(184190));
                    writer.WriteStartAttribute(StringTable.Strings.Lookup(184202));
                    writer.WriteString(audioFile.FileDirectory);
                    writer.WriteEndAttribute();
                    writer.WriteEndElement();
                    // Opened here and closed only after the TypeId branches, so whatever those
                    // branches write becomes its children.
                    writer.WriteStartElement(StringTable.Strings.Lookup(184216));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(184232), StringTable.Strings.Lookup(184244));
                    // TypeId 1 and 2 share three constant children and differ only in the value of
                    // the fourth; TypeId 4 and TypeId 5 each write their own set of four constant
                    // children. Any other TypeId leaves this element holding only its own
                    // attribute.
                    if ((audioFile.TypeId == 1) || (audioFile.TypeId == 2))
                    {
                        writer.WriteStartElement(StringTable.Strings.Lookup(184264));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184274), StringTable.Strings.Lookup(184286));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184304), StringTable.Strings.Lookup(184318));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184342));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184358), StringTable.Strings.Lookup(184370));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184388), StringTable.Strings.Lookup(184402));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184412));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184428), StringTable.Strings.Lookup(184440));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184460), StringTable.Strings.Lookup(184474));
                        writer.WriteEndElement();
                        // Starts empty but is always replaced, because this block is entered only
                        // for TypeId 1 or 2.
                        string text = string.Empty;
                        if (audioFile.TypeId == 1)
                            text = StringTable.Strings.Lookup(184484);
                        else if (audioFile.TypeId == 2)
                            text = StringTable.Strings.Lookup(184506);
                        writer.WriteStartElement(StringTable.Strings.Lookup(184548));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184564), StringTable.Strings.Lookup(184576));
                        // Value chosen just above: one lookup for TypeId 1, a different lookup key
                        // for TypeId 2.
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184588), text);
                        writer.WriteEndElement();
                    }
                    else if (audioFile.TypeId == 4)
                    {
                        writer.WriteStartElement(StringTable.Strings.Lookup(184602));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184612), StringTable.Strings.Lookup(184624));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184642), StringTable.Strings.Lookup(184656));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184680));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184696), StringTable.Strings.Lookup(184708));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184726), StringTable.Strings.Lookup(184740));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184750));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184766), StringTable.Strings.Lookup(184778));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184798), StringTable.Strings.Lookup(184812));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184824));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184840), StringTable.Strings.Lookup(184852));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184864), StringTable.Strings.Lookup(184878));
                        writer.WriteEndElement();
                    }
                    else if (audioFile.TypeId == 5)
                    {
                        writer.WriteStartElement(StringTable.Strings.Lookup(184900));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184910), StringTable.Strings.Lookup(184922));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184940), StringTable.Strings.Lookup(184954));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(184978));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(184994), StringTable.Strings.Lookup(185006));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(185024), StringTable.Strings.Lookup(185038));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(185048));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(185064), StringTable.Strings.Lookup(185076));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(185096), StringTable.Strings.Lookup(185110));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringTable.Strings.Lookup(185122));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(185138), StringTable.Strings.Lookup(185150));
                        writer.WriteAttributeString(StringTable.Strings.Lookup(185162), StringTable.Strings.Lookup(185176));
                        writer.WriteEndElement();
                    }
                    // Closes the TypeId-dependent element first and then the file record; dropping
                    // either call would nest every following element one level too deep.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Last child of the outer element, with id clipIdOffset + FileId. It holds a
                    // reference to the file record, then a grouping element around the event, then
                    // a second group.
                    writer.WriteStartElement(StringTable.Strings.Lookup(185198));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185208), StringTable.Strings.Lookup(185222));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185250), System.Convert.ToString(clipIdOffset + audioFile.FileId));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185258), StringTable.Strings.Lookup(185270));
                    writer.WriteStartElement(StringTable.Strings.Lookup(185288));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185298), StringTable.Strings.Lookup(185310));
                    // Points at the file record by writing the same fileIdOffset + FileId number
                    // that record used as its id.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185324), System.Convert.ToString(fileIdOffset + audioFile.FileId));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185332));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185344), StringTable.Strings.Lookup(185356));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185380), StringTable.Strings.Lookup(185392));
                    // Event element with id eventIdOffset + FileId. It carries the file reference,
                    // the sample count and the format fields derived below, and the second group
                    // near the end of this entry repeats this id.
                    writer.WriteStartElement(StringTable.Strings.Lookup(185402));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185412), StringTable.Strings.Lookup(185426));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185448), System.Convert.ToString(eventIdOffset + audioFile.FileId));
                    writer.WriteStartElement(StringTable.Strings.Lookup(185456));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185466), StringTable.Strings.Lookup(185478));
                    // Again refers to the file record through its fileIdOffset id.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185492), System.Convert.ToString(fileIdOffset + audioFile.FileId));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185500));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185510), StringTable.Strings.Lookup(185522));
                    // SampleCount is written unchanged; the same value appears again in the second
                    // group.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185546), System.Convert.ToString(audioFile.SampleCount));
                    writer.WriteEndElement();
                    // frameSize ends up as bytes per sample frame over all channels, taken from
                    // BitRate in the switch below together with a matching format name.
                    int frameSize = 0;
                    string formatName = string.Empty;
                    // Bytes per channel follow BitRate: 16 bits gives 2, 20 and 24 bits give 3,
                    // and 32 bits gives 4. A stereo 24-bit file gets frameSize 3 * 2 = 6, and a
                    // mono 16-bit file gets 2.
                    switch (audioFile.BitRate)
                    {
                        case 16:
                            {
                                formatName = StringTable.Strings.Lookup(185560);
                                frameSize = 2 * audioFile.Channels;
                                break;
                            }
                        // 20-bit audio is counted in 3 bytes like 24-bit and shares its format
                        // name.
                        case 20:
                        case 24:
                            {
                                frameSize = 3 * audioFile.Channels;
                                formatName = StringTable.Strings.Lookup(185568);
                                break;
                            }
                        case 32:
                            {
                                frameSize = 4 * audioFile.Channels;
                                formatName = StringTable.Strings.Lookup(185576);
                                break;
                            }
                        // Any other BitRate, such as 0 or 8, falls back to 2 bytes per channel but
                        // uses its own lookup key for the format name rather than the 16-bit one.
                        // A Channels value of 0 gives frameSize 0 in every case.
                        default:
                            {
                                frameSize = 2 * audioFile.Channels;
                                formatName = StringTable.Strings.Lookup(185584);
                                break;
                            }
                    }
                    // Format name, frameSize, Channels and SampleRate are each written as a
                    // separate element, in that order.
                    writer.WriteStartElement(StringTable.Strings.Lookup(185592));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185602), StringTable.Strings.Lookup(185614));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185640), formatName);
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185654));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185664), StringTable.Strings.Lookup(185676));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185700), System.Convert.ToString(frameSize));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185714));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185724), StringTable.Strings.Lookup(185736));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185756), System.Convert.ToString(audioFile.Channels));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185784), StringTable.Strings.Lookup(185796));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185808), System.Convert.ToString(audioFile.SampleRate));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185822));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185832), StringTable.Strings.Lookup(185844));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185860), StringTable.Strings.Lookup(185874));
                    writer.WriteEndElement();
                    // Only ByteOrder 1 passes through as 1; every other value, for example 0 or 2,
                    // is written as 0.
                    byte byteOrder = 0;
                    if (audioFile.ByteOrder == 1)
                        byteOrder = 1;
                    writer.WriteStartElement(StringTable.Strings.Lookup(185888));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185898), StringTable.Strings.Lookup(185910));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185932), System.Convert.ToString(byteOrder));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(185946));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185956), StringTable.Strings.Lookup(185968));
                    // DataStart is written as is, with no adjustment.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(185992), System.Convert.ToString(audioFile.DataStart));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(186006));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186016), StringTable.Strings.Lookup(186028));
                    // Data reference id is dataIdOffset + FileId.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186054), System.Convert.ToString(dataIdOffset + audioFile.FileId));
                    writer.WriteEndElement();
                    // Closes the event element and then the grouping element that encloses it.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second group inside the clipIdOffset record. Its inner element has no
                    // attributes and wraps four entries.
                    writer.WriteStartElement(StringTable.Strings.Lookup(186062));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186074), StringTable.Strings.Lookup(186086));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186106), StringTable.Strings.Lookup(186118));
                    writer.WriteStartElement(StringTable.Strings.Lookup(186130));
                    writer.WriteStartElement(StringTable.Strings.Lookup(186142));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186152), StringTable.Strings.Lookup(186164));
                    // Repeats eventIdOffset + FileId, which ties this group to the event element
                    // written above.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186180), System.Convert.ToString(eventIdOffset + audioFile.FileId));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(186188));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186198), StringTable.Strings.Lookup(186210));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186226), StringTable.Strings.Lookup(186240));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(186246));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186256), StringTable.Strings.Lookup(186268));
                    // Same SampleCount value that was written inside the event element.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186284), System.Convert.ToString(audioFile.SampleCount));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(186298));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186308), StringTable.Strings.Lookup(186320));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(186334), StringTable.Strings.Lookup(186348));
                    writer.WriteEndElement();
                    // Closes, in order, the attribute-less inner element, its group, the
                    // clipIdOffset record and finally the outer per-file element, leaving the
                    // writer back at the depth it had before this file.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            catch (System.Exception ex)
            {
                // On an exception, a fixed log message and then the exception's own message are
                // passed to Fire_WriteLog with true. The method then returns normally, so callers
                // see no exception, and any elements already opened for the failing file are not
                // closed here.
                Fire_WriteLog(this, StringTable.Strings.Lookup(186354), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

    }
}
