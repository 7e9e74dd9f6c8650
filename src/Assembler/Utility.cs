using System;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// A class of static utility functions used to convert and manipulate values
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// A private constructor to ensure that this class cannot be instantiated
        /// </summary>
        private Utility()
        {
        }

        /// <summary>
        /// Gets an 8-bit value from an integer
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The 8-bit value</returns>
        public static byte GetValueByte8(int value)
        {
            // Only the low 8 bits are kept, for example 0x1234 gives 0x34 and -1 gives 0xFF.
            return Utility.GetLowByte(value);
        }

        /// <summary>
        /// Attempts to extract and re-order a 16-bit value into 2 bytes
        /// </summary>
        /// <param name="value">The value to be extracted</param>
        /// <param name="endianness">The endianness to use</param>
        /// <returns>The 16-bit value</returns>
        
        public static List<byte> GetValueBytes16(int value, EndianType endianness)
        {
            // Any endianness other than BigEndian is written in little endian order.
            if (endianness == EndianType.BigEndian)
            {
                return GetValueBytes16(value, true);
            }
            else
            {
                return GetValueBytes16(value, false);
            }
        }

        /// <summary>
        /// Attempts to extract and re-order a 16-bit value into 2 bytes
        /// </summary>
        /// <param name="value">The value to be extracted</param>
        /// <param name="bigEndianOrder">True for Big Endian (MSB, LSB) or False for Little Endian (LSB, MSB)</param>
        /// <returns>The 16-bit value</returns>
        public static List<byte> GetValueBytes16(int value, bool bigEndianOrder)
        {
            List<byte> word = new List<byte>();

            if (bigEndianOrder)
            {
                // For 0x1234 big endian gives [0x12, 0x34] and little endian gives [0x34, 0x12].
                word.Add(GetHighByte(value));
                word.Add(GetLowByte(value));
            }
            else
            {
                word.Add(GetLowByte(value));
                word.Add(GetHighByte(value));
            }

            return word;
        }

        /// <summary>
        /// Attempts to extract and re-order a 16-bit value into 2 bytes
        /// </summary>
        /// <param name="value">The value to be extracted</param>
        /// <returns>The 16-bit value</returns>
        public static List<byte> GetValueBytes16(int value)
        {
            // Defaults to little endian, the byte order the 6502 uses.
            return GetValueBytes16(value, false);
        }

        /// <summary>
        /// Gets a low byte value from an integer
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The byte value</returns>
        public static byte GetLowByte(int value)
        {
            // Masking first keeps Convert.ToByte from throwing on large or negative values, for
            // example -2 gives 0xFE.
            return Convert.ToByte(value & 0xff);
        }

        /// <summary>
        /// Gets a high byte value from an integer
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The byte value</returns>
        public static byte GetHighByte(int value)
        {
            // Only bits 8 to 15 are kept; anything above is dropped, for example 0x12345 gives
            // 0x23.
            return Convert.ToByte((value & 0xff00) >> 8);
        }
    }
}
