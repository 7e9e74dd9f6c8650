/*
 * Parses one numeric literal into either a signed 64-bit value or a double. It records the
 * literal's base and sign, and for hexadecimal, the size implied by the number of digits typed.
 * Parsing happens once, in the constructor. Malformed text never throws; it leaves Type as None.
 */
namespace Assembler
{
    public class NumberInfo
    {
        public long Value { get; private set; }
        public double ValueFloat { get; private set; }
        public bool Negative { get; private set; } = false;
        public NumberTypes Type;
        public NumberSizes Size;
        public NumberSizes PreferredSize;

        /// <summary>
        /// Float values are rounded by Convert.ToInt32 to the nearest integer, with halves going to
        /// even, so 2.5 gives 2. Values out of range give 0.
        /// </summary>
        public int ValueInt32
        {
            get
            {
                int val = 0;
                try
                {
                    if (Type == NumberTypes.Float)
                        val = System.Convert.ToInt32(ValueFloat);
                    else
                        val = System.Convert.ToInt32(Value);
                }
                catch
                {
                    val = 0;
                }
                return val;
            }
        }

        /// <summary>
        /// Negative or out-of-range values overflow the conversion and give 0, so "-$10" reads as 0
        /// here while ValueInt32 gives -16.
        /// </summary>
        public uint ValueUInt32
        {
            get
            {
                uint val = 0;
                try
                {
                    if (Type == NumberTypes.Float)
                        val = System.Convert.ToUInt32(ValueFloat);
                    else
                        val = System.Convert.ToUInt32(Value);
                }
                catch
                {
                    val = 0;
                }
                return val;
            }
        }

        public static NumberInfo Get(string numberString)
        {
            return new NumberInfo(numberString);
        }

        public string OriginalText = "";
        public string OriginalNumbers = "";

        /// <summary>
        /// A conversion failure such as "12a" resets Type to None and sets Size and PreferredSize
        /// to Invalid. Text that is not a number at all returns early with Size left at None.
        /// </summary>
        public NumberInfo(string numberString)
        {
            OriginalText = numberString.Trim();
            try
            {
                Process();
            }
            catch
            {
                Value = 0;
                ValueFloat = 0;
                Negative = false;
                Type = NumberTypes.None;
                Size = NumberSizes.Invalid;
                PreferredSize = NumberSizes.Invalid;
            }
        }

        private void Process()
        {
            string numbers = OriginalText.ToLower();
            // Underscores, spaces, commas and plus signs are dropped wherever they appear, so
            // "1_000" and "1,000" both read as 1000.
            numbers = numbers.Replace("_", "").Replace(" ", "").Replace(",", "").Replace("+", "");

            if (numbers.StartsWith("-"))
            {
                // Every minus sign is removed, not just the leading one; the sign is reapplied at
                // the end.
                numbers = numbers.Replace("-", "");
                Negative = true;
            }

            if (numbers.StartsWith("0x") || numbers.StartsWith("$") || numbers.EndsWith("h"))
            {
                Type = NumberTypes.Hexadecimal;
                numbers = numbers.Replace("0x", "").Replace("$", "").Replace("h", "");
            }
            else if (numbers.StartsWith("%"))
            {
                Type = NumberTypes.Binary;
                numbers = numbers.Replace("%", "");
            }
            else if (numbers.StartsWith("0b"))
            {
                Type = NumberTypes.Binary;
                numbers = numbers.Substring(2);
            }
            else if (numbers.StartsWith("0o"))
            {
                Type = NumberTypes.Octal;
                numbers = numbers.Substring(2);
            }
            else if (numbers.Contains("."))
            {
                Type = NumberTypes.Float;
            }
            else if (numbers.Length > 0 && char.IsNumber(numbers[0]))
            {
                Type = NumberTypes.Decimal;
            }
            else
            {
                Type = NumberTypes.None;
                return;
            }

            // A bare prefix such as "$" or "0b" leaves no digits to convert and yields Type None.
            if (numbers.Length == 0)
            {
                Type = NumberTypes.None;
                return;
            }

            OriginalNumbers = numbers;

            if (Type == NumberTypes.Hexadecimal)
            {
                Value = System.Convert.ToInt64(numbers, 16);
            }
            else if (Type == NumberTypes.Octal)
            {
                Value = System.Convert.ToInt64(numbers, 8);
            }
            else if (Type == NumberTypes.Binary)
            {
                Value = System.Convert.ToInt64(numbers, 2);
            }
            else if (Type == NumberTypes.Float)
            {
                Value = 0;
                ValueFloat = System.Convert.ToDouble(numbers, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                Value = System.Convert.ToInt64(numbers, 10);

            }

            // The digit count picks PreferredSize; for example, "$00ff" has four digits and
            // prefers Bit16. When that matches the size Utility.GetNumberSize computes from the
            // value, PreferredSize is cleared to None. It therefore stays set only when the
            // written width differs from the computed one.
            if (Type == NumberTypes.Hexadecimal)
            {
                Size = Utility.GetNumberSize(Value);
                if (numbers.Length > 6)
                    PreferredSize = NumberSizes.Bit32;
                else if (numbers.Length > 4)
                    PreferredSize = NumberSizes.Bit24;
                else if (numbers.Length > 2)
                    PreferredSize = NumberSizes.Bit16;
                else
                    PreferredSize = NumberSizes.Bit8;

                if (Size == PreferredSize)
                    PreferredSize = NumberSizes.None;
            }
            // The sign is applied after sizing, so hexadecimal sizes come from the unsigned
            // magnitude.
            if (Negative)
            {
                Value = Value * -1;
                ValueFloat = ValueFloat * -1;
                OriginalNumbers = "-" + OriginalNumbers;
            }
        }
    }
}
