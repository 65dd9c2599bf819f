/*
 * Checks how TextValue turns text into numbers, booleans and dates in the culture it was given,
 * and how it refuses text that is malformed or out of range. It also covers compound values, built
 * from space-delimited text, nested values or primitives, and equality that matches the same
 * number written in different cultures.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using NUnit.Framework;
using Obtanix.Sid;

namespace Obtanix.Tests.Sid
{
    public class TextValueTests
    {
        /// <summary>
        /// This culture uses a comma as the decimal separator, so "1,5" reads as 1.5 only when the
        /// culture is passed.
        /// </summary>
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        [Test]
        public void ConvertsTextInItsCulture()
        {
            Assert.AreEqual(1.5, new TextValue("1,5", German).AsDouble());
            // "7.0" converts to an integer because its fraction is zero; "7.5" is refused below.
            Assert.AreEqual(7, new TextValue("7.0").AsInt());
            Assert.AreEqual(-3L, new TextValue("-3").AsLong());
            Assert.IsTrue(new TextValue("true").AsBoolean());
            Assert.IsFalse(new TextValue("0").AsBoolean());
            Assert.AreEqual(new DateTime(2024, 5, 6, 7, 8, 9), new TextValue("2024-05-06T07:08:09").AsDateTime());
            Assert.IsTrue(new TextValue("1e3").IsNumeric);
            // An exponent counts as numeric, but a group separator does not.
            Assert.IsFalse(new TextValue("1,000").IsNumeric);
        }

        [Test]
        public void RejectsBadInput()
        {
            Assert.Throws<FormatException>(() => new TextValue("abc").AsDouble());
            Assert.Throws<FormatException>(() => new TextValue("7.5").AsInt());
            Assert.Throws<FormatException>(() => new TextValue("maybe").AsBoolean());
            // Text out of the target type's range throws OverflowException, not FormatException:
            // 300 is above a byte's 255, and -1 is below an unsigned int's 0.
            Assert.Throws<OverflowException>(() => new TextValue("300").AsByte());
            Assert.Throws<OverflowException>(() => new TextValue("-1").AsUInt());
        }

        [Test]
        public void CompoundValues()
        {
            // Leading, trailing and repeated spaces are dropped, leaving three elements that are
            // joined again with single spaces.
            TextValue value = TextValue.FromSpaceDelimited(" 1 2.5  3 ");
            Assert.AreEqual(3, value.ElementCount);
            Assert.AreEqual(2.5, value[1].AsDouble());
            Assert.AreEqual("1 2.5 3", value.ToString());
            Assert.AreEqual(new[] { "2.5" }, value.GetMatches(new Regex(@"\.")));

            TextValue nested = new TextValue(new[] { new TextValue(new[] { "4", "5" }, German), new TextValue("6", German) });
            Assert.AreEqual(German, nested.CultureInfo);
            Assert.AreEqual(new[] { "4", "5" }, nested.GetMatches(new Regex("[45]")));
            // The single-string constructor keeps "1 2" as one element; only FromSpaceDelimited
            // splits text.
            Assert.AreEqual(1, new TextValue("1 2").ElementCount);
            TextValue primitives = TextValue.From(new IConvertible[] { 1.5, 2 }, primitive => primitive.ToString(German), German);
            Assert.AreEqual("1,5 2", primitives.ToString());
            Assert.AreEqual(1.5, primitives[0].AsDouble());
        }

        [Test]
        public void EqualityComparesNumbersAcrossCultures()
        {
            Assert.AreEqual(new TextValue("1.5"), new TextValue("1,5", German));
            Assert.AreEqual(new TextValue("1.5").GetHashCode(), new TextValue("1,5", German).GetHashCode());
            // The same number written differently counts as unequal, and letters compare
            // case-sensitively.
            Assert.AreNotEqual(new TextValue("1"), new TextValue("1.0"));
            Assert.AreNotEqual(new TextValue("a"), new TextValue("A"));
            Assert.AreEqual(TextValue.FromSpaceDelimited("1 2"), new TextValue(new[] { new TextValue("1"), new TextValue("2") }));
            // A one-element compound is not equal to a simple value with the same text.
            Assert.AreNotEqual(TextValue.FromSpaceDelimited("1"), new TextValue("1"));
        }
    }
}
