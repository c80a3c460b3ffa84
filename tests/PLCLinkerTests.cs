using System;
using System.Linq;
using System.Threading;
using PLCS7;
using S7.Net;
using Xunit;

namespace Tests
{
    // Terminal block 20 (three terminals), central block 21, parking space block 22 (four spaces).
    public sealed class PlcFixture : IDisposable
    {
        public StandIn Plc;
        public readonly PLCLinker Linker;

        public PlcFixture()
        {
            Start();
            // The first test expects isConnected to be true straight after this constructor.
            Linker = new PLCLinker(CpuType.S71200, "127.0.0.1", 0, 1, 20, 21, 22, 3, 4);
        }

        public void Start()
        {
            Plc = new StandIn("PlcStandIn");
            Plc.Next();
        }

        public void Dispose() => Plc.Dispose();
    }

    // AbstractPLCLinker.plc is static: every linker here shares the fixture linker's connection.
    public class PLCLinkerTests : IClassFixture<PlcFixture>
    {
        private readonly PlcFixture fixture;
        private readonly PLCLinker linker;

        public PLCLinkerTests(PlcFixture fixture)
        {
            this.fixture = fixture;
            linker = fixture.Linker;
        }

        private TerminalStru Terminal(int n) => (TerminalStru)linker.ReadFromPLC(PLCDataType.terminal, n).Single();

        private ParkingSpaceStru Space(int n) => (ParkingSpaceStru)linker.ReadFromPLC(PLCDataType.parkingSpace, n).Single();

        private MainBlockStru Central() => (MainBlockStru)linker.ReadFromPLC(PLCDataType.central, 0).Single();

        [Fact]
        public void ConnectDisconnectAndReconnect()
        {
            Assert.True(linker.isConnected);
            linker.PLCDisconnect();
            // A disconnected linker reads an empty list rather than throwing.
            Assert.Empty(linker.ReadFromPLC(PLCDataType.central, 0));
            Assert.True(linker.PLCConnect());

            fixture.Plc.Dispose();
            linker.PLCDisconnect();
            Assert.False(linker.PLCConnect());
            Assert.False(linker.WriteToPLC(new MainBlockStru(), PLCDataType.central));
            fixture.Start();
            Assert.True(linker.PLCConnect());
        }

        [Fact]
        public void ReadCentralBlock()
        {
            // Offset 10 of the central block holds ready, a 16-bit value, hence the short.
            Assert.True(linker.WriteAccordingToOffset(PLCDataType.central, 10, (short)1));
            Assert.Equal(1, Central().ready);
            // The central block is one struct, so index 5 still gives a single item.
            Assert.Single(linker.ReadFromPLC(PLCDataType.central, 5));
        }

        [Fact]
        public void ReadOneTerminalOrEvery()
        {
            // A terminal write goes to the slot that its terminalID names.
            Assert.True(linker.WriteToPLC(new TerminalStru { terminalID = 2, cmd = 5 }, PLCDataType.terminal));
            Assert.True(linker.WriteToPLC(new TerminalStru { terminalID = 3, cmd = 6 }, PLCDataType.terminal));
            Assert.Equal(5, Terminal(2).cmd);
            // Index 0 reads all three terminals; terminal 1 is left out of the check because other
            // tests write to it.
            var all = linker.ReadFromPLC(PLCDataType.terminal, 0).Cast<TerminalStru>().ToList();
            Assert.Equal(3, all.Count);
            Assert.Equal(new short[] { 5, 6 }, all.Skip(1).Select(t => t.cmd));
            // Index 4 lies past the three terminals and also gives all three.
            Assert.Equal(3, linker.ReadFromPLC(PLCDataType.terminal, 4).Count);
        }

        [Fact]
        public void ReadOneParkingSpaceOrEvery()
        {
            // Space 2 starts at byte 24 because each space is 24 bytes long, and its receiptNum
            // lies 14 bytes in.
            Assert.True(linker.WriteAccordingToOffset(PLCDataType.parkingSpace, 24 + 14, 4711));
            Assert.Equal(4711, Space(2).receiptNum);
            var all = linker.ReadFromPLC(PLCDataType.parkingSpace, 0).Cast<ParkingSpaceStru>().ToList();
            Assert.Equal(4, all.Count);
            Assert.Equal(4711, all[1].receiptNum);
        }

