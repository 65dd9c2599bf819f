/*
 * Checks ParameterName, where a doubled dot escapes a dot inside one level, and the TypeConverter
 * that maps it to and from text.
 */
using System;
using System.ComponentModel;
using NUnit.Framework;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Tests.Sid
{
    public class ParameterNameTests
    {
        [Test]
        public void EscapedNameHoldsLevels()
        {
            // The doubled dot becomes a single dot inside Valve.A, giving three levels, and
            // DisplayName drops the escaping.
            ParameterName name = new ParameterName("Pump.Valve..A.Max");
            Assert.AreEqual(new[] { "Pump", "Valve.A", "Max" }, name.AsArray);
            Assert.AreEqual("Pump.Valve.A.Max", name.DisplayName);
            Assert.AreEqual("Max", name.LastSubName);

            // Adding the level x.y escapes its dot, and the parent name stays unchanged.
            ParameterName child = new ParameterName(name, "x.y");
            Assert.AreEqual("Pump.Valve..A.Max.x..y", child.EscapedName);
            Assert.AreEqual("Pump.Valve..A.Max", name.EscapedName);

            // page changes while the shared NullParameterName stays empty, as the last assert
            // checks.
            ParameterName page = ParameterName.NullParameterName;
            page.AddSubordinate("Page 1");
            Assert.AreEqual(new ParameterName("Page 1"), page);
            Assert.AreEqual(0, ParameterName.NullParameterName.AsArray.Length);
        }

        [Test]
        public void ConvertsToAndFromText()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ParameterName));
            Assert.AreEqual("a..b.c", converter.ConvertTo(new ParameterName("a..b.c"), typeof(string)));
            Assert.AreEqual(new ParameterName("a..b.c"), converter.ConvertFrom("a..b.c"));
            // Converting null throws NotSupportedException instead of giving an empty name.
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(null));
        }
    }
}
