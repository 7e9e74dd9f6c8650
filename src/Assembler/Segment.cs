/*
 * Represents one named output area. It owns a SegmentMemory of written bytes, the labels defined
 * while it was current, and a start address where -1 means not yet placed. AddressDefined tells
 * GetEndAddress whether to use the memory's highest written address or to count from StartAddress.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    public class Segment
    {
        public SegmentMemory Memory { get; set; }

        public string Name { get; set; } = "";

        public int StartAddress { get; set; } = -1;

        public bool AddressDefined { get; set; }

        public List<Label> Labels = new List<Label>();

        public bool MemoryOverlap { get; set; }

        public Segment()
        {
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Refuses to replace memory that already holds written bytes and returns false in that
        /// case; null or empty memory is replaced.
        /// </summary>
        public bool SetMemory( int memorySizeKB, int startAddress )
        {
            if( this.Memory != null && !this.Memory.IsEmpty )
            {
                return false;
            }

            this.Memory = new SegmentMemory( memorySizeKB, startAddress );

            return true;
        }

        /// <summary>
        /// Discards all written bytes but keeps the memory size; Memory must already be set.
        /// </summary>
        public void ResetMemory( int startAddress )
        {
            this.Memory = new SegmentMemory( this.Memory.MemorySizeKB, startAddress );
        }

        public void ResetMemory()
        {
            this.ResetMemory( this.StartAddress );
        }

        /// <summary>
        /// Example: with StartAddress 0x0900, AddressDefined false and 0x20 bytes written, the
        /// result is 0x0900 + 0x20 - 1 = 0x091F. Empty memory at StartAddress 0 gives -1, and any
        /// other negative result is also reported as -1.
        /// </summary>
        public int GetEndAddress()
        {
            int endAddress = 0;

            if( this.Memory.IsEmpty )
            {
                endAddress = this.StartAddress - 1;
            }
            else if( this.AddressDefined )
            {
                endAddress = this.Memory.MaximumAddress;
            }
            else
            {
                endAddress = this.StartAddress + this.Memory.DataLength - 1;
            }

            if( endAddress < 0 )
            {
                endAddress = -1;
            }

            return endAddress;
        }
    }
}
