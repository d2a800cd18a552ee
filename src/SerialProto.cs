using System.Runtime.InteropServices;

/// <summary>
/// 自定义控制器帧头 (5 字节): 0xA5, 数据长度, 序列号, 前 4 字节的 CRC8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FrameHeader
{
    public byte sof;
    public ushort datalen;
    public byte seq;
    public byte crc8;
}

/// <summary>
/// 遥控器帧头 (4 字节): 0x5A, 数据长度 (命令前缀 + 数据), 协议版本, 前 3 字节的 CRC8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CommonHeader_V1
{
    public byte hdr_flag;
    public byte length;
    public byte protocol_version;
    public byte crc8;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct Data_Body_Prefix
{
    public ushort cmd_id;
    public ushort sequence_number;
}

/// <summary>
/// 遥控器输入状态 (0x0304): 鼠标每帧移动量, 左右键, 键盘位 (RobotInput.Keys 的顺序, 第 0 位为 W).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct Input_Device_Status_RC
{
    public short mouse_x;
    public short mouse_y;
    public byte left_button_down;
    public byte right_button_down;
    public ushort keyboard_value;
}

//V1 帧长度与版本: 低 10 位 Length (整帧字节数), 高 6 位 Version
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BRIREREL_PRO_VER_LEN_T
{
    ushort bits;
    public ushort Length
    {
        get { return (ushort)(bits & 0x3FF); }
        set { bits = (ushort)((bits & 0xFC00) | (value & 0x3FF)); }
    }
    public byte Version
    {
        get { return (byte)(bits >> 10); }
        set { bits = (ushort)((bits & 0x3FF) | ((value & 0x3F) << 10)); }
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_V1_SOF_VERSION
{
    public byte flag;
    public BRIREREL_PRO_VER_LEN_T v1;
}

//模块地址: 低 5 位类型, 高 3 位编号
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BRIREREL_PRO_MOUDLE_T
{
    byte bits;
    public byte Moudle_Type
    {
        get { return (byte)(bits & 0x1F); }
        set { bits = (byte)((bits & 0xE0) | (value & 0x1F)); }
    }
    public byte Moudle_Id
    {
        get { return (byte)(bits >> 5); }
        set { bits = (byte)((bits & 0x1F) | ((value & 0x07) << 5)); }
    }
}

//命令类型: 低 5 位 Cmd_Type, 2 位 Cmd_Ack, 最高位 Encrypt_Type
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BRIREREL_PRO_CMD_TYPE_T
{
    byte bits;
    public byte Cmd_Type
    {
        get { return (byte)(bits & 0x1F); }
        set { bits = (byte)((bits & 0xE0) | (value & 0x1F)); }
    }
    public byte Cmd_Ack
    {
        get { return (byte)((bits >> 5) & 0x03); }
        set { bits = (byte)((bits & 0x9F) | ((value & 0x03) << 5)); }
    }
    public byte Encrypt_Type
    {
        get { return (byte)(bits >> 7); }
        set { bits = (byte)((bits & 0x7F) | ((value & 0x01) << 7)); }
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BRIREREL_PRO_CMD_T
{
    public byte Cmd_Set;
    public ushort Cmd_Id;
}

/// <summary>
/// V1 帧头 (12 字节), 后接数据和整包 CRC16; crc8 只校验 sof.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct T_V1_HEADER
{
    public T_V1_SOF_VERSION sof;
    public byte crc8;
    public BRIREREL_PRO_MOUDLE_T sender;
    public BRIREREL_PRO_MOUDLE_T receiver;
    public ushort seqnum;
    public BRIREREL_PRO_CMD_TYPE_T cmd_type;
    public BRIREREL_PRO_CMD_T cmd_set_id;
}

/// <summary>
/// 图传模块上报的链路状态 (V1 命令 LINK_STATUS). tx_connect 为 4 表示已连接.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct VideoLinkStatus
{
    public byte tx_connect;
    public byte freq;
    public byte country_code;
    public float speed_rate;   //Mbps
}

public struct CmdId
{
    public byte cmd_set;
    public ushort cmd_id;
}

/// <summary>
/// 客户端协议号与图传 V1 命令 (命令集 9) 的对应.
/// </summary>
public static class Video2019ProtoIDConvertor
{
    public const byte CMD_SET = 9;
    public const ushort CUSTOM_DATA = 0x01;   //机器人自定义数据 (双向)
    public const ushort LINK_STATUS = 0x02;   //模块 -> 客户端
    public const ushort AUTO_IP = 0x03;       //客户端 -> 模块, 1 字节开关
    public const ushort NDI_SAVER = 0x04;     //客户端 -> 模块, 1 字节开关

    public static CmdId GetVideoCmdID(int protoid)
    {
        CmdId cmd = new CmdId();
        cmd.cmd_set = CMD_SET;
        cmd.cmd_id = protoid == ProtoDef.CMD_ID_SEND_CUSTOM_DATA ? CUSTOM_DATA : (ushort)protoid;
        return cmd;
    }
}
