/*
 * Holds the format identifiers, file signatures, EDL line templates and lookup lists used to
 * recognise session files and label formats. GetType and GetFileFormatDescriptionIndex open a file
 * and read its first line, or its first two when the first is an XML declaration. They test that
 * text against the signature strings in a fixed order and return a format name, or that name's
 * position in the description list. The description, icon, target-extension and conversion-target
 * lists are built once from StringTable lookups while the class initializes. The getters hand out
 * those same shared instances. GetTargetProjectID maps a project's exact type to a description
 * position, CanConvert judges a pair of integer indices, and GetAudioFormatDescription turns audio
 * file type codes into display names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using BraviBex.Audio_Formats;

namespace BraviBex.Model
{
    /// <summary>
    /// Every member is static. The static field initializers run StringTable lookups the first time
    /// a static field or method is touched, so a lookup that throws turns into a
    /// TypeInitializationException on that and every later use of the class (const members are not
    /// affected).
    /// </summary>
    public class FormatInfo
    {
        /// <summary>
        /// Path.GetExtension returns only the last dotted part of a name, so for "mix.apple.xml" it
        /// gives ".xml" and can never return AppleXMLExtension or SteinbergXMLExtension.
        /// </summary>
        public const string SamExtension = ".edl";
        public const string SoundScapeExtension = ".arr";
        public const string ProToolsExtension = ".ptf";
        public const string AppleXMLExtension = ".apple.xml";
        public const string SteinbergXMLExtension = ".steinberg.xml";
        /// <summary>
        /// IDs and display strings come in pairs. PT74 and PT70 have no strings of their own and
        /// share FormatStringProTools7.
        /// </summary>
        public const string FormatIDProTools74 = "PT74";
        public const string FormatIDProTools70 = "PT70";
        public const string FormatStringProTools7 = "ProTools 7.x";
        public const string FormatIDProTools8 = "PT80";
        public const string FormatStringProTools8 = "ProTools 8.x";
        public const string FormatIDProTools9 = "PT90";
        public const string FormatStringProTools9 = "ProTools 9.x";
        public const string FormatIDProTools10 = "PT100";
        public const string FormatStringProTools10 = "ProTools 10.x";
        public const string FormatIDProTools51 = "PT51";
        public const string FormatStringProTools51 = "ProTools 5.1 - 6.9";
        public const string FormatIDSteinbergXML = "SteinbergXML";
        /// <summary>
        /// GetType returns this ID, through SteinbergXMLptx, for .ptx files instead of the display
        /// string FormatStringSteinbergXML, so a caller comparing its result has to accept both
        /// values.
        /// </summary>
        public const string FormatIDSteinbergXMLH = "SteinbergXMLH";
        /// <summary>
        /// What GetType answers for a Steinberg XML file saved as .ptx, the HTML-encoded variant.
        /// </summary>
        public const string SteinbergXMLptx = FormatIDSteinbergXMLH;
        public const string FormatStringSteinbergXML = "Steinberg XML";
        public const string FormatIDSteinbergNative = "SteinbergNative";
        public const string FormatStringCubase = "Cubase";
        public const string FormatStringNuendo = "Nuendo";
        /// <summary>
        /// GetTargetProjectID maps the SteinbergXML project type to the Cubase string, not to
        /// FormatStringSteinbergXML.
        /// </summary>
        public const string SteinbergNativeCubase = FormatStringCubase;
        public const string SteinbergNativeNuendo = FormatStringNuendo;
        public const string FormatIDLogic = "Logic";
        public const string FormatIDFinalCutPro = "FCP";
        public const string FormatStringAppleXML = "Apple XML";
        public const string FormatIDSamplitude = "SAM14";
        public const string FormatStringSSamplitude = "Samplitude";
        public const string FormatIDSoundScape = "SSC";
        public const string FormatStringSSoundScape = "Soundscape";
        public const string FormatIDSoundScape_Native = "SSCV6x";
        public const string FormatStringSSoundScape_Native = "Soundscape v6.x";
        /// <summary>
        /// ID and display string share the same text. GetType returns it when the first line
        /// contains the upper-case SonarFormat, because Contains is case-sensitive.
        /// </summary>
        public const string FormatIDSonar = "Sonar";
        public const string FormatStringSonar = "Sonar";
        /// <summary>
        /// Both constants have the same text, so a value set from one compares equal to the other.
        /// </summary>
        public const string AudioFormatUnchanged = "Unchanged";
        public const string Unchanged = "Unchanged";
        public const string FortyEightBit = "48 Bit";

        /// <summary>
        /// Static initializers run in textual order, so IconPath must stay above
        /// BraviBexIconDefaultPath and KnowFileFormatIcons. If it came after them, they would be
        /// built without the folder prefix, since a null string concatenates as empty. The path is
        /// relative and resolves against the process's current directory.
        /// </summary>
        private static string IconPath = "Images" + Path.DirectorySeparatorChar;

        private static string BraviBexIconDefaultPath = IconPath + "BraviBex_Default.ico";

        /// <summary>
        /// This is the list of all Formats that are known to BraviBex.
        /// </summary>
        private static readonly string[] KnownExtensions = new string[] {
                                                             ".edl",
                                                             ".arr",
                                                             ".ptf",
                                                             ".apple.xml",
                                                             ".steinberg.xml", 
                                                             ".sec" };

        /// <summary>
        /// This is the list of all different Format Descriptions that are known to BraviBex.
        /// </summary>
        private static readonly List<String> KnownFileTypeDescriptions = new List<String>(new string[] {
                                                             StringTable.Strings.Lookup(3420),
                                                             StringTable.Strings.Lookup(3454),
                                                             StringTable.Strings.Lookup(3474),
                                                             StringTable.Strings.Lookup(3496),
                                                             StringTable.Strings.Lookup(3520),
                                                             StringTable.Strings.Lookup(3544) });

        /// <summary>
        /// This is the list of the different icons that belong to the KnownFileTypeDescriptions
        /// </summary>
        private static readonly String[] KnowFileFormatIcons = new String[] {
                                                             IconPath + StringTable.Strings.Lookup(3852),
                                                             IconPath + StringTable.Strings.Lookup(3870),
                                                             IconPath + StringTable.Strings.Lookup(3890),
                                                             IconPath + StringTable.Strings.Lookup(3910),
                                                             IconPath + StringTable.Strings.Lookup(3930),
                                                             IconPath + StringTable.Strings.Lookup(3948)};

        /// <summary>
        /// This is the list of all extensions that can be used as targets for conversion.
        /// </summary>
        private static readonly string[] TargetExtensions = new string[] {
                                                             StringTable.Strings.Lookup(3968),
                                                             StringTable.Strings.Lookup(3980),
                                                             StringTable.Strings.Lookup(3992),
                                                             StringTable.Strings.Lookup(4016),
                                                             StringTable.Strings.Lookup(4028),
                                                             StringTable.Strings.Lookup(4040)};


        /// <summary>
        /// The List of all targets for conversion.
        /// </summary>
        private static readonly string[] ConversionTargetFormats = new string[] {
                                                             StringTable.Strings.Lookup(3574),
                                                             StringTable.Strings.Lookup(3628),
                                                             StringTable.Strings.Lookup(3672),
                                                             StringTable.Strings.Lookup(3710),
                                                             StringTable.Strings.Lookup(3758),
                                                             StringTable.Strings.Lookup(3806)};

        /// <summary>
        /// The List constructor copies the array's contents at initialization, so this field must
        /// stay below ConversionTargetFormats. Afterwards the list and the array are separate, and
        /// a write to one does not show in the other. The lookup-built lists above all have six
        /// entries and are read by position, so entry i of one goes with entry i of the other.
        /// </summary>
        private static readonly List<String> ConversionTargets = new List<string>(ConversionTargetFormats);

        /// <summary>
        /// GetType looks for this text anywhere in the first line, with exact spacing and case. It
        /// is a mutable public static, so assigning it at runtime changes detection for every later
        /// call.
        /// </summary>
        public static string DVisionIdentifier = "A      NAME         TYPE          FORMAT     CHAN FIELD  C IN            C OUT        SPARE";
        /// <summary>
        /// Checked right after DVisionIdentifier and gives the same Samplitude answer.
        /// </summary>
        public static string SeekEdlIdentifier = "A      NAME         TYPE          FORMAT     CHAN FIELD  CODE this.TimeCodeValue      C OUT        SPARE";

        /// <summary>
        /// All three EDL headers lead to FormatStringSSamplitude, so swapping their order in
        /// GetType does not change any result.
        /// </summary>
        public static string SamplitudeEdlIdentifier = "A      NAME         TYPE          FORMAT     CHAN FIELD  CODE          C OUT        M1 FILE                                            M1 CHAN     M1 ATTRIBUTES";

        /// <summary>
        /// Composite format with placeholders {0} through {666}. String.Format needs at least 667
        /// arguments here, or it throws FormatException.
        /// </summary>
        public static string SamEdlLineA = @"A      NAME         TYPE          FORMAT     {0} C {1}            {2}        {3}  {4}  {5}    {6}      {7}      {8}      {9}      {10}     {11}     {12}     {13}     {14}     {15}     {16}     {17}     {18}     {19}     {20}     {21}     {22}     {23}     {24}     {25}     {26}     {27}     {28}     {29}     {30}     {31}     {32}     {33}     {34}     {35}     {36}     {37}     {38}     {39}     {40}      {41}     {42}     {43}     {44}     {45}     {46}     {47}     {48}     {49}     {50}     {51}     {52}     {53}     {54}     {55}     {56}     {57}     {58}     {59}     {60}     {61}     {62}     {63}     {64}     {65}     {66}     {67}     {68}     {69}     {70}     {71}     {72}     {73}     {74}     {75}     {76}     {77}     {78}     {79}     {80}     {81}     {82}     {83}     {84}     {85}     {86}     {87}     {88}     {89}     {90}     {91}     {92}     {93}     {94}     {95}     {96}     {97}     {98}     {99} {100}   {101} {102}    {103}   {104}   {105} P {106} {107}   {108}   {109} P {110} {111}   {112}   {113} P {114} {115}   {116}   {117} P {118} {119}   {120}   {121} P {122} {123}   {124}   {125} P {126} {127}   {128}   {129} P {130} {131}   {132}   {133} P {134} {135}   {136}   {137} P {138} {139}   {140}   {141} P {142} {143}   {144}   {145} P {146} {147}   {148}   {149} P {150} {151}   {152}   {153} P {154} {155}   {156}   {157} P {158} {159}   {160}   {161} P {162} {163}   {164}   {165} P {166} {167}   {168}   {169} P {170} {171}   {172}   {173} P {174} {175}   {176}   {177} P {178} {179}   {180}   {181} P {182} {183}   {184}   {185} P {186} {187}   {188}   {189} P {190} {191}   {192}   {193} P {194} {195}   {196}   {197} P {198} {199}   {200}   {201} P {202} {203}   {204}   {205} P {206} {207}   {208}   {209} P {210} {211}   {212}   {213} P {214} {215}   {216}   {217} P {218} {219}   {220}   {221} P {222} {223}   {224}   {225} P {226} {227}   {228}   {229} P {230} {231}   {232}   {233} P {234} {235}   {236}   {237} P {238} {239}   {240}   {241} P {242} {243}   {244}   {245} P {246} {247}   {248}   {249} P {250} {251}   {252}   {253} P {254} {255}   {256}   {257} P {258} {259}   {260}   {261} P {262} {263}   {264}   {265} P {266} {267}   {268}   {269} P {270} {271}   {272}   {273} P {274} {275}   {276}   {277} P {278} {279}   {280}   {281} P {282} {283}   {284}   {285} P {286} {287}   {288}   {289} P {290} {291}   {292}   {293} P {294} {295}   {296}   {297} P {298} {299}   {300}   {301} P {302} {303}   {304}   {305} P {306} {307}   {308}   {309} P {310} {311}   {312}   {313} P {314} {315}   {316}   {317} P {318} {319}   {320}   {321} P {322} {323}   {324}   {325} P {326} {327}   {328}   {329} P {330} {331}   {332}   {333} P {334} {335}   {336}   {337} P {338} {339}   {340}   {341} P {342} {343}   {344}   {345} P {346} {347}   {348}   {349} P {350} {351}   {352}   {353} P {354} {355}   {356}   {357} P {358} {359}   {360}   {361} P {362} {363}   {364}   {365} P {366} {367}   {368}   {369} P {370} {371}   {372}   {373} P {374} {375}   {376}   {377} P {378} {379}   {380}   {381} P {382} {383}   {384}   {385} P {386} {387}   {388}   {389} P {390} {391}   {392}   {393} P {394} {395}   {396}   {397} P {398} {399}   {400}   {401} P {402} {403}   {404}   {405} P {406} {407}   {408}   {409} P {410} {411}   {412}   {413} P {414} {415}   {416}   {417} P {418} {419}   {420}   {421} P {422} {423}   {424}   {425} P {426} {427}   {428}   {429} P {430} {431}   {432}   {433} P {434} {435}   {436}   {437} P {438} {439}   {440}   {441} P {442} {443}   {444}   {445} P {446} {447}   {448}   {449} P {450} {451}   {452}   {453} P {454} {455}   {456}   {457} P {458} {459}   {460}   {461} P {462} {463}   {464}   {465} P {466} {467}   {468}   {469} P {470} {471}   {472}   {473} P {474} {475}   {476}   {477} P {478} {479}   {480}   {481} P {482} {483}   {484}   {485} P {486} {487}   {488}   {489} P {490} {491}   {492}   {493} P {494} {495}   {496}   {497} P {498} {499}   {500}   {501} P {502} {503}   {504}   {505} P {506} {507}   {508}   {509} P {510} {511}   {512}   {513} P {514} {515}   {516}   {517} P {518} {519}   {520}   {521} P {522} {523}   {524}   {525} P {526} {527}   {528}   {529} P {530} {531}   {532}   {533} P {534} {535}   {536}   {537} P {538} {539}   {540}   {541} P {542} {543}   {544}   {545} P {546} {547}   {548}   {549} P {550} {551}   {552}   {553} P {554} {555}   {556}   {557} P {558} {559}   {560}   {561} P {562} {563}   {564}   {565} P {566} {567}   {568}   {569} P {570} {571}   {572}   {573} P {574} {575}   {576}   {577} P {578} {579}   {580}   {581} P {582} {583}   {584}   {585} P {586} {587}   {588}   {589} P {590} {591}   {592}   {593} P {594} {595}   {596}   {597} P {598} {599}   {600}   {601} P {602} {603}   {604}   {605} P {606} {607}   {608}   {609} P {610} {611}   {612}   {613} P {614} {615}   {616}   {617} P {618} {619}   {620}   {621} P {622} {623}   {624}   {625} P {626} {627}   {628}   {629} P {630} {631}   {632}   {633} P {634} {635}   {636}   {637} P {638} {639}   {640}   {641} P {642} {643}   {644}   {645} P {646} {647}   {648}   {649} P {650} {651}   {652}   {653} P {654} {655}   {656}   {657} P {658} {659}   {660}   {661} prev {662}  {663}     {664}   {665}     {666} ";
        /// <summary>
        /// Doubled braces are literal braces, and :00 pads to two digits. With arguments 1 to 8 and
        /// "x", the output is "{01:02:03:04} {[{05:06:07:08} x".
        /// </summary>
        public static string SamEdlLineBSeperator = @"{{{0:00}:{1:00}:{2:00}:{3:00}}} {{[{{{4:00}:{5:00}:{6:00}:{7:00}}} {8}";
        /// <summary>
        /// The V and P variants differ only in spacing, which sets the column where the argument
        /// lands.
        /// </summary>
        public static string SamEdlLineV1 = @"V {0}";
        public static string SamEdlLineV2 = @"V     {0}";
        public static string SamEdlLineP1 = "P  {0}     {1} SPHASE         ON";
        public static string SamEdlLineP2 = "P   {0}    {1} SPHASE         ON";
        /// <summary>
        /// Formats the same way as SamEdlLineBSeperator. Arguments 1 to 8 give "{01:02:03:04}
        /// {05:06:07:08} DOLBY_A", and the padding and the ninth argument follow.
        /// </summary>
        public static string SamEdlLineVPSeperator = @"{{{0:00}:{1:00}:{2:00}:{3:00}}} {{{4:00}:{5:00}:{6:00}:{7:00}}} DOLBY_A         MONO_MODE                 {8}";
        /// <summary>
        /// Placeholders 8 and 9 come first in the text, so the argument order differs from the
        /// column order. For example, {1:0.000} turns 1.5 into "1.500", {5:0.0} turns 3 into "3.0",
        /// and {6:0.#####E+000} turns 12345 into "1.2345E+004".
        /// </summary>
        public static string SamEdlLineM1 = @"M1 {8}  {9}                                                   x {0} {1:0.000}    {2}    {3}    {4} {5:0.0} {6:0.#####E+000} {7} -inf.dB";
        /// <summary>
        /// Unlike the templates around it, this one comes from a StringTable lookup made during
        /// type initialization.
        /// </summary>
        public static string SamEdlLineM2Seperator = StringTable.Strings.Lookup(5368);

        /// <summary>
        /// Starts of the EDL lines that SAMplitude reads and writes.
        /// </summary>
        public static string SamEdlLineVer = "EDL-Version";
        /// <summary>
        /// The padding before each colon is part of the text, so a line matches only if its spacing
        /// is the same.
        /// </summary>
        public static string SamEdlLineSourceFile = "Source-File      :";
        public static string SamEdlLineTitle = "Title:";
        public static string SamEdlLineSyncRate = "Sync-Rate      :";
        public static string SamEdlLineOutputChannels = "Output-Channels:";
        public static string SamEdlLineSourceFiles = "Source-Files     :";
        public static string SamEdlLineTrack = "[Track";
        public static string SamEdlLineDashRow = "----";
        public static string SamplitudeTrackIdentifierVolumePoints = "[Volume Track";
        public static string SamplitudeTrackIdentifierPanPoints = "[Pan Track";
        /// <summary>
        /// "[Marker]" begins with "[Marker", so a StartsWith or Contains test for
        /// SamplitudeIdentifierMarker also accepts a SamEdlLineMarkerOne line. To tell them apart,
        /// test the exact one first.
        /// </summary>
        public static string SamplitudeIdentifierMarker = "[Marker";
        public static string SamEdlLineMarkerOne = "[Marker]";

        /// <summary>
        /// When GetType and GetFileFormatDescriptionIndex find this text in the first line, they
        /// treat the file as Samplitude.
        /// </summary>
        public static string CoolNessIdentifier = "CoolNess";
        public static string Audition20Identifier = "Adobe Audition 2.0";
        public static string Audition15Identifier = "Adobe Audition 1.5";
        public static string Audition10Identifier = "Adobe Audition 1.0";
        public static string CoolEdit21Identifier = "Cool Edit 2.1";
        public static string CoolEdit20Identifier = "Cool Edit 2.0";
        public static string CoolEdit10Identifier = "Cool Edit 1.0";

        /// <summary>
        /// "SSCV2" and "SSCV3" both contain "SSCV", so GetType must test SoundScapeFileFormatV2
        /// before SoundScapeFileFormat_Native. Reversing that order would report V2 files as the
        /// native format.
        /// </summary>
        public static string SoundScapeFileFormatV2 = "SSCV2";
        public static string SoundScapeFileFormat_Native = "SSCV";
        /// <summary>
        /// The 8-byte arrange file versions: the header GetType looks for, then the version number
        /// (Soundscape.Load takes a "1.0" version as its own).
        /// </summary>
        public static string ArrangeFileFormatVersion = "SSCV21.0";
        /// <summary>
        /// The space after SSCV means a line holding "SSCV 2.5" misses "SSCV2" and lands on the
        /// native answer. "SSCV33.0" contains "SSCV3" and reaches that same native answer.
        /// </summary>
        public static string ArrangeFileFormatVersion_Native = "SSCV 2.5";
        public static string ArrangeFileFormatVersion_30 = "SSCV33.0";
        public static string SoundScapeFileFormatV3 = "SSCV3";

        /// <summary>
        /// Version tag of Soundscape v6.6 arrange files, matched within the first 8 bytes.
        /// </summary>
        public static string VasoFileFormatV66 = "VASO_V66";

        /// <summary>
        /// Several labels contain others: "29.97 DF" contains "29.97", "HD 30 DF" contains "HD 30"
        /// and "30", and "60 DF" contains "60". Any substring comparison must test the longer label
        /// first.
        /// </summary>
        public const string VASOAbsoluteTimeCode = "Absolute";
        public const string VASOMinuteTimeCode = "Minutes";
        public const string VASOTimeCode23_976 = "23.976";
        public const string VASOTimeCode23_98 = "23.98";
        public const string VASOTimeCode24 = "24";
        public const string VASOTimeCode25 = "25";
        public const string VASOTimeCode29_97Drop = "29.97 DF";
        public const string VASOTimeCode29_97NonDrop = "29.97";
        public const string VASOTimeCode30 = "30";
        public const string VASOHDTimeCode30Drop = "HD 30 DF";
        public const string VASOHDTimeCode30NonDrop = "HD 30";
        public const string VASOTimeCode47_95 = "47.95";
        public const string VASOTimeCode60Drop = "60 DF";
        public const string VASOTimeCode60 = "60";

        /// <summary>
        /// The appended '\0' makes the value 25 characters long, so it matches only where a null
        /// character directly follows the version text.
        /// </summary>
        public static string TakeFileFormatVersion = "TakeFileFormatVersion_20" + '\0';

        /// <summary>
        /// GetType reports a first line containing this text as FormatStringProTools7.
        /// </summary>
        public static string ProToolsEncryptedFormat = "SessionFileFormatVersion_301";

        /// <summary>
        /// The embedded \n makes the message display as two lines.
        /// </summary>
        public static string TickBasedMessage = "This is a tick based session file.\nPlease save a bar|beat based file in Pro Tools before proceeding.";

        /// <summary>
        /// Must appear exactly, with double quotes and this encoding name. File.OpenText strips a
        /// byte order mark, so a BOM does not break the match, but a single-quoted declaration does
        /// not match. That file then goes through the later checks on the first line alone.
        /// </summary>
        public static string XMLFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        /// <summary>
        /// In a verbatim string "" is one quote character, so the value is: plist version="1.0".
        /// </summary>
        public static string AppleXMLFormat = @"plist version=""1.0""";
        /// <summary>
        /// Tested on the second line after an XML declaration, and also on the first line when
        /// there is no declaration.
        /// </summary>
        public static string SteinbergXMLFormat = "allocxml";

        
        public static long offset = 24;

        public static string SonarFormat = "SONAR";

        /// <summary>
        /// Returns the static array itself, not a copy, so changes a caller makes to its elements
        /// are seen by every later caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string[] GetKnownExtensions()
        {
            return KnownExtensions;
        }

        /// <summary>
        /// Returns the shared array built from StringTable lookups at type initialization.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string[] GetTargetExtensions()
        {
            return TargetExtensions;
        }

        /// <summary>
        /// Returns the array that ConversionTargets was copied from. Element changes here do not
        /// reach the list from GetConversionTargetFormatsInList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string[] GetConversionTargetFormats()
        {
            return ConversionTargetFormats;
        }

        /// <summary>
        /// Returns the shared list. Adding or removing entries shifts the indices that
        /// GetTargetProjectID and GetFileFormatDescriptionIndex compute with IndexOf.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetKnownFileFormatDescriptions()
        {
            return KnownFileTypeDescriptions;
        }

        /// <summary>
        /// Each path is IconPath plus a looked-up file name, so it is relative to the current
        /// directory.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string[] GetKnowFileFormatIcons()
        {
            return KnowFileFormatIcons;
        }

        /// <summary>
        /// Returns the shared List copy, so Add or Remove by a caller changes the result for
        /// everyone.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetConversionTargetFormatsInList()
        {
            return ConversionTargets;
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of one of these types gets -1. A null
        /// project throws NullReferenceException. A listed type can still give -1 when its
        /// description string is not in KnownFileTypeDescriptions, because IndexOf returns -1 for a
        /// missing entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetTargetProjectID(BraviBex.Model.Project project)
        {
            if (project.GetType() == typeof(BraviBex.Formats.Soundscapev6x))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSoundScape_Native);
            else if (project.GetType() == typeof(BraviBex.Formats.ProToolsv7))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringProTools7);
            else if (project.GetType() == typeof(BraviBex.Formats.AppleXML))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringAppleXML);
            else if (project.GetType() == typeof(BraviBex.Formats.SAMplitude))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSamplitude);
            else if (project.GetType() == typeof(BraviBex.Formats.Soundscape))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSoundScape);
            else if (project.GetType() == typeof(BraviBex.Formats.SteinbergXML))
                return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringCubase);
            else return -1;
        }

        /// <summary>
        /// Relative path under IconPath, fixed during type initialization.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetDefaultBraviBexIcon()
        {
            return BraviBexIconDefaultPath;
        }

        /// <summary>
        /// Result is a display string, the ID SteinbergXMLH for .ptx Steinberg files, "unknown
        /// filetype", or an exception's message. Callers cannot tell an error from a format name
        /// except by comparing against the known values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetType(string aFileName)
        {
            // Starts as null so the finally block can tell whether OpenText got as far as creating
            // a reader.
            StreamReader sr = null;
            string sourceextension = string.Empty;
            try
            {
                sr = File.OpenText(aFileName);
                // ReadLine returns null for an empty file. Then every test, including the
                // extension fallback, is skipped and the result is "unknown filetype".
                string s = sr.ReadLine();

                if (s != null)
                {
                    // The first match wins, so order matters. The SSCV tests and the XML
                    // declaration test depend on coming before their broader neighbours.
                    if (s.Contains(FormatInfo.DVisionIdentifier))
                        return FormatInfo.FormatStringSSamplitude;
                    else if (s.Contains(FormatInfo.SeekEdlIdentifier))
                        return FormatInfo.FormatStringSSamplitude;
                    else if (s.Contains(FormatInfo.SamplitudeEdlIdentifier))
                        return FormatInfo.FormatStringSSamplitude;
                    else if (s.Contains(FormatInfo.SoundScapeFileFormatV2))
                        return FormatInfo.FormatStringSSoundScape;
                    else if (s.Contains(FormatInfo.SoundScapeFileFormat_Native) || s.Contains(FormatInfo.SoundScapeFileFormatV3))
                        return FormatInfo.FormatStringSSoundScape_Native;
                    else if (s.Contains(FormatInfo.ProToolsEncryptedFormat))
                        return FormatInfo.FormatStringProTools7;
                    else if (s.Contains(FormatInfo.SonarFormat))
                        return FormatInfo.FormatStringSonar;    
                    else if (s.Contains(FormatInfo.XMLFormat))
                    {
                        // BraviBex only knows about the steinberg file format and the apple xml file format is based on the XML schema.
                        string xmlsecondline = sr.ReadLine();

                        // When the declaration is present but the second line holds neither tag,
                        // control leaves the chain without the extension fallback and ends at
                        // "unknown filetype".
                        if (xmlsecondline.Contains(FormatInfo.SteinbergXMLFormat))
                            return Path.GetExtension(aFileName).ToUpper() == ".PTX" ? FormatInfo.SteinbergXMLptx : FormatInfo.FormatStringSteinbergXML;
                        else if (xmlsecondline.Contains(FormatInfo.AppleXMLFormat))
                            return FormatInfo.FormatStringAppleXML;
                    }
                    else if (s.Contains(FormatInfo.SteinbergXMLFormat))
                        return Path.GetExtension(aFileName).ToUpper() == ".PTX" ? FormatInfo.SteinbergXMLptx : FormatInfo.FormatStringSteinbergXML;
                    else if (s.Contains(FormatInfo.CoolNessIdentifier))
                        return FormatInfo.FormatStringSSamplitude;
                    else if (s.Contains(StringTable.Strings.Lookup(2838)))
                        return StringTable.Strings.Lookup(2854);
                    else
                    {
                        // Reached only when the first line matched none of the signatures. For
                        // "take.daud", GetExtension gives ".daud", ToUpper makes it ".DAUD", and
                        // the result is Samplitude. A name without an extension gives "" and falls
                        // through.
                        sourceextension = Path.GetExtension(aFileName);

                        switch (sourceextension.ToUpper())
                        {
                            case ".EDL":
                                return FormatInfo.FormatStringSSamplitude;
                            case ".DAUD":
                                return FormatInfo.FormatStringSSamplitude;
                        } // switch
                    }
                } // s != NULL

                // Also reached by an XML file whose second line names neither known schema.
                return "unknown filetype";
            }
            catch (FileNotFoundException fnf)
            {
                // FileNotFoundException must be caught before Exception, and both return the
                // message as if it were a format name.
                return fnf.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                // Runs after any return in the try block, so the reader is released on every path.
                // It is null only when OpenText itself failed.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same detection order as GetType, but it does not pick out .ptx Steinberg
        /// files and does not fall back on the file extension. Both an unreadable file and an
        /// unrecognised one give -1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetFileFormatDescriptionIndex(string aFileName)
        {
            StreamReader sr = null;
            string sourceextension = string.Empty;
            try
            {
                sr = File.OpenText(aFileName);
                String s = sr.ReadLine();

                if (s != null)
                {
                    // Each answer is an IndexOf lookup, so it is -1 whenever the chosen string is
                    // missing from KnownFileTypeDescriptions, even though the file was recognised.
                    if (s.Contains(FormatInfo.DVisionIdentifier))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSamplitude);
                    else if (s.Contains(FormatInfo.SeekEdlIdentifier))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSamplitude);
                    else if (s.Contains(FormatInfo.SamplitudeEdlIdentifier))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSamplitude);
                    else if (s.Contains(FormatInfo.SoundScapeFileFormatV2))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSoundScape);
                    else if (s.Contains(FormatInfo.SoundScapeFileFormat_Native) || s.Contains(FormatInfo.SoundScapeFileFormatV3))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSoundScape_Native);
                    else if (s.Contains(FormatInfo.ProToolsEncryptedFormat))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringProTools7);
                    else if (s.Contains(FormatInfo.SonarFormat))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSonar);
                    else if (s.Contains(FormatInfo.XMLFormat))
                    {
                        // BraviBex only knows about the steinberg file format and the apple xml file format is based on the XML schema.
                        string xmlsecondline = sr.ReadLine();

                        // An XML file whose second line names neither schema falls out of the
                        // chain to the -1 below.
                        if (xmlsecondline.Contains(FormatInfo.SteinbergXMLFormat))
                            return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSteinbergXML);
                        else if (xmlsecondline.Contains(FormatInfo.AppleXMLFormat))
                            return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringAppleXML);
                    }
                    else if (s.Contains(FormatInfo.SteinbergXMLFormat))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSteinbergXML);
                    else if (s.Contains(FormatInfo.CoolNessIdentifier))
                        return KnownFileTypeDescriptions.IndexOf(FormatInfo.FormatStringSSamplitude);
                    else if (s.Contains(StringTable.Strings.Lookup(3222)))
                        return KnownFileTypeDescriptions.IndexOf(StringTable.Strings.Lookup(3238));
                } // s != NULL

                // Also the result for an empty file, where ReadLine returned null.
                return -1;
            }
            catch (FileNotFoundException)
            {
                // Errors return -1 as well, so callers see them the same as an unknown format.
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// Worked cases: (2, 2) gives false because the indices match, (0, 4) gives false, and (4,
        /// 0) gives true. Any other pair gives true, including -1 from a failed detection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CanConvert(int sourceIndex, int targetIndex)
        {
            bool retVal = false;

            // If the source and the target format match, the user doesn't want to convert it
            if (sourceIndex == targetIndex)
            {
                retVal = false;
            }
            else
            {
                // Only this one ordered pair is refused, so the reverse direction is still
                // allowed.
                if (sourceIndex == 0 && targetIndex == 4)
                    retVal = false;
                else
                    retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Takes the FileTypes value as an int. Any value not listed below gives "AudioFile".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetAudioFormatDescription(int anID)
        {
            switch (anID)
            {
                    case (int)FileTypes.AIFF :
                    return AIFF.FORMAT_DESCRIPTION;

                    case (int)FileTypes.BWFWAVE :
                    return WaveFileFormats.BroadcastWaveFormat.DefaultChunkId;

                    case (int)FileTypes.TFFV :
                    return SscFormat.FORMAT_DESCRIPTION;

                    case (int)FileTypes.WAVE :
                    return WAVEFile.FORMAT_WAVDESCRIPTION;

                    case (int)FileTypes.WAVEBWF :
                    return WAVEFile.FORMAT_BWFDESCRIPTION;

                    case (int)FileTypes.SDII :
                    return "Sound Designer I";

                    // SDII_MACSD_NEWER has no body of its own and shares the default "AudioFile".
                    case (int)FileTypes.SDII_MACSD_NEWER :
                    default :
                    return "AudioFile";
            }
        }
    }
}
