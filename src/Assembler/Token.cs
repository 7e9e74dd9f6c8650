/*
 * Holds one lexical token: its text and type, label-scope flags, parsed number details, an
 * optional default-value token and an error kind. Clone copies every field, but DefaultValue is a
 * reference, so the copy shares the same default Token object. GetText rebuilds the source text of
 * numbers from their parsed values.
 */
using System;

namespace Assembler
{
    public class Token
    {
        public string Text { get; set; } = "";

        public TokenTypes Type { get; set; }

        public bool LocalLabel { get; set; }

        public bool RegionalLabel { get; set; }

        public NumberTypes NumberType { get; set; }

        public int NumberValue { get; set; }

        public Token DefaultValue { get; set; }

        public bool UndefinedValue { get; set; }

        public TokenErrorTypes ErrorType { get; set; }

        public Token( TokenTypes type )
        {
            this.Type = type;
        }

        public override string ToString()
        {
            return string.Format( "{0} : {1}", this.Type.ToString(), this.Text );
        }

        public Token Clone()
        {
            Token newToken = new Token( this.Type );

            newToken.Text = this.Text;
            newToken.LocalLabel = this.LocalLabel;
            newToken.RegionalLabel = this.RegionalLabel;
            newToken.NumberType = this.NumberType;
            newToken.NumberValue = this.NumberValue;
            newToken.DefaultValue = this.DefaultValue;
            newToken.UndefinedValue = this.UndefinedValue;
            newToken.ErrorType = this.ErrorType;

            return newToken;
        }

        /// <summary>
        /// Binary numbers reuse their trimmed Text after "%". Non-negative hexadecimal is rebuilt
        /// with uppercase digits, two below 0x100 and at least four otherwise, so 10 gives "$0A"
        /// and 0x1234 gives "$1234". Negative hexadecimal and every other number kind print
        /// NumberValue in decimal.
        /// </summary>
        public string GetText()
        {
            string deducedString = "";

            if( this.Type == TokenTypes.Number )
            {
                if( this.NumberType == NumberTypes.Binary )
                {
                    deducedString = "%" + this.Text.Trim();
                }
                else if( this.NumberType == NumberTypes.Hexadecimal && this.NumberValue >= 0 )
                {
                    if ( this.NumberValue < 0x0100 )
                    {
                        deducedString = "$" + this.NumberValue.ToString( "X02" );
                    }
                    else
                    {
                        deducedString = "$" + this.NumberValue.ToString("X04");
                    }
                }
                else
                {
                    deducedString = this.NumberValue.ToString();
                }
            }
            else
            {
                deducedString = this.Text;
            }

            return deducedString;
        }

        /// <summary>
        /// A missing default, or one of type None, yields a new decimal zero token on each call; a
        /// set default is returned as the same object, not a copy.
        /// </summary>
        public Token GetDefaultValue()
        {
            if( this.DefaultValue == null || this.DefaultValue.Type == TokenTypes.None )
            {
                return new Token(TokenTypes.Number) { Text = "0", NumberType = NumberTypes.Decimal, NumberValue = 0 };
            }
            else
            {
                return this.DefaultValue;
            }
        }
    }
}
