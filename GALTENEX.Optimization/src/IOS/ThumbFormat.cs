/*
 * Describes one thumbnail layout: a width × height image surrounded by inset and border padding,
 * stored as fixed-size blocks of pixel bytes followed by stuffLength extra bytes. File names are
 * built either from the id or from the padded size. Every derived property is recomputed from the
 * public fields on each read, so changing a field changes all sizes, paths and the crop rectangle.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace GALTENEX.Optimization.IOS
{
	class ThumbFormat
	{
		public int id;
		public int width;
		public int height;
		public Padding inset;
		public Padding border;
		public Color borderColor;
		public ThumbSizeMode sizeMode;
		public PixelFormat pixelFormat;
		public bool separateFile;
		public int stuffLength;

		public string ResolutionPath
		{
			get 
			{
				// Adds the inset but not the border, while the block sizes below add both; for
				// example, width 75 with an inset.Horizontal of 4 names the file "79x….ithmb".
				return string.Format("/PhotoData/Thumbnails/{0}x{1}.ithmb", width + inset.Horizontal, height + inset.Vertical);
			}
		}

		public string FormatPath 
		{
			get 
			{
				return string.Format("/PhotoData/Thumbnails/{0}.ithmb", id);
			}
		}

		public int BlockWidth { get { return this.width + this.inset.Horizontal + this.border.Horizontal; } }
		public int BlockHeight { get { return height + inset.Vertical + border.Vertical; } }
		/// <summary>
		/// Bytes per row of a block; at 16 bits per pixel, a BlockWidth of 120 gives 120 * 16 / 8 =
		/// 240.
		/// </summary>
		public int Stride { get { return BlockWidth * GetPixelFormatBitCount(pixelFormat) / 8; } }
		public int BlockImageLength { get { return BlockWidth * BlockHeight * GetPixelFormatBitCount(pixelFormat) / 8; } }
		/// <summary>
		/// Size of the bare image without padding or stuffLength; the block-based sizes are the
		/// ones used for offsets.
		/// </summary>
		public int ImageLength { get { return height * width * GetPixelFormatBitCount(pixelFormat) / 8; } }
		public int BlockLength { get { return BlockImageLength + stuffLength; } }
		public Rectangle CropRect { get { return new Rectangle(inset.Left + border.Left, inset.Top + border.Top, width, height); } }

		/// <summary>
		/// Set to false only for placeholders made for unregistered ids found on disk.
		/// </summary>
		public bool formatExists = true;

		/// <summary>
		/// Shallow copy made with MemberwiseClone.
		/// </summary>
		public ThumbFormat Clone()
		{
			return (ThumbFormat)this.MemberwiseClone();
		}

		/// <summary>
		/// Pixel formats with no fixed per-pixel size return 0, which makes every byte size above 0
		/// apart from stuffLength.
		/// </summary>
		private int GetPixelFormatBitCount(PixelFormat pixelFormat)
		{
			switch (pixelFormat)
			{
				case PixelFormat.Alpha:
				case PixelFormat.Canonical:
					return 32;
				case PixelFormat.Extended:
				case PixelFormat.Undefined:
					return 0;
				case PixelFormat.Format16bppRgb555:
				case PixelFormat.Format16bppRgb565:
				case PixelFormat.Format16bppArgb1555:
				case PixelFormat.Format16bppGrayScale:
					return 16;
				case PixelFormat.Format1bppIndexed:
					return 1;
				case PixelFormat.Format24bppRgb:
					return 24;
				case PixelFormat.Format32bppRgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppArgb:
					return 32;
				case PixelFormat.Format48bppRgb:
					return 48;
				case PixelFormat.Format4bppIndexed:
					return 4;
				case PixelFormat.Format64bppPArgb:
				case PixelFormat.Format64bppArgb:
					return 64;
				case PixelFormat.Format8bppIndexed:
					return 8;
				case PixelFormat.Gdi:
				case PixelFormat.Indexed:
				case PixelFormat.Max:
				case PixelFormat.PAlpha:
					return 0;

				default:
					return 0;
			}
		}
	}
}
