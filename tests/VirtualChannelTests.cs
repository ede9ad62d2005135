/*
 * Exercises VirtualChannel against channel folders laid out under the working folder, where a
 * channel's files hold its traffic. The file named client holds the client data, out collects what
 * the channel writes, and in holds the bytes the client sent. Each test uses its own session id
 * and channel name, so their folders stay apart.
 */
using System;
using System.Diagnostics;
using System.IO;
using Citrix.Cps.Wfapi;
using Xunit;

namespace VirtualChannelTests
{
    /// <summary>
    /// Runs VirtualChannel through the stand-in of wfapi.dll (stubs/wfapi), whose channel folders
    /// lie under the working folder as &lt;session id&gt;/&lt;channel name&gt;/.
    /// </summary>
    public class VirtualChannelTests
    {
        /// <summary>
        /// Deletes any folder left by an earlier run, so each test starts from an empty channel
        /// folder.
        /// </summary>
        private static string LayOut(int sessionId, string name)
        {
            string path = Path.Combine(sessionId.ToString(), name);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void OpenTrimsTheNameAndQueriesTheClientData()
        {
            string path = LayOut(101, "CH1");
            File.WriteAllBytes(Path.Combine(path, "client"), new byte[] { 1, 2, 3 });

            // The padded name checks that the constructor trims whitespace and that Name reports
            // the trimmed form.
            using (var channel = new VirtualChannel(101, "  CH1 "))
            {
                Assert.Equal(101, channel.SessionId);
                Assert.Equal("CH1", channel.Name);
                Assert.Equal(new byte[] { 1, 2, 3 }, channel.QueryClientData());
            }
        }

        [Fact]
        public void WriteAppendsToTheClientAndPurgeOutputEmptiesIt()
        {
            string path = LayOut(102, "CH2");
            using (var channel = new VirtualChannel(102, "CH2"))
            {
                // WriteData returns the number of bytes written, and a second write appends rather
                // than overwrites.
                Assert.Equal(2, channel.WriteData(new byte[] { 1, 2 }));
                Assert.Equal(1, channel.WriteData(new byte[] { 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(path, "out")));

                // false selects the output side, which empties the out file.
                channel.PurgeBuffer(false);
                Assert.Empty(File.ReadAllBytes(Path.Combine(path, "out")));
            }
        }

        [Fact]
        public void ReadReturnsWhatTheClientSentAndPurgeInputDropsTheRest()
        {
            string input = Path.Combine(LayOut(103, "CH3"), "in");
            File.WriteAllBytes(input, new byte[] { 1, 2, 3, 4, 5 });
            using (var channel = new VirtualChannel(103, "CH3"))
            {
                byte[] buffer = new byte[3];
                // A read fills at most the buffer's length, leaving bytes 4 and 5 unread.
                Assert.Equal(3, channel.ReadData(1000, ref buffer));
                Assert.Equal(new byte[] { 1, 2, 3 }, buffer);

                // true drops the two unread bytes, so the next read returns only the byte appended
                // afterwards and reports 1 though the buffer holds 3.
                channel.PurgeBuffer(true);
                File.AppendAllText(input, "\u0006");
                Assert.Equal(1, channel.ReadData(1000, ref buffer));
                Assert.Equal(6, buffer[0]);
            }
        }

        [Fact]
        public void DisposeTwiceClosesOnce()
        {
            LayOut(104, "CH4");
            var channel = new VirtualChannel(104, "CH4");
            // A second Dispose must not throw.
            channel.Dispose();
            channel.Dispose();
        }

        [Fact]
        public void OpenFailsOnANullNameOrAMissingChannel()
        {
            Assert.Throws<ArgumentNullException>(() => new VirtualChannel(105, null));
            var error = Assert.Throws<IOException>(() => new VirtualChannel(105, "NONE"));
            // A missing channel folder surfaces as an IOException whose message carries error code
            // 2.
            Assert.Contains("error code 2", error.Message);
        }

        [Fact]
        public void ReadWithNothingUnreadAndQueryWithNoClientDataFail()
        {
            LayOut(106, "CH6");
            using (var channel = new VirtualChannel(106, "CH6"))
            {
                byte[] buffer = new byte[4];
                var watch = Stopwatch.StartNew();
                Assert.Throws<IOException>(() => channel.ReadData(100, ref buffer));
                // With nothing unread, ReadData waits out its whole timeout before throwing, so at
                // least the 100 ms passed must elapse.
                Assert.True(watch.ElapsedMilliseconds >= 100);
                // No client file exists for this channel, so querying its client data fails too.
                Assert.Throws<IOException>(() => channel.QueryClientData());
            }
        }

        [Fact]
        public void ReadAndWriteRefuseANullBuffer()
        {
            LayOut(107, "CH7");
            using (var channel = new VirtualChannel(107, "CH7"))
            {
                byte[] buffer = null;
                Assert.Throws<ArgumentNullException>(() => channel.ReadData(0, ref buffer));
                Assert.Throws<ArgumentNullException>(() => channel.WriteData(null));
            }
        }
    }
}
