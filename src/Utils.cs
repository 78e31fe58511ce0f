using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace JigSawedME_2
{
	/// <summary>
	/// A few useful utilities, unrelated to the puzzle
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Copies bmpSrc onto bmpDest at (xDest, yDest), skipping source pixels equal to
		/// colorTransparent. Both bitmaps are read as 32bpp ARGB, four bytes per pixel. xDest and
		/// yDest must not be negative.
		/// </summary>
		public unsafe static void DrawBitmapToBitmap(Bitmap bmpSrc, 
													 Bitmap bmpDest,
													 int xDest, 
													 int yDest,
													 Color colorTransparent)
		{
			byte[] rgb = new byte[4];
			Rectangle rcEntireSrcBitmap	 = new Rectangle(0,0,bmpSrc.Width,bmpSrc.Height);
			Rectangle rcEntireDestBitmap = new Rectangle(0,0,bmpDest.Width,bmpDest.Height);
			// Clips to the destination's right and bottom edges so the copy never runs past the
			// buffer.
			int	width	= Math.Min(bmpSrc.Width,  bmpDest.Width  - xDest);
			int	height	= Math.Min(bmpSrc.Height, bmpDest.Height - yDest);
			// Remember the top-left pixel in the destination bitmap
			//
			Color colorTopLeft = bmpDest.GetPixel(0,0);

			// The key colour is written into the destination so that its exact bytes under the
			// lock can be read back and compared raw.
			bmpDest.SetPixel(0,0,colorTransparent);

			// Lock the bitmap data
			//
			BitmapData bmpdataDest = bmpDest.LockBits(rcEntireDestBitmap,
				ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			IntPtr pDest = bmpdataDest.Scan0;
			int destStride = bmpdataDest.Stride;
			BitmapData bmpdataSrc = bmpSrc.LockBits(rcEntireSrcBitmap,
				ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			IntPtr pSrc = bmpdataSrc.Scan0;
			int srcStride = bmpdataSrc.Stride;

			unsafe
			{
				byte * pbyteDest = (byte *)(void *)pDest;
				// Copy the top-left pixel
				//
				rgb[0] = *pbyteDest;
				rgb[1] = *(pbyteDest + 1);
				rgb[2] = *(pbyteDest + 2);
				rgb[3] = *(pbyteDest + 3);
				// Go to the destination area
				//
				pbyteDest += (destStride * yDest) + (xDest * 4);

				byte * pbyteSrc = (byte *)(void *)pSrc;
				int widthBytes = width * 4;
				int srcPad = srcStride - widthBytes;
				int destPad = destStride - widthBytes;

				for (int i = 0; i < height; i++)
				{
					for (int j = 0; j < widthBytes; j += 4)
					{
						if ((*pbyteSrc != rgb[0]) ||
							(*(pbyteSrc+1) != rgb[1]) ||
							(*(pbyteSrc+2) != rgb[2]) ||
							(*(pbyteSrc+3) != rgb[3]))
						{
							*pbyteDest = *pbyteSrc;
							*(pbyteDest+1) = *(pbyteSrc+1);
							*(pbyteDest+2) = *(pbyteSrc+2);
							*(pbyteDest+3) = *(pbyteSrc+3);
						}
						pbyteDest += 4;
						pbyteSrc += 4;
					}
					// A stride can exceed a row's pixel bytes, so the leftover bytes are skipped
					// to reach the next row.
					pbyteDest += destPad;
					pbyteSrc += srcPad;
				}
			}
			bmpSrc.UnlockBits(bmpdataSrc);
			bmpDest.UnlockBits(bmpdataDest);
			// Restored only after UnlockBits, because GetPixel and SetPixel fail on a locked
			// bitmap, and only when no source pixel was copied onto it.
			if (bmpDest.GetPixel(0,0).ToArgb() == colorTransparent.ToArgb())
				bmpDest.SetPixel(0,0,colorTopLeft);
		}

		/// <summary>
		/// A method for retrieving the size of a rectangle 
		/// for containing both rectangles in a single rectangle
		/// </summary>
		/// <param name="rc1">First rectangle</param>
		/// <param name="rc2">Second rectangle</param>
		/// <returns>Rectangle containing the top-left bounds of both
		/// original rectangles, as well as the bottom-right</returns>
		public static Rectangle GetBoundingRectangle(Rectangle rc1, Rectangle rc2)
		{
			int x0, y0, x1, y1;

			if (rc1.Left < rc2.Left)
				x0 = rc1.Left;
			else
				x0 = rc2.Left;


			if (rc1.Top < rc2.Top)
				y0 = rc1.Top;
			else
				y0 = rc2.Top;
			
			if (rc1.Right > rc2.Right)
				x1 = rc1.Right;
			else
				x1 = rc2.Right;


			if (rc1.Bottom > rc2.Bottom)
				y1 = rc1.Bottom;
			else
				y1 = rc2.Bottom;

			// Right and Bottom are exclusive, so the differences are the sizes. (0,0,10,10) with
			// (5,5,10,10) gives (0,0,15,15).
			return (new Rectangle(x0, y0, x1 - x0, y1 - y0));
		}
	}
}
