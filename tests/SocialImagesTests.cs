/*
 * Tests for the picture and upload helpers. The picture tests build small solid-colour bitmaps and
 * check the grayscale output and the resized sizes. The upload tests work in a fresh temp folder
 * for each run. One builds a real zip containing entries that escape the output folder and checks
 * that only the safe files come back. Others check the nonce format and that directory creation
 * returns either the full path or some other non-empty message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SocialImages.Tests
{
    public class BitmapTasksTests
    {
        /// <summary>
        /// Every pixel is set to the same colour, so any converted pixel can be compared with one
        /// expected value.
        /// </summary>
        static Bitmap Filled(int width, int height, PixelFormat format)
        {
            Bitmap bitmap = new Bitmap(width, height, format);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(200, 100, 50));
            return bitmap;
        }

        [Theory]
        [InlineData(PixelFormat.Format24bppRgb)]
        [InlineData(PixelFormat.Format32bppArgb)]
        public void GrayscaleSafeAndUnsafeGiveOpaqueGray(PixelFormat format)
        {
            // Both grayscale variants must give the same result. Each one gets its own freshly
            // filled bitmap.
            foreach (Func<Bitmap, Bitmap> toGray in new Func<Bitmap, Bitmap>[] { BitmapTasks.ToGrayscaleSafe, BitmapTasks.ToGrayscaleUnsafe })
            {
                Bitmap input = Filled(5, 2, format);
                Bitmap result = toGray(input);
                // The conversion works in place and returns the very bitmap it was given.
                Assert.Same(input, result);
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 5; x++)
                        Assert.Equal(Color.FromArgb(255, 124, 124, 124).ToArgb(), result.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void ToSizeKeepsProportionsByWidthOrHeight()
        {
            Bitmap input = new Bitmap(80, 60);
            // Proportions are kept: 80x60 scaled to width 40 gives height 30, and scaled to height
            // 15 gives width 20.
            Bitmap byWidth = BitmapTasks.ToSize(40, true, input);
            Bitmap byHeight = BitmapTasks.ToSize(15, false, input);
            Assert.Equal(new Size(40, 30), byWidth.Size);
            Assert.Equal(new Size(20, 15), byHeight.Size);
            // ToSize returns a new bitmap and leaves the input's size unchanged.
            Assert.Equal(new Size(80, 60), input.Size);
        }

        [Fact]
        public void ToSmallerSizeResizesOnlyWhenBigger()
        {
            Bitmap input = new Bitmap(80, 60);
            Assert.Equal(new Size(40, 30), BitmapTasks.ToSmallerSize(40, true, input).Size);
            // When the limit equals the current width (80) or height (60), no resize happens and
            // the same instance comes back.
            Assert.Same(input, BitmapTasks.ToSmallerSize(80, true, input));
            Assert.Same(input, BitmapTasks.ToSmallerSize(60, false, input));
            Assert.Equal(new Size(40, 30), BitmapTasks.ToSmallerSize(30, false, input).Size);
        }
    }

    public class UploadTasksTests
    {
        static DirectoryInfo NewTempFolder()
        {
            // The "N" format gives a GUID with no hyphens, so each test gets a unique folder name.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void GenerateNonceUsesDigitsAndCapitalsAtTheGivenLength()
        {
            string nonce = UploadTasks.GenerateNonce();
            Assert.Matches("^[0-9A-Z]{16}$", nonce);
            Assert.Matches("^[0-9A-Z]{5}$", UploadTasks.GenerateNonce(5));
            // Two default nonces are expected to differ.
            Assert.NotEqual(nonce, UploadTasks.GenerateNonce());
        }

        [Fact]
        public void DecompressWritesOnlyEntriesInsideTheOutputFolder()
        {
            DirectoryInfo root = NewTempFolder();
            DirectoryInfo output = root.CreateSubdirectory("out");
            FileInfo zip = new FileInfo(Path.Combine(root.FullName, "upload.zip"));
            using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip.FullName)))
            {
                // "sub/" is a directory entry and should yield no file. The sibling "out2" shares
                // the "out" prefix, so a plain string-prefix check would wrongly let it through.
                foreach (string name in new[] { "a.txt", "sub/b.txt", "sub/", "../evil.txt", "../out2/sibling.txt" })
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes(name);
                    stream.Write(data, 0, data.Length);
                }
            }

            var files = UploadTasks.Decompress(zip, output);

            Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => f.Name));
            // Each entry's content is its own name, which proves b.txt was written under sub.
            Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(output.FullName, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(root.FullName, "evil.txt")));
            Assert.False(Directory.Exists(Path.Combine(root.FullName, "out2")));
            root.Delete(true);
        }

        [Fact]
        public void EnsureTargetDirectoryExistsGivesThePathOrTheError()
        {
            DirectoryInfo root = NewTempFolder();
            DirectoryInfo missing = new DirectoryInfo(Path.Combine(root.FullName, "a", "b"));
            Assert.Equal(missing.FullName, UploadTasks.EnsureTargetDirectoryExists(missing));
            Assert.True(missing.Exists);
            Assert.Equal(missing.FullName, UploadTasks.EnsureTargetDirectoryExists(missing));

            string file = Path.Combine(root.FullName, "file");
            File.WriteAllText(file, "");
            string answer = UploadTasks.EnsureTargetDirectoryExists(new DirectoryInfo(file));
            // On failure the answer is an error text rather than the path. Main relies on this,
            // treating any answer other than the full path as an error.
            Assert.NotEqual(file, answer);
            Assert.False(string.IsNullOrEmpty(answer));
            root.Delete(true);
        }
    }
}
