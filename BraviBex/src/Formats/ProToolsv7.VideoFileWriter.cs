using System;
using System.Collections.Generic;
using System.IO;
using BraviBex.Model;
using System.Net;
#pragma warning disable 219

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        /// <summary>
        /// Write project body: header, media directory entries and source video records
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]  
        void WriteProjectBody(System.IO.BinaryWriter fs, long offset, bool IsBigEndian, bool IncludeSessionTimecodes)
        {
            byte btmp = new byte();

            short sht = new short();

            int inttmp = 0;

            string sVar = String.Empty;

            Int32 count = 0;      // directory entry count
            Int64 countPos = 0;   // file stream positions 
            Int64 endPos = 0;     // file stream positions
            Int64 lengthPos = 0;  // file stream positions

            int includeDirs = 0;

            List<FolderEntry> directoryEntries = new List<FolderEntry>();
            List<DirectoryEntry> dirList = new  List<DirectoryEntry>();

            int parentIndex = -1;
            string folderName = string.Empty;

            try
            {
               // Every writer seeks to its own offset first, so chunks can be written in any order
               // as long as the caller's offsets do not overlap.
               fs.BaseStream.Position = offset;

                ChunkEntry part = new ChunkEntry();
                part.EventType = 3;  //0x00000003;
                part.EventCode = 4102; //0x1006;
                part.Name = "Dir 1 : Pro Tools 10.0.0";
                part.Position = offset;
                part.ChildCount = 1;
                part.Description = string.Empty;
                // Registering the chunk before any byte is written means it stays in blocks even
                // if writing later fails in the catch below.
                blocks.Add(part);
                blockCount++;
                
                // Each chunk starts with the marker byte 0x5a, then a 2-byte version or type, a
                // 4-byte length, and a 2-byte ID. Single bytes are never byte-swapped.
                fs.Write((byte)0x5a);

                // HostToNetworkOrder swaps on a little-endian host, so IsBigEndian turns every
                // short and int into big-endian order. Without it the values stay in host order.
                sht = 0x02;   if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);
                
                // File Size -- can be fixed only by re-reading the size later
                countPos = fs.BaseStream.Position;                
                // With no directories this 19 stays as written: ID 2 + flag 4 + empty child chunk
                // (1 + 2 + 4 + 2 + 4 = 13) = 19. In the directory branch it is overwritten at the
                // end of the method.
                inttmp = 19;  if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                // Include Binary 4102
                sht = part.EventCode;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                // Include other directories?
                if (IncludeSessionTimecodes && (VideoFileList.Count > 0)) includeDirs = 1; else includeDirs = 0;

                // This flag is 1 only when session timecodes are requested and at least one video
                // file exists. Otherwise only the empty 0x103a child is written.
                inttmp = includeDirs;
                if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                fs.Write(inttmp);

                if (includeDirs == 0)
                {
                         // 0 - Child Item Header
                         fs.Write((byte)0x5a);
                     
                         // 1 - Version 
                         sht = 0x01; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);
                         
                         // 2 - Length
                         inttmp = 6; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); fs.Write(inttmp);

                         // 3 - ID
                         sht = 0x103a; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                         // 4 - Entry count
                         inttmp = 0; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); fs.Write(inttmp);
                 }
                else
                {
                    bool found = false;
                    int x;
                    int y;
 
                     // Pass 1 collects each distinct FileDirectory once, in first-seen order. The
                     // comparison is exact and case-sensitive, so paths differing only in case or
                     // a trailing separator become separate entries.
                     for (x = 0; x < VideoFileList.Count; x++)
                    {
                        // 1a - Build Media Directory List
                        found = false;
                        for (y = 0; y < dirList.Count; y++)
                        {
                            if (VideoFileList[x].FileDirectory == dirList[y].Path)
                                {
                                found = true;
                                break;
                                }

                        }

                        if (found)
                        {
                            continue;
                        }

                        DirectoryEntry directoryPath;
                        directoryPath = new DirectoryEntry();
                        directoryPath.Path = VideoFileList[x].FileDirectory;

                        // Name gets the parent directory plus a separator, or stays empty when the
                        // path has no parent (a root).
                        string parent = Path.GetDirectoryName(directoryPath.Path);
                        if (parent != string.Empty) 
                            directoryPath.Name = parent + Path.DirectorySeparatorChar; 
                        else 
                            directoryPath.Name = parent;

                        dirList.Add(directoryPath);
                    }
 
                    parentIndex = -1;
                   
                    // 1b - Build Directory Entries
                    for (x = 0; x < dirList.Count; x++)
                    {
                        string fn = Path.GetFileName(dirList[x].Path);

                        string path = Path.GetDirectoryName(dirList[x].Path);

                        // An empty file name means the path is a root such as a drive. It becomes
                        // a top-level entry with ParentIndex -1, Flags 0 and Length -1.
                        if (fn != string.Empty)
                        {
                            FolderEntry folderEntry = new FolderEntry();
                            folderEntry.Title = dirList[x].Path;
                            folderEntry.Folder = fn;
                            // -2 marks "parent not yet known". Pass 3 replaces it once the folder
                            // chain above this directory is built.
                            folderEntry.ParentIndex = -2;
                            folderEntry.Flags = 1;
                            folderEntry.Length = 0;
                            directoryEntries.Add(folderEntry);
                            parentIndex = directoryEntries.Count - 1;
                        }
                        else
                        {
                            fn = Path.GetPathRoot(dirList[x].Path);
                            // Only the first separator is removed from the root, e.g. "C:\"
                            // becomes "C:".
                            int indx = fn.IndexOf(Path.DirectorySeparatorChar);
                            if (indx > -1) fn = fn.Remove(indx, 1);

                            FolderEntry folderEntry = new FolderEntry();
                            folderEntry.Title = fn;
                            folderEntry.Folder = fn;
                            folderEntry.ParentIndex = -1;
                            folderEntry.Flags = 0;
                            folderEntry.Length = -1;
                            directoryEntries.Add(folderEntry);
                            parentIndex = directoryEntries.Count - 1;
                        }

                        // Files are collected here for every directory in
                        // dirList.
                        if (x < dirList.Count)
                        {
                            // The anonymous delegate reads x while FindAll runs synchronously
                            // inside this iteration, so it sees the current directory.
                            List<VideoFile> rslt = VideoFileList.FindAll(delegate(VideoFile item)
                            {
                                return item.FileDirectory == dirList[x].Path;
                            });

                            for (int k = 0; k < rslt.Count; k++)
                            {
                              VideoFile oVideo = rslt[k];

                              FolderEntry fileEntry = new FolderEntry();  
                              fileEntry.Folder = SanitizeFileName(oVideo.FileName);
                              fileEntry.ParentIndex = parentIndex;
                              fileEntry.Flags = 2;

                              // Length carries a four-character type code for files. Each constant
                              // is the ASCII tag packed big-endian into an int, for example 'WAVE'
                              // = 0x57415645 = 1463899717. Unknown TypeIds get 0.
                              switch (oVideo.TypeId)
                              {
                                  case 1:
                                  case 2:
                                      fileEntry.Length = 1463899717;  // 'WAVE'
                                  break;
                                  case 4:
                                  case 5:
                                      fileEntry.Length = 1095321158;   // 'AIFF'
                                  break;
                                  case 8:
                                      fileEntry.Length = 1399075430;   // 'Sd2f'
                                  break;
                                  case 11:
                                      fileEntry.Length = 1096173856;   // 'AVI '
                                  break;
                                  default:
                                      fileEntry.Length = 0;
                                  break;
                              }

                              // SourceID is the file's index within its own directory's list, not
                              // a global index. It is written later into that file's source
                              // record.
                              oVideo.SourceID = k;
                              directoryEntries.Add(fileEntry);
                            }

                        }

                    }

                    folderName = string.Empty;
                    int FindParentResult = -1;
                    parentIndex = -1;
                    char[] delimit = new char[] {Path.DirectorySeparatorChar};
                    string[] arrayPath;
                  
                    // Pass 3 walks each path segment to build the folder chain, reusing existing
                    // entries where it can. parentIndex carries the previous segment's index.
                    for (x = 0; x < dirList.Count; x++)
                    {
                        arrayPath = dirList[x].Path.Split(delimit,System.StringSplitOptions.RemoveEmptyEntries);

                        for (y = 0; y < arrayPath.Length; y++)
                        {
                            folderName = arrayPath[y];
                            
                            // The match is by Folder name, and the first hit wins. A folder of the
                            // same name under another parent does not count, unless its parent is
                            // still open (-2) or it is a root (-1).
                            FindParentResult = directoryEntries.FindIndex(delegate(FolderEntry r)
                                                    {
                                                        return r.Folder == folderName && (r.ParentIndex == parentIndex || r.ParentIndex == -2 || r.ParentIndex == -1);
                                                    });
                             
                            if (FindParentResult == -1)
                            {
                                // A missing first segment becomes a new top-level entry. Any
                                // deeper missing segment becomes a child of the previous segment.
                                if (y == 0)
                                {
                                    FolderEntry folderEntry = new FolderEntry();
                                    folderEntry.Title = string.Empty;
                                    folderEntry.Folder = folderName;
                                    folderEntry.ParentIndex = -1;
                                    folderEntry.Flags = 0;
                                    folderEntry.Length = -1;
                                    directoryEntries.Add(folderEntry);
                                    parentIndex = directoryEntries.Count - 1;
                                }
                                else
                                {
                                    FolderEntry folderEntry = new FolderEntry();
                                    folderEntry.Title = string.Empty;
                                    folderEntry.Folder = folderName;
                                    folderEntry.ParentIndex = parentIndex;
                                    folderEntry.Flags = 1;
                                    folderEntry.Length = 0;
                                    directoryEntries.Add(folderEntry);
                                    parentIndex = directoryEntries.Count - 1;
                                }
                            }
                            else
                            {
                                // Only placeholder parents are filled in, and a parent already set
                                // is kept. parentIndex then follows the found entry, so later
                                // segments hang below it.
                                if (directoryEntries[FindParentResult].ParentIndex == -2) directoryEntries[FindParentResult].ParentIndex = parentIndex;
                                parentIndex = FindParentResult;
                            }

                        }

                    }

                    // The count is taken after all three passes, because pass 3 can append
                    // entries.
                    count = directoryEntries.Count;

                    fs.Write((byte)0x5a);
                    sht = 0x01; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);

                    // The position of the length field is saved because the real size is known
                    // only after all entries are written.
                    lengthPos = fs.BaseStream.Position;                    
                    inttmp = 6; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); fs.Write(inttmp);

                    sht = 0x103a; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);
                    
                    inttmp = count; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);   fs.Write(inttmp);  // Count 

                    for (x = 0; x < count; x++)
                    {
                        btmp = directoryEntries[x].Flags;
                        fs.Write(btmp);

                        // parent
                        inttmp = directoryEntries[x].ParentIndex;
                        if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                        fs.Write(inttmp);

                        // Both branches write the same layout: flags, parent, name length, name
                        // characters, then Length.
                        if (directoryEntries[x].Flags == 0)
                        {
                            sVar = directoryEntries[x].Folder;
                            // The prefix counts the bytes the writer's UTF-8 encoding gives the
                            // characters.
                            inttmp = System.Text.Encoding.UTF8.GetByteCount(sVar); if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); 
                            fs.Write(inttmp);

                            fs.Write(sVar.ToCharArray());

                            inttmp = directoryEntries[x].Length;
                            if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                            fs.Write(inttmp);
                    
                        }
                        else    // Type = FILE
                        {
                            sVar = directoryEntries[x].Folder;
                            inttmp = System.Text.Encoding.UTF8.GetByteCount(sVar); if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                            fs.Write(inttmp);

                            fs.Write(sVar.ToCharArray());

                            inttmp = directoryEntries[x].Length;
                            if  (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                            fs.Write(inttmp);

                        }
     
                    }
                    
                    // fix length field written earlier
                    endPos = fs.BaseStream.Position;
                    // The length is measured from just after the length field to the current end.
                    // A chunk with no entries would give 6 again (2-byte ID + 4-byte count).
                    fs.BaseStream.Position = lengthPos;

                    // Convert.ToInt32 throws on a chunk over Int32.MaxValue bytes. Like any
                    // failure here, that is only logged.
                    inttmp = System.Convert.ToInt32(endPos - lengthPos - 4); if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                    fs.Write(inttmp);

                    // Returning to the end is required so the following records append rather than
                    // overwrite entries.
                    fs.BaseStream.Position = endPos;

                    // One source record is written per video file, in VideoFileList order rather
                    // than directory order.
                    foreach (VideoFile oVideo in VideoFileList)
                    {
                        fs.Write((byte)0x5a);

                        sht = 0x03; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);   //Type - String
                        // 54 = ID 2 + SourceID 4 + nested chunk 48 (1 + 2 + 4 + 2 + 39 zero
                        // bytes).
                        inttmp = 54; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); fs.Write(inttmp);   // Length
                        sht = 0x1005; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);   // ID

                        // Source Video ID
                        inttmp = System.Convert.ToInt32(oVideo.SourceID);
                        if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                        fs.Write(inttmp);

                        fs.Write((byte)0x5a);

                        sht = 0x05; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);   //Type - Stream
                        // 41 = ID 2 + 39 zero bytes written below.
                        inttmp = 41; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp); fs.Write(inttmp);   // Length
                        sht = 0x1002; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht); fs.Write(sht);   // ID

                        btmp = 0x00;
                        for (int ix = 0; ix < 39; ix++)
                        {
                            fs.Write(btmp);
                        }

                    }                                      


                    endPos = fs.BaseStream.Position;
                    // The outer length at countPos is patched last, because it spans the directory
                    // chunk and all source records.
                    fs.BaseStream.Position = countPos;
      
                    // Subtracting 4 excludes the length field itself, as for the inner chunk.
                    inttmp = System.Convert.ToInt32(endPos - countPos -4); if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);
                    fs.Write(inttmp);

                    fs.BaseStream.Position = endPos;
                }


            }
            catch(Exception e)
            {
                // Errors are logged and not rethrown. The stream may then hold a partial chunk,
                // with unpatched lengths and an undefined position.
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);
            }


        }

        /// <summary>
        /// Write Pro Tools Markers
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WritePT_MARKERSMarkers(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            byte btmp = 0x5a;
            int inttmp;
            Int16 sht;
            
            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part = new ChunkEntry();
                part.EventType = 36; //0x00000024;
                part.EventCode = 8231; //0x2027;
                part.Name = "Dir 4 : Pro Tools Markers Extended";
                part.Position = offset;
                part.ChildCount = 1;
                part.Description = string.Empty;
                blocks.Add(part);
                blockCount++;

                fs.Write(btmp);

                sht = 0x02; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                // 6 = ID 2 + 4-byte zero count.
                inttmp = 6; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                sht = part.EventCode;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);   

                inttmp = 0; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Write Pro Tools Extended 
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteFooterBlock2(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            byte btmp = 0x5a;
            int inttmp;
            Int16 sht;
            string sVar = string.Empty;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part = new ChunkEntry();
                part.EventType = 34; //0x00000022;
                part.EventCode = 8229; //0x2025;
                part.Name = "Dir 5 : Pro Tools Extended";
                part.Position = offset;
                part.ChildCount =  1;
                part.Description = string.Empty;
                blocks.Add(part);
                blockCount++;

                fs.Write(btmp);

                sht = 0x01; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                // 20 = ID 2 + four ints (16) + one short (2).
                inttmp = 20; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                sht = part.EventCode;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);   

                inttmp = 0; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                sht = 0; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Write Pro Tools Something 5
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteSettingsBlock(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            byte btmp = 0x5a;
            int inttmp;
            Int16 sht;
            string sVar = string.Empty;
         
            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part  = new ChunkEntry();
                part.EventType = 54; // 0x00000036;
                part.EventCode = 8280; // 0x2058;
                part.Name = "Dir 6 : Pro Tools Something 5";
                part.Position = offset;
                part.ChildCount =  1;
                part.Description = string.Empty;
                blocks.Add(part);
                blockCount++;

                fs.Write(btmp);

                sht = 0x11; if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                // 93 is the sum of every field below after the ID: ID 2, five bytes, then ints,
                // bytes and shorts, totalling 93. Adding or removing a field here requires
                // changing this value.
                inttmp = 93; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                sht = part.EventCode;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);   

                // These bytes are fixed settings values written as-is. Single bytes need no
                // byte-order handling.
                btmp = 0x01;  fs.Write(btmp);
                btmp = 0x01;  fs.Write(btmp);
                btmp = 0x00;  fs.Write(btmp);
                btmp = 0x01;  fs.Write(btmp);
                btmp = 0x01;  fs.Write(btmp);

                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                btmp = 0x01;  fs.Write(btmp);
                inttmp = 60;  if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                btmp = 0xff;  fs.Write(btmp);
                btmp = 0xee;  fs.Write(btmp);
                 
                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                inttmp = 2;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                sht =  1;     if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                sht = 0;      if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                btmp = 0x01;  fs.Write(btmp);
                fs.Write(btmp);

                // The same swapped value is written twice, so the second write needs no second
                // swap.
                sht = 256;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                fs.Write(sht);

                sht = 1;      if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                sht = 10;     if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                sht = 5;      if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                fs.Write(inttmp);
                fs.Write(inttmp);
                fs.Write(inttmp);

                inttmp = 800; if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);

                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                fs.Write(inttmp);

                sht = 256;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                fs.Write(inttmp);

                inttmp = 1;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                sht = 0x00;   if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);

                sht = 256;    if (IsBigEndian) sht = System.Net.IPAddress.HostToNetworkOrder(sht);  fs.Write(sht);
                inttmp = 0;   if (IsBigEndian) inttmp = System.Net.IPAddress.HostToNetworkOrder(inttmp);  fs.Write(inttmp);
                
                btmp = 0x01;      fs.Write(btmp);

            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// Write Pro Tools arrays 2 and 3
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock11(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            // Unlike the other writers, the seek happens before the try block, so a bad offset
            // throws to the caller instead of being logged.
            string bytes = string.Empty;
            byte btmp = 0x00;

            fs.BaseStream.Position = offset;

            try
            {
                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 11; //0x0000000B;
                part1.EventCode = 4160; // 0x1040;
                part1.Name = "Dir 10 : Pro Tools array 2";
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                ChunkEntry part2 = new ChunkEntry();
                part2.EventType = 12; // 0x0000000C;
                part2.EventCode = 4162; // 0x1042;
                part2.Name = "Dir 11 : Pro Tools array 3";
                // The second chunk's recorded position is fixed at 459 bytes into the hex data
                // below. Editing that data means updating this offset.
                part2.Position = offset + 459;
                part2.ChildCount =  1;
                part2.Description = string.Empty;
                blocks.Add(part2);
                blockCount++;

                bytes = "5a00020000000c00001040001000000000000b00001040001000000000000c0000104202022020000000b00000f0154796e06060000010000000105000000000000000400000001cff14580000000008019cf9a000000000000b64cf8420000000500000010437573746f6d697a656420412e4169666600000000000001000001200c4e3d09e853cd00ffffffffffffffff0000000002000102000004b0000005dc00000f7fffff0000000b00000f01436f6c6f7200000006000000000000000000000000000000000000000000000000000000000000000000ffff00000000000000000000000000000000000c00001040001000000000000b00001040";
                long ix;
                // The hex string is read two digits per byte, so it must have an even length of
                // valid hex digits. Otherwise Convert or Substring throws after earlier bytes are
                // already written.
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }

            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);

            }
            
        }

        /// <summary>
        /// Write Pro Tools array 4
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock13(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 13; //0x0000000D;
                part1.EventCode = 4173; // 0x104D;
                part1.Name = "Dir 12 : Pro Tools array 4";
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                // Written verbatim, with no byte-order handling, so the output is the same
                // whatever IsBigEndian is.
                bytes = "5a0001000000000000307365636f6e64446973706c6179000000000000000000030000001f1f0101000100000000060000000100000010000000010000001e00000002000000000000000000000000000000000000000000000000000000000000";
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }    
            }
              catch (Exception e)
            {
                Fire_WriteLog(this, "Failed to write header info!", true);
                Fire_WriteLog(this, e.Message, true);

            }
        
        }

        /// <summary>
        /// Write Pro Tools block 72
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock72(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 72; //0x00000048;
                part1.EventCode = 8318; // 0x207E;
                // Names, hex data and log messages for these blocks come from StringTable by
                // numeric key. Changing a key changes what is written.
                part1.Name = StringTable.Strings.Lookup(39434);
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                // The looked-up text is decoded two characters per byte in the same way as the
                // inline hex blocks, so it must be valid even-length hex.
                bytes = StringTable.Strings.Lookup(39482);
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(39530), true);
                Fire_WriteLog(this, e.Message, true);

            }
        }

        /// <summary>
        /// Write Pro Tools block 46
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock46(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 46; //0x0000002E;
                part1.EventCode = 8263; // 0x2047;
                part1.Name = StringTable.Strings.Lookup(39618);
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                bytes = StringTable.Strings.Lookup(39670);
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(39742), true);
                Fire_WriteLog(this, e.Message, true);

            }
        }

        /// <summary>
        /// Write Pro Tools block 47
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock47(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 47; //0x0000002F;
                part1.EventCode = 8265; // 0x2049;
                part1.Name = StringTable.Strings.Lookup(39834);
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                bytes = StringTable.Strings.Lookup(39882);
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(40002), true);
                Fire_WriteLog(this, e.Message, true);

            }
        }

        /// <summary>
        /// Write Pro Tools block 48
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock48(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 48; //0x00000030;
                part1.EventCode = 8266; // 0x204A;
                part1.Name = StringTable.Strings.Lookup(40090);
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                bytes = StringTable.Strings.Lookup(40132);
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(40340), true);
                Fire_WriteLog(this, e.Message, true);

            }
        }

        /// <summary>
        /// Write Pro Tools block 53
        /// </summary> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        void WriteHexBlock53(System.IO.BinaryWriter fs, long offset, bool IsBigEndian)
        {
            string bytes = string.Empty;
            byte btmp = 0x00;

            try
            {
                fs.BaseStream.Position = offset;

                ChunkEntry part1 = new ChunkEntry();
                part1.EventType = 53; //0x00000035;
                part1.EventCode = 8278; // 0x2056;
                part1.Name = StringTable.Strings.Lookup(40422);
                part1.Position = offset;
                part1.ChildCount = 1;
                part1.Description = string.Empty;
                blocks.Add(part1);
                blockCount++;

                bytes = StringTable.Strings.Lookup(40452);
                long ix;
                for (ix = 0; ix <= bytes.Length - 1; ix += 2)
                {
                    string s = bytes.Substring((int) ix, 2);
                    btmp = Convert.ToByte(s, 16);
                    fs.Write(btmp);
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(40632), true);
                Fire_WriteLog(this, e.Message, true);

            }
        }
    }
}
