/*
 * Keeps banks in a list keyed by a unique, non-negative Number. Banks can be looked up by number
 * or by Info text and ordered by number. One bank's full address window can be exported as a flat
 * byte list built from its segments.
 */
using System.Collections.Generic;

namespace Assembler
{
    public class BankCollection
    {
        public Bank Current { get; set; }
        public List<Bank> Items = new List<Bank>();

        public BankCollection() { }

        /// <summary>
        /// Returns false without adding when the number is already taken or negative, so Items
        /// never holds two banks with the same Number.
        /// </summary>
        public bool Add(Bank item)
        {
            if (Items == null)
                return false;
            if (Contains(item.Number))
                return false;
            if (item.Number < 0)
                return false;

            Items.Add(item);
            return true;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public bool Contains(int number)
        {
            if (Get(number) != null)
                return true;
            return false;
        }

        public Bank Get(int number)
        {
            return Items.Find(itemData => itemData.Number == number);
        }

        /// <summary>
        /// Matches Info case-insensitively and returns the first hit, or null if there is none.
        /// </summary>
        public Bank Get(string info)
        {
            info = info.ToLowerInvariant();
            return Items.Find(itemData => itemData.Info.ToLowerInvariant() == info);
        }

        /// <summary>
        /// Starts from 0, so an empty collection and one holding only bank 0 both report 0.
        /// </summary>
        public int GetHighestBankNumber()
        {
            int number = 0;

            foreach (Bank item in Items)
            {
                if (item.Number > number)
                    number = item.Number;
            }
            return number;
        }

        /// <summary>
        /// Flattens all segments into a temporary segment based at MapAddress, then reads exactly
        /// SizeKB*1024 bytes upward from MapAddress. For example, MapAddress 0x4000 with the
        /// default 16 KB yields 16384 bytes covering 0x4000..0x7FFF, however much of that the
        /// segments actually set.
        /// </summary>
        public List<byte> GetAllBytes(Bank item)
        {
            List<byte> data = new List<byte>();

            Segment newsegment = new Segment();
            newsegment.ResetMemory(item.MapAddress, true);

            foreach(Segment segment in item.Segments)
            {
                if(!segment.Memory.IsEmpty)
                {
                    for(uint a = segment.Memory.MinimumAddress; a != segment.Memory.MaximumAddress + 1; a++)
                    {
                        if(segment.Memory.IsSet(a))
                        {
                            newsegment.Memory.SetByte(a, segment.Memory.GetByte(a));
                        }
                    }
                }
            }

            for (uint a = item.MapAddress; a != item.MapAddress + item.SizeKB * 1024; a++)
            {
                data.Add(newsegment.Memory.GetByte(a));
            }

            newsegment.ResetMemory();
            newsegment = null;

            return data;
        }

        /// <summary>
        /// Orders the banks by ascending Number.
        /// </summary>
        public void Sort()
        {
            Items.Sort(CompareByNumber);
        }

        private int CompareByNumber(Bank item1, Bank item2)
        {
            return item1.Number.CompareTo(item2.Number);
        }
    }
}
