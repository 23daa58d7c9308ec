// Stand-in for the game's servers: the CDN's files, made for real: the .core encoding of the assemblies,
// the config zips, the file list with MD5s, and a small PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Cdn
    {
        /// <summary>The positions the client removes bytes at (descending) before decrypting.</summary>
        public static readonly int[] Locations = { 1, 12, 50, 99, 125, 129, 188, 199 };

        /// <summary>The client's secret key string; DES uses the UTF-8 bytes of its first 8 characters.</summary>
        public const string SecretKey = "SECRET_KEY_PLACEHOLDER_32_BYTES_";

        /// <summary>The int whose little-endian bytes are the first four inserted bytes (the client's GetInsertData).</summary>
        public const int InsertData = 20240601;

        /// <summary>
        /// Encodes an assembly as the client reads a .core file: DES-ECB with zero padding, then a byte inserted
        /// at each of Locations in ascending order (the client removes them in descending order, then decrypts).
        /// </summary>
        public static byte[] EncodeCore(byte[] assembly)
        {
            byte[] enc;
            using (DES des = DES.Create())
            {
                des.Key = Encoding.UTF8.GetBytes(SecretKey.Substring(0, 8));
                enc = des.EncryptEcb(assembly, PaddingMode.Zeros);
            }
            if (enc.Length < Locations[Locations.Length - 1])
                throw new ArgumentException("assembly too small to hold the inserted bytes");
            byte[] insertInt = BitConverter.GetBytes(InsertData);
            if (!BitConverter.IsLittleEndian) Array.Reverse(insertInt);
            List<byte> list = new List<byte>(enc);
            for (int i = 0; i < Locations.Length; i++)
            {
                byte b = i < 4 ? insertInt[i] : (byte)(0xA0 + i);
                list.Insert(Locations[i], b);
            }
            return list.ToArray();
        }

        public static string Md5Hex(byte[] bytes)
        {
            return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }

        /// <summary>A zip (deflated, unencrypted entries, fixed timestamps) of name/text pairs.</summary>
        public static byte[] Zip(params string[] namesAndTexts)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    for (int i = 0; i + 1 < namesAndTexts.Length; i += 2)
                    {
                        ZipArchiveEntry e = zip.CreateEntry(namesAndTexts[i], CompressionLevel.Optimal);
                        e.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (Stream s = e.Open())
                        {
                            byte[] b = Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
                            s.Write(b, 0, b.Length);
                        }
                    }
                }
                return ms.ToArray();
            }
        }

        public static byte[] GameBaseConfigZip()
        {
            return Zip(
                "ClientConfig.txt", "{\"version\":\"1.0.0\",\"language\":\"DEV\",\"heartBeatSeconds\":10}",
                "FunctionOpen.txt", "{\"functions\":[{\"id\":1,\"name\":\"chat\",\"open\":1},{\"id\":2,\"name\":\"shop\",\"open\":0}]}");
        }

        public static byte[] GameWordsConfigZip()
        {
            return Zip(
                "RandomNameWords.txt", "{\"first\":[\"Red\",\"Iron\",\"Swift\"],\"last\":[\"Tiger\",\"Panther\",\"Hammer\"]}");
        }

        /// <summary>The BaseConfig.txt list: [{name, md5, size}] for the base config zip, main_dll, the words zip.</summary>
        public static string BaseConfig(byte[] baseZip, byte[] mainDllCore, byte[] wordsZip)
        {
            JsonArray a = new JsonArray
            {
                Entry("game_base_config", baseZip),
                Entry("main_dll", mainDllCore ?? new byte[0]),
                Entry("game_words_config", wordsZip),
            };
            return a.ToJsonString();
        }

        private static JsonObject Entry(string name, byte[] bytes)
        {
            return new JsonObject
            {
                ["name"] = name,
                ["md5"] = Md5Hex(bytes),
                ["size"] = bytes.Length.ToString(),
            };
        }

        /// <summary>A solid-colour RGB PNG, written by hand (zlib via ZLibStream, CRC32 per chunk).</summary>
        public static byte[] Png(int width, int height, byte r, byte g, byte b)
        {
            byte[] raw = new byte[height * (1 + width * 3)];
            int p = 0;
            for (int y = 0; y < height; y++)
            {
                raw[p++] = 0; // filter: none
                for (int x = 0; x < width; x++) { raw[p++] = r; raw[p++] = g; raw[p++] = b; }
            }
            byte[] idat;
            using (MemoryStream z = new MemoryStream())
            {
                using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
                idat = z.ToArray();
            }
            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width);
            WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 2;  // colour type: RGB
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                Chunk(ms, "IHDR", ihdr);
                Chunk(ms, "IDAT", idat);
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            byte[] c = new byte[4];
            WriteBE(c, 0, crc);
            s.Write(c, 0, 4);
        }

        private static uint[] crcTable;

        private static uint Crc32(byte[] data, int off, int len, uint crc)
        {
            if (crcTable == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = off; i < off + len; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static void WriteBE(byte[] b, int off, uint v)
        {
            b[off] = (byte)(v >> 24); b[off + 1] = (byte)(v >> 16); b[off + 2] = (byte)(v >> 8); b[off + 3] = (byte)v;
        }
    }
}
