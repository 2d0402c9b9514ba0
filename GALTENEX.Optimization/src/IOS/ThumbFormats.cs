/*
 * Keeps a fixed table of known thumbnail formats keyed by numeric id, built once in the static
 * constructor, and picks which of them apply either from a product type prefix or from the names
 * of .ithmb files found on the device or in a PC folder. A file is named either by id
 * ("4031.ithmb") or by padded resolution ("WxH.ithmb"), and most lookups try one name and fall
 * back to the other. Each file is a run of fixed-size blocks of BlockLength bytes, so thumbnail
 * index i starts at BlockLength * i. The read methods copy one block into unmanaged memory, wrap
 * it as a 16-bit bitmap, crop off the padding and save it as BMP. The remaining methods zero
 * unused blocks, truncate files, or replace device files with zero-filled copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS
{
	static class ThumbFormats
	{
		/// <summary>
		/// One instance per known id. Every lookup below returns these shared instances, except the
		/// file-list GetReadThumbFormats, which returns clones; a field changed on a returned
		/// format is therefore seen by all later callers.
		/// </summary>
		static ThumbFormat format4035;
		static ThumbFormat format4036;
		static ThumbFormat format4037;
		static ThumbFormat format3041;
		static ThumbFormat format3141;
		static ThumbFormat format4040;
		static ThumbFormat format4031;
		static ThumbFormat format4032;
		static ThumbFormat format4131;
		static ThumbFormat format4132;
		static ThumbFormat format4140;

		static ThumbFormat format3301;
		static ThumbFormat format3303;
		static ThumbFormat format3305;
		static ThumbFormat format3309;
		static ThumbFormat format3311;
		static ThumbFormat format3315;
		static ThumbFormat format3319;
		

		/// <summary>
		/// Maps id to format for all 18 formats above; GetThumbFormat and both GetReadThumbFormats
		/// overloads resolve ids through it.
		/// </summary>
		static Dictionary<int, ThumbFormat> thumbFormats;

		static ThumbFormats()
		{
			// The three separateFile formats set no width, height, padding or stuffLength, so
			// their sizes come only from the defaults of those fields.
			format4035 = new ThumbFormat()
			{
				id = 4035,
				pixelFormat = PixelFormat.Format16bppRgb555,
				separateFile = true
			};
			format4036 = new ThumbFormat()
			{
				id = 4036,
				pixelFormat = PixelFormat.Format16bppRgb555,
				separateFile = true
			};

			format4037 = new ThumbFormat()
			{
				id = 4037,
				pixelFormat = PixelFormat.Format16bppRgb555,
				separateFile = true
			};

			// The only formats using Adjust size mode and an inset (3041 and 3141); all the others
			// use Zoom. Every format apart from the three above carries 28 trailing bytes per
			// block.
			format3041 = new ThumbFormat()
			{
				id = 3041,
				height = 75,
				width = 75,
				borderColor = Color.Black,
				inset = new Padding(0, 0, 4, 4),
				border = new Padding(0, 0, 1, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Adjust,
                stuffLength = 28
			};
			format3141 = new ThumbFormat()
			{
				id = 3141,
				height = 150,
				width = 150,
				borderColor = Color.Black,
				inset = new Padding(0, 0, 8, 8),
				border = new Padding(0, 0, 2, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Adjust,
                stuffLength = 28
			};
			format4040 = new ThumbFormat()
			{
				id = 4040,
				height = 166,
				width = 166,
				border = new Padding(0, 0, 2, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format4031 = new ThumbFormat()
			{
				id = 4031,
				height = 120,
				width = 120,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format4032 = new ThumbFormat()
			{
				id = 4032,
				height = 32,
				width = 32,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format4131 = new ThumbFormat()
			{
				id = 4131,
				height = 240,
				width = 240,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format4132 = new ThumbFormat()
			{
				id = 4132,
				height = 64,
				width = 64,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format4140 = new ThumbFormat()
			{
				id = 4140,
				height = 332,
				width = 332,
				border = new Padding(0, 0, 4, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3301 = new ThumbFormat()
			{
				id = 3301,
				height = 22,
				width = 22,
				border = new Padding(0, 0, 2, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3303 = new ThumbFormat()
			{
				id = 3303,
				height = 22,
				width = 22,
				border = new Padding(0, 0, 2, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3305 = new ThumbFormat()
			{
				id = 3305,
				height = 32,
				width = 32,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3309 = new ThumbFormat()
			{
				id = 3309,
				height = 64,
				width = 64,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3311 = new ThumbFormat()
			{
				id = 3311,
				height = 78,
				width = 78,
				border = new Padding(0, 0, 2, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3315 = new ThumbFormat()
			{
				id = 3315,
				height = 128,
				width = 128,
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			format3319 = new ThumbFormat()
			{
				id = 3319,
				height = 157,
				width = 157,
				border = new Padding(0, 0, 3, 0),
				pixelFormat = PixelFormat.Format16bppRgb555,
				sizeMode = ThumbSizeMode.Zoom,
                stuffLength = 28
			};
			// GetThumbFormat(height, width) walks this dictionary and keeps the first format met
			// when two formats are equally close.
			thumbFormats = new Dictionary<int, ThumbFormat>();
			thumbFormats[format4035.id] = format4035;
			thumbFormats[format3041.id] = format3041;
			thumbFormats[format3141.id] = format3141;
			thumbFormats[format4040.id] = format4040;
			thumbFormats[format4031.id] = format4031;
			thumbFormats[format4032.id] = format4032;
			thumbFormats[format4037.id] = format4037;
			thumbFormats[format4140.id] = format4140;
			thumbFormats[format4131.id] = format4131;
			thumbFormats[format4132.id] = format4132;
			thumbFormats[format4036.id] = format4036;

			thumbFormats[format3301.id] = format3301;
			thumbFormats[format3303.id] = format3303;
			thumbFormats[format3305.id] = format3305;
			thumbFormats[format3309.id] = format3309;
			thumbFormats[format3311.id] = format3311;
			thumbFormats[format3315.id] = format3315;
			thumbFormats[format3319.id] = format3319;
		}

		/// <summary>
		/// Scans only the top level of thumbDir; the full paths go to GetThumbFormats.
		/// </summary>
		public static ThumbFormat[] GetThumbFormatsForPc(string thumbDir)
		{
			return GetThumbFormats(Directory.GetFiles(thumbDir));
		}

        /// <summary>
        /// Same as the PC variant, but it lists the device thumbnail folder through the given file
        /// system.
        /// </summary>
        public static ThumbFormat[] GetThumbFormatsForDevice(SmartFileSystem fileSystem)
        {
            return GetThumbFormats(fileSystem.GetFiles("/PhotoData/Thumbnails"));
        }

		/// <summary>
		/// Integer division, so a trailing partial block is not counted; for example, a BlockLength
		/// of 28828 and a 100000-byte file give 3. A missing file gives 0.
		/// </summary>
		public static int GetThumnailCount(ThumbFormat thumbFormat, string thumbpath)
		{
			int nRet = 0;
			if (File.Exists(thumbpath))
			{
				FileInfo info = new FileInfo(thumbpath);
				nRet = (int)info.Length / thumbFormat.BlockLength;
			}

			return nRet;
		}

		/// <summary>
		/// Returns the format whose file in savepath is largest, trying the id name first and then
		/// the resolution name for each format. A comparison happens only when both the current
		/// maximum's file and the candidate's file exist, so if the first format's file is missing,
		/// the first format is returned. Returns null for a null or empty array.
		/// </summary>
		public static ThumbFormat GetMaxSizeThumb(string savepath, ThumbFormat[] thumbFormats)
		{
			if (thumbFormats == null || thumbFormats.Length == 0)
				return null ;

			ThumbFormat maxTh, th;
			maxTh = thumbFormats[0];
			FileInfo info;
			FileInfo thInfo;

			foreach (ThumbFormat format in thumbFormats)
			{
				info = null ;
				thInfo = null;

				// Recomputed on every pass because maxTh may have changed on the previous one.
				string maxFormatpath = Path.Combine(savepath, Path.GetFileName(maxTh.FormatPath));
				if (!File.Exists(maxFormatpath))
				{
					maxFormatpath = Path.Combine(savepath, Path.GetFileName(maxTh.ResolutionPath));
				}

				string subFormatpath = Path.Combine(savepath, Path.GetFileName(format.FormatPath));
				if (!File.Exists(subFormatpath))
				{
					subFormatpath = Path.Combine(savepath, Path.GetFileName(format.ResolutionPath));
				}

				if (File.Exists(maxFormatpath))
				{
					info = new FileInfo(maxFormatpath);
				}

				if (File.Exists(subFormatpath))
				{
					thInfo = new FileInfo(subFormatpath);
				}

				if(info != null && thInfo != null)
				{
                    // A strictly larger size is required, so on equal sizes the earlier format
                    // stays.
                    if (info.Length < thInfo.Length)
						maxTh = format;
				}
				 
			}
			return maxTh;	
		}

        /// <summary>
        /// Matches thumbname case-sensitively against the file name of each format's ResolutionPath
        /// and returns the first hit in this array's order. Formats 3301 and 3303 have identical
        /// sizes and padding, so they share a name, and 3301, listed first, is the one returned;
        /// 3305 likewise comes before 4032, and 3309 before 4132.
        /// </summary>
        private static ThumbFormat FindThumbByName(string thumbname)
        {
            try
            {
                ThumbFormat[] formats = new ThumbFormat[]{
                    ThumbFormats.format3041,
                    ThumbFormats.format3141,
                    ThumbFormats.format3301,
                    ThumbFormats.format3303,
                    ThumbFormats.format3305,
                    ThumbFormats.format3309,
                    ThumbFormats.format3311,
                    ThumbFormats.format3315,
                    ThumbFormats.format3319,
                    ThumbFormats.format4031,
                    ThumbFormats.format4032,
                    ThumbFormats.format4035,
                    ThumbFormats.format4036,
                    ThumbFormats.format4037,
                    ThumbFormats.format4040,
                    ThumbFormats.format4131,
                    ThumbFormats.format4132,
                    ThumbFormats.format4140,
                };

                foreach (ThumbFormat fmt in formats)
                {
                    if (string.Equals(Path.GetFileName(fmt.ResolutionPath), thumbname))
                    {
                        return fmt;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("FindThumbByName failed: " + ex, LogerLevel.Error);
            }

            return null;
        }

		/// <summary>
		/// Paths without ".ithmb" (case-sensitive) are ignored. An id name such as "4031.ithmb"
		/// goes through the switch. A name that does not parse, or parses to a number of 0 or less
		/// (such as "WxH.ithmb"), is tried by resolution name first.
		/// </summary>
		public static ThumbFormat[] GetThumbFormats(string[] thumbpaths)
		{
            List<ThumbFormat> formats = new List<ThumbFormat>();
            int nThumbNum = 0;

            foreach (string str in thumbpaths)
            {
                if (str.Contains(".ithmb"))
                {
                    try
                    {
                        nThumbNum = Int32.Parse(Path.GetFileNameWithoutExtension(str));
                    }
                    catch
                    {
                        nThumbNum = 0;
                        Loger.WriteLine(string.Format("Thumb files is {0}", str), LogerLevel.Error);
                    }

                    // If the name lookup also fails, nThumbNum is still 0 or negative, so the
                    // switch falls to default and adds a placeholder with that id; "abc.ithmb",
                    // for example, yields id 0, whose FormatPath is
                    // "/PhotoData/Thumbnails/0.ithmb".
                    if (nThumbNum <= 0)
                    {
                        ThumbFormat fmt = FindThumbByName(Path.GetFileName(str));
                        if (fmt != null)
                        {
                            formats.Add(fmt);
                            continue;
                        }
                    }
                    
		            switch (nThumbNum)
			        {
				        case 3041:
					        formats.Add (format3041);
					        break;
				        case 3141:
					        formats.Add(format3141);
					        break;
				        case 3301:
					        formats.Add(format3301);
					        break;
				        case 3303:
					        formats.Add(format3303);
					        break;
				        case 3305:
					        formats.Add(format3305);
					        break;
				        case 3309:
					        formats.Add(format3309);
					        break;
				        case 3311:
					        formats.Add(format3311);
					        break;
				        case 3315:
					        formats.Add(format3315);
					        break;
				        case 3319:
					        formats.Add(format3319);
					        break;
				        case 4031:
					        formats.Add(format4031);
					        break;
				        case 4032:
					        formats.Add(format4032);
					        break;
				        case 4035:
					        formats.Add(format4035);
					        break;
                        case 4036:
                                formats.Add(format4036);
                            break;
				        case 4037:
					        formats.Add(format4037);
					        break;
				        case 4040:
					        formats.Add(format4040);
					        break;
				        case 4131:
					        formats.Add(format4131);
					        break;
				        case 4132:
					        formats.Add(format4132);
					        break;
				        case 4140:
					        formats.Add(format4140);
					        break;
				        // An unregistered id gets a fresh placeholder with only id set and
				        // formatExists false; RemovedDeletedThumbs deletes the device file at its
				        // FormatPath.
				        default:
                            ThumbFormat fmT = new ThumbFormat();
                            fmT.id = nThumbNum;                            
                            fmT.formatExists = false;
                            formats.Add(fmT);
					        break;
			        }
                }
            }

            return formats.ToArray();
		}

		/// <summary>
		/// Starts from the write formats for the product type, then adds every registered format
		/// whose id-named file is on the device. Write formats win on a shared id, and non-numeric
		/// names are skipped after a trace log. The result follows the dictionary's Values order
		/// and holds the shared instances.
		/// </summary>
		public static ThumbFormat[] GetReadThumbFormats(string productType, Version osVersion, FileSystemManger fileSystem, SmartDevice dev)
		{			
			Dictionary<int, ThumbFormat> formatsById = new Dictionary<int, ThumbFormat>();

			foreach (ThumbFormat format in GetWriteThumbFormats(productType, osVersion))
			{
				formatsById[format.id] = format;
			}

			string[] files = fileSystem.GetFiles("/PhotoData/Thumbnails/");
            // A null or empty listing is retried once with a new FileSystemManger for dev; the new
            // manager replaces only this method's local parameter, not the caller's.
            if (files == null || files.Length == 0)
            {                
                Loger.WriteLine("GetFiles  /PhotoData/Thumbnails failed, get again", LogerLevel.Error);
                fileSystem = new FileSystemManger(dev);
                files = fileSystem.GetFiles("/PhotoData/Thumbnails/");

                if (files == null || files.Length == 0)
                {
                    Loger.WriteLine("Second GetFiles  /PhotoData/Thumbnails failed!", LogerLevel.Error);
                }
            }

            foreach (string str in files)
            {
                int nThumbNum = 0;
                try
                {
                    nThumbNum = Int32.Parse(Path.GetFileNameWithoutExtension(str));
                }
                catch(Exception ex)
                {
                    Loger.WriteLine(string.Format("Anlysis File ThumbFormat Exception:{0}", ex.Message), LogerLevel.Trace);                    
                    continue;
                }

                ThumbFormat thFormat;
                if (!formatsById.ContainsKey(nThumbNum) && thumbFormats.TryGetValue(nThumbNum, out thFormat))
                {
                    formatsById[nThumbNum] = thFormat;
                }
            }

            ThumbFormat[] retFormats = new ThumbFormat[formatsById.Count];
            formatsById.Values.CopyTo(retFormats, 0);

			return retFormats;
		}

		/// <summary>
		/// Same merge as the device overload, but the names come from the caller, parsing uses
		/// TryParse rather than exceptions, and every returned format is a Clone. Callers may
		/// therefore change fields without touching the shared table.
		/// </summary>
		public static ThumbFormat[] GetReadThumbFormats(string productType, Version osVersion, string[] files)
		{
            Dictionary<int, ThumbFormat> formatsById = new Dictionary<int, ThumbFormat>();
			foreach (ThumbFormat format in GetWriteThumbFormats(productType, osVersion))
			{
				formatsById[format.id] = format;
			}

			foreach (string str in files)
			{
                try
                {
                    int nThumbNum = 0;
                    if (Int32.TryParse(Path.GetFileNameWithoutExtension(str), out nThumbNum))
                    {
                        ThumbFormat thFormat;
                        if (!formatsById.ContainsKey(nThumbNum) && thumbFormats.TryGetValue(nThumbNum, out thFormat))
                        {
                            formatsById[nThumbNum] = thFormat;
                        }
                    }
                }
                catch(Exception ex)
                {
                    Loger.WriteLine(string.Format("Anlysis File ThumbFormat Exception:{0}", ex.Message), LogerLevel.Trace);
                }
			}

            ThumbFormat[] retFormats = new ThumbFormat[formatsById.Count];
            int i = 0;
            foreach (ThumbFormat value in formatsById.Values)
            {
                retFormats[i] = value.Clone();
                ++i;
            }
            return retFormats;
		}


        /// <summary>
        /// Prefixes are tested in order and the first match decides. The iPhone5 branch and the
        /// final branch give the same four formats, and any other product type, including an empty
        /// string, gets them too. A null productType throws.
        /// </summary>
        public static ThumbFormat[] GetWriteThumbFormats(string productType, Version osVersion)
		{
            List<ThumbFormat> formats = new List<ThumbFormat>();

			if (productType.StartsWith ("iPhone2")) {
                formats.Add(format4036);
                formats.Add(format3041);
                formats.Add(format4040);
                formats.Add(format4031);
                formats.Add(format4032);
			} else if(productType.StartsWith("iPad2")){
				formats.Add(format4035);
				formats.Add(format3041);
				formats.Add(format4040);
				formats.Add(format4031);
				formats.Add(format4032);
			}else if(productType.StartsWith("iPad3") || productType.StartsWith("iPad4")){
				formats.Add(format4037);
				formats.Add(format3141);
				formats.Add(format4140);
				formats.Add(format4031);
				formats.Add(format4131);
				formats.Add(format4132);
			} else if (productType.StartsWith ("iPhone5")) {
				formats.Add (format4035);
				formats.Add (format3141);
				formats.Add (format4031);
				formats.Add (format4131);
		    }else {
				formats.Add(format4035);
				formats.Add(format3141);
				formats.Add(format4031);
				formats.Add(format4131);
			}
            return formats.ToArray();
			 
		}

        /// <summary>
        /// Every list element must be a ThumbFormat. Only formats whose file exists on the device
        /// with a size above 0, under either name, are considered. Among them it picks the one
        /// whose padded area is closest to width * height. An exact match stops the search, and on
        /// equal distances the earlier one is kept. Returns null when the list is null or no file
        /// qualifies.
        /// </summary>
        public static ThumbFormat GetThumbFormat(int height, int width, System.Collections.IList thumbFormats, SmartFileSystem fileSystem)
        {
            int minSizeDist = int.MaxValue;
            int sourceImageSize = width * height;

            ThumbFormat thumbFormat = null;

            if (thumbFormats == null)
            {
                return null;
            }

            foreach (ThumbFormat format in thumbFormats)
            {
                ThumbFormat f = format;
                // Compares areas, not shapes; for a 120x120 source (14400), a 120x120 format with
                // zero inset gives 0, while a 32x32 one gives 13376.
                int sizeDist = Math.Abs((f.width + f.inset.Horizontal) * (f.height + f.inset.Vertical) - sourceImageSize);
                string resolutionPath = ThumbFormats.GetResolutionPath(format);
                string formatPath = ThumbFormats.GetFormatPath(format);

                if (ThumbFormats.IsExistThumbFile(resolutionPath, formatPath, fileSystem))
                {
                    if (sizeDist == 0)
                    {
                        thumbFormat = f;
                        break;
                    }
                    else
                    {
                        if (sizeDist < minSizeDist)
                        {
                            thumbFormat = f;
                            minSizeDist = sizeDist;
                        }
                    }
                }
            }
            return thumbFormat;
        }

        
        /// <summary>
        /// Searches the whole registered table and, unlike the overload above, compares the
        /// unpadded width * height; a 150x150 request matches 3141 exactly. Two formats of the same
        /// size, such as 4132 and 3309, resolve to whichever the dictionary enumerates first.
        /// </summary>
        public static ThumbFormat GetThumbFormat(int height, int width)
        {
            int minSizeDist = int.MaxValue;
            int sourceImageSize = width * height;

            ThumbFormat thumbFormat = null;

            if (thumbFormats == null)
            {
                return null;
            }
        
            foreach (KeyValuePair < int , ThumbFormat > item in thumbFormats)
            {
                ThumbFormat format = item.Value;
                int sizeDist = Math.Abs(format.height*format.width - sourceImageSize);
                if (sizeDist == 0)
                {
                    thumbFormat = format;
                    break;
                }
                else
                {
                    if (sizeDist < minSizeDist)
                    {
                        thumbFormat = format;
                        minSizeDist = sizeDist;
                    }
                }
            }
            return thumbFormat;
        }

        /// <summary>
        /// Returns null for an id not in the table.
        /// </summary>
        public static ThumbFormat GetThumbFormat(int id)
        {
            ThumbFormat format = null;
            thumbFormats.TryGetValue(id, out format);
            return format;
        }


		/// <summary>
		/// Resets each device file whose lower-cased path contains ".ithmb". ResetThumbsFiles
		/// catches its own errors, so a failure on one file does not change the result; false comes
		/// only from a failure while listing or looping.
		/// </summary>
		public static bool DeleteThumbsFiles(FileSystemManger filesys, string pcThumbDir)
		{
			bool succeeded = true;
			try
			{
				string[] files = filesys.GetFiles("/PhotoData/Thumbnails");
				foreach (string file in files)
				{
                    if (file.ToLower().Contains(".ithmb"))
                    {
                        ResetThumbsFiles(filesys, file, pcThumbDir);
                    }				    
				}
			}
            catch (Exception ex)
            {
                Loger.WriteLine("DeleteThumbsFiles failed: " + ex, LogerLevel.Error);
                succeeded = false;
            }
            return succeeded;
		}

        /// <summary>
        /// Reads the size before deleting, so the new file can be written as that many zero bytes.
        /// When pcThumbDir exists, it exports the zeroed device file there under the same name. Any
        /// failure is logged and swallowed.
        /// </summary>
        public static void ResetThumbsFiles(FileSystemManger filesys, string filepath, string pcThumbDir)
        {
            try
            {
                DevFileInfo fileinfo;
                filesys.GetFileInfo(out fileinfo, filepath);
                filesys.DeleteFile(filepath, false);
                filesys.WriteFile(filepath, new byte[fileinfo.Size]);
                
                if (Directory.Exists(pcThumbDir))
                {
                    string tmpFile = Path.Combine(pcThumbDir, Path.GetFileName(filepath));
                    filesys.ExportFileToPC(filepath, tmpFile);
                }

                Loger.WriteLine("ResetThumbsFiles " + filepath, LogerLevel.Error);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ResetThumbsFiles failed: " + ex, LogerLevel.Error);
            }
        }

        /// <summary>
        /// Works from the PC copies in thumbDir. Placeholder formats have their device file
        /// deleted. For a known format it finds the PC file by id name, then by resolution name,
        /// zeroes the blocks not listed in nExsitIndexs, truncates the file to nMaxIndex + 1 blocks
        /// and imports it back to the device. The first exception stops the loop and returns false.
        /// </summary>
        public static bool RemovedDeletedThumbs(FileSystemManger filesys, string thumbDir, int nMaxIndex, int[] nExsitIndexs)
        {            
            bool ret = true;
            try
            {
                string fileName = string.Empty;
                string fileExportPath = string.Empty;

                foreach (ThumbFormat fmt in GetThumbFormatsForPc(thumbDir))
                {
                    if (!fmt.formatExists)
                    {
                        filesys.DeleteFile(fmt.FormatPath, false);
                        continue;
                    }

                    // Tracks which naming form was found, so the import writes back to the
                    // matching device name.
                    fileExportPath = fmt.FormatPath;
                    fileName = Path.GetFileName(fmt.FormatPath);
                    string filePath = Path.Combine(thumbDir, fileName);
                    if (!File.Exists(filePath))
                    {
                        fileExportPath = fmt.ResolutionPath;
                        fileName = Path.GetFileName(fmt.ResolutionPath);
                        filePath = Path.Combine(thumbDir, fileName);
                    }

                    if (File.Exists(filePath))
                    {
                        int nCount = ThumbFormats.GetThumnailCount(fmt, filePath);
                        // FileMode.Open needs the file to exist; the stream is closed before
                        // ImportFileToDev so the written bytes are flushed and the file is
                        // released before it is imported.
                        using (Stream stream = new FileStream(filePath, FileMode.Open))
                        {
                            RemovedThumb(stream, fmt, nCount, nMaxIndex, nExsitIndexs);
                            stream.Close();
                            filesys.ImportFileToDev(filePath, fileExportPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RemovedDeletedThumbs failed: " + ex, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }  

        /// <summary>
        /// Overwrites every block whose index is not in nIndexs with zeros, including its stuff
        /// bytes, without changing the length, then truncates to maxid + 1 blocks when that is
        /// shorter. For example, count 10, maxid 5 and nIndexs {0, 2, 5} zero blocks 1, 3, 4 and
        /// 6–9, then cut the length to 6 * BlockLength. The stream must be writable and seekable.
        /// </summary>
        public static void RemovedThumb(Stream stream, ThumbFormat thumbFormat, int count, int maxid, int[] nIndexs)
        {
            for (int i = 0; i < count; i++)
            {
                // Delete photo from thumb
                if (!ThumbFormats.IsExsitThumbIndex(i, nIndexs))
                {
                    byte[] data = new byte[thumbFormat.BlockLength];
                    // Block offsets are block-aligned because each block has exactly BlockLength
                    // bytes.
                    stream.Position = thumbFormat.BlockLength * i;
                    stream.Write(data, 0, data.Length);
                }
            }

            if (maxid + 1 < count)
            {
                stream.SetLength(thumbFormat.BlockLength * (maxid + 1));
            }
        }

        /// <summary>
        /// A linear scan, so RemovedThumb makes up to count × nIndexs.Length comparisons.
        /// </summary>
        private static bool IsExsitThumbIndex(int curIndex, int[] nIndexs)
        {
            bool ret = false;
            foreach (int index in nIndexs)
            {
                if (curIndex == index)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Produces the same string as format.ResolutionPath.
        /// </summary>
        private static string GetResolutionPath(ThumbFormat format)
        {
            return string.Format("/PhotoData/Thumbnails/{0}x{1}.ithmb", format.width + format.inset.Horizontal, format.height + format.inset.Vertical);
        }

        /// <summary>
        /// Produces the same string as format.FormatPath.
        /// </summary>
        private static string GetFormatPath(ThumbFormat format)
        {
            return string.Format("/PhotoData/Thumbnails/{0}.ithmb", format.id);
        }

		/// <summary>
		/// Tries the device file by resolution name first, then by id name. Every return path calls
		/// progress.FireComplete; SyncResult is set to Failed on the early failures and to Success
		/// at the end. When progress.Async returns true, the method returns false without setting
		/// SyncResult.
		/// </summary>
		public unsafe static bool ReadPhotoThumbData(PhotoInfo5 photo, Stream destStream, int height, int width, ThumbFormat thumbFormat,
			SmartFileSystem fileSystem, ISEProgress progress)
		{
			if (photo == null || thumbFormat == null)
			{
                progress.FireComplete();
				progress.SyncResult = SESyncResult.Failed;
                return false;
			}

            string resolutionPath = ThumbFormats.GetResolutionPath(thumbFormat);
            string formatPath = ThumbFormats.GetFormatPath(thumbFormat);

            string thumbPath = resolutionPath;
            
            if (!fileSystem.FileExists(resolutionPath))
            {
                thumbPath = formatPath;
                if (!fileSystem.FileExists(formatPath))
                {
                    Loger.WriteLine(string.Format("ReadPhotoThumbData second failed: {0} is not exsit", formatPath), LogerLevel.Error);

                    progress.FireComplete();
                    progress.SyncResult = SESyncResult.Failed;
                    return false;
                }
            }
			 
			// Opens only the one block for photo.thumbnailindex; casting to long before
			// multiplying keeps the offset from overflowing int.
			using (Stream srcStream = fileSystem.Open(thumbPath, OpenMode.ReadOnly,
                (long)thumbFormat.BlockLength * photo.thumbnailindex, thumbFormat.BlockLength))
			{ 
				if (!srcStream.CanRead)
				{
					progress.SyncResult = SESyncResult.Failed;
					progress.FireComplete();
                    return false ;
				}
                if (progress.Async(10))
				{
					progress.FireComplete();
					return false;
				}
				// The bitmap below points at this memory without copying it, so it is freed in
				// finally only after the bitmap has been disposed; the early returns inside also
				// pass through finally.
				IntPtr bits = Marshal.AllocCoTaskMem((int)srcStream.Length);
				try
				{
					byte* ptr = (byte*)bits.ToPointer();
					using (UnmanagedMemoryStream rawStream = new UnmanagedMemoryStream(ptr, srcStream.Length, srcStream.Length, FileAccess.ReadWrite))
					{
					    if (progress.Async(50))
					    {
					        progress.FireComplete();
					        return false;
					    }
					    byte[] buffer = new byte[srcStream.Length];
					    int length = srcStream.Read(buffer, 0, buffer.Length);
					    rawStream.Write(buffer, 0, length);
					    Rectangle targetRect = new Rectangle(0, 0, thumbFormat.BlockWidth, thumbFormat.BlockHeight);
					    // The layout is always treated as 16-bit RGB555 with two bytes per pixel,
					    // whatever pixelFormat holds. The trailing stuffLength bytes sit past the
					    // last row the bitmap uses. GDI+ expects the stride to be a multiple of 4,
					    // which holds when BlockWidth is even.
					    using (Bitmap bmp = new Bitmap(targetRect.Width, targetRect.Height, targetRect.Width * 2, PixelFormat.Format16bppRgb555, bits))
					    {
					        if (progress.Async(60))
					        {
					            progress.FireComplete();
					            return false;
					        }
					        Rectangle crop_rect = thumbFormat.CropRect;
					        // CropRect is always width × height, so any nonzero inset or border
					        // makes the sizes differ and triggers the crop; with no padding, the
					        // whole block is saved as it is.
					        if (thumbFormat.BlockWidth != crop_rect.Width || thumbFormat.BlockHeight != crop_rect.Height)
					        {
					            using (Bitmap cropped = ClipBitmap(bmp, new Rectangle(crop_rect.Left, crop_rect.Top, crop_rect.Width, crop_rect.Height)))
					            {
					                cropped.Save(destStream, ImageFormat.Bmp);
					            }
					        }
					        else
					        {
					            bmp.Save(destStream, ImageFormat.Bmp);
					        }
					        // A true result here returns false even though destStream already
					        // holds the image.
					        if (progress.Async(60))
					        {
					            progress.FireComplete();
					            return false;
					        }
					    }
					}
				}
				finally
				{
					Marshal.FreeCoTaskMem(bits);
				}
			}
			progress.SyncResult = SESyncResult.Success;
			progress.FireComplete();

			return true;
		}

		/// <summary>
		/// The caller supplies an open seekable stream and a ThumbNode giving the block offset and
		/// size; the size must cover at least BlockImageLength bytes for the bitmap. When crop is
		/// false, the padded block is saved with its inset and border.
		/// </summary>
		public unsafe static bool ReadPhotoThumbData(Stream srcStream, Stream destStream, ThumbNode thumbNode,
			ThumbFormat thumbFormat, bool crop)
		{
			if (srcStream == null || thumbFormat == null)
			{
				return false;
			}
			srcStream.Seek(thumbNode.offset, SeekOrigin.Begin);
			IntPtr bits = Marshal.AllocCoTaskMem(thumbNode.size);
			byte* ptr = (byte*)bits.ToPointer();
			using (UnmanagedMemoryStream rawStream = new UnmanagedMemoryStream(ptr, thumbNode.size, thumbNode.size, FileAccess.ReadWrite))
			{
				byte[] buffer = new byte[thumbNode.size];
				int length = srcStream.Read(buffer, 0, buffer.Length);
				rawStream.Write(buffer, 0, length);
				Rectangle targetRect = new Rectangle(0, 0, thumbFormat.BlockWidth, thumbFormat.BlockHeight);

				using (Bitmap bmp = new Bitmap(targetRect.Width, targetRect.Height, targetRect.Width * 2, PixelFormat.Format16bppRgb555, bits))
				{
					if (crop)
					{
						Rectangle crop_rect = thumbFormat.CropRect;
						if (thumbFormat.BlockWidth != crop_rect.Width || thumbFormat.BlockHeight != crop_rect.Height)
						{
							using (Bitmap cropped = ClipBitmap(bmp, new Rectangle(crop_rect.Left, crop_rect.Top, crop_rect.Width, crop_rect.Height)))
							{
								cropped.Save(destStream, ImageFormat.Bmp);
							}
						}
						else
						{
							bmp.Save(destStream, ImageFormat.Bmp);
						}
					}
					else
					{
						bmp.Save(destStream, ImageFormat.Bmp);
					}
				}
			}
			Marshal.FreeCoTaskMem(bits);

			return true;
		}


        /// <summary>
        /// Writes thumbnail number index of a thumbnail file (blocks of thumbFormat) as a BMP to destStream,
        /// and leaves destStream at the image's start; false when the file has no such block.
        /// </summary>
        public static bool CreateThumnail(Stream destStream, ThumbFormat thumbFormat, string thumbPath, int index)
        {
            if (destStream == null || thumbFormat == null || index < 0 || !File.Exists(thumbPath))
            {
                return false;
            }
            using (Stream srcStream = File.OpenRead(thumbPath))
            {
                ThumbNode thumbNode = new ThumbNode();
                // For example, a BlockLength of 28828 and index 3 give offset 86484, so the file
                // must hold at least 115312 bytes to pass the check below.
                thumbNode.offset = thumbFormat.BlockLength * index;
                thumbNode.size = thumbFormat.BlockLength;
                // The long cast keeps the sum from overflowing int before it is compared with the
                // file length.
                if ((long)thumbNode.offset + thumbNode.size > srcStream.Length)
                {
                    return false;
                }
                long start = destStream.Position;
                if (!ReadPhotoThumbData(srcStream, destStream, thumbNode, thumbFormat, true))
                {
                    return false;
                }
                // Reading Position above and setting it here both require a seekable destStream.
                destStream.Position = start;
                return true;
            }
        }
        
        /// <summary>
        /// Returns true when either path exists with a size above 0, checking thumbPath1 first; a
        /// zero-length file counts as absent.
        /// </summary>
        private static bool IsExistThumbFile(string thumbPath1, string thumbPath2, SmartFileSystem fileSystem)
        {
            DevFileInfo fileinfo;

            if (fileSystem.FileExists(thumbPath1))
            {
                fileSystem.GetFileInfo(out fileinfo, thumbPath1);
                if (fileinfo.Size > 0)
                {
                    return true;
                }
            }

            fileinfo = null;
            if (fileSystem.FileExists(thumbPath2))
            {
                fileSystem.GetFileInfo(out fileinfo, thumbPath2);
                if (fileinfo.Size > 0)
                {
                    return true;
                }
            }

            return false;
        }

		private static Bitmap ClipBitmap(Bitmap sourceBmp, Rectangle clip)
		{
			// Scan0 points at the clip's top-left pixel and Stride is the source's row pitch, so
			// the wrapping bitmap walks the source rows directly. The caller owns and disposes the
			// returned bitmap.
			BitmapData bmpData = sourceBmp.LockBits(clip, ImageLockMode.ReadOnly, sourceBmp.PixelFormat);
			Bitmap target;
			using (Bitmap locked = new Bitmap(clip.Width, clip.Height, bmpData.Stride, bmpData.PixelFormat, bmpData.Scan0))
			{
				// a copy: the locked bits are no longer valid after UnlockBits
				target = locked.Clone(new Rectangle(0, 0, clip.Width, clip.Height), locked.PixelFormat);
			}
			// Unlocked only after the clone has been made and the wrapping bitmap has been
			// disposed.
			sourceBmp.UnlockBits(bmpData);

			return target;
		}
	}
}
