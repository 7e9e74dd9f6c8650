/*
 * Supports tests that assemble into the UnitTestFiles folder under the application directory. It
 * clears earlier output when created, loads files fully into memory, and compares each generated
 * file byte for byte with its reference copy in the ComparerFiles subfolder.
 */
using System.IO;

namespace Assembler
{
    public class UnitTestHelper
    {
        public string BaseDirectory { get; set; } = "";
        public string UnitTestFilesDirectory { get; set; } = "";
        public string Section { get; set; } = "";

        public UnitTestHelper()
        {
            BaseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            UnitTestFilesDirectory = Path.Combine(BaseDirectory, "UnitTestFiles");
            // Requires the UnitTestFiles folder to exist, because Directory.GetFiles throws
            // otherwise.
            DeleteGeneratedFiles();
        }

        public string GetTestFilePath(string filename)
        {
            return Path.Combine(BaseDirectory, "UnitTestFiles", filename);
        }

        public bool CompareGeneratedFiles(string path1, string path2)
        {
            FileInfo fileInfo1 = new FileInfo(path1);
            FileInfo fileInfo2 = new FileInfo(path2);
            if (!fileInfo1.Exists || !fileInfo2.Exists)
                return false;
            // Missing files, different lengths, or two empty files all compare as unequal.
            if(fileInfo1.Length != fileInfo2.Length || fileInfo1.Length == 0)
                return false;

            byte[] data1 = LoadBinaryFile(fileInfo1);
            byte[] data2 = LoadBinaryFile(fileInfo2);

            if (data1.Length != data2.Length)
                return false;
            for(int a = 0; a != data1.Length; a++)
            {
                if (data1[a] != data2[a])
                    return false;
            }
            return true;
        }

        public bool CompareGeneratedFiles(string filename)
        {
            string path1 = GetTestFilePath(filename);
            // The reference copy lives in UnitTestFiles/ComparerFiles under the same name.
            string path2 = Path.Combine(GetTestFilePath("ComparerFiles"), filename);
            return CompareGeneratedFiles(path1, path2);
        }

        public void DeleteGeneratedFiles()
        {
            // Only the top folder is scanned, so the reference files in ComparerFiles are never
            // deleted. The extension test is case-insensitive.
            foreach (string path in Directory.GetFiles(UnitTestFilesDirectory))
            {
                string filename = path.ToLowerInvariant();
                if (filename.EndsWith(".bin") || filename.EndsWith(".prg") || filename.EndsWith(".t64") || filename.EndsWith(".d64") || filename.EndsWith(".txt"))
                {
                    File.Delete(path);
                }
            }
        }

        public byte[] LoadBinaryFile(FileInfo fileInfo)
        {
            byte[] data = null;
            try
            {
                using (FileStream stream = fileInfo.OpenRead())
                {
                    data = new byte[stream.Length];
                    int length = (int)stream.Length;
                    int offset = 0;
                    // Read may return fewer bytes than requested, so this loops until the whole
                    // file is read or Read returns 0.
                    while (length > 0)
                    {
                        int result = stream.Read(data, offset, length);
                        if (result == 0)
                            break;
                        offset += result;
                        length -= result;
                    }
                }
            }
            catch
            {
                // Any failure to open or read gives an empty array instead of an exception.
                data = new byte[0];
            }
            return data;
        }

        public byte[] LoadBinaryFile(string filename)
        {
            return LoadBinaryFile(new FileInfo(filename));
        }


        public string GetAssertMessage(string text)
        {
            string msg = "";
            // Empty text gives an empty message, so the assert output gets no Section line.
            if (text.Length > 0)
                msg = "\r\n\r\nSection: " + text;
            return msg;
        }

        public string GetAssertMessage()
        {
            return GetAssertMessage(Section);
        }
    }
}