        [Fact]
        public void CentralWritesTheTerminalsPaymentFieldsAndLeavesMinusOne()
        {
            var terminal = new TerminalStru { terminalID = 1, paymentStatus = 1, licVerification = 2, parkingFee = 300, userType = 4 };
            // Written as central, a TerminalStru sets the payment fields of the terminal that its
            // terminalID names.
            Assert.True(linker.WriteToPLC(terminal, PLCDataType.central));
            terminal.parkingFee = -1;
            terminal.userType = 5;
            // In the second write, -1 in parkingFee leaves the stored 300 alone, while userType is
            // overwritten with 5.
            Assert.True(linker.WriteToPLC(terminal, PLCDataType.central));
            TerminalStru read = Terminal(1);
            Assert.Equal((1, 2, 300, 5), (read.paymentStatus, read.licVerification, read.parkingFee, read.userType));
            // terminalID 4 lies beyond the three terminals, so the write fails.
            Assert.False(linker.WriteToPLC(new TerminalStru { terminalID = 4 }, PLCDataType.central));
        }

        [Fact]
        public void TerminalWritesItsOwnFields()
        {
            var terminal = new TerminalStru
            {
                terminalID = 2, btnStatus = 1, cmd = 3, licenseCodeA = 100001, licenseCodeB = 200002,
                licenseCodeC = 300003, licenseCodeD = 400004, receiptNum = 123456, paymentStatus = 9
            };
            Assert.True(linker.WriteToPLC(terminal, PLCDataType.terminal));
            TerminalStru read = Terminal(2);
            Assert.Equal((1, 3, 100001, 200002, 300003, 400004, 123456),
                (read.btnStatus, read.cmd, read.licenseCodeA, read.licenseCodeB, read.licenseCodeC, read.licenseCodeD, read.receiptNum));
            // paymentStatus is not among the fields a terminal write sets, so it stays 0.
            Assert.Equal(0, read.paymentStatus);

            // A PLC that stops answering takes none of the fields.
            fixture.Plc.Dispose();
            Assert.False(linker.WriteToPLC(terminal, PLCDataType.terminal));
            fixture.Start();
            linker.PLCDisconnect();
            Assert.True(linker.PLCConnect());
        }

        [Fact]
        public void CentralAcknowledgesALicence()
        {
            // Written as central, a MainBlockStru sets licenseReceived but not ready.
            Assert.True(linker.WriteToPLC(new MainBlockStru { licenseReceived = 1, ready = 7 }, PLCDataType.central));
            Assert.Equal(1, Central().licenseReceived);
            Assert.NotEqual(7, Central().ready);
            // A MainBlockStru is refused as terminal data.
            Assert.False(linker.WriteToPLC(new MainBlockStru(), PLCDataType.terminal));
        }

        [Fact]
        public void CentralSetsASpacesStatus()
        {
            // A ParkingSpaceStru written as central sets spaceStatus for the space it names, and
            // floorNo stays 0.
            Assert.True(linker.WriteToPLC(new ParkingSpaceStru { parkingSpace = 3, spaceStatus = 2, floorNo = 9 }, PLCDataType.central));
            Assert.Equal((2, 0), (Space(3).spaceStatus, Space(3).floorNo));
        }

        [Fact]
        public void WriteOneValueAtAnOffset()
        {
            // Terminal 3 starts at 42 * 2 = 84; receiptNum lies 24 bytes in and the 16-bit
            // parkingFee 32 bytes in, which is why the second value is cast to short.
            Assert.True(linker.WriteAccordingToOffset(PLCDataType.terminal, 42 * 2 + 24, 987654));
            Assert.True(linker.WriteAccordingToOffset(PLCDataType.terminal, 42 * 2 + 32, (short)-250));
            Assert.Equal((987654, -250), (Terminal(3).receiptNum, Terminal(3).parkingFee));
            // A null value writes nothing and gives false.
            Assert.False(linker.WriteAccordingToOffset(PLCDataType.terminal, 0, null));
        }

        [Fact]
        public void TestLoopRewritesTerminalBlock27()
        {
            // Block 27, with one terminal and one space, keeps the loop's writes apart from block
            // 20.
            var block27 = new PLCLinker(CpuType.S71200, "127.0.0.1", 0, 1, 27, 21, 22, 1, 1);
            // test() never returns, not even while the PLC stops answering.
            new Thread(() => block27.test()) { IsBackground = true }.Start();
            TerminalStru read = default;
            // Polls every 250 ms, for at most 20 tries or about five seconds, until the loop has
            // written a status.
            for (int i = 0; i < 20 && read.terminalStatus == 0; i++)
            {
                Thread.Sleep(250);
                read = (TerminalStru)block27.ReadFromPLC(PLCDataType.terminal, 1).Single();
            }
            // The values the loop writes must fall within these ranges.
            Assert.InRange(read.terminalStatus, 1, 5);
            Assert.InRange(read.licenseCodeA, 3000, 9998);
            Assert.InRange(read.receiptNum, 3000, 9998);
        }
    }
}
