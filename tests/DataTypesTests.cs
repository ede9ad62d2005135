/*
 * Checks the byte layouts of the request, response, driver-info and virtual-driver header types by
 * parsing arrays of distinct bytes, checking fields and comparing the reserialized bytes with the
 * input. It also checks which header bytes take part in equality. Multi-byte fields read
 * little-endian, so bytes 01 02 give 0x0201.
 */
using System;
using System.Linq;
using Citrix.Cps.Wfapi.IcaDataTypes;
using Citrix.Cps.Wfapi.VelvodorConnection;
using Xunit;

namespace VirtualChannelTests
{
    public class DataTypesTests
    {
        private static Byte[] Distinct(Int32 length)
        {
            // Yields bytes 1 to length, so each offset holds a distinct value and a misplaced
            // field changes the result.
            return Enumerable.Range(1, length).Select(i => (Byte)i).ToArray();
        }

        [Fact]
        public void RequestPacketRoundTripsItsSixBytes()
        {
            // The offset of 1 skips the leading 9, so parsing starts at 0x01.
            var packet = BelveZoRequestPacket.FromByteArray(new Byte[] { 9, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 }, 1);

            Assert.Equal(0x0201, packet.Signature);
            Assert.Equal(0x0403, packet.PacketLength);
            Assert.Equal(0x0605, packet.Content);
            Assert.Equal(new Byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 }, packet.ToByteArray());
        }

        [Fact]
        public void ResponsePacketRoundTripsItsFifteenBytes()
        {
            Byte[] data = Distinct(BelveZoResponsePacket.PACKET_SIZE);
            var packet = BelveZoResponsePacket.FromByteArray(data);

            Assert.Equal(0x0201, packet.Signature);
            Assert.Equal(0x0A09, packet.UsbProduct);
            Assert.Equal(0x0E0D0C0Bu, packet.Content);
            // Queued is the single byte at index 14, right after the four-byte Content at indices
            // 10 to 13.
            Assert.Equal(15, packet.Queued);
            Assert.Equal(data, packet.ToByteArray());
        }

        [Fact]
        public void DriverInfoRoundTripsItsFiftyTwoBytes()
        {
            Byte[] data = Distinct(52);
            var info = BelveZoDriverInfo.FromByteArray(data);

            // MaximumDataSize sits at indices 48 and 49 and VelvodorClientVersion at 50 and 51,
            // the last four of the 52 bytes.
            Assert.Equal(0x3231, info.MaximumDataSize);
            Assert.Equal(0x3433, info.VelvodorClientVersion);
            Assert.Equal(data, info.ToByteArray());
        }

        [Fact]
        public void VirtualDriverHeaderRoundTripsEveryByte()
        {
            Byte[] data = Distinct(50);

            // The offset of 2 skips two bytes, and the 48 bytes that remain must come back
            // unchanged.
            Assert.Equal(data.Skip(2).ToArray(), VirtualDriverClientToHost.FromByteArray(data, 2).ToByteArray());
        }

        [Theory]
        [InlineData(10, false)] // module name
        [InlineData(20, false)] // host module name
        [InlineData(37, false)] // channel mask
        [InlineData(41, false)] // flow type
        [InlineData(45, false)] // flow union
        [InlineData(42, true)]  // flow padding
        public void VirtualDriverHeadersCompareByTheirFields(Int32 changedByte, Boolean equal)
        {
            // One byte is bumped per case; a byte inside a field must make the headers unequal,
            // while byte 42, after the flow type, must not affect equality.
            Byte[] data = Distinct(48);
            var left = VirtualDriverClientToHost.FromByteArray(data);
            data[changedByte]++;
            var right = VirtualDriverClientToHost.FromByteArray(data);

            Assert.Equal(equal, left == right);
            Assert.Equal(!equal, left != right);
            Assert.Equal(equal, left.Equals(right));
        }

        [Fact]
        public void FlowUnionComparesByItsFourBytesAndIgnoresShortArrays()
        {
            var left = new VirtualDriverFlowUnion();
            var right = new VirtualDriverFlowUnion();
            left.InitByByteArray(new Byte[] { 1, 2, 3, 4 }, 0);
            right.InitByByteArray(new Byte[] { 0, 1, 2, 3, 4 }, 1);

            Assert.True(left == right);
            Assert.True(left.Equals(right));
            Assert.Equal(left.GetHashCode(), right.GetHashCode());

            right.InitByByteArray(new Byte[] { 1, 2, 3, 5 }, 0);
            Assert.True(left != right);

            // From offset 1 only three bytes remain, and null gives none, so both calls must leave
            // 1 2 3 4 in place.
            left.InitByByteArray(new Byte[] { 9, 9, 9, 9 }, 1);
            left.InitByByteArray(null, 0);
            Assert.Equal(new Byte[] { 1, 2, 3, 4 }, left.ToByteArray());
        }
    }
}
