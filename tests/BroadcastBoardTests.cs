using System;
using System.Globalization;
using System.Reflection;
using BroadcastModule;
using Xunit;

namespace Tests
{
    public sealed class BoardFixture : IDisposable
    {
        public readonly StandIn Board = new StandIn("BoardStandIn", "0");
        public readonly int Port;

        public BoardFixture()
        {
            Port = int.Parse(Board.Next().Split(' ')[^1]);
        }

        public void Dispose() => Board.Dispose();
    }

    // Each DUCP call waits about a second for the board's answer, so the calls here are few.
    public class BroadcastBoardTests : IClassFixture<BoardFixture>
    {
        private const string Show = "enter 21 speed 1, delay mode 2 time 255, exit 21 speed 1, font 3, colour 255 on 0";
        private readonly StandIn board;
        private readonly int port;

        public BroadcastBoardTests(BoardFixture fixture)
        {
            board = fixture.Board;
            port = fixture.Port;
        }

        // Every board registers itself as the driver's out callback, so each test makes its own.
        private BroadcastBoard Connect()
        {
            var broadcastBoard = new BroadcastBoard("127.0.0.1", port);
            // A board built without a volume first sends a volume frame of 10, so that line is
            // read here and the caller's assertions start at its own frames.
            Assert.Equal("volume 10", board.Next());
            return broadcastBoard;
        }

        [Fact]
        public void ConnectRegistersTheCallbackAndSetsTheVolume()
        {
            // A third constructor argument replaces the default volume of 10.
            new BroadcastBoard("127.0.0.1", port, 25);
            Assert.Equal("volume 25", board.Next());
        }

        [Fact]
        public void TemporaryTextIsShownAtOnceAndAcknowledged()
        {
            var broadcastBoard = Connect();
            broadcastBoard.Play(1, BroadcastBoard.PlayMode.temporary, "P2 空位 12", 5);
            Assert.Equal("window 1 shows \"P2 空位 12\" (" + Show.Replace("time 255", "time 5") + ", 1 times)", board.Next());

            // DispString is not public, so it is found by reflection with its exact parameter
            // list: window, text and an int.
            MethodInfo dispString = typeof(BroadcastBoard).GetMethod("DispString", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(int), typeof(string), typeof(int) });
            Assert.True((bool)dispString.Invoke(broadcastBoard, new object[] { 2, "满", 3 }));
            // StartsWith compares only the window and the text and leaves the effect arguments
            // unchecked.
            Assert.StartsWith("window 2 shows \"满\"", board.Next());
        }

        [Fact]
        public void DownloadStoresTextAndTheClockFieldsAndClampsTheFile()
        {
            var broadcastBoard = Connect();
            // Download stores the text in a window file instead of showing it, and the last
            // argument is the file number.
            broadcastBoard.Play(2, BroadcastBoard.PlayMode.download, "欢迎光临", 0, 3);
            Assert.Equal("window 2 file 3 stores \"欢迎光临\" (" + Show + ")", board.Next());
            broadcastBoard.Play(2, BroadcastBoard.PlayMode.download, "time", 0, 4);
            Assert.Equal("window 2 file 4 stores \"`H:`N:`S\" (" + Show.Replace("mode 2", "mode 8") + ")", board.Next());
            // In the same way, date becomes `M月`D日 with delay mode 9, and the requested file 20 is
            // stored as file 15.
            broadcastBoard.Play(2, BroadcastBoard.PlayMode.download, "date", 0, 20);
            Assert.Equal("window 2 file 15 stores \"`M月`D日\" (" + Show.Replace("mode 2", "mode 9") + ")", board.Next());
        }

        [Fact]
        public void ReadBufferShowsAStoredFile()
        {
            var broadcastBoard = Connect();
            broadcastBoard.Play(0, BroadcastBoard.PlayMode.download, "出口", 0, 1);
            // This reads the line for the download, so the next Next returns the readBuffer
            // frame's line.
            board.Next();
            broadcastBoard.Play(0, BroadcastBoard.PlayMode.readBuffer, null, 0, 1);
            Assert.Equal("window 0 shows file 1: \"出口\"", board.Next());
        }

        [Fact]
        public void DeleteRemovesTheFilesOfItsRangeInTheFourWindowsOnly()
        {
            var broadcastBoard = Connect();
            broadcastBoard.Play(4, BroadcastBoard.PlayMode.delete, null, 0, 0, 0, 2);
            broadcastBoard.Play(3, BroadcastBoard.PlayMode.delete, null, 0, 0, 1, 3);
            // The range arguments 1 and 3 delete files 1 and 2, with one frame per file.
            Assert.Equal("window 3 file 1 deleted", board.Next());
            Assert.Equal("window 3 file 2 deleted", board.Next());
        }

        [Fact]
        public void AudioStopsTheSpeechAndSpeaks()
        {
            Connect().Play(0, BroadcastBoard.PlayMode.audio, "请缴费");
            // Audio sends two frames: one that stops any current speech, then the text to speak
            // with option 1.
            Assert.Equal("speech stopped", board.Next());
            Assert.Equal("speaks \"请缴费\" (option 1)", board.Next());
        }

        [Fact]
        public void VolumeIsClampedAndTheOffsetCountsFromIt()
        {
            var broadcastBoard = Connect();
            // 70 is clamped to 50 before it is sent.
            broadcastBoard.VolumeControl(70);
            Assert.Equal("volume 50", board.Next());
            // With the out parameter the value is an offset: 50 - 15 gives 35, which is both sent
            // and returned.
            broadcastBoard.VolumeControl(-15, out int volume);
            Assert.Equal(35, volume);
            Assert.Equal("volume 35", board.Next());
            // 35 + 20 gives 55, which is clamped to 50 as before.
            broadcastBoard.VolumeControl(20, out volume);
            Assert.Equal(50, volume);
            Assert.Equal("volume 50", board.Next());
        }

        [Fact]
        public void UpdateTimeSendsThisMachinesClock()
        {
            Connect().UpdateTime();
            string[] line = board.Next().Split(' ');
            DateTime sent = DateTime.ParseExact(line[1] + " " + line[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Ten seconds leave room for the call's wait for the board's acknowledgement.
            Assert.InRange((DateTime.Now - sent).TotalSeconds, 0, 10);
            // The weekday sent uses .NET's DayOfWeek numbering, with Sunday as 0.
            Assert.Equal(((int)sent.DayOfWeek).ToString(), line[4]);
        }

        [Fact]
        public void RefreshLaysOutFourWindows()
        {
            Connect().Refresh();
            // Refresh first deletes windows 0 to 3, then creates them again as four 64x16 strips
            // stacked at y 0, 16, 32 and 48.
            for (int i = 0; i < 4; i++)
                Assert.Equal("window " + i + " deleted", board.Next());
            for (int i = 0; i < 4; i++)
                Assert.Equal("window " + i + " created at 0," + 16 * i + " size 64x16 style 0", board.Next());
        }

        [Fact]
        public void RestartResetsTheBoard()
        {
            Connect().Restart();
            Assert.Equal("restart", board.Next());
        }

        [Fact]
        public void IpConfigSendsTheAddressFrameAndThePort()
        {
            // IpConfig sends two frames, the address first and then the port.
            Connect().IpConfig("127.0.0.5", 6000);
            Assert.Equal("address 127.0.0.5", board.Next());
            Assert.Equal("port 6000", board.Next());
        }
    }
}
