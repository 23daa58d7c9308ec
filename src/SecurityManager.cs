/*
 * Symmetric DES and AES helpers keyed by InitData.Instance.secretKey and secretIV, plus routines
 * that strip bytes at fixed positions before DES decryption. The string variants exchange
 * ciphertext as Base64 and the byte variants return raw arrays. The DES byte methods use ECB with
 * zero padding and return null on failure, while the DES string methods use the provider's default
 * mode and rethrow. Data must be decrypted by the counterpart with the same mode, padding and key
 * derivation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
/// <summary>
/// 加密解密管理类
/// </summary>
public class SecurityManager
{
    /// <summary>
    /// 解密密钥 8位
    /// </summary>
    static string key { get { return InitData.Instance.secretKey; } }

    /// <summary>
    /// Used only by the string AES methods. Its UTF-8 bytes must be exactly 16 long, or assigning
    /// IV throws.
    /// </summary>
    static string ivStr { get { return InitData.Instance.secretIV; } }

    /// <summary>
    /// A 16-byte IV shared by the DES and byte-array AES methods. The AES methods need exactly this
    /// length to match Rijndael's default 128-bit block.
    /// </summary>
    private static byte[] ivByte = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>
    /// RemoveObscureAndDecryDll deletes the bytes at these positions, highest first, and
    /// GetInsertData reads the bytes at the first four of them.
    /// </summary>
    private static int[] locations = new int[] { 1, 12, 50, 99, 125, 129, 188, 199 };

    #region DES加密解密算法 string
    /// <summary>
    /// DES算法字符串加密
    /// </summary>
    /// <param name="inputStr">加密字符串</param>
    public static string DesEncrypt(string inputStr)
    {
        byte[] key = null;
        try
        {
            // Only the first 8 characters of the key are used, so a key shorter than 8 characters
            // throws ArgumentOutOfRangeException. Non-ASCII characters would make the key longer
            // than the 8 bytes DES requires.
            key = Encoding.UTF8.GetBytes(SecurityManager.key.Substring(0, 8));
            DESCryptoServiceProvider desCProvider = new DESCryptoServiceProvider();

            byte[] inputByteArray = Encoding.UTF8.GetBytes(inputStr);
            MemoryStream memStream = new MemoryStream();
            CryptoStream crypStream = new CryptoStream(memStream, desCProvider.CreateEncryptor(key, ivByte), CryptoStreamMode.Write);
            crypStream.Write(inputByteArray, 0, inputByteArray.Length);
            crypStream.FlushFinalBlock();
            return Convert.ToBase64String(memStream.ToArray());
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// DES算法字符串解密
    /// </summary>
    /// <param name="inputStr">解密字符串</param>
    public static string DesDecrypt(string inputStr)
    {
        byte[] key = null;
        byte[] inputByteArray = new byte[inputStr.Length];
        try
        {
            key = Encoding.UTF8.GetBytes(SecurityManager.key.Substring(0, 8));
            DESCryptoServiceProvider desCProvider = new DESCryptoServiceProvider();

            // The input must be Base64 from DesEncrypt(string) with the same key. Invalid Base64
            // throws a FormatException, which is rethrown.
            inputByteArray = Convert.FromBase64String(inputStr);
            MemoryStream memStream = new MemoryStream();
            CryptoStream crypStream = new CryptoStream(memStream, desCProvider.CreateDecryptor(key, ivByte), CryptoStreamMode.Write);

            crypStream.Write(inputByteArray, 0, inputByteArray.Length);
            crypStream.FlushFinalBlock();
            Encoding encoding = new UTF8Encoding();
            return encoding.GetString(memStream.ToArray());
        }
        catch (Exception e)
        {
            throw e;
        }
    }
    #endregion

    #region DES加密解密算法 byte[]
    /// <summary>  
    /// DES加密  
    /// </summary>  
    /// <param name="data">待加密字节数组</param>  
    /// <returns>加密后的字节数组</returns>  
    public static byte[] DesEncrypt(byte[] data)
    {
        // The key is derived outside the try block, so a short key throws instead of returning
        // null.
        byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
        byte[] rgbIV = ivByte;
        try
        {
            //DESCryptoServiceProvider,作用是创建加密服务的提供者  
            DESCryptoServiceProvider descryptoServer = new DESCryptoServiceProvider();
            //CipherMode,密码模块：ECB分组，Padding，位数  
            descryptoServer.Mode = CipherMode.ECB;
            // Zero padding rounds the output up to a multiple of 8, so 13 input bytes give 16
            // output bytes. Decryption keeps those padding zeros.
            descryptoServer.Padding = PaddingMode.Zeros;
            MemoryStream mStreamEncrypt = new MemoryStream();
            CryptoStream cStreamEncrypt = new CryptoStream(mStreamEncrypt, descryptoServer.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);

            cStreamEncrypt.Write(data, 0, data.Length);
            cStreamEncrypt.FlushFinalBlock();
            return mStreamEncrypt.ToArray();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns Base64 of the ECB output, or null whenever DesEncrypt failed.
    /// </summary>
    public static string DesEncryptByte(byte[] data)
    {
        byte[] encryptedBytes = DesEncrypt(data);
        if (encryptedBytes != null)
        {
            return Convert.ToBase64String(encryptedBytes);
        }
        return null;
    }

    /// <summary>  
    /// DES解密  
    /// </summary>  
    /// <param name="data">待解密字节数组</param>  
    /// <returns>解密后的字节数组</returns>  
    public static byte[] DesDecrypt(byte[] data)
    {
        // Mirrors DesEncrypt(byte[]), so the output length is a multiple of 8 and any padding
        // zeros stay at its end. Failures are logged and return null, which both byte-stripping
        // callers pass straight on.
        try
        {
            //加密秘钥--随便定义，DES加密秘钥必须为8位  
            byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            //偏移量,一般与待加密字符串统一  
            byte[] rgbIV = ivByte;
            DESCryptoServiceProvider descryptoServer = new DESCryptoServiceProvider();
            descryptoServer.Mode = CipherMode.ECB;
            descryptoServer.Padding = PaddingMode.Zeros;
            MemoryStream mStreamDecrypt = new MemoryStream();
            CryptoStream cStreamDecrypt = new CryptoStream(mStreamDecrypt, descryptoServer.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);

            cStreamDecrypt.Write(data, 0, data.Length);
            cStreamDecrypt.FlushFinalBlock();
            return mStreamDecrypt.ToArray();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return null;
        }
    }
    #endregion

    #region AES加密解密算法 string

    /// <summary>
    /// AES 加密
    /// </summary>
    /// <param name="text">需要加密的字符串</param>
    /// <returns>加密完成后的字符串</returns>
    public static string AESEncrypt(string text)
    {
        // Uses CBC mode with PKCS7 padding and a 128-bit key and block.
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        rDel.KeySize = 128;
        rDel.BlockSize = 128;

        // The UTF-8 key is truncated or zero-filled to 16 bytes: an 8-byte key fills bytes 0 to 7
        // and leaves 8 to 15 as zeros. AESDecrypt(string) must derive its key the same way.
        byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(SecurityManager.key);
        byte[] keyBytes = new byte[16];
        int len = pwdBytes.Length;
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
        System.Array.Copy(pwdBytes, keyBytes, len);
        rDel.Key = keyBytes;

        byte[] ivBytes = Encoding.UTF8.GetBytes(ivStr);
        rDel.IV = ivBytes;

        ICryptoTransform transform = rDel.CreateEncryptor();
        byte[] plainText = Encoding.UTF8.GetBytes(text);
        // PKCS7 always adds padding, so 5 plaintext bytes encrypt to 16 bytes and exactly 16 bytes
        // encrypt to 32.
        byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);

        return Convert.ToBase64String(cipherBytes);

    }

    /// <summary>
    /// AES 解密
    /// </summary>
    /// <param name="text">需要解密的字符串</param>
    /// <returns>解密完成后的字符串</returns>
    public static string AESDecrypt(string text)
    {
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        rDel.KeySize = 128;
        rDel.BlockSize = 128;

        // Invalid Base64 throws a FormatException, and a wrong key or IV normally throws a
        // CryptographicException from TransformFinalBlock.
        byte[] encryptedData = Convert.FromBase64String(text);
        byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(SecurityManager.key);
        byte[] keyBytes = new byte[16];
        int len = pwdBytes.Length;
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
        System.Array.Copy(pwdBytes, keyBytes, len);
        rDel.Key = keyBytes;
        byte[] ivBytes = Encoding.UTF8.GetBytes(ivStr);
        rDel.IV = ivBytes;
        ICryptoTransform transform = rDel.CreateDecryptor();

        byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        return Encoding.UTF8.GetString(plainText);
    }
    #endregion

    #region AES加密解密算法 byte[]
    /// <summary>
    /// AES加密
    /// </summary>
    /// <param name="inputByteArray"></param>
    /// <returns></returns>
    public static byte[] AESEncrypt(byte[] inputByteArray)
    {
        SymmetricAlgorithm aes = Rijndael.Create();
        // Unlike the string variants, the key is used as is, so its UTF-8 length must be 16, 24 or
        // 32 bytes. Rijndael.Create defaults to CBC mode with PKCS7 padding.
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = ivByte;

        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        byte[] ret = ms.ToArray();
        cs.Close();
        ms.Close();
        return ret;
    }

    /// <summary>
    /// AES解密
    /// </summary>
    /// <param name="cipherText"></param>
    /// <returns></returns>
    public static byte[] AESDecrypt(byte[] cipherText)
    {
        SymmetricAlgorithm aes = Rijndael.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = ivByte;

        // PKCS7 plaintext is never longer than its ciphertext, so this buffer is large enough. The
        // read loop runs until Read returns 0, and the resize then trims the unused tail.
        byte[] buffer = new byte[cipherText.Length];
        MemoryStream ms = new MemoryStream(cipherText);
        CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read);
        int read = 0, count;
        while ((count = cs.Read(buffer, read, buffer.Length - read)) > 0) read += count;
        Array.Resize(ref buffer, read);
        cs.Close();
        ms.Close();
        return buffer;
    }
    #endregion

    #region 混淆相关
    /// <summary>
    /// 解除混淆并解密Dll文件
    /// </summary>
    /// <param name="file">加密和混淆后的文件路径</param>
    public static void RemoveObscureAndDecryDll(string file)
    {
        // Positions are removed highest first so the lower positions are not shifted. The
        // remaining bytes go through the ECB DesDecrypt.
        byte[] fileBytes = File.ReadAllBytes(file);
        List<byte> byteList = new List<byte>(fileBytes);
        for (int i = locations.Length - 1; i >= 0; i--)
        {
            byteList.RemoveAt(locations[i]);
        }
        byte[] decryptBytes = DesDecrypt(byteList.ToArray());
        // If the path does not contain the replaced text, savePath equals the input path and the
        // input file is overwritten.
        string savePath = file.Replace("加密和混淆", "解除混淆并解密");
        ResourcesTools.WriteByteToFile(decryptBytes, savePath);
    }

    /// <summary>
    /// 获取插入的数据
    /// </summary>
    /// <param name="oriBytes"></param>
    /// <returns></returns>
    public static int GetInsertData(byte[] oriBytes)
    {
        // Assembles an Int32 from the bytes at the first four positions. BitConverter uses the
        // machine's byte order, which is little-endian on the usual platforms.
        byte[] insertBytes = new byte[4];
        for (int i = 0; i < 4; i++)
        {
            insertBytes[i] = oriBytes[locations[i]];
        }
        return BitConverter.ToInt32(insertBytes, 0);
    }
    #endregion
}
