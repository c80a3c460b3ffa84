/* Stand-in for DUCP.dll, the board maker's native driver of the LED text and voice board, which
 * can't be had: only the functions BroadcastBoard calls. Each DUCP_HOST_ call encodes its arguments
 * into one frame, hands it to the out callback (which sends it to the board) and returns what the
 * callback returns. A frame is 0x00 0x64 0xFF 0xFF, a command byte, the data length, the data, then
 * the CRC-16 (Modbus) over all before it, low byte first. Small numbers take one byte, coordinates,
 * the year and the port two (low byte first); a text runs to its first zero byte and is cut where
 * the frame would pass 256 bytes. The board answers with a frame of the same command whose one data
 * byte is 1 when it took the command. */
#include <stdint.h>

enum {
    CMD_SET_VOL = 0x01, CMD_RESET = 0x02, CMD_UPDATE_TIME = 0x03, CMD_SET_PORT = 0x09,
    CMD_TWIN_CREATE = 0x10, CMD_TWIN_DEL = 0x11, CMD_TWIN_DIS_TEXT = 0x12,
    CMD_TWIN_DOWN_TEXT_FILE = 0x13, CMD_TWIN_DIS_FILE = 0x14, CMD_TWIN_DEL_FILE = 0x15,
    CMD_TTS_PLAY = 0x20, CMD_TTS_STOP = 0x21
};

typedef uint8_t (*out_callback)(uint8_t *data, int size);

static out_callback out;
static uint8_t frame[256];
static int length;

static uint16_t crc16(const uint8_t *data, int size)
{
    uint16_t crc = 0xFFFF;
    for (int i = 0; i < size; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

static void begin(uint8_t command)
{
    frame[0] = 0x00; frame[1] = 0x64; frame[2] = 0xFF; frame[3] = 0xFF;
    frame[4] = command;
    length = 6;
}

static void put8(int value)
{
    if (length < (int)sizeof frame - 2)
        frame[length++] = (uint8_t)value;
}

static void put16(int value)
{
    put8(value & 0xFF);
    put8((value >> 8) & 0xFF);
}

static void put_text(const uint8_t *text)
{
    while (text && *text)
        put8(*text++);
}

static uint8_t send(void)
{
    frame[5] = (uint8_t)(length - 6);
    uint16_t crc = crc16(frame, length);
    frame[length++] = crc & 0xFF;
    frame[length++] = crc >> 8;
    return out ? out(frame, length) : 0;
}

void MB_STK_SetOutCallback(out_callback callback)
{
    out = callback;
}

/* 1 for a well-formed acknowledgement, 0 for anything else. */
int8_t MB_STK_In(uint8_t *data, int size)
{
    if (size != 9 || data[0] != 0x00 || data[1] != 0x64 || data[2] != 0xFF || data[3] != 0xFF || data[5] != 1)
        return 0;
    uint16_t crc = crc16(data, 7);
    return data[7] == (crc & 0xFF) && data[8] == (crc >> 8) && data[6] == 1;
}

uint8_t DUCP_HOST_SYS_SetVol(int vol)
{
    begin(CMD_SET_VOL); put8(vol);
    return send();
}

uint8_t DUCP_HOST_SYS_Reset(void)
{
    begin(CMD_RESET);
    return send();
}

uint8_t DUCP_HOST_SYS_UpdateTime(int16_t year, uint8_t month, uint8_t day, uint8_t week, uint8_t hour, uint8_t minute, uint8_t second)
{
    begin(CMD_UPDATE_TIME); put16(year);
    put8(month); put8(day); put8(week); put8(hour); put8(minute); put8(second);
    return send();
}

uint8_t DUCP_HOST_SYS_SetPort(int port)
{
    begin(CMD_SET_PORT); put16(port);
    return send();
}

uint8_t DUCP_HOST_TWIN_Create(int win_id, int stile, int x0, int y0, int x_size, int y_size)
{
    begin(CMD_TWIN_CREATE); put8(win_id); put8(stile);
    put16(x0); put16(y0); put16(x_size); put16(y_size);
    return send();
}

uint8_t DUCP_HOST_TWIN_Del(int win_id)
{
    begin(CMD_TWIN_DEL); put8(win_id);
    return send();
}

static void put_show(int enter_mode, int enter_speed, int delay_mode, int delay_time, int exit_mode,
                     int exit_speed, int font_index, int text_color, int bk_color)
{
    put8(enter_mode); put8(enter_speed); put8(delay_mode); put8(delay_time);
    put8(exit_mode); put8(exit_speed); put8(font_index); put8(text_color); put8(bk_color);
}

uint8_t DUCP_HOST_TWIN_DisText(int win_id, uint8_t *text, int enter_mode, int enter_speed, int delay_mode,
                               int delay_time, int exit_mode, int exit_speed, int font_index, int text_color,
                               int bk_color, int dis_times)
{
    begin(CMD_TWIN_DIS_TEXT); put8(win_id);
    put_show(enter_mode, enter_speed, delay_mode, delay_time, exit_mode, exit_speed, font_index, text_color, bk_color);
    put8(dis_times); put_text(text);
    return send();
}

uint8_t DUCP_HOST_TWIN_DownTextFile(int win_id, int file_id, uint8_t *text, int enter_mode, int enter_speed,
                                    int delay_mode, int delay_time, int exit_mode, int exit_speed, int font_index,
                                    int text_color, int bk_color)
{
    begin(CMD_TWIN_DOWN_TEXT_FILE); put8(win_id); put8(file_id);
    put_show(enter_mode, enter_speed, delay_mode, delay_time, exit_mode, exit_speed, font_index, text_color, bk_color);
    put_text(text);
    return send();
}

uint8_t DUCP_HOST_TWIN_DisFile(int win_id, int file_id)
{
    begin(CMD_TWIN_DIS_FILE); put8(win_id); put8(file_id);
    return send();
}

uint8_t DUCP_HOST_TWIN_DelFile(int win_id, int file_id)
{
    begin(CMD_TWIN_DEL_FILE); put8(win_id); put8(file_id);
    return send();
}

uint8_t DUCP_HOST_TTS_Play(uint8_t *text, uint8_t opt)
{
    begin(CMD_TTS_PLAY); put8(opt); put_text(text);
    return send();
}

uint8_t DUCP_HOST_TTS_Stop(void)
{
    begin(CMD_TTS_STOP);
    return send();
}
