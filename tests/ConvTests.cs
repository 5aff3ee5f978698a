/*
 * Pins down the parsing and formatting rules of Conv. Dates are accepted as year-first, day-first
 * with dashes or dots, and with a time. Numbers accept a dot or a comma as the decimal separator.
 * Failed conversions yield the supplied default or the type's MinValue. Booleans accept "True" or
 * a positive number. Polish plural forms are chosen from the count, and empty text maps to a
 * non-breaking space entity.
 */
using System;
using Xunit;

namespace MistralAktualizator.Tests
{
    public class ConvTests
    {
        [Fact]
        public void ToDateTime_FormatIAlternatywy()
        {
            var brak = new DateTime(2000, 1, 1);
            Assert.Equal(new DateTime(2020, 12, 31), Conv.ToDateTime("2020-12-31", false, brak));
            Assert.Equal(new DateTime(2020, 12, 31), Conv.ToDateTime("31-12-2020", false, brak));
            Assert.Equal(new DateTime(2020, 12, 31), Conv.ToDateTime("31.12.2020", false, brak));
            Assert.Equal(new DateTime(2020, 12, 31, 10, 20, 30), Conv.ToDateTime("2020-12-31 10:20:30", false, brak));
            // Slash-separated dates are not among the accepted formats, so the supplied default
            // comes back; null without a default yields DateTime.MinValue.
            Assert.Equal(brak, Conv.ToDateTime("31/12/2020", false, brak));
            Assert.Equal(DateTime.MinValue, Conv.ToDateTime(null));
        }

        [Fact]
        public void Liczby_KropkaIPrzecinek()
        {
            Assert.Equal(3.25, Conv.ToDouble("3.25"));
            Assert.Equal(3.25, Conv.ToDouble("3,25"));
            // Without a default, unparsable text gives the type's MinValue as a sentinel.
            Assert.Equal(double.MinValue, Conv.ToDouble("abc"));
            Assert.Equal(1.5f, Conv.ToFloat("1,5"));
            Assert.Equal(2.75m, Conv.ToDecimal("2.75"));
            Assert.Equal(decimal.MinValue, Conv.ToDecimal(null));
            Assert.Equal(7, Conv.ToInt32(" 7"));
            // A leading space is tolerated, but fractional text is rejected rather than truncated,
            // returning the supplied -1.
            Assert.Equal(-1, Conv.ToInt32("7.5", false, -1));
        }

        [Fact]
        public void ToBoolean_TekstLiczbaDodatnia()
        {
            Assert.True(Conv.ToBoolean("True"));
            // Any number above zero counts as true, while zero and negatives are false.
            Assert.True(Conv.ToBoolean("5"));
            Assert.False(Conv.ToBoolean("0"));
            Assert.False(Conv.ToBoolean("-1"));
            Assert.False(Conv.ToBoolean("abc"));
            Assert.False(Conv.ToBoolean(null));
        }

        /// <summary>
        /// Only 1 takes the first form. 22 and 102 end in 2 and take pliki, while 12 and 112 end in
        /// 12 and take plików, so the last two digits decide, not just the last one.
        /// </summary>
        [Theory]
        [InlineData(1, "plik")]
        [InlineData(2, "pliki")]
        [InlineData(4, "pliki")]
        [InlineData(22, "pliki")]
        [InlineData(102, "pliki")]
        [InlineData(0, "plików")]
        [InlineData(5, "plików")]
        [InlineData(12, "plików")]
        [InlineData(112, "plików")]
        public void FormatSuffix_OdmianaPolska(int ile, string oczekiwane)
        {
            Assert.Equal(oczekiwane, Conv.FormatSuffix("plik", "pliki", "plików", ile));
        }

        [Fact]
        public void NullToNbsp_PustyTekst()
        {
            // Null and empty text are treated alike.
            Assert.Equal("&nbsp;", Conv.NullToNbsp(null));
            Assert.Equal("&nbsp;", Conv.NullToNbsp(""));
            Assert.Equal("x", Conv.NullToNbsp("x"));
        }
    }
}
