// Stand-in for the parking lot's LED text and voice board, which can't be had. It listens on the
// UDP port it is given (0: any free one), checks each frame that the DUCP.dll stand-in
// (stubs/DUCP/ducp.c) or BroadcastBoard.IpConfig sends, applies the command to the board state it
// keeps, prints one line per command with its decoded arguments and answers the sender with an
// acknowledgement: a frame of the same command whose one data byte is 1 when the command was taken.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

int volume = 0, boardPort = 0;
IPAddress address = IPAddress.Any;
TimeSpan clock = TimeSpan.Zero; // the board's clock, as its difference to this machine's
string speech = "";
var windows = new Dictionary<int, string>(); // the text each window shows
var files = new Dictionary<(int, int), string>(); // the text stored in each window's files

var udp = new UdpClient(new IPEndPoint(IPAddress.Any, args.Length > 0 ? int.Parse(args[0]) : 0));
Console.WriteLine("board stand-in listening on udp port " + ((IPEndPoint)udp.Client.LocalEndPoint).Port);

while (true)
{
    var sender = new IPEndPoint(IPAddress.Any, 0);
    byte[] frame = udp.Receive(ref sender);
    bool taken = WellFormed(frame);
    Console.WriteLine(taken ? Apply(frame[4], frame.AsSpan(6, frame[5]).ToArray()) : "bad frame " + Convert.ToHexString(frame));
    byte[] ack = { 0x00, 0x64, 0xFF, 0xFF, frame.Length > 4 ? frame[4] : (byte)0, 1, taken ? (byte)1 : (byte)0, 0, 0 };
    Crc16(ack, 7).CopyTo(ack, 7);
    udp.Send(ack, ack.Length, sender);
}

bool WellFormed(byte[] frame)
{
    if (frame.Length < 8 || frame[0] != 0x00 || frame[1] != 0x64 || frame[2] != 0xFF || frame[3] != 0xFF || frame[5] != frame.Length - 8)
        return false;
    byte[] crc = Crc16(frame, frame.Length - 2);
    return frame[^2] == crc[0] && frame[^1] == crc[1];
}

// CRC-16 (Modbus) over the first count bytes, low byte first.
byte[] Crc16(byte[] data, int count)
{
    int crc = 0xFFFF;
    for (int i = 0; i < count; i++)
    {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return new[] { (byte)crc, (byte)(crc >> 8) };
}

string Apply(byte command, byte[] d)
{
    int U16(int at) => d[at] | d[at + 1] << 8;
    string Text(int at) => Encoding.UTF8.GetString(d, at, d.Length - at);
    string Show(int at) => "enter " + d[at] + " speed " + d[at + 1] + ", delay mode " + d[at + 2] + " time " + d[at + 3]
        + ", exit " + d[at + 4] + " speed " + d[at + 5] + ", font " + d[at + 6] + ", colour " + d[at + 7] + " on " + d[at + 8];
    switch (command)
    {
        case 0x01:
            volume = d[0];
            return "volume " + volume;
        case 0x02:
            windows.Clear();
            speech = "";
            return "restart";
        case 0x03:
            var set = new DateTime(U16(0), d[2], d[3], d[5], d[6], d[7]);
            clock = set - DateTime.Now;
            return "clock " + set.ToString("yyyy-MM-dd HH:mm:ss") + " weekday " + d[4];
        case 0x08:
            address = new IPAddress(d);
            return "address " + address;
        case 0x09:
            boardPort = U16(0);
            return "port " + boardPort;
        case 0x10:
            windows[d[0]] = "";
            return "window " + d[0] + " created at " + U16(2) + "," + U16(4) + " size " + U16(6) + "x" + U16(8) + " style " + d[1];
        case 0x11:
            windows.Remove(d[0]);
            foreach (var file in new List<(int, int)>(files.Keys))
                if (file.Item1 == d[0]) files.Remove(file);
            return "window " + d[0] + " deleted";
        case 0x12:
            windows[d[0]] = Text(11);
            return "window " + d[0] + " shows \"" + windows[d[0]] + "\" (" + Show(1) + ", " + d[10] + " times)";
        case 0x13:
            files[(d[0], d[1])] = Text(11);
            return "window " + d[0] + " file " + d[1] + " stores \"" + Text(11) + "\" (" + Show(2) + ")";
        case 0x14:
            windows[d[0]] = Fields(files.GetValueOrDefault((d[0], d[1]), ""));
            return "window " + d[0] + " shows file " + d[1] + ": \"" + windows[d[0]] + "\"";
        case 0x15:
            files.Remove((d[0], d[1]));
            return "window " + d[0] + " file " + d[1] + " deleted";
        case 0x20:
            speech = Text(1);
            return "speaks \"" + speech + "\" (option " + d[0] + ")";
        case 0x21:
            speech = "";
            return "speech stopped";
        default:
            return "unknown command " + command;
    }
}

// Fills in the clock fields a stored text holds: `H hour, `N minute, `S second, `M month, `D day.
string Fields(string text)
{
    DateTime now = DateTime.Now + clock;
    return text.Replace("`H", now.ToString("HH")).Replace("`N", now.ToString("mm")).Replace("`S", now.ToString("ss"))
        .Replace("`M", now.Month.ToString()).Replace("`D", now.Day.ToString());
}
