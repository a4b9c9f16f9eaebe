/*
 * Each test runs Device against a ModuleStream that decodes frames and answers them in memory, so
 * every call goes through the same frame encoding, checksum and answer checks as on a port. xUnit
 * builds a new instance for each test, so every test gets a fresh device at address 1 and an empty
 * module. Hold preloads the module's value table, and Garbled changes one character of its answer.
 * The tests cover read, write with read-back, silence, the module's error answer, values refused
 * before sending, damaged answers and a port that fails to open.
 */
using System;
using System.IO;
using System.IO.Ports;
using SMI2.Properties;
using Xunit;

namespace SMI2.Tests
{
    public class DeviceTests
    {
        private readonly ModuleStream module = new ModuleStream { Address = 1 };
        private readonly Device device;

        public DeviceTests()
        {
            device = new Device(module) { AddressDevice = 1 };
            // OpenPort returns at once here because port is null and stream is set, so no serial
            // port is opened.
            device.OpenPort();
        }

        /// <summary>
        /// Converts the text with the parameter's own ConvertToData and stores the bytes under its
        /// hash, so a correct ReadParameter must return the same text.
        /// </summary>
        private void Hold(string name, Type type, string value, ModuleStream holder = null)
        {
            byte[] data;
            new Parameter(name, type) { Value = value }.ConvertToData(out data);
            (holder ?? module).Values[new Parameter(name, type).HashCode] = data;
        }

        [Theory]
        [InlineData("dev", typeof(string), "SMI2-01")]
        [InlineData("bps", typeof(Enums.BaudRate), "8")]
        [InlineData("Addr", typeof(ushort), "2047")]
        [InlineData("vPor", typeof(TypeChar4), "[01 80 7F FF]")]
        public void ReadGivesTheValueTheModuleHolds(string name, Type type, string value)
        {
            Hold(name, type, value);
            // Error is preset so the test also shows that a successful read clears it.
            var p = new Parameter(name, type) { Error = "old" };

            Assert.True(device.ReadParameter(p));
            Assert.Equal(value, p.Value);
            Assert.Null(p.Error);
        }

        [Fact]
        public void WriteIsStoredConfirmedAndReadBack()
        {
            var p = new Parameter("sla.P", typeof(ushort)) { Value = "500" };
            int writed = 0;
            p.Writed += (s, e) => writed++;

            // Writed should fire once, and only after the module echoes the frame back with the
            // same hash.
            Assert.True(device.WriteParameter(p));
            Assert.Equal(1, writed);
            Assert.Null(p.Error);

            // A fresh parameter gets the value only from the module's table, where the write
            // stored the data bytes.
            var back = new Parameter("sla.P", typeof(ushort));
            Assert.True(device.ReadParameter(back));
            Assert.Equal("500", back.Value);
        }

        [Fact]
        public void AFrameToAnotherAddressGetsNoAnswer()
        {
            Hold("ver", typeof(string), "1.0");
            // The module stays at address 1 and ignores the frame, so its Read finds no answer and
            // throws TimeoutException, which Exchange maps to String7.
            device.AddressDevice = 2;
            var p = new Parameter("ver", typeof(string));

            Assert.False(device.ReadParameter(p));
            Assert.Equal(Resources.String7, p.Error);
            Assert.Null(p.Value);
        }

        [Fact]
        public void AnUnknownParameterGetsTheModulesErrorAnswer()
        {
            // Nothing is held for this hash, so the module answers under the "n.err" hash with one
            // data byte, and Exchange formats String18 instead.
            var p = new Parameter("sla.R", typeof(ushort));

            Assert.False(device.ReadParameter(p));
            Assert.False(string.IsNullOrEmpty(p.Error));
            Assert.NotEqual(Resources.String7, p.Error);
        }

        [Theory]
        [InlineData(typeof(ushort), "abc")]
        [InlineData(typeof(ushort), "70000")]
        [InlineData(typeof(TypeChar8), "ABCDEFGHI")]
        public void AValueThatDoesNotConvertIsNotSent(Type type, string value)
        {
            var p = new Parameter("sla.P", type) { Value = value };

            Assert.False(device.WriteParameter(p));
            Assert.False(string.IsNullOrEmpty(p.Error));
            // An empty table shows that no frame was sent, whether ConvertToData failed or threw
            // one of the exceptions WriteParameter catches.
            Assert.Empty(module.Values);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(5)]
        public void ADamagedAnswerIsRefused(int position)
        {
            // Position 1 is the first character after '#' (the address), and position 5 is the
            // first character of the hash. Flipping bit 0 either moves the character out of the
            // 'G'..'V' range or changes the byte, and in both cases Decode returns null.
            var garbled = new Garbled(position);
            Hold("ver", typeof(string), "1.0", garbled);
            var p = new Parameter("ver", typeof(string));

            Assert.False(new Device(garbled) { AddressDevice = 1 }.ReadParameter(p));
            Assert.Equal(Resources.String17, p.Error);
        }

        /// <summary>The module with one character of its answers changed.</summary>
        private sealed class Garbled : ModuleStream
        {
            private int position;

            /// <summary>
            /// Counts answer characters from zero, with index 0 being the '#'.
            /// </summary>
            public Garbled(int position) { this.position = position; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // ReadLine asks for one byte at a time, so position counts down once per call.
                // With position 5, the sixth call flips its only byte, and after that position
                // stays negative.
                int n = base.Read(buffer, offset, count);
                if (position >= 0 && position < n)
                    buffer[offset + position] ^= 1;
                position -= n;
                return n;
            }
        }

        [Fact]
        public void APortThatCannotBeOpenedEndsInInvalidOperationException()
        {
            // A null stream keeps OpenPort from returning early. It builds a SerialPort and wraps
            // the failure in InvalidOperationException, with PortName passed to the String16
            // format.
            var closed = new Device((Stream)null) { PortName = "COM99", BaudRate = 2, DataBits = 8, StopBits = StopBits.One };

            var ex = Assert.Throws<InvalidOperationException>(() => closed.OpenPort());
            Assert.Contains("COM99", ex.Message);
        }
    }
}
