using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;

/// <summary>
/// Hashes, secp256k1 keys and signatures, the base32 form of public keys and the password
/// encryption of the stored private key. Hex text is always lowercase.
/// </summary>
public static class RCrypto
{
    private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    private const int SaltBytes = 16;
    private const int KeyBytes = 32;
    private const int Iterations = 10000;

    /// <summary>
    /// SHA-256 of the UTF-8 text, as 64 lowercase hex characters.
    /// </summary>
    public static string GenerateHash(string text)
    {
        return PrintByteArray(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// Bytes as lowercase hex.
    /// </summary>
    public static string PrintByteArray(byte[] bytes)
    {
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// Hex (either case) to bytes; throws FormatException on odd length or a non-hex character.
    /// </summary>
    public static byte[] HexStringToByteArray(string hex)
    {
        return Convert.FromHexString(hex);
    }

    /// <summary>
    /// The 33-byte compressed secp256k1 public key Q = d·G of a private key.
    /// </summary>
    public static byte[] GetPublicKeyFromPrivateKeyEx(byte[] privateKey)
    {
        X9ECParameters curve = SecNamedCurves.GetByName("secp256k1");
        BigInteger d = new BigInteger(1, privateKey);
        return curve.G.Multiply(d).Normalize().GetEncoded(true);
    }

    /// <summary>
    /// ECDSA (secp256k1, deterministic k per RFC 6979) over SHA-256 of the UTF-8 message, returned
    /// as lowercase hex of the DER encoding.
    /// </summary>
    public static string GetSignature(string message, string privateKeyHex)
    {
        X9ECParameters curve = SecNamedCurves.GetByName("secp256k1");
        ECDomainParameters domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
        ECPrivateKeyParameters key = new ECPrivateKeyParameters(new BigInteger(1, HexStringToByteArray(privateKeyHex)), domain);

        ECDsaSigner signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
        signer.Init(true, key);
        BigInteger[] rs = signer.GenerateSignature(SHA256.HashData(Encoding.UTF8.GetBytes(message)));

        byte[] der = new DerSequence(new DerInteger(rs[0]), new DerInteger(rs[1])).GetDerEncoded();
        return PrintByteArray(der);
    }

    /// <summary>
    /// RFC 4648 base32 (A-Z, 2-7, no padding) of the bytes of a hex key. "" gives "".
    /// </summary>
    public static string Encode(string hex)
    {
        byte[] bytes = HexStringToByteArray(hex);
        StringBuilder sb = new StringBuilder();
        int buffer = 0;
        int bits = 0;
        for (int i = 0; i < bytes.Length; i++)
        {
            buffer = (buffer << 8) | bytes[i];
            bits += 8;
            while (bits >= 5)
            {
                sb.Append(Base32Alphabet[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }
        if (bits > 0)
        {
            sb.Append(Base32Alphabet[(buffer << (5 - bits)) & 31]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Inverse of Encode: base32 to lowercase hex. Throws FormatException on a character outside
    /// the alphabet, an impossible length or non-zero padding bits.
    /// </summary>
    public static string Decode(string base32)
    {
        int rest = base32.Length % 8;
        if (rest == 1 || rest == 3 || rest == 6)
        {
            throw new FormatException("Invalid base32 length");
        }

        byte[] bytes = new byte[base32.Length * 5 / 8];
        int buffer = 0;
        int bits = 0;
        int n = 0;
        for (int i = 0; i < base32.Length; i++)
        {
            int v = Base32Alphabet.IndexOf(base32[i]);
            if (v < 0)
            {
                throw new FormatException("Invalid base32 character");
            }
            buffer = (buffer << 5) | v;
            bits += 5;
            if (bits >= 8)
            {
                bytes[n] = (byte)(buffer >> (bits - 8));
                n++;
                bits -= 8;
            }
            buffer &= (1 << bits) - 1;
        }
        if (buffer != 0)
        {
            throw new FormatException("Invalid base32 padding");
        }
        return PrintByteArray(bytes);
    }

    /// <summary>
    /// Encrypts with keys derived from the password (PBKDF2-SHA256, random salts), AES-256-CBC then
    /// HMAC-SHA256 over everything before the tag. Output: base64 of
    /// payload | cryptSalt | authSalt | iv | ciphertext | tag.
    /// </summary>
    public static string SimpleEncryptWithPassword(string secret, string password, byte[] nonSecretPayload = null)
    {
        if (string.IsNullOrEmpty(secret))
        {
            throw new ArgumentException("Secret required", nameof(secret));
        }
        if (string.IsNullOrEmpty(password))
        {
            throw new ArgumentException("Password required", nameof(password));
        }
        nonSecretPayload = nonSecretPayload ?? new byte[0];

        byte[] cryptSalt = RandomNumberGenerator.GetBytes(SaltBytes);
        byte[] authSalt = RandomNumberGenerator.GetBytes(SaltBytes);
        byte[] cryptKey = Rfc2898DeriveBytes.Pbkdf2(password, cryptSalt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        byte[] authKey = Rfc2898DeriveBytes.Pbkdf2(password, authSalt, Iterations, HashAlgorithmName.SHA256, KeyBytes);

        byte[] iv;
        byte[] cipherText;
        using (Aes aes = Aes.Create())
        {
            aes.Key = cryptKey;
            aes.GenerateIV();
            iv = aes.IV;
            cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(secret), iv, PaddingMode.PKCS7);
        }

        using (MemoryStream ms = new MemoryStream())
        {
            ms.Write(nonSecretPayload);
            ms.Write(cryptSalt);
            ms.Write(authSalt);
            ms.Write(iv);
            ms.Write(cipherText);
            byte[] tag = HMACSHA256.HashData(authKey, ms.ToArray());
            ms.Write(tag);
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    /// <summary>
    /// Inverse of SimpleEncryptWithPassword; null for an empty password or when the tag does not match (wrong password or
    /// damaged text).
    /// </summary>
    public static string SimpleDecryptWithPassword(string encrypted, string password, int nonSecretPayloadLength = 0)
    {
        if (string.IsNullOrEmpty(encrypted))
        {
            throw new ArgumentException("Encrypted message required", nameof(encrypted));
        }
        if (string.IsNullOrEmpty(password))
        {
            return null;    // an empty password decrypts nothing
        }

        byte[] data;
        try
        {
            data = Convert.FromBase64String(encrypted);
        }
        catch (FormatException)
        {
            return null;
        }

        int tagBytes = 32;
        int ivBytes = 16;
        int header = nonSecretPayloadLength + 2 * SaltBytes + ivBytes;
        if (data.Length < header + 16 + tagBytes)
        {
            return null;
        }

        byte[] cryptSalt = data.AsSpan(nonSecretPayloadLength, SaltBytes).ToArray();
        byte[] authSalt = data.AsSpan(nonSecretPayloadLength + SaltBytes, SaltBytes).ToArray();
        byte[] iv = data.AsSpan(nonSecretPayloadLength + 2 * SaltBytes, ivBytes).ToArray();

        byte[] authKey = Rfc2898DeriveBytes.Pbkdf2(password, authSalt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        byte[] tag = HMACSHA256.HashData(authKey, data.AsSpan(0, data.Length - tagBytes));
        if (!CryptographicOperations.FixedTimeEquals(tag, data.AsSpan(data.Length - tagBytes)))
        {
            return null;
        }

        byte[] cryptKey = Rfc2898DeriveBytes.Pbkdf2(password, cryptSalt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        using (Aes aes = Aes.Create())
        {
            aes.Key = cryptKey;
            byte[] plain = aes.DecryptCbc(data.AsSpan(header, data.Length - header - tagBytes), iv, PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
