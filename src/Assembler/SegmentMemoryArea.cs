/*
 * A run of bytes placed at StartAddress, with its end derived from the count.
 */
using System.Collections.Generic;

namespace Assembler
{
    public class SegmentMemoryArea
    {
        public List<byte> Bytes { get; set; } = new List<byte>();
        public uint StartAddress { get; set; } = 0;
        /// <summary>
        /// EndAddress is one past the last byte: start 0x1000 with 3 bytes gives 0x1003. It throws
        /// if the sum exceeds the uint range.
        /// </summary>
        public uint EndAddress
        {
            get => System.Convert.ToUInt32(StartAddress + Bytes.Count);
        }
        public bool IsEmpty
        {
            get
            {
                if (Bytes.Count == 0)
                    return true;
                return false;
            }
        }

        public SegmentMemoryArea() { }
    }
}
