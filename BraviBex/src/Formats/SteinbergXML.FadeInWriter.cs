/*
 * Writes one nested XML block through an XmlWriter that lists points placed at fixed fractions of
 * a caller-given length, with the set of fractions chosen by an integer curve type. Every element
 * name, attribute name and fixed attribute value is fetched from StringTable.Strings.Lookup by an
 * integer key, so the literal text is kept in that table. The single method opens an outer
 * element, then a container holding a fixed header group, one group per fraction and a closing
 * point near the full length, and then adds four trailing elements beside the container.
 * Exceptions are caught inside the method and sent to Fire_WriteLog instead of reaching the
 * caller.
 */
using System;
using System.Xml;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// Emits the whole block in one pass and returns nothing, so the caller must place the
        /// writer where the block belongs; nothing here moves it. The id argument is written once
        /// as text. curveType never appears in the output and only picks the list of fractions.
        /// length is multiplied by those fractions to give each point's value. On the normal path
        /// every element opened here is closed again before returning, so the writer ends at the
        /// nesting depth it had on entry.
        /// </summary>
        private void WriteScaledLayout(XmlWriter writer, long id, int curveType, double length)
        {
            // Every call that touches the writer, the string table or the number helper sits
            // inside this try, so a failure at any step stops the output at that step. The catch
            // below writes nothing more to the writer, so elements already started are left open
            // at whatever depth the failure happened.
            try
            {
                // Outer element of the block. It stays open until the last WriteEndElement in the
                // try, so everything written later nests inside it. Its three attributes must
                // follow at once: XmlWriter only accepts WriteAttributeString while the current
                // element has no child element or text yet, and it throws
                // InvalidOperationException if an attribute comes later.
                writer.WriteStartElement(StringTable.Strings.Lookup(153450));
                // Both the name and the value come from fixed table keys, so this attribute's text
                // depends on none of the arguments and is the same on every call for a given
                // string table.
                writer.WriteAttributeString(StringTable.Strings.Lookup(153460), StringTable.Strings.Lookup(153474));
                // The id argument is the only input written without change. Convert.ToString turns
                // the long into decimal digits, so 4711 becomes "4711". Nothing here checks that
                // ids are unique across blocks, so that rule, if one is needed, belongs to the
                // caller.
                writer.WriteAttributeString(StringTable.Strings.Lookup(153504), Convert.ToString(id));
                // Third and last fixed attribute of the outer element. Any new attribute for this
                // element has to go before the next WriteStartElement, or the writer will reject
                // it.
                writer.WriteAttributeString(StringTable.Strings.Lookup(153512), StringTable.Strings.Lookup(153524));
                // Second-level container. It holds the header group, every point group and the
                // closing point. It is closed just before the four trailing elements, so those sit
                // directly under the outer element and not inside this one.
                writer.WriteStartElement(StringTable.Strings.Lookup(153538));
                // Two fixed attributes on the container. Like those on the outer element, they
                // must be written before its first child.
                writer.WriteAttributeString(StringTable.Strings.Lookup(153550), StringTable.Strings.Lookup(153562));
                writer.WriteAttributeString(StringTable.Strings.Lookup(153578), StringTable.Strings.Lookup(153590));
                // Header group: a wrapper holding exactly two child elements, each with two fixed
                // attributes and no content. It is written before the curve-type chain, so it is
                // the first child of the container on every call, whatever curveType is.
                writer.WriteStartElement(StringTable.Strings.Lookup(153602));
                // First header child. Its WriteEndElement follows right after its two attributes,
                // so it has no content, and XmlWriter may write it in short self-closing form.
                writer.WriteStartElement(StringTable.Strings.Lookup(153614));
                writer.WriteAttributeString(StringTable.Strings.Lookup(153628), StringTable.Strings.Lookup(153640));
                writer.WriteAttributeString(StringTable.Strings.Lookup(153646), StringTable.Strings.Lookup(153660));
                // Ends the first header child so that the next WriteStartElement makes a sibling
                // and not a grandchild.
                writer.WriteEndElement();
                // Second header child, a sibling of the first, built the same way from its own
                // table keys.
                writer.WriteStartElement(StringTable.Strings.Lookup(153666));
                writer.WriteAttributeString(StringTable.Strings.Lookup(153680), StringTable.Strings.Lookup(153692));
                writer.WriteAttributeString(StringTable.Strings.Lookup(153698), StringTable.Strings.Lookup(153712));
                writer.WriteEndElement();
                // Closes the header wrapper. The writer is now back inside the container, so each
                // point group written next becomes a sibling of the header and not a child of it.
                writer.WriteEndElement();
                // Chooses the point fractions by testing curveType for equality, one value at a
                // time. Codes 11–17, 21–27, 31–37 and 41–47 have their own branches. Any other
                // value, such as 0, 18, 30, 48 or a negative number, falls to the final else,
                // which writes one point at half the length. Exactly one branch runs, so each
                // block gets one to five point groups here plus the closing point after the chain.
                if (curveType == 11)
                {
                    // Every point group has this shape: a wrapper, then a first child whose second
                    // attribute is length times a fraction and whose first attribute is fixed,
                    // then a second child with two fixed attributes. Branch 11 writes three such
                    // groups, at a quarter, a half and three quarters of length.
                    writer.WriteStartElement(StringTable.Strings.Lookup(153718));
                    writer.WriteStartElement(StringTable.Strings.Lookup(153730));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153744), StringTable.Strings.Lookup(153756));
                    // First point of branch 11. A length of 1000 gives 250, and a length of 0
                    // gives 0. The product is a double, so binary rounding for fractions that
                    // binary cannot hold exactly is passed to HelperMethods.ConvertDoubleToString,
                    // which produces the attribute text. For this fraction and a whole-number
                    // length the product is exact.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153762), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    // The second child of each point holds only fixed attributes. In every branch
                    // the computed position goes only to the first child, never to the second.
                    writer.WriteStartElement(StringTable.Strings.Lookup(153776));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153790), StringTable.Strings.Lookup(153802));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153808), StringTable.Strings.Lookup(153822));
                    writer.WriteEndElement();
                    // Closes the first point wrapper. Each group opens and closes its own wrapper,
                    // which keeps the nesting balanced whichever branch runs and however many
                    // groups it writes.
                    writer.WriteEndElement();
                    // Second point of branch 11, at half of length: 1000 gives 500 and 37.5 gives
                    // 18.75.
                    writer.WriteStartElement(StringTable.Strings.Lookup(153836));
                    writer.WriteStartElement(StringTable.Strings.Lookup(153848));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153862), StringTable.Strings.Lookup(153874));
                    // Multiplying by 0.5 is exact for any finite double, so this value is exactly
                    // half of length before formatting.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153880), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(153894));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153908), StringTable.Strings.Lookup(153920));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153926), StringTable.Strings.Lookup(153940));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third and last point of branch 11, at three quarters of length: 1000 gives
                    // 750. The closing point after the chain then follows at 999.999.
                    writer.WriteStartElement(StringTable.Strings.Lookup(153952));
                    writer.WriteStartElement(StringTable.Strings.Lookup(153964));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153978), StringTable.Strings.Lookup(153990));
                    // With the three products 250, 500 and 750 for a length of 1000, the points of
                    // this branch are evenly spaced a quarter of the length apart.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(153996), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154010));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154024), StringTable.Strings.Lookup(154036));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154042), StringTable.Strings.Lookup(154056));
                    writer.WriteEndElement();
                    // Closes the last wrapper of branch 11, so the writer is back inside the
                    // container for the closing point written after the chain.
                    writer.WriteEndElement();
                }
                else if (curveType == 12)
                {
                    // Branch 12 uses the same three fractions as branch 11 (0.25, 0.5 and 0.75)
                    // and the same group layout. Only the table keys differ, so whether its text
                    // differs from branch 11 depends on what those keys hold in the table.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154070));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154082));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154096), StringTable.Strings.Lookup(154108));
                    // A length of 64 gives 16 here, followed by 32 and 48 in the next two groups
                    // of this branch, and 63.999936 for the closing point.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154114), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154128));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154142), StringTable.Strings.Lookup(154154));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154160), StringTable.Strings.Lookup(154174));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Middle group of branch 12. Its position is half the length, the same as the
                    // middle point of branches 11 and 13.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154216));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154228));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154242), StringTable.Strings.Lookup(154254));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154260), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154274));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154288), StringTable.Strings.Lookup(154300));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154306), StringTable.Strings.Lookup(154320));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Last group of branch 12 at three quarters. Like every branch, it closes its
                    // wrapper before the chain ends.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154362));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154388), StringTable.Strings.Lookup(154400));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154406), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154420));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154434), StringTable.Strings.Lookup(154446));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154452), StringTable.Strings.Lookup(154466));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 13)
                {
                    // Branch 13 repeats the quarter, half and three-quarter positions of branches
                    // 11 and 12 with its own keys. A length of 200 puts the points at 50, 100 and
                    // 150, before the closing point at 199.9998.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154508));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154520));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154534), StringTable.Strings.Lookup(154546));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154552), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154566));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154580), StringTable.Strings.Lookup(154592));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154598), StringTable.Strings.Lookup(154612));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154624));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154636));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154650), StringTable.Strings.Lookup(154662));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154668), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154682));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154696), StringTable.Strings.Lookup(154708));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154714), StringTable.Strings.Lookup(154728));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third point of branch 13. As in the other even-quarter branches, the gap
                    // from here to the closing point is just under a quarter of the length.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154740));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154752));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154766), StringTable.Strings.Lookup(154778));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154784), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154798));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154812), StringTable.Strings.Lookup(154824));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154830), StringTable.Strings.Lookup(154844));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 14)
                {
                    // Branch 14 writes three unevenly spaced points at 0.105, 0.305 and 0.675 of
                    // length. The gaps grow from 0.2 to 0.37 of the length, and about 0.325 is
                    // left before the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(154856));
                    writer.WriteStartElement(StringTable.Strings.Lookup(154868));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154882), StringTable.Strings.Lookup(154894));
                    // First point of branch 14: 1000 gives 105 and 48 gives 5.04. Because 0.105
                    // has no exact binary form, the double product can differ from the decimal
                    // result in its last bits before formatting.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154900), HelperMethods.ConvertDoubleToString(length * 0.105));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(154914));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154928), StringTable.Strings.Lookup(154940));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(154946), StringTable.Strings.Lookup(154960));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155002));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155014));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155028), StringTable.Strings.Lookup(155040));
                    // Second point of branch 14 at 0.305 of length, which is 305 for a length of
                    // 1000 and 61 for 200.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155046), HelperMethods.ConvertDoubleToString(length * 0.305));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155060));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155074), StringTable.Strings.Lookup(155086));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155092), StringTable.Strings.Lookup(155106));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155148));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155160));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155174), StringTable.Strings.Lookup(155186));
                    // Third point of branch 14 at 0.675, which is 675 for 1000 and 135 for 200.
                    // The same fraction is also the second point of branch 24.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155192), HelperMethods.ConvertDoubleToString(length * 0.675));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155206));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155220), StringTable.Strings.Lookup(155232));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155238), StringTable.Strings.Lookup(155252));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 15)
                {
                    // Branch 15 is the first branch in the chain with four points, at 0.065,
                    // 0.165, 0.395 and 0.695 of length. The gaps are 0.1, 0.23 and then 0.3, so
                    // the spacing widens toward the end.
                    writer.WriteStartElement(StringTable.Strings.Lookup(155294));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155306));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155320), StringTable.Strings.Lookup(155332));
                    // First point of branch 15: 1000 gives 65 and 200 gives 13.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155338), HelperMethods.ConvertDoubleToString(length * 0.065));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155352));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155366), StringTable.Strings.Lookup(155378));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155384), StringTable.Strings.Lookup(155398));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155440));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155452));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155466), StringTable.Strings.Lookup(155478));
                    // Second point of branch 15 at 0.165: 165 for 1000 and 33 for 200.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155484), HelperMethods.ConvertDoubleToString(length * 0.165));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155498));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155512), StringTable.Strings.Lookup(155524));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155530), StringTable.Strings.Lookup(155544));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155556));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155568));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155582), StringTable.Strings.Lookup(155594));
                    // Third point of branch 15 at 0.395: 395 for 1000 and 79 for 200.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155600), HelperMethods.ConvertDoubleToString(length * 0.395));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155614));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155628), StringTable.Strings.Lookup(155640));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155646), StringTable.Strings.Lookup(155660));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155702));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155714));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155728), StringTable.Strings.Lookup(155740));
                    // Last of the four points in branch 15, at 0.695: 695 for 1000 and 139 for
                    // 200. About 0.305 of the length is left before the closing point, the widest
                    // gap in this branch.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155746), HelperMethods.ConvertDoubleToString(length * 0.695));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155760));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155774), StringTable.Strings.Lookup(155786));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155792), StringTable.Strings.Lookup(155806));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 16)
                {
                    // Branch 16 uses exactly the four fractions of branch 15 (0.065, 0.165, 0.395
                    // and 0.695), with separate table keys for every name and fixed value.
                    writer.WriteStartElement(StringTable.Strings.Lookup(155848));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155860));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155874), StringTable.Strings.Lookup(155886));
                    // For a length of 400 the four points of branch 16 come to 26, 66, 158 and
                    // 278, and the closing point comes to 399.9996.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155892), HelperMethods.ConvertDoubleToString(length * 0.065));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155906));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155920), StringTable.Strings.Lookup(155932));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155938), StringTable.Strings.Lookup(155952));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(155964));
                    writer.WriteStartElement(StringTable.Strings.Lookup(155976));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(155990), StringTable.Strings.Lookup(156002));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156008), HelperMethods.ConvertDoubleToString(length * 0.165));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156022));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156036), StringTable.Strings.Lookup(156048));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156054), StringTable.Strings.Lookup(156068));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156080));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156092));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156106), StringTable.Strings.Lookup(156118));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156124), HelperMethods.ConvertDoubleToString(length * 0.395));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156138));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156152), StringTable.Strings.Lookup(156164));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156170), StringTable.Strings.Lookup(156184));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156196));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156208));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156222), StringTable.Strings.Lookup(156234));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156240), HelperMethods.ConvertDoubleToString(length * 0.695));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156254));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156268), StringTable.Strings.Lookup(156280));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156286), StringTable.Strings.Lookup(156300));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 17)
                {
                    // Branch 17 is the third branch with the 0.065, 0.165, 0.395 and 0.695 layout.
                    // A length of 2000 gives 130, 330, 790 and 1390, then 1999.998 for the closing
                    // point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(156312));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156324));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156338), StringTable.Strings.Lookup(156350));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156356), HelperMethods.ConvertDoubleToString(length * 0.065));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156370));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156384), StringTable.Strings.Lookup(156396));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156402), StringTable.Strings.Lookup(156416));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156428));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156440));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156454), StringTable.Strings.Lookup(156466));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156472), HelperMethods.ConvertDoubleToString(length * 0.165));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156486));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156500), StringTable.Strings.Lookup(156512));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156518), StringTable.Strings.Lookup(156532));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156544));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156556));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156570), StringTable.Strings.Lookup(156582));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156588), HelperMethods.ConvertDoubleToString(length * 0.395));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156602));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156616), StringTable.Strings.Lookup(156628));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156634), StringTable.Strings.Lookup(156648));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156662));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156674));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156688), StringTable.Strings.Lookup(156700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156706), HelperMethods.ConvertDoubleToString(length * 0.695));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156720));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156734), StringTable.Strings.Lookup(156746));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156752), StringTable.Strings.Lookup(156766));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 21)
                {
                    // Branch 21 starts the second group of codes with the even quarter layout
                    // again (0.25, 0.5 and 0.75). Its fractions match branches 11 to 13, but its
                    // keys are its own. A length of 120 gives 30, 60 and 90.
                    writer.WriteStartElement(StringTable.Strings.Lookup(156780));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156792));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156806), StringTable.Strings.Lookup(156818));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156824), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156838));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156852), StringTable.Strings.Lookup(156864));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156870), StringTable.Strings.Lookup(156884));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156896));
                    writer.WriteStartElement(StringTable.Strings.Lookup(156908));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156922), StringTable.Strings.Lookup(156934));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156940), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(156954));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156968), StringTable.Strings.Lookup(156980));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(156986), StringTable.Strings.Lookup(157000));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157012));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157024));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157038), StringTable.Strings.Lookup(157050));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157056), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157070));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157084), StringTable.Strings.Lookup(157096));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157102), StringTable.Strings.Lookup(157116));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 22)
                {
                    // Branch 22 repeats the 0.25, 0.5 and 0.75 layout. A length of 8 gives 2, 4
                    // and 6, followed by the closing point at 7.999992.
                    writer.WriteStartElement(StringTable.Strings.Lookup(157128));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157140));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157154), StringTable.Strings.Lookup(157166));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157172), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157186));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157200), StringTable.Strings.Lookup(157212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157218), StringTable.Strings.Lookup(157232));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157276));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157288));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157302), StringTable.Strings.Lookup(157314));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157320), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157334));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157348), StringTable.Strings.Lookup(157360));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157366), StringTable.Strings.Lookup(157380));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157422));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157434));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157448), StringTable.Strings.Lookup(157460));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157466), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157480));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157494), StringTable.Strings.Lookup(157506));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157512), StringTable.Strings.Lookup(157526));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 23)
                {
                    // Branch 23 is the last of the quarter-spaced branches. Codes 11, 12, 13, 21,
                    // 22 and 23 all share these three fractions and differ only through their
                    // table keys.
                    writer.WriteStartElement(StringTable.Strings.Lookup(157568));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157580));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157594), StringTable.Strings.Lookup(157606));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157612), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157626));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157640), StringTable.Strings.Lookup(157652));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157658), StringTable.Strings.Lookup(157672));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157684));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157696));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157710), StringTable.Strings.Lookup(157722));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157728), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157742));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157756), StringTable.Strings.Lookup(157768));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157774), StringTable.Strings.Lookup(157788));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157800));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157812));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157826), StringTable.Strings.Lookup(157838));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157844), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157858));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157872), StringTable.Strings.Lookup(157884));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157890), StringTable.Strings.Lookup(157904));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 24)
                {
                    // Branch 24 writes three points at 0.345, 0.675 and 0.9 of length, all later
                    // than in the quarter layouts. The last point sits at nine tenths, leaving
                    // about a tenth of the length before the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(157916));
                    writer.WriteStartElement(StringTable.Strings.Lookup(157928));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157942), StringTable.Strings.Lookup(157954));
                    // First point of branch 24: 1000 gives 345 and 200 gives 69.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157960), HelperMethods.ConvertDoubleToString(length * 0.345));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(157974));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(157988), StringTable.Strings.Lookup(158000));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158006), StringTable.Strings.Lookup(158020));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158064));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158076));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158090), StringTable.Strings.Lookup(158102));
                    // Second point of branch 24 at 0.675: 675 for 1000 and 135 for 200. This
                    // fraction is the same as the third point of branch 14.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158108), HelperMethods.ConvertDoubleToString(length * 0.675));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158122));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158136), StringTable.Strings.Lookup(158148));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158154), StringTable.Strings.Lookup(158168));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158210));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158222));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158236), StringTable.Strings.Lookup(158248));
                    // Third point of branch 24 at 0.9: 900 for 1000 and 180 for 200. Because 0.9
                    // is not exact in binary, the product may carry a tiny rounding difference
                    // into the formatter.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158254), HelperMethods.ConvertDoubleToString(length * 0.9));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158268));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158282), StringTable.Strings.Lookup(158294));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158300), StringTable.Strings.Lookup(158314));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 25)
                {
                    // Branch 25 writes four points at 0.35, 0.63, 0.845 and 0.945 of length. The
                    // gaps shrink from 0.28 to 0.215 to 0.1, the reverse of the widening gaps in
                    // branches 15 to 17.
                    writer.WriteStartElement(StringTable.Strings.Lookup(158356));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158368));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158382), StringTable.Strings.Lookup(158394));
                    // First point of branch 25: 1000 gives 350 and 200 gives 70.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158400), HelperMethods.ConvertDoubleToString(length * 0.35));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158414));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158428), StringTable.Strings.Lookup(158440));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158446), StringTable.Strings.Lookup(158460));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158504));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158516));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158530), StringTable.Strings.Lookup(158542));
                    // Second point of branch 25 at 0.63: 630 for 1000 and 126 for 200.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158548), HelperMethods.ConvertDoubleToString(length * 0.63));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158562));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158576), StringTable.Strings.Lookup(158588));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158594), StringTable.Strings.Lookup(158608));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158650));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158662));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158676), StringTable.Strings.Lookup(158688));
                    // Third point of branch 25 at 0.845: 845 for 1000 and 169 for 200.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158694), HelperMethods.ConvertDoubleToString(length * 0.845));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158708));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158722), StringTable.Strings.Lookup(158734));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158740), StringTable.Strings.Lookup(158754));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158796));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158808));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158822), StringTable.Strings.Lookup(158834));
                    // Last point of branch 25 at 0.945: 945 for 1000 and 189 for 200. The closing
                    // point at 999.999 or 199.9998 is only about 0.055 of the length further on,
                    // the smallest final gap of any branch.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158840), HelperMethods.ConvertDoubleToString(length * 0.945));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(158854));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158868), StringTable.Strings.Lookup(158880));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158886), StringTable.Strings.Lookup(158900));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 26)
                {
                    // Branch 26 uses exactly the four fractions of branch 25 (0.35, 0.63, 0.845
                    // and 0.945), each group with its own table keys.
                    writer.WriteStartElement(StringTable.Strings.Lookup(158942));
                    writer.WriteStartElement(StringTable.Strings.Lookup(158954));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158968), StringTable.Strings.Lookup(158980));
                    // For a length of 400 the points of branch 26 come to 140, 252, 338 and 378,
                    // and the closing point comes to 399.9996.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(158986), HelperMethods.ConvertDoubleToString(length * 0.35));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159000));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159014), StringTable.Strings.Lookup(159026));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159032), StringTable.Strings.Lookup(159046));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159058));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159070));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159084), StringTable.Strings.Lookup(159096));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159102), HelperMethods.ConvertDoubleToString(length * 0.63));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159116));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159130), StringTable.Strings.Lookup(159142));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159148), StringTable.Strings.Lookup(159162));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159174));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159186));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159200), StringTable.Strings.Lookup(159212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159218), HelperMethods.ConvertDoubleToString(length * 0.845));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159232));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159246), StringTable.Strings.Lookup(159258));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159264), StringTable.Strings.Lookup(159278));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159290));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159302));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159316), StringTable.Strings.Lookup(159328));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159334), HelperMethods.ConvertDoubleToString(length * 0.945));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159348));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159362), StringTable.Strings.Lookup(159374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159380), StringTable.Strings.Lookup(159394));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 27)
                {
                    // Branch 27 is the third branch with the 0.35, 0.63, 0.845 and 0.945 layout. A
                    // length of 20 gives 7, 12.6, 16.9 and 18.9, before the closing point at
                    // 19.99998.
                    writer.WriteStartElement(StringTable.Strings.Lookup(159406));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159418));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159432), StringTable.Strings.Lookup(159444));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159450), HelperMethods.ConvertDoubleToString(length * 0.35));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159464));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159478), StringTable.Strings.Lookup(159490));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159496), StringTable.Strings.Lookup(159510));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159522));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159534));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159548), StringTable.Strings.Lookup(159560));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159566), HelperMethods.ConvertDoubleToString(length * 0.63));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159580));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159594), StringTable.Strings.Lookup(159606));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159612), StringTable.Strings.Lookup(159626));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159638));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159650));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159664), StringTable.Strings.Lookup(159676));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159682), HelperMethods.ConvertDoubleToString(length * 0.845));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159696));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159710), StringTable.Strings.Lookup(159722));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159728), StringTable.Strings.Lookup(159742));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159754));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159766));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159780), StringTable.Strings.Lookup(159792));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159798), HelperMethods.ConvertDoubleToString(length * 0.945));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159812));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159826), StringTable.Strings.Lookup(159838));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159844), StringTable.Strings.Lookup(159858));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 31)
                {
                    // Branch 31 starts the five-point layouts, at 0.125, 0.25, 0.5, 0.75 and 0.875
                    // of length. These are symmetric about the middle, with eighths near both ends
                    // and quarters inside. All five fractions are exact in binary, so for
                    // whole-number lengths the products carry no rounding of their own.
                    writer.WriteStartElement(StringTable.Strings.Lookup(159870));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159882));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159896), StringTable.Strings.Lookup(159908));
                    // First point of branch 31: 1000 gives 125 and 64 gives 8.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159914), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159928));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159942), StringTable.Strings.Lookup(159954));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(159960), StringTable.Strings.Lookup(159974));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(159986));
                    writer.WriteStartElement(StringTable.Strings.Lookup(159998));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160012), StringTable.Strings.Lookup(160024));
                    // Second point of branch 31 at a quarter: 250 for 1000 and 16 for 64.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160030), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160044));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160058), StringTable.Strings.Lookup(160070));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160076), StringTable.Strings.Lookup(160090));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160100));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160112));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160126), StringTable.Strings.Lookup(160138));
                    // Middle point of branch 31 at half: 500 for 1000 and 32 for 64.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160144), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160158));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160172), StringTable.Strings.Lookup(160184));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160190), StringTable.Strings.Lookup(160204));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160214));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160226));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160240), StringTable.Strings.Lookup(160252));
                    // Fourth point of branch 31 at three quarters: 750 for 1000 and 48 for 64.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160258), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160272));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160286), StringTable.Strings.Lookup(160298));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160304), StringTable.Strings.Lookup(160318));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160328));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160340));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160354), StringTable.Strings.Lookup(160366));
                    // Fifth point of branch 31 at 0.875: 875 for 1000 and 56 for 64. It mirrors
                    // the first point, each an eighth of the length from its end.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160372), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160386));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160400), StringTable.Strings.Lookup(160412));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160418), StringTable.Strings.Lookup(160432));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 32)
                {
                    // Branch 32 uses the same five fractions as branch 31 with its own keys. A
                    // length of 16 gives 2, 4, 8, 12 and 14.
                    writer.WriteStartElement(StringTable.Strings.Lookup(160444));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160456));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160470), StringTable.Strings.Lookup(160482));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160488), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160502));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160516), StringTable.Strings.Lookup(160528));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160534), StringTable.Strings.Lookup(160548));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160560));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160572));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160586), StringTable.Strings.Lookup(160598));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160604), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160618));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160632), StringTable.Strings.Lookup(160644));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160650), StringTable.Strings.Lookup(160664));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160676));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160688));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160702), StringTable.Strings.Lookup(160714));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160720), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160734));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160748), StringTable.Strings.Lookup(160760));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160766), StringTable.Strings.Lookup(160780));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160790));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160802));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160816), StringTable.Strings.Lookup(160828));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160834), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160848));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160862), StringTable.Strings.Lookup(160874));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160880), StringTable.Strings.Lookup(160894));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160906));
                    writer.WriteStartElement(StringTable.Strings.Lookup(160918));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160932), StringTable.Strings.Lookup(160944));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160950), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(160964));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160978), StringTable.Strings.Lookup(160990));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(160996), StringTable.Strings.Lookup(161010));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 33)
                {
                    // Branch 33, same five-point layout. A length of 800 gives 100, 200, 400, 600
                    // and 700, then 799.9992 for the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(161022));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161034));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161048), StringTable.Strings.Lookup(161060));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161066), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161080));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161094), StringTable.Strings.Lookup(161106));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161112), StringTable.Strings.Lookup(161126));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161170));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161182));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161196), StringTable.Strings.Lookup(161208));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161214), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161228));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161242), StringTable.Strings.Lookup(161254));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161260), StringTable.Strings.Lookup(161274));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161316));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161328));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161342), StringTable.Strings.Lookup(161354));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161360), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161388), StringTable.Strings.Lookup(161400));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161406), StringTable.Strings.Lookup(161420));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161430));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161442));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161456), StringTable.Strings.Lookup(161468));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161474), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161488));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161502), StringTable.Strings.Lookup(161514));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161520), StringTable.Strings.Lookup(161534));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161576));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161588));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161602), StringTable.Strings.Lookup(161614));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161620), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161634));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161648), StringTable.Strings.Lookup(161660));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161666), StringTable.Strings.Lookup(161680));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 34)
                {
                    // Branch 34, same five fractions. A length of 24 gives 3, 6, 12, 18 and 21.
                    writer.WriteStartElement(StringTable.Strings.Lookup(161722));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161734));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161748), StringTable.Strings.Lookup(161760));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161766), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161780));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161794), StringTable.Strings.Lookup(161806));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161812), StringTable.Strings.Lookup(161826));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161838));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161850));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161864), StringTable.Strings.Lookup(161876));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161882), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161896));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161910), StringTable.Strings.Lookup(161922));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161928), StringTable.Strings.Lookup(161942));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(161954));
                    writer.WriteStartElement(StringTable.Strings.Lookup(161966));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161980), StringTable.Strings.Lookup(161992));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(161998), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162012));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162026), StringTable.Strings.Lookup(162038));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162044), StringTable.Strings.Lookup(162058));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162068));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162080));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162094), StringTable.Strings.Lookup(162106));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162112), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162126));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162140), StringTable.Strings.Lookup(162152));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162158), StringTable.Strings.Lookup(162172));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162184));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162196));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162210), StringTable.Strings.Lookup(162222));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162228), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162242));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162256), StringTable.Strings.Lookup(162268));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162274), StringTable.Strings.Lookup(162288));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 35)
                {
                    // Branch 35, same five fractions. A length of 40 gives 5, 10, 20, 30 and 35.
                    writer.WriteStartElement(StringTable.Strings.Lookup(162300));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162312));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162326), StringTable.Strings.Lookup(162338));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162344), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162358));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162372), StringTable.Strings.Lookup(162384));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162390), StringTable.Strings.Lookup(162404));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162416));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162428));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162442), StringTable.Strings.Lookup(162454));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162460), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162474));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162488), StringTable.Strings.Lookup(162500));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162506), StringTable.Strings.Lookup(162520));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162530));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162542));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162556), StringTable.Strings.Lookup(162568));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162574), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162588));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162602), StringTable.Strings.Lookup(162614));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162620), StringTable.Strings.Lookup(162634));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162644));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162656));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162670), StringTable.Strings.Lookup(162682));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162688), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162702));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162716), StringTable.Strings.Lookup(162728));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162734), StringTable.Strings.Lookup(162748));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162758));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162784), StringTable.Strings.Lookup(162796));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162802), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162816));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162830), StringTable.Strings.Lookup(162842));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162848), StringTable.Strings.Lookup(162862));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 36)
                {
                    // Branch 36, same five fractions. A length of 96 gives 12, 24, 48, 72 and 84.
                    writer.WriteStartElement(StringTable.Strings.Lookup(162874));
                    writer.WriteStartElement(StringTable.Strings.Lookup(162886));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162900), StringTable.Strings.Lookup(162912));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162918), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162932));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162946), StringTable.Strings.Lookup(162958));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(162964), StringTable.Strings.Lookup(162978));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(162992));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163004));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163018), StringTable.Strings.Lookup(163030));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163036), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163050));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163064), StringTable.Strings.Lookup(163076));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163082), StringTable.Strings.Lookup(163096));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163108));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163120));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163134), StringTable.Strings.Lookup(163146));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163152), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163166));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163180), StringTable.Strings.Lookup(163192));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163198), StringTable.Strings.Lookup(163212));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163222));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163234));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163248), StringTable.Strings.Lookup(163260));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163266), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163280));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163294), StringTable.Strings.Lookup(163306));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163312), StringTable.Strings.Lookup(163326));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163338));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163350));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163364), StringTable.Strings.Lookup(163376));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163382), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163396));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163410), StringTable.Strings.Lookup(163422));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163428), StringTable.Strings.Lookup(163442));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 37)
                {
                    // Branch 37 ends the 31–37 range with the same five fractions. A length of 8
                    // gives 1, 2, 4, 6 and 7, then 7.999992 for the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(163456));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163468));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163482), StringTable.Strings.Lookup(163494));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163500), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163514));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163528), StringTable.Strings.Lookup(163540));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163546), StringTable.Strings.Lookup(163560));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163572));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163584));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163598), StringTable.Strings.Lookup(163610));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163616), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163630));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163644), StringTable.Strings.Lookup(163656));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163662), StringTable.Strings.Lookup(163676));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163688));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163714), StringTable.Strings.Lookup(163726));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163732), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163746));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163760), StringTable.Strings.Lookup(163772));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163778), StringTable.Strings.Lookup(163792));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163802));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163814));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163828), StringTable.Strings.Lookup(163840));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163846), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163860));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163874), StringTable.Strings.Lookup(163886));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163892), StringTable.Strings.Lookup(163906));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163918));
                    writer.WriteStartElement(StringTable.Strings.Lookup(163930));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163944), StringTable.Strings.Lookup(163956));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163962), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(163976));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(163990), StringTable.Strings.Lookup(164002));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164008), StringTable.Strings.Lookup(164022));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 41)
                {
                    // Branch 41 starts the fourth group of codes but keeps exactly the five
                    // fractions of branches 31 to 37. Codes 31 to 37 and 41 to 47 therefore differ
                    // only through their table keys. A length of 320 gives 40, 80, 160, 240 and
                    // 280.
                    writer.WriteStartElement(StringTable.Strings.Lookup(164034));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164046));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164060), StringTable.Strings.Lookup(164072));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164078), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164092));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164106), StringTable.Strings.Lookup(164118));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164124), StringTable.Strings.Lookup(164138));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164150));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164162));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164176), StringTable.Strings.Lookup(164188));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164194), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164208));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164222), StringTable.Strings.Lookup(164234));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164240), StringTable.Strings.Lookup(164254));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164266));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164278));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164292), StringTable.Strings.Lookup(164304));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164310), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164324));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164338), StringTable.Strings.Lookup(164350));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164356), StringTable.Strings.Lookup(164370));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164380));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164392));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164406), StringTable.Strings.Lookup(164418));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164424), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164438));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164452), StringTable.Strings.Lookup(164464));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164470), StringTable.Strings.Lookup(164484));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164494));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164506));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164520), StringTable.Strings.Lookup(164532));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164538), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164552));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164566), StringTable.Strings.Lookup(164578));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164584), StringTable.Strings.Lookup(164598));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 42)
                {
                    // Branch 42, same five fractions. A length of 480 gives 60, 120, 240, 360 and
                    // 420, then 479.99952 for the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(164610));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164622));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164636), StringTable.Strings.Lookup(164648));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164654), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164668));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164682), StringTable.Strings.Lookup(164694));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164700), StringTable.Strings.Lookup(164714));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164726));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164738));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164752), StringTable.Strings.Lookup(164764));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164770), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164784));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164798), StringTable.Strings.Lookup(164810));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164816), StringTable.Strings.Lookup(164830));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164842));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164854));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164868), StringTable.Strings.Lookup(164880));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164886), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164900));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164914), StringTable.Strings.Lookup(164926));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164932), StringTable.Strings.Lookup(164946));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(164956));
                    writer.WriteStartElement(StringTable.Strings.Lookup(164968));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(164982), StringTable.Strings.Lookup(164994));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165000), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165014));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165028), StringTable.Strings.Lookup(165040));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165046), StringTable.Strings.Lookup(165060));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165072));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165084));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165098), StringTable.Strings.Lookup(165110));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165116), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165130));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165144), StringTable.Strings.Lookup(165156));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165162), StringTable.Strings.Lookup(165176));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 43)
                {
                    // Branch 43, same five fractions. A length of 2 gives 0.25, 0.5, 1, 1.5 and
                    // 1.75, all exact in binary.
                    writer.WriteStartElement(StringTable.Strings.Lookup(165188));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165200));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165214), StringTable.Strings.Lookup(165226));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165232), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165246));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165260), StringTable.Strings.Lookup(165272));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165278), StringTable.Strings.Lookup(165292));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165302));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165314));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165328), StringTable.Strings.Lookup(165340));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165346), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165360));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165374), StringTable.Strings.Lookup(165386));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165392), StringTable.Strings.Lookup(165406));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165418));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165430));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165444), StringTable.Strings.Lookup(165456));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165462), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165476));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165490), StringTable.Strings.Lookup(165502));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165508), StringTable.Strings.Lookup(165522));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165532));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165544));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165558), StringTable.Strings.Lookup(165570));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165576), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165590));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165604), StringTable.Strings.Lookup(165616));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165622), StringTable.Strings.Lookup(165636));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165648));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165660));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165674), StringTable.Strings.Lookup(165686));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165692), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165706));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165720), StringTable.Strings.Lookup(165732));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165738), StringTable.Strings.Lookup(165752));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 44)
                {
                    // Branch 44, same five fractions. A length of 56 gives 7, 14, 28, 42 and 49.
                    writer.WriteStartElement(StringTable.Strings.Lookup(165762));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165774));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165788), StringTable.Strings.Lookup(165800));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165806), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165820));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165834), StringTable.Strings.Lookup(165846));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165852), StringTable.Strings.Lookup(165866));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165878));
                    writer.WriteStartElement(StringTable.Strings.Lookup(165890));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165904), StringTable.Strings.Lookup(165916));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165922), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165936));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165950), StringTable.Strings.Lookup(165962));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(165968), StringTable.Strings.Lookup(165982));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(165994));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166006));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166020), StringTable.Strings.Lookup(166032));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166038), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166052));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166066), StringTable.Strings.Lookup(166078));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166084), StringTable.Strings.Lookup(166098));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166108));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166120));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166134), StringTable.Strings.Lookup(166146));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166152), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166166));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166180), StringTable.Strings.Lookup(166192));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166198), StringTable.Strings.Lookup(166212));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166224));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166236));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166250), StringTable.Strings.Lookup(166262));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166268), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166282));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166296), StringTable.Strings.Lookup(166308));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166314), StringTable.Strings.Lookup(166328));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 45)
                {
                    // Branch 45, same five fractions. A length of 72 gives 9, 18, 36, 54 and 63.
                    writer.WriteStartElement(StringTable.Strings.Lookup(166340));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166352));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166366), StringTable.Strings.Lookup(166378));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166384), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166398));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166412), StringTable.Strings.Lookup(166424));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166430), StringTable.Strings.Lookup(166444));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166458));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166470));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166484), StringTable.Strings.Lookup(166496));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166502), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166516));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166530), StringTable.Strings.Lookup(166542));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166548), StringTable.Strings.Lookup(166562));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166574));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166586));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166600), StringTable.Strings.Lookup(166612));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166618), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166632));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166646), StringTable.Strings.Lookup(166658));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166664), StringTable.Strings.Lookup(166678));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166688));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166714), StringTable.Strings.Lookup(166726));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166732), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166746));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166760), StringTable.Strings.Lookup(166772));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166778), StringTable.Strings.Lookup(166792));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166804));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166816));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166830), StringTable.Strings.Lookup(166842));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166848), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166862));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166876), StringTable.Strings.Lookup(166888));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166894), StringTable.Strings.Lookup(166908));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 46)
                {
                    // Branch 46, same five fractions. A length of 88 gives 11, 22, 44, 66 and 77.
                    writer.WriteStartElement(StringTable.Strings.Lookup(166920));
                    writer.WriteStartElement(StringTable.Strings.Lookup(166932));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166946), StringTable.Strings.Lookup(166958));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166964), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(166978));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(166992), StringTable.Strings.Lookup(167004));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167010), StringTable.Strings.Lookup(167024));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167036));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167048));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167062), StringTable.Strings.Lookup(167074));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167080), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167094));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167108), StringTable.Strings.Lookup(167120));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167126), StringTable.Strings.Lookup(167140));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167152));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167164));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167178), StringTable.Strings.Lookup(167190));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167196), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167210));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167224), StringTable.Strings.Lookup(167236));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167242), StringTable.Strings.Lookup(167256));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167266));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167278));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167292), StringTable.Strings.Lookup(167304));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167310), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167324));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167338), StringTable.Strings.Lookup(167350));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167356), StringTable.Strings.Lookup(167370));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167382));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167394));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167408), StringTable.Strings.Lookup(167420));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167426), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167440));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167454), StringTable.Strings.Lookup(167466));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167472), StringTable.Strings.Lookup(167486));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (curveType == 47)
                {
                    // Branch 47 is the last coded branch and keeps the five-point layout. A length
                    // of 104 gives 13, 26, 52, 78 and 91. Any code not matched by this point goes
                    // to the else below.
                    writer.WriteStartElement(StringTable.Strings.Lookup(167500));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167512));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167526), StringTable.Strings.Lookup(167538));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167544), HelperMethods.ConvertDoubleToString(length * 0.125));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167558));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167572), StringTable.Strings.Lookup(167584));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167590), StringTable.Strings.Lookup(167604));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167616));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167628));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167642), StringTable.Strings.Lookup(167654));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167660), HelperMethods.ConvertDoubleToString(length * 0.25));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167674));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167688), StringTable.Strings.Lookup(167700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167706), StringTable.Strings.Lookup(167720));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167732));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167744));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167758), StringTable.Strings.Lookup(167770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167776), HelperMethods.ConvertDoubleToString(length * 0.5));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167790));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167804), StringTable.Strings.Lookup(167816));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167822), StringTable.Strings.Lookup(167836));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167846));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167858));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167872), StringTable.Strings.Lookup(167884));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167890), HelperMethods.ConvertDoubleToString(length * 0.75));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167904));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167918), StringTable.Strings.Lookup(167930));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167936), StringTable.Strings.Lookup(167950));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(167962));
                    writer.WriteStartElement(StringTable.Strings.Lookup(167974));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(167988), StringTable.Strings.Lookup(168000));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168006), HelperMethods.ConvertDoubleToString(length * 0.875));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(168020));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168034), StringTable.Strings.Lookup(168046));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168052), StringTable.Strings.Lookup(168066));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else
                {
                    // Fallback for every curveType not matched above: one point group at half of
                    // length. A length of 1000 gives 500 and 7 gives 3.5. The block then has just
                    // two points, this one and the closing point.
                    writer.WriteStartElement(StringTable.Strings.Lookup(168076));
                    writer.WriteStartElement(StringTable.Strings.Lookup(168088));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168102), StringTable.Strings.Lookup(168114));
                    // Dividing by 2.0 gives the same double as multiplying by 0.5. A length of 0
                    // gives 0, and a negative length gives a negative midpoint, because nothing
                    // here clamps or checks the value.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168120), HelperMethods.ConvertDoubleToString(length / 2.0));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(168134));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168148), StringTable.Strings.Lookup(168160));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168166), StringTable.Strings.Lookup(168180));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                // Closing point group, written after the chain on every path, so each block ends
                // its point list with this entry whatever curveType is.
                writer.WriteStartElement(StringTable.Strings.Lookup(168190));
                writer.WriteStartElement(StringTable.Strings.Lookup(168202));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168216), StringTable.Strings.Lookup(168228));
                // The fraction 0.999999 puts the last point one millionth of the length short of
                // the full length: 1000 gives 999.999 and 480 gives 479.99952. For a positive
                // length it stays above every branch fraction (the largest is 0.945), so positions
                // keep rising through the list.
                writer.WriteAttributeString(StringTable.Strings.Lookup(168234), HelperMethods.ConvertDoubleToString(length * 0.999999));
                writer.WriteEndElement();
                writer.WriteStartElement(StringTable.Strings.Lookup(168248));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168262), StringTable.Strings.Lookup(168274));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168280), StringTable.Strings.Lookup(168294));
                writer.WriteEndElement();
                // Closes the closing point wrapper. All point groups are now written, and the
                // writer is back inside the container.
                writer.WriteEndElement();
                // Closes the container opened after the outer element's attributes. The header
                // group, every point group and the closing point are its children, and what
                // follows sits beside it under the outer element.
                writer.WriteEndElement();
                // First of four trailing elements, each with two attributes and no content. This
                // one uses only fixed table text and depends on no argument.
                writer.WriteStartElement(StringTable.Strings.Lookup(168300));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168314), StringTable.Strings.Lookup(168326));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168338), StringTable.Strings.Lookup(168352));
                writer.WriteEndElement();
                // The second trailing element repeats length * 0.999999 as its second attribute,
                // so each block holds that value twice: once in the closing point and once here.
                // If one is changed without the other, they will disagree.
                writer.WriteStartElement(StringTable.Strings.Lookup(168358));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168372), StringTable.Strings.Lookup(168384));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168396), HelperMethods.ConvertDoubleToString(length * 0.999999));
                writer.WriteEndElement();
                // The third trailing element carries only fixed attributes from the table.
                writer.WriteStartElement(StringTable.Strings.Lookup(168410));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168424), StringTable.Strings.Lookup(168436));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168448), StringTable.Strings.Lookup(168462));
                writer.WriteEndElement();
                // The fourth trailing element, also fixed text only, is the last child of the
                // outer element.
                writer.WriteStartElement(StringTable.Strings.Lookup(168468));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168482), StringTable.Strings.Lookup(168494));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168506), StringTable.Strings.Lookup(168520));
                writer.WriteEndElement();
                // Closes the outer element and returns the writer to the depth it had before the
                // call. Whatever the caller writes next becomes a sibling of this block.
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                // Catching Exception covers failures from the table lookup, the number helper and
                // the writer alike. The method then returns normally and writes two log entries
                // through Fire_WriteLog, both with this instance as sender and the flag set to
                // true: first a fixed message from the table, then the exception's text.
                Fire_WriteLog(this, StringTable.Strings.Lookup(168526), true);
                // Only ex.Message is passed on, so the exception type, its stack trace and any
                // inner exception do not reach the log.
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
