using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    /// <summary>
    /// Checks the Authenticode signature of files (add-on assemblies) before they are loaded.
    /// </summary>
    public static class AuthenticodeTools
    {
        #region public methods

        /// <summary>
        /// True if the file carries an Authenticode signature of its content as it is, whose signer certificate builds a valid chain.
        /// A file without a (valid) signature, or changed after signing, is not trusted.
        /// </summary>
        /// <param name="fileName">path of the signed file</param>
        public static bool IsTrusted(string fileName)
        {
            X509Certificate signer;
            try
            {
                signer = X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (signer == null || !IsFileHashSigned(fileName))
            {
                return false;
            }

            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(30);
                return chain.Build(new X509Certificate2(signer));
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// True if the signature verifies and the digest it signs is the hash of the PE file as it is: the file without its checksum,
        /// its certificate table entry and the certificate table (which holds the PKCS #7 signature after an 8 byte WIN_CERTIFICATE header).
        /// </summary>
        private static bool IsFileHashSigned(string fileName)
        {
            byte[] file = File.ReadAllBytes(fileName);
            int optionalHeader = BitConverter.ToInt32(file, 0x3C) + 24;
            int checksum = optionalHeader + 64;
            int certificateEntry = optionalHeader + (BitConverter.ToUInt16(file, optionalHeader) == 0x20B ? 144 : 128); // PE32+ or PE32
            int certificateTable = BitConverter.ToInt32(file, certificateEntry);
            int certificateSize = BitConverter.ToInt32(file, certificateEntry + 4);

            SignedCms signature = new SignedCms();
            try
            {
                signature.Decode(file.Skip(certificateTable + 8).Take(certificateSize - 8).ToArray());
                signature.CheckSignature(true);
            }
            catch (CryptographicException)
            {
                return false;
            }

            using (HashAlgorithm hash = HashAlgorithm.Create(signature.SignerInfos[0].DigestAlgorithm.FriendlyName))
            {
                hash.TransformBlock(file, 0, checksum, null, 0);
                hash.TransformBlock(file, checksum + 4, certificateEntry - checksum - 4, null, 0);
                hash.TransformBlock(file, certificateEntry + 8, certificateTable - certificateEntry - 8, null, 0);
                hash.TransformFinalBlock(file, certificateTable + certificateSize, file.Length - certificateTable - certificateSize);
                // the signed content (SpcIndirectDataContent) ends with the digest of its DigestInfo
                byte[] content = signature.ContentInfo.Content;
                return content.Skip(content.Length - hash.Hash.Length).SequenceEqual(hash.Hash);
            }
        }

        #endregion
    }
}
