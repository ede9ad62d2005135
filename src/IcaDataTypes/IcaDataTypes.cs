/*
 * Defines fixed-size value types that mirror a binary client-to-host record for a virtual driver,
 * and converts them to and from byte arrays. VirtualDriverClientToHost is the outer 48-byte
 * record. It passes bytes 0–35 to ModuleClientToHost, reads ChannelMask itself at 36, and passes
 * bytes 40–47 to VirtualDriverFlow, which in turn passes its last four bytes to
 * VirtualDriverFlowUnion. Each InitByByteArray reads at fixed offsets from startIndex, and each
 * ToByteArray writes the same offsets into a new array, so the two mirror each other field by
 * field. Multi-byte fields go through BitConverter and so follow the machine's byte order.
 */
using System;
using System.Runtime.InteropServices;

namespace Citrix.Cps.Wfapi.IcaDataTypes
{
    /// <summary>
    /// The members take the implicit values 0 through 9 in declaration order, so inserting or
    /// reordering one changes the number of every member after it.
    /// </summary>
    public enum ModuleType
    {
        UserInterface,
        UserInterfaceExt,
        WinstationDriver,
        VirtualDriver,
        ProtocolDriver,
        TransportDriver,
        NameResolver,
        NameEnumerator,
        Scripting,
        SubDriver
    }

    public unsafe partial struct ModuleClientToHost
    {
        /// <summary>
        /// The fields are declared in wire order. They sit at offsets 0, 2, 3, 4, 5, 6 (13 bytes),
        /// 19 (9 bytes), 28, 30 and 32, for a 36-byte image in all.
        /// </summary>
        private UInt16 ByteCount;
        private Byte ModuleCount;
        private Byte ModuleType;
        private Byte VersionLowest;
        private Byte VersionHighest;
        /// <summary>
        /// The name buffers are raw bytes with no terminator handling, and comparison and copying
        /// always cover their full 13 and 9 bytes.
        /// </summary>
        private fixed Byte ModuleName[13];
        private fixed Byte HostModuleName[9];
        private UInt16 ModuleDate;
        private UInt16 ModuleTime;
        private UInt32 ModuleSize;

        /// <summary>
        /// Compares the two fixed buffers byte by byte first, returning false at the first
        /// difference, then every scalar field. All ten fields take part, so two values are equal
        /// exactly when their 36-byte images match.
        /// </summary>
        public static bool operator ==(ModuleClientToHost left, ModuleClientToHost right)
        {
            for (Int32 i = 0; i < 9; i++)
            {
                if (left.HostModuleName[i] != right.HostModuleName[i])
                {
                    return false;
                }
            }
            for (Int32 i = 0; i < 13; i++)
            {
                if (left.ModuleName[i] != right.ModuleName[i])
                {
                    return false;
                }
            }
            return left.ByteCount == right.ByteCount
                && left.ModuleType == right.ModuleType
                && left.ModuleCount == right.ModuleCount
                && left.ModuleDate == right.ModuleDate
                && left.ModuleSize == right.ModuleSize
                && left.ModuleTime == right.ModuleTime
                && left.VersionHighest == right.VersionHighest
                && left.VersionLowest == right.VersionLowest;
        }

        public static bool operator !=(ModuleClientToHost left, ModuleClientToHost right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Requires 36 bytes from startIndex. A shorter array makes BitConverter or an indexer
        /// throw partway through, leaving the earlier fields already overwritten. Example: with
        /// startIndex 10, ModuleName comes from data[16..28] and ModuleSize from data[42..45].
        /// </summary>
        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            ByteCount = BitConverter.ToUInt16(data, startIndex);
            ModuleCount = data[startIndex + 2];
            ModuleType = data[startIndex + 3];
            VersionLowest = data[startIndex + 4];
            VersionHighest = data[startIndex + 5];
            for (Int32 i = 0; i < 13; i++)
                ModuleName[i] = data[startIndex + 6 + i];
            // HostModuleName starts at 19 because ModuleName occupies bytes 6 through 18.
            for (Int32 i = 0; i < 9; i++)
                HostModuleName[i] = data[startIndex + 19 + i];
            ModuleDate = BitConverter.ToUInt16(data, startIndex + 28);
            ModuleTime = BitConverter.ToUInt16(data, startIndex + 30);
            ModuleSize = BitConverter.ToUInt32(data, startIndex + 32);
        }

        /// <summary>
        /// Writes the same offsets InitByByteArray reads, so InitByByteArray(ToByteArray(), 0)
        /// reproduces every field.
        /// </summary>
        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[36];
            // BitConverter.GetBytes returns machine-order bytes, which are copied one at a time so
            // each field lands at its fixed offset.
            Byte[] temp = BitConverter.GetBytes(ByteCount);
            data[0] = temp[0];
            data[1] = temp[1];
            data[2] = ModuleCount;
            data[3] = ModuleType;
            data[4] = VersionLowest;
            data[5] = VersionHighest;
            for (Int32 i = 0; i < 13; i++)
                data[i + 6] = ModuleName[i];
            for (Int32 i = 0; i < 9; i++)
                data[i + 19] = HostModuleName[i];
            temp = BitConverter.GetBytes(ModuleDate);
            data[28] = temp[0];
            data[29] = temp[1];
            temp = BitConverter.GetBytes(ModuleTime);
            data[30] = temp[0];
            data[31] = temp[1];
            temp = BitConverter.GetBytes(ModuleSize);
            for (Int32 i = 0; i < 4; i++)
                data[i + 32] = temp[i];

