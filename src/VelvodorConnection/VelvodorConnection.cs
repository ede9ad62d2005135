/*
 * Defines three packet structs for the Velvodor connection and converts them to and from
 * fixed-offset byte arrays. BelveZoRequestPacket is a 6-byte image of three 16-bit fields.
 * BelveZoResponsePacket is a 15-byte image that ends in a 32-bit Content and a single Queued byte.
 * BelveZoDriverInfo wraps a VirtualDriverClientToHost header with two more 16-bit fields. Each
 * FromByteArray creates a zeroed value and fills it through InitByByteArray, which reads the same
 * offsets that ToByteArray writes, in machine byte order via BitConverter.
 */
using System;
using System.Text;
using Citrix.Cps.Wfapi.IcaDataTypes;

namespace Citrix.Cps.Wfapi.VelvodorConnection
{
    /// <summary>
    /// OCP -> Belvezo Connection Package
    /// </summary>
    public struct BelveZoRequestPacket
    {
        /// <summary>
        /// The fields sit at wire offsets 0, 2 and 4 in declaration order. Nothing here checks
        /// Signature or PacketLength against the data.
        /// </summary>
        public UInt16 Signature;
        public UInt16 PacketLength;
        public UInt16 Content;

        public static BelveZoRequestPacket FromByteArray(Byte[] data, Int32 offset = 0)
        {
            var result = new BelveZoRequestPacket();
            result.InitByByteArray(data, offset);
            return result;
        }

        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[6];
            Byte[] temp = BitConverter.GetBytes(Signature);
            data[0] = temp[0];
            data[1] = temp[1];
            temp = BitConverter.GetBytes(PacketLength);
            data[2] = temp[0];
            data[3] = temp[1];
            temp = BitConverter.GetBytes(Content);
            data[4] = temp[0];
            data[5] = temp[1];

            return data;
        }

        /// <summary>
        /// Needs six bytes from startIndex; BitConverter throws if fewer remain.
        /// </summary>
        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            Signature = BitConverter.ToUInt16(data, startIndex);
            PacketLength = BitConverter.ToUInt16(data, startIndex + 2);
            Content = BitConverter.ToUInt16(data, startIndex + 4);
        }
    }

    /// <summary>
    /// OCP -> Belvezo Connection Package
    /// </summary>
    public struct BelveZoResponsePacket
    {
        /// <summary>
        /// This is the sum of the field sizes: five 16-bit fields (10 bytes), one 32-bit field (4)
        /// and one byte (1). ToByteArray sizes its array from it, but InitByByteArray reads fixed
        /// offsets without consulting it.
        /// </summary>
        public const Int32 PACKET_SIZE = 15; // bytes
        public UInt16 Signature;
        public UInt16 PacketLength;
        public UInt16 DeviceID;
        public UInt16 UsbVendor;
        public UInt16 UsbProduct;
        public UInt32 Content;
        public Byte Queued;

        public static BelveZoResponsePacket FromByteArray(Byte[] data, Int32 offset = 0)
        {
            var result = new BelveZoResponsePacket();
            result.InitByByteArray(data, offset);
            return result;
        }

        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[PACKET_SIZE];
            Byte[] temp = BitConverter.GetBytes(Signature);
            data[0] = temp[0];
            data[1] = temp[1];
            temp = BitConverter.GetBytes(PacketLength);
            data[2] = temp[0];
            data[3] = temp[1];
            temp = BitConverter.GetBytes(DeviceID);
            data[4] = temp[0];
            data[5] = temp[1];
            temp = BitConverter.GetBytes(UsbVendor);
            data[6] = temp[0];
            data[7] = temp[1];
            temp = BitConverter.GetBytes(UsbProduct);
            data[8] = temp[0];
            data[9] = temp[1];
            // Content takes four bytes, bytes 10–13, unlike the 16-bit fields before it.
            temp = BitConverter.GetBytes(Content);
            data[10] = temp[0];
            data[11] = temp[1];
            data[12] = temp[2];
            data[13] = temp[3];
            data[14] = Queued;

            return data;
        }

        /// <summary>
        /// The input needs 15 bytes from startIndex, because Queued is read from offset 14.
        /// </summary>
        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            Signature = BitConverter.ToUInt16(data, startIndex);
            PacketLength = BitConverter.ToUInt16(data, startIndex + 2);
            DeviceID = BitConverter.ToUInt16(data, startIndex + 4);
            UsbVendor = BitConverter.ToUInt16(data, startIndex + 6);
            UsbProduct = BitConverter.ToUInt16(data, startIndex + 8);
            Content = BitConverter.ToUInt32(data, startIndex + 10);
            Queued = data[startIndex + 14];
        }
    }

    /// <summary>
    /// Wire image is 52 bytes: the 48-byte header, then MaximumDataSize at 48 and
    /// VelvodorClientVersion at 50.
    /// </summary>
    public struct BelveZoDriverInfo
    {
        public VirtualDriverClientToHost Header;
        public UInt16 MaximumDataSize;
        public UInt16 VelvodorClientVersion;

        public static BelveZoDriverInfo FromByteArray(Byte[] data, Int32 offset = 0)
        {
            var result = new BelveZoDriverInfo();
            result.InitByByteArray(data, offset);
            return result;
        }

        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[48 + 2 + 2];
            Byte[] temp = Header.ToByteArray();
            for (Int32 i = 0; i < 48; i++)
                data[i] = temp[i];
            temp = BitConverter.GetBytes(MaximumDataSize);
            data[48] = temp[0];
            data[49] = temp[1];
            temp = BitConverter.GetBytes(VelvodorClientVersion);
            data[50] = temp[0];
            data[51] = temp[1];

            return data;
        }

        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            // The header load consumes bytes 0–47 relative to startIndex, which is why the two
            // trailing fields start at 48.
            Header.InitByByteArray(data, startIndex);
            MaximumDataSize = BitConverter.ToUInt16(data, startIndex + 48);
            VelvodorClientVersion = BitConverter.ToUInt16(data, startIndex + 50);
        }
    }

}
