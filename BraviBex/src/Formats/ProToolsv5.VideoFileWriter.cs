/*
 * Writes parts of a project into a chunked binary layout through a BinaryWriter. The pool block
 * describes the folder tree and media files of VideoFileList. Fixed settings, mixer and view
 * records follow, along with several blocks whose bytes come from hex strings in StringTable. Each
 * writer seeks to the position it is given, appends a ChunkEntry to the shared blocks list and
 * increments blockCount before emitting bytes, and reports failures through Fire_WriteLog instead
 * of throwing. The pool, settings, mixer and view records start with the byte 90, a short, an int
 * body size that counts the bytes after itself, and a short block type.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using BraviBex.Model;
using System.Runtime.CompilerServices;
using System.Text;

namespace BraviBex.Formats {

	public partial class ProToolsv5 : Project {

		/// <summary>
		/// Writes the pool chunk at position. When withFiles is false or VideoFileList is empty, it
		/// writes only an empty nested resource directory. Otherwise it builds a flat list of
		/// folder and file entries linked by parent indices, writes that list as a nested chunk,
		/// writes one property chunk per video file, and back-patches both body sizes. As a side
		/// effect it sets SourceID on the listed files.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WritePool(BinaryWriter writer, long position, bool bigEndian, bool withFiles) {

			byte temp;

			int lsize;
			int bodysize;
			int bodySizeLoc;
			long hashPos;

			int poolSize;

			short tshort;
			byte tbyte;

			string tstr;

			int dirSize;

			long hashLoc;
			long hashEnd;

			int numFolders;

			ChunkEntry hashRec;
			DirEntry aDir;
			bool match0;
			int i, j;
			string dirName;
			FolderEntry2 entry;
			string vOnlyFileName;
			int ib;
			List<VideoFile> tVfList;
			int vi;
			Predicate<VideoFile> videoMatch;
			VideoFolderMatchContext folderContext;
			int dii;
			char[] separators;
			string[] parts;
			int dji;
			Predicate<FolderEntry2> folderMatch;
			FolderEntry2 folderEntry;

			// Collects each distinct FileDirectory of the video files. Its dirList is assigned a
			// few lines below, before any use.
			VideoDirectoryList directories = new VideoDirectoryList();
			
			// Hash Pool
			temp = 90; // Header
			lsize = 0;

			tbyte = 0;
			tstr = String.Empty;
			bodysize = 0;

			hashPos = 0;
			hashEnd = 0;

			dirSize = 0;

			directories.dirList = new List<DirEntry>();

			// The flat tree that gets written out in list order, so every ParentIndex is a
			// position in this list. -1 marks a root, and -2 marks a directory whose parent is not
			// yet known.
			List<FolderEntry2> dirData = new List<FolderEntry2>();
			try {
				writer.BaseStream.Position = position;

				hashRec = new ChunkEntry();
				hashRec.Level = 3;
				hashRec.BlockType = 4102; // Hash Pool
				hashRec.Name = StringTable.Strings.Lookup(89548);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				// The entry is recorded before any byte is written, so it stays in blocks even if
				// a later write fails.
				blocks.Add(hashRec);
				blockCount++;

				writer.Write(temp);
				tshort = 2;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				// Remembers where the outer body-size field starts, so the file branch can
				// overwrite it once the real length is known.
				hashPos = writer.BaseStream.Position;

				// 19 is the exact body length of the empty case: block type 2 + folder count 4 +
				// nested byte 1 + short 2 + size 4 + type 2 + resource count 4 = 19. The file
				// branch replaces it at the end.
				bodySizeLoc = 19;
				if (bigEndian) {
					bodySizeLoc = IPAddress.HostToNetworkOrder(bodySizeLoc);
				}
				writer.Write(bodySizeLoc);

				tshort = hashRec.BlockType;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				// For example, withFiles true with an empty VideoFileList still gives 0 and takes
				// the empty-directory branch.
				if (withFiles && VideoFileList.Count > 0) {
					numFolders = 1;
				} else {
					numFolders = 0;
				}

				lsize = numFolders;
				if (bigEndian) { 
					lsize = IPAddress.HostToNetworkOrder(numFolders);
				}
				writer.Write(lsize);

				if (numFolders == 0) {
					// Resource directory
					writer.Write(temp);
					tshort = 1;
					if (bigEndian) {
						tshort = IPAddress.HostToNetworkOrder(tshort);
					}
					writer.Write(tshort);

					// 6 covers the nested block type short (2) plus the resource count int (4).
					bodysize = 6;
					if (bigEndian) {
						bodysize = IPAddress.HostToNetworkOrder(bodysize);
					}
					writer.Write(bodysize);

					tshort = 4154;
					if (bigEndian) {
						tshort = IPAddress.HostToNetworkOrder(tshort);
					}
					writer.Write(tshort);

					bodysize = 0;
					if (bigEndian) {
						bodysize = IPAddress.HostToNetworkOrder(bodysize);
					}
					writer.Write(bodysize); // Resource count


				} else {

					folderMatch = null;
					folderContext = new VideoFolderMatchContext();
					folderContext.DirectoryList = directories;

					match0 = false;
					// Adds each FileDirectory once, compared by exact string equality, so two
					// spellings of the same folder become two entries.
					for (i = 0; i < VideoFileList.Count; i++ ) {
						match0 = false;
						for (j = 0; j < directories.dirList.Count; j++) {
							if (VideoFileList[i].FileDirectory == directories.dirList[j].FileDirectory) {
								match0 = true;
								break;
							}
						}
						if (match0) { continue; }
						aDir = new DirEntry();
						aDir.FileDirectory = VideoFileList[i].FileDirectory;
						vOnlyFileName = Path.GetDirectoryName(aDir.FileDirectory);
						if (vOnlyFileName != String.Empty) {
							aDir.DirectoryName = vOnlyFileName + Path.DirectorySeparatorChar;
						} else {
							aDir.DirectoryName = vOnlyFileName;
						}
						directories.dirList.Add(aDir);
					}
					folderContext.parentIndex = -1;

					videoMatch = null;
					VideoFileMatcher matcher = new VideoFileMatcher();
					matcher.FolderContext = folderContext;
					matcher.DirectoryContext = directories;
					matcher.Index = 0;

					// Build directory list
					for (matcher.Index = 0; matcher.Index < directories.dirList.Count; matcher.Index++) {
						// GetFileName returns the last path component, for example Clips for a
						// directory path ending in Clips. It is empty when the path ends in a
						// separator, as a bare root does.
						vOnlyFileName = Path.GetFileName(directories.dirList[matcher.Index].FileDirectory);
						dirName = Path.GetDirectoryName(directories.dirList[matcher.Index].FileDirectory);
						if (vOnlyFileName != String.Empty) {
							entry = new FolderEntry2();
							entry.FullPath = directories.dirList[matcher.Index].FileDirectory;
							entry.Folder = vOnlyFileName;
							// The -2 placeholder is replaced in the component pass below, once the
							// directory's parent folder exists in dirData.
							entry.ParentIndex = -2;
							entry.Flags = 1; // directory
							entry.Depth = 0;
							dirData.Add(entry);
							folderContext.parentIndex = dirData.Count - 1;
						} else { // root folder
							// For a root, GetPathRoot keeps only the root, and the first separator
							// is removed. For example, a root of C: followed by a separator
							// becomes C:, the same text Split yields as the first component later.
							vOnlyFileName = Path.GetPathRoot(directories.dirList[matcher.Index].FileDirectory);
							ib = vOnlyFileName.IndexOf(Path.DirectorySeparatorChar);
							if (ib > -1) vOnlyFileName = vOnlyFileName.Remove(ib, 1);
							entry = new FolderEntry2();
							entry.FullPath = vOnlyFileName;
							entry.Folder = vOnlyFileName;
							entry.ParentIndex = -1; // root
							entry.Flags = 0;
							entry.Depth = -1;
							dirData.Add(entry);
							folderContext.parentIndex = dirData.Count - 1;
						}

						if (matcher.Index < directories.dirList.Count) { // add files
							// FindAll runs the matcher's MatchesVideoDirectory over every video
							// file while matcher.Index is the current directory's position in
							// dirList.
							tVfList = VideoFileList.FindAll(videoMatch = new Predicate<VideoFile>(matcher.MatchesVideoDirectory));
							for (vi = 0; vi < tVfList.Count; vi++) {
								entry = new FolderEntry2();
								// File entries hang under the directory entry added just above,
								// through folderContext.parentIndex.
								entry.Folder = SanitizeName(tVfList[vi].FileName);
								entry.ParentIndex = folderContext.parentIndex;
								entry.Flags = 2;
								// For file entries, the Depth field carries a type code chosen
								// from TypeId. Any TypeId not listed, such as 3, 6 or 7, gets 0.
								switch (tVfList[vi].TypeId) {
									case 1:
									case 2:
										entry.Depth = 1463899717; // WAVE
										break;
									case 4:
									case 5:
										entry.Depth = 1095321158; // AIFF
										break;
									case 8:
										entry.Depth = 1399075430; // Sd2f
										break;
									case 11:
										entry.Depth = 1096173856; // AVI
										break;
									default:
										entry.Depth = 0; // Unknown
										break;
								} // switch
								// SourceID is the file's position in this directory's match list,
								// so it restarts at 0 for each directory. It is written later as
								// the property chunk's id.
								tVfList[vi].SourceID = vi;
								dirData.Add(entry);
							} // for
						} // if (i < dirList.Count)
					} // for

					// The second pass walks each directory path component by component. It creates
					// missing ancestor folders and attaches directory entries to their parents,
					// using folderContext.parentIndex to carry the index of the previous
					// component.
					folderContext.folder = String.Empty;
					dii = -1;
					folderContext.parentIndex = -1;
					separators = new char[] {Path.DirectorySeparatorChar};

					for (dji = 0; dji < directories.dirList.Count; dji++) {
						// RemoveEmptyEntries drops the empty pieces that leading, doubled or
						// trailing separators would produce. A path C:, Media, Clips joined by the
						// separator splits into exactly those three parts.
						parts = directories.dirList[dji].FileDirectory.Split(separators, StringSplitOptions.RemoveEmptyEntries);
						for (i = 0; i < parts.Length; i++) {
							folderContext.folder = parts[i];
							// MatchesVideoFolder reads folderContext.folder, so that field must be
							// set before FindIndex is called.
							dii = dirData.FindIndex(folderMatch = new Predicate<FolderEntry2>(folderContext.MatchesVideoFolder));

							// Traced for the parts C:, Media and Clips. If the lookups for C: and
							// Media return -1, C: is appended as a root and Media as a directory
							// under it. If Clips finds the entry from the earlier loop, that
							// entry's -2 becomes Media's index.
							if (dii == -1 && i == 0) {
								entry = new FolderEntry2();
								entry.FullPath = String.Empty;
								entry.Folder = folderContext.folder;
								entry.ParentIndex = -1; // root
								entry.Flags = 0;
								entry.Depth = -1;
								dirData.Add(entry);
								folderContext.parentIndex = dirData.Count - 1;
							} else if (dii == -1) {
								entry = new FolderEntry2();
								entry.FullPath = String.Empty;
								entry.Folder = folderContext.folder;
								entry.ParentIndex = folderContext.parentIndex;
								entry.Flags = 1; // directory
								entry.Depth = 0;
								dirData.Add(entry);
								folderContext.parentIndex = dirData.Count - 1;
							} else {
								// Only the -2 placeholder is overwritten, so roots (-1) and
								// entries that already have a parent keep it. The found entry then
								// becomes the parent for the next component.
								if (dirData[dii].ParentIndex == -2)
									dirData[dii].ParentIndex = folderContext.parentIndex;
								folderContext.parentIndex = dii;
							}
						} // for
					} // for

					// dirSize fixes the record count written below. dirData receives no more
					// entries after this point.
					dirSize = dirData.Count;
					writer.Write(temp);
					tshort = 1;
					if (bigEndian) {
						tshort = IPAddress.HostToNetworkOrder(tshort);
					}
					writer.Write(tshort);

					// hashLoc marks the nested size field. The 6 written next is provisional and
					// is replaced once all records are out.
					hashLoc = writer.BaseStream.Position;

					bodysize = 6;
					if (bigEndian) {
						bodysize = IPAddress.HostToNetworkOrder(bodysize);
					}
					writer.Write(bodysize);

					tshort = 4154; // Folder and file structure
					if (bigEndian) {
						tshort = IPAddress.HostToNetworkOrder(tshort);
					}
					writer.Write(tshort);

					poolSize = dirSize; // Resource count
					if (bigEndian) {
						poolSize = IPAddress.HostToNetworkOrder(poolSize);
					}
					writer.Write(poolSize);

					// Each record is a flags byte, a parent index int, the name's byte length, the
					// name's characters and the Depth int. Folder and non-folder entries use the
					// same field sequence.
					for (dji = 0; dji < dirSize; dji++) { 
						folderEntry = dirData[dji];
						tbyte = folderEntry.Flags;
						writer.Write(tbyte);
						
						lsize = folderEntry.ParentIndex;
						if (bigEndian) {
							lsize = IPAddress.HostToNetworkOrder(lsize); // Folder parent ID
						}
						writer.Write(lsize);

						if (folderEntry.Flags == 0) { // folder
							tstr = folderEntry.Folder;
							// The length prefix counts the bytes the writer's UTF-8 encoding gives
							// the characters.
							lsize = Encoding.UTF8.GetByteCount(tstr);
							if (bigEndian) {
								lsize = IPAddress.HostToNetworkOrder(lsize);
							}
							writer.Write(lsize);
							writer.Write(tstr.ToCharArray());

							lsize = folderEntry.Depth;
							if (bigEndian) {
								lsize = IPAddress.HostToNetworkOrder(lsize);
							}
							writer.Write(lsize);
						} else {
							tstr = folderEntry.Folder;
							lsize = Encoding.UTF8.GetByteCount(tstr);
							if (bigEndian) {
								lsize = IPAddress.HostToNetworkOrder(lsize);
							}
							writer.Write(lsize);
							writer.Write(tstr.ToCharArray());
							lsize = folderEntry.Depth;

							if (bigEndian) {
								lsize = IPAddress.HostToNetworkOrder(lsize);
							}
							writer.Write(lsize);
						} // if (dirData[i].type == 0)

					} // for

					// Patches the nested size as the bytes written after its field. Example with
					// one root entry C:: type 2 + count 4 + record (1 + 4 + 4 + 2 + 4) = 21, and
					// hashEnd - hashLoc - 4 = 25 - 4 = 21.
					hashEnd = writer.BaseStream.Position;
					writer.BaseStream.Position = hashLoc;
					lsize = Convert.ToInt32(hashEnd - hashLoc - 4);
					if (bigEndian) {
						lsize = IPAddress.HostToNetworkOrder(lsize);
					}
					writer.Write(lsize);
					// Seeks back to the end so the property chunks are appended after the
					// directory rather than over it.
					writer.BaseStream.Position = hashEnd;

					// File properties
					foreach (VideoFile vf in VideoFileList) {
						writer.Write(temp);

						tshort = 3;
						if (bigEndian) {
							tshort = IPAddress.HostToNetworkOrder(tshort);
						}

						writer.Write(tshort);

						lsize = 54;
						if (bigEndian) {
							lsize = IPAddress.HostToNetworkOrder(lsize);
						}

						writer.Write(lsize);

						tshort = 4101; // Resource ID
						if (bigEndian) {
							tshort = IPAddress.HostToNetworkOrder(tshort);
						}

						writer.Write(tshort);

						// Writes the SourceID set in the directory loop, which links this chunk to
						// the file's position within its directory's match list.
						lsize = Convert.ToInt32(vf.SourceID);
						if (bigEndian) {
							lsize = IPAddress.HostToNetworkOrder(lsize);
						}

						writer.Write(lsize);

						writer.Write(temp);

						tshort = 5;
						if (bigEndian) {
							tshort = IPAddress.HostToNetworkOrder(tshort);
						}

						writer.Write(tshort);

						lsize = 41;
						if (bigEndian) {
							lsize = IPAddress.HostToNetworkOrder(lsize);
						}

						writer.Write(lsize);

						tshort = 4098;
						if (bigEndian) {
							tshort = IPAddress.HostToNetworkOrder(tshort);
						}

						writer.Write(tshort);

						tbyte = 0;

						// Fills the 39-byte remainder of the nested body with zeros.
						for (dji = 0; dji < 39; dji++) {
							writer.Write(tbyte);
						}

					} // for

					// Patches the outer size at hashPos to cover everything after that field: the
					// block type, folder count, nested directory and all property chunks.
					hashEnd = writer.BaseStream.Position;
					writer.BaseStream.Position = hashPos;
					lsize = Convert.ToInt32(hashEnd - hashPos - 4);
					if (bigEndian) {
						lsize = IPAddress.HostToNetworkOrder(lsize);
					}
					writer.Write(lsize);
					writer.BaseStream.Position = hashEnd;

				} // if (numFolders == 0)
			} catch (Exception ex) {	
				// Any exception is logged with a fixed message and its text, then swallowed. The
				// stream is left wherever the failure happened, and the caller is not told.
				Fire_WriteLog(this, StringTable.Strings.Lookup(89582), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try
		} // function WritePool

		/// <summary>
		/// Writes a fixed 13-byte settings chunk: header byte, short 2, size 6, block type and a
		/// zero int. The size 6 covers the type short and that int.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteSettingsRecord(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;

			int bodysize;

			short tshort;

			string tstr;

			temp = 90;
			bodysize = 0;

			tstr = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 36;
				hashRec.BlockType = 8231;
				hashRec.Name = StringTable.Strings.Lookup(89670);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				writer.Write(temp);

				tshort = 2;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 6;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tshort = hashRec.BlockType;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(89726), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try
		} // function WriteSettingsRecord

		/// <summary>
		/// Writes a fixed mixer chunk. Its size 20 = block type 2 + four ints 16 + a trailing short
		/// 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteMixerRecord(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;

			int bodysize;

			short tshort;

			string tstr;

			temp = 90;
			bodysize = 0;

			tstr = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 34;
				hashRec.BlockType = 8229;
				hashRec.Name = StringTable.Strings.Lookup(89810);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				writer.Write(temp);

				tshort = 1;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 20;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tshort = hashRec.BlockType;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				// bodysize is 0, and swapping zero leaves zero, so all four ints are zero in
				// either byte order.
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				tshort = 0;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(89866), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try
		} // function WriteMixerRecord

		/// <summary>
		/// Writes a fixed view chunk of constant fields. Its size 93 is the sum of what follows the
		/// size field: type 2, five bytes, int, byte, int, two bytes, two ints, three shorts, two
		/// bytes, five shorts, four ints, three ints, short, three ints, two shorts, int and a
		/// final byte.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteViewRecord(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;

			int bodysize;

			short tshort;

			byte tbyte;

			string tstr;

			temp = 90;
			bodysize = 0;
			tbyte = 0;

			tstr = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 54;
				hashRec.BlockType = 8280;
				hashRec.Name = StringTable.Strings.Lookup(89960);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				writer.Write(temp);

				tshort = 17;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 93;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tshort = hashRec.BlockType;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				// The field sequence below has to stay byte-for-byte aligned with the 93 written
				// as the size. Adding or dropping any write changes the total.
				tbyte = 1;
				writer.Write(tbyte);
				writer.Write(tbyte);

				tbyte = 0;
				writer.Write(tbyte);

				tbyte = 1;
				writer.Write(tbyte);
				writer.Write(tbyte);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tbyte = 1;
				writer.Write(tbyte);

				bodysize = 60;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize); 
				}
				writer.Write(bodysize);

				tbyte = 255;
				writer.Write(tbyte); 
				tbyte = 238;
				writer.Write(tbyte);
				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				bodysize = 2;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				
				tshort = 1;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);
				tshort = 0;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);
				tbyte = 1;
				writer.Write(tbyte);
				writer.Write(tbyte);

				tshort = 256;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);
				writer.Write(tshort);

				tshort = 1;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				tshort = 10;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				tshort = 5;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				writer.Write(bodysize);
				writer.Write(bodysize);
				writer.Write(bodysize);

				bodysize = 800;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				writer.Write(bodysize);

				tshort = 256;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);
				
				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);
				writer.Write(bodysize);

				bodysize = 1;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tshort = 0;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				tshort = 256;
				if (bigEndian) {
					tshort = IPAddress.HostToNetworkOrder(tshort);
				}
				writer.Write(tshort);

				bodysize = 0;
				if (bigEndian) {
					bodysize = IPAddress.HostToNetworkOrder(bodysize);
				}
				writer.Write(bodysize);

				tbyte = 1;
				writer.Write(tbyte);

			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(90000), true);
				Fire_WriteLog(this, ex.Message, true);
			} // try
		} // function WriteViewRecord

		/// <summary>
		/// Registers two chunk entries and then writes one decoded hex string as a single run. The
		/// second entry's StartPosition of position + 459 assumes that its block begins 459 bytes
		/// into that run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteDefaultRecords(BinaryWriter writer, long position, bool bigEndian) {
			byte temp = 0;

			string a = String.Empty;

			// The seek happens outside the try, so a failure here reaches the caller instead of
			// being logged.
			writer.BaseStream.Position = position;

			try {
				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 11;
				hashRec.BlockType = 4160;
				hashRec.Name = StringTable.Strings.Lookup(90080);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				hashRec = new ChunkEntry();
				hashRec.Level = 12;
				hashRec.BlockType = 4162;
				hashRec.Name = StringTable.Strings.Lookup(90122);
				hashRec.StartPosition = position + 459;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(90184);

				// Each pair of characters is parsed as one base-16 byte. An odd-length string
				// makes Substring throw on the last pair, and non-hex characters make
				// Convert.ToByte throw. Either way the bytes before the failure are already
				// written and the error is logged.
				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					temp = Convert.ToByte(fhex, 16);
					writer.Write(temp);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(92888), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteDefaultRecords


		/// <summary>
		/// Records a single chunk entry at position, then writes the StringTable hex string as raw
		/// bytes. The output length is half the string's length, and no size field or byte swapping
		/// is applied.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteHexBlockA(BinaryWriter writer, long position, bool bigEndian) {
			string a = String.Empty;
			byte b = 0;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 13;
				hashRec.BlockType = 4173;
				hashRec.Name = StringTable.Strings.Lookup(92988);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(93032);

				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					b = Convert.ToByte(fhex, 16);
					writer.Write(b);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(93208), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteHexBlockA

		/// <summary>
		/// Writes its block the same way, as hex string to bytes, under its own level, block type
		/// and string ids.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteHexBlockB(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;
			string a;

			temp = 0;

			a = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 72;
				hashRec.BlockType = 8318;
				hashRec.Name = StringTable.Strings.Lookup(93292);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(93340);

				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					temp = Convert.ToByte(fhex, 16);
					writer.Write(temp);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(93388), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteHexBlockB

		/// <summary>
		/// Same hex-to-bytes pattern, with its own level, block type and StringTable ids.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteHexBlockC(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;
			string a;

			temp = 0;

			a = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 46;
				hashRec.BlockType = 8263;
				hashRec.Name = StringTable.Strings.Lookup(93476);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(93528);

				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					temp = Convert.ToByte(fhex, 16);
					writer.Write(temp);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(93600), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteHexBlockC


		/// <summary>
		/// Same hex-to-bytes pattern. Only the recorded level, block type and looked-up strings
		/// differ.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteHexBlockD(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;
			string a;

			temp = 0;

			a = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 47;
				hashRec.BlockType = 8265;
				hashRec.Name = StringTable.Strings.Lookup(93692);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(93740);

				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					temp = Convert.ToByte(fhex, 16);
					writer.Write(temp);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(93860), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteHexBlockD

		/// <summary>
		/// Same hex-to-bytes pattern. An exception partway through leaves a partial block in the
		/// stream, with its entry already in blocks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteHexBlockE(BinaryWriter writer, long position, bool bigEndian) {
			byte temp;
			string a;

			temp = 0;

			a = String.Empty;

			try {
				writer.BaseStream.Position = position;

				ChunkEntry hashRec = new ChunkEntry();
				hashRec.Level = 48;
				hashRec.BlockType = 8266;
				hashRec.Name = StringTable.Strings.Lookup(93948);
				hashRec.StartPosition = position;
				hashRec.ChildCount = 1;
				hashRec.Description = String.Empty;
				blocks.Add(hashRec);
				blockCount++;

				a = StringTable.Strings.Lookup(93990);

				for (int i = 0; i < a.Length; i += 2) {
					string fhex = a.Substring(i, 2);
					temp = Convert.ToByte(fhex, 16);
					writer.Write(temp);
				}
			} catch (Exception ex) {	
				Fire_WriteLog(this, StringTable.Strings.Lookup(94198), true); 
				Fire_WriteLog(this, ex.Message, true);
			} // try			
		} // function WriteHexBlockE

	} // class ProToolsv5

} // namespace BraviBex.Formats
