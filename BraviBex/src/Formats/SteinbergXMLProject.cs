/*
 * Writes two fixed fragments of XML for the SteinbergXML project through a caller-supplied
 * XmlWriter: a nested project-information subtree, and a command-data element whose text is chosen
 * by a type code. Element names, attribute names and most attribute values are fetched from
 * StringTable.Strings.Lookup by numeric key, so the layout is fixed in code while the text lives
 * in the table. Only SessionStart, MapFrameRateCode(), SampleRate and BitRate bring project state
 * into the output. Neither method starts or ends the document, so the caller must position the
 * writer where an element may be written and finish the document afterwards. Both methods catch
 * any exception, log a table message and the exception text through Fire_WriteLog, and return
 * normally.
 */
using System;
using System.Xml;
using System.Runtime.CompilerServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    /// <summary>
    /// Represents a Steinberg XML project file
    /// </summary>
    public partial class SteinbergXML : Project
    {

        #region Private methods

        /// <summary>
        /// NoInlining stops the JIT from inlining this method, so it stays a separate frame. The
        /// method writes one self-contained element subtree. Its start and end calls are strictly
        /// paired, so when it returns without error the writer is back at the caller's depth.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteProjectInfo(XmlWriter aXmlWriter)
        {

            // All writes share one try block. A failure midway skips the remaining elements and
            // leaves every element already opened unclosed when control reaches the catch.
            try
            {
                // Opens the outer element. It gets three attributes and then eleven children:
                // three nested groups followed by eight flat leaf elements. The last
                // WriteEndElement in the try block closes it.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186418));
                // Attributes must be written right after WriteStartElement and before any child
                // element, because XmlWriter throws if an attribute is written once element
                // content has started.
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186428), StringTable.Strings.Lookup(186442));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186472), StringTable.Strings.Lookup(186480));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186502), StringTable.Strings.Lookup(186514));
                // This is the first of three groups with the same shape: one attribute, a leaf
                // child, then a child that has one attribute and two leaf elements of its own.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186528));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186544), StringTable.Strings.Lookup(186556));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186570));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186584), StringTable.Strings.Lookup(186596));
                // SessionStart is divided by 1000L before formatting, so a SessionStart of 90000
                // is written as 90. If SessionStart is an integral type, the division is done in
                // that type and the remainder is dropped, so 90500 also gives 90.
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186608), HelperMethods.ConvertDoubleToString(this.SessionStart / 1000L));
                // Closes the leaf that holds the session value. The next sibling, still inside the
                // first group, is the child that holds two leaves.
                aXmlWriter.WriteEndElement();
                // This is the second child of the first group. It carries one attribute, then two
                // leaf elements with two attributes each.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186622));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186638), StringTable.Strings.Lookup(186650));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186666));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186676), StringTable.Strings.Lookup(186688));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186700), StringTable.Strings.Lookup(186714));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186720));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186734), StringTable.Strings.Lookup(186746));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186762), StringTable.Strings.Lookup(186776));
                aXmlWriter.WriteEndElement();
                // Closes that two-leaf child. The next line closes the first group, which returns
                // the writer to the outer element's depth so the second group becomes a sibling.
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteEndElement();
                // The second group has the same shape as the first: one attribute, a leaf, then a
                // child with two leaves. All of its values come from the table.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186782));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186798), StringTable.Strings.Lookup(186810));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186826));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186840), StringTable.Strings.Lookup(186852));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186864), StringTable.Strings.Lookup(186878));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186890));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186906), StringTable.Strings.Lookup(186918));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186934));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186944), StringTable.Strings.Lookup(186956));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(186968), StringTable.Strings.Lookup(186982));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(186988));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187002), StringTable.Strings.Lookup(187014));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187030), StringTable.Strings.Lookup(187044));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteEndElement();
                // The third group repeats the shape once more. Its structure is independent of
                // project state, so it is identical in every output.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187050));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187066), StringTable.Strings.Lookup(187078));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187108));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187122), StringTable.Strings.Lookup(187134));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187146), StringTable.Strings.Lookup(187160));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187166));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187182), StringTable.Strings.Lookup(187194));
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187210));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187220), StringTable.Strings.Lookup(187232));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187244), StringTable.Strings.Lookup(187258));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187264));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187278), StringTable.Strings.Lookup(187290));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187306), StringTable.Strings.Lookup(187320));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteEndElement();
                // From here the outer element receives eight flat leaves. Each one has exactly two
                // attributes and is opened and closed in place with no nesting.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187326));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187336), StringTable.Strings.Lookup(187348));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187370), StringTable.Strings.Lookup(187384));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187390));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187400), StringTable.Strings.Lookup(187412));
                // The code returned by MapFrameRateCode() is written as text through
                // System.Convert.ToString. No format provider is passed, so the current culture's
                // formatting applies.
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187434), System.Convert.ToString(this.MapFrameRateCode()));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187448));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187458), StringTable.Strings.Lookup(187470));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187490), StringTable.Strings.Lookup(187504));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187510));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187524), StringTable.Strings.Lookup(187536));
                // SampleRate is written the same way, and BitRate is handled likewise further
                // down. The attribute holds whatever string Convert.ToString produces for the
                // value, with no unit or scaling applied.
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187560), System.Convert.ToString(this.SampleRate));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187574));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187588), StringTable.Strings.Lookup(187600));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187624), StringTable.Strings.Lookup(187638));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187644));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187654), StringTable.Strings.Lookup(187666));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187690), System.Convert.ToString(this.BitRate));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187704));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187714), StringTable.Strings.Lookup(187726));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187742), StringTable.Strings.Lookup(187756));
                aXmlWriter.WriteEndElement();
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187762));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187772), StringTable.Strings.Lookup(187784));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187808), StringTable.Strings.Lookup(187822));
                aXmlWriter.WriteEndElement();
                // Closes the outer element opened at the top of the try block. Any unbalanced
                // change to the start and end pairs above would move every later element under the
                // wrong parent.
                aXmlWriter.WriteEndElement();
            }

            catch (Exception ex)
            {
                // Logs a fixed table message, then the exception's own message, both with the flag
                // set to true. The exception is not rethrown, so the caller carries on as if the
                // write had completed.
                this.Fire_WriteLog(this, StringTable.Strings.Lookup(187828), true);
                this.Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// NoInlining again keeps this as a distinct frame. The method writes one element with a
        /// single attribute and, depending on aType, a block of text content. aType 1 and aType 2
        /// select different fixed sequences; any other value produces the element with its
        /// attribute and no text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCommandData(XmlWriter aXmlWriter, byte aType)
        {

            // Everything from the start tag to the end tag is in one try block. A failure in any
            // WriteString therefore also skips the closing WriteEndElement.
            try
            {
                // The start tag and its attribute are written before aType is checked, so they
                // appear for every aType value.
                aXmlWriter.WriteStartElement(StringTable.Strings.Lookup(187898));
                aXmlWriter.WriteAttributeString(StringTable.Strings.Lookup(187908), StringTable.Strings.Lookup(187920));
                // Type 1 writes 45 consecutive table strings as text. XmlWriter.WriteString
                // escapes characters such as &, < and >, and successive calls join into one text
                // node with nothing inserted between the pieces.
                if (aType == 1)
                {
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(187948));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(187954));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188086));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188218));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188350));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188482));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188614));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188746));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(188878));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189010));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189142));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189274));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189406));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189538));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189670));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189802));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(189934));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190066));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190198));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190330));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190462));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190594));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190726));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190858));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(190990));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191122));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191254));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191386));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191518));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191650));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191782));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(191914));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192046));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192178));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192310));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192442));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192574));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192706));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192838));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(192970));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193102));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193234));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193366));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193498));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193630));
                }

                else if (aType == 2)
                {
                    // Type 2 writes 44 table strings in the same way. The two branches use
                    // disjoint ranges of table keys, so editing one sequence does not affect the
                    // other.
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193662));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193794));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(193926));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194058));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194190));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194322));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194454));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194586));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194718));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194850));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(194982));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195114));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195246));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195378));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195510));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195642));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195774));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(195906));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196038));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196170));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196302));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196434));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196566));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196698));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196830));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(196962));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197094));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197226));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197358));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197490));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197622));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197754));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(197886));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198018));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198150));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198282));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198414));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198546));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198678));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198810));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(198942));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(199074));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(199206));
                    aXmlWriter.WriteString(StringTable.Strings.Lookup(199338));
                }

                // When no write fails, this runs for every aType and closes the element opened
                // before the branch, which returns the writer to the caller's depth.
                aXmlWriter.WriteEndElement();
            }

            catch (Exception ex)
            {
                // Reporting follows the same pattern as in the project-information writer: a fixed
                // table message, then the exception text, and no rethrow. The caller cannot tell
                // from the return that the element was cut short.
                this.Fire_WriteLog(this, StringTable.Strings.Lookup(199402), true);
                this.Fire_WriteLog(this, ex.Message, true);
            }

        }

        #endregion Private methods
    }
}
