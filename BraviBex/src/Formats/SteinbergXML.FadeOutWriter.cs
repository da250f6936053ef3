/*
 * Writes one XML element into a caller-supplied XmlWriter from an id, a layout code and a length,
 * as part of the partial SteinbergXML class. Every element name, attribute name and most attribute
 * values come from StringTable.Strings.Lookup keys. Only the id and positions derived from length
 * come from the arguments. The layout code picks one branch of an else-if chain that writes one,
 * three, four or five intermediate entries at fixed fractions of length. One more entry at the
 * full length is then always written, and any exception is reported through two Fire_WriteLog
 * calls instead of propagating.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using BraviBex.Model;
using System.Xml.Schema;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// The JIT will not inline this method, so it keeps its own frame in stack traces. The
        /// method returns nothing: its whole result is the markup pushed into writer, which stays
        /// owned by the caller, who must flush or close it. The writer must be at a point where an
        /// element may start, because the first call opens one. On the success path every element
        /// opened here is closed again, so the writer leaves at the same depth it had on entry,
        /// whatever the layout code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteLayoutXml(System.Xml.XmlWriter writer, long id, int layout, double length)
        {
            // The try block covers every write, every string lookup and every number formatting
            // call in the method. A failure anywhere below jumps straight to the catch at the end.
            // Writes already made before the failure stay in the writer; the catch neither rolls
            // them back nor closes the elements still open.
            try
            {
                // Opens the outermost element, which stays open until the final WriteEndElement of
                // the try block. Its three attributes must follow at once. XmlWriter only accepts
                // attributes while a start tag is still open, so moving any child write above them
                // would make the writer throw. The catch would then turn that into two log entries
                // instead of output.
                writer.WriteStartElement(StringTable.Strings.Lookup(168584));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168594), StringTable.Strings.Lookup(168608));
                // This is the only header attribute that depends on the arguments.
                // Convert.ToString writes the long as decimal digits, with a leading minus sign
                // for negative ids; id 4711 becomes the text 4711. No check is made on the id, so
                // zero and negative values are written as they are.
                writer.WriteAttributeString(StringTable.Strings.Lookup(168638), Convert.ToString(id));
                // Third header attribute, a fixed name and value pair. Like every other lookup in
                // this method, its key is a numeric literal, so the output depends on what
                // StringTable.Strings holds at run time for that key.
                writer.WriteAttributeString(StringTable.Strings.Lookup(168646), StringTable.Strings.Lookup(168658));
                // Opens the container that holds the whole sequence of positioned entries. Unlike
                // the elements just below, it is not closed inside the header. It stays open
                // through the branch chain and the closing full-length entry, and ends with the
                // second of the two WriteEndElement calls that follow that closing entry.
                writer.WriteStartElement(StringTable.Strings.Lookup(168672));
                // Two fixed attributes on the entry container. They must be written here, before
                // the grouping element below is started, because once a child starts the
                // container's start tag is complete.
                writer.WriteAttributeString(StringTable.Strings.Lookup(168684), StringTable.Strings.Lookup(168696));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168712), StringTable.Strings.Lookup(168724));
                // Opens a grouping element with two fixed children. It is the only header element
                // with no attributes of its own. That is valid for XmlWriter: the next start call
                // simply completes this start tag.
                writer.WriteStartElement(StringTable.Strings.Lookup(168736));
                // First fixed child of the grouping element. Both of its attribute values are
                // constant lookups, so this part of the output is the same for every id, layout
                // and length.
                writer.WriteStartElement(StringTable.Strings.Lookup(168748));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168762), StringTable.Strings.Lookup(168774));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168780), StringTable.Strings.Lookup(168794));
                // Closes the first fixed child so that the next start call creates a sibling under
                // the grouping element rather than a nested element.
                writer.WriteEndElement();
                // Second fixed child, built like the first but from its own lookup keys. Its two
                // attribute values are also constant.
                writer.WriteStartElement(StringTable.Strings.Lookup(168800));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168814), StringTable.Strings.Lookup(168826));
                writer.WriteAttributeString(StringTable.Strings.Lookup(168832), StringTable.Strings.Lookup(168846));
                writer.WriteEndElement();
                // This end closes the grouping element, not the entry container. The writer is
                // then two levels inside the outer element, directly inside the still-open
                // container, where every branch below places its entries. One end call more or
                // fewer here would move all following entries to the wrong parent and unbalance
                // the closing calls at the end.
                writer.WriteEndElement();
                // This check starts the else-if chain and is tested first. Code 11 writes three
                // entries here and nothing from the default branch. With length 100, code 11
                // writes entries at 25, 50 and 75, then the closing entry at 100. Every code
                // takes exactly one branch.
                if (layout == 11)
                {
                    // Every positioned entry has one shape: a wrapper element holding two
                    // children. The first child carries a constant attribute plus a position
                    // computed from length. The second child carries two constant attributes. Each
                    // start within an entry is matched by an end before the next entry begins, so
                    // all entries are siblings under the container.
                    writer.WriteStartElement(StringTable.Strings.Lookup(168852));
                    writer.WriteStartElement(StringTable.Strings.Lookup(168864));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168878), StringTable.Strings.Lookup(168890));
                    // The position is length times a fixed fraction, computed in double and handed
                    // to HelperMethods.ConvertDoubleToString for its text form. All fractions in
                    // the chain are below 1, so for a non-negative length every intermediate
                    // position is no larger than the full-length entry written after the chain. A
                    // length of 0 puts this and every other position at 0.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168896), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    // Second child of the first entry. Both attribute values are fixed, so within
                    // a branch the entries differ only in their lookup keys and in the computed
                    // position on the first child.
                    writer.WriteStartElement(StringTable.Strings.Lookup(168910));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168924), StringTable.Strings.Lookup(168936));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168942), StringTable.Strings.Lookup(168956));
                    writer.WriteEndElement();
                    // Closes the first entry's wrapper and returns the writer to the container
                    // level, so the next start call creates a sibling entry rather than a nested
                    // one.
                    writer.WriteEndElement();
                    // Second entry of code 11, with the same wrapper-and-two-children shape. Its
                    // lookup keys are separate from the first entry's, so each entry's names can
                    // be changed in the string table without affecting the others.
                    writer.WriteStartElement(StringTable.Strings.Lookup(168970));
                    writer.WriteStartElement(StringTable.Strings.Lookup(168982));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(168996), StringTable.Strings.Lookup(169008));
                    // Midpoint entry. Multiplying by 0.5 is exact in binary floating point, so
                    // this value is bit for bit the same as the length / 2 used in the fallback
                    // branch; length 7 gives 3.5 either way.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169014), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169028));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169042), StringTable.Strings.Lookup(169054));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169060), StringTable.Strings.Lookup(169074));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third and last intermediate entry for code 11. The full-length entry written
                    // after the chain follows it directly in the container.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169086));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169098));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169112), StringTable.Strings.Lookup(169124));
                    // Three quarters is an exact binary fraction, so length 10 gives exactly 7.5
                    // here. The quarter, half and three-quarter products are therefore free of
                    // rounding for any length that is itself exact in a double.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169130), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169144));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169158), StringTable.Strings.Lookup(169170));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169176), StringTable.Strings.Lookup(169190));
                    writer.WriteEndElement();
                    // After this end the writer is back inside the entry container. Every branch
                    // must finish at this depth so that the shared closing code after the chain
                    // lines up.
                    writer.WriteEndElement();
                }
                // The else-if chain continues here from the code 11 check above.
                // Only one branch of this chain runs for a given code, and any code not listed
                // falls to the final else.
                else if (layout == 12)
                {
                    // Code 12 uses the same three fractions as code 11, 0.25, 0.5 and 0.75, and
                    // the same nesting. The branches differ only in which lookup keys supply names
                    // and constant values. Changing a fraction in one branch does not change the
                    // other.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169204));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169216));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169230), StringTable.Strings.Lookup(169242));
                    // For length 48 this gives 12. The next two entries give 24 and 36, and the
                    // closing entry after the chain gives 48, so the four entries are evenly
                    // spaced 12 apart.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169248), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169262));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169276), StringTable.Strings.Lookup(169288));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169294), StringTable.Strings.Lookup(169308));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 12. Its keys do not follow on directly from the first
                    // entry's, but order in the output depends only on call order, not on key
                    // values.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169350));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169362));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169376), StringTable.Strings.Lookup(169388));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169394), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169408));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169422), StringTable.Strings.Lookup(169434));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169440), StringTable.Strings.Lookup(169454));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 12, at three quarters of length. For length 4 this is 3,
                    // and the closing entry adds 4.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169496));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169508));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169522), StringTable.Strings.Lookup(169534));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169540), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169554));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169568), StringTable.Strings.Lookup(169580));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169586), StringTable.Strings.Lookup(169600));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 13)
                {
                    // Code 13 repeats the quarter layout of codes 11 and 12 with its own lookup
                    // keys. For length 1 its entries sit at 0.25, 0.5 and 0.75, followed by the
                    // closing entry at 1.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169642));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169654));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169668), StringTable.Strings.Lookup(169680));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169686), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169714), StringTable.Strings.Lookup(169726));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169732), StringTable.Strings.Lookup(169746));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Middle entry of code 13. For length 9 it is 4.5, and the entries before and
                    // after it are 2.25 and 6.75, all exact in binary.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169758));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169784), StringTable.Strings.Lookup(169796));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169802), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169816));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169830), StringTable.Strings.Lookup(169842));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169848), StringTable.Strings.Lookup(169862));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Last intermediate entry of code 13. Like every branch, it ends with the
                    // writer back at container depth before the chain exits.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169874));
                    writer.WriteStartElement(StringTable.Strings.Lookup(169886));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169900), StringTable.Strings.Lookup(169912));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169918), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(169932));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169946), StringTable.Strings.Lookup(169958));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(169964), StringTable.Strings.Lookup(169978));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 14)
                {
                    // Code 14 places its three entries at 0.345, 0.675 and 0.9 of length,
                    // fractions no other branch uses. For length 200 this gives 69, 135 and 180 in
                    // decimal arithmetic, then 200 from the closing entry. The gaps shrink from 69
                    // to 66, 45 and 20.
                    writer.WriteStartElement(StringTable.Strings.Lookup(169990));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170002));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170016), StringTable.Strings.Lookup(170028));
                    // 0.345 has no exact binary double, so the product can differ from the decimal
                    // result in its last digits. How that difference shows in the text depends on
                    // HelperMethods.ConvertDoubleToString. The same holds for every fraction here
                    // other than 0.125, 0.25, 0.5, 0.75 and 0.875.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170034), HelperMethods.ConvertDoubleToString((length * 0.345)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170048));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170062), StringTable.Strings.Lookup(170074));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170080), StringTable.Strings.Lookup(170094));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 14, with the same two-child wrapper shape as every
                    // other entry, so moving it to another branch only needs its fraction and keys
                    // changed.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170136));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170148));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170162), StringTable.Strings.Lookup(170174));
                    // Second entry at 0.675 of length; for length 40 this is 27, before double
                    // rounding.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170180), HelperMethods.ConvertDoubleToString((length * 0.675)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170194));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170208), StringTable.Strings.Lookup(170220));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170226), StringTable.Strings.Lookup(170240));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third and last intermediate entry of code 14.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170282));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170294));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170308), StringTable.Strings.Lookup(170320));
                    // 0.9 of length; for length 40 this is 36. That leaves the closing entry at 40
                    // as the only later entry, 4 units after it.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170326), HelperMethods.ConvertDoubleToString((length * 0.9)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170340));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170354), StringTable.Strings.Lookup(170366));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170372), StringTable.Strings.Lookup(170386));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 15)
                {
                    // Code 15 writes four intermediate entries, at 0.37, 0.64, 0.85 and 0.945 of
                    // length. For length 200 they fall at 74, 128, 170 and 189. The closing entry
                    // after the chain adds 200, so five entries in all reach the container.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170428));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170440));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170454), StringTable.Strings.Lookup(170466));
                    // First of four positions; for length 50 it is 18.5, before double rounding.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170472), HelperMethods.ConvertDoubleToString((length * 0.37)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170486));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170500), StringTable.Strings.Lookup(170512));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170518), StringTable.Strings.Lookup(170532));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 15, opened only after the first entry's wrapper was
                    // closed, so it lands beside the first rather than inside it.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170574));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170586));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170600), StringTable.Strings.Lookup(170612));
                    // Second of the four positions; for length 50 this is 32.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170618), HelperMethods.ConvertDoubleToString((length * 0.64)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170632));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170646), StringTable.Strings.Lookup(170658));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170664), StringTable.Strings.Lookup(170678));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 15.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170720));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170732));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170746), StringTable.Strings.Lookup(170758));
                    // For length 50 this third position is 42.5.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170764), HelperMethods.ConvertDoubleToString((length * 0.85)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170778));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170792), StringTable.Strings.Lookup(170804));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170810), StringTable.Strings.Lookup(170824));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Fourth entry of code 15. Branches with four entries write one extra wrapper
                    // compared with the quarter branches, but they end at the same container
                    // depth.
                    writer.WriteStartElement(StringTable.Strings.Lookup(170866));
                    writer.WriteStartElement(StringTable.Strings.Lookup(170878));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170892), StringTable.Strings.Lookup(170904));
                    // The last intermediate position, at 0.945 of length, lies close to the end:
                    // for length 1000 it is 945, only 55 before the full-length entry.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170910), HelperMethods.ConvertDoubleToString((length * 0.945)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(170924));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170938), StringTable.Strings.Lookup(170950));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(170956), StringTable.Strings.Lookup(170970));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 16)
                {
                    // Code 16 uses the same four fractions as code 15 with a separate set of
                    // lookup keys. For length 100 the entries are 37, 64, 85 and 94.5, followed by
                    // 100.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171012));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171024));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171038), StringTable.Strings.Lookup(171050));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171056), HelperMethods.ConvertDoubleToString((length * 0.37)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171070));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171084), StringTable.Strings.Lookup(171096));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171102), StringTable.Strings.Lookup(171116));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 16; its computed attribute uses 0.64, matching the
                    // second entry of codes 15 and 17.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171128));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171140));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171154), StringTable.Strings.Lookup(171166));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171172), HelperMethods.ConvertDoubleToString((length * 0.64)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171186));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171200), StringTable.Strings.Lookup(171212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171218), StringTable.Strings.Lookup(171232));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 16, at 0.85 of length; for length 20 this is 17.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171244));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171256));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171270), StringTable.Strings.Lookup(171282));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171288), HelperMethods.ConvertDoubleToString((length * 0.85)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171302));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171316), StringTable.Strings.Lookup(171328));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171334), StringTable.Strings.Lookup(171348));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Fourth entry of code 16, at 0.945; for length 20 this is 18.9 before double
                    // rounding, then the closing entry gives 20.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171360));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171372));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171386), StringTable.Strings.Lookup(171398));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171404), HelperMethods.ConvertDoubleToString((length * 0.945)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171418));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171432), StringTable.Strings.Lookup(171444));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171450), StringTable.Strings.Lookup(171464));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 17)
                {
                    // Code 17 is the third branch on the 0.37, 0.64, 0.85 and 0.945 pattern. Its
                    // entries are built and closed exactly like those of codes 15 and 16, so the
                    // writer ends at the same depth.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171476));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171488));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171502), StringTable.Strings.Lookup(171514));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171520), HelperMethods.ConvertDoubleToString((length * 0.37)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171534));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171548), StringTable.Strings.Lookup(171560));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171566), StringTable.Strings.Lookup(171580));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 17. For length 10 the four positions of this branch are
                    // 3.7, 6.4, 8.5 and 9.45.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171594));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171606));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171620), StringTable.Strings.Lookup(171632));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171638), HelperMethods.ConvertDoubleToString((length * 0.64)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171652));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171666), StringTable.Strings.Lookup(171678));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171684), StringTable.Strings.Lookup(171698));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171712));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171724));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171738), StringTable.Strings.Lookup(171750));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171756), HelperMethods.ConvertDoubleToString((length * 0.85)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171784), StringTable.Strings.Lookup(171796));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171802), StringTable.Strings.Lookup(171816));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Fourth entry of code 17, the last one this branch writes before control
                    // passes to the shared closing entry.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171828));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171840));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171854), StringTable.Strings.Lookup(171866));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171872), HelperMethods.ConvertDoubleToString((length * 0.945)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(171886));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171900), StringTable.Strings.Lookup(171912));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171918), StringTable.Strings.Lookup(171932));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 21)
                {
                    // Codes 21, 22 and 23 return to the quarter positions used by codes 11 to 13.
                    // For length 12, code 21 writes 3, 6 and 9, then 12.
                    writer.WriteStartElement(StringTable.Strings.Lookup(171944));
                    writer.WriteStartElement(StringTable.Strings.Lookup(171956));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171970), StringTable.Strings.Lookup(171982));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(171988), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172002));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172016), StringTable.Strings.Lookup(172028));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172034), StringTable.Strings.Lookup(172048));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 21, at half of length; for length 12 this is 6.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172060));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172072));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172086), StringTable.Strings.Lookup(172098));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172104), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172118));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172132), StringTable.Strings.Lookup(172144));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172150), StringTable.Strings.Lookup(172164));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 21, at three quarters of length.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172176));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172188));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172202), StringTable.Strings.Lookup(172214));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172220), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172234));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172248), StringTable.Strings.Lookup(172260));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172266), StringTable.Strings.Lookup(172280));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 22)
                {
                    // Code 22 uses the quarter positions again, with its own keys. Because its
                    // keys are separate, editing this branch's output never changes code 21 or
                    // code 23.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172292));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172304));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172318), StringTable.Strings.Lookup(172330));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172336), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172350));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172364), StringTable.Strings.Lookup(172376));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172382), StringTable.Strings.Lookup(172396));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Second entry of code 22. For length 30 this branch's three positions are
                    // 7.5, 15 and 22.5.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172438));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172450));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172464), StringTable.Strings.Lookup(172476));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172482), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172496));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172510), StringTable.Strings.Lookup(172522));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172528), StringTable.Strings.Lookup(172542));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172584));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172596));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172610), StringTable.Strings.Lookup(172622));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172628), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172642));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172656), StringTable.Strings.Lookup(172668));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172674), StringTable.Strings.Lookup(172688));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 23)
                {
                    // Code 23, the last of the quarter-position branches. For length 2 it writes
                    // 0.5, 1 and 1.5 before the closing 2.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172732));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172744));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172758), StringTable.Strings.Lookup(172770));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172776), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172790));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172804), StringTable.Strings.Lookup(172816));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172822), StringTable.Strings.Lookup(172836));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172848));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172860));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172874), StringTable.Strings.Lookup(172886));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172892), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(172906));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172920), StringTable.Strings.Lookup(172932));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172938), StringTable.Strings.Lookup(172952));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 23. Codes 24 to 27 below break from the quarter pattern.
                    writer.WriteStartElement(StringTable.Strings.Lookup(172964));
                    writer.WriteStartElement(StringTable.Strings.Lookup(172976));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(172990), StringTable.Strings.Lookup(173002));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173008), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173022));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173036), StringTable.Strings.Lookup(173048));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173054), StringTable.Strings.Lookup(173068));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 24)
                {
                    // Code 24 writes three entries at 0.125, 0.315 and 0.635 of length. For length
                    // 200 they fall at 25, 63 and 127, and the closing entry adds 200. The gaps
                    // widen from 25 to 38, 64 and then 73.
                    writer.WriteStartElement(StringTable.Strings.Lookup(173080));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173092));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173106), StringTable.Strings.Lookup(173118));
                    // 0.125 is one eighth and exact in binary, so length 8 gives exactly 1 here.
                    // The other two fractions of this branch, 0.315 and 0.635, are not exact in a
                    // double.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173124), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173138));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173152), StringTable.Strings.Lookup(173164));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173170), StringTable.Strings.Lookup(173184));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173226));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173238));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173252), StringTable.Strings.Lookup(173264));
                    // Second position of code 24; for length 1000 this is 315.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173270), HelperMethods.ConvertDoubleToString((length * 0.315)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173284));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173298), StringTable.Strings.Lookup(173310));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173316), StringTable.Strings.Lookup(173330));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173372));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173384));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173398), StringTable.Strings.Lookup(173410));
                    // Third position of code 24; for length 1000 this is 635, leaving 365 up to
                    // the closing entry.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173416), HelperMethods.ConvertDoubleToString((length * 0.635)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173430));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173444), StringTable.Strings.Lookup(173456));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173462), StringTable.Strings.Lookup(173476));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 25)
                {
                    // Code 25 writes four entries at 0.065, 0.165, 0.395 and 0.695 of length,
                    // bunched toward the start. For length 200 they fall at 13, 33, 79 and 139,
                    // then the closing entry at 200.
                    writer.WriteStartElement(StringTable.Strings.Lookup(173518));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173530));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173544), StringTable.Strings.Lookup(173556));
                    // This is the smallest fraction used anywhere in the chain; for length 1000
                    // this entry sits at 65.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173562), HelperMethods.ConvertDoubleToString((length * 0.065)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173576));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173590), StringTable.Strings.Lookup(173602));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173608), StringTable.Strings.Lookup(173622));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173664));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173676));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173690), StringTable.Strings.Lookup(173702));
                    // Second position of code 25; for length 1000 it is 165, 100 after the first.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173708), HelperMethods.ConvertDoubleToString((length * 0.165)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173722));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173736), StringTable.Strings.Lookup(173748));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173754), StringTable.Strings.Lookup(173768));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173780));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173792));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173806), StringTable.Strings.Lookup(173818));
                    // Third position of code 25; for length 1000 it is 395.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173824), HelperMethods.ConvertDoubleToString((length * 0.395)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173838));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173852), StringTable.Strings.Lookup(173864));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173870), StringTable.Strings.Lookup(173884));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173926));
                    writer.WriteStartElement(StringTable.Strings.Lookup(173938));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173952), StringTable.Strings.Lookup(173964));
                    // Last intermediate position of code 25, at 0.695; for length 1000 it is 695,
                    // leaving 305 up to the closing entry.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173970), HelperMethods.ConvertDoubleToString((length * 0.695)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(173984));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(173998), StringTable.Strings.Lookup(174010));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174016), StringTable.Strings.Lookup(174030));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 26)
                {
                    // Code 26 repeats the 0.065, 0.165, 0.395 and 0.695 pattern of code 25 with
                    // its own keys. For length 20 its entries are 1.3, 3.3, 7.9 and 13.9 in
                    // decimal arithmetic, then 20.
                    writer.WriteStartElement(StringTable.Strings.Lookup(174074));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174086));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174100), StringTable.Strings.Lookup(174112));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174118), HelperMethods.ConvertDoubleToString((length * 0.065)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174132));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174146), StringTable.Strings.Lookup(174158));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174164), StringTable.Strings.Lookup(174178));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174190));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174202));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174216), StringTable.Strings.Lookup(174228));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174234), HelperMethods.ConvertDoubleToString((length * 0.165)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174248));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174262), StringTable.Strings.Lookup(174274));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174280), StringTable.Strings.Lookup(174294));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Third entry of code 26; its computed attribute uses 0.395, as in codes 25
                    // and 27.
                    writer.WriteStartElement(StringTable.Strings.Lookup(174306));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174318));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174332), StringTable.Strings.Lookup(174344));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174350), HelperMethods.ConvertDoubleToString((length * 0.395)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174364));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174378), StringTable.Strings.Lookup(174390));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174396), StringTable.Strings.Lookup(174410));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174422));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174434));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174448), StringTable.Strings.Lookup(174460));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174466), HelperMethods.ConvertDoubleToString((length * 0.695)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174480));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174494), StringTable.Strings.Lookup(174506));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174512), StringTable.Strings.Lookup(174526));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 27)
                {
                    // Code 27 is the third branch on that pattern. Like codes 25 and 26 it adds
                    // four entries, five including the closing one.
                    writer.WriteStartElement(StringTable.Strings.Lookup(174538));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174550));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174564), StringTable.Strings.Lookup(174576));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174582), HelperMethods.ConvertDoubleToString((length * 0.065)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174596));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174610), StringTable.Strings.Lookup(174622));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174628), StringTable.Strings.Lookup(174642));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174654));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174666));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174680), StringTable.Strings.Lookup(174692));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174698), HelperMethods.ConvertDoubleToString((length * 0.165)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174712));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174726), StringTable.Strings.Lookup(174738));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174744), StringTable.Strings.Lookup(174758));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174770));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174782));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174796), StringTable.Strings.Lookup(174808));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174814), HelperMethods.ConvertDoubleToString((length * 0.395)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174828));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174842), StringTable.Strings.Lookup(174854));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174860), StringTable.Strings.Lookup(174874));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Fourth entry of code 27, the last before the shared closing entry.
                    writer.WriteStartElement(StringTable.Strings.Lookup(174886));
                    writer.WriteStartElement(StringTable.Strings.Lookup(174898));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174912), StringTable.Strings.Lookup(174924));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174930), HelperMethods.ConvertDoubleToString((length * 0.695)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(174944));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174958), StringTable.Strings.Lookup(174970));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(174976), StringTable.Strings.Lookup(174990));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 31)
                {
                    // Codes 31 to 37 and 41 to 47 all write five entries, at 0.125, 0.25, 0.5,
                    // 0.75 and 0.875 of length. All five fractions are exact in binary, so for
                    // length 80 the positions are exactly 10, 20, 40, 60 and 70, followed by 80.
                    writer.WriteStartElement(StringTable.Strings.Lookup(175002));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175014));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175028), StringTable.Strings.Lookup(175040));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175046), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175060));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175074), StringTable.Strings.Lookup(175086));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175092), StringTable.Strings.Lookup(175106));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175118));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175130));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175144), StringTable.Strings.Lookup(175156));
                    // This second entry at a quarter of length is followed by a half and three
                    // quarters. Compared with the three-entry quarter branches, these layouts add
                    // one entry at one eighth before the quarter and one at seven eighths after
                    // three quarters.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175162), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175176));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175190), StringTable.Strings.Lookup(175202));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175208), StringTable.Strings.Lookup(175222));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175232));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175244));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175258), StringTable.Strings.Lookup(175270));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175276), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175290));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175304), StringTable.Strings.Lookup(175316));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175322), StringTable.Strings.Lookup(175336));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    // Fourth entry of code 31, at three quarters of length; for length 80 this is
                    // 60.
                    writer.WriteStartElement(StringTable.Strings.Lookup(175346));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175358));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175372), StringTable.Strings.Lookup(175384));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175390), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175404));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175418), StringTable.Strings.Lookup(175430));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175436), StringTable.Strings.Lookup(175450));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175460));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175472));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175486), StringTable.Strings.Lookup(175498));
                    // Seven eighths of length is the last intermediate entry in these branches;
                    // for length 16 it is 14, two before the closing 16.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175504), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175518));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175532), StringTable.Strings.Lookup(175544));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175550), StringTable.Strings.Lookup(175564));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 32)
                {
                    // Code 32 uses the same five positions as code 31 under separate keys. For
                    // length 24 the entries are 3, 6, 12, 18 and 21, then 24.
                    writer.WriteStartElement(StringTable.Strings.Lookup(175576));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175588));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175602), StringTable.Strings.Lookup(175614));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175620), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175634));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175648), StringTable.Strings.Lookup(175660));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175666), StringTable.Strings.Lookup(175680));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175692));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175704));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175718), StringTable.Strings.Lookup(175730));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175736), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175750));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175764), StringTable.Strings.Lookup(175776));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175782), StringTable.Strings.Lookup(175796));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175808));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175820));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175834), StringTable.Strings.Lookup(175846));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175852), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175866));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175880), StringTable.Strings.Lookup(175892));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175898), StringTable.Strings.Lookup(175912));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175922));
                    writer.WriteStartElement(StringTable.Strings.Lookup(175934));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175948), StringTable.Strings.Lookup(175960));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175966), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(175980));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(175994), StringTable.Strings.Lookup(176006));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176012), StringTable.Strings.Lookup(176026));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176038));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176050));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176064), StringTable.Strings.Lookup(176076));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176082), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176096));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176110), StringTable.Strings.Lookup(176122));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176128), StringTable.Strings.Lookup(176142));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 33)
                {
                    // Code 33, same five-entry layout. With length 0 every entry, including the
                    // closing one, gets position 0, yet all six entries are still written.
                    writer.WriteStartElement(StringTable.Strings.Lookup(176154));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176166));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176180), StringTable.Strings.Lookup(176192));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176198), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176226), StringTable.Strings.Lookup(176238));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176244), StringTable.Strings.Lookup(176258));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176300));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176312));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176326), StringTable.Strings.Lookup(176338));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176344), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176358));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176372), StringTable.Strings.Lookup(176384));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176390), StringTable.Strings.Lookup(176404));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176446));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176458));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176472), StringTable.Strings.Lookup(176484));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176490), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176504));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176518), StringTable.Strings.Lookup(176530));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176536), StringTable.Strings.Lookup(176550));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176560));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176572));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176586), StringTable.Strings.Lookup(176598));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176604), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176618));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176632), StringTable.Strings.Lookup(176644));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176650), StringTable.Strings.Lookup(176664));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176706));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176718));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176732), StringTable.Strings.Lookup(176744));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176750), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176764));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176778), StringTable.Strings.Lookup(176790));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176796), StringTable.Strings.Lookup(176810));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 34)
                {
                    // Code 34, same five-entry layout. A negative length reverses the order: for
                    // length minus 8 the positions are minus 1, minus 2, minus 4, minus 6 and
                    // minus 7, then minus 8. Positions keep their ratio to length, but not
                    // ascending order.
                    writer.WriteStartElement(StringTable.Strings.Lookup(176854));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176866));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176880), StringTable.Strings.Lookup(176892));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176898), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176912));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176926), StringTable.Strings.Lookup(176938));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176944), StringTable.Strings.Lookup(176958));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(176970));
                    writer.WriteStartElement(StringTable.Strings.Lookup(176982));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(176996), StringTable.Strings.Lookup(177008));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177014), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177028));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177042), StringTable.Strings.Lookup(177054));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177060), StringTable.Strings.Lookup(177074));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177086));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177098));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177112), StringTable.Strings.Lookup(177124));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177130), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177144));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177158), StringTable.Strings.Lookup(177170));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177176), StringTable.Strings.Lookup(177190));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177200));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177226), StringTable.Strings.Lookup(177238));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177244), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177258));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177272), StringTable.Strings.Lookup(177284));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177290), StringTable.Strings.Lookup(177304));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177316));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177328));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177342), StringTable.Strings.Lookup(177354));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177360), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177388), StringTable.Strings.Lookup(177400));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177406), StringTable.Strings.Lookup(177420));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 35)
                {
                    // Code 35, same five-entry layout. Each entry makes three start calls and
                    // three end calls, so the five entries make 15 of each and leave the depth
                    // unchanged.
                    writer.WriteStartElement(StringTable.Strings.Lookup(177432));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177444));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177458), StringTable.Strings.Lookup(177470));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177476), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177490));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177504), StringTable.Strings.Lookup(177516));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177522), StringTable.Strings.Lookup(177536));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177548));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177560));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177574), StringTable.Strings.Lookup(177586));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177592), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177606));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177620), StringTable.Strings.Lookup(177632));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177638), StringTable.Strings.Lookup(177652));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177662));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177674));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177688), StringTable.Strings.Lookup(177700));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177706), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177720));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177734), StringTable.Strings.Lookup(177746));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177752), StringTable.Strings.Lookup(177766));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177776));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177788));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177802), StringTable.Strings.Lookup(177814));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177820), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177834));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177848), StringTable.Strings.Lookup(177860));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177866), StringTable.Strings.Lookup(177880));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177890));
                    writer.WriteStartElement(StringTable.Strings.Lookup(177902));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177916), StringTable.Strings.Lookup(177928));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177934), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(177948));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177962), StringTable.Strings.Lookup(177974));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(177980), StringTable.Strings.Lookup(177994));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 36)
                {
                    // Code 36, same five-entry layout. Each entry calls Lookup ten times: once for
                    // the wrapper name, four times for the first child and five times for the
                    // second.
                    writer.WriteStartElement(StringTable.Strings.Lookup(178006));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178018));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178032), StringTable.Strings.Lookup(178044));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178050), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178064));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178078), StringTable.Strings.Lookup(178090));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178096), StringTable.Strings.Lookup(178110));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178124));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178136));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178150), StringTable.Strings.Lookup(178162));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178168), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178182));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178196), StringTable.Strings.Lookup(178208));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178214), StringTable.Strings.Lookup(178228));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178240));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178252));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178266), StringTable.Strings.Lookup(178278));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178284), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178298));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178312), StringTable.Strings.Lookup(178324));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178330), StringTable.Strings.Lookup(178344));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178354));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178366));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178380), StringTable.Strings.Lookup(178392));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178398), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178412));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178426), StringTable.Strings.Lookup(178438));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178444), StringTable.Strings.Lookup(178458));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178470));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178482));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178496), StringTable.Strings.Lookup(178508));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178514), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178528));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178542), StringTable.Strings.Lookup(178554));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178560), StringTable.Strings.Lookup(178574));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 37)
                {
                    // Code 37 ends the block of thirties. Codes 38 to 40 match no test and reach
                    // the fallback branch, which writes a single midpoint entry.
                    writer.WriteStartElement(StringTable.Strings.Lookup(178588));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178600));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178614), StringTable.Strings.Lookup(178626));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178632), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178646));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178660), StringTable.Strings.Lookup(178672));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178678), StringTable.Strings.Lookup(178692));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178704));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178716));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178730), StringTable.Strings.Lookup(178742));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178748), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178762));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178776), StringTable.Strings.Lookup(178788));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178794), StringTable.Strings.Lookup(178808));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178820));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178832));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178846), StringTable.Strings.Lookup(178858));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178864), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178878));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178892), StringTable.Strings.Lookup(178904));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178910), StringTable.Strings.Lookup(178924));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178934));
                    writer.WriteStartElement(StringTable.Strings.Lookup(178946));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178960), StringTable.Strings.Lookup(178972));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(178978), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(178992));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179006), StringTable.Strings.Lookup(179018));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179024), StringTable.Strings.Lookup(179038));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179050));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179062));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179076), StringTable.Strings.Lookup(179088));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179094), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179108));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179122), StringTable.Strings.Lookup(179134));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179140), StringTable.Strings.Lookup(179154));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 41)
                {
                    // Codes 41 to 47 repeat the five-entry layout of the thirties with another
                    // range of lookup keys. For length 40, code 41 writes 5, 10, 20, 30 and 35,
                    // then 40.
                    writer.WriteStartElement(StringTable.Strings.Lookup(179166));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179178));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179192), StringTable.Strings.Lookup(179204));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179210), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179224));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179238), StringTable.Strings.Lookup(179250));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179256), StringTable.Strings.Lookup(179270));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179282));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179294));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179308), StringTable.Strings.Lookup(179320));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179326), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179340));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179354), StringTable.Strings.Lookup(179366));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179372), StringTable.Strings.Lookup(179386));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179398));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179410));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179424), StringTable.Strings.Lookup(179436));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179442), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179456));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179470), StringTable.Strings.Lookup(179482));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179488), StringTable.Strings.Lookup(179502));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179512));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179524));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179538), StringTable.Strings.Lookup(179550));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179556), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179570));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179584), StringTable.Strings.Lookup(179596));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179602), StringTable.Strings.Lookup(179616));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179628));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179640));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179654), StringTable.Strings.Lookup(179666));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179672), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179686));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179700), StringTable.Strings.Lookup(179712));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179718), StringTable.Strings.Lookup(179732));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 42)
                {
                    // Code 42, five-entry layout. Each test compares layout with a distinct
                    // constant, so at most one can match and reordering the tests would not change
                    // the output. Code 42 matches after 22 failed comparisons.
                    writer.WriteStartElement(StringTable.Strings.Lookup(179744));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179756));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179770), StringTable.Strings.Lookup(179782));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179788), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179802));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179816), StringTable.Strings.Lookup(179828));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179834), StringTable.Strings.Lookup(179848));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179860));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179872));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179886), StringTable.Strings.Lookup(179898));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179904), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179918));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179932), StringTable.Strings.Lookup(179944));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(179950), StringTable.Strings.Lookup(179964));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(179976));
                    writer.WriteStartElement(StringTable.Strings.Lookup(179988));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180002), StringTable.Strings.Lookup(180014));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180020), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180034));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180048), StringTable.Strings.Lookup(180060));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180066), StringTable.Strings.Lookup(180080));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180090));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180102));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180116), StringTable.Strings.Lookup(180128));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180134), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180148));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180162), StringTable.Strings.Lookup(180174));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180180), StringTable.Strings.Lookup(180194));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180206));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180218));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180232), StringTable.Strings.Lookup(180244));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180250), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180264));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180278), StringTable.Strings.Lookup(180290));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180296), StringTable.Strings.Lookup(180310));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 43)
                {
                    // Code 43, five-entry layout. For length 1 its positions are 0.125, 0.25, 0.5,
                    // 0.75 and 0.875.
                    writer.WriteStartElement(StringTable.Strings.Lookup(180322));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180334));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180348), StringTable.Strings.Lookup(180360));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180366), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180380));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180394), StringTable.Strings.Lookup(180406));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180412), StringTable.Strings.Lookup(180426));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180438));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180450));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180464), StringTable.Strings.Lookup(180476));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180482), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180496));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180510), StringTable.Strings.Lookup(180522));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180528), StringTable.Strings.Lookup(180542));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180554));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180566));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180580), StringTable.Strings.Lookup(180592));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180598), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180612));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180626), StringTable.Strings.Lookup(180638));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180644), StringTable.Strings.Lookup(180658));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180668));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180680));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180694), StringTable.Strings.Lookup(180706));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180712), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180726));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180740), StringTable.Strings.Lookup(180752));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180758), StringTable.Strings.Lookup(180772));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180784));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180796));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180810), StringTable.Strings.Lookup(180822));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180828), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180842));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180856), StringTable.Strings.Lookup(180868));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180874), StringTable.Strings.Lookup(180888));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 44)
                {
                    // Code 44, five-entry layout under its own keys. Like every branch, it leaves
                    // the entry container open; the shared code after the chain depends on that.
                    writer.WriteStartElement(StringTable.Strings.Lookup(180900));
                    writer.WriteStartElement(StringTable.Strings.Lookup(180912));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180926), StringTable.Strings.Lookup(180938));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180944), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(180958));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180972), StringTable.Strings.Lookup(180984));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(180990), StringTable.Strings.Lookup(181004));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181016));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181028));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181042), StringTable.Strings.Lookup(181054));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181060), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181074));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181088), StringTable.Strings.Lookup(181100));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181106), StringTable.Strings.Lookup(181120));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181132));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181144));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181158), StringTable.Strings.Lookup(181170));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181176), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181190));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181204), StringTable.Strings.Lookup(181216));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181222), StringTable.Strings.Lookup(181236));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181246));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181258));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181272), StringTable.Strings.Lookup(181284));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181290), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181304));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181318), StringTable.Strings.Lookup(181330));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181336), StringTable.Strings.Lookup(181350));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181362));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181388), StringTable.Strings.Lookup(181400));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181406), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181420));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181434), StringTable.Strings.Lookup(181446));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181452), StringTable.Strings.Lookup(181466));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 45)
                {
                    // Code 45, five-entry layout. Any code above 47, such as 48 or 100, fails
                    // every test and gets the fallback's single midpoint entry.
                    writer.WriteStartElement(StringTable.Strings.Lookup(181478));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181490));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181504), StringTable.Strings.Lookup(181516));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181522), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181536));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181550), StringTable.Strings.Lookup(181562));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181568), StringTable.Strings.Lookup(181582));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181594));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181606));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181620), StringTable.Strings.Lookup(181632));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181638), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181652));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181666), StringTable.Strings.Lookup(181678));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181684), StringTable.Strings.Lookup(181698));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181710));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181722));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181736), StringTable.Strings.Lookup(181748));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181754), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181768));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181782), StringTable.Strings.Lookup(181794));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181800), StringTable.Strings.Lookup(181814));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181824));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181836));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181850), StringTable.Strings.Lookup(181862));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181868), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181882));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181896), StringTable.Strings.Lookup(181908));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181914), StringTable.Strings.Lookup(181928));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181940));
                    writer.WriteStartElement(StringTable.Strings.Lookup(181952));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181966), StringTable.Strings.Lookup(181978));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(181984), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(181998));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182012), StringTable.Strings.Lookup(182024));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182030), StringTable.Strings.Lookup(182044));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 46)
                {
                    // Code 46, five-entry layout. For length 64 the entries are 8, 16, 32, 48 and
                    // 56, then 64.
                    writer.WriteStartElement(StringTable.Strings.Lookup(182058));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182070));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182084), StringTable.Strings.Lookup(182096));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182102), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182116));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182130), StringTable.Strings.Lookup(182142));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182148), StringTable.Strings.Lookup(182162));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182174));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182186));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182200), StringTable.Strings.Lookup(182212));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182218), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182232));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182246), StringTable.Strings.Lookup(182258));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182264), StringTable.Strings.Lookup(182278));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182290));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182302));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182316), StringTable.Strings.Lookup(182328));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182334), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182348));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182362), StringTable.Strings.Lookup(182374));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182380), StringTable.Strings.Lookup(182394));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182404));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182416));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182430), StringTable.Strings.Lookup(182442));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182448), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182462));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182476), StringTable.Strings.Lookup(182488));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182494), StringTable.Strings.Lookup(182508));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182520));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182532));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182546), StringTable.Strings.Lookup(182558));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182564), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182578));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182592), StringTable.Strings.Lookup(182604));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182610), StringTable.Strings.Lookup(182624));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else if (layout == 47)
                {
                    // Code 47 is the highest code the chain recognises; the final else follows it.
                    writer.WriteStartElement(StringTable.Strings.Lookup(182634));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182646));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182660), StringTable.Strings.Lookup(182672));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182678), HelperMethods.ConvertDoubleToString((length * 0.125)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182692));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182706), StringTable.Strings.Lookup(182718));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182724), StringTable.Strings.Lookup(182738));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182750));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182762));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182776), StringTable.Strings.Lookup(182788));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182794), HelperMethods.ConvertDoubleToString((length * 0.25)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182808));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182822), StringTable.Strings.Lookup(182834));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182840), StringTable.Strings.Lookup(182854));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182866));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182878));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182892), StringTable.Strings.Lookup(182904));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182910), HelperMethods.ConvertDoubleToString((length * 0.5)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182924));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182938), StringTable.Strings.Lookup(182950));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(182956), StringTable.Strings.Lookup(182970));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(182980));
                    writer.WriteStartElement(StringTable.Strings.Lookup(182992));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183006), StringTable.Strings.Lookup(183018));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183024), HelperMethods.ConvertDoubleToString((length * 0.75)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(183038));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183052), StringTable.Strings.Lookup(183064));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183070), StringTable.Strings.Lookup(183084));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(183096));
                    writer.WriteStartElement(StringTable.Strings.Lookup(183108));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183122), StringTable.Strings.Lookup(183134));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183140), HelperMethods.ConvertDoubleToString((length * 0.875)));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(183154));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183168), StringTable.Strings.Lookup(183180));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183186), StringTable.Strings.Lookup(183200));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else
                {
                    // Any code not matched by the chain lands here and gets a single entry at the
                    // middle. That includes zero, negative numbers, gaps such as 18 to 20 or 28 to
                    // 30. No code is rejected, so an unknown layout still gives a
                    // well-formed section.
                    writer.WriteStartElement(StringTable.Strings.Lookup(183212));
                    // The fallback's one entry has the same wrapper-and-two-children shape as the
                    // listed branches, so the closing code after the chain sees the same depth.
                    writer.WriteStartElement(StringTable.Strings.Lookup(183224));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183238), StringTable.Strings.Lookup(183250));
                    // length / 2 divides a double by the int 2, which C# promotes to double, so no
                    // integer division takes place. Length 7 gives 3.5, the same result as the
                    // length * 0.5 used by other branches.
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183256), HelperMethods.ConvertDoubleToString(length / 2));
                    writer.WriteEndElement();
                    writer.WriteStartElement(StringTable.Strings.Lookup(183270));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183284), StringTable.Strings.Lookup(183296));
                    writer.WriteAttributeString(StringTable.Strings.Lookup(183302), StringTable.Strings.Lookup(183316));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                // Written for every layout code after whichever branch ran: the final entry, whose
                // position is length unscaled. It has the same wrapper-and-two-children shape. For
                // a non-negative length it carries the largest position in the container.
                writer.WriteStartElement(StringTable.Strings.Lookup(183326));
                writer.WriteStartElement(StringTable.Strings.Lookup(183338));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183352), StringTable.Strings.Lookup(183364));
                // Passes length itself, so this is the only entry whose position is not scaled.
                // NaN or infinite lengths reach HelperMethods.ConvertDoubleToString here
                // unchanged, as they do, after multiplication, for every scaled position.
                writer.WriteAttributeString(StringTable.Strings.Lookup(183370), HelperMethods.ConvertDoubleToString(length));
                writer.WriteEndElement();
                writer.WriteStartElement(StringTable.Strings.Lookup(183384));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183398), StringTable.Strings.Lookup(183410));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183416), StringTable.Strings.Lookup(183430));
                writer.WriteEndElement();
                // Ends the closing entry's wrapper, returning the writer to container depth for
                // the next end call.
                writer.WriteEndElement();
                // Ends the entry container opened in the header. From here the writer is directly
                // inside the outer element again, so the four elements below are siblings of the
                // container, not entries.
                writer.WriteEndElement();
                // First of four trailing elements. Each has exactly two attributes and no
                // children, and each is closed before the next one starts.
                writer.WriteStartElement(StringTable.Strings.Lookup(183436));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183450), StringTable.Strings.Lookup(183462));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183474), StringTable.Strings.Lookup(183488));
                writer.WriteEndElement();
                writer.WriteStartElement(StringTable.Strings.Lookup(183494));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183508), StringTable.Strings.Lookup(183520));
                // The second and last place where length reaches the output unscaled, here as an
                // attribute of a trailing element outside the entry container.
                writer.WriteAttributeString(StringTable.Strings.Lookup(183532), HelperMethods.ConvertDoubleToString((length)));
                writer.WriteEndElement();
                // Third trailing element, with constant attributes only.
                writer.WriteStartElement(StringTable.Strings.Lookup(183546));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183560), StringTable.Strings.Lookup(183572));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183584), StringTable.Strings.Lookup(183598));
                writer.WriteEndElement();
                // Fourth trailing element, also with constant attributes. Its end call returns the
                // writer to the outer element.
                writer.WriteStartElement(StringTable.Strings.Lookup(183604));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183618), StringTable.Strings.Lookup(183630));
                writer.WriteAttributeString(StringTable.Strings.Lookup(183642), StringTable.Strings.Lookup(183656));
                writer.WriteEndElement();
                // Ends the outer element opened first. On the success path the method closes every
                // element it opened, for any layout code.
                writer.WriteEndElement();
            }
            catch (System.Exception ex)
            {
                // The catch takes any System.Exception: writer errors, failed lookups and
                // formatting errors alike. It writes two log entries, first a fixed message from
                // the string table, then the exception's own message. It does not rethrow, so the
                // caller learns of the failure only through Fire_WriteLog, and elements opened
                // before the exception stay open in the writer.
                Fire_WriteLog(this, StringTable.Strings.Lookup(183662), true);
                // Only ex.Message is logged; the exception's type, inner exception and stack trace
                // are not passed on.
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
