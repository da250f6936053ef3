/*
 * Stand-in for the vendor session libraries CKPC (used by Formats/Sonar.cs) and SBPC (used by
 * Formats/SteinbergNative.cs), which can't be had here. It is built twice, as libCKPC.so and
 * libSBPC.so, and implements only the 19 entry points those classes call, with the struct
 * layouts of Model/ExternalLibrary.cs (natural alignment, C# long = int64_t).
 *
 * It does not read or write the vendors' session files. The Set calls fill one project in
 * memory, prcWriteFile writes it to a plain text file of this stand-in's own (first line
 * STANDIN_HEADER: libCKPC.so's holds "SONAR", the mark FormatInfo.GetType names Sonar files by),
 * prcGetProjectInformation reads such a file from the path handed in ProjectStruct.Name, and the
 * Get calls answer from what was read; a fade slot never given a fade (ClipNr 0) is answered with
 * the type NO_FADE, which the callers ignore. The audio file list written is the one given to
 * prcSetAudioFiles followed by every clip audio file name not yet in it. The Set calls refuse
 * (return 0) values outside the API's ranges (flags 0/1, track, fade, curve, point and marker
 * types, a clip ending before it starts, a point on a track not set), so a caller whose struct
 * layout is off is told so.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef CKPC
#define STANDIN_HEADER "SONAR PRC-STANDIN 1"
#else
#define STANDIN_HEADER "PRC-STANDIN 1"
#endif
#define NO_FADE 255

typedef struct { char Name[64]; char Path[255]; int64_t SampleRate, FrameRateId, BitDepth, SessionStart, RecordStart, TrackCount; } ProjectStruct;
typedef struct { int64_t Number; char Name[64]; uint8_t Solo, Mute; int64_t Gain; uint8_t Type, TimeBase; int64_t ClipCount; } TrackStruct;
typedef struct { int64_t Number; char Name[64]; int64_t TrackNumber; char AudioFileName[255]; int64_t SourceIn, SourceOut, EditIn, EditOut; uint8_t Mute, Locked; char VideoFileName[255]; } ClipStruct;
typedef struct { char Name[64]; uint8_t Format; int64_t Samplerate, BitDepth; uint8_t Channels; } AudioFileStruct;
typedef struct { char Name[64]; char Comment[255]; char Description[255]; int64_t StartPosition, EndPosition; int32_t Locked, PQData; uint8_t Type; char *ISRC; int64_t Preemphasis, CopyPermit; } MarkerStruct;
typedef struct { int64_t ClipNr; uint8_t Type, CurveID; int64_t Value, Start, End, RelativeStart, RelativeEnd; } FadeStruct;
typedef struct { int64_t StructSize; uint8_t Type; double Position; int64_t Value, TrackNumber, ClipNumber; } AutomationPointStruct;

_Static_assert(sizeof(ProjectStruct) == 368 && offsetof(ProjectStruct, SampleRate) == 320, "ProjectStruct");
_Static_assert(sizeof(TrackStruct) == 104 && offsetof(TrackStruct, Gain) == 80, "TrackStruct");
_Static_assert(sizeof(ClipStruct) == 632 && offsetof(ClipStruct, VideoFileName) == 370, "ClipStruct");
_Static_assert(sizeof(AudioFileStruct) == 96, "AudioFileStruct");
_Static_assert(sizeof(MarkerStruct) == 632 && offsetof(MarkerStruct, ISRC) == 608, "MarkerStruct");
_Static_assert(sizeof(FadeStruct) == 56 && sizeof(AutomationPointStruct) == 48, "FadeStruct/AutomationPointStruct");

/* A clip or its fades, kept under the (clip, track) numbers they were set with. */
typedef struct { int64_t Clip, Track; ClipStruct C; } ClipEntry;
typedef struct { int64_t Clip, Track; FadeStruct F[2]; } FadeEntry;

static ProjectStruct prj;
static TrackStruct *tracks; static int64_t ntracks;
static ClipEntry *clips; static int64_t nclips;
static FadeEntry *fades; static int64_t nfades;
static AutomationPointStruct *points; static int64_t npoints;
static MarkerStruct *markers; static int64_t nmarkers;
static AudioFileStruct *files; static int64_t nfiles;

