// A short example of the back end's libraries, used as a caller would: db against MariaDB,
// PLCLinker against the PLC and BroadcastBoard against the board.
// Arguments, each defaulting to this machine: [connection string] [PLC address] [board address] [board port]
using System;
using System.Collections.Generic;
using BroadcastModule;
using PLCS7;
using S7.Net;

string connectionString = args.Length > 0 ? args[0]
    : Environment.GetEnvironmentVariable("GARAGE_DB") ?? "server=127.0.0.1;user id=garage;password=garage;database=garage";
string plcAddress = args.Length > 1 ? args[1] : "127.0.0.1";
string boardAddress = args.Length > 2 ? args[2] : "127.0.0.1";
int boardPort = args.Length > 3 ? int.Parse(args[3]) : 5005;

var database = new db.DBOperation(connectionString, 1000);
Console.WriteLine("pool opened: " + database.InitConnPooling(2));
Console.WriteLine("two rows inserted: " + database.Insert(new List<string>
{
    "insert into garage (name) values ('example A')",
    "insert into garage (name) values ('example B')"
}));
object[] row = database.Query("select id, name from garage order by id desc limit 1");
Console.WriteLine("last row: " + (row == null ? "none" : string.Join(", ", row)));
database.DBClose();

var plc = new PLCLinker(CpuType.S71200, plcAddress, 0, 1, 20, 21, 22, 3, 4);
var terminal = new TerminalStru { terminalID = 1, btnStatus = 1, cmd = 2, licenseCodeA = 1234, receiptNum = 1001 };
Console.WriteLine("terminal 1 written: " + plc.WriteToPLC(terminal, PLCDataType.terminal));
foreach (object read in plc.ReadFromPLC(PLCDataType.terminal, 1))
    Console.WriteLine("terminal 1 read: " + read);

// Each call waits for the board's answer; the library prints a line when none comes.
var board = new BroadcastBoard(boardAddress, boardPort);
board.Refresh();
Console.WriteLine("board: four windows laid out");
board.Play(0, BroadcastBoard.PlayMode.temporary, "欢迎光临", 10);
Console.WriteLine("board: text shown in window 0");
board.Play(0, BroadcastBoard.PlayMode.audio, "欢迎光临");
Console.WriteLine("board: text spoken");
