/*
 * Holds one memory bank's addressing settings and its list of segments, and flattens those
 * segments into one merged segment so bytes can be read or copied by address. MergeBankBytes
 * builds that merged view and then copies a chosen range of its set bytes into another segment.
 */
using System.Collections.Generic;

namespace Assembler
{  
    public class Bank
    {
        public int Number { get; set; } = 0;
        public string Name 
        { 
            get => $"Bank{Number}";
        }
        public uint MapAddress { get; set; } = 0;
        public int SizeKB { get; set; } = 16;
        public string Info { get; set; } = "";

        public List<Segment> Segments = new List<Segment>();

        public Bank() { }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Copies the set bytes of each non-empty segment, in list order, into a fresh segment.
        /// Where two segments set the same address, the later segment's byte is written last. The
        /// result starts at the lowest set address and is flagged as merged.
        /// </summary>
        public Segment MergeSegments()
        {
            Segment newsegment = new Segment();
            newsegment.ResetMemory(0, true);

            foreach (Segment segment in Segments)
            {
                if(!segment.Memory.IsEmpty)
                {
                    for (uint a = segment.Memory.MinimumAddress; a != segment.Memory.MaximumAddress + 1; a++)
                    {
                        if(segment.Memory.IsSet(a))
                        {
                            newsegment.Memory.SetByte(a, segment.Memory.GetByte(a));
                        }
                    }
                }
            }

            newsegment.StartAddress = newsegment.Memory.MinimumAddress;
            newsegment.Merged = true;

            return newsegment;
        }

        /// <summary>
        /// Rebuilds the merged view on every call and copies only set bytes. For example, source
        /// 0x8000, length 16 and destination 0x2000 map 0x8000..0x800F onto 0x2000..0x200F. If the
        /// bank is empty, mergerSegment is left unchanged.
        /// </summary>
        public void MergeBankBytes(Segment mergerSegment, uint sourceStartAddress, uint length, uint destinationStartAddress)
        {
            Segment thissegment = MergeSegments();

            if (thissegment.Memory.IsEmpty)
                return;

            for (uint a = 0; a != length; a++)
            {
                if(thissegment.Memory.IsSet(sourceStartAddress + a))
                {
                    mergerSegment.Memory.SetByte(
                        destinationStartAddress + a, 
                        thissegment.Memory.GetByte(sourceStartAddress + a));
                }
            }
        }
    }
}
