using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES with a 256-bit key hashed from the key string. Each call to Encrypt makes a new random IV,
/// which is kept in front of the cipher text, and the whole is returned as Base64.
/// </summary>
public static class EncryptionHelper
{
    public static string Encrypt(string plainText, string key)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = DeriveKey(key);
            aes.GenerateIV();

            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);

            byte[] data = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, data, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, data, aes.IV.Length, cipher.Length);

            return Convert.ToBase64String(data);
        }
    }

    /// <summary>
    /// Throws when the text is not Base64 or was encrypted with another key.
    /// </summary>
    public static string Decrypt(string cipherText, string key)
    {
        byte[] data = Convert.FromBase64String(cipherText);

        using (Aes aes = Aes.Create())
        {
            aes.Key = DeriveKey(key);

            int ivLength = aes.BlockSize / 8;
            byte[] iv = new byte[ivLength];
            Buffer.BlockCopy(data, 0, iv, 0, ivLength);

            byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);

            return Encoding.UTF8.GetString(plain);
        }
    }

    static byte[] DeriveKey(string key)
    {
        return SHA256.HashData(Encoding.UTF8.GetBytes(key));
    }
}
