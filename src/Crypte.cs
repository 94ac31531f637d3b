using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Crypte
{
    /// <summary>
    /// Encrypts UTF-8 text with Rijndael in CBC mode and returns Base64. Decrypt needs the same
    /// pass phrase, salt, hash name, iteration count, IV and key size to get the text back.
    /// </summary>
    public static string Encrypt(string passtext, string passPhrase, string saltV, string hashstring, int Iterations, string initVect, int keysize)
    {

        string return_value = null;

        byte[] initVectorBytes = null;

        // With the default 128-bit block, the IV's ASCII bytes must come to exactly 16, or
        // CreateEncryptor throws.
        initVectorBytes = Encoding.ASCII.GetBytes(initVect);

        byte[] saltValueBytes = null;

        saltValueBytes = Encoding.ASCII.GetBytes(saltV);

        byte[] pass = null;

        pass = Encoding.UTF8.GetBytes(passtext);

        PasswordDeriveBytes password = null;

        password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashstring, Iterations);

        byte[] keyBytes = null;

        // The key size is in bits, so 256 gives a 32-byte key. It must be a size Rijndael accepts,
        // or CreateEncryptor throws.
        keyBytes = password.GetBytes(keysize / 8);

        RijndaelManaged symmetricKey = null;

        symmetricKey = new RijndaelManaged();
        symmetricKey.Mode = CipherMode.CBC;

        ICryptoTransform encryptor = null;

        encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

        MemoryStream memoryStream = null;

        memoryStream = new MemoryStream();

        CryptoStream cryptoStream = null;

        cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

        cryptoStream.Write(pass, 0, pass.Length);

        // This writes the last padded block before ToArray. With the default PKCS7 padding, 5
        // input bytes give 16 cipher bytes, which is 24 Base64 characters.
        cryptoStream.FlushFinalBlock();

        byte[] cipherTextBytes = null;

        cipherTextBytes = memoryStream.ToArray();

        memoryStream.Close();

        cryptoStream.Close();

        string cipherText = null;

        cipherText = Convert.ToBase64String(cipherTextBytes);

        return_value = cipherText;

        return return_value;
    }

    public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
    {

        string return_value = null;

        byte[] initVectorBytes = null;

        initVectorBytes = Encoding.ASCII.GetBytes(initVector);

        byte[] saltValueBytes = null;

        saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

        byte[] cipherTextBytes = null;

        // Input that is not Base64 throws FormatException here.
        cipherTextBytes = Convert.FromBase64String(cipherText);

        PasswordDeriveBytes password = null;

        password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

        byte[] keyBytes = null;

        keyBytes = password.GetBytes(keySize / 8);

        RijndaelManaged symmetricKey = null;

        symmetricKey = new RijndaelManaged();
        symmetricKey.Mode = CipherMode.CBC;

        ICryptoTransform decryptor = null;

        decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

        MemoryStream memoryStream = null;

        memoryStream = new MemoryStream(cipherTextBytes);

        CryptoStream cryptoStream = null;

        cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

        byte[] plainTextBytes = null;

        // Padded plaintext is never longer than the ciphertext, so this buffer always fits it.
        plainTextBytes = new byte[cipherTextBytes.Length + 1];

        int decryptedByteCount = 0;

        decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

        memoryStream.Close();

        cryptoStream.Close();

        string plainText = null;

        plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

        return_value = plainText;

        return return_value;
    }
}
