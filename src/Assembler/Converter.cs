/*
 * Builds C64 tape images (T64) in memory, turns them into D64 disk images with the external c1541
 * tool, and renders segments as hex dump text or as .byte directive source. CreateT64 must run
 * first, because it creates the zeroed header and directory that AddSegmentToT64 writes into.
 * AddSegmentToT64 reads the directory capacity at 0x22 and the used entry count at 0x24, and
 * appends each segment's data to the end of the same list. The settings object supplies only the
 * VICE folder that ConvertT64toD64 searches for c1541.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Assembler
{
    public class Converter
    {
        Settings settings;

        public Converter(Settings settingsObject)
        {
            this.settings = settingsObject;
        }

        /// <summary>
        /// The buffer is 0x400 bytes: a 0x40-byte header plus 30 directory entries of 0x20 bytes
        /// each (0x40 + 30 * 0x20 = 0x400). File data is appended after it.
        /// </summary>
        public List<byte> CreateT64()
        {
            List<byte> bytes = new List<byte>();

            for (int count = 0; count != 0x400; count++)
            {
                bytes.Add(0);
            }

            EnterText(bytes, 0x00, "C64S tape image file");

            bytes[0x21] = 1;
            // Low byte of the entry capacity at 0x22; 0x23 stays zero, so AddSegmentToT64 reads 30
            // and refuses a 31st entry.
            bytes[0x22] = 30;

            EnterText(bytes, 0x28, "RETRO ASSEMBLER".PadRight(24));

            return bytes;
        }

        /// <summary>
        /// Returns false without changing the buffer when the directory is full or the segment
        /// holds no data. Otherwise it writes entry number count and appends the data.
        /// </summary>
        public bool AddSegmentToT64(List<byte> bytes, string filename, Segment segment, bool mergedSegment)
        {
            int count = BitConverter.ToUInt16(GetBytes(bytes, 0x24, 2), 0);
            int countFile = BitConverter.ToUInt16(GetBytes(bytes, 0x22, 2), 0);

            // Taken before the data is appended, so it is the file offset where this entry's data
            // starts, e.g. 0x400 for the first entry.
            int filesize = bytes.Count;

            if (count == countFile)
            {
                return false;
            }

            if (segment.Memory.DataLength == 0)
            {
                return false;
            }

            string entryFilename = "";
            // Names are limited to 16 characters. Separate segments get an "S-" prefix plus up to
            // 14 characters. An empty input name gives "FILE" or "S-FILE" plus the entry index,
            // e.g. "S-FILE2".
            if (mergedSegment)
            {
                entryFilename = CreateFilename(filename, 16);

                if (filename.Length == 0)
                {
                    entryFilename = "FILE";
                }
            }
            else
            {
                entryFilename = CreateFilename(filename, 14);
                if (filename.Length == 0)
                {
                    entryFilename = "S-FILE" + count;
                }
                else
                {
                    entryFilename = "S-" + entryFilename;
                }

            }

            //count = 0 ... first entry
            int startEntry = 0x040 + count * 0x20;

            bytes[startEntry] = 0x01; //normal tape file
            bytes[startEntry + 0x01] = 1; //speicher abspeichern

            EnterBytes(bytes, startEntry + 0x02, BitConverter.GetBytes((ushort)segment.Memory.MinimumAddress));
            // The end address is exclusive, one past the highest used address.
            EnterBytes(bytes, startEntry + 0x04, BitConverter.GetBytes((ushort)segment.Memory.MaximumAddress + 1));

            EnterBytes(bytes, startEntry + 0x08, BitConverter.GetBytes(filesize));

            EnterText(bytes, startEntry + 0x10, entryFilename.PadRight(16));

            //save content
            if (segment.Memory.DataLength > 0)
            {
                bytes.AddRange(segment.Memory.GetBytes(segment.Memory.DataStartAddress, segment.Memory.DataLength));
            }

            // Bumped only after the entry and data are written, so a refused call leaves the count
            // unchanged.
            EnterBytes(bytes, 0x24, BitConverter.GetBytes((ushort)(count + 1)));

            return true;
        }

        /// <summary>
        /// Drops any directory and extension, then strips characters that ASCII encoding turns into
        /// '?', which also removes literal '?'. It then truncates and uppercases, e.g.
        /// "out/Game.prg" becomes "GAME".
        /// </summary>
        string CreateFilename(string text, int maxLength)
        {
            FileInfo fi = new FileInfo(text.Trim());

            string filename = fi.Name.Trim().ToLowerInvariant();

            if (fi.Extension.Length > 0)
            {
                filename = filename.Substring(0, filename.Length - fi.Extension.Length);
            }

            byte[] b = Encoding.ASCII.GetBytes(filename);
            string filenameEdited = Encoding.ASCII.GetString(b).Replace("?", "");

            if (filenameEdited.Length > maxLength)
            {
                filenameEdited = filenameEdited.Substring(0, maxLength);
            }

            return filenameEdited.ToUpper();
        }

        /// <summary>
        /// Overwrites existing positions and never grows the list, so the target range must already
        /// exist. Convert.ToByte throws for characters above 255.
        /// </summary>
        void EnterText(List<byte> buffer, int startIndex, string text)
        {
            if (text.Length > 0)
            {
                for (int count = 0; count != text.Length; count++)
                {
                    buffer[startIndex + count] = Convert.ToByte(text[count]);
                }
            }
        }

        /// <summary>
        /// Like EnterText, this only overwrites existing indexes.
        /// </summary>
        void EnterBytes(List<byte> buffer, int startIndex, byte[] bytes)
        {
            if (bytes.Length > 0)
            {
                for (int count = 0; count != bytes.Length; count++)
                {
                    buffer[startIndex + count] = bytes[count];
                }
            }
        }

        byte[] GetBytes(List<byte> buffer, int startIndex, int count)
        {
            return buffer.GetRange(startIndex, count).ToArray();
        }

        /// <summary>
        /// Deletes the T64 only when c1541 exits with code 0 and the D64 file then exists. Every
        /// failure path prints an error and keeps the T64.
        /// </summary>
        public bool ConvertT64toD64(string t64Filename)
        {
            bool result = true;

            // The replacement is case-sensitive, so a name ending in ".T64" is left unchanged.
            string d64Filename = t64Filename.Replace(".t64", ".d64");

            string converter = Path.Combine(settings.VicePath, "c1541");

            if (!FileHandler.Exists(converter))
            {
                if (!FileHandler.Exists(converter + ".exe"))
                {
                    Console.Error.WriteLine(string.Format("ERROR: The file \"{0}\" doesn't exist. T64 file kept.", converter));
                    return false;
                }
            }

            try
            {
                // Formats a new D64 with disk name "retro assembler" and ID 01, then copies the
                // tape's files onto it.
                string arguments = string.Format(@"-format ""retro assembler"",01 d64 ""{0}"" -tape ""{1}""", d64Filename, t64Filename);

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = converter;
                startInfo.Arguments = arguments;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process process = Process.Start(startInfo);
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    Console.Error.WriteLine(@"ERROR: The D64 creation was unsuccessful, c1541 returned with an error. T64 file kept.");
                    result = false;
                }
                else
                {
                    result = true;
                }

                process.Dispose();
            }
            catch
            {
                Console.Error.WriteLine(@"ERROR: The D64 file could not be saved. T64 file kept.");
                result = false;
            }

            // A zero exit code alone is not trusted; the output file must also be present.
            if (result && !FileHandler.Exists(d64Filename))
            {
                Console.Error.WriteLine(@"ERROR: The D64 file could not be saved. T64 file kept.");
                result = false;
            }

            if (result)
            {
                File.Delete(t64Filename);
            }

            return result;
        }

        /// <summary>
        /// Writes eight bytes per line, each line starting with its 4-digit hex address. With
        /// padding, the start is rounded down to a multiple of 16, e.g. 0x0803 becomes 0x0800, and
        /// the bytes from 0x0800 are read from memory as well.
        /// </summary>
        public string SegmentToH6X(Segment segment, bool padding)
        {
            if (segment.Memory.IsEmpty)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int startaddress = segment.Memory.MinimumAddress;

            if (padding)
            {
                startaddress = segment.Memory.MinimumAddress & 0xFFFFF0;
            }

            int lineBytes = 0;

            for (int count = 0; count != segment.Memory.MaximumAddress + 1 - startaddress; count++)
            {
                if (lineBytes == 0)
                {
                    sb.AppendFormat("{0:X04}", startaddress + count);
                }

                sb.AppendFormat(" {0:X02}", segment.Memory.GetByte(startaddress + count));
                lineBytes++;

                if (lineBytes == 8)
                {
                    lineBytes = 0;
                    sb.AppendLine();
                }
            }

            // Ends a partial last line so the text always finishes with a newline.
            if (lineBytes > 0)
            {
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Emits eight bytes per .byte line and adds a blank line after every 256 bytes (32 lines).
        /// TrimEnd drops trailing line breaks before exactly two are appended.
        /// </summary>
        public string BytesToDirectives(List<byte> bytes, int startAddress)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("//Memory Dump - Start Address ${0:x04}", startAddress);
            sb.AppendLine().AppendLine();

            int lineBytes = 0;

            for (int count = 0; count != bytes.Count; count++)
            {
                if (lineBytes == 0)
                {
                    sb.Append(".byte ");
                }
                else
                {
                    sb.Append(", ");
                }

                sb.AppendFormat("${0:x02}",bytes[count]);
                lineBytes++;

                if (lineBytes == 8)
                {
                    lineBytes = 0;
                    sb.AppendLine();

                    if ((count + 1) % 256 == 0)
                    {
                        sb.AppendLine();
                    }
                }
            }

            return sb.ToString().TrimEnd() + Environment.NewLine + Environment.NewLine;
        }
    }
}
