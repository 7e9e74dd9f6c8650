using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Assembler
{
    /// <summary>
    /// Common file handler class.
    /// </summary>
    public class FileHandler
    {
        #region Constructors
        /// <summary>
        /// Static members only; the private constructor prevents instances.
        /// </summary>
        private FileHandler()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// OS aware directory separator as string.
        /// </summary>
        public static string Separator
        {
            get
            {
                return Path.DirectorySeparatorChar.ToString();
            }
        }

        /// <summary>
        /// Load text from file.
        /// </summary>
        /// <param name="path">Filename</param>
        /// <param name="encoding">Text encoding used</param>
        /// <returns>Content</returns>
        public static string LoadText(string path, Encoding encoding)
        {
            // A missing file and a read failure both give "", the same result as an empty file.
            string content = "";

            if (Exists(path))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(path, encoding))
                    {
                        content = sr.ReadToEnd();
                    }
                }
                catch
                { 
                    content = "";
                }
            }

            return content;
        }

        /// <summary>
        /// Load text from file.
        /// </summary>
        /// <param name="path">Filename and path</param>
        /// <returns>Text</returns>
        public static string LoadText(string path)
        {
            return LoadText(path, Encoding.UTF8);
        }

        /// <summary>
        /// Save text to a file.
        /// </summary>
        /// <param name="path">Filename and path</param>
        /// <param name="content">Text content</param>
        /// <param name="encoding">Text encoding</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool SaveText(string path, string content, Encoding encoding)
        { 
            bool success = false;

            // Any existing file is deleted before the write starts, and this Delete is outside the
            // try, so an exception from it reaches the caller.
            if (Exists(path))
            {
                File.Delete(path);
            }

            try
            {
                CreateFullPath(path);

                using (StreamWriter sw = new StreamWriter(path, false, encoding))
                {
                    sw.Write(content);
                }
                success = true;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Save text to a file.
        /// </summary>
        /// <param name="path">Filename and path</param>
        /// <param name="content">Text content</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool SaveText(string path, string content)
        {
            return SaveText(path, content, Encoding.UTF8);
        }

        /// <summary>
        /// Loads a file as bytes to an existing list.
        /// </summary>
        /// <param name="segment">Segment</param>
        /// <param name="filename">Filename and path</param>
        /// <param name="autoLoadAddress">If true the program viewer load address will be taken from the first two bytes of the file</param>
        /// <param name="offset">Byte read offset</param>
        /// <param name="length">Maximum number of bytes to process after the offset, 0 = the whole file</param>
        /// <returns>Number of bytes loaded</returns>
        public static int LoadBytes(Segment segment, string filename, bool autoLoadAddress, int offset, int length)
        {
            // Returns the number of bytes stored. A missing file, a file that is too short, a
            // write past the segment end and any read error all return 0.
            int count = 0;
            // The autoload header overwrites CurrentAddress. The saved value is restored at the
            // end, so the segment's own current address is kept.
            int currentAddress = segment.Memory.CurrentAddress;

            FileInfo fi = new FileInfo(filename);
            if (fi.Exists == false)
            {
                return 0;
            }
            // && binds tighter than ||, so this reads: the file is too short for the 2-byte
            // address plus at least one data byte, or the file is shorter than the offset.
            if (autoLoadAddress == true && fi.Length < 3 || fi.Length < offset)
            {
                return 0;
            }

            try
            {
                using (FileStream fs = fi.OpenRead())
                {
                    int read = 0;

                    if (autoLoadAddress)
                    {
                        // Read load address
                        byte[] bytes = new byte[2];
                        read = fs.Read(bytes, 0, 2);
                        if (read < 2)
                        {
                            throw new System.Exception();
                        }
                        // The address header is little-endian: the bytes 0x00 0x10 give the
                        // address 0x1000.
                        segment.Memory.CurrentAddress = (bytes[1] << 8) + bytes[0];
                    }

                    if (offset > 0)
                    {
                        // The offset is counted from the current position, so with autoload it
                        // skips bytes after the 2-byte header.
                        fs.Position = fs.Position + offset;
                    }

                    byte[] fileBytes = new byte[100];     // use a buffer instead of seeking bytes one by one

                    bool done = false;
                    do
                    {
                        if ((read = fs.Read(fileBytes, 0, fileBytes.Length)) > 0)
                        {
                            for (int i = 0; i != read; i++)
                            {
                                if (segment.Memory.SetByte(fileBytes[i]))
                                {
                                    count++;
                                    // A length of 0 means there is no limit.
                                    if (length > 0 && count == length)
                                    {
                                        done = true;
                                        break;
                                    }
                                    continue;
                                }

                                // If attempted to write beyond segment end, discard all loaded data and end the process
                                count = 0;
                                done = true;
                                break;
                            }

                            // A short read is treated as the end of the file.
                            if (read < fileBytes.Length)
                            {
                                done = true;
                            }
                        }
                    }
                    while (read > 0 && !done);
                }
            }
            catch
            {
                count = 0;
            }

            if (autoLoadAddress)
            {
                // Restore the original current address
                segment.Memory.CurrentAddress = currentAddress;
            }

            return count;
        }

        /// <summary>
        /// Saves a buffer of bytes to a file.
        /// </summary>
        /// <param name="segment">Segment</param>
        /// <param name="path">Filename und path</param>
        /// <param name="headerBytes">Bytes that were added before the program, these are written at the start of the file (i.e. load address)</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool SaveBytes(Segment segment, string path, List<byte> headerBytes)
        {
            // Header bytes are written before the segment data.
            List<byte> bytes = segment.Memory.GetBytes();

            try
            {
                if (Exists(path))
                {
                    File.Delete(path);
                }

                CreateFullPath(path);

                // The file was deleted just before, so OpenOrCreate starts from an empty file.
                using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate, FileAccess.Write)))
                {
                    foreach (var headerByte in headerBytes)
                    {
                        writer.Write(headerByte);
                    }
                    writer.Write(bytes.ToArray());
                }
            }
            catch
            {
                return false;
            }

            bytes.Clear();

            return true;
        }

        /// <summary>
        /// Saves a buffer of bytes to a file.
        /// </summary>
        /// <param name="path">Filename und path</param>
        /// <param name="bytes">Buffer of bytes</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool SaveBytes(string path, List<byte> bytes)
        {
            try
            {
                if (Exists(path))
                {
                    File.Delete(path);
                }

                CreateFullPath(path);

                using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate, FileAccess.Write)))
                {
                    writer.Write(bytes.ToArray());
                }
            }
            catch
            {
                return false;
            }

            // The caller's list is emptied only after a successful write. On failure it is left
            // intact.
            bytes.Clear();

            return true;
        }

        /// <summary>
        /// Check if the file exists.
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>True if file exists, otherwise false</returns>
        public static bool Exists(string filename)
        {
            return File.Exists(filename);
        }

        /// <summary>
        /// Get the directory name part of the file.
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>Directory name</returns>
        public static string GetDirectoryName(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            return fi.DirectoryName;
        }

        /// <summary>
        /// Get filename without extension of a given file.
        /// </summary>
        /// <param name="filename">File</param>
        /// <returns>Filename without extension</returns>
        public static string GetFileNameWithoutExtension(string filename)
        {
            string result = new FileInfo(filename).Name;
            // Only the last dot is cut, so "a.b.prg" becomes "a.b". A name with no dot is returned
            // unchanged.
            int index = result.LastIndexOf('.');
            if (index >= 0)
            {
                result = result.Substring(0, index);
            }
            return result;
        }

        /// <summary>
        /// Check if the given path is a full path
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True if path is full path, false otherwise</returns>
        public static bool IsFullPath(string path)
        {
            // A path counts as full when resolving it does not make it longer, so a relative
            // "src/a.s" returns false.
            if (new FileInfo(path).FullName.Length == path.Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the directory separators from the front of the path.
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>Path without leading separators</returns>
        public static string RemoveSeparatorFromFront(string path)
        {
            // Forward slashes are normalised first, so leading separators of both styles are
            // stripped.
            path = path.Replace("/", Separator);
            while (path.StartsWith(Separator))
            {
                path = path.Substring(1);
            }
            return path;
        }

        /// <summary>
        /// Checks if any of the directories used exist, if not - create them.
        /// </summary>
        /// <param name="filename">Filename and full path</param>
        public static void CreateFullPath(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (Directory.Exists(fi.DirectoryName) == false)
            { 
                Directory.CreateDirectory(fi.DirectoryName);
            }
        }

        /// <summary>
        /// Try to find files from different directories.
        /// </summary>
        /// <param name="file">Filename or path</param>
        /// <param name="includePaths">Additional directory paths for files</param>
        /// <returns>If found, the full path for the file - otherwise the original path</returns>
        public static string FindFile(string file, List<string> includePaths)
        {
            // Lookup order is the name as given, or any full path even if it does not exist, then
            // each include path in turn. The first hit wins, and an unfound name comes back
            // normalised.
            file = file.Trim();
            file = file.Replace("/", FileHandler.Separator);

            if (Exists(file) || IsFullPath(file))
            {
                return file;
            }

            foreach (var includePath in includePaths)
            {
                string path = Path.Combine(includePath, file);
                if (Exists(path))
                { 
                    return path;
                }
            }

            return file;
        }

        /// <summary>
        /// Delete all segment files.
        /// </summary>
        /// <param name="outputFilename">Original output filename for program binary segments</param>
        /// <param name="extension">Extension for segment files</param>
        public static void DeleteOutputFiles(string outputFilename, string extension)
        {
            FileInfo fi = new FileInfo(outputFilename);
            // Both search patterns use the full output file name, extension included, followed by
            // '_' or '-'. A match is deleted only if its full path also contains both "_$" and
            // "-$".
            foreach (string file in Directory.GetFiles(fi.DirectoryName, fi.Name + "_*." + extension))
            {
                if (file.Contains("_$") && file.Contains("-$"))
                {
                    File.Delete(file);
                }
            }

            // Check if there is a single segment
            foreach (string file in Directory.GetFiles(fi.DirectoryName, fi.Name + "-*." + extension))
            {
                if (file.Contains("_$") && file.Contains("-$"))
                {
                    File.Delete(file);
                }
            }
        }
        #endregion
    }
}
