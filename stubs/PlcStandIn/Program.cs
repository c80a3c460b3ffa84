// Stand-in for the Siemens S7 PLC that PLCLinker drives, which these machines lack. It listens on
// TCP port 102, keeps each data block as bytes (any block number, zeros until written), answers the
// reads of the S7.Net stand-in (stubs/S7.Net) with what is stored, stores its writes and prints
// each one. Requests: 'R' or 'W', then db, start and count (Int32, little-endian), then for a write
// count bytes; the answer is a status byte (0: done), then for a read count bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

var blocks = new Dictionary<int, byte[]>();
var listener = new TcpListener(IPAddress.Any, 102);
listener.Start();
Console.WriteLine("PLC stand-in listening on tcp port 102");

while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(TcpClient client)
{
    using (client)
    {
        var reader = new BinaryReader(client.GetStream());
        var writer = new BinaryWriter(client.GetStream());
        try
        {
            while (true)
            {
                char op = (char)reader.ReadByte();
                int db = reader.ReadInt32(), start = reader.ReadInt32(), count = reader.ReadInt32();
                byte[] data = op == 'W' ? reader.ReadBytes(count) : null;
                if ((op != 'R' && op != 'W') || start < 0 || count < 0)
                {
                    writer.Write((byte)1);
                    continue;
                }
                lock (blocks)
                {
                    if (!blocks.TryGetValue(db, out byte[] block) || block.Length < start + count)
                    {
                        Array.Resize(ref block, start + count);
                        blocks[db] = block;
                    }
                    writer.Write((byte)0);
                    if (data == null)
                    {
                        writer.Write(block, start, count);
                    }
                    else
                    {
                        data.CopyTo(block, start);
                        Console.WriteLine("write DB" + db + " at " + start + ": " + Convert.ToHexString(data));
                    }
                }
                writer.Flush();
            }
        }
        catch (IOException)
        {
            // The linker closed its connection.
        }
    }
}