            return data;
        }
    }

    /// <summary>
    /// This is one four-byte view inside VirtualDriverFlowUnion. Its private fields get values only
    /// through that union, whose byte load writes the shared four bytes.
    /// </summary>
    [CLSCompliant(false)]
    public struct VirtualDriverFlowAck
    {
        private UInt16 MaximumWindowSize;
        private UInt16 WindowSize;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is VirtualDriverFlowAck))
            {
                return false;
            }
            var other = (VirtualDriverFlowAck)obj;
            return MaximumWindowSize == other.MaximumWindowSize && WindowSize == other.WindowSize;
        }

        public override int GetHashCode()
        {
            // Puts MaximumWindowSize in the upper 16 bits and WindowSize in the lower 16, so
            // distinct pairs give distinct hashes. For example, 0x0010 and 0x0020 give 0x00100020.
            return MaximumWindowSize.GetHashCode() << 16 | WindowSize.GetHashCode();
        }

        public static bool operator ==(VirtualDriverFlowAck left, VirtualDriverFlowAck right)
        {
            return left.MaximumWindowSize == right.MaximumWindowSize && left.WindowSize == right.WindowSize;
        }

        public static bool operator !=(VirtualDriverFlowAck left, VirtualDriverFlowAck right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// This is the single 32-bit view over the four bytes that VirtualDriverFlowUnion shares among
    /// its members.
    /// </summary>
    [CLSCompliant(false)]
    public struct VirtualDriverFlowDelay
    {
        private UInt32 DelayTime;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is VirtualDriverFlowDelay)
            {
                return DelayTime == ((VirtualDriverFlowDelay)obj).DelayTime;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return DelayTime.GetHashCode();
        }

        public static bool operator ==(VirtualDriverFlowDelay left, VirtualDriverFlowDelay right)
        {
            return left.DelayTime == right.DelayTime;
        }

        public static bool operator !=(VirtualDriverFlowDelay left, VirtualDriverFlowDelay right)
        {
            return left.DelayTime != right.DelayTime;
        }
    }

    [CLSCompliant(false)]
    public struct VirtualDriverFlowCdm
    {
        private UInt16 MaximumWindowSize;
        private UInt16 MaximumByteCount;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is VirtualDriverFlowCdm))
            {
                return false;
            }
            var other = (VirtualDriverFlowCdm)obj;
            return MaximumByteCount == other.MaximumByteCount && MaximumWindowSize == other.MaximumWindowSize;
        }

        public override int GetHashCode()
        {
            // Uses the same packing as VirtualDriverFlowAck, with MaximumByteCount in the upper
            // half.
            return MaximumByteCount.GetHashCode() << 16 | MaximumWindowSize.GetHashCode();
        }

        public static bool operator ==(VirtualDriverFlowCdm left, VirtualDriverFlowCdm right)
        {
            return left.MaximumByteCount == right.MaximumByteCount && left.MaximumWindowSize == right.MaximumWindowSize;
        }

        public static bool operator !=(VirtualDriverFlowCdm left, VirtualDriverFlowCdm right)
        {
            // This is operator == negated by De Morgan's law: the values are unequal if either
            // field differs.
            return left.MaximumWindowSize != right.MaximumWindowSize || left.MaximumByteCount != right.MaximumByteCount;
        }
    }

    /// <summary>
    /// Explicit layout puts all four members at offset 0, so they are alternative readings of the
    /// same four bytes. Dummy is the member used to load and store them.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct VirtualDriverFlowUnion
    {
        [FieldOffset(0)]
        private VirtualDriverFlowAck Ack;
        [FieldOffset(0)]
        private VirtualDriverFlowDelay Delay;
        [FieldOffset(0)]
        private VirtualDriverFlowCdm Cdm;
        [FieldOffset(0)]
        private UInt32 Dummy;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is VirtualDriverFlowUnion))
            {
                return false;
            }
            var other = (VirtualDriverFlowUnion)obj;
            // Delay spans all four overlaid bytes, so this compares the union's whole contents
            // whichever view was meant. Two unions whose Ack or Cdm views match field by field
            // therefore compare equal here as well.
            return Delay.Equals(other.Delay);
        }

        public override int GetHashCode()
        {
            return Delay.GetHashCode();
        }

        public static bool operator ==(VirtualDriverFlowUnion left, VirtualDriverFlowUnion right)
        {
            return left.Delay.Equals(right.Delay);
        }

        public static bool operator !=(VirtualDriverFlowUnion left, VirtualDriverFlowUnion right)
        {
            return !left.Delay.Equals(right.Delay);
        }

        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            // Null or too-short input leaves the previous four bytes untouched rather than
            // throwing. For example, a 10-byte array with startIndex 6 loads bytes 6–9, while
            // startIndex 7 loads nothing.
            if (data != null && data.Length >= startIndex + 4)
            {
                Dummy = BitConverter.ToUInt32(data, startIndex);
            }
        }

        public Byte[] ToByteArray()
        {
            // Always returns four bytes in machine order, matching what InitByByteArray reads.
            return BitConverter.GetBytes(Dummy);
        }
    }

    public unsafe partial struct VirtualDriverFlow
    {
        /// <summary>
        /// The wire image is 8 bytes: BandwidthQuota at 0, FlowType at 1, two padding bytes at 2–3
        /// and the union at 4–7.
        /// </summary>
        private Byte BandwidthQuota;
        private Byte FlowType;
        private fixed Byte Padding[2];
        private VirtualDriverFlowUnion Flow;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is VirtualDriverFlow))
            {
                return false;
            }
            var other = (VirtualDriverFlow)obj;
            // Padding is left out of the comparison, so records that differ only in bytes 2–3
            // compare equal.
            return BandwidthQuota == other.BandwidthQuota && FlowType == other.FlowType && Flow.Equals(other.Flow);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(VirtualDriverFlow left, VirtualDriverFlow right)
        {
            return left.BandwidthQuota == right.BandwidthQuota && left.Flow == right.Flow && left.FlowType == right.FlowType;
        }

        public static bool operator !=(VirtualDriverFlow left, VirtualDriverFlow right)
        {
            // This is the negation of operator ==: it is true when the quota or flow type differs,
            // or when the unions differ.
            return !(left.BandwidthQuota == right.BandwidthQuota && left.FlowType == right.FlowType) || left.Flow != right.Flow;
        }

        /// <summary>
        /// A full load needs 8 bytes from startIndex. If the first four bytes are missing, an
        /// indexer throws. If only the last four are short, the union skips its load silently and
        /// Flow keeps its previous contents.
        /// </summary>
        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            BandwidthQuota = data[startIndex];
            FlowType = data[startIndex + 1];
            // The padding bytes are stored so that ToByteArray writes them back unchanged.
            Padding[0] = data[startIndex + 2];
            Padding[1] = data[startIndex + 3];
            Flow.InitByByteArray(data, startIndex + 4);
        }

        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[8];
            data[0] = BandwidthQuota;
            data[1] = FlowType;
            data[2] = Padding[0];
            data[3] = Padding[1];
            Byte[] temp = Flow.ToByteArray();
            for (Int32 i = 0; i < 4; i++)
                data[i + 4] = temp[i];

            return data;
        }
    }

    /// <summary>
    /// This is a 48-byte record: the 36-byte module header, ChannelMask at 36 and the 8-byte flow
    /// block at 40.
    /// </summary>
    public struct VirtualDriverClientToHost
    {
        private ModuleClientToHost Header;
        private UInt32 ChannelMask;
        private VirtualDriverFlow Flow;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is VirtualDriverClientToHost))
            {
                return false;
            }
            var other = (VirtualDriverClientToHost)obj;
            return ChannelMask == other.ChannelMask && Flow == other.Flow && Header == other.Header;
        }

        public override int GetHashCode()
        {
            return ChannelMask.GetHashCode() ^ Flow.GetHashCode() ^ Header.GetHashCode();
        }

        public static bool operator ==(VirtualDriverClientToHost left, VirtualDriverClientToHost right)
        {
            return left.Header == right.Header && left.Flow == right.Flow && left.ChannelMask == right.ChannelMask;
        }

        public static bool operator !=(VirtualDriverClientToHost left, VirtualDriverClientToHost right)
        {
            return left.Header != right.Header || left.Flow != right.Flow || left.ChannelMask != right.ChannelMask;
        }

        /// <summary>
        /// Starts from a zeroed value and fills it from offset. The input needs 48 bytes from
        /// there, with the same throwing and silent-skip cases as the nested loads.
        /// </summary>
        public static VirtualDriverClientToHost FromByteArray(Byte[] data, Int32 offset = 0)
        {
            var result = new VirtualDriverClientToHost();
            result.InitByByteArray(data, offset);
            return result;
        }

        /// <summary>
        /// Offsets 36 and 40 follow from the header's 36-byte size and ChannelMask's four bytes, so
        /// changing either nested layout means moving them.
        /// </summary>
        public void InitByByteArray(Byte[] data, Int32 startIndex)
        {
            Header.InitByByteArray(data, startIndex);
            ChannelMask = BitConverter.ToUInt32(data, startIndex + 36);
            Flow.InitByByteArray(data, startIndex + 40);
        }

        public Byte[] ToByteArray()
        {
            Byte[] data = new Byte[48];
            Byte[] temp = Header.ToByteArray();
            for (Int32 i = 0; i < 36; i++)
                data[i] = temp[i];
            temp = BitConverter.GetBytes(ChannelMask);
            for (Int32 i = 0; i < 4; i++)
                data[i + 36] = temp[i];
            temp = Flow.ToByteArray();
            for (Int32 i = 0; i < 8; i++)
                data[i + 40] = temp[i];

            return data;
        }
    }
}
