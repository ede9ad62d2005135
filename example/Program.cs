/*
 * Opens a virtual channel named on the command line, prints the driver info the client reports,
 * sends one request packet built from the arguments and prints the response packet read back.
 * Every argument is parsed with Int32.Parse or UInt16.Parse, so a missing or non-numeric argument
 * throws, some of them after the channel is already open.
 */
using System;
using Citrix.Cps.Wfapi;
using Citrix.Cps.Wfapi.VelvodorConnection;

namespace Example
{
    /// <summary>
    /// Usage: Example &lt;session id&gt; &lt;channel name&gt; &lt;signature&gt; &lt;content&gt;
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var channel = new VirtualChannel(Int32.Parse(args[0]), args[1]))
            {
                Console.WriteLine("SessionId: {0}, Name: {1}", channel.SessionId, channel.Name);

                BelveZoDriverInfo info = BelveZoDriverInfo.FromByteArray(channel.QueryClientData());
                Console.WriteLine("MaximumDataSize: {0}, VelvodorClientVersion: {1}", info.MaximumDataSize, info.VelvodorClientVersion);

                var request = new BelveZoRequestPacket();
                request.Signature = UInt16.Parse(args[2]);
                // Six is the number of bytes ToByteArray yields for a request: Signature,
                // PacketLength and Content, two bytes each.
                request.PacketLength = 6;
                request.Content = UInt16.Parse(args[3]);
                channel.WriteData(request.ToByteArray());

                Byte[] buffer = new Byte[BelveZoResponsePacket.PACKET_SIZE];
                // Waits up to 5000 ms for the reply, read into a buffer of exactly PACKET_SIZE
                // bytes.
                channel.ReadData(5000, ref buffer);
                BelveZoResponsePacket response = BelveZoResponsePacket.FromByteArray(buffer);
                Console.WriteLine("Signature: {0}, PacketLength: {1}, DeviceID: {2}, UsbVendor: {3}, UsbProduct: {4}, Content: {5}, Queued: {6}",
                    response.Signature, response.PacketLength, response.DeviceID, response.UsbVendor, response.UsbProduct, response.Content, response.Queued);

                // true selects the input side and drops any reply bytes left unread.
                channel.PurgeBuffer(true);
            }
        }
    }
}
