using System;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace ElviRix.Utility
{
    /// <summary>
    /// This class provides some cryptographic services.It provides RSA asymmetric key encrypt and decrypt resolution.
    /// </summary>
    class CryptManager
    {
        #region Private Fields
        private static uint KeySize = 2048;
        private static AsymmetricKeyAlgorithmProvider Algorithm;
        private static CryptographicKey keyPair;
        private static CryptographicKey keyPublic;
        private static IBuffer blobOfPublicKey;
        private static IBuffer blobOfKeyPair;
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// Encrypt plaintext to encrypt text by RSA
        /// </summary>
        /// <param name="plainText">The plaintext which need to be encrypted.</param>
        /// <returns>Encrypted text</returns>
        public static string Encrypt(string plainText)
        {
            IBuffer inputBuffer = CryptographicBuffer.ConvertStringToBinary(plainText, BinaryStringEncoding.Utf8);

            // The key pair stored in the settings is reused, so every text encrypted before stays
            // decryptable; a new pair of KeySize bits is made only when none is stored.
            Algorithm = AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithmNames.RsaPkcs1);

            string storedKeyPair = Settings.GetValue("blobOfKeyPair") as string;
            if (String.IsNullOrEmpty(storedKeyPair))
            {
                keyPair = Algorithm.CreateKeyPair(KeySize);
            }
            else
            {
                keyPair = Algorithm.ImportKeyPair(CryptographicBuffer.DecodeFromHexString(storedKeyPair));
            }
            blobOfPublicKey = keyPair.ExportPublicKey();
            blobOfKeyPair = keyPair.Export();

            try
            {
                // The keys are stored as hex strings under these two names. Decrypt reads the same
                // names back, so they must stay in step.
                Settings.SaveItem("blobOfPublicKey", CryptographicBuffer.EncodeToHexString(blobOfPublicKey));
                Settings.SaveItem("blobOfKeyPair", CryptographicBuffer.EncodeToHexString(blobOfKeyPair));
                // With RSA PKCS#1 v1.5 padding the plaintext may be at most the key size in bytes
                // minus 11. For 2048 bits that is 256 - 11 = 245 UTF-8 bytes.
                IBuffer buffEncrypt = CryptographicEngine.Encrypt(keyPair, inputBuffer, null);
                // The output is Base64, which is the format Decrypt expects as input.
                return CryptographicBuffer.EncodeToBase64String(buffEncrypt);
            }
            catch (ArgumentException)
            {
                // Any ArgumentException raised by the save or encrypt steps above is reported as a
                // key size problem.
                throw new ArgumentException("Key Size is invalid. Make sure the key size is 512, 1024, 2048 or 4096 bits");
            }
        }
        /// <summary>
        /// Decrypt the encryt text to plain text by RSA.
        /// </summary>
        /// <param name="EncryptText">The encrypt text which will be decrpyted.</param>
        /// <returns>Plain text</returns>
        public static string Decrypt(string EncryptText)
        {
            IBuffer encryptBuffer = CryptographicBuffer.DecodeFromBase64String(EncryptText);

            Algorithm = AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithmNames.RsaPkcs1);
            keyPublic = Algorithm.ImportPublicKey(CryptographicBuffer.DecodeFromHexString((Settings.GetValue("blobOfPublicKey")) as string));
            keyPair = Algorithm.ImportKeyPair(CryptographicBuffer.DecodeFromHexString((Settings.GetValue("blobOfKeyPair")) as string));
            // Both keys are imported from the stored blobs, and their sizes must agree before
            // decryption.
            if (keyPublic.KeySize != keyPair.KeySize)
            {
                throw new Exception("ImportKeyPair failed!  The imported key's size did not match the original's!");
            }

            IBuffer dycryptBuffer = CryptographicEngine.Decrypt(keyPair, encryptBuffer, null);
            return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, dycryptBuffer);
        }
        #endregion Public Methods
    }
}
