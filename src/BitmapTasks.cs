using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace SocialImages
{
    public class BitmapTasks
    {
        // Normal ("by the book") Grayscale 
        // Safer but slower than the unsafe http://en.wikipedia.org/wiki/Color_vision#Physiology_of_color_perception
        public static Bitmap ToGrayscaleSafe(Bitmap input)
        {
            // The caller's bitmap is modified in place and the same instance is returned.
            Bitmap result = input;

            int luminance;
            Color pixel;

            for (int y = 0; y < input.Height; y++)
            {
                for (int x = 0; x < input.Width; x++)
                {
                    pixel = input.GetPixel(x, y);
                    // Weights sum to 1.0, so luminance stays within 0..255; the cast truncates,
                    // e.g. (200,100,50) gives 60+59+5.5 = 124.
                    luminance = (int)((pixel.R * 0.3) + (pixel.G * 0.59) + (pixel.B * 0.11));
                    result.SetPixel(x, y, Color.FromArgb(luminance, luminance, luminance));
                }
            }

            return result;
        }
		
        // Grayscale using unsafe mode
        public static Bitmap ToGrayscaleUnsafe(Bitmap input)
        {
            // Works on the caller's bitmap directly; the returned object is the input.
            Bitmap result = input;

            // lock the bitmap bits for r/w as 24-bit, which GDI+ converts to and back from the bitmap's own format
            BitmapData bmpData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            try
            {
                unsafe
                {   // get the pointer to the start of bitmap data
                    byte* pPixel = (byte*)bmpData.Scan0;

                    for (int y = 0; y < bmpData.Height; y++)
                    {
                        for (int x = 0; x < bmpData.Width; x++)
                        {
                            // Reads bytes in memory order B, G, R, so index 2 is red and the
                            // pointer itself is blue.
                            byte gsValue = (byte)(0.299 * pPixel[2] + 0.587 * pPixel[1] + 0.114 * (*pPixel));
                            // set the same value for R,G,B
                            *pPixel = *(pPixel + 1) = *(pPixel + 2) = gsValue;

                            // Steps 3 bytes per pixel, matching the 24-bit format the bits are locked in.
                            pPixel += 3; // move to the next pixel triplet
                        }

                        // Skips the row padding, since Stride is rounded up past Width * 3 bytes.
                        pPixel += bmpData.Stride - bmpData.Width * 3;
                    }
                }
            }
            finally
            {
                result.UnlockBits(bmpData);
            }

            return result;
        }
		
        // Resize to a certain width or height, but keep the rest in proportions
        public static Bitmap ToSize(int newSize, bool sizeIsWidth, Bitmap input)
        {
            Bitmap result = input;

            input.RotateFlip(RotateFlipType.RotateNoneFlipNone);

            // These defaults are always overwritten by one of the branches below.
            int newWidth = input.Width;
            int newHeight = input.Height;

            if (sizeIsWidth)
            {
                newWidth = newSize;
				// Integer math multiplies before dividing to keep precision, e.g. 800x600 to width
				// 400 gives 600*400/800 = 300.
				newHeight = (input.Height * newWidth) / input.Width;
            }
            else
            {
                newHeight = newSize;
                newWidth = (input.Width * newHeight) / input.Height;
            }

            // Returns a new bitmap; the input is left at its original size.
            result = (Bitmap)input.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);

            return result;
        }

        // Only Resize to a certain width or height if the actual image is bigger
        public static Bitmap ToSmallerSize(int newSize, bool sizeIsWidth, Bitmap input)
        {
            Bitmap result = input;

            bool resize = false;

            if (sizeIsWidth)
            {
                // Strictly greater, so an image already equal to the target size is returned
                // unchanged.
                if (input.Width > newSize)
                {
                    resize = true;
                }
            }
            else
            {
                if (input.Height > newSize)
                {
                    resize = true;
                }
            }

            if (resize)
            {
                result = BitmapTasks.ToSize(newSize, sizeIsWidth, input);
            }

            return result;
        }
    }
}
