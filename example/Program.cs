using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SocialImages.Example
{
    // Unpacks an uploaded zip into a folder and saves each picture in it shrunk and gray under a random name.
    // Usage: Example <upload.zip> <target-folder> [max-width]
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example <upload.zip> <target-folder> [max-width]");
                return 2;
            }

            DirectoryInfo target = new DirectoryInfo(args[1]);
            int maxWidth = args.Length > 2 ? int.Parse(args[2]) : 800;

            string answer = UploadTasks.EnsureTargetDirectoryExists(target);
            if (answer != target.FullName)
            {
                Console.Error.WriteLine(answer);
                return 1;
            }

            foreach (FileInfo file in UploadTasks.Decompress(new FileInfo(args[0]), target))
            {
                Bitmap picture;
                try
                {
                    // A 32-bit copy, since pictures with a palette can't be changed in place.
                    using (Bitmap loaded = new Bitmap(file.FullName))
                        picture = new Bitmap(loaded);
                }
                catch (ArgumentException)
                {
                    Console.WriteLine(file.Name + " skipped: not a picture");
                    continue;
                }

                using (picture)
                using (Bitmap gray = BitmapTasks.ToGrayscaleUnsafe(BitmapTasks.ToSmallerSize(maxWidth, true, picture)))
                {
                    string name = UploadTasks.GenerateNonce() + ".png";
                    gray.Save(Path.Combine(target.FullName, name), ImageFormat.Png);
                    Console.WriteLine(file.Name + " -> " + name + " " + gray.Width + "x" + gray.Height);
                }
            }

            return 0;
        }
    }
}
