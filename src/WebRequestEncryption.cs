using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;

/// <summary>
/// Encrypts request params with AES-256-CBC. The OpenSSL variants derive the key and IV from a
/// passphrase and salt the way OpenSSL's MD5-based EVP_BytesToKey does with one iteration.
/// </summary>
public class WebRequestEncryption
{
    public WebRequestEncryption()
    {
        
    }
    
    /// <summary>
    /// The key comes from Rfc2898DeriveBytes with its default settings over a random 32-byte salt,
    /// and the IV is random. Output is base64 of JSON holding mhq (base64 ciphertext), i (hex IV)
    /// and s (hex salt).
    /// </summary>
    public static string AESEncrypt(Dictionary<string, string> paramList, string password)
    {
        var keylen = 256;

        var rng = new RNGCryptoServiceProvider();

        var iv = new byte[16];
        // GetNonZeroBytes excludes zero, so each byte takes one of 255 values.
        rng.GetNonZeroBytes(iv);

        var salt = new byte[32];
        rng.GetNonZeroBytes(salt);

        var Key = new Rfc2898DeriveBytes(password, salt).GetBytes(keylen / 8);
        RijndaelManaged crypt = new RijndaelManaged
        {
            Padding = PaddingMode.PKCS7,
            Mode = CipherMode.CBC,
            KeySize = keylen,
            BlockSize = 128,
            Key = Key,
            IV = iv
        };

        JSONClass json = new JSONClass();
        string cipherText = string.Empty;

        foreach (var param in paramList)
        {
            json.Add(param.Key, new JSONData(param.Value));
        }

        // Params become one flat JSON object of string values. Keys cannot repeat because they
        // come from a dictionary.
        byte[] jsonBytes = Encoding.UTF8.GetBytes(json.ToString());

        using (var encryptor = crypt.CreateEncryptor())
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(jsonBytes, 0, jsonBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // Read after FlushFinalBlock so the padded last block is included.
                    cipherText = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        JSONClass newJson = new JSONClass();
        newJson.Add("mhq", cipherText);
        newJson.Add("i", ByteArrayToString(iv));
        newJson.Add("s", ByteArrayToString(salt));

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(newJson.ToString()));
    }

    /// <summary>
    /// Lowercase hex, two characters per byte: {0x0A, 0xFF} gives "0aff".
    /// </summary>
    public static string ByteArrayToString(byte[] ba)
    {
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
            hex.AppendFormat("{0:x2}", b);
        return hex.ToString();
    }

