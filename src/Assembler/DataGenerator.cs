using System;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// Builds wave tables as byte lists. When the maximum is above 255, all low bytes come first,
    /// followed by all high bytes.
    /// </summary>
    public class DataGenerator
    {
        #region Constructors
        public DataGenerator()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Generate a list of bytes that represents a sin wave.
        /// </summary>
        /// <param name="parameters">minimum,maximum,sizeInEntries,angleOffset</param>
        /// <returns>List of byte representing the sin wave</returns>
        public List<byte> SinWave(List<int> parameters)
        {
            return Wave(0, parameters);
        }

        /// <summary>
        /// Generate a list of bytes that represents a cos wave.
        /// </summary>
        /// <param name="parameters">minimum,maximum,sizeInEntries,angleOffset</param>
        /// <returns>List of byte representing the cos wave</returns>
        public List<byte> CosWave(List<int> parameters)
        {
            return Wave(1, parameters);
        }

        /// <summary>
        /// Generate a list of bytes that represents a bouncing sin wave.
        /// </summary>
        /// <param name="parameters">minimum,maximum,sizeInEntries,absoluteValuesOnly</param>
        /// <returns>List of byte representing the bounce wave</returns>
        public List<byte> BounceWave(List<int> parameters)
        {
            List<byte> output = new List<byte>();

            int minimum = 0;
            int maximum = 255;
            int sizeInEntries = 256;
            int absoluteValuesOnly = 0;
            // The parameters are positional. Missing ones keep these defaults, and any beyond the
            // fourth are ignored.
            int parameterIndex = 0;

            foreach (int parameter in parameters)
            {
                switch (parameterIndex)
                {
                    case 0:
                        minimum = parameter;
                        break;
                    case 1:
                        maximum = parameter;
                        break;
                    case 2:
                        sizeInEntries = parameter;
                        break;
                    case 3:
                        absoluteValuesOnly = parameter;
                        break;
                }

                parameterIndex++;
            }

            // Validate parameters
            if (minimum < 0 || maximum < 0 || sizeInEntries <= 0)
            {
                // A negative bound or a size of zero or less gives an empty list, not an error.
                return output;
            }
            // Reversed bounds are swapped rather than rejected.
            if (minimum > maximum)
            {
                int tempValue = maximum;
                maximum = minimum;
                minimum = tempValue;
            }
            if (minimum > UInt16.MaxValue)
            {
                minimum = UInt16.MaxValue;
            }
            if (maximum > UInt16.MaxValue)
            {
                maximum = UInt16.MaxValue;
            }
            // The cap of 4096 entries keeps the list at no more than 8192 bytes in two-byte mode.
            if (sizeInEntries > 4096)
            {
                sizeInEntries = 4096;
            }
            if (absoluteValuesOnly != 0)
            {
                absoluteValuesOnly = 1;
            }

            // Check if we have one or two bytes
            bool isByte = true;
            int outputLength = sizeInEntries;
            // Two-byte mode depends only on the maximum, which after the swap is never below the
            // minimum.
            if (maximum > byte.MaxValue)
            {
                isByte = false;
                outputLength = sizeInEntries * 2;
            }

            // Build a list of correct size with zeros
            for (int i = 0; i != outputLength; i++)
            {
                output.Add(0);
            }

            int value = 0;
            // The amplitude is the full range here, not half of it as in Wave, because only the
            // non-negative half of the sine is used. The curve rises from minimum to maximum and
            // falls back.
            int amplitude = (maximum - minimum);

            // Iterate over half of a complete 360 degrees
            for (int x = 0; x != sizeInEntries; x++)
            {
                // The step is 180/sizeInEntries degrees, so only half a period is sampled and the
                // last entry stops one step short of 180. With 256 entries the step is 0.703125
                // degrees.
                double angle = (360.0 / (sizeInEntries * 2) * x);
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // value.
                value = Convert.ToInt32(Math.Sin((Math.PI / 180.0) * angle) * amplitude) + minimum;
                if (value < 0)
                {
                    value = 0;
                }
                // The flip mirrors a value within minimum..maximum. With 10..100, the value 100
                // becomes 10 and the value 10 becomes 100.
                if (absoluteValuesOnly == 1)
                {
                    // Create a positive only bounce by flipping the absolute value
                    value = maximum + minimum - value;
                }

                // Write the bytes into the correct position
                if (isByte)
                {
                    output[x] = Convert.ToByte(value);
                }
                else
                {
                    // Two-byte layout: with 256 entries, the value 0x1234 puts 0x34 at index x and
                    // 0x12 at index 256 + x.
                    output[x] = Convert.ToByte(value & 0xff);
                    output[sizeInEntries + x] = Convert.ToByte((value & 0xff00) >> 8);
                }
            }

            return output;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Generate a list of bytes that represents a wave.
        /// </summary>
        /// <param name="waveType">Type of wave: sin or cos</param>
        /// <param name="parameters">minimum,maximum,sizeInEntries,angleOffset</param>
        /// <returns>List of byte representing the wave</returns>
        private List<byte> Wave(int waveType, List<int> parameters)
        {
            List<byte> output = new List<byte>();

            int minimum = 0;
            int maximum = 255;
            int sizeInEntries = 256;
            int angleOffset = 0;
            int parameterIndex = 0;

            foreach (int parameter in parameters)
            {
                switch (parameterIndex)
                {
                    case 0:
                        minimum = parameter;
                        break;
                    case 1:
                        maximum = parameter;
                        break;
                    case 2:
                        sizeInEntries = parameter;
                        break;
                    case 3:
                        angleOffset = parameter;
                        break;
                }

                parameterIndex++;
            }

            // Validate parameters
            if (minimum < 0 || maximum < 0 || sizeInEntries <= 0)
            {
                return output;
            }
            if (minimum > maximum)
            {
                int tempValue = maximum;
                maximum = minimum;
                minimum = tempValue;
            }
            if (minimum > UInt16.MaxValue)
            {
                minimum = UInt16.MaxValue;
            }
            if (maximum > UInt16.MaxValue)
            {
                maximum = UInt16.MaxValue;
            }
            if (sizeInEntries > 4096)
            {
                sizeInEntries = 4096;
            }
            // Offsets of 360 or more are reset to 0, not reduced modulo 360, so 450 becomes 0
            // rather than 90.
            if (angleOffset >= 360)
            {
                angleOffset = 0;
            }

            // Check if we have one or two bytes
            bool isByte = true;
            int outputLength = sizeInEntries;
            if (maximum > byte.MaxValue)
            {
                isByte = false;
                outputLength = sizeInEntries * 2;
            }

            // Build a list of correct size with zeros
            for (int i = 0; i != outputLength; i++)
            {
                output.Add(0);
            }

            double waveValue = 0;
            int value = 0;
            // The wave is shifted up by one amplitude, so it spans minimum..maximum. With 0..255
            // the amplitude is 127.5 and the samples run from 0 to 255.
            double amplitude = (maximum - minimum) / 2.0;

            // Iterate over a complete 360 degrees
            for (int i = 0; i != sizeInEntries; i++)
            {
                // With 256 entries the step is 1.40625 degrees, and the last sample stops one step
                // short of 360.
                double angle = (360.0 / sizeInEntries * i) + angleOffset;
                // Type 1 selects cosine; every other value selects sine.
                if (waveType == 1)
                {
                    waveValue = Math.Cos((Math.PI / 180.0) * angle);
                }
                else
                { 
                    waveValue = Math.Sin((Math.PI / 180.0) * angle);
                }
                value = Convert.ToInt32(waveValue * amplitude + amplitude) + minimum;

                // Write the bytes into the correct position
                if (isByte)
                {
                    output[i] = Convert.ToByte(value);
                }
                else
                {
                    output[i] = Convert.ToByte(value & 0x00ff);
                    output[sizeInEntries + i] = Convert.ToByte((value & 0xff00) >> 8);
                }
            }

            return output;
        }
        #endregion
    }
}