static void clear_project(void)
{
    for (int64_t i = 0; i < nmarkers; i++) free(markers[i].ISRC);
    free(tracks); free(clips); free(fades); free(points); free(markers); free(files);
    tracks = NULL; clips = NULL; fades = NULL; points = NULL; markers = NULL; files = NULL;
    ntracks = nclips = nfades = npoints = nmarkers = nfiles = 0;
    memset(&prj, 0, sizeof prj);
}

static char *dup_or_null(const char *s) { return s ? strdup(s) : NULL; }

static void set_markers(const MarkerStruct *m, int64_t n)
{
    for (int64_t i = 0; i < nmarkers; i++) free(markers[i].ISRC);
    markers = realloc(markers, (size_t)(n > 0 ? n : 1) * sizeof *markers);
    for (int64_t i = 0; i < n; i++) { markers[i] = m[i]; markers[i].ISRC = dup_or_null(m[i].ISRC); }
    nmarkers = n;
}

static ClipEntry *find_clip(int64_t clip, int64_t track)
{
    for (int64_t i = 0; i < nclips; i++) if (clips[i].Clip == clip && clips[i].Track == track) return &clips[i];
    return NULL;
}

static FadeEntry *find_fades(int64_t clip, int64_t track)
{
    for (int64_t i = 0; i < nfades; i++) if (fades[i].Clip == clip && fades[i].Track == track) return &fades[i];
    return NULL;
}

/* ---- file format ---- */

static void put_str(FILE *f, const char *s, size_t size)
{
    fprintf(f, "%.*s\n", (int)strnlen(s, size), s);
}

static int get_line(FILE *f, char *buf, int size)
{
    if (!fgets(buf, size, f)) return 0;
    buf[strcspn(buf, "\n")] = '\0';
    return 1;
}

static int get_str(FILE *f, char *dst, size_t size)
{
    char buf[1024];
    if (!get_line(f, buf, sizeof buf)) return 0;
    snprintf(dst, size, "%s", buf);
    return 1;
}

static int write_project(const char *path)
{
    FILE *f = fopen(path, "w");
    if (!f) return 0;
    fprintf(f, STANDIN_HEADER "\n");
    fprintf(f, "P %lld %lld %lld %lld %lld %lld\n", (long long)prj.SampleRate, (long long)prj.FrameRateId, (long long)prj.BitDepth,
            (long long)prj.SessionStart, (long long)prj.RecordStart, (long long)prj.TrackCount);
    put_str(f, prj.Name, sizeof prj.Name);
    put_str(f, prj.Path, sizeof prj.Path);
    for (int64_t i = 0; i < ntracks; i++) {
        TrackStruct *t = &tracks[i];
        fprintf(f, "T %lld %lld %d %d %lld %d %d %lld\n", (long long)(i + 1), (long long)t->Number, t->Solo, t->Mute,
                (long long)t->Gain, t->Type, t->TimeBase, (long long)t->ClipCount);
        put_str(f, t->Name, sizeof t->Name);
    }
    for (int64_t i = 0; i < nclips; i++) {
        ClipStruct *c = &clips[i].C;
        fprintf(f, "C %lld %lld %lld %lld %lld %lld %lld %lld %d %d\n", (long long)clips[i].Clip, (long long)clips[i].Track,
                (long long)c->Number, (long long)c->TrackNumber, (long long)c->SourceIn, (long long)c->SourceOut,
                (long long)c->EditIn, (long long)c->EditOut, c->Mute, c->Locked);
        put_str(f, c->Name, sizeof c->Name);
        put_str(f, c->AudioFileName, sizeof c->AudioFileName);
        put_str(f, c->VideoFileName, sizeof c->VideoFileName);
    }
    for (int64_t i = 0; i < nfades; i++) {
        fprintf(f, "F %lld %lld", (long long)fades[i].Clip, (long long)fades[i].Track);
        for (int k = 0; k < 2; k++) {
            FadeStruct *d = &fades[i].F[k];
            fprintf(f, " %lld %d %d %lld %lld %lld %lld %lld", (long long)d->ClipNr, d->Type, d->CurveID, (long long)d->Value,
                    (long long)d->Start, (long long)d->End, (long long)d->RelativeStart, (long long)d->RelativeEnd);
        }
        fprintf(f, "\n");
    }
    for (int64_t i = 0; i < npoints; i++) {
        AutomationPointStruct *p = &points[i];
        fprintf(f, "A %lld %d %.17g %lld %lld %lld\n", (long long)p->StructSize, p->Type, p->Position, (long long)p->Value,
                (long long)p->TrackNumber, (long long)p->ClipNumber);
    }
    for (int64_t i = 0; i < nmarkers; i++) {
        MarkerStruct *m = &markers[i];
        fprintf(f, "M %lld %lld %d %d %d %lld %lld %d\n", (long long)m->StartPosition, (long long)m->EndPosition, m->Locked,
                m->PQData, m->Type, (long long)m->Preemphasis, (long long)m->CopyPermit, m->ISRC != NULL);
        put_str(f, m->Name, sizeof m->Name);
        put_str(f, m->Comment, sizeof m->Comment);
        put_str(f, m->Description, sizeof m->Description);
        put_str(f, m->ISRC ? m->ISRC : "", 1024);
    }
    for (int64_t i = 0; i < nfiles; i++) {
        fprintf(f, "W %d %lld %lld %d\n", files[i].Format, (long long)files[i].Samplerate, (long long)files[i].BitDepth, files[i].Channels);
        put_str(f, files[i].Name, sizeof files[i].Name);
    }
    /* Clip audio files not given to prcSetAudioFiles are listed by name only. */
    for (int64_t i = 0; i < nclips; i++) {
        const char *name = clips[i].C.AudioFileName;
        int known = name[0] == '\0';
        for (int64_t j = 0; j < nfiles && !known; j++) known = strncmp(files[j].Name, name, sizeof files[j].Name) == 0;
        for (int64_t j = 0; j < i && !known; j++) known = strcmp(clips[j].C.AudioFileName, name) == 0;
        if (!known) { fprintf(f, "W 0 0 0 0\n"); put_str(f, name, sizeof files[0].Name - 1); }
    }
    return fclose(f) == 0;
}

