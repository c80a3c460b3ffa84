using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BroadcastModule
{
    public partial class BroadcastBoard
    {
        #region dlldata

        /*文件操作回调函数定义*/
        /*回调函数对应结构定义*/
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate byte cbDUCP_DataOutType(byte* Data, int Size);

        cbDUCP_DataOutType cbDuCP_dataout;    //保存回调函数句柄


        #region 平导出函数
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void MB_STK_SetOutCallback(cbDUCP_DataOutType cb);
        //读缓冲，需带上数据长度，int(signed)
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern sbyte MB_STK_In(byte* Data, int Size);
        #endregion

        #region  液晶屏显示接口函数API(master)
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_SYS_SetVol(int vol);

        //调用平台命令通过板播报音频文本，1-成功，0-失败
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern byte DUCP_HOST_TTS_Play(byte* pText, byte Opt);

        //调用平台命令立即停播当前播音，1-成功，0-失败
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_TTS_Stop();

        /*==================================本地接口函数==============================*/
        //调用平台命令复位，1-成功，0-失败
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_SYS_Reset();

        //调用平台命令开浮窗，调用后返回1-成功，0-失败
        //WinID:窗口ID，FileID：节目文件ID
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_TWIN_DisFile(int WinID, int FileID);

        //动态显示文本，1-成功，0-失败
        //WinID:窗口ID，EnterMode:进场方式	EnterSpeed:进场速度	DelayMode:停留方式	DelayTime:停留时间	EixtMode:出场方式	EixtSpeed:出场速度	FontIndex:字体选择	TextColor:文本颜色	BkColor:背景颜色	DisTimes:播放次数
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern byte DUCP_HOST_TWIN_DisText(int WinID, byte* pText, int EnterMode, int EnterSpeed, int DelayMode, int DelayTime, int EixtMode, int EixtSpeed, int FontIndex, int TextColor, int BkColor, int DisTimes);

        //调用平台命令创建浮窗，1-成功，0-失败
        ///<summary>WinID:窗口ID,1~32_x0:起始处x坐标,0~383_y0:起始处y坐标,0~95_xSize:窗口水平尺寸0,0~383_ySize:窗口垂直尺寸</summary>
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_TWIN_Create(int WinID, int Stile, int x0, int y0, int xSize, int ySize);

        //清除可变单行文本窗节目
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_TWIN_DelFile(int WinID, int FileID);

        //删除文本窗
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_TWIN_Del(int WinID);

        //删除图片窗口(注意：需要先创建播图片节目)
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_PIC_Del(int WinID);

        /*
           函数功能：set the color index of pen
           输入参数：Color 颜色索引
                     值为：BLACK , RED , GREEN , YELLOW ,
                           BLUE  , MAGENT , CYAN , WHITE , GRAY
           加载平台：所有平台
           返回值类型：byte
           返回值说明：1-成功 0-失败
        */
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_2D_SetColor(int Color);

        /*
           函数功能：fill rectangle with current color
           输入参数：左上角坐标（x0，y0）
                     右下角坐标（x1，y1）
           加载平台：所有平台
           返回值类型：byte
           返回值说明：1-成功 0-失败
        */
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_2D_FillRect(int x0, int y0, int x1, int y1);

        /*
           函数功能：系统图标
           输入参数：左上起始坐标，数量、大小，图标索引
           加载平台：所有平台
           返回值类型：byte
           返回值说明：1-成功 0-失败
        */
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_2D_DrawSysIcon(int x0, int y0, int Num, int Denom, int IconIndex);


        ///<summary>创建图片显示窗,播图片节目前必须先播此功能函数</summary>
        ///<param name="WinID">窗口ID最大有效值256</param>
        ///<param name="x0">窗口左上角的X坐标0~1024</param>
        ///<param name="y0">窗口左上角的y坐标0~2048</param>
        ///<param name="xSize">窗口的x值0~1024</param>
        ///<param name="ySize">窗口的y值0~2048</param>
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_PIC_Create(int WinID, int x0, int y0, int xSize, int ySize);

        ///<summary>添加图片节目,播放前必须先创建图片窗口</summary>
        ///<param name="WinID">窗口ID</param>
        ///<param name="FID">图片节目文件ID</param>
        ///<param name="EnterMode">入场方式</param>
        ///<param name="EnterSpeed">入场速度0~255</param>
        ///<param name="StopMode">停留方式</param>
        ///<param name="StopTime">停留时间0~255</param>
        ///<param name="ExitMode">退场方式</param>
        ///<param name="ExitSpeed">退场速度0~255</param>
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern byte DUCP_HOST_PIC_Add(int WinID, int FID, byte EnterMode, byte EnterSpeed, byte StopMode, byte StopTime, byte ExitMode, byte ExitSpeed);




        /*
             函数功能：更新文屏的系统时间
             输入参数：包括年，月，日，星期，小时，分，秒
             加载平台：所有平台
             返回值类型：byte
             返回值说明：1-成功 0-失败
        */
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_SYS_UpdateTime(Int16 Year, byte Month, byte Day, byte Week, byte Hour, byte Minute, byte Second);

        //修改屏显端口
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte DUCP_HOST_SYS_SetPort(int port);

        /*文件名不能一致，1-FileID最大15，2-图片文件中，文本(pText不能有变量符)i.e.{`H}(# of char <= 64)，3-前景颜色、背景颜色 i.e.{3:7}*/
        [DllImport("DUCP.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern byte DUCP_HOST_TWIN_DownTextFile(int WinID, int FileID, byte* pText, int EnterMode, int EnterSpeed, int DelayMode, int DelayTime, int EixtMode, int EixtSpeed, int FontIndex, int TextColor, int BkColor);

        #endregion

        #endregion
        private UdpClient DUCP_NetSocket;
        private IPEndPoint RPoint = null, TPoint = null;
        private IPAddress DeviceIP;

        int volume = 10;
        public enum PlayMode { temporary = 0, download = 1, delete = 2, readBuffer=3, audio = 4 };

        #region constructor
        public unsafe BroadcastBoard(string ip, int port, int volume = 10)
        {
            DeviceIP = IPAddress.Parse(ip);
            RPoint = new IPEndPoint(DeviceIP, port);
            TPoint = new IPEndPoint(DeviceIP, port);
            cbDuCP_dataout = new cbDUCP_DataOutType(cbDUCP_DataOut);
            MB_STK_SetOutCallback(cbDuCP_dataout);
            DUCP_NetSocket = new UdpClient();
            this.volume = volume;
            DUCP_HOST_SYS_SetVol(volume);
        }

        #endregion

        #region dll callback
        /*dll文件外输出回调函数，判断数据是否合法*/
        private unsafe byte cbDUCP_DataOut(byte* Data, int Size)
        {
            // Runs synchronously on whatever thread made the DUCP call: sends the driver's
            // outgoing frame over UDP, waits up to about 10 seconds for one reply datagram, then
            // passes that reply back into the driver through MB_STK_In and returns its result.
            sbyte r = 0;
            bool received = false;
            // The send buffer is fixed at 256 bytes, so a Size above 256 throws
            // IndexOutOfRangeException in the copy loop.
            byte[] t_data = new byte[256],RxBuff=new byte[0];
            for (int i = 0; i < Size; i++)
            {
                t_data[i] = Data[i];
            }
            // Request and reply share one socket and one device endpoint, so only one exchange may
            // be in flight at a time.
            DUCP_NetSocket.Send(t_data, Size, TPoint);
            DateTime tsNow = DateTime.Now;
            Task.Factory.StartNew(() => { 
                try
                {
                   
                    // RxBuff is replaced by the received datagram, so its length is the reply
                    // length. If the receive throws, it stays empty, and MB_STK_In gets no bytes.
                    RxBuff = DUCP_NetSocket.Receive(ref RPoint);
                }
                catch (Exception e)
                {
                    Console.WriteLine("接收屏显回复，" + e.Message);
                }
                // This is set even when the receive failed, so an exception ends the wait at once
                // rather than timing out.
                received = true;

            });
            //waiting data
            Task.Factory.StartNew(() => {
                TimeSpan sSpan = DateTime.Now - tsNow;
                // TimeSpan.Seconds is only the seconds component (0-59), not total seconds. The
                // loop relies on exiting near the 10-second mark, with checks spaced by the
                // one-second sleep.
                while (sSpan.Seconds < 10)
                {
                    sSpan = DateTime.Now - tsNow;
                    if (received)
                        break;
                    Thread.Sleep(1000);
                }
                // Closing the socket makes the pending Receive throw, which frees the receive
                // task. A fresh client replaces it so later calls can still send.
                if (!received ) {
                    DUCP_NetSocket.Close();
                    DUCP_NetSocket = new UdpClient();
                    Console.WriteLine("关闭连接");
                }
            }).Wait();
            unsafe
            {
                fixed (byte* ptr = RxBuff)
                {
                    // The driver is told the actual buffer length, which is the reply size after a
                    // successful receive.
                    r = MB_STK_In(ptr, RxBuff.Length);
                }
            }
            // Casting the sbyte to byte keeps the bit pattern, so a driver result of -1 comes back
            // as 255.
            return (byte)r;
        }
        #endregion

        #region general methods

        /// <summary>
        /// 临时字符串显示
        /// </summary>
        /// <param name="strs"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private bool DispString(string[] strs, int time)
        {
            bool r = true;
            // Exactly four entries of strs are read, one per window 0-3. A shorter array throws,
            // and the loop stops at the first line that fails.
            for(int i=0;i<4;i++)
            {
                r =DispString(i, strs[i], time);
                if (!r)
                    break;
            }
            return r;
        }

        /// <summary>
        /// 临时字符串显示，一个窗口
        /// </summary>
        /// <param name="winID"></param>
        /// <param name="str"></param>
        /// <param name="time">停留时间</param>
        /// <returns>屏显是否应答成功</returns>
        private unsafe bool DispString(int winID, string str, int time)
        {
            // The driver reads the text up to its first zero byte. The show arguments are those
            // DownloadString stores plain text with, time is the stay time, and it is shown once.
            byte[] bytes = Encoding.Default.GetBytes(str + "\0");
            fixed (byte* ptr = bytes)
            {
                return DUCP_HOST_TWIN_DisText(winID, ptr, 21, 1, 2, time, 21, 1, 3, 255, 0, 1) == 1;
            }
        }

        /// <summary>
        /// 下载字符串
        /// </summary>
        /// <param name="winID"></param>
        /// <param name="str"></param>
        /// <param name="index"></param>
        private unsafe void DownloadString(int winID, string str, int index)
        {
            byte[] bytes = null;
            if (str.Equals("time"))
            {
                // Backtick codes are device-side variables expanded when shown. Time and date get
                // their own delay-mode argument (8 and 9) instead of the 2 used for plain text.
                bytes = Encoding.Default.GetBytes("`H:`N:`S\0");
                fixed (byte* ptr = bytes)
                {
                    // FileID is clamped to 0-15 because the device keeps at most 16 files per
                    // window. For example, index 20 stores to file 15 and -3 stores to file 0.
                    DUCP_HOST_TWIN_DownTextFile(winID, (index >= 0 ? (index <= 15 ? index : 15) : 0), ptr, 21, 1, 8, 255, 21, 1, 3, 255, 0);
                }
            }
            else if (str.Equals("date"))
            {
                bytes = Encoding.Default.GetBytes("`M月`D日\0");
                fixed (byte* ptr = bytes)
                {
                    DUCP_HOST_TWIN_DownTextFile(winID, (index >= 0 ? (index <= 15 ? index : 15) : 0), ptr, 21, 1, 9, 255, 21, 1, 3, 255, 0);
                }
            }
            else
            {
                bytes = Encoding.Default.GetBytes(str + "\0");
                fixed (byte* ptr = bytes)
                {
                    DUCP_HOST_TWIN_DownTextFile(winID, (index >= 0 ? (index <= 15 ? index : 15) : 0), ptr, 21, 1, 2, 255, 21, 1, 3, 255, 0);
                }
            }
        }

        /// <summary>
        /// 一个窗内显示 不同内容
        /// byte winid, byte| fileid, byte frame no. ,----- the name of file,the same one file name is prohibited
        /// can't down the same-name file
        /// </summary>
        /// <param name="winID"></param>
        /// <param name="strs"></param>
        private void DownloadString(int winID, string[] strs)
        {
            // Stops at the first empty string, so later entries are never downloaded. Each entry's
            // array position becomes its file ID, capped at 16 entries.
            for (int i = 0; i < Math.Min(16, strs.Length) && strs[i] != ""; i++)
                DownloadString(winID, strs[i], i);

        }

        /// <summary>
        /// 从缓冲中播放
        /// 区分第几个
        /// </summary>
        /// <param name="winID"></param>
        /// <param name="fileID"></param>
        private void DispDownStr(int winID, int fileID)
        {
            DUCP_HOST_TWIN_DisFile(winID, fileID);
        }

        #region tts
        /// <summary>
        /// 播放音频
        /// </summary>
        /// <param name="str"></param>
        private unsafe void AudioPlay(string str)
        {
            try
            {
                byte[] bytes = Encoding.Default.GetBytes(str + "\0");
                fixed (byte* ptr = bytes)
                {
                    // Any speech already playing is stopped first, so the new text replaces it
                    // instead of queuing.
                    DUCP_HOST_TTS_Stop();
                    DUCP_HOST_TTS_Play(ptr, 1);
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        #endregion

        /// <summary>
        /// 删除【文件名】
        /// </summary>
        /// <param name="winID"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        private void DelFile(int winID, int startIndex, int endIndex)
        {
            // Only windows 0-3, the ones Refresh creates, are touched. Other IDs are silently
            // ignored.
            if(winID>=0&&winID<4)
            for (int i = (startIndex >= 0 ? startIndex : 0); i < (endIndex >= 16 ? 16 : endIndex); i++)
            {
                DUCP_HOST_TWIN_DelFile(winID, i);
            }

        }


        /// <summary>
        /// CRC冗余校验值
        /// </summary>
        /// <param name="crcbuf"></param>
        /// <returns></returns>
        private static byte[] CRC16(byte[] crcbuf)
        {

            int check, crclen = crcbuf.Length;
            byte[] outdata = new byte[2];

            // This is CRC-16 with init 0xFFFF and reflected polynomial 0xA001, the Modbus variant,
            // processed bit by bit least significant first.
            check = 0xFFFF;
            for (int i = 0; i < crclen; i++)
            {
                check = check ^ crcbuf[i];

                for (byte n = 0; n < 8; n++)
                {
                    int ch = check & 0x0001;
                    check = check >> 1;
                    check = check & 0x7FFF;

                    if (ch == 1)
                        check = check ^ 0xA001;
                    check = check & 0xFFFF;
                }
            }

            // The result is stored low byte first. For example, a CRC of 0x17E6 gives {0xE6,
            // 0x17}.
            outdata[1] = (byte)((check >> 8) & 0xff);
            outdata[0] = (byte)(check & 0xff);
            return outdata;
        }



        #endregion
        #region public methos

        /// <summary>
        /// 更新时间
        /// </summary>
        public void UpdateTime()
        {
            DateTime now = DateTime.Now;
            // DayOfWeek is cast directly, so Sunday is sent as 0 and Saturday as 6.
            DUCP_HOST_SYS_UpdateTime((Int16)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.DayOfWeek, (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
        }


        public void Refresh()
        {
            // Windows are deleted before they are recreated, so any previous layout and its stored
            // files are dropped first.
            DUCP_HOST_TWIN_Del(0);
            DUCP_HOST_TWIN_Del(1);
            DUCP_HOST_TWIN_Del(2);
            DUCP_HOST_TWIN_Del(3);
            // Four 64x16 windows are stacked at y = 0, 16, 32 and 48, one per text line. The
            // second argument is the Stile value.
            DUCP_HOST_TWIN_Create(0, 0, 0, 0, 64, 16);
            DUCP_HOST_TWIN_Create(1, 0, 0, 16, 64, 16);
            DUCP_HOST_TWIN_Create(2, 0, 0, 32, 64, 16);
            DUCP_HOST_TWIN_Create(3, 0, 0, 48, 64, 16);
        }

        /// <summary>
        /// 音量调节
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="vol"></param>
        public void VolumeControl(int offset, out int vol)
        {
            // The offset counts from the stored volume and the result is clamped to 0-50 like the
            // single-argument overload.
            VolumeControl(volume + offset);
            vol = volume;
        }

        /// <summary>
        /// 音量设置
        /// </summary>
        /// <param name="vol">音量范围0~50</param>
        public void VolumeControl(int vol)
        {
            // The value is clamped to 0-50 and kept for the offset overload. For example, 70
            // becomes 50 and -5 becomes 0.
            volume = vol >= 0 ? (vol <= 50 ? vol : 50) : 0;
            DUCP_HOST_SYS_SetVol(volume);

        }





        /// <summary>
        /// 重启
        /// </summary>
        public void Restart()
        {
            DUCP_HOST_SYS_Reset();
        }


        /// <summary>
        /// IP地址设置
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public unsafe void IpConfig(string ip, int port)
        {
            IPAddress ipaddress = null;
            try
            {
                ipaddress = IPAddress.Parse(ip);
                if (ipaddress != null)
                {

                    try
                    {
                        // This frame is hand-built and bypasses the driver's encoders. Bytes 6-9
                        // take the IPv4 address, and bytes 10-11 take the CRC over bytes 0-9. The
                        // trailing bytes written here are overwritten.
                        byte[] senddata = { 0, 0x64, 0xFF, 0xFF, 0x08, 0x04, 0, 0, 0, 0, 0xE6, 0x17 };
                        
                        byte[] addressBytes=ipaddress.GetAddressBytes();
                        // An IPv6 address yields 16 bytes and overflows the 12-byte frame. The
                        // exception is caught below, and the port is then left as it is.
                        addressBytes.CopyTo(senddata, 6);

                        byte[] crccache = new byte[10];
                        Array.Copy(senddata, crccache, 10);
                        byte[] outcache = CRC16(crccache);
                        Array.Copy(outcache, 0, senddata, 10, 2);           //为发送数据添加CRC校验值
                        fixed (byte* ptr = senddata)
                        {
                            // The frame is sent through the same path as driver output, so it
                            // waits for a reply that is then handed to MB_STK_In.
                            cbDUCP_DataOut(ptr, 12);        //传送校验值
                        }

                        

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        return;
                    }
                    // The port change goes to the device, but this object keeps the old IP and
                    // port endpoints for later traffic.
                    DUCP_HOST_SYS_SetPort(port);


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 按模式显示、下载、删除或播报
        /// </summary>
        /// <param name="winID">0-1~15 窗口ID</param>
        /// <param name="mode"></param>
        /// <param name="str">显示或播报的文本</param>
        /// <param name="time"></param>
        public void Play(int winID, PlayMode mode, string str, int time = 0, int fieldID = 0, int startIndex = 0, int endIndex = 0)
        {


            // Only winID, str, time, fieldID and the index pair relevant to the chosen mode are
            // used. Modes outside the enum do nothing.
            switch (mode)
            {
                case PlayMode.temporary:
                    DispString(winID, str, time);

                    break;
                case PlayMode.download:
                    DownloadString(winID,  str, fieldID);
                    break;
                case PlayMode.readBuffer:
                    DispDownStr(winID,fieldID);
                        break;
                case PlayMode.delete:
                    DelFile(winID, startIndex, endIndex);
                    break;
                case PlayMode.audio:
                    AudioPlay(str);
                    break;


            }

        }


        #endregion
    }





}
