/*
 * Writes the section of a session file that lists source audio files and rendered fade files, in
 * big- or little-endian field order chosen by isMac. WriteProject first calls BuildRenderedFiles,
 * which turns clip fades into FadeFile records in the shared renderedFadeFiles list. It then
 * builds a folder table from the audio files' directories, an output folder and those fades, and
 * writes it followed by one 4099 descriptor block per audio file and per fade. Both write methods
 * seek to editTableOffset and append a ChunkEntry to the shared blocks list, raising blockCount.
 * Length fields are written first as placeholders and patched by seeking back once the bytes after
 * them are known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        #region Private methods

        #region Generic

        /// <summary>
        /// Derives fade files from the clip list so the folder table and the FADES region of
        /// WriteProject can list them. The extension and FadeType come only from the first audio
        /// file's TypeId, so every fade shares them. With no audio files the extension stays empty
        /// and FadeType stays 0, which the later switches send to their default cases. It appends
        /// to renderedFadeFiles without clearing it first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildRenderedFiles()
        {
            string fileExtension = string.Empty;
            byte bitType = 0;

            if (this.AudioFileList != null && this.AudioFileList.Count > 0)
            {
                AudioFile file = this.AudioFileList[0];
                // The TypeId is narrowed to a byte and stored as each fade's FadeType, which
                // WriteProject maps to a codec code and a type byte using the same case groups as
                // the switch below.
                bitType = (byte)file.TypeId;
                
                // TypeIds 1, 2 and any unlisted value give .wav, 4 and 5 give .aiff, and 8 gives
                // .aif.
                switch (file.TypeId)
                {
                    case 1: //24-bit
                    case 2: //16-bit
                        fileExtension = ".wav";
                        break;
                    case 4: //32-bit
                    case 5: //32-bit float
                        fileExtension = ".aiff";
                        break;
                    case 8: //24-bit Little Endian
                        fileExtension = ".aif";
                        break;
                    default:
                        fileExtension = ".wav";
                        break;
                }
            }

            // Clips are walked in list order, and ClipCount must not exceed the size of ClipList.
            // The previous clip is kept because an overlapped fade-in is placed using the fade
            // lengths of the clip before it.
            for (int i = 0; i < this.ClipCount; i++)
            {
                Clip clip = this.ClipList[i];
                Clip previousClip = null;
                if (i > 0)
                {
                    previousClip = this.ClipList[i - 1];
                }

                // A fade-in produces a file only when it exists and has a positive length in
                // samples, so a zero-length fade adds nothing.
                if (clip.FadeIn != null && clip.FadeIn.Samples > 0)
                {
                    FadeFile fadeIn = new FadeFile();
                    // SourceName is only the Fades folder with a trailing separator; the file
                    // itself is named by TargetName.
                    fadeIn.SourceName = Folder + Path.DirectorySeparatorChar + "Fades" + Path.DirectorySeparatorChar;
                    // A new GUID is drawn on every call, so names differ from run to run. The name
                    // is a fixed prefix, the first 16 characters of the sanitized GUID text, and
                    // the shared extension.
                    fadeIn.TargetName = "BRAVIBEX_FADE_IN__" + SanitizeFileName(System.Guid.NewGuid().ToString()).Substring(0, 16) + fileExtension;
                    fadeIn.FadeType = bitType;
                    fadeIn.ClipId = clip.Nr;

                    // An overlapped fade-in needs a positive OverlapInMillis, a previous clip and
                    // that clip's fade-out, so the first clip in the list always takes the plain
                    // branch.
                    if (clip.OverlapInMillis > 0 && previousClip != null && previousClip.FadeOut != null)
                    {
                        // For example, EditInSamples 1000 and a fade-in of 200, with a previous
                        // clip whose fade-in is 300 and fade-out is 100, give StartTime = 1000 +
                        // 200 - (300 - 100) = 1000.
                        fadeIn.StartTime = (int)(clip.EditInSamples + clip.FadeIn.Samples - (previousClip.FadeIn.Samples - previousClip.FadeOut.Samples));
                        // FadeKind codes: 1 marks an overlapped fade-in, 3 a plain fade-in and 2
                        // a fade-out.
                        fadeIn.FadeKind = 1;
                    }
                    else
                    {
                        // A plain fade-in stores only its own length in samples as StartTime.
                        // WriteProject writes that value where an audio file's sample count goes.
                        fadeIn.StartTime = (int)clip.FadeIn.Samples;
                        fadeIn.FadeKind = 3;
                    }
                    renderedFadeFiles.Add(fadeIn);
                }

                // A clip with a positive OverlapOutMillis gets no fade-out file, even when its
                // fade-out has a length.
                if (clip.FadeOut != null && clip.FadeOut.Samples > 0 && clip.OverlapOutMillis <= 0)
                {
                    FadeFile fadeOut = new FadeFile();
                    fadeOut.SourceName = Folder + Path.DirectorySeparatorChar + "Fades" + Path.DirectorySeparatorChar;
                    fadeOut.TargetName = "BRAVIBEX_FADE_OUT__" + SanitizeFileName(System.Guid.NewGuid().ToString()).Substring(0, 16) + fileExtension;
                    fadeOut.FadeType = bitType;
                    // Here StartTime is the fade-out length in samples, not a position.
                    fadeOut.StartTime = (int)clip.FadeOut.Samples;
                    fadeOut.ClipId = clip.Nr;
                    fadeOut.FadeKind = 2;
                    renderedFadeFiles.Add(fadeOut);
                }
            }
        }

#pragma warning disable 162
        /// <summary>
        /// Writes the source-file section at editTableOffset: an outer block whose length is
        /// patched at the end, the folder table (block 4154) with its own patched length, then the
        /// 4099 blocks. The order of the folder-table entries matters, because each 4099 block
        /// refers to its file by index in that table: OMFSourceId1 for audio files, and FileNr +
        /// diList.Count - 1 for fades. When isMac is set, every multi-byte value goes through
        /// HostToNetworkOrder. BinaryWriter writes little-endian, so on a little-endian host this
        /// gives big-endian fields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteProject(BinaryWriter swFile, long editTableOffset, Boolean isMac)
        {
            string tString;
            byte hexValue;
            int tInt32;
            short tShort;
            byte tByte;
            int objRefCount;
            long startOffset = 0;
            long endOffset = 0;
            long tsoLengthOffset;
            int tsoEntryCount;
            // diList holds one entry per distinct source directory plus the output folder. tsoList
            // is the flat folder table that gets written, where each entry points to its parent by
            // index.
            List<DirectoryEntry> diList = new List<DirectoryEntry>();
            List<FolderEntry> tsoList = new List<FolderEntry>();

            try
            {
                //Generate Fades
                BuildRenderedFiles();

                #region Header

                // Everything in this method is written from editTableOffset onward, and the
                // ChunkEntry below records that position in blocks.
                swFile.BaseStream.Position = editTableOffset;

                ChunkEntry objectRef = new ChunkEntry();
                objectRef.EventType = 2;
                objectRef.EventCode = 4100;
                objectRef.Name = "44.100 kHz";
                objectRef.Position = editTableOffset;
                objectRef.ChildCount = 1;
                objectRef.Description = string.Empty;

                blocks.Add(objectRef);
                blockCount++;

                // Each block starts with the byte 0x5A, a short, a 32-bit length counting the
                // bytes after that field, and a short block code. The same pattern repeats for
                // every block below.
                hexValue = 0x5A;
                swFile.Write(hexValue);
                tShort = 2;
                if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                swFile.Write(tShort);
                // startOffset marks the outer length field. The final region rewrites it with the
                // size of everything written after it, including the folder table and all the 4099
                // blocks.
                startOffset = swFile.BaseStream.Position;
                tInt32 = 19;
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                swFile.Write(tInt32); //Is getting overwritten later
                tShort = objectRef.EventCode;
                if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                swFile.Write(tShort);
                // The count includes fades, so BuildRenderedFiles must run before this line. It is
                // what fills renderedFadeFiles.
                objRefCount = this.AudioFileList.Count + this.renderedFadeFiles.Count;
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(objRefCount));
                else tInt32 = objRefCount;
                swFile.Write(tInt32);

                // With no audio files and no fades, an empty 4154 block with zero entries is
                // written here. The 4154 block after this branch is still written as well, and it
                // holds no entries because tsoList stays empty.
                if (objRefCount == 0)
                {
                    //Create an empty enty here

                    hexValue = 0x5A;
                    swFile.Write(hexValue);
                    tShort = (short)1;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 6;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 4154;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                }
                else
                {
                    #region Create the DirectoryList

                    int parentIndex;
                    string virtualFolder;
                    Boolean tFolder = false;

                    // Each distinct FileDirectory is collected once, in first-seen order, by exact
                    // string comparison. Paths that differ only by a trailing separator or by
                    // letter case therefore count as separate directories.
                    for (int i = 0; i < this.AudioFileList.Count; i++)
                    {
                        tFolder = false;
                        for (int j = 0; j < diList.Count; j++)
                        {
                            if (this.AudioFileList[i].FileDirectory == diList[j].Path)
                            {
                                tFolder = true;
                                break;
                            }
                        }
                        if (!tFolder)
                        {
                            DirectoryEntry iFolder = new DirectoryEntry();
                            iFolder.Path = this.AudioFileList[i].FileDirectory;
                            // Name is the parent of the directory with a trailing separator added.
                            // With '/' as the separator, "/a/b" gives "/a/".
                            string tPDirectory = System.IO.Path.GetDirectoryName(iFolder.Path) ?? string.Empty;
                            
                            if (!(tPDirectory == string.Empty || tPDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())))
                                iFolder.Name = tPDirectory + System.IO.Path.DirectorySeparatorChar;
                            else
                                iFolder.Name = tPDirectory;

                            diList.Add(iFolder);
                        }
                    }

                    // The output folder is always added last. The loop below treats the last
                    // diList entry specially and attaches the fade files to it instead of audio
                    // files.
                    DirectoryEntry pfFolder = new DirectoryEntry();
                    pfFolder.Path = Folder + System.IO.Path.DirectorySeparatorChar + "DIGL_OUT";
                    pfFolder.Name = @"D:\";
                    diList.Add(pfFolder);

                    parentIndex = -1;
                    //Indeed: generate the list
                    for (int i = 0; i < diList.Count; i++)
                    {
                        string directoryName = string.Empty;
                        string folder = string.Empty;
                        
                        // A trailing separator is dropped so that the last segment is the
                        // directory's own name. For "/a/b/", folder becomes "/a/b" and
                        // directoryName below becomes "/b", separator included.
                        if (diList[i].Path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                            folder = diList[i].Path.Remove(diList[i].Path.Length - 1);
                        else
                            folder = diList[i].Path;

                        int lastFolderSeparatorIndex = folder.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                        if (lastFolderSeparatorIndex > -1)
                        {
                            // After the trim above, this holds only when the path ended in two
                            // separators; the search then moves back to the separator before.
                            if (lastFolderSeparatorIndex == folder.Length - 1)
                            {
                                string intermediateFolderName = folder.Remove(lastFolderSeparatorIndex);
                                lastFolderSeparatorIndex = intermediateFolderName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            }
                            directoryName = folder.Substring(lastFolderSeparatorIndex);
                        }
                            

                        if (directoryName != string.Empty)
                        {
                            //Last folder separator is followed by a filename
                            tString = System.IO.Path.GetDirectoryName(folder.Replace(directoryName, System.IO.Path.DirectorySeparatorChar.ToString()));
                        }
                        else
                        {
                            tString = System.IO.Path.GetDirectoryName(folder);
                        }

                        // A path with a separator becomes a folder entry (Flags 1) named by its
                        // last segment, with Title holding the full path. ParentIndex -2 marks
                        // that its parent is not yet known; the second pass below can replace it
                        // with the real index.
                        if (directoryName != string.Empty)
                        {
                            tsoList.Add(new FolderEntry() { Title = diList[i].Path, Folder = directoryName.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), string.Empty), ParentIndex = -2, Flags = 1, Length = 0 });
                            parentIndex = tsoList.Count - 1;
                        }
                        else
                        {
                            // A path with no separator is treated as a root. Its path root, with
                            // the first separator removed, becomes an entry with ParentIndex -1,
                            // Flags 0 and Length -1.
                            directoryName = System.IO.Path.GetPathRoot(diList[i].Path);
                            int separatorIndex = directoryName.IndexOf(System.IO.Path.DirectorySeparatorChar);

                            if (separatorIndex > -1)
                                directoryName = directoryName.Remove(separatorIndex, 1);
                            tsoList.Add(new FolderEntry() { Title = directoryName.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), string.Empty), Folder = directoryName.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), string.Empty), ParentIndex = -1, Flags = 0, Length = -1 });
                            parentIndex = tsoList.Count - 1;
                        }

                        // Every diList entry except the last, which is the output folder, gets its
                        // audio files listed right after it, each pointing back to it through
                        // parentIndex.
                        if (i < diList.Count - 1)
                        {
                            List<AudioFile> s1List = this.AudioFileList.FindAll(delegate(AudioFile af) { return af.FileDirectory == diList[i].Path; });
                            for (int j = 0; j < s1List.Count; j++)
                            {
                                // File entries get Flags 2. Their Length holds a four-character
                                // format code rather than a size, chosen by TypeId with the same
                                // groups as in BuildRenderedFiles.
                                FolderEntry fileEntry = new FolderEntry() { Folder = SanitizeFileName(s1List[j].FileName), ParentIndex = parentIndex, Flags = 2 };
                                switch (s1List[j].TypeId)
                                {
                                    case 1:
                                    case 2:
                                        fileEntry.Length = 1463899717; //WAVE
                                        break;
                                    case 4:
                                    case 5:
                                        fileEntry.Length = 1095321158; //AIFF
                                        break;
                                    case 8:
                                        fileEntry.Length = 1399075430; //SD2f
                                        break;
                                    default:
                                        fileEntry.Length = 1463899717; //WAVE
                                        break;
                                }
                                // The index is taken before the Add, so it equals the new entry's
                                // position. If tsoList holds 3 entries, the file becomes index 3,
                                // and its 4099 block writes 3 as its reference.
                                s1List[j].OMFSourceId1 = tsoList.Count;
                                tsoList.Add(fileEntry);
                            }
                        }

                        // The fades hang under the output folder entry, because it is always the
                        // last diList entry.
                        if (i == diList.Count - 1)
                        {
                            for (int j = 0; j < renderedFadeFiles.Count; j++)
                            {
                                // Fade entries set no Flags here, so they keep whatever
                                // FolderEntry gives by default. Their Folder is the TargetName
                                // built in BuildRenderedFiles.
                                FolderEntry fadeEntry = new FolderEntry() { Title = string.Empty, Folder = renderedFadeFiles[j].TargetName };
                                switch (renderedFadeFiles[j].FadeType)
                                {
                                    case 1:
                                    case 2:
                                        fadeEntry.Length = 1463899717; //WAVE
                                        break;
                                    case 4:
                                    case 5:
                                        fadeEntry.Length = 1095321158; //AIFF
                                        break;
                                    case 8:
                                        fadeEntry.Length = 1399075430; //SD2f
                                        break;
                                    default:
                                        fadeEntry.Length = 1463899717; //WAVE
                                        break;
                                }
                                fadeEntry.ParentIndex = parentIndex;
                                tsoList.Add(fadeEntry);
                                // Records each fade's place after the audio files, counted from 1.
                                // For example, with 3 audio files the first fade gets FileNr 4; the
                                // fade regions write FileNr - 1 = 3, and with 2 directory entries the
                                // FADES block writes FileNr + 1 = 5.
                                renderedFadeFiles[j].FileNr = AudioFileList.Count + j + 1;
                            }
                        }
                    }

                    // parentIndex is reset only once here, not for each path, so the first segment
                    // of each path starts from the parent left by the previous path. The lookup
                    // still finds root entries through the -1 test.
                    virtualFolder = String.Empty;
                    int fIndex = -1;
                    parentIndex = -1;

                    char[] fSeparatorChar = new char[] { System.IO.Path.DirectorySeparatorChar };
                    for (int i = 0; i < diList.Count; i++)
                    {
                        // Second pass. Each path is split into segments, and a segment whose Folder
                        // matches an existing entry is reused instead of added.
                        string[] sTemp = diList[i].Path.Split(fSeparatorChar, StringSplitOptions.RemoveEmptyEntries);

                        for (int j = 0; j < sTemp.Length; j++)
                        {
                            virtualFolder = sTemp[j];

                            //Does (the virtual) folder already exist? A folder of the same name under
                            // another parent does not count, unless its parent is still open (-2) or
                            // it is a root (-1).
                            fIndex = tsoList.FindIndex(delegate(FolderEntry t) { return t.Folder == virtualFolder && (t.ParentIndex == parentIndex || t.ParentIndex == -2 || t.ParentIndex == -1); });
                            // Example with '/' as separator: "/a/b" splits into "a" and "b". If no
                            // "a" exists yet, it becomes a new root. "b" then matches the
                            // first-pass entry with ParentIndex -2, which receives the index of
                            // "a" as its parent.
                            if (fIndex == -1 && j == 0)
                            {
                                //Not found, Is the first in diList!!
                                tsoList.Add(new FolderEntry() { Title = string.Empty, Folder = virtualFolder, ParentIndex = -1, Flags = 0, Length = -1 });
                                parentIndex = tsoList.Count - 1;
                            }
                            else if (fIndex == -1)
                            {
                                //Not found and not the first in diList
                                tsoList.Add(new FolderEntry() { Title = string.Empty, Folder = virtualFolder, ParentIndex = parentIndex, Flags = 1, Length = 0 });
                                parentIndex = tsoList.Count - 1;
                            }
                            else
                            {
                                //Found, set parent final
                                if (tsoList[fIndex].ParentIndex == -2)
                                    tsoList[fIndex].ParentIndex = parentIndex;

                                parentIndex = fIndex;
                            }
                        }
                    }
                    #endregion Create the DirectoryList
                }
                // The count is taken after both passes, so folder segments added in the second
                // pass are written too.
                tsoEntryCount = tsoList.Count;
                // hexValue is still 0x5A here, because both branches above set it.
                swFile.Write(hexValue);
                tShort = (short)1;
                if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                swFile.Write(tShort);
                // tsoLengthOffset marks this block's length field. The placeholder 6 is already
                // right for an empty table, since the code short and the count take 2 + 4 = 6
                // bytes.
                tsoLengthOffset = swFile.BaseStream.Position;
                tInt32 = 6;
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                swFile.Write(tInt32); //Has to be overwritten later
                tShort = (short)4154;
                if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                swFile.Write(tShort);
                tInt32 = tsoEntryCount;
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                swFile.Write(tInt32);

                // Each entry is the Flags byte, the 32-bit ParentIndex, the 32-bit byte count of
                // Folder, Folder's characters and the 32-bit Length. Both branches write the same
                // fields in the same order. A Folder of "D" takes 1 + 4 + 4 + 1 + 4 = 14 bytes.
                for (int i = 0; i < tsoEntryCount; i++)
                {
                    FolderEntry tso = tsoList[i];
                    tByte = tso.Flags;
                    swFile.Write(tByte);

                    tInt32 = tso.ParentIndex;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    

                    if (tso.Flags == 0)
                    {
                        //Folder

                        tString = tso.Folder;
                        // The length counts the bytes the writer's UTF-8 encoding gives the
                        // characters.
                        tInt32 = System.Text.Encoding.UTF8.GetByteCount(tString);
                        if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                        swFile.Write(tString.ToCharArray());

                        tInt32 = tso.Length;
                        if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);

                    }
                    else
                    {
                        //File
                        tString = tso.Folder;
                        tInt32 = System.Text.Encoding.UTF8.GetByteCount(tString);
                        if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                        swFile.Write(tString.ToCharArray());

                        //Enter the codec here
                        tInt32 = tso.Length;
                        if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                    }
                }
                endOffset = swFile.BaseStream.Position;

                swFile.BaseStream.Position = tsoLengthOffset;
                // The patched value is the distance from just after the length field to the end of
                // the table. With a single entry named "D", that is 6 + 14 = 20.
                tInt32 = Convert.ToInt32(endOffset - tsoLengthOffset - 4);
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                swFile.Write(tInt32);

                // Moving back to the end makes the audio blocks follow the table rather than
                // overwrite it.
                swFile.BaseStream.Position = endOffset;

                #endregion Header

                #region WAVE

                // One 4099 block is written per audio file, in AudioFileList order. The 32-bit
                // value after its code is the file's index in the folder table, taken from
                // OMFSourceId1.
                foreach(AudioFile vWave in this.AudioFileList)
                {
                    swFile.Write(hexValue);
                    tShort = 6;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    // 117 equals the bytes after this field: the code (2), the reference (4), the
                    // 4097 block (1 + 2 + 4 + 33 = 40), the 4147 block (1 + 2 + 4 + 2 = 9) and the
                    // 8454 block (1 + 2 + 4 + 55 = 62).
                    tInt32 = 117;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32); //Is overwritten later
                    tShort = 4099;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = Convert.ToInt32(vWave.OMFSourceId1);
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);

                    swFile.Write(hexValue);
                    tShort = 2;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    // 33 counts the 4097 code (2), the sample rate (4), the channel and bit-rate
                    // bytes (2), the 8-byte sample count (8), the type byte (1) and four 32-bit
                    // values (16).
                    tInt32 = 33;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 4097;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = Convert.ToInt32(vWave.SampleRate);
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tByte = (byte)vWave.Channels;
                    swFile.Write(tByte);
                    // Convert.ToByte throws when BitRate falls outside 0 to 255, and the catch
                    // below logs the error and rethrows it.
                    tByte = Convert.ToByte(vWave.BitRate);
                    swFile.Write(tByte);
                    // The sample count fills an 8-byte slot written as two 32-bit halves. On Mac
                    // it is a zero high half and then the count, both swapped; on PC it is the
                    // count and then zero. Together they read as one 64-bit count in the chosen
                    // byte order.
                    if (isMac)
                    {
                        tInt32 = 0;
                        tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                        tInt32 = Convert.ToInt32(vWave.SampleCount);
                        tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                    }
                    else
                    {
                        tInt32 = Convert.ToInt32(vWave.SampleCount);
                        swFile.Write(tInt32);
                        tInt32 = 0;
                        swFile.Write(tInt32);
                    }

                    // The type byte uses the same TypeId groups as the codec code: 3 for 1, 2 and
                    // unlisted values, 4 for 4 and 5, and 2 for 8.
                    switch (vWave.TypeId)
                    {
                        case 1: //24-bit
                        case 2: //16-bit
                            tByte = 3;
                            break;
                        case 4: //32-bit
                        case 5: //32-bit f
                            tByte = 4;
                            break;
                        case 8: //24-bit Little Endian
                            tByte = 2;
                            break;
                        default:
                            tByte = 3;
                            break;
                    }

                    swFile.Write(tByte);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 42;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    
                    // Two trailing blocks complete each entry: a 4147 block whose only content is
                    // its code, and an 8454 block holding its code plus 53 zero bytes, 2 + 53 =
                    // 55.
                    swFile.Write(hexValue);
                    tShort = 2;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 2;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 4147;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    swFile.Write(hexValue);
                    tShort = 9;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 55;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 8454;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tByte = 0;
                    for (int i = 0; i < 53; i++)
                        swFile.Write(tByte);
                }

                #endregion WAVE

                #region FADES

                // Fades use the same block layout as audio files, in renderedFadeFiles order, so
                // the lengths 117 and 33 hold here too.
                for (int i = 0; i < renderedFadeFiles.Count; i++)
                {
                    FadeFile iFade = renderedFadeFiles[i];

                    swFile.Write(hexValue);
                    tShort = 6;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 117;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32); //Is overwritten later
                    tShort = 4099;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    // The fade's reference is its index in the folder table: FileNr counts the
                    // audio files before it, and diList.Count the directory entries, the output
                    // folder included.
                    tInt32 = iFade.FileNr + diList.Count - 1;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);

                    swFile.Write(hexValue);
                    tShort = 2;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 33;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 4097;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    // Fades take the session's SampleRate and BitRate instead of a source file's,
                    // and are always written as one channel.
                    tInt32 = Convert.ToInt32(this.SampleRate);
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tByte = 1;
                    swFile.Write(tByte);
                    tByte = Convert.ToByte(this.BitRate);
                    swFile.Write(tByte);
                    if (isMac)
                    {
                        tInt32 = 0;
                        tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                        // StartTime sits in the 8-byte sample-count slot, split into halves the
                        // same way as for audio files.
                        tInt32 = Convert.ToInt32(iFade.StartTime);
                        tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                        swFile.Write(tInt32);
                    }
                    else
                    {
                        tInt32 = Convert.ToInt32(iFade.StartTime);
                        swFile.Write(tInt32);
                        tInt32 = 0;
                        swFile.Write(tInt32);
                    }

                    // FadeType is the first audio file's TypeId, copied in BuildRenderedFiles, and
                    // is mapped with the same groups as the audio files.
                    switch (iFade.FadeType)
                    {
                        case 1: //24-bit
                        case 2: //16-bit
                            tByte = 3;
                            break;
                        case 4: //32-bit float
                        case 5: //32-bit float
                            tByte = 4;
                            break;
                        case 8: //24-bit Little Endian
                            tByte = 2;
                            break;
                        default:
                            tByte = 3;
                            break;
                    }

                    swFile.Write(tByte);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 42;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tInt32 = 0;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    
                    swFile.Write(hexValue);
                    tShort = 2;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 2;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 4147;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    swFile.Write(hexValue);
                    tShort = 9;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tInt32 = 55;
                    if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                    swFile.Write(tInt32);
                    tShort = 8454;
                    if (isMac) tShort = (System.Net.IPAddress.HostToNetworkOrder(tShort));
                    swFile.Write(tShort);
                    tByte = 0;
                    for (int j = 0; j < 53; j++)
                        swFile.Write(tByte);
                }

                #endregion FADES

                #region Finish all: write length

                // The outer length covers everything from just after the field at startOffset up
                // to here: the 4100 code, the count, the folder table and every 4099 block.
                endOffset = swFile.BaseStream.Position;
                swFile.BaseStream.Position = startOffset;
                // Convert.ToInt32 throws if the span exceeds int range; the catch below logs the
                // failure and hands it on to Save.
                tInt32 = Convert.ToInt32(endOffset - startOffset - 4);
                if (isMac) tInt32 = (System.Net.IPAddress.HostToNetworkOrder(tInt32));
                swFile.Write(tInt32);
                // Moving back to the end lets later writes continue after this section.
                swFile.BaseStream.Position = endOffset;

                #endregion Finish all: write length
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Unable to write file header.", true);
                Fire_WriteLog(this, ex.Message, true);
                throw;
            }
        }

        /// <summary>
        /// Writes a constant block at editTableOffset. A ChunkEntry recording that position is
        /// added to blocks, then the hex string is turned into bytes two characters at a time.
        /// Unlike WriteProject, the catch only logs, so a failure leaves a partial block behind and
        /// the method returns normally.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteFixedBlock(BinaryWriter swFile, long editTableOffset, Boolean isMac)
        {
            string tString = string.Empty;

            try
            {
                swFile.BaseStream.Position = editTableOffset;

                #region Header

                byte hexValue;

                ChunkEntry objectRef = new ChunkEntry();
                objectRef.EventType = 75;
                objectRef.EventCode = 8342;
                objectRef.Name = "137066.88";
                objectRef.Position = editTableOffset;
                objectRef.ChildCount = 1;
                objectRef.Description = string.Empty;

                blocks.Add(objectRef);
                blockCount++;

                //Write stuff
                tString = "4A0002153600004A011BE17593CFD69100008116000000000000000000043FFFFFFF0000000000000000000000(…)";

                // Each step reads two characters as one base-16 byte. A pair that is not hex makes
                // Convert.ToByte throw inside the loop, and the exception reaches the catch below.
                for (int i = 0; i < tString.Length; i = i + 2)
                {
                    string t = tString.Substring(i, 2);
                    hexValue = System.Convert.ToByte(t, 16);
                    swFile.Write(hexValue);
                }

                #endregion Header
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Trying to part 2 file header.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
#pragma warning restore 162

        #endregion Generic

        #endregion Private methods
    }
}
