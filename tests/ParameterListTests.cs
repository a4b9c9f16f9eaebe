/*
 * These tests check parameters.xml, as loaded by Parameters.LoadBinaryData, against the names and
 * types the code looks up. They also check how ParameterViewModel reports a recalculated range,
 * and that handler names, the underscore copies of network settings and every hash agree. The last
 * test saves a list and loads it back, comparing values and both kinds of error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SMI2.Tests
{
    public class ParameterListTests
    {
        private static List<Parameter> Load()
        {
            // The file is read from the test assembly's output directory, so it must be copied
            // there with the build.
            using (var fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "parameters.xml")))
                return Parameters.LoadBinaryData(fs).Cast<Parameter>().ToList();
        }

        [Fact]
        public void ParametersXmlHoldsEveryNameTheCodeLooksUp()
        {
            var list = Load();
            // Every entry must resolve to a type, or conversions and view models could not be
            // built for it.
            Assert.All(list, p => Assert.NotNull(p.TypeParameter));

            var expected = new Dictionary<string, TypeToDestination>
            {
                { "dev", TypeToDestination.Common }, { "ver", TypeToDestination.Common },
                { "bps", TypeToDestination.Network }, { "Len", TypeToDestination.Network },
                { "PrtY", TypeToDestination.Network }, { "Sbit", TypeToDestination.Network },
                { "Addr", TypeToDestination.Network }, { "Aply", TypeToDestination.Other },
                { "dev.R", TypeToDestination.Worker }, { "sla.A", TypeToDestination.Worker },
                { "sla.R", TypeToDestination.Worker }, { "sla.P", TypeToDestination.Worker },
                { "sla.F", TypeToDestination.Worker },
            };
            // These are the six names the Device constructor reads to set up the port.
            foreach (var name in new[] { "_port", "_bps", "_len", "_prty", "_sbit", "_addr" })
                expected[name] = TypeToDestination.PortSetting;
            foreach (var pair in expected)
            {
                // Single fails on a missing or duplicated name, and the case-insensitive match
                // lets "Len" and "_len" be found as listed.
                var p = list.Single(item => string.Equals(item.Name, pair.Key, StringComparison.OrdinalIgnoreCase));
                // DestinationType is treated as flags: the expected bit must be set, and other
                // bits may be set too.
                Assert.True((p.DestinationType & pair.Value) == pair.Value, pair.Key);
            }
            Assert.True(list.Single(p => p.Name == "Aply").IsWriteOnly);

            // One parameter for each enum the code defines for parameters, and one per variable format.
            foreach (var type in new[] { typeof(Enums.AddressLength), typeof(Enums.Protocol), typeof(Enums.PositionDot), typeof(Enums.ModeIndicator), typeof(Enums.LogicWorker),
                typeof(short), typeof(ushort), typeof(float), typeof(TypeChar8), typeof(TypeChar4) })
                Assert.Contains(list, p => p.TypeParameter == type);
        }

        [Fact]
        public void ARangeFlaggedForRecalculationIsAnnouncedWithItsNewBounds()
        {
            // Both bounds are given as text, and the view model exposes them as ushort.
            var p = new Parameter("Addr", typeof(ushort)) { MinValue = "0", MaxValue = "2047" };
            var vm = new ParameterViewModel(p);
            var notified = new List<string>();
            vm.PropertyChanged += (s, e) => notified.Add(e.PropertyName);

            p.MinValue = "1";
            p.MaxValue = "255";
            p.IsRecalculateRange = true;

            // The list must hold exactly these two names in this order. So setting the bounds
            // alone raises nothing, and setting the flag raises MinValue and then MaxValue.
            Assert.Equal(new[] { "MinValue", "MaxValue" }, notified);
            Assert.Equal((ushort)1, vm.MinValue);
            Assert.Equal((ushort)255, vm.MaxValue);
        }

        [Fact]
        public void HandlersPairsAndHashesAgree()
        {
            var list = Load();
            // DeclaredOnly means the handler must be a non-public instance method of
            // ParameterViewModel itself, not one it inherits.
            foreach (var p in list.Where(item => !string.IsNullOrEmpty(item.MethodChangedValue)))
                Assert.NotNull(typeof(ParameterViewModel).GetMethod(p.MethodChangedValue, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Pins the count at exactly four entries that name a handler.
            Assert.Equal(4, list.Count(item => !string.IsNullOrEmpty(item.MethodChangedValue)));

            // The pairs OnAplyWrited copies.
            foreach (var name in new[] { "bps", "Len", "PrtY", "Sbit", "Addr" })
            {
                var source = list.Single(p => p.Name == name);
                // The copy's name is the source's name with "_" in front, matched without case, as
                // in "Sbit" and "_sbit".
                var copy = list.Single(p => string.Equals(p.Name, "_" + name, StringComparison.OrdinalIgnoreCase));
                Assert.Equal(source.TypeParameter, copy.TypeParameter);
            }

            // "n.err" is added because Device treats any answer under that hash as an error, and
            // pairs other answers to requests by hash alone.
            var hashes = list.Select(p => p.HashCode).Concat(new[] { new Parameter("n.err", typeof(byte)).HashCode }).ToList();
            Assert.Equal(hashes.Count, hashes.Distinct().Count());
        }

        [Fact]
        public void ASavedDocumentOpensWithItsValuesAndErrors()
        {
            var list = Load();
            list[0].Value = "SMI2";
            list[2].Error = "Модуль не отвечает";
            list[6].ErrorUser = "Значение вне допустимого диапазона";
            list[6].Value = "300";

            var stream = new MemoryStream();
            Parameters.SaveAsBinaryData(stream, list);
            // The stream is rewound before loading, since saving left its position at the end.
            stream.Position = 0;
            var opened = Parameters.LoadBinaryData(stream).Cast<Parameter>().ToList();

            // Joining the fields keeps order and null-or-empty differences visible in one
            // comparison per entry.
            Assert.Equal(list.Select(p => p.Name + "|" + p.Value + "|" + p.Error + "|" + p.ErrorUser),
                opened.Select(p => p.Name + "|" + p.Value + "|" + p.Error + "|" + p.ErrorUser));
        }
    }
}
