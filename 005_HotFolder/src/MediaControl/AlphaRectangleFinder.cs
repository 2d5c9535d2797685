/*
 * Locates the transparent window in a 32-bit border image and derives a contrasting color from the
 * pixels around it. FindAlphaRect calls FindAlpha four times. The first call scans the whole image
 * for the top edge. The next three scan a band narrowed from that row to find the bottom, left and
 * right edges, so they skip the opaque rows above the window. FindAlpha reads raw pixel bytes
 * through LockBits and treats any pixel whose alpha is below 255 as transparent.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;

namespace MediaControl
{
	class AlphaRectangleFinder
	{
        /// <summary>
        /// Attempts to find a bounding rectangle that uses standard alpha blending.
        /// </summary>
        /// <param name="image">The image to scan, must have alpha channel!</param>
        /// <returns>Returns Rectangle bounds, or ArgumentException on failure!</returns>
        public static Rectangle FindAlphaRect(Bitmap image)
		{
			if (!Image.IsAlphaPixelFormat(image.PixelFormat))
				throw new ArgumentException("Incorrect Pixel Format - Image must contain an Alpha channel!");

			int top = 0, bottom = 0, left = 0, right = 0;


			Rectangle bounds = new Rectangle(new Point(0, 0), image.Size);
			top = FindAlpha(image, "top", bounds);
			if (top < 0)
				throw new ArgumentException("Image contains no translucency!");

			// Later scans start at the first translucent row, and FindAlpha reports rows relative
			// to the bounds it is given.
			bounds.Y = top;
			bounds.Height -= top;

			// Adding bounds.Y converts back to image rows. In a 100-row image with top 10, a last
			// translucent band row of 79 gives bottom 89, and the band shrinks to 79 rows.
			bottom = FindAlpha(image, "bottom", bounds) + bounds.Y;
			Console.WriteLine();
			bounds.Height -= (image.Height - bottom);
			Console.WriteLine();


			left = FindAlpha(image, "left", bounds);
            right = FindAlpha(image, "right", bounds);
            // For example, left 5, right 94, top 10 and bottom 89 give a rectangle at (5, 10)
            // sized 89 by 79.
            Rectangle rect = new Rectangle(left, top, right - left, bottom - top);
            return rect;
        }

        /// <summary>
        /// Moves each side of the rectangle 10 pixels inward, then averages the R, G and B values
        /// of the four corner pixels of the shrunk rectangle, truncating the result. It returns the
        /// opposite opaque color, so averages 40, 120 and 200 give 215, 135 and 55.
        /// </summary>
        public static Color FindInvertedAverageBorder(Bitmap image, Rectangle alphaRect)
        {
            alphaRect.Inflate(-10, -10);
            int rb = 0, g = 0, b = 0;
            int rt = 0, gt = 0, bt = 0;
            int inc = 0;
            Color c = image.GetPixel(alphaRect.Left, alphaRect.Top);
            rb += c.R;
            g += c.G;
            b += c.B;
            c = image.GetPixel(alphaRect.Right, alphaRect.Top);
            rb += c.R;
            g += c.G;
            b += c.B;
            c = image.GetPixel(alphaRect.Left, alphaRect.Bottom);
            rb += c.R;
            g += c.G;
            b += c.B;
            c = image.GetPixel(alphaRect.Right, alphaRect.Bottom);
            rb += c.R;
            g += c.G;
            b += c.B;
            inc += 4;

            try
            {
                rt = (int)((float)rb / (float)inc);
                gt = (int)((float)g / (float)inc);
                bt = (int)((float)b / (float)inc);
            }
            catch (DivideByZeroException)
            {
                rt = gt = bt = 0;
            }
            return Color.FromArgb(255 - rt, 255 - gt, 255 - bt);
        }
        
			/// <returns>Returns -1 if not found</returns> 
		public unsafe static int FindAlpha(Bitmap image, string side, params Rectangle[] optionalBounds)
		{
			// Without a bounds argument the whole image is scanned; only the first extra rectangle
			// is used.
			Rectangle bounds = new Rectangle(new Point(0, 0), image.Size);
			if (optionalBounds.GetLength(0) > 0)
				bounds = optionalBounds[0];

			// Locking only the bounds makes Scan0 point at the top-left pixel of the bounds, so
			// returned positions are relative to the bounds.
			BitmapData data =
				image.LockBits(
					bounds,
					ImageLockMode.ReadOnly,
					image.PixelFormat);
			int stride = data.Stride;
			int offset = 0;
			IntPtr Scan0 = data.Scan0;
			byte* p = (byte*)(void*)Scan0;

			// The scans assume four bytes per pixel with alpha in the fourth byte; nOffset skips
			// any row padding after the pixels.
			int nOffset = stride - image.Width * 4;
			

			byte alpha;

			if (side == "top")
			{
				for (int y = 0; y < bounds.Height; ++y)
				{
					for (int x = 0; x < bounds.Width; ++x, p += 4)
					{
						alpha = p[3];
						if (alpha != 255)
						{
							image.UnlockBits(data);
							return y; 
						}
					}
					p += nOffset;
				}
			} 
			else if (side == "bottom")
			{
				// Starts at the last row. After each row the pointer has moved one row forward, so
				// subtracting two strides lands it at the start of the row above.
				p += stride * (bounds.Height-1);
				for (int y = bounds.Height-1; y >= 0; --y)
				{
					for (int x = 0; x < bounds.Width; ++x, p += 4)
					{
						alpha = p[3];
						if (alpha != 255)
						{
							image.UnlockBits(data);
							return y; 
						}
					}
					p += nOffset;
					p -= stride * 2;
				}
			}
			else if (side == "left")
			{
				offset = 0;
				// Walks each column from top to bottom by stepping one stride per pixel, then
				// restarts at the top of the next column.
				for (int x = 0; x < bounds.Width; ++x)
				{
					for (int y = 0; y < bounds.Height; ++y, p += stride)
					{
						alpha = p[3];
						if (alpha != 255)
						{
							image.UnlockBits(data);
							return x; 
						}
					}
					
					offset += 4;
					p = (byte*)(void*)Scan0 + offset;
				}
			}

			else if (side == "right")
			{
				// Starts at the last pixel of the first image row and moves one column left on
				// each outer step.
				p += (image.Width-1) * 4;
				offset = 0;
				for (int x = bounds.Width-1; x >= 0; --x)
				{
					for (int y = 0; y < bounds.Height; ++y, p += stride)
					{
						alpha = p[3];
						if (alpha != 255)
						{
							image.UnlockBits(data);
							return x; 
						}
					}
					
					offset += 4;
					p = (byte*)(void*)Scan0 - offset + (image.Width-1) * 4;
				}
			}

			else
			{
				// An unrecognized side name returns -1 without scanning.
				image.UnlockBits(data);
				return -1;
			}

			image.UnlockBits(data);
			return -1;
		}
	}
}
