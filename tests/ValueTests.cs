/*
 * These tests check value handling: Validate's range and format rules, reading floats with a dot
 * in any culture, round trips through data bytes, and how parameter names hash. They also cover
 * how enum values are shown and listed, and how a segment click on IndicatorViewModel changes its
 * bracketed value string.
 */
using System;
using System.Linq;
using Xunit;

namespace SMI2.Tests
{
    public class ValueTests
    {
        [Theory]
        [InlineData("0", false)]
        [InlineData("1", true)]
        [InlineData("256", false)]
        public void ValidateKeepsAValueInsideItsRange(string value, bool valid)
        {
            // The range is 1 to 255. "0" and "256" fall outside it and throw OverflowException,
            // while "1" passes, so the lower bound is inclusive.
            Action validate = () => typeof(ushort).Validate(value, (ushort)1, (ushort)255);
            if (valid)
                validate();
            else
                Assert.Throws<OverflowException>(validate);
        }

        [Fact]
        public void ValidateReadsAFractionWithADotInAnyCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (var name in new[] { "en-US", "ru-RU" })
                {
                    // ru-RU uses a comma as its decimal separator, so passing there shows the dot
                    // is accepted whatever the culture.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
                    typeof(float).Validate("1.5", 1f, 2f);
                }
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ValidateRefusesAChar8WithABadCharacter()
        {
            // A '*' and an unclosed bracket are refused. Letters, digits, '.', '-', '_' are
            // accepted, and so is a bracketed byte list.
            Assert.Throws<ArgumentException>(() => typeof(TypeChar8).Validate("AB*", null, null));
            Assert.Throws<ArgumentException>(() => typeof(TypeChar8).Validate("[01 02", null, null));
            typeof(TypeChar8).Validate("AB.C-1_2", null, null);
        }

        [Theory]
        [InlineData(typeof(TypeChar4), "[01 80 7F FF]")]
        [InlineData(typeof(TypeChar8), "ABC 1.2")]
        [InlineData(typeof(TypeChar8), "[01 80 7F FF]")]
        public void ValuesRoundTripThroughTheirData(Type type, string value)
        {
            byte[] data;
            var p = new Parameter("vStr", type) { Value = value };
            Assert.True(p.ConvertToData(out data));
            // Both the plain text form and the bracketed byte form must come back exactly as
            // written.
            Assert.Equal(value, p.ConvertFromData(data));
        }

        [Fact]
        public void RealTimeRoundTripsThroughItsData()
        {
            // Value is formatted in the current culture, and the same culture is used for the
            // comparison below.
            var value = new DateTime(2026, 12, 13, 15, 30, 45).ToString();
            byte[] data;
            var p = new Parameter("time", typeof(TypeRealTime)) { Value = value };
            Assert.True(p.ConvertToData(out data));
            // Seven data bytes, well within the 15 that a frame can carry.
            Assert.Equal(7, data.Length);
            Assert.Equal(value, p.ConvertFromData(data));

            // A two-byte last field (the year, low byte first) and a value that is not a date.
            Assert.Equal(value, new TypeRealTime().ConvertFromData(new byte[] { 0x70, 0, 45, 30, 15, 13, 12, 26, 0 }));
            p.Value = "not a date";
            // A value that is not a date makes ConvertToData return false rather than throw.
            Assert.False(p.ConvertToData(out data));
        }

        [Fact]
        public void NamesHashAsTheModuleReadsThem()
        {
            // Fixes one Hash result to a known value, so a change to the algorithm breaks this
            // test. AddChecksum relies on the same algorithm.
            Assert.Equal(0x8F57, Parameter.Hash(0x80, 1, 0));
            // Letter case and a trailing space do not change the hash, but the dot does.
            Assert.Equal(new Parameter("AB", typeof(byte)).HashCode, new Parameter("ab ", typeof(byte)).HashCode);
            Assert.NotEqual(new Parameter("devR", typeof(byte)).HashCode, new Parameter("dev.R", typeof(byte)).HashCode);
        }

        [Fact]
        public void EnumValuesShowTheirTextAndListOnlyBrowsableMembers()
        {
            Assert.Equal(Properties.Resources.String79, Parameter.ValueToDisplay("1", typeof(Enums.ParityPort)));
            // The stored value is the enum's code, so code "2" shows as "9600".
            Assert.Equal("9600", Parameter.ValueToDisplay("2", typeof(Enums.BaudRate)));
            Assert.Equal("5", Parameter.ValueToDisplay("5", typeof(Enums.LogicWorker)));
            // Values of non-enum types are shown unchanged.
            Assert.Equal("12", Parameter.ValueToDisplay("12", typeof(ushort)));

            // GetListValues skips members not marked browsable, which leaves two stop-bit choices
            // and nine rates.
            Assert.Equal(new[] { "1", "2" }, Parameter.GetListValues(new Parameter("Sbit", typeof(Enums.StopBits))).Select(item => item.DisplayValue));
            Assert.Equal(9, Parameter.GetListValues(new Parameter("bps", typeof(Enums.BaudRate))).Count());
        }

        [Fact]
        public void ASegmentClickTogglesItsBitInTheValue()
        {
            var vm = new IndicatorViewModel { ValueString = "[01 00 00 00]" };
            int changed = 0;
            vm.ValueChanged += (s, e) => changed++;
            var notified = new System.Collections.Generic.List<string>();
            vm.PropertyChanged += (s, e) => notified.Add(e.PropertyName);

            // Segment 9 is byte 9/8 = 1, bit 9%8 = 1, so the second byte becomes 02. Segment 0
            // clears bit 0 of the first byte, turning 01 into 00.
            vm.CommandClickSegment.Execute(9);
            Assert.Equal("[01 02 00 00]", vm.ValueString);
            vm.CommandClickSegment.Execute(0);
            Assert.Equal("[00 02 00 00]", vm.ValueString);
            // Each click raises ValueChanged once.
            Assert.Equal(2, changed);
            Assert.Contains("ValueString", notified);
        }
    }
}
