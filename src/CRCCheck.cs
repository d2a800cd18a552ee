/// <summary>
/// 串口帧校验: 查表 CRC8 (多项式 0x31 反射, 初值 0xFF) 与 CRC16 (多项式 0x1021 反射, 初值 0xFFFF)。
/// 头部 CRC8 覆盖其前面的头字节; 整包 CRC16 覆盖其两字节之前的全部数据, 低字节在前。
/// </summary>
public static class CRCCheck
{
    /// <summary>
    /// Entry i is the register after eight reflected shift steps on byte i, so each input byte
    /// costs one lookup in GetCRC8.
    /// </summary>
    static readonly byte[] crc8Table = new byte[256];
    static readonly ushort[] crc16Table = new ushort[256];

    static CRCCheck()
    {
        for (int i = 0; i < 256; i++)
        {
            int c8 = i, c16 = i;
            for (int b = 0; b < 8; b++)
            {
                // The low bit leaves first: when it is set, the shifted value is folded with the
                // reversed polynomial.
                c8 = (c8 & 1) != 0 ? (c8 >> 1) ^ 0x8C : c8 >> 1;
                c16 = (c16 & 1) != 0 ? (c16 >> 1) ^ 0x8408 : c16 >> 1;
            }
            crc8Table[i] = (byte)c8;
            crc16Table[i] = (ushort)c16;
        }
    }

    /// <summary>
    /// Covers data[offset] through data[offset+len-1] with no final XOR, so len 0 returns the
    /// initial 0xFF.
    /// </summary>
    public static byte GetCRC8(byte[] data, int offset, int len)
    {
        byte crc = 0xFF;
        for (int i = offset; i < offset + len; i++)
        {
            // The register is one byte wide, so the looked-up value replaces it entirely and no
            // shift is needed.
            crc = crc8Table[crc ^ data[i]];
        }
        return crc;
    }

    public static ushort GetCRC16(byte[] data, int offset, int len)
    {
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + len; i++)
        {
            // Only the low byte meets the input byte; the high byte shifts down and is combined
            // with the table entry.
            crc = (ushort)((crc >> 8) ^ crc16Table[(crc ^ data[i]) & 0xFF]);
        }
        return crc;
    }
}

//自定义控制器串口 (0xA5 帧)
public static class CRCCheck_StudentSerialPort
{
    /// <summary>
    /// Always starts at index 0 of data.
    /// </summary>
    public static byte GetCRC8(byte[] data, int len) { return CRCCheck.GetCRC8(data, 0, len); }
    public static ushort GetCRC16(byte[] data, int len) { return CRCCheck.GetCRC16(data, 0, len); }
}

//图传串口 (V1 0x55 帧)
public static class CRCCheck_VideoSerialPort
{
    public static byte GetCRC8(byte[] data, int len) { return CRCCheck.GetCRC8(data, 0, len); }
    public static ushort GetCRC16(byte[] data, int len) { return CRCCheck.GetCRC16(data, 0, len); }
}
