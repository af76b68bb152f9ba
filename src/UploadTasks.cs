/*
 * Holds upload helpers that are independent and share no state: random tokens drawn from a
 * cryptographic generator, extraction of a zip archive's file entries into a directory, and
 * creation of a target directory. Decompress returns one FileInfo per written file.
 * EnsureTargetDirectoryExists returns either a path or an error message in the same string, so
 * callers must tell them apart.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace SocialImages
{
    public class UploadTasks
    {
        // No padding, characters are Uppercase letters and Numbers
        public static string GenerateNonce(int length = 16)
        {
            string retString = "";
            List<char> possible = new List<char>();
            // Codes 48 to 57 are the ASCII digits and 65 to 90 the uppercase letters, giving 36
            // possible characters.
            for (int i = 48; i <= 57; i++) possible.Add(Convert.ToChar(i));
            for (int i = 65; i <= 90; i++) possible.Add(Convert.ToChar(i));

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(randomBytes);
                    // Four random bytes become an unsigned integer reduced modulo 36; for example
                    // 100 % 36 = 28, which picks 'S' after the ten digits. A length of zero
                    // returns an empty string.
                    retString += possible[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)possible.Count)];
                }
            }

            return retString;
        }

        // Using Sharp Zip Lib https://github.com/icsharpcode/SharpZipLib
        public static List<FileInfo> Decompress(FileInfo input, DirectoryInfo output)
        {
            List<FileInfo> returnValue = new List<FileInfo>();

            ZipFile file = null;

            try
            {
                FileStream fs = File.OpenRead(input.FullName);
                file = new ZipFile(fs);

                // The trailing separator makes the prefix test below match whole directory names,
                // so with root "out" a path under "out2" is not accepted.
                string outputRoot = Path.GetFullPath(output.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                foreach (ZipEntry zipEntry in file)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;       // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;

                    byte[] buffer = new byte[4096];

                    // Manipulate the output filename here as desired.
                    String fullZipToPath = Path.Combine(output.FullName, entryFileName);

                    // Entries whose names resolve outside the output root, such as "../x", are
                    // skipped without being written.
                    if (!Path.GetFullPath(fullZipToPath).StartsWith(outputRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;       // Ignore entries pointing outside the output directory
                    }

                    string directoryName = Path.GetDirectoryName(fullZipToPath);

                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    using (Stream zipStream = file.GetInputStream(zipEntry))
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                        // A file is listed only after its contents were copied.
                        returnValue.Add(new FileInfo(fullZipToPath));
                    }
                }
            }
            finally
            {
                if (file != null)
                {
                    // The FileStream opened above is never closed on its own, so ownership is
                    // handed to the ZipFile before closing.
                    file.IsStreamOwner = true; // Makes close also shut the underlying stream
                    file.Close(); // Ensure we release resources
                }
            }

            return returnValue;
        }

        /// <summary>
        /// An existing directory returns its path unchanged; a creation failure returns the
        /// exception message instead of throwing.
        /// </summary>
        public static string EnsureTargetDirectoryExists(DirectoryInfo path)
        {
            string outputResult = String.Empty;

            if (!Directory.Exists(path.FullName))
            {
                try
                {
                    if (Directory.CreateDirectory(path.FullName) != null)
                    {
                        outputResult = path.FullName;
                    }
                }
                catch (Exception ex)
                {
                    outputResult = ex.Message;
                }
            }
            else
            {
                outputResult = path.FullName;
            }

            return outputResult;
        }
    }
}
