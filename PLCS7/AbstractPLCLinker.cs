/*
 * Holds the connection settings and data-block numbers for an S7 PLC, and opens and closes one
 * connection that every linker shares through a static Plc. A derived class fills the fields and
 * then calls PLCConnect. Reading and writing are left abstract.
 */
using S7.Net;
using System;
using System.Collections.Generic;

namespace PLCS7
{
    public abstract class AbstractPLCLinker : IPLCS7
    {

        //PLC参数
        protected const int mainBlockOffset = 52; //中央控制块偏移52
        /// <summary>
        /// This is the byte offset of spaceStatus inside one 24-byte parking-space record: seven
        /// Int16 fields and one Int32 come before it, so 7 × 2 + 4 = 18.
        /// </summary>
        protected const int parkingSpaceOffset = 18; //车位信息偏移18
        public bool isConnected = false; //该PLC是否已经连接
        protected CpuType cpu;
        protected string ip;
        protected Int16 rack;
        protected Int16 slot;
        protected int terminalDB;                           //终端所在DB块编号
        protected int centralDB;                            //中央控制所在DB块编号
        protected int parkingSpaceDB;                        //车位信息所在DB块编号
        protected int terminalCount;
        protected int parkingSpaceCount;

        /// <summary>
        /// Because this is static, every linker uses one Plc. It is built from the settings of
        /// whichever instance calls PLCConnect first, and later instances reuse it whatever their
        /// own ip, rack and slot are.
        /// </summary>
        protected static Plc plc;




        public abstract List<Object> ReadFromPLC(PLCDataType whichToRead, int index); //读数据
        public abstract bool WriteToPLC(object abstractPLCMsg, PLCDataType whoami); //写数据

        /// <summary>
        /// Returns true only when Open reports NoError. The result is also kept in isConnected so
        /// callers can check it later.
        /// </summary>
        public bool PLCConnect()
        {
            if (plc == null)
            {
                plc = new Plc(cpu, ip, rack, slot);
            }
            if (plc != null)
            {
                ErrorCode res = plc.Open();
                if(res != ErrorCode.NoError)
                {
                    Console.WriteLine("connection error");
                    isConnected = false;
                }
                else
                {
                    Console.WriteLine("connected");
                    isConnected = true;
                }
            }
            else
            {
                isConnected = false;
            }
            return isConnected;
        }
        /// <summary>
        /// Closes the shared connection, which affects every instance; only this instance's
        /// isConnected is reset here.
        /// </summary>
        public void PLCDisconnect()
        {
            if (plc != null)
            {
                plc.Close();
            }
            isConnected = false;
        }
    }
}
