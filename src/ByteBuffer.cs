/*
 * Builds a big-endian frame by appending bytes to a list, and reads 16- and 32-bit integers back
 * from the front through a cursor. Reading never removes bytes, so Length and ToByteArray still
 * cover everything pushed.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 网络帧的字节缓冲 按网络字节序(大端)写入，从头部读出
/// </summary>
public class ByteBuffer
{
    private List<byte> bytes;
    /// <summary>
    /// Index of the next byte to pop; it starts at 0 and only grows.
    /// </summary>
    private int readPos;

    public ByteBuffer(int capacity)
    {
        bytes = new List<byte>(capacity);
    }

    /// <summary> 已写入的字节数(读出不减少) </summary>
    public int Length
    {
        get { return bytes.Count; }
    }

    public void PushInt16(short value)
    {
        bytes.Add((byte)(value >> 8));
        bytes.Add((byte)value);
    }

    public void PushInt(int value)
    {
        bytes.Add((byte)(value >> 24));
        bytes.Add((byte)(value >> 16));
        bytes.Add((byte)(value >> 8));
        bytes.Add((byte)value);
    }

    public void PushByteArray(byte[] data)
    {
        bytes.AddRange(data);
    }

    public short PopInt16()
    {
        // Example: the bytes 0xFF,0xFE give 0xFFFE, which the short cast turns into -2.
        short value = (short)((bytes[readPos] << 8) | bytes[readPos + 1]);
        readPos += 2;
        return value;
    }

    public int PopInt()
    {
        int value = (bytes[readPos] << 24) | (bytes[readPos + 1] << 16) | (bytes[readPos + 2] << 8) | bytes[readPos + 3];
        readPos += 4;
        return value;
    }

    public byte[] ToByteArray()
    {
        return bytes.ToArray();
    }
}
