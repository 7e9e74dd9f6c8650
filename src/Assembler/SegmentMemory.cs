/*
 * Models a byte-addressable memory of a chosen size, with a parallel map marking which addresses
 * have been written. Every write goes through SetByte, which stores the value, marks the address,
 * and updates the lowest and highest written addresses plus CurrentAddress, so sequential writes
 * land at consecutive addresses. The written range defines IsEmpty, DataStartAddress and
 * DataLength. A write outside the buffer sets a sticky OutOfMemory flag that makes all later
 * writes fail. ModifyBytes applies fill, copy, move and arithmetic or bitwise edits to a range
 * without disturbing CurrentAddress.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    public class SegmentMemory
    {
        public int CurrentAddress { get; set; }
        /// <summary>
        /// -1 in both bounds is the empty state; UpdateCounters replaces the -1 on the first write.
        /// </summary>
        public int MinimumAddress { get; set; } = -1;
        public int MaximumAddress { get; set; } = -1;
        public bool IsEmpty
        {
            get
            {
                if( this.MinimumAddress == -1 && this.MaximumAddress == -1 )
                {
                    return true;
                }
                return false;
            }
        }
        public int DataStartAddress
        {
            get
            {
                if( !this.IsEmpty )
                {
                    return this.MinimumAddress;
                }

                return 0;
            }
        }
        /// <summary>
        /// Example: bytes written at 0x0800 and 0x080F give 0x080F + 1 - 0x0800 = 16, which counts
        /// the unwritten addresses in between.
        /// </summary>
        public int DataLength
        {
            get
            {
                if( !this.IsEmpty )
                {
                    return this.MaximumAddress + 1 - this.MinimumAddress;
                }

                return 0;
            }
        }
        /// <summary>
        /// Set by the first write outside the buffer and never cleared here; only a new
        /// SegmentMemory starts without it.
        /// </summary>
        public bool OutOfMemory { get; set; }

        public int MemorySizeKB { get; } = 64;

        private byte[] MemoryBuffer;

        /// <summary>
        /// One byte per address: 0x01 means the matching MemoryBuffer byte was written, and 0x00
        /// means it was not.
        /// </summary>
        private byte[] MemoryMapBuffer;

        /// <summary>
        /// The size is clamped to 4..1048576 KB, and both buffers get MemorySizeKB * 1024 bytes, so
        /// 64 KB gives 65536 addresses. A negative startAddress makes writing begin at 0x0100. Both
        /// bounds are set to -1 so the memory starts empty.
        /// </summary>
        public SegmentMemory( int memorySizeKB, int startAddress )
        {
            if( memorySizeKB < 4 )
            {
                memorySizeKB = 4;
            }
            else if(memorySizeKB > 1048576 )
            {
                memorySizeKB = 1048576;
            }

            this.MemorySizeKB = memorySizeKB;

            this.MemoryBuffer = new byte[this.MemorySizeKB * 1024];
            this.MemoryMapBuffer = new byte[this.MemoryBuffer.Length];

            if( startAddress >= 0 )
            {
                this.CurrentAddress = startAddress;
            }
            else
            {
                this.CurrentAddress = 0x0100;
            }

            this.MinimumAddress = -1;
            this.MaximumAddress = -1;
        }

        public bool IsSet( int address )
        {
            if( address >= 0 && address < this.MemoryMapBuffer.Length && this.MemoryMapBuffer[address] == 0x01 )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unwritten and out-of-range addresses read as 0x00, so a zero result cannot tell an unset
        /// byte from a written zero; IsSet can.
        /// </summary>
        public byte GetByte( int address )
        {
            if( this.IsSet( address ) )
            {
                return this.MemoryBuffer[address];
            }

            return 0x00;
        }

        /// <summary>
        /// Returns an empty list when length is below 1 and throws for a negative start. Addresses
        /// past the buffer end still produce 0x00 entries rather than failing.
        /// </summary>
        public List<byte> GetBytes( int startAddress, int length )
        {
            List<byte> outputBytes = new List<byte>();

            if( length < 1)
            {
                return outputBytes;
            }

            if( startAddress < 0 )
            {
                throw new Exception("Invalid Memory Start Address value for SegmentMemory.GetBytes()");
            }

            for( int index = 0; index != length; index++ )
            {
                outputBytes.Add( this.GetByte( startAddress + index ) );
            }

            return outputBytes;
        }

        /// <summary>
        /// Returns exactly the span from the lowest to the highest written address, with gaps
        /// filled by 0x00; empty memory gives an empty list.
        /// </summary>
        public List<byte> GetBytes()
        {
            return this.GetBytes( this.DataStartAddress, this.DataLength );
        }

        /// <summary>
        /// A failing write marks OutOfMemory, after which every call returns false, even for valid
        /// addresses.
        /// </summary>
        public bool SetByte( int address, byte value )
        {
            if( this.OutOfMemory )
            {
                return false;
            }

            if( address >= 0 && address < this.MemoryBuffer.Length )
            {
                this.MemoryBuffer[address] = value;
                this.MemoryMapBuffer[address] = 0x01;
                this.UpdateCounters( address );
                return true;
            }
            else
            {
                this.OutOfMemory = true;
                return false;
            }
        }

        public bool SetByte( byte value )
        {
            return this.SetByte( this.CurrentAddress, value );
        }

        /// <summary>
        /// Moves CurrentAddress to address, then writes sequentially. On the first failure it stops
        /// and returns false, leaving the bytes already written in place.
        /// </summary>
        public bool SetBytes( int address, List<Byte> bytes )
        {
            this.CurrentAddress = address;

            foreach( byte value in bytes )
            {
                if( !this.SetByte( value ) )
                {
                    // Memory start address beyond maximum possible.
                    return false;
                }
            }

            return true;
        }

        public bool SetBytes( List<byte> bytes )
        {
            return this.SetBytes( this.CurrentAddress, bytes );
        }

        /// <summary>
        /// Example: writes at 0x0900 and then 0x08F0 leave MinimumAddress 0x08F0 and MaximumAddress
        /// 0x0900, and CurrentAddress ends one past the last write, at 0x08F1.
        /// </summary>
        private void UpdateCounters( int address )
        {
            if( this.MinimumAddress < 0 || this.MinimumAddress > address )
            {
                this.MinimumAddress = address;
            }

            if( this.MaximumAddress < address )
            {
                this.MaximumAddress = address;
            }

            this.CurrentAddress = address + 1;
        }

        /// <summary>
        /// parameters holds the start and the length, then an optional operand (fill value,
        /// destination address or arithmetic operand) and an optional replacement value; fewer than
        /// two entries make the list indexer throw ArgumentOutOfRangeException. Each SetByte moves
        /// CurrentAddress, so it is saved here and restored afterwards. Returns the length, or 0
        /// when length is not positive or OutOfMemory is set afterwards. An unknown mode changes
        /// nothing but still returns the length.
        /// </summary>
        public int ModifyBytes( string mode, List<int> parameters )
        {
            int saveCurrentAddress = this.CurrentAddress;
            int startAddress = parameters[0];
            int length = parameters[1];
            int operand = 0;
            int replacementValue = 0;
            byte bufferByte = 0;

            if( parameters.Count > 2 )
            {
                operand = parameters[2];
            }

            if( parameters.Count > 3 )
            {
                replacementValue = parameters[3];
            }

            if( length <= 0 )
            {
                return 0;
            }

            for( int bufferIndex = 0; bufferIndex != length; bufferIndex++ )
            {
                // Copy and move from the end when the destination lies above the source, so no byte is overwritten before it is read
                int copyIndex = operand > startAddress ? length - 1 - bufferIndex : bufferIndex;

                switch( mode )
                {
                    case "fill":
                        this.SetByte( startAddress + bufferIndex, Utility.GetLowByte( operand ) );
                        break;

                    case "copy":
                        bufferByte = this.GetByte( startAddress + copyIndex );
                        this.SetByte( operand + copyIndex, bufferByte );
                        break;

                    case "move":
                        bufferByte = this.GetByte( startAddress + copyIndex );
                        this.SetByte( operand + copyIndex, bufferByte );
                        // The cleared source byte is written rather than unset, so it stays marked
                        // as used and inside the data range.
                        this.SetByte( startAddress + copyIndex, 0x00 );
                        break;

                    case "replace":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        if( bufferByte == Utility.GetLowByte( operand ) )
                        {
                            this.SetByte( startAddress + bufferIndex, Utility.GetLowByte( replacementValue ) );
                        }
                        break;

                    case "add":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        // Arithmetic is done in int and turned back into a byte by
                        // Utility.GetLowByte.
                        bufferByte = Utility.GetLowByte( bufferByte + operand );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "subtract":
                    case "sub":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Utility.GetLowByte( bufferByte - operand );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "shiftleft":
                    case "left":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Utility.GetLowByte( ( bufferByte ) << operand );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "shiftright":
                    case "right":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Utility.GetLowByte( ( bufferByte ) >> operand );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "negate":
                    case "neg":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        // XOR with 0xff flips every bit, so 0x0F becomes 0xF0.
                        bufferByte = Convert.ToByte( bufferByte ^ 0xff );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "xor":
                    case "eor":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Convert.ToByte( bufferByte ^ Utility.GetLowByte( operand ) );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "or":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Convert.ToByte( bufferByte | Utility.GetLowByte( operand ) );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;

                    case "and":
                        bufferByte = this.GetByte( startAddress + bufferIndex );
                        bufferByte = Convert.ToByte( bufferByte & Utility.GetLowByte( operand ) );
                        this.SetByte( startAddress + bufferIndex, bufferByte );
                        break;
                }
            }

            this.CurrentAddress = saveCurrentAddress;

            if( this.OutOfMemory )
            {
                return 0;
            }

            return length;
        }
    }
}
