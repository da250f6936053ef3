/*
 * Writes fixed-layout binary blocks of a ProToolsv5 project into a BinaryWriter. Each block opens
 * with a one-byte cookie, a 16-bit type, a 32-bit length and a 16-bit block id, and every
 * multi-byte value is byte-swapped first when bigEndian is set. Each writer method seeks to the
 * position it is given, records a ChunkEntry in the shared blocks list and bumps blockCount.
 * WriteProjectFile first calls BuildRegionFiles, which appends one FadeFile per soft fade to
 * fadeFileEntries. It then builds a folder and file reference table from the directories of
 * AudioFileList, writes it, adds one description block per audio file and per fade file, and
 * finally back-patches the two length fields it wrote as placeholders. Every method catches its
 * own exceptions and only reports them through Fire_WriteLog, so a failure leaves whatever bytes
 * were already written in the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Net;
using System.Linq;
using System.Text;
using BraviBex.Model;

#region "Avid"
namespace BraviBex.Formats
{
    public partial class ProToolsv5 : BraviBex.Model.Project
    {
        /// <summary>
        /// Write file header
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="position"></param>
        /// <param name="bigEndian"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHeaderChunk(BinaryWriter writer, long position, bool bigEndian)
        {
            // Every block and nested block written by this method starts with this cookie byte,
            // followed by a 16-bit type, a 32-bit length and a 16-bit id.
            Byte cookie = 0x5A; // Magic cookie
            Int32 intValue = 0; // Temporary value
            Int16 shortValue = 0; // Temporary value
            Byte byteValue = 0; // Temporary value
            String text = string.Empty;   // Used to write text data
            try
            {
                // Writes start at the caller's position and overwrite any bytes already there.
                writer.BaseStream.Position = position;
                // The chunk is logged in blocks before any byte is written, so it stays listed
                // even if a write below throws; its BlockType doubles as the version written into
                // the header.
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 44;
                entry.BlockType = 0x2032;
                entry.Name = StringTable.Strings.Lookup(88920);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                // blocks and blockCount are shared by every writer method in this class; each
                // chunk adds one entry and one count, so the two move together.
                blocks.Add(entry);
                blockCount++;

                // ** Begin File Header **
                writer.Write(cookie);                            // Cookie
                shortValue = 0x0002;
                // HostToNetworkOrder swaps the bytes on a little-endian host, and BinaryWriter
                // always writes little-endian, so the pair puts the value out most significant
                // byte first; the same pattern repeats for every 16- and 32-bit field in this
                // file.
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);

                // The length counts the bytes after this field: 2 for the version plus 16 for the
                // dictionary block (1 cookie, 2 type, 4 length, 2 id, 4 count, 3 single bytes),
                // giving 18, which is 0x12. Changing any field below means changing this constant.
                intValue = 0x12;  // Length of file header
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);

                shortValue = entry.BlockType;   // Version
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);

                // ** Begin object dictionary **
                writer.Write(cookie);                            // Cookie
                shortValue = 0x0004;    // Type of block
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);

                // 9 covers what follows this field: the 2-byte block id, the 4-byte entry count
                // and the three single bytes.
                intValue = 0x09;      // Length of dictionary
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);

                shortValue = 0x2042;    // Block id
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);

                intValue = 0x01;      // Number of entries
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);

                // Single bytes are written as they are, since byte order does not apply to them.
                byteValue = 1;
                writer.Write(byteValue);
                byteValue = 1;
                writer.Write(byteValue);
                byteValue = 0;         // Terminator
                writer.Write(byteValue);
                // ** End file header and object dictionary **
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, so the caller carries on after a header that
                // may be partial.
                Fire_WriteLog(this, StringTable.Strings.Lookup(88952), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Generate fade-in files and create fades
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildRegionFiles()
        {
            // Both values come from the first audio file only, so every fade file created below
            // shares its extension and type id; with a null or empty AudioFileList they stay an
            // empty string and 0.
            String extension = string.Empty;    // Audio file extension
            Byte typeId = 0;    // Destination file type value

            if (AudioFileList != null && AudioFileList.Count > 0)
            {
                AudioFile firstFile = AudioFileList[0];
                typeId = (Byte)firstFile.TypeId;
                switch (firstFile.TypeId)
                {
                    case 1: // PCM 16-bit LE (Win)
                    case 2: // PCM 16-bit BE (Mac)
                        extension = StringTable.Strings.Lookup(89024);
                        break;
                    case 4: // PCM 24-bit LE (Win)
                    case 5: // PCM 24-bit BE (Mac)
                        extension = StringTable.Strings.Lookup(89036);
                        break;
                    case 8: // 32-bit float
                        extension = StringTable.Strings.Lookup(89048);
                        break;
                    default:    // unsupported file type
                        extension = StringTable.Strings.Lookup(89060);
                        break;
                }
            }

            // Analyze the clips for the presence of fades.  This only applies to soft in/out, not
            // edit offsets.
            for (int i = 0; i < ClipCount; i++)
            {
                // The loop reads ClipList by index up to ClipCount, so ClipList must hold at least
                // ClipCount clips. The first clip has no predecessor and so can never take the
                // crossfade branch below.
                Clip clip = ClipList[i];
                Clip previousClip = (i > 0) ? ClipList[i - 1] : null;

                // If the clip has a fade in, we need to create a separate file to reference
                if (clip.FadeIn != null && clip.FadeIn.Samples > 0)
                {
                    FadeFile fadeIn = new FadeFile();
                    // The fade file goes into a subfolder of the project Folder whose name is
                    // looked up, with a trailing separator.
                    fadeIn.FolderPath = Folder + Path.DirectorySeparatorChar + StringTable.Strings.Lookup(89072) + Path.DirectorySeparatorChar;
                    // Each fade file gets a fresh GUID, so names differ on every call; the name is
                    // a looked-up prefix, the first 16 characters of the sanitized GUID and the
                    // shared extension.
                    fadeIn.FileName = StringTable.Strings.Lookup(89096) + SanitizeName(System.Guid.NewGuid().ToString()).Substring(0, 16) + extension;
                    fadeIn.TypeId = typeId;
                    fadeIn.ClipId = clip.Nr;

                    // A crossfade needs a positive overlap and a previous clip that has a fade
                    // out.
                    if (clip.OverlapInMillis > 0 && previousClip != null && previousClip.FadeOut != null)
                    {
                        // The start is the edit-in point plus this fade's length, corrected by the
                        // difference between the previous clip's fade lengths. For example,
                        // EditInSamples 1000, FadeIn 480, previous FadeIn 200 and previous FadeOut
                        // 480 give 1000 + 480 - (200 - 480) = 1760; the cast to int drops any
                        // fraction.
                        fadeIn.StartTime = (int)(clip.EditInSamples + clip.FadeIn.Samples - (previousClip.FadeIn.Samples - previousClip.FadeOut.Samples));
                        // FadeKind 1 marks a crossfade in, 3 a plain fade in and 2 a fade out.
                        fadeIn.FadeKind = 1;
                    }
                    else
                    {
                        // Without an overlap the start is just the fade length; WriteProjectFile
                        // writes StartTime as the fade file's sample count, so for a plain fade
                        // that count equals the fade length.
                        fadeIn.StartTime = (int)clip.FadeIn.Samples;
                        fadeIn.FadeKind = 3;
                    }

                    // Entries are only appended, so the list keeps clip order with a clip's fade
                    // in ahead of its fade out; WriteProjectFile numbers and describes fade files
                    // in this order.
                    fadeFileEntries.Add(fadeIn);
                }

                // If the clip has a fade out, we need to create a file to reference.  We exclude
                // any fadeouts with preceding overlaps because those will be created by handling
                // fades in.
                if (clip.FadeOut != null && clip.FadeOut.Samples > 0 && clip.OverlapOutMillis <= 0)
                {
                    FadeFile fadeOut = new FadeFile();
                    fadeOut.FolderPath = Folder + Path.DirectorySeparatorChar + StringTable.Strings.Lookup(89110) + Path.DirectorySeparatorChar;
                    fadeOut.FileName = StringTable.Strings.Lookup(89134) + SanitizeName(System.Guid.NewGuid().ToString()).Substring(0, 16) + extension;
                    fadeOut.TypeId = typeId;
                    // For example, a 480-sample fade out yields a fade file described as 480
                    // samples long.
                    fadeOut.StartTime = (int)clip.FadeOut.Samples;
                    fadeOut.ClipId = clip.Nr;
                    fadeOut.FadeKind = 2;

                    fadeFileEntries.Add(fadeOut);
                }
            }
        }

        /// <summary>
        /// Writes the object list block: a header whose length is patched at the end, a reference
        /// table of folders and files, then one description per audio file and per fade file. Each
        /// audio file's OMFSourceId1 is set while the table is built and read back by its
        /// description, so the table must be built before the descriptions are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteProjectFile(BinaryWriter writer, long position, bool bigEndian)
        {
            Byte cookie = 0x5A; // Magic cookie
            Int32 intValue = 0; // Temporary value
            Int32 referenceCount = 0; // Reference count
            Int16 shortValue = 0; // Temporary value
            Byte byteValue = 0; // Temporary value
            String text = string.Empty;   // Used to write text data

            // Both offsets point at a 32-bit length field written as a placeholder and revisited
            // once the real size is known.
            long dictionarySizeOffset = 0;    // Object dictionary size offset
            long tableSizeOffset = 0;    // Reference table size offset
            long endOffset = 0;    // End of block offset

            int objectCount = 0;     // Object dictionary reference count

            // directories collects distinct media directories, and entries is the flat table
            // written out below; references in the file are indices into entries, so entries is
            // only appended to and never reordered.
            AudioDirectoryList directories = new AudioDirectoryList();
            directories.dirList = new List<DirEntry>();
            List<FolderEntry2> entries = new List<FolderEntry2>();
            try
            {
                // Must run before objectCount is taken, since that count includes the fade files
                // it adds.
                BuildRegionFiles();   // Generate fade files

                // Calling this again would add the fade files to fadeFileEntries a second time,
                // because BuildRegionFiles only appends.
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 2;
                entry.BlockType = 0x1004;
                entry.Name = StringTable.Strings.Lookup(89148);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;

                // ** Begin Object List **
                writer.Write(cookie);                            // Cookie
                shortValue = 0x0002;
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // This keeps the position of the length field; 0x13 is only a placeholder that the
                // end of the method replaces with the byte count from after this field to the end
                // of the last fade description.
                dictionarySizeOffset = writer.BaseStream.Position;             // Store offset to dictionary length
                intValue = 0x13;                              // Length of dictionary
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);

                shortValue = entry.BlockType;           // Block id
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);

                // This count is files plus fade files, while the reference table below also holds
                // folder entries, so the two counts differ.
                objectCount = AudioFileList.Count + fadeFileEntries.Count;    // Reference count distinct objects
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(objectCount);
                else intValue = objectCount;
                writer.Write(intValue);

                // Only write dictionary if we have objects
                if (objectCount == 0)
                {
                    // An empty reference table: its length 6 covers just the 2-byte id and the
                    // 4-byte zero count.
                    writer.Write(cookie);             // Cookie
                    shortValue = 0x0001;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x06;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x103A;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x00;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                }
                else
                {
                    // fileMatch stays null until the first FindAll, which builds the predicate
                    // once from matcher and reuses it for every later directory.
                    Predicate<AudioFile> fileMatch = null;
                    AudioFolderMatchContext folderContext = new AudioFolderMatchContext();

                    folderContext.DirectoryList = directories;
                    Boolean found = false;

                    // Create a list of all distinct media directories
                    for (int i = 0; i < AudioFileList.Count; i++)
                    {
                        found = false;
                        for (int j = 0; j < directories.dirList.Count; j++)
                        {
                            // Directories are compared by exact string equality, so paths
                            // differing only in case or in a trailing separator become separate
                            // entries.
                            if (AudioFileList[i].FileDirectory == directories.dirList[j].FileDirectory)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                            continue;

                        DirEntry dirEntry = new DirEntry();
                        dirEntry.FileDirectory = AudioFileList[i].FileDirectory;
                        // DirectoryName is the parent directory with a separator appended unless
                        // it is empty or already ends in one; with '\' as separator,
                        // 'C:\Audio\Take1' gives 'C:\Audio\'.
                        string parentDir = Path.GetDirectoryName(dirEntry.FileDirectory) ?? string.Empty;
                        if (parentDir != string.Empty && !(parentDir.EndsWith(Path.DirectorySeparatorChar.ToString())))
                            dirEntry.DirectoryName = parentDir + Path.DirectorySeparatorChar;
                        else dirEntry.DirectoryName = parentDir;
                        directories.dirList.Add(dirEntry);
                    }

                    // The project's own media folder is appended after all audio file directories,
                    // so the loop below treats the final index as this folder and lists the fade
                    // files under it instead of audio files.
                    DirEntry mediaDir = new DirEntry();
                    mediaDir.FileDirectory = Folder + Path.DirectorySeparatorChar + StringTable.Strings.Lookup(89182);
                    mediaDir.DirectoryName = StringTable.Strings.Lookup(89206);
                    directories.dirList.Add(mediaDir);
                    folderContext.parentIndex = -1;

                    AudioFileMatcher matcher = new AudioFileMatcher();

                    matcher.FolderContext = folderContext;
                    matcher.DirectoryContext = directories;

                    FolderEntry2 folderEntry = null;

                    // Parse folder list into folder hierarchy
                    for (matcher.Index = 0; matcher.Index < directories.dirList.Count; matcher.Index++)
                    {
                        // Each pass adds one folder entry for dirList[matcher.Index], then its
                        // audio files or, on the last pass, the fade files, all with ParentIndex
                        // pointing at that folder entry. The loop counter is matcher.Index itself,
                        // so matcher carries the current position while FindAll runs.
                        String childFolder = string.Empty;     // Define child folder of media folder
                        String parentFolder = string.Empty;     // Define parent directory of media folder

                        // One trailing separator is stripped so the last path element can be
                        // found.
                        if (directories.dirList[matcher.Index].FileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            parentFolder = directories.dirList[matcher.Index].FileDirectory.Remove(directories.dirList[matcher.Index].FileDirectory.Length - 1);
                        else parentFolder = directories.dirList[matcher.Index].FileDirectory;

                        // With '\' as separator, 'C:\Audio\Take1' gives slashIndex 8 and
                        // childFolder '\Take1', separator included; the check for a separator at
                        // the very end handles a path that still ends in one after the strip.
                        int slashIndex = parentFolder.LastIndexOf(Path.DirectorySeparatorChar);     // Last slash should now be before last element of array
                        if (slashIndex > -1)
                        {
                            if (slashIndex == parentFolder.Length - 1)
                            {
                                String trimmed = parentFolder.Remove(slashIndex);
                                slashIndex = trimmed.LastIndexOf(Path.DirectorySeparatorChar);
                            }
                            childFolder = parentFolder.Substring(slashIndex);
                        }

                        // Replacing '\Take1' with a separator and taking the directory name turns
                        // 'C:\Audio\Take1' into 'C:\Audio'.
                        if (childFolder != string.Empty)
                            parentFolder = Path.GetDirectoryName(parentFolder.Replace(childFolder, Path.DirectorySeparatorChar.ToString()));
                        else parentFolder = Path.GetDirectoryName(parentFolder);

                        if (childFolder != string.Empty)
                        {
                            // Write first directory as root, but with -2 as parent to tell End 
                            // loop that we haven't encountered parent directory yet.
                            folderEntry = new FolderEntry2();
                            // Folder becomes 'Take1' for the example above, with separators
                            // removed; the -2 parent is resolved in the pass over path components
                            // after this loop.
                            folderEntry.FullPath = directories.dirList[matcher.Index].FileDirectory;
                            folderEntry.Folder = childFolder.Replace(Path.DirectorySeparatorChar.ToString(), "");
                            folderEntry.ParentIndex = -2;
                            folderEntry.Flags = 1;
                            folderEntry.Depth = 0;
                            entries.Add(folderEntry);
                            folderContext.parentIndex = entries.Count - 1;
                        }
                        else
                        {
                            // Reached only when the path holds no separator at all, since any
                            // separator makes childFolder non-empty.
                            childFolder = Path.GetPathRoot(directories.dirList[matcher.Index].FileDirectory);    // Get path root
                            int rootSlash = childFolder.IndexOf(Path.DirectorySeparatorChar);
                            if (rootSlash > -1)
                                childFolder = childFolder.Remove(rootSlash, 1);

                            folderEntry = new FolderEntry2();
                            // For a plain name such as 'Audio', GetPathRoot gives an empty string,
                            // so FullPath and Folder are both empty.
                            folderEntry.FullPath = childFolder.Replace(Path.DirectorySeparatorChar.ToString(), "");
                            folderEntry.Folder = childFolder.Replace(Path.DirectorySeparatorChar.ToString(), "");
                            folderEntry.ParentIndex = -1;
                            folderEntry.Flags = 0;
                            folderEntry.Depth = -1;
                            entries.Add(folderEntry);
                            folderContext.parentIndex = entries.Count - 1;
                        }

                        // Every directory except the last, the media folder, gets its audio files
                        // listed under it.
                        if (matcher.Index < directories.dirList.Count - 1)
                        {
                            // Write non-root references in Folder
                            List<AudioFile> matchingFiles;
                            matchingFiles = AudioFileList.FindAll(fileMatch ?? (fileMatch = new Predicate<AudioFile>(matcher.MatchesAudioDirectory)));
                            for (int k = 0; k < matchingFiles.Count; k++)
                            {
                                folderEntry = new FolderEntry2();
                                // File entries carry Flags 2, the sanitized file name and a
                                // four-character file tag in Depth.
                                folderEntry.Folder = SanitizeName(matchingFiles[k].FileName);
                                folderEntry.ParentIndex = folderContext.parentIndex;
                                folderEntry.Flags = 2;
                                switch (matchingFiles[k].TypeId)
                                {
                                    case 1: // PCM 16-bit LE (Win
                                    case 2: // PCM 16-bit BE (Mac
                                        folderEntry.Depth = 0x57415645;  // WAVE
                                        break;
                                    case 4: // PCM 24-bit LE (Win
                                    case 5: // PCM 24-bit BE (Mac
                                        folderEntry.Depth = 0x41494646;  // AIFF
                                        break;
                                    case 8: // 32-bit float
                                        folderEntry.Depth = 0x53643266;  // Sd2f
                                        break;
                                    default:
                                        folderEntry.Depth = 0x57415645;   // WAVE
                                        break;
                                }

                                // Track where to reference file name
                                matchingFiles[k].OMFSourceId1 = entries.Count;
                                // OMFSourceId1 holds the index this entry is about to take; the
                                // audio file descriptions write it as their reference into the
                                // table.
                                entries.Add(folderEntry);
                            }
                        }

                        // The last pass, the media folder, lists every fade file under it in
                        // fadeFileEntries order.
                        if (matcher.Index == directories.dirList.Count - 1)
                        {
                            // Add the generated fade files
                            for (int k = 0; k < fadeFileEntries.Count; k++)
                            {
                                folderEntry = new FolderEntry2();
                                folderEntry.FullPath = string.Empty;
                                folderEntry.Folder = fadeFileEntries[k].FileName;
                                switch (fadeFileEntries[k].TypeId)
                                {
                                    case 1: // PCM 16-bit LE (Win
                                    case 2: // PCM 16-bit BE (Mac
                                        folderEntry.Depth = 0x57415645;  // WAVE
                                        break;
                                    case 4: // PCM 24-bit LE (Win
                                    case 5: // PCM 24-bit BE (Mac
                                        folderEntry.Depth = 0x41494646;  // AIFF
                                        break;
                                    case 8: // 32-bit float
                                        folderEntry.Depth = 0x53643266;  // Sd2f
                                        break;
                                    default:
                                        folderEntry.Depth = 0x57415645;   // WAVE
                                        break;
                                }
                                // Fade entries get no FullPath and hang under the media folder
                                // entry.
                                folderEntry.ParentIndex = folderContext.parentIndex;
                                entries.Add(folderEntry);
                                // For example, with 3 audio files the first fade gets 4. The
                                // directory entries ahead of it are added when it is written into
                                // its description.
                                fadeFileEntries[k].FileNr = AudioFileList.Count + k + 1;
                            }
                        }
                    } // for each direct in dirList

                    // Second pass: each directory is split into components, and each component is
                    // looked up in entries through folderContext.MatchesAudioFolder, creating
                    // ancestor folders not yet present and linking the -2 entries from the first
                    // pass to their real parent. parentIndex is not reset between directories; the
                    // first component restarts the chain by either creating a root or moving to
                    // its match.
                    folderContext.folder = string.Empty;
                    int matchIndex = -1;
                    folderContext.parentIndex = -1;
                    char[] separators = { Path.DirectorySeparatorChar };
                    for (int i = 0; i < directories.dirList.Count; i++)
                    {
                        string[] parts;
                        // With '\' as separator, 'C:\Audio\Take1' splits into 'C:', 'Audio' and
                        // 'Take1'; if the first two are new they become a root and its child, and
                        // if 'Take1' matches the first-pass entry, that entry's -2 parent becomes
                        // the 'Audio' entry.
                        parts = directories.dirList[i].FileDirectory.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        for (int k = 0; k < parts.Length; k++)
                        {
                            folderContext.folder = parts[k];
                            matchIndex = entries.FindIndex(folderContext.MatchesAudioFolder);
                            if (matchIndex == -1 && k == 0)
                            {
                                // A first component with no match becomes a root: Flags 0, Depth
                                // -1, parent -1.
                                folderEntry = new FolderEntry2();
                                folderEntry.FullPath = string.Empty;
                                folderEntry.Folder = folderContext.folder;
                                folderEntry.ParentIndex = -1;
                                folderEntry.Flags = 0;
                                folderEntry.Depth = -1;
                                entries.Add(folderEntry);
                                folderContext.parentIndex = entries.Count - 1;
                            }
                            else if (matchIndex == -1)
                            {
                                // Child folder
                                folderEntry = new FolderEntry2();
                                folderEntry.FullPath = string.Empty;
                                folderEntry.Folder = folderContext.folder;
                                folderEntry.ParentIndex = folderContext.parentIndex;
                                folderEntry.Flags = 1;
                                folderEntry.Depth = 0;
                                entries.Add(folderEntry);
                                folderContext.parentIndex = entries.Count - 1;
                            }
                            else
                            {
                                // Matching folder
                                if (entries[matchIndex].ParentIndex == -2)
                                    entries[matchIndex].ParentIndex = folderContext.parentIndex;
                                // The next component is attached under this matched entry; the
                                // ParentIndex update just above touches only -2 entries, so an
                                // entry already linked keeps its first parent.
                                folderContext.parentIndex = matchIndex;
                            }
                        }
                    }
                } // End dictionary

                // Folders created by the second pass sit after the file entries that point at
                // them, so parent indices can point forward in the table.
                referenceCount = entries.Count;

                writer.Write(cookie);                            // Cookie
                shortValue = 0x0001;
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // tableSizeOffset marks this length field; the 6 holds only until the entries are
                // written and the real size is patched in.
                tableSizeOffset = writer.BaseStream.Position;
                intValue = 0x06;
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = 0x103A;                            // Block id
                if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = referenceCount;
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);

                // Write references
                for (int i = 0; i < referenceCount; i++)
                {
                    // Each record is a flag byte, a 32-bit parent index (-1 for a root), a 32-bit
                    // byte length, the name's characters and a 32-bit Depth value; both branches
                    // below write this same layout.
                    FolderEntry2 item = entries[i];
                    byteValue = item.Flags;
                    writer.Write(byteValue);    // Type
                    intValue = item.ParentIndex;     // Write parent index
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);

                    if (item.Flags == 0)
                    {
                        text = item.Folder;
                        // The length prefix counts the bytes the writer's UTF-8 encoding gives the
                        // characters.
                        intValue = Encoding.UTF8.GetByteCount(text);    // String length
                        if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        // BinaryWriter.Write(char[]) writes the characters in the writer's
                        // encoding with no length prefix, which is why the length goes out
                        // separately just before.
                        writer.Write(text.ToCharArray());
                        intValue = item.Depth;     // Write media group
                        if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                    }
                    else
                    {
                        text = item.Folder;
                        intValue = Encoding.UTF8.GetByteCount(text);    // String length
                        if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        writer.Write(text.ToCharArray());
                        intValue = item.Depth;     // Write media group
                        if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                    }
                }

                // Back-patches the table length as the bytes from after the length field to here.
                // For example, one entry named 'Take1' takes 1 + 4 + 4 + 5 + 4 = 18 bytes, so the
                // length is 2 + 4 + 18 = 24. The position is then restored so the descriptions
                // append after the table.
                endOffset = writer.BaseStream.Position;
                writer.BaseStream.Position = tableSizeOffset;
                intValue = Convert.ToInt32((endOffset - tableSizeOffset - 4));   // Calculate table length
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);                           // Write size of table
                writer.BaseStream.Position = endOffset;

                // ** End Object Dictionary **

                // Begin audio file descriptions
                foreach (AudioFile file in AudioFileList)
                {
                    // Each audio file description has a fixed size: 0x75 = 117 is 6 bytes of id
                    // and reference, 40 for the format block (7 header bytes plus 0x21), 9 for the
                    // empty 0x1033 block and 62 for the padded 0x2106 block; any change to the
                    // nested blocks must update it.
                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0006;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x75;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1003;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // The reference is the index of this file's entry in the table, stored in
                    // OMFSourceId1 while the table was built.
                    intValue = Convert.ToInt32(file.OMFSourceId1);
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0002;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // 0x21 = 33 counts the 2-byte id and the 31 body bytes: rate 4, channels 1,
                    // depth 1, sample count 8, format 1 and four 32-bit words 16.
                    intValue = 0x21;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1001;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = Convert.ToInt32(file.SampleRate);    // Sample rate
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    byteValue = (Byte)file.Channels;                       // number of channels
                    writer.Write(byteValue);

                    // Convert.ToByte throws OverflowException for a depth outside 0 to 255, which
                    // ends the method through the catch.
                    byteValue = Convert.ToByte(file.BitRate);             // Bit depth
                    writer.Write(byteValue);
                    // The sample count is written as a 64-bit value with a zero high half: zero
                    // word first when big-endian, count first when little-endian. Convert.ToInt32
                    // throws for counts above Int32.MaxValue.
                    if (bigEndian)
                    {
                        intValue = 0;
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        intValue = Convert.ToInt32(file.SampleCount);        // Samples
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                    }
                    else
                    {
                        intValue = Convert.ToInt32(file.SampleCount);        // Samples
                        writer.Write(intValue);
                        intValue = 0;
                        writer.Write(intValue);
                    }

                    // The same type-id grouping as the extension in BuildRegionFiles and the Depth
                    // tags in the table, here mapped to a one-byte format code.
                    switch (file.TypeId)
                    {
                        case 1: // PCM 16-bit LE (Win
                        case 2: // PCM 16-bit BE (Mac
                            byteValue = 3;
                            break;
                        case 4: // PCM 24-bit LE (Win
                        case 5: // PCM 24-bit BE (Mac
                            byteValue = 4;
                            break;
                        case 8: // 32-bit float
                            byteValue = 2;
                            break;
                        default:
                            byteValue = 3;
                            break;
                    }
                    writer.Write(byteValue);

                    // These four words are constants, identical in the fade descriptions below.
                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 42;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0002;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // Length 2 covers only the block id, so this block has no body.
                    intValue = 0x2;                   // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1033;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0009;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // 0x37 = 55 is the 2-byte id plus the 53 zero bytes written below.
                    intValue = 0x37;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x2106;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);

                    // Pad to end of block
                    byteValue = 0;
                    for (int i = 0; i < 53; i++) writer.Write(byteValue);
                }

                // Fade descriptions follow the audio files in fadeFileEntries order and repeat
                // their layout and fixed lengths; they differ in taking rate and depth from the
                // project, one channel and StartTime as the sample count.
                for (int i = 0; i < fadeFileEntries.Count; i++)
                {
                    FadeFile fade = fadeFileEntries[i];
                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0006;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x75;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1003;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // The reference is the fade's index in the folder table: FileNr counts the
                    // audio files before it, and dirList.Count the directory entries, the media
                    // folder included. For example, 3 audio files in one folder and the first
                    // fade give 4 + 2 - 1 = 5.
                    intValue = Convert.ToInt32(fade.FileNr + directories.dirList.Count - 1);
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0002;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x21;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1001;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // Project SampleRate and BitRate, not per-fade values, so every fade file is
                    // described in the project's format.
                    intValue = Convert.ToInt32(SampleRate);    // Sample rate
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    // Fade files are always described as mono.
                    byteValue = 1;                       // number of channels
                    writer.Write(byteValue);

                    byteValue = Convert.ToByte(BitRate);             // Bit depth
                    writer.Write(byteValue);
                    // StartTime set by BuildRegionFiles serves as the fade file's sample count,
                    // with the same 64-bit split as for audio files.
                    if (bigEndian)
                    {
                        intValue = 0;
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        intValue = Convert.ToInt32(fade.StartTime);        // Samples
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                    }
                    else
                    {
                        intValue = Convert.ToInt32(fade.StartTime);        // Samples
                        writer.Write(intValue);
                        intValue = 0;
                        writer.Write(intValue);
                    }

                    switch (fade.TypeId)
                    {
                        case 1: // PCM 16-bit LE (Win
                        case 2: // PCM 16-bit BE (Mac
                            byteValue = 3;
                            break;
                        case 4: // PCM 24-bit LE (Win
                        case 5: // PCM 24-bit BE (Mac
                            byteValue = 4;
                            break;
                        case 8: // 32-bit float
                            byteValue = 2;
                            break;
                        default:
                            byteValue = 3;
                            break;
                    }
                    writer.Write(byteValue);

                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 42;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0002;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x2;                   // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x1033;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);

                    writer.Write(cookie);                // Cookie
                    shortValue = 0x0009;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x37;                  // Block length
                    if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 0x2106;
                    if (bigEndian) shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);

                    // Pad to end of block
                    byteValue = 0;
                    for (int k = 0; k < 53; k++) writer.Write(byteValue);
                }

                // Patches the placeholder at dictionarySizeOffset with everything after it: the
                // id, the count, the reference table and every description. For example, a 24-byte
                // table and a single audio file description give 2 + 4 + (7 + 24) + (7 + 117) =
                // 161.
                endOffset = writer.BaseStream.Position;
                writer.BaseStream.Position = dictionarySizeOffset;
                intValue = Convert.ToInt32((endOffset - dictionarySizeOffset - 4));   // Calculate block length
                if (bigEndian) intValue = IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);                           // Write size of block
                writer.BaseStream.Position = endOffset;
            }
            catch (Exception ex)
            {
                // As elsewhere, the exception is logged and swallowed, leaving placeholder lengths
                // such as 0x13 in the stream if it happens before the patches.
                Fire_WriteLog(this, StringTable.Strings.Lookup(89230), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Write a fixed data block given in hexadecimal form
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="position"></param>
        /// <param name="bigEndian"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayload2(BinaryWriter writer, long position, bool bigEndian)
        {
            String text = string.Empty;   // Used to write text data
            try
            {
                writer.BaseStream.Position = position;
                ChunkEntry entry = new ChunkEntry();
                entry.Level = 75;
                entry.BlockType = 0x2096;
                entry.Name = StringTable.Strings.Lookup(89304);
                entry.StartPosition = position;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;

                // The looked-up text is read as consecutive two-digit hexadecimal pairs, each
                // written as one byte in order; bigEndian does not change the output.
                text = StringTable.Strings.Lookup(89352);

                byte value;
                // An odd-length text makes Substring throw on its last character, and a non-hex
                // pair makes Convert.ToByte throw FormatException; either is caught and logged
                // after the bytes before it were written.
                for (int i = 0; i < text.Length; i += 2)
                {
                    String hexPair = text.Substring(i, 2);
                    value = Convert.ToByte(hexPair, 16);
                    writer.Write(value);
                }
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(89460), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    } // End class 
} // End namespace
#endregion
