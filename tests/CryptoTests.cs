/*
 * Checks RCrypto and GenerateKeyScript against BouncyCastle and against themselves. A generated
 * key pair signs a message that BouncyCastle verifies on secp256k1 with SHA-256 ECDSA. The key
 * encoding round-trips and rejects bad text, and password encryption opens only with the right
 * password.
 */
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using UnityEngine;
using Xunit;

public class CryptoTests
{
    [Fact]
    public void KeyPairFromGenerateKeyScriptSignsWhatBouncyCastleVerifies()
    {
        var keys = new GameObject("keys").AddComponent<GenerateKeyScript>();
        // The result is split at its space: pair[0] is used as the private key to sign, and
        // pair[1] as the encoded public key.
        string[] pair = keys.GenerateKeyPairNow().Split(' ');
        string message = "pubkey" + "txhash" + "12";
        string signature = RCrypto.GetSignature(message, pair[0]);

        var curve = SecNamedCurves.GetByName("secp256k1");
        var domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
        // The encoded public key is decoded to hex, then to bytes, and read as a point on the
        // curve.
        var pub = new ECPublicKeyParameters(curve.Curve.DecodePoint(RCrypto.HexStringToByteArray(RCrypto.Decode(pair[1]))), domain);
        var verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
        verifier.Init(false, pub);
        byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
        verifier.BlockUpdate(data, 0, data.Length);
        // The signature comes back as hex and is turned into bytes before verifying.
        Assert.True(verifier.VerifySignature(RCrypto.HexStringToByteArray(signature)));
        Assert.True(keys.TestValidPrivateKey(pair[0]));
    }

    [Fact]
    public void EncodeDecodeRoundTripAndBadInputThrows()
    {
        // A private key derived from a hash of "seed" gives a public key in hex. 66 hex characters
        // are 33 bytes, the size of a compressed secp256k1 point.
        string hex = RCrypto.PrintByteArray(RCrypto.GetPublicKeyFromPrivateKeyEx(RCrypto.HexStringToByteArray(RCrypto.GenerateHash("seed"))));
        Assert.Equal(66, hex.Length);
        string encoded = RCrypto.Encode(hex);
        Assert.Equal(hex, RCrypto.Decode(encoded));
        Assert.Equal(encoded, RCrypto.Encode(RCrypto.Decode(encoded)));
        // Encoding an empty string gives an empty string, not an error.
        Assert.Equal("", RCrypto.Encode(""));
        Assert.Throws<System.FormatException>(() => RCrypto.Decode("not a key!"));
    }

    [Fact]
    public void PasswordEncryptionDecryptsOnlyWithThePassword()
    {
        string secret = RCrypto.GenerateHash("private");
        string stored = RCrypto.SimpleEncryptWithPassword(secret, "correct horse");
        Assert.Equal(secret, RCrypto.SimpleDecryptWithPassword(stored, "correct horse", 0));
        // A wrong password yields null rather than an exception.
        Assert.Null(RCrypto.SimpleDecryptWithPassword(stored, "wrong password"));
    }
}
