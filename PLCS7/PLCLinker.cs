/*
 * Maps terminal, central-control and parking-space records onto PLC data blocks and moves them
 * over the shared S7 connection. Reads fetch whole structs at fixed stride offsets and decode them
 * with S7.Net's Struct helpers, so the field order of each struct sets its byte layout. Writes go
 * field by field: each value is byte-swapped into big-endian order and written at a fixed address,
 * and a field holding -1 is skipped. ReadFromPLC, WriteToPLC and WriteAccordingToOffset each
 * refresh isConnected from the live connection first, and they write nothing when it is down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using S7.Net;
using S7.Net.Types;
using System.Threading;

namespace PLCS7
{
    //终端信息结构体
    public struct TerminalStru
    {
        /// <summary>
        /// Field order sets the layout that Struct.FromBytes decodes: four Int16 (bytes 0–7), four
        /// license Int32 (8–23), receiptNum (24–27), then seven Int16 (28–41). That is 42 bytes in
        /// all, the per-terminal stride used in WriteToPLC.
        /// </summary>
        public Int16 terminalID;                   //终端id
        public Int16 terminalStatus;              //终端状态
        public Int16 btnStatus;                   //按钮状态
        public Int16 cmd;                        //终端命令
        /// <summary>
        /// Each license code is an Int32 and takes four bytes, so codes A–D start at bytes 8, 12,
        /// 16 and 20 of the record.
        /// </summary>
        public int licenseCodeA;                 //第1行号牌
        public int licenseCodeB;                 //第2行号牌
        public int licenseCodeC;                //第3行号牌
        public int licenseCodeD;               //第4行号牌
        public int receiptNum;                 //凭证号
        /// <summary>
        /// paymentStatus, licVerification, parkingFee and userType sit at bytes 28, 30, 32 and 34,
        /// the addresses that the central branch of WriteToPLC writes.
        /// </summary>
        public Int16 paymentStatus;           //付费状态
        public Int16 licVerification;         //号牌验证
        public Int16 parkingFee;             //停车费
        public Int16 userType;              //用户类型
        public Int16 groundStatus;         //地感信号
        public Int16 coordX;              //终端机的X坐标
        public Int16 coordY;             //终端机的Y坐标

        //转换为字符串
        public override string ToString()
        {
            // Builds the text that Equals and GetHashCode compare.
            return "[终端id:" + terminalID + ",终端状态：" + terminalStatus + ",按钮状态：" + btnStatus + ",终端指令：" + cmd
                     + ",用户id：" + licenseCodeA + "," + licenseCodeB + "," + licenseCodeC + "," + licenseCodeD + ",凭证号：" + receiptNum + ",支付状态：" + paymentStatus
                     + ",号牌验证：" + licVerification + ",停车费用：" + parkingFee + ",用户类型：" + userType + ",地感信号：" + groundStatus + "]";
        }

        /// <summary>
        /// Compares by text: another TerminalStru is equal when its ToString output matches this
        /// one's. Null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((object)this == obj)
            {
                return true;
            }
            if (obj.GetType().Equals(typeof(TerminalStru)))
            {
                if (((TerminalStru)obj).ToString().Equals(this.ToString()))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Hashes the same text that Equals compares, so values that compare equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
    }

    //中央控制信息结构体
    public struct MainBlockStru
    {
        /// <summary>
        /// The struct holds thirty Int16 fields, 60 bytes. Their order fixes the offsets, so
        /// licenseReceived, the 27th field, starts at 26 × 2 = 52, the mainBlockOffset that
        /// WriteToPLC uses.
        /// </summary>
        public Int16 terminalID;  //终端机ID
        public Int16 numMachineLaunch;  //获取号牌开始
        public Int16 sweepLaserLaunch;   //摆扫开始
        public Int16 wheelbaseLaserLaunch;  //轮距开始使能
        public Int16 stop;  //急停
        public Int16 ready;   //就绪状态
        public Int16 parkingRunning; //小车定位
        public Int16 fetchingRunning;  //小车取车
        public Int16 processCompleted;  //流程完成
        public Int16 processStopped;  //流程中止
        public Int16 sweepLaserStatus;  //摆扫获取状态
        public Int16 wheelbaseLaserStatus; //轮距获取状态
        public Int16 groundAStatus; //地感A状态
        public Int16 groundBStatus; //地感B状态
        public Int16 groundCStatus; //地感C状态
        public Int16 groundDStatus;
        public Int16 groundEStatus;
        public Int16 groundFStatus;
        //四个屏障状态
        public Int16 arriveAAndOpen; //屏障A到行为
        public Int16 arriveBAndOpen;  //屏障B到行为
        public Int16 arriveCAndOpen; //屏障C到行为
        public Int16 arriveDAndOpen;
        public Int16 arriveEAndOpen;
        public Int16 arriveFAndOpen;
        public Int16 bookParkCmd; //预约停车指令
        public Int16 bookFetchCmd; //预约取车指令
        /// <summary>
        /// This is the only field of a MainBlockStru that WriteToPLC sends.
        /// </summary>
        public Int16 licenseReceived; //获取号牌(当没有扫描到号牌时PLC发给terminal一个号牌获取的标志)
        public Int16 localAutoMode; //本地自动模式
        public Int16 remoteMode;   //远程模式
        public Int16 localManualMode; //本地手动


        //转换为字符串
        public override string ToString()
        {

            // Builds the text that Equals and GetHashCode compare.
            return "[id:" + terminalID + ",号牌:" + numMachineLaunch + ",摆扫:" + sweepLaserLaunch
                + ",轮距:" + wheelbaseLaserLaunch + ",急停:" + stop + ",就绪:" + ready
                + ",停车启动:" + parkingRunning + ",取车启动:" + fetchingRunning + ",流程完成:" + processCompleted + ",流程中止：" + processStopped
                + ",摆扫状态：" + sweepLaserStatus + ",轮距状态：" + wheelbaseLaserStatus + ",号牌获取：" + licenseReceived
                + ",本地自动：" + localAutoMode + ",远程模式：" + remoteMode + ",本地手动：" + localManualMode
                + "," + groundAStatus + "," + groundBStatus + "," + groundCStatus + "," + arriveAAndOpen + "," + arriveBAndOpen + "," + arriveCAndOpen + "]";
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Uses the same text comparison as TerminalStru.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((object)this == obj)
            {
                return true;
            }
            if (obj.GetType().Equals(typeof(MainBlockStru)))
            {
                if (((MainBlockStru)obj).ToString().Equals(this.ToString()))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
    //车位信息的结构体
    public struct ParkingSpaceStru
    {
        /// <summary>
        /// Layout: seven Int16 (bytes 0–13), receiptNum Int32 (14–17), spaceStatus at 18, and the
        /// wheelbases at 20 and 22. That gives 24 bytes per record, the stride WriteToPLC
        /// multiplies by before adding parkingSpaceOffset.
        /// </summary>
        public Int16 parkingSpace;  //车位编号
        public Int16 length;  //车位长
        public Int16 width; //车位宽
        public Int16 height; //车位高
        public Int16 floorNo; //楼层
        public Int16 coordX; //车位X坐标
        public Int16 coordY; //车位Y坐标
        public int receiptNum; //凭证号
        /// <summary>
        /// This is the only field of a ParkingSpaceStru that WriteToPLC sends.
        /// </summary>
        public Int16 spaceStatus; //车位状态
        public Int16 frontWheelbase;//前轮距
        public Int16 rearWheelbase; //后轮距

        //转换为字符串
        public override string ToString()
        {
            return "[车位编号：" + parkingSpace + ",长：" + length + ",宽：" + width + ",高：" + height + ",楼层：" + floorNo
                + ",X坐标：" + coordX + ",Y坐标：" + coordY + ",凭证号：" + receiptNum
                + ",车位状态：" + spaceStatus
                + ",前轮距：" + frontWheelbase + "," + "后轮距：" + rearWheelbase + "]";

        }
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Uses the same text comparison as TerminalStru.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((object)this == obj)
            {
                return true;
            }
            if (obj.GetType().Equals(typeof(ParkingSpaceStru)))
            {
                if (((ParkingSpaceStru)obj).ToString().Equals(this.ToString()))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// whoami tells which side is writing. index picks one 1-based record, or all records when it
    /// is outside the valid range.
    /// </summary>
    public interface IPLCS7
    {
        bool PLCConnect(); //PLC连接
        void PLCDisconnect(); //PLC断开连接
        bool WriteToPLC(Object abstractPLCMsg, PLCDataType whoami); //写数据
        List<Object> ReadFromPLC(PLCDataType whichToRead, int index); //读数据
    }


    /// <summary>
    /// On reads this picks the record kind; on writes it picks whose set of fields is sent.
    /// </summary>
    public enum PLCDataType { terminal, central, parkingSpace };


    public class PLCLinker : AbstractPLCLinker
    {
        /// <summary>
        /// Exercises terminal DB 27 directly: it reads the first record, prints it, overwrites four
        /// fields with random values and writes the whole struct back, about every 2.2 seconds. The
        /// loop has no exit, so Wait keeps the caller blocked for as long as the task runs.
        /// </summary>
        public void test()
        {
            Random rnd = new Random();
            Action action = () =>
            {
                while (true)
                {

                    TerminalStru data = new TerminalStru();
                    // A failed read leaves data at its defaults, and the loop goes on.
                    data = (TerminalStru)(this.ReadStruFromPLC(data, 27) ?? data);
                    Console.WriteLine(data.ToString());
                    Thread.Sleep(200);
                    // Upper bounds of rnd.Next are exclusive, so the status is 1–5, the codes are
                    // 3000–9998 and the verification value is 1–554.
                    data.terminalStatus = (short)rnd.Next(1, 6);
                    data.licenseCodeA = rnd.Next(3000, 9999);
                    data.receiptNum = rnd.Next(3000, 9999);
                    data.licVerification = (short)(rnd.Next(1, 555));
                    // Writes the whole serialized struct from offset 0 through WriteMultipleBytes,
                    // not through the field-by-field path.
                    this.WriteStruToPLC(data, 27);
                    Thread.Sleep(2000);
                }
            };
            Task.Factory.StartNew(action).Wait();
        }

        //初始化
        public PLCLinker(CpuType cpu, string ip, Int16 rack, Int16 slot, int terminalDB, int centralDB, int parkingSpaceDB, int terminalCount, int parkingSpaceCount)
        {
            // The settings must be stored before PLCConnect runs, because it builds the shared Plc
            // from them when none exists yet. The constructor connects at once and keeps the
            // result.
            this.cpu = cpu;
            this.ip = ip;
            this.rack = rack;
            this.slot = slot;

            this.terminalDB = terminalDB;
            this.centralDB = centralDB;
            this.parkingSpaceDB = parkingSpaceDB;
            // These counts bound the 1-based record numbers that ReadFromPLC and WriteToPLC
            // accept.
            this.terminalCount = terminalCount;
            this.parkingSpaceCount = parkingSpaceCount;
            this.isConnected = PLCConnect();
        }

        /// <summary>
        /// Reads length bytes in pieces of at most 200. For example, 450 bytes from address 10
        /// become reads of 200 at 10, 200 at 210 and 50 at 410. A null piece or any exception drops
        /// what was read and returns an empty list, so a caller gets all of the bytes or none.
        /// </summary>
        private List<byte> ReadMultipleBytes(int db, int length, int startAddr = 0)
        {
            //一次读取大量数据
            List<byte> resultArr = new List<byte>();
            int startIndex = startAddr;//读取的起始位置
            int remainLength = length;
            while (remainLength > 0)
            {
                int readLength = Math.Min(remainLength, 200);
                try
                {
                    byte[] readBytes = plc.ReadBytes(DataType.DataBlock, db, startIndex, readLength);
                    if (readBytes == null)
                    {
                        return new List<byte>();
                    }
                    resultArr.AddRange(readBytes);
                    remainLength -= readLength;
                    startIndex += readLength;
                }
                catch (Exception)
                {
                    return new List<byte>();
                }
            }
            return resultArr; //返回的是byte[]

        }//返回数据
        /// <summary>
        /// Writes the list in pieces of at most 200 bytes. startIndex - startAddr maps the PLC
        /// address back to a list position: 450 bytes at 10 send list ranges 0–199, 200–399 and
        /// 400–449 to addresses 10, 210 and 410. It stops at the first error code, leaving earlier
        /// pieces written, and an exception returns ErrorCode.WriteData.
        /// </summary>
        private ErrorCode WriteMultipleBytes(int db, List<byte> bytesToWrite, int startAddr = 0)
        {
            //一次写入大量数据
            int startIndex = startAddr;//写入的起始位置
            int remainLength = bytesToWrite.Count();
            try
            {
                while (remainLength > 0)
                {
                    int writeLength = Math.Min(remainLength, 200);
                    ErrorCode er = plc.WriteBytes(DataType.DataBlock, db, startIndex, bytesToWrite.GetRange(startIndex - startAddr, writeLength).ToArray());

                    startIndex += writeLength;
                    remainLength -= writeLength;
                    if (!er.Equals(ErrorCode.NoError))
                    {
                        return er;
                    }

                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return ErrorCode.WriteData;
            }
            return ErrorCode.NoError;
        } //返回NoError就表示写入成功


        /// <summary>
        /// obj only supplies the type. A block the size of that struct is read at startAddr and
        /// decoded by Struct.FromBytes. Any exception is logged and null is returned, so callers
        /// must test for null.
        /// </summary>
        private Object ReadStruFromPLC(Object obj, int db, int startAddr = 0)
        {
            //只能一次读取指定结构体大小的数据，不能读多个
            Type dataType = obj.GetType();
            try
            {
                int structSize = Struct.GetStructSize(dataType);
                Byte[] bytes = plc.ReadBytes(DataType.DataBlock, db, startAddr, structSize);
                var value = Struct.FromBytes(dataType, bytes);
                if (value != null)
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return null;
        }//读取大块结构体数据，返回结构体本身

        /// <summary>
        /// Serializes obj with Struct.ToBytes and passes the bytes to WriteMultipleBytes, returning
        /// its error code.
        /// </summary>
        private ErrorCode WriteStruToPLC(Object obj, int db, int startAddr = 0)
        {
            Console.WriteLine("write to PLC");
            //只能一次写入一个结构体的数据
            ErrorCode er = ErrorCode.NoError;
            try
            {
                var dataBytes = Struct.ToBytes(obj).ToList();
                er = this.WriteMultipleBytes(db, dataBytes, startAddr);
            }
            catch (Exception e)
            {
                Console.WriteLine(er.ToString() + "," + e.Message);
            }
            return er;
        }//写结构体数据，返回写入结果

        /// <summary>
        /// Reverses the byte order so that BitConverter.GetBytes on the result yields big-endian
        /// bytes. On a little-endian host, 0x0102 gives [02 01], which is reversed to [01 02] and
        /// read back as 0x0201; GetBytes on that gives [01 02].
        /// </summary>
        private Int16 BytesRevert(Int16 num)
        {
            byte[] byteData = BitConverter.GetBytes(num);
            Array.Reverse(byteData);
            return BitConverter.ToInt16(byteData, 0);

        }
        /// <summary>
        /// The Int32 form of the same swap, used for the four-byte license and receipt fields.
        /// </summary>
        private int BytesRevert(Int32 num)
        {
            byte[] byteData = BitConverter.GetBytes(num);
            Array.Reverse(byteData);
            return BitConverter.ToInt32(byteData, 0);
        }

        /// <summary>
        /// Returns boxed structs: one when index is within 1..count, otherwise every record in
        /// order. Failed reads are dropped, so the list can be shorter than asked for, and
        /// positions then stop matching record numbers. An unknown type or a down connection gives
        /// an empty list.
        /// </summary>
        public override List<Object> ReadFromPLC(PLCDataType whichToRead, int index)
        {
            isConnected = plc.IsConnected;
            List<Object> retVal = new List<Object>();
            if (isConnected == true)
            {
                switch (whichToRead)
                {
                    case PLCDataType.central:

                        // The central block is a single record at offset 0 of centralDB, so index
                        // is not used here.
                        Object res = ReadStruFromPLC(new MainBlockStru(), this.centralDB);
                        if (res != null)
                        {
                            retVal.Add(res);
                         }
                        break;
                    case PLCDataType.terminal:
                        TerminalStru terminalData = new TerminalStru();
                        if (index > 0 && index <= this.terminalCount)
                        {
                            // Record n starts at (n − 1) × struct size. With 42-byte terminals,
                            // index 3 reads from byte 84.
                            res = ReadStruFromPLC(terminalData, this.terminalDB, Struct.GetStructSize(terminalData.GetType()) * (index - 1));
                            if(res != null)
                            {
                                retVal.Add(res);
                            }
                        }
                        else
                        {
                            // An index of 0, a negative index or one above terminalCount reads
                            // every terminal, one request each.
                            for (int i = 0; i < this.terminalCount; i++)
                            {
                                res = ReadStruFromPLC(terminalData, this.terminalDB, Struct.GetStructSize(terminalData.GetType()) * i);
                                if (res != null)
                                {
                                    retVal.Add(res);
                                }
                            }
                        }
                        break;
                    case PLCDataType.parkingSpace:

                        ParkingSpaceStru parkingSpaceData = new ParkingSpaceStru();
                        if (index > 0 && index <= this.parkingSpaceCount)
                        {
                            // Uses the same 1-based addressing with 24-byte records, so space 2
                            // starts at byte 24.
                            res = ReadStruFromPLC(parkingSpaceData, this.parkingSpaceDB, Struct.GetStructSize(parkingSpaceData.GetType()) * (index - 1));
                            if(res != null)
                            {
                                retVal.Add(res);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.parkingSpaceCount; ++i)
                            {
                                res = ReadStruFromPLC(parkingSpaceData, this.parkingSpaceDB, Struct.GetStructSize(parkingSpaceData.GetType()) * i);
                                if (res != null)
                                {
                                    retVal.Add(res);
                                }
                            }
                        }
                        break;

                    default:
                        Console.WriteLine("wrong type");
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes chosen fields rather than whole structs. For a TerminalStru, whoami picks the
        /// set: central sends payment, verification, fee and user type; terminal sends button,
        /// command, license codes and receipt. MainBlockStru and ParkingSpaceStru are taken only
        /// from central, and each sends one two-byte field. It returns false on null, no
        /// connection, an unknown type or any failed field write.
        /// </summary>
        public override bool WriteToPLC(Object abstractPLCMsg, PLCDataType whoami)
        {

            isConnected = plc.IsConnected;
            ErrorCode er;
            bool written = true;
            if (abstractPLCMsg == null)
            {
                return false;
            }
            if (isConnected == true)
            {
                if (abstractPLCMsg.GetType().Equals(typeof(TerminalStru)))
                {//终端机写数据到PLC
                    TerminalStru data = (TerminalStru)abstractPLCMsg;
                    // terminalID is the 1-based record number. Values outside 1..terminalCount are
                    // refused before anything is written.
                    if (data.terminalID <= 0 || data.terminalID > this.terminalCount)
                    {
                        return false;
                    }
                    // This is the start of this terminal's 42-byte record. terminalID 2 gives 42,
                    // so its cmd field goes to 42 + 6 = 48.
                    int offset = 42 * (data.terminalID - 1);
                    //写入之前需要根据地址段进行转换（转换成大端）
                    if(whoami.Equals(PLCDataType.central))
                    {
                        //中央控制器
                        //支付状态
                        if (data.paymentStatus !=  -1)
                        {
                            // Every field is tried, and a failed one makes the result false.
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 28 + offset, BitConverter.GetBytes(BytesRevert(data.paymentStatus))) == ErrorCode.NoError;
                        }

                        //号牌验证；这里将号牌验证结果发给终端机
                        if (data.licVerification != -1)
                        {
                            // As with paymentStatus, -1 means the PLC value is left alone, so a
                            // real value of -1 cannot be sent through this method.
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 30 + offset, BitConverter.GetBytes(BytesRevert(data.licVerification))) == ErrorCode.NoError;
                        }
                        //用户费用，中央控制器发给终端机
                        if(data.parkingFee != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 32 + offset, BitConverter.GetBytes(BytesRevert(data.parkingFee))) == ErrorCode.NoError;

                        }
                        //用户类型，中央控制器发给终端机
                        if(data.userType != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 34 + offset, BitConverter.GetBytes(BytesRevert(data.userType))) == ErrorCode.NoError;

                        }
                    }
                    else if(whoami.Equals(PLCDataType.terminal))
                    {
                        //终端机写入的数据
                        //按钮状态
                        if (data.btnStatus != -1)
                        {
                            // The terminal-side fields take bytes 4–27 of the record. terminalID
                            // and terminalStatus, at bytes 0 and 2, are not written here.
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 4 + offset, BitConverter.GetBytes(BytesRevert(data.btnStatus))) == ErrorCode.NoError;
                        }
                        //终端指令
                        if (data.cmd != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 6 + offset, BitConverter.GetBytes(BytesRevert(data.cmd))) == ErrorCode.NoError;
                        }
                        //用户id
                        if (data.licenseCodeA != -1)
                        {
                            // Int32 fields are swapped with the four-byte BytesRevert and written
                            // as four bytes each.
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 8 + offset, BitConverter.GetBytes(BytesRevert(data.licenseCodeA))) == ErrorCode.NoError;
                        }
                        if (data.licenseCodeB != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 12 + offset, BitConverter.GetBytes(BytesRevert(data.licenseCodeB))) == ErrorCode.NoError;
                        }
                        if (data.licenseCodeC != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 16 + offset, BitConverter.GetBytes(BytesRevert(data.licenseCodeC))) == ErrorCode.NoError;
                        }
                        if (data.licenseCodeD != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 20 + offset, BitConverter.GetBytes(BytesRevert(data.licenseCodeD))) == ErrorCode.NoError;
                        }
                        //凭证号
                        if (data.receiptNum != -1)
                        {
                            written &= plc.WriteBytes(DataType.DataBlock, this.terminalDB, 24 + offset, BitConverter.GetBytes(BytesRevert(data.receiptNum))) == ErrorCode.NoError;
                        }
                    }
                    // Reached after every selected field has been tried. A whoami other than
                    // central or terminal writes nothing and falls through to return true.
                    if (!written)
                    {
                        return false;
                    }
                }
                else if (abstractPLCMsg.GetType().Equals(typeof(MainBlockStru)) && whoami.Equals(PLCDataType.central))
                {
                    //中央控制块数据发送到PLC,只发送2个字节（号牌获取数据）
                    MainBlockStru data = (MainBlockStru)abstractPLCMsg;
                    //进行数据转换
                    byte[] licenseReceivedBytes = BitConverter.GetBytes(BytesRevert(data.licenseReceived));
                    // Only the license-received flag is written, at byte 52 of centralDB; this
                    // method writes no other part of the central block.
                    er = plc.WriteBytes(DataType.DataBlock, this.centralDB, mainBlockOffset, licenseReceivedBytes);
                    if (!er.Equals(ErrorCode.NoError))
                    {
                        return false;
                    }
                }
                else if (abstractPLCMsg.GetType().Equals(typeof(ParkingSpaceStru)) && whoami.Equals(PLCDataType.central))
                {
                    //车位信息发送到PLC,只发送2个字节（车位状态）
                    ParkingSpaceStru data = (ParkingSpaceStru)abstractPLCMsg;
                    //每个车位状态
                    int offset = 24 * (data.parkingSpace - 1) + parkingSpaceOffset;
                    // The offset adds 18 to a 24-byte stride to reach spaceStatus, so parkingSpace
                    // 3 writes bytes 66–67 (24 × 2 + 18).
                    byte[] spaceStatusBytes = BitConverter.GetBytes(BytesRevert(data.spaceStatus));
                    er = plc.WriteBytes(DataType.DataBlock, this.parkingSpaceDB, offset, spaceStatusBytes);
                    if (!er.Equals(ErrorCode.NoError))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        //按偏移写入数据
        public bool WriteAccordingToOffset(PLCDataType whichToWrite, int offset, Object value)
        {
            // Writes one Int32 (four bytes) or one Int16 (two bytes) at a raw byte offset in the
            // chosen block, byte-swapped as in WriteToPLC. The caller must supply the correct byte
            // address.
            isConnected = plc.IsConnected;
            if(value == null)
            {
                return false;
            }
            if(isConnected == true)
            {
                ErrorCode er = ErrorCode.NoError;
                switch(whichToWrite)
                {
                    case PLCDataType.terminal:
                        if (value.GetType().Equals(typeof(Int32)))
                        {
                            // value must be a boxed Int32 or Int16 exactly. An int literal boxes
                            // as Int32 and so writes four bytes.
                            er = plc.WriteBytes(DataType.DataBlock, this.terminalDB, offset, BitConverter.GetBytes(BytesRevert((Int32)value)));
                        }
                        else if (value.GetType().Equals(typeof(Int16)))
                        {
                            er = plc.WriteBytes(DataType.DataBlock, this.terminalDB, offset, BitConverter.GetBytes(BytesRevert((Int16)value)));
                        }
                        if(er.Equals(ErrorCode.NoError))
                        {
                            return true;
                        }
                        return false;
                     
                    case PLCDataType.central:
                        if (value.GetType().Equals(typeof(Int32)))
                        {
                            // The same dispatch as the terminal case, applied to centralDB.
                            er = plc.WriteBytes(DataType.DataBlock, centralDB, offset, BitConverter.GetBytes(BytesRevert((Int32)value)));
                        }
                        else if (value.GetType().Equals(typeof(Int16)))
                        {
                            er = plc.WriteBytes(DataType.DataBlock, centralDB, offset, BitConverter.GetBytes(BytesRevert((Int16)value)));
                        }
                        if(er.Equals(ErrorCode.NoError))
                        {
                            return true;
                        }
                        return false;
                    case PLCDataType.parkingSpace:
                        if(value.GetType().Equals(typeof(Int32)))
                        {
                            // The same again for parkingSpaceDB. For example, offset 66 with a
                            // short targets the status of space 3.
                            er = plc.WriteBytes(DataType.DataBlock, parkingSpaceDB, offset, BitConverter.GetBytes(BytesRevert((Int32)value)));
                        }else if(value.GetType().Equals(typeof(Int16)))
                        {
                            er = plc.WriteBytes(DataType.DataBlock, parkingSpaceDB, offset, BitConverter.GetBytes(BytesRevert((Int16)value)));
                        }
                        if(er.Equals(ErrorCode.NoError))
                        {
                            return true;
                        }
                        return false;
                }
            }
            // Reached when the connection is down or whichToWrite matches no case.
            return false;
        }  
    }
}