#define GROW(arr, n) (arr = realloc(arr, (size_t)((n) + 1) * sizeof *(arr)), &(arr)[(n)++])

static int read_project(const char *path)
{
    char line[1024];
    long long a[17];
    int b[6];
    int ok = 1;
    FILE *f = fopen(path, "r");
    clear_project();
    if (!f) return 0;
    if (!get_line(f, line, sizeof line) || strcmp(line, STANDIN_HEADER) != 0) { fclose(f); return 0; }
    while (ok && get_line(f, line, sizeof line)) {
        switch (line[0]) {
        case 'P':
            ok = sscanf(line, "P %lld %lld %lld %lld %lld %lld", &a[0], &a[1], &a[2], &a[3], &a[4], &a[5]) == 6
                 && get_str(f, prj.Name, sizeof prj.Name) && get_str(f, prj.Path, sizeof prj.Path);
            prj.SampleRate = a[0]; prj.FrameRateId = a[1]; prj.BitDepth = a[2];
            prj.SessionStart = a[3]; prj.RecordStart = a[4]; prj.TrackCount = a[5];
            break;
        case 'T': {
            TrackStruct t;
            memset(&t, 0, sizeof t);
            ok = sscanf(line, "T %lld %lld %d %d %lld %d %d %lld", &a[0], &a[1], &b[0], &b[1], &a[2], &b[2], &b[3], &a[3]) == 8
                 && a[0] == ntracks + 1 && get_str(f, t.Name, sizeof t.Name);
            t.Number = a[1]; t.Solo = (uint8_t)b[0]; t.Mute = (uint8_t)b[1]; t.Gain = a[2];
            t.Type = (uint8_t)b[2]; t.TimeBase = (uint8_t)b[3]; t.ClipCount = a[3];
            if (ok) *GROW(tracks, ntracks) = t;
            break;
        }
        case 'C': {
            ClipEntry e;
            memset(&e, 0, sizeof e);
            ok = sscanf(line, "C %lld %lld %lld %lld %lld %lld %lld %lld %d %d", &a[0], &a[1], &a[2], &a[3], &a[4], &a[5], &a[6], &a[7],
                        &b[0], &b[1]) == 10
                 && get_str(f, e.C.Name, sizeof e.C.Name) && get_str(f, e.C.AudioFileName, sizeof e.C.AudioFileName)
                 && get_str(f, e.C.VideoFileName, sizeof e.C.VideoFileName);
            e.Clip = a[0]; e.Track = a[1]; e.C.Number = a[2]; e.C.TrackNumber = a[3]; e.C.SourceIn = a[4]; e.C.SourceOut = a[5];
            e.C.EditIn = a[6]; e.C.EditOut = a[7]; e.C.Mute = (uint8_t)b[0]; e.C.Locked = (uint8_t)b[1];
            if (ok) *GROW(clips, nclips) = e;
            break;
        }
        case 'F': {
            FadeEntry e;
            int n = 0, used = 0;
            memset(&e, 0, sizeof e);
            ok = sscanf(line, "F %lld %lld%n", &a[6], &a[7], &used) == 2;
            e.Clip = a[6]; e.Track = a[7];
            for (int k = 0; ok && k < 2; k++) {
                FadeStruct *d = &e.F[k];
                ok = sscanf(line + used, " %lld %d %d %lld %lld %lld %lld %lld%n", &a[0], &b[0], &b[1], &a[1], &a[2], &a[3], &a[4], &a[5], &n) == 8;
                used += n;
                d->ClipNr = a[0]; d->Type = (uint8_t)b[0]; d->CurveID = (uint8_t)b[1]; d->Value = a[1];
                d->Start = a[2]; d->End = a[3]; d->RelativeStart = a[4]; d->RelativeEnd = a[5];
            }
            if (ok) *GROW(fades, nfades) = e;
            break;
        }
        case 'A': {
            AutomationPointStruct p;
            double pos;
            ok = sscanf(line, "A %lld %d %lg %lld %lld %lld", &a[0], &b[0], &pos, &a[1], &a[2], &a[3]) == 6;
            memset(&p, 0, sizeof p);
            p.StructSize = a[0]; p.Type = (uint8_t)b[0]; p.Position = pos; p.Value = a[1]; p.TrackNumber = a[2]; p.ClipNumber = a[3];
            if (ok) *GROW(points, npoints) = p;
            break;
        }
        case 'M': {
            MarkerStruct m;
            char isrc[1024];
            memset(&m, 0, sizeof m);
            ok = sscanf(line, "M %lld %lld %d %d %d %lld %lld %d", &a[0], &a[1], &b[0], &b[1], &b[2], &a[2], &a[3], &b[3]) == 8
                 && get_str(f, m.Name, sizeof m.Name) && get_str(f, m.Comment, sizeof m.Comment)
                 && get_str(f, m.Description, sizeof m.Description) && get_str(f, isrc, sizeof isrc);
            m.StartPosition = a[0]; m.EndPosition = a[1]; m.Locked = b[0]; m.PQData = b[1]; m.Type = (uint8_t)b[2];
            m.Preemphasis = a[2]; m.CopyPermit = a[3]; m.ISRC = ok && b[3] ? strdup(isrc) : NULL;
            if (ok) *GROW(markers, nmarkers) = m;
            break;
        }
        case 'W': {
            AudioFileStruct w;
            memset(&w, 0, sizeof w);
            ok = sscanf(line, "W %d %lld %lld %d", &b[0], &a[0], &a[1], &b[1]) == 4 && get_str(f, w.Name, sizeof w.Name);
            w.Format = (uint8_t)b[0]; w.Samplerate = a[0]; w.BitDepth = a[1]; w.Channels = (uint8_t)b[1];
            if (ok) *GROW(files, nfiles) = w;
            break;
        }
        default:
            ok = 0;
        }
    }
    fclose(f);
    if (!ok || ntracks != prj.TrackCount) { clear_project(); return 0; }
    return 1;
}

