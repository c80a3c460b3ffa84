// Stand-in for the Plc class of S7netplus (namespace S7.Net), which the package registry here does
// not serve: only the members PLCLinker calls. It talks to a PLC over TCP on port 102 with a plain
// request format of its own, which the PLC stand-in in stubs/PlcStandIn answers:
//   read:  'R', db, start, count (Int32 each, little-endian) -> status byte, then count bytes
//   write: 'W', db, start, count, then count bytes           -> status byte
// A status byte of 0 means done.
using System;
using System.IO;
using System.Net.Sockets;

namespace S7.Net
{
    public enum CpuType { S71200 }

    public enum ErrorCode { NoError, ConnectionError, WriteData }

    public enum DataType { DataBlock }

    public class Plc
    {
        private const int Port = 102;

        private readonly string ip;
        private TcpClient client;
        private BinaryReader reader;
        private BinaryWriter writer;

        public Plc(CpuType cpu, string ip, short rack, short slot)
        {
            this.ip = ip;
        }

        public bool IsConnected => client != null && client.Connected;

        // Connects, unless connected already.
        public ErrorCode Open()
        {
            if (IsConnected)
            {
                return ErrorCode.NoError;
            }
            try
            {
                client = new TcpClient(ip, Port);
                reader = new BinaryReader(client.GetStream());
                writer = new BinaryWriter(client.GetStream());
                return ErrorCode.NoError;
            }
            catch (SocketException)
            {
                client = null;
                return ErrorCode.ConnectionError;
            }
        }

        public void Close()
        {
            client?.Close();
        }

        public byte[] ReadBytes(DataType dataType, int db, int startByteAdr, int count)
        {
            lock (this)
            {
                try
                {
                    return Send('R', db, startByteAdr, count, Array.Empty<byte>()) == 0 ? reader.ReadBytes(count) : null;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    return null;
                }
            }
        }

        public ErrorCode WriteBytes(DataType dataType, int db, int startByteAdr, byte[] value)
        {
            lock (this)
            {
                try
                {
                    return Send('W', db, startByteAdr, value.Length, value) == 0 ? ErrorCode.NoError : ErrorCode.WriteData;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    return ErrorCode.ConnectionError;
                }
            }
        }

        // Sends one request and returns the status byte of the answer; a read's bytes follow it.
        // The caller holds the lock until it has read the whole answer.
        private byte Send(char op, int db, int start, int count, byte[] data)
        {
            if (client == null)
            {
                throw new IOException("not connected");
            }
            writer.Write((byte)op);
            writer.Write(db);
            writer.Write(start);
            writer.Write(count);
            writer.Write(data);
            writer.Flush();
            return reader.ReadByte();
        }
    }
}
