using System;
using System.Runtime.InteropServices;

/// <summary>
/// GM 指令协议体 (ProtoDef.GMCommand): cmd 是 UTF-8 指令文本, 定长 CMD_SIZE 字节 (不足补 0),
/// len 是指令的字符数.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GameMangerCommand
{
    public const int CMD_SIZE = 255;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = CMD_SIZE)]
    private byte[] m_cmd;
    public byte len;

    public byte[] cmd
    {
        get { return m_cmd; }
        set
        {
            m_cmd = new byte[CMD_SIZE];
            Array.Copy(value, m_cmd, Math.Min(value.Length, CMD_SIZE));
        }
    }
}