/* ---- entry points ---- */

double prcGetAPIVersion(void) { return 1.20; }

int prcGetProjectInformation(ProjectStruct *p)
{
    char path[sizeof p->Name + 1];
    memcpy(path, p->Name, sizeof p->Name);
    path[sizeof p->Name] = '\0';
    if (!read_project(path)) return 0;
    *p = prj;
    return 1;
}

int prcGetTrackInfo(int64_t aTrackNr, TrackStruct *t)
{
    if (aTrackNr < 1 || aTrackNr > ntracks) return 0;
    *t = tracks[aTrackNr - 1];
    return 1;
}

int prcGetClipInfo(int64_t aClipNr, int64_t aTrackNr, ClipStruct *c)
{
    ClipEntry *e = find_clip(aClipNr, aTrackNr);
    if (!e) return 0;
    *c = e->C;
    return 1;
}

int prcGetFadesOfClip(int64_t aClipNr, int64_t aTrackNr, FadeStruct *f)
{
    FadeEntry *e = find_fades(aClipNr, aTrackNr);
    if (!e) return 0;
    for (int k = 0; k < 2; k++) {
        f[k] = e->F[k];
        if (f[k].ClipNr == 0) f[k].Type = NO_FADE;
    }
    return 1;
}

int64_t prcGetNumberOfAutomationPoints(void) { return npoints; }

