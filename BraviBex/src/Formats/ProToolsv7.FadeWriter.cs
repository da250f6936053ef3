/*
 * Writes the project's clip fades as one block with event code 4109 at a given stream offset,
 * big-endian when the flag is set. Three passes over ClipList write one record per crossfade, then
 * one per standalone fade-out, then one per standalone fade-in. Each record is three nested blocks
 * whose 32-bit size fields are first written as placeholders and filled in once the block's end is
 * known. Each record is also added to fadeFiles with a kind tag, and its rendered file number is
 * looked up in renderedFadeFiles. The counter hc numbers records in order across all three passes.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BraviBex.Model;
using BraviBex.Util;
namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
/// <summary>
/// Writes the fade block starting at offset c of a's stream. When e is true, each 16-, 32- and
/// 64-bit value goes through IPAddress.HostToNetworkOrder first, so on a little-endian host it is
/// stored big-endian. Any exception is caught and not rethrown: Fire_WriteLog is called once with a
/// table message and once with the exception text. The stream may then hold a partial block, and
/// the ChunkEntry already added to blocks stays registered.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]
private void WriteClipData(BinaryWriter a,long c,bool e)
        {
            // f is the marker byte written before each block header. by, fd, gc, gd and ge hold
            // the positions of size or count placeholders so they can be overwritten later. hc
            // starts at -1, so the first record's index is 0.
            byte f = 0x5a; int i = 0;short m;long o = 0;byte p=0;double t=0;double v=0;String @as="";long by=0;long @do=0;long fd=0;long gc=0;long gd=0;long ge=0;long gf=0;long gg=0;long gh=0;double gi,gj,gk,gl;byte gm=0;byte gn=0;byte go=0;byte gp=0;byte gq,gr,gs,gt,gu,gv,gw,gx,gy,gz,ha,hb;int hc = -1;
            try{
            // The entry is added to blocks before any bytes are written. The header is the marker,
            // short 1, a 32-bit size placeholder at by, the short code 4109, and a 32-bit record
            // count placeholder at fd. Both placeholders are overwritten at the end of the method.
            a.BaseStream.Position=c;BraviBex.Formats.ProToolsv7.ChunkEntry  hd = new BraviBex.Formats.ProToolsv7.ChunkEntry();hd.EventType=6;hd.EventCode=4109;hd.Name=StringTable.Strings.Lookup(0xA40C);hd.Position=c;hd.ChildCount=1;hd.Description=String.Empty;blocks.Add(hd);blockCount++;a.Write(f);m=1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);by=a.BaseStream.Position;i=6;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=hd.EventCode;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);fd=a.BaseStream.Position;i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);
// First pass: crossfades, where a clip's fade-in overlaps the previous clip's fade-out.
for (int x = 0; x < ClipCount; x++)
                {
                    // cxm and ed are the neighbouring clips; cxm is null for the first clip and ed
                    // is null for the last.
                    Clip fone = ClipList[x];Clip cxm = null;Clip ed = null;
                    if (x > 0) { cxm = ClipList[x - 1]; }
                    if (x < (ClipCount - 1)) { ed = ClipList[x + 1]; }
                    // A crossfade record is written only when the clip has a nonzero fade-in and a
                    // positive overlap at its start.
                    if (fone.FadeIn != null && fone.FadeIn.Samples > 0 && fone.OverlapInMillis > 0)
                    {
                        // FadeKind tags the record kind: 1 for crossfade, 2 for fade-out, 3 for
                        // fade-in. The lookups in renderedFadeFiles rely on the same tags.
                        ProToolsv7.FadeFile c8 = new ProToolsv7.FadeFile();c8.FadeKind=1;c8.ClipId=x+1;fadeFiles.Add(c8);a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gc=a.BaseStream.Position;i=113;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4106;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
// The 4104 block sits inside the 4106 block, and the 4103 block inside that. The sizes 113 and 42
// written here are placeholders; their positions are kept in gc, gd and ge and filled in when each
// block ends.
a.Write(f);m=1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gd=a.BaseStream.Position;i=42;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4104;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
// The 4103 block starts with a zero 32-bit value and a byte 1, followed by the packed sample
// values.
a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);ge=a.BaseStream.Position;i=42;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4103;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p=1;a.Write(p);
// Finds the span the crossfade covers. gi and gj are where the previous clip's fade-out starts and
// ends, gk and gl where this clip's fade-in starts and ends; t is the earlier start and v the
// later end. Example: previous EditOut 10000 with a 400-sample fade-out, and this EditIn 9700 with
// a 500-sample fade-in, give gi 9600, gj 10000, gk 9700 and gl 10200, so t = 9600 and v = 10200.
if (cxm != null && cxm.FadeOut != null)
{gi = cxm.EditOutSamples - cxm.FadeOut.Samples;}else{gi = cxm.EditOutSamples;}gj = cxm.EditOutSamples;gk = fone.EditInSamples;if (fone.FadeIn != null) { gl = (fone.EditInSamples + fone.FadeIn.Samples); } else { gl = 0; };if (gk < gi) { t = gk; }else {t = gi;}if (gl > gj) { v = gl; }else {v = gj;}
// Three values are packed after a four-byte header. Each is split into bytes by dividing by 2^24,
// 2^16 and 2^8, and its count of significant bytes is stored as a nibble. The first value is 0
// here, so gm stays 0x00 and none of its bytes are written.
gm=0x00;o=0;if (!(o<16777216)){gt=(byte)Math.Floor((double)o/16777216);o-=(16777216*gt);}else {gt=0;}if (!(o<65536)){gs=(byte)Math.Floor((double)o/65536);o-=(65536*gs);}else {gs=0;}if (!(o<256)){gr=(byte)Math.Floor((double)o/256);o-=(256*gr);}else {gr=0;}gq = Convert.ToByte(o);if (gt > 0) { gm = 0x40; }else if (gs > 0) { gm = 0x30; }else if (gr > 0) { gm = 0x20; }else if (gq > 0) { gm = 0x10; };
// The second value is also 0 in a crossfade, so the low nibble of gn, which counts its bytes,
// stays 0.
gn=0x00;o=0;if (!(o<16777216)){gx=(byte)Math.Floor((double)o/16777216);o-=(16777216*gx);}else {gx=0;}if (!(o<65536)){gw=(byte)Math.Floor((double)o/65536);o-=(65536*gw);}else {gw=0;}if (!(o<256)){gv=(byte)Math.Floor((double)o/256);o-=(256*gv);}else {gv=0;}gu = Convert.ToByte(o);if (gx > 0) { gn = 0x04; }else if (gw > 0) { gn = 0x03; }else if (gv > 0) { gn = 0x02; }else if (gu > 0) { gn = 0x01; };
// The third value is the span v - t, and its byte count goes into the high nibble of gn. With the
// span of 600 from the example above, gz = 2 and gy = 88, so 0x20 is added and two bytes follow.
go = 0x00;o=Convert.ToInt64(v-t);if (!(o<16777216)){hb=(byte)Math.Floor((double)o/16777216);o-=(16777216*hb);}else {hb=0;}if (!(o<65536)){ha=(byte)Math.Floor((double)o/65536);o-=(65536*ha);}else {ha=0;}if (!(o<256)){gz=(byte)Math.Floor((double)o/256);o-=(256*gz);}else {gz=0;}gy = Convert.ToByte(o);if (hb > 0) { gn += 0x40; }else if (ha > 0) { gn += 0x30; }else if (gz > 0) { gn += 0x20; }else if (gy > 0) { gn += 0x10; };
go = 0x00;
// The header bytes are 0x08, zero, gn and gm. They are followed by the first value's bytes, least
// significant first, as many as gm's high nibble says.
gp=0x08;a.Write(gp);a.Write(go);a.Write(gn);a.Write(gm);if (gm >=0x10 && gm <0x20)
{
a.Write(gq);
} else if (gm >=0x20 && gm <0x30)
{
a.Write(gq);
a.Write(gr);
} else if (gm >=0x30 && gm <0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
}
else if (gm >=0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
a.Write(gt);
}
// Writes the second value's bytes, least significant first, with the count taken from gn's low
// nibble. The case labels list the combinations where each nibble is between one and four.
switch (gn)
{
case 0x11:
case 0x21:
case 0x31:
case 0x41:
a.Write(gu);
break;
default:
switch (gn)
{
case 0x12:
case 0x22:
case 0x32:
case 0x42:
a.Write(gu);
a.Write(gv);
break;
default:
switch (gn)
{
case 0x13:
case 0x23:
case 0x33:
case 0x43:
a.Write(gu);
a.Write(gv);
a.Write(gw);
break;
default:
switch (gn)
{
case 0x14:
case 0x24:
case 0x34:
case 0x44:
a.Write(gu);
a.Write(gv);
a.Write(gw);
a.Write(gx);
break;
}
break;
}
break;
}
break;
}
// Next come the third value's bytes, with the count taken from gn's high nibble.
if (gn >=0x10 && gn <0x20)
{
a.Write(gy);
} else if (gn >=0x20 && gn <0x30)
{
a.Write(gy);
a.Write(gz);
} else if (gn >=0x30 && gn <0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
}
else if (gn >=0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
a.Write(hb);
}
// Eight 0xFF bytes and the shorts -2, -1 and 0 end the 4103 block. Its size is then filled in as
// end minus placeholder position minus the four bytes of the size field; a placeholder at 100 and
// an end at 140 give 36. The file index written next is FileNr minus one of the first
// renderedFadeFiles entry with kind 1 and this clip's Nr, or -1 if none matches. The 4104 block is
// then closed the same way.
p = 0xFF;a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);m=-2;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=-1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=0;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);p = 0x00;a.Write(p);gh=a.BaseStream.Position;a.BaseStream.Position=ge;i=Convert.ToInt32(gh-ge-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gh;i=-1;foreach (ProToolsv7.FadeFile linkA in renderedFadeFiles) { if (linkA.FadeKind == 1 && linkA.ClipId == fone.Nr) {i = linkA.FileNr - 1;break; } }if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);gg=a.BaseStream.Position;a.BaseStream.Position=gd;i=Convert.ToInt32(gg-gd-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gg;p = 0x01;a.Write(p);p = 0x03;a.Write(p);
// Two 64-bit values place the previous clip's fade-out within the span: the distance from t to its
// start, and from its end to v. Each is divided by v - t and converted with Convert.ToInt64, which
// rounds to the nearest whole number. A zero is written when the fade-out starts at t or ends at
// v.
if (gi > t){o=Convert.ToInt64((gi-t) / (v-t));if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}else{o=0; if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}if (gj < v){o=Convert.ToInt64((v-gj) / (v-t));if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}else{o=0; if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}
// The first curve describes the previous clip's fade-out: its Alpha as a byte, then a short
// written three times.
p=Convert.ToByte(cxm.FadeOut.Alpha);a.Write(p);
// The short is -1 for fade-out Ids 21 to 27 when Alpha is 0, or for Ids 41 to 47 when Alpha is
// nonzero; otherwise it is 0.
if (cxm != null && cxm.FadeOut.Alpha == 0) { if (cxm.FadeOut.Id >= 21 && cxm.FadeOut.Id <= 27) { m = -1; } else { m = 0; }; } else { p=Convert.ToByte(cxm.FadeOut.Alpha); if (cxm.FadeOut.Id >= 41 && cxm.FadeOut.Id <= 47) { m = -1; } else { m = 0; }; };
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);a.Write(m);a.Write(m);
// The fade-out's Power is written negated for Ids 11 to 17 and 21 to 27, and unchanged for other
// Ids. Convert.ToInt16 throws if the value falls outside the short range, which ends in the catch.
if (cxm != null) { if (cxm.FadeOut.Id >= 11 && cxm.FadeOut.Id <= 17) { m=Convert.ToInt16(cxm.FadeOut.Power * -1); } else if (cxm.FadeOut.Id >= 21 && cxm.FadeOut.Id <= 27) { m=Convert.ToInt16(cxm.FadeOut.Power * -1); } else { m=Convert.ToInt16(cxm.FadeOut.Power); } } else { m=0;}
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);
// The same two ratios for this clip's fade-in, measured from gk and gl.
if (gk > t){o=Convert.ToInt64((gk-t) / (v-t));if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}else{o=0; if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}if (gl < v){o=Convert.ToInt64((v-gl) / (v-t));if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}else{o=0; if ( e ) { o = IPAddress.HostToNetworkOrder(o); }a.Write(o);}
p=Convert.ToByte(fone.FadeIn.Alpha);a.Write(p);
// The fade-in's Power is written unchanged whatever its Id.
if (fone.FadeIn.Id >= 11 && fone.FadeIn.Id <= 17) { m=Convert.ToInt16(fone.FadeIn.Power); } else if (fone.FadeIn.Id >= 21 && fone.FadeIn.Id <= 27) { m=Convert.ToInt16(fone.FadeIn.Power); } else { m=Convert.ToInt16(fone.FadeIn.Power); }
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);
// The record closes with three 1 bytes, the next record index from hc, then -1, 0 and a 1 byte.
// The size of the outer 4106 block at gc is then filled in, and the stream returns to the end so
// the next record follows.
p=0x01;a.Write(p);p=0x01;a.Write(p);p=0x01;a.Write(p);hc++;i=hc;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=-1;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p = 0x01;a.Write(p);gf=a.BaseStream.Position;a.BaseStream.Position=gc;i=Convert.ToInt32(gf-gc-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gf;
                    }
                }

// Second pass: fade-outs that do not overlap the next clip.
for (int x = 0; x < ClipCount; x++)
                {
                    Clip fone = ClipList[x];Clip cxm = null;Clip ed = null;
                    if (x > 0) { cxm = ClipList[x - 1]; }
                    if (x < (ClipCount - 1)) { ed = ClipList[x + 1]; }
                    // An OverlapOutMillis of zero or less marks a fade-out with no overlap; these
                    // records are tagged 2.
                    if (fone.FadeOut != null && fone.FadeOut.Samples > 0 && fone.OverlapOutMillis <= 0)
                    {
                        ProToolsv7.FadeFile c8 = new ProToolsv7.FadeFile();c8.FadeKind=2;c8.ClipId=x+1;fadeFiles.Add(c8);a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gc=a.BaseStream.Position;i=113;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4106;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
a.Write(f);m=1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gd=a.BaseStream.Position;i=42;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4104;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
// Here the 4103 size placeholder is 29 instead of the crossfade's 42; it is still filled in later.
a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);ge=a.BaseStream.Position;i=29;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4103;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p=1;a.Write(p);
gm=0x00;o=0;if (!(o<16777216)){gt=(byte)Math.Floor((double)o/16777216);o-=(16777216*gt);}else {gt=0;}if (!(o<65536)){gs=(byte)Math.Floor((double)o/65536);o-=(65536*gs);}else {gs=0;}if (!(o<256)){gr=(byte)Math.Floor((double)o/256);o-=(256*gr);}else {gr=0;}gq = Convert.ToByte(o);if (gt > 0) { gm = 0x40; }else if (gs > 0) { gm = 0x30; }else if (gr > 0) { gm = 0x20; }else if (gq > 0) { gm = 0x10; };
// The second value is the fade length in samples. For 48000, gv = 187 and gu = 128, so gn's low
// nibble is 2.
o=Convert.ToInt64(fone.FadeOut.Samples);if (!(o<16777216)){gx=(byte)Math.Floor((double)o/16777216);o-=(16777216*gx);}else {gx=0;}if (!(o<65536)){gw=(byte)Math.Floor((double)o/65536);o-=(65536*gw);}else {gw=0;}if (!(o<256)){gv=(byte)Math.Floor((double)o/256);o-=(256*gv);}else {gv=0;}gu = Convert.ToByte(o);if (gx > 0) { gn = 0x04; }else if (gw > 0) { gn = 0x03; }else if (gv > 0) { gn = 0x02; }else if (gu > 0) { gn = 0x01; };
// The third value is also the fade length, less one when the fade covers the whole clip; a
// 48000-sample fade on a 48000-sample clip gives 47999.
go = 0x00;if (fone.DurationSamples==fone.FadeOut.Samples) { o = Convert.ToInt64(fone.FadeOut.Samples-1); } else { o = Convert.ToInt64(fone.FadeOut.Samples); };
// For a 48000-sample fade on a longer clip, both values take two bytes. gn becomes 0x22, and the
// header 08 00 22 00 is followed by 80 BB 80 BB.
if (!(o<16777216)){hb=(byte)Math.Floor((double)o/16777216);o-=(16777216*hb);}else {hb=0;}if (!(o<65536)){ha=(byte)Math.Floor((double)o/65536);o-=(65536*ha);}else {ha=0;}if (!(o<256)){gz=(byte)Math.Floor((double)o/256);o-=(256*gz);}else {gz=0;}gy = Convert.ToByte(o);if (hb > 0) { gn += 0x40; }else if (ha > 0) { gn += 0x30; }else if (gz > 0) { gn += 0x20; }else if (gy > 0) { gn += 0x10; };
go = 0x00;
gp=0x08;a.Write(gp);a.Write(go);a.Write(gn);a.Write(gm);if (gm >=0x10 && gm <0x20)
{
a.Write(gq);
} else if (gm >=0x20 && gm <0x30)
{
a.Write(gq);
a.Write(gr);
} else if (gm >=0x30 && gm <0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
}
else if (gm >=0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
a.Write(gt);
}
switch (gn)
{
case 0x11:
case 0x21:
case 0x31:
case 0x41:
a.Write(gu);
break;
default:
switch (gn)
{
case 0x12:
case 0x22:
case 0x32:
case 0x42:
a.Write(gu);
a.Write(gv);
break;
default:
switch (gn)
{
case 0x13:
case 0x23:
case 0x33:
case 0x43:
a.Write(gu);
a.Write(gv);
a.Write(gw);
break;
default:
switch (gn)
{
case 0x14:
case 0x24:
case 0x34:
case 0x44:
a.Write(gu);
a.Write(gv);
a.Write(gw);
a.Write(gx);
break;
}
break;
}
break;
}
break;
}
if (gn >=0x10 && gn <0x20)
{
a.Write(gy);
} else if (gn >=0x20 && gn <0x30)
{
a.Write(gy);
a.Write(gz);
} else if (gn >=0x30 && gn <0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
}
else if (gn >=0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
a.Write(hb);
}
// The 4103 and 4104 blocks close as in the crossfade pass, but the lookup uses a rendered file of
// kind 2. The two bytes after are 0x02, 0x02 instead of 0x01, 0x03.
p = 0xFF;a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);m=-2;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=-1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=0;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);p = 0x00;a.Write(p);gh=a.BaseStream.Position;a.BaseStream.Position=ge;i=Convert.ToInt32(gh-ge-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gh;i=-1;foreach (ProToolsv7.FadeFile linkA2 in renderedFadeFiles) { if (linkA2.FadeKind == 2 && linkA2.ClipId == fone.Nr) {i = linkA2.FileNr - 1;break; } }if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);gg=a.BaseStream.Position;a.BaseStream.Position=gd;i=Convert.ToInt32(gg-gd-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gg;p = 0x02;a.Write(p);p = 0x02;a.Write(p);
// Four zero 32-bit values fill the 16 bytes where a crossfade record holds its two 64-bit position
// ratios.
i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);
// Both curves in this record come from the clip's own fade-out, using the same Alpha, flag and
// Power rules as the crossfade's first curve.
p=Convert.ToByte(fone.FadeOut.Alpha);a.Write(p);
if (fone.FadeOut.Alpha == 0) { if (fone.FadeOut.Id >= 21 && fone.FadeOut.Id <= 27) { m = -1; } else { m = 0; }; } else { p=Convert.ToByte(fone.FadeOut.Alpha); if (fone.FadeOut.Id >= 41 && fone.FadeOut.Id <= 47) { m = -1; } else { m = 0; }; };
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);a.Write(m);a.Write(m);
if (fone.FadeOut.Id >= 11 && fone.FadeOut.Id <= 17) { m=Convert.ToInt16(fone.FadeOut.Power * -1); } else if (fone.FadeOut.Id >= 21 && fone.FadeOut.Id <= 27) { m=Convert.ToInt16(fone.FadeOut.Power * -1); } else { m=Convert.ToInt16(fone.FadeOut.Power); }
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);
// Again, 16 zero bytes stand where the second curve's ratios would go.
i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i = 0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);
p=Convert.ToByte(fone.FadeOut.Alpha);a.Write(p);
if (fone.FadeOut.Id >= 11 && fone.FadeOut.Id <= 17) { m=Convert.ToInt16(fone.FadeOut.Power * -1); } else if (fone.FadeOut.Id >= 21 && fone.FadeOut.Id <= 27) { m=Convert.ToInt16(fone.FadeOut.Power * -1); } else { m=Convert.ToInt16(fone.FadeOut.Power); }
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);
// Closes with bytes 1, 1, 0 instead of the crossfade's 1, 1, 1, then the shared record index and
// the outer size fill-in.
p=0x01;a.Write(p);p=0x01;a.Write(p);p = 0x00;a.Write(p);hc++;i=hc;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=-1;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p = 0x01;a.Write(p);gf=a.BaseStream.Position;a.BaseStream.Position=gc;i=Convert.ToInt32(gf-gc-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gf;
                    }
                }

// Third pass: fade-ins that do not overlap the previous clip, tagged 3.
for (int x = 0; x < ClipCount; x++)
                {
                    Clip fone = ClipList[x];Clip cxm = null;Clip ed = null;
                    if (x > 0) { cxm = ClipList[x - 1]; }
                    if (x < (ClipCount - 1)) { ed = ClipList[x + 1]; }
                    if (fone.FadeIn != null && fone.FadeIn.Samples > 0 && fone.OverlapInMillis <= 0)
                    {
                        ProToolsv7.FadeFile c8 = new ProToolsv7.FadeFile();c8.FadeKind=3;c8.ClipId=x+1;fadeFiles.Add(c8);a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gc=a.BaseStream.Position;i=113;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4106;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
a.Write(f);m=1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);gd=a.BaseStream.Position;i=42;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4104;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);
a.Write(f);m=5;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);ge=a.BaseStream.Position;i=29;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);m=4103;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p=1;a.Write(p);
gm=0x00;o=0;if (!(o<16777216)){gt=(byte)Math.Floor((double)o/16777216);o-=(16777216*gt);}else {gt=0;}if (!(o<65536)){gs=(byte)Math.Floor((double)o/65536);o-=(65536*gs);}else {gs=0;}if (!(o<256)){gr=(byte)Math.Floor((double)o/256);o-=(256*gr);}else {gr=0;}gq = Convert.ToByte(o);if (gt > 0) { gm = 0x40; }else if (gs > 0) { gm = 0x30; }else if (gr > 0) { gm = 0x20; }else if (gq > 0) { gm = 0x10; };
// The second value is 0 here, so gn's low nibble stays 0. The third value is the fade-in length,
// less one when the fade spans the whole clip.
o=0;gn=0x00;if (!(o<16777216)){gx=(byte)Math.Floor((double)o/16777216);o-=(16777216*gx);}else {gx=0;}if (!(o<65536)){gw=(byte)Math.Floor((double)o/65536);o-=(65536*gw);}else {gw=0;}if (!(o<256)){gv=(byte)Math.Floor((double)o/256);o-=(256*gv);}else {gv=0;}gu = Convert.ToByte(o);if (gx > 0) { gn = 0x04; }else if (gw > 0) { gn = 0x03; }else if (gv > 0) { gn = 0x02; }else if (gu > 0) { gn = 0x01; };
go = 0x00;if (fone.DurationSamples==fone.FadeIn.Samples) { o = Convert.ToInt64(fone.FadeIn.Samples-1); } else { o = Convert.ToInt64(fone.FadeIn.Samples); };
if (!(o<16777216)){hb=(byte)Math.Floor((double)o/16777216);o-=(16777216*hb);}else {hb=0;}if (!(o<65536)){ha=(byte)Math.Floor((double)o/65536);o-=(65536*ha);}else {ha=0;}if (!(o<256)){gz=(byte)Math.Floor((double)o/256);o-=(256*gz);}else {gz=0;}gy = Convert.ToByte(o);if (hb > 0) { gn += 0x40; }else if (ha > 0) { gn += 0x30; }else if (gz > 0) { gn += 0x20; }else if (gy > 0) { gn += 0x10; };
go = 0x00;
gp=0x08;a.Write(gp);a.Write(go);a.Write(gn);a.Write(gm);if (gm >=0x10 && gm <0x20)
{
a.Write(gq);
} else if (gm >=0x20 && gm <0x30)
{
a.Write(gq);
a.Write(gr);
} else if (gm >=0x30 && gm <0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
}
else if (gm >=0x40)
{
a.Write(gq);
a.Write(gr);
a.Write(gs);
a.Write(gt);
}
switch (gn)
{
case 0x11:
case 0x21:
case 0x31:
case 0x41:
a.Write(gu);
break;
default:
switch (gn)
{
case 0x12:
case 0x22:
case 0x32:
case 0x42:
a.Write(gu);
a.Write(gv);
break;
default:
switch (gn)
{
case 0x13:
case 0x23:
case 0x33:
case 0x43:
a.Write(gu);
a.Write(gv);
a.Write(gw);
break;
default:
switch (gn)
{
case 0x14:
case 0x24:
case 0x34:
case 0x44:
a.Write(gu);
a.Write(gv);
a.Write(gw);
a.Write(gx);
break;
}
break;
}
break;
}
break;
}
if (gn >=0x10 && gn <0x20)
{
a.Write(gy);
} else if (gn >=0x20 && gn <0x30)
{
a.Write(gy);
a.Write(gz);
} else if (gn >=0x30 && gn <0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
}
else if (gn >=0x40)
{
a.Write(gy);
a.Write(gz);
a.Write(ha);
a.Write(hb);
}
// After the usual block closing with a kind-3 lookup and the bytes 0x03, 0x02, two zero 64-bit
// values fill the ratio positions.
p = 0xFF;a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);a.Write(p);m=-2;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=-1;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);m=0;if (e) m=IPAddress.HostToNetworkOrder(m);a.Write(m);p = 0x00;a.Write(p);gh=a.BaseStream.Position;a.BaseStream.Position=ge;i=Convert.ToInt32(gh-ge-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gh;i=-1;foreach (ProToolsv7.FadeFile linkA3 in renderedFadeFiles) { if (linkA3.FadeKind == 3 && linkA3.ClipId == fone.Nr) {i = linkA3.FileNr - 1;break; } }if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);gg=a.BaseStream.Position;a.BaseStream.Position=gd;i=Convert.ToInt32(gg-gd-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gg;p = 0x03;a.Write(p);p = 0x02;a.Write(p);o = 0;if (e) o=IPAddress.HostToNetworkOrder(o);a.Write(o);a.Write(o);
p=Convert.ToByte(fone.FadeIn.Alpha);a.Write(p);
// For a fade-in with Alpha 0, the flag is -1 for Ids 11 to 27; with nonzero Alpha it is -1 for Ids
// 41 to 47.
if (fone.FadeIn.Alpha == 0) { if (fone.FadeIn.Id >= 11 && fone.FadeIn.Id <= 27) { m = -1; }else { m = 0; }; } else { if (fone.FadeIn.Id >= 41 && fone.FadeIn.Id <= 47) { m = -1; } else { m = 0; }; };
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);a.Write(m);a.Write(m);
// Power is written unchanged for both curves of a fade-in.
m=Convert.ToInt16(fone.FadeIn.Power);
// Another 16 zero bytes follow, then the second curve's Alpha and Power.
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);o = 0;if (e) o=IPAddress.HostToNetworkOrder(o);a.Write(o);a.Write(o);
p=Convert.ToByte(fone.FadeIn.Alpha);a.Write(p);
m=Convert.ToInt16(fone.FadeIn.Power);
if ( e ) { m = IPAddress.HostToNetworkOrder(m); }a.Write(m);
// Closes with bytes 1, 0 and 1 before the record index.
p=0x01;a.Write(p);p = 0x00;a.Write(p);
p=0x01;a.Write(p);hc++;i=hc;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=-1;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);i=0;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);p = 0x01;a.Write(p);gf=a.BaseStream.Position;a.BaseStream.Position=gc;i=Convert.ToInt32(gf-gc-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=gf;
                    }
                }
// After all passes, the count at fd is set to fadeFiles.Count and the outer size at by is filled
// in; by = 200 with an end at 1000 gives 796. The stream is left at the block's end.
@do=a.BaseStream.Position;a.BaseStream.Position=fd;i=fadeFiles.Count;if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=by;i=Convert.ToInt32(@do-by-4);if (e) i=IPAddress.HostToNetworkOrder(i);a.Write(i);a.BaseStream.Position=@do;
            }
            catch(Exception ex){Fire_WriteLog(this,StringTable.Strings.Lookup(0xA430),true);Fire_WriteLog(this,ex.Message,true);}
        }
}
}