    /// <summary>
    /// Same envelope as AESEncrypt, but with an 8-byte salt and an MD5-derived key and IV. The
    /// receiver needs the passphrase and the s field to rebuild them.
    /// </summary>
    public static string OpenSSLEncrypt(Dictionary<string, string> paramList, string passphrase)
    {
        byte[] key, iv;

        byte[] salt = new byte[8];
        var rng = new RNGCryptoServiceProvider();
        rng.GetNonZeroBytes(salt);
        DeriveKeyAndIV(passphrase, salt, out key, out iv);

        JSONClass json = new JSONClass();
        foreach (var param in paramList)
        {
            json.Add(param.Key, new JSONData(param.Value));
        }
        
        string plainText = json.ToString();
        
        byte[] encryptedBytes = EncryptStringToBytesAes(plainText, key, iv);

        JSONClass newJson = new JSONClass();
        newJson.Add("mhq", Convert.ToBase64String(encryptedBytes));
        newJson.Add("i", ByteArrayToString(iv));
        newJson.Add("s", ByteArrayToString(salt));

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(newJson.ToString()));
    }

    /// <summary>
    /// Builds the OpenSSL "Salted__" layout: 8 marker bytes, 8 salt bytes, then the ciphertext, all
    /// in base64. A 16-byte ciphertext gives 32 raw bytes.
    /// </summary>
    public static string OpenSSLEncrypt(string plainText, string passphrase)
    {
        byte[] key, iv;

        byte[] salt = new byte[8];
        var rng = new RNGCryptoServiceProvider();
        rng.GetNonZeroBytes(salt);
        DeriveKeyAndIV(passphrase, salt, out key, out iv);

        byte[] encryptedBytes = EncryptStringToBytesAes(plainText, key, iv);
        byte[] encryptedBytesWithSalt = new byte[salt.Length + encryptedBytes.Length + 8];
        string opensslFirstPart = "Salted__";

        Buffer.BlockCopy(Encoding.ASCII.GetBytes(opensslFirstPart), 0, encryptedBytesWithSalt, 0, 8);
        Buffer.BlockCopy(salt, 0, encryptedBytesWithSalt, 8, salt.Length);
        Buffer.BlockCopy(encryptedBytes, 0, encryptedBytesWithSalt, salt.Length + 8, encryptedBytes.Length);

        return Convert.ToBase64String(encryptedBytesWithSalt);
    }

    /// <summary>
    /// Expects the layout written by the string overload. Input under 16 decoded bytes gives a
    /// negative array length and throws.
    /// </summary>
    public static string OpenSSLDecrypt(string encrypted, string passphrase)
    {
        byte[] key, iv;

        byte[] encryptedBytesWithSalt = Convert.FromBase64String(encrypted);

        byte[] salt = new byte[8];
        byte[] encryptedBytes = new byte[encryptedBytesWithSalt.Length - salt.Length - 8];

        Buffer.BlockCopy(encryptedBytesWithSalt, 8, salt, 0, salt.Length);
        Buffer.BlockCopy(encryptedBytesWithSalt, salt.Length + 8, encryptedBytes, 0, encryptedBytes.Length);
        DeriveKeyAndIV(passphrase, salt, out key, out iv);
        return DecryptStringFromBytesAes(encryptedBytes, key, iv);
    }

    private static void DeriveKeyAndIV(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
    {
        // Specifying 48 bytes of output will allow us to generate both
        // a 256-bit key (32 bytes) and a 128-bit block cipher initialization
        // vector (16 bytes) from the same MD5-based key derivation function.
        List<byte> output = new List<byte>(48);

        // Convert our passphrase to UTF-8 bytes.
        byte[] passphraseAsBytes = System.Text.Encoding.UTF8.GetBytes(passphrase);

        // Initialize an empty array of bytes
        byte[] hashOfPreviousRound = new byte[0];

        var md5 = MD5.Create();

        // The loop will terminate when enough bytes have been outputted
        bool done = false;

        // Each round hashes the previous digest, the passphrase and the salt. Three 16-byte MD5
        // rounds give exactly 48 bytes.
        while (!done)
        {
            // Create a buffer to compute our hash.  It will contain 3 pieces of data:
            int bufSize = hashOfPreviousRound.Length + passphraseAsBytes.Length + salt.Length;
            byte[] buf = new byte[bufSize];

            // 1. The hash of the previous round, or an empty array
            Buffer.BlockCopy(hashOfPreviousRound, 0, buf, 0, hashOfPreviousRound.Length);

            // 2. The passphrase (as raw byte data)
            Buffer.BlockCopy(passphraseAsBytes, 0, buf, hashOfPreviousRound.Length, passphraseAsBytes.Length);

            // 3. The 64-bit salt
            Buffer.BlockCopy(salt, 0, buf, hashOfPreviousRound.Length + passphraseAsBytes.Length, salt.Length);

            // Apply our hash function to create a hash of our passphrase, 
            // hash of the previous round, and our salt.
            hashOfPreviousRound = md5.ComputeHash(buf);

            // Add these bytes to our cumulative output
            output.AddRange(hashOfPreviousRound);

            // Check if we've output enough bytes yet.
            if (output.Count >= 48)
            {
                done = true;
            }
        }

        // 32 bytes become the AES key.
        key = new byte[32];
        iv = new byte[16];

        // Copy the first 32 bytes to be the key and the next 16 bytes
        // to be the IV.
        output.CopyTo(0, key, 0, 32);
        output.CopyTo(32, iv, 0, 16);

        // Clear the hash algorithm.
        md5.Clear();
        md5 = null;
    }

    private static byte[] EncryptStringToBytesAes(string plainText, byte[] key, byte[] iv)
    {
        // Check arguments.
        if (plainText == null || plainText.Length <= 0)
        {
            // An empty string throws as well as null.
            throw new ArgumentNullException("plainText");
        }

        if (key == null || key.Length <= 0)
        {
            throw new ArgumentNullException("key");
        }

        if (iv == null || iv.Length <= 0)
        {
            throw new ArgumentNullException("iv");
        }

        byte[] encrypted;

        // Create an RijndaelManaged object
        // with the specified key and IV.
        RijndaelManaged rijAlg = null;
        try
        {
            rijAlg = new RijndaelManaged();
            // Padding stays at the RijndaelManaged default, PKCS7, which the decrypt side must
            // match.
            rijAlg.Mode = CipherMode.CBC;
            rijAlg.KeySize = 256;
            rijAlg.BlockSize = 128;
            rijAlg.Key = key;
            rijAlg.IV = iv;

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

            // Create the streams used for encryption.
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                        swEncrypt.Flush();
                        // Closing the writer also closes the crypto stream, which writes the final
                        // padded block before the memory stream is read.
                        swEncrypt.Close();
                    }

                    encrypted = msEncrypt.ToArray();
                }
            }
        }
        finally
        {
            if (rijAlg != null)
            {
                // Clear releases the key material held by the algorithm object.
                rijAlg.Clear();
            }
        }

        // Return the encrypted bytes from the memory stream.
        return encrypted;
    }

    private static string DecryptStringFromBytesAes(byte[] cipherText, byte[] key, byte[] iv)
    {
        if (cipherText == null || cipherText.Length <= 0)
        {
            throw new ArgumentNullException("cipherText");
        }

        if (key == null || key.Length <= 0)
        {
            throw new ArgumentNullException("key");
        }

        if (iv == null || iv.Length <= 0)
        {
            throw new ArgumentNullException("iv");
        }

        // Declare the string used to hold
        // the decrypted text.
        string plaintext = null;

        // Create an RijndaelManaged object
        // with the specified key and IV.
        RijndaelManaged rijAlg = null;

        try
        {
            rijAlg = new RijndaelManaged();
            rijAlg.Mode = CipherMode.CBC;
            rijAlg.KeySize = 256;
            rijAlg.BlockSize = 128;
            rijAlg.Key = key;
            rijAlg.IV = iv;

            // Create a decrytor to perform the stream transform.
            ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                        srDecrypt.Close();
                    }
                }
            }
        }
        finally
        {
            if (rijAlg != null)
            {
                rijAlg.Clear();
            }
        }

        return plaintext;
    }
}
