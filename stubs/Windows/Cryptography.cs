// Stand-in for the Windows Runtime (Windows.Security.Cryptography): buffer conversions and RSA
// with PKCS#1 v1.5 padding, handed on to System.Security.Cryptography.
using global::System;
using global::System.Security.Cryptography;
using global::System.Text;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8
    }

    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new ByteBuffer((byte[])value.Clone());
        }

        internal static byte[] ToArray(IBuffer buffer)
        {
            return ((ByteBuffer)buffer).Bytes;
        }

        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            // The encoding argument is not read here, and every call converts as UTF-8. This
            // matches the Windows Runtime only because Utf8 is the sole member of this stub's
            // enum, whereas the real enum also has Utf16LE and Utf16BE.
            return new ByteBuffer(Encoding.UTF8.GetBytes(value));
        }

        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer)
        {
            return Encoding.UTF8.GetString(ToArray(buffer));
        }

        public static string EncodeToHexString(IBuffer buffer)
        {
            return Convert.ToHexString(ToArray(buffer)).ToLowerInvariant();
        }

        public static IBuffer DecodeFromHexString(string value)
        {
            return new ByteBuffer(Convert.FromHexString(value));
        }

        public static string EncodeToBase64String(IBuffer buffer)
        {
            return Convert.ToBase64String(ToArray(buffer));
        }

        public static IBuffer DecodeFromBase64String(string value)
        {
            return new ByteBuffer(Convert.FromBase64String(value));
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class AsymmetricAlgorithmNames
    {
        public static string RsaPkcs1
        {
            get { return "RSA_PKCS1"; }
        }
    }

    public sealed class AsymmetricKeyAlgorithmProvider
    {
        private AsymmetricKeyAlgorithmProvider()
        {
        }

        public static AsymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Any name other than RsaPkcs1 throws NotSupportedException in this stub. The Windows
            // Runtime provider also opens the other RSA names, such as the OAEP and signing ones,
            // as well as the DSA and ECDSA names.
            if (algorithm != AsymmetricAlgorithmNames.RsaPkcs1)
            {
                throw new NotSupportedException(algorithm);
            }
            return new AsymmetricKeyAlgorithmProvider();
        }

        public CryptographicKey CreateKeyPair(uint keySize)
        {
            return new CryptographicKey(RSA.Create((int)keySize), true);
        }

        /// <summary>
        /// Takes a SubjectPublicKeyInfo blob, as ExportPublicKey gives it.
        /// </summary>
        public CryptographicKey ImportPublicKey(IBuffer keyBlob)
        {
            RSA rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(CryptographicBuffer.ToArray(keyBlob), out _);
            return new CryptographicKey(rsa, false);
        }

        /// <summary>
        /// Takes a PKCS#8 private key blob, as Export gives it.
        /// </summary>
        public CryptographicKey ImportKeyPair(IBuffer keyBlob)
        {
            RSA rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(CryptographicBuffer.ToArray(keyBlob), out _);
            return new CryptographicKey(rsa, true);
        }
    }

    public sealed class CryptographicKey
    {
        private readonly bool m_HasPrivateKey;

        internal CryptographicKey(RSA rsa, bool hasPrivateKey)
        {
            Rsa = rsa;
            m_HasPrivateKey = hasPrivateKey;
        }

        internal RSA Rsa { get; private set; }

        public uint KeySize
        {
            get { return (uint)Rsa.KeySize; }
        }

        public IBuffer Export()
        {
            if (!m_HasPrivateKey)
            {
                throw new InvalidOperationException("The key holds no private key");
            }
            return new ByteBuffer(Rsa.ExportPkcs8PrivateKey());
        }

        public IBuffer ExportPublicKey()
        {
            return new ByteBuffer(Rsa.ExportSubjectPublicKeyInfo());
        }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            return new ByteBuffer(key.Rsa.Encrypt(CryptographicBuffer.ToArray(data), RSAEncryptionPadding.Pkcs1));
        }

        public static IBuffer Decrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            return new ByteBuffer(key.Rsa.Decrypt(CryptographicBuffer.ToArray(data), RSAEncryptionPadding.Pkcs1));
        }
    }
}
