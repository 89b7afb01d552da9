/*
 * Converts strings to Base64 text of their AES encryption and back, using one static UTF-8 key,
 * ECB mode and PKCS7 padding. Encrypt and Decrypt build identical cipher settings, so their
 * outputs round-trip under that key.
 */
using System.Text;
using System.Security.Cryptography;
using System;
using UnityEngine;

public class AESUtil
{
    // 密钥
    static string key = "REPLACE_WITH_32_BYTE_AES_KEY_000";
    public static string Encrypt(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return null;
        }
        Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

        RijndaelManaged rm = new RijndaelManaged
        {
            Key = Encoding.UTF8.GetBytes(key),
            Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7
        };

        ICryptoTransform cTransform = rm.CreateEncryptor();
        // PKCS7 pads to whole 16-byte blocks: a 5-byte input gives 16 bytes, and a 16-byte input
        // gives 32.
        Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    public static string Decrypt(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return null;
        }
        // Input that isn't valid Base64 throws FormatException here.
        Byte[] toDecryptArray = Convert.FromBase64String(str);

        RijndaelManaged rm = new RijndaelManaged
        {
            Key = Encoding.UTF8.GetBytes(key),
            Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7
        };

        ICryptoTransform cTransform = rm.CreateDecryptor();
        Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
        return Encoding.UTF8.GetString(resultArray);
    }
}
