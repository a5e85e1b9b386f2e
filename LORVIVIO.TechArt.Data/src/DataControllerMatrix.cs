/*
 * Controls a 4x4 float Matrix. It is hashed through HashStream.GetBytes, counted as 64 bytes, and
 * written as a Matrix element whose text holds four indented rows of four numbers. Reading parses
 * that text back. Any layout or number it cannot take gives DefaultValue, which is a new Matrix.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Math;
using System.Collections.Generic;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Data
{
    public class DataControllerMatrix : DataControllerPrimitive<Matrix>
    {
        public DataControllerMatrix() : base(new Matrix()) { }
        public override void Hash(Matrix value, HashStream hashStream) => hashStream.Digest(HashStream.GetBytes(value));

        public override byte GetPrimitiveByteSize() => 64;

        internal override Matrix MetaDeserializeString(string unparsedValue)
        {
            // The outer Trim drops the surrounding line breaks and indentation, so exactly four
            // lines must remain. Carriage returns and leading spaces left on each line go in the
            // per-line Trim.
            var lines = unparsedValue.Trim().Split("\n", StringSplitOptions.None);
            if (lines.Length != 4)
                return DefaultValue;
            var floats = new List<float>();
            foreach(var line in lines)
            {
                // Rows are split on single spaces, so each row must hold exactly four numbers with
                // one space between each pair.
                var floatString = line.Trim().Split(' ');
                if (floatString.Length != 4)
                    return DefaultValue;
                foreach(var floatStringElement in floatString)
                {
                    // Parses with the invariant culture, to agree with the writer's ToParseableString
                    // on the decimal point.
                    if(!float.TryParse(floatStringElement, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var f))
                        return DefaultValue;
                    floats.Add(f);
                }
            }
            if (floats.Count != 16)
                return DefaultValue;
            return new Matrix(floats.ToArray());
        }

        public override XElement MetaSerialize(Matrix matrix, bool serializeDefaultValues, uint indentation)
        {
            // With indentation 1, each row starts on a new line with four spaces and the closing
            // tag starts on a new line with two spaces.
            string lineEnds = "\r\n";
            for (var i = 1; i <= indentation; ++i)
            {
                lineEnds += "  ";
            }
            var spacing = lineEnds + "  ";
            return XElement.Parse($"<Matrix content=\"matrix44\">"
                + $"{spacing}{matrix.M11.ToParseableString()} {matrix.M12.ToParseableString()} {matrix.M13.ToParseableString()} {matrix.M14.ToParseableString()}"
                + $"{spacing}{matrix.M21.ToParseableString()} {matrix.M22.ToParseableString()} {matrix.M23.ToParseableString()} {matrix.M24.ToParseableString()}"
                + $"{spacing}{matrix.M31.ToParseableString()} {matrix.M32.ToParseableString()} {matrix.M33.ToParseableString()} {matrix.M34.ToParseableString()}"
                + $"{spacing}{matrix.M41.ToParseableString()} {matrix.M42.ToParseableString()} {matrix.M43.ToParseableString()} {matrix.M44.ToParseableString()}"
                + $"{lineEnds}</Matrix>");
        }
    }
}