int prcGetAutomationPointList(AutomationPointStruct *p)
{
    memcpy(p, points, (size_t)npoints * sizeof *p);
    return 1;
}

int64_t prcGetNumberOfMarkers(void) { return nmarkers; }

/* ISRC is handed out as a fresh copy: the caller's marshaller frees what it copies back. */
int prcGetMarkers(MarkerStruct *m)
{
    for (int64_t i = 0; i < nmarkers; i++) { m[i] = markers[i]; m[i].ISRC = dup_or_null(markers[i].ISRC); }
    return 1;
}

int64_t prcGetNumberOfAudioFiles(void) { return nfiles; }

int prcGetAudioFiles(AudioFileStruct *a)
{
    memcpy(a, files, (size_t)nfiles * sizeof *a);
    return 1;
}

/* Starts a new project: Name is its title, Path the file prcWriteFile writes. */
int prcSetProjectInformation(ProjectStruct *p)
{
    clear_project();
    prj = *p;
    return 1;
}

int prcSetTrackInfo(int64_t aTrackNr, TrackStruct *t)
{
    if (aTrackNr < 1 || t->Solo > 1 || t->Mute > 1 || t->Type > 2 || t->TimeBase > 2) return 0;
    if (aTrackNr > ntracks) {
        tracks = realloc(tracks, (size_t)aTrackNr * sizeof *tracks);
        memset(tracks + ntracks, 0, (size_t)(aTrackNr - ntracks) * sizeof *tracks);
        ntracks = aTrackNr;
    }
    tracks[aTrackNr - 1] = *t;
    return 1;
}

int prcSetClipInfo(int64_t aClipNr, int64_t aTrackNr, ClipStruct *c)
{
    ClipEntry *e = find_clip(aClipNr, aTrackNr);
    if (c->Mute > 1 || c->Locked > 1 || c->SourceOut < c->SourceIn || c->EditOut < c->EditIn) return 0;
    if (!e) { e = GROW(clips, nclips); e->Clip = aClipNr; e->Track = aTrackNr; }
    e->C = *c;
    return 1;
}

int prcSetFadesOfClip(int64_t aClipNr, int64_t aTrackNr, FadeStruct *f)
{
    FadeEntry *e = find_fades(aClipNr, aTrackNr);
    for (int k = 0; k < 2; k++) if (f[k].Type > 2 || f[k].CurveID > 20) return 0;
    if (!e) { e = GROW(fades, nfades); e->Clip = aClipNr; e->Track = aTrackNr; }
    e->F[0] = f[0];
    e->F[1] = f[1];
    return 1;
}

int prcSetAutomationPointList(AutomationPointStruct *p, int64_t n)
{
    for (int64_t i = 0; i < n; i++) {
        int64_t t = 0;
        while (t < ntracks && tracks[t].Number != p[i].TrackNumber) t++;
        if (p[i].Type > 2 || t == ntracks) return 0;
    }
    points = realloc(points, (size_t)(n > 0 ? n : 1) * sizeof *points);
    memcpy(points, p, (size_t)n * sizeof *p);
    npoints = n;
    return 1;
}

int prcSetMarkers(MarkerStruct *m, int64_t n)
{
    for (int64_t i = 0; i < n; i++) if ((uint32_t)m[i].Locked > 1 || (uint32_t)m[i].PQData > 1 || m[i].Type > 11) return 0;
    set_markers(m, n);
    return 1;
}

int prcSetAudioFiles(AudioFileStruct *a, int64_t n)
{
    files = realloc(files, (size_t)(n > 0 ? n : 1) * sizeof *files);
    memcpy(files, a, (size_t)n * sizeof *a);
    nfiles = n;
    return 1;
}

/* Writes to the Path given with prcSetProjectInformation, or to aFileName when none was given. */
int prcWriteFile(const char *aFileName)
{
    return write_project(prj.Path[0] ? prj.Path : aFileName);
}
