using System;
using System.Security.Cryptography;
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
        /// True if the file carries an Authenticode signature whose signer certificate builds a valid chain.
        /// A file without a (valid) signature is not trusted.
        /// </summary>
        /// <param name="fileName">path of the signed file</param>
        public static bool IsTrusted(string fileName)
        {
            X509Certificate signer;
            try
            {
                // Throws for unsigned or unreadable files; both cases return false.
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

            if (signer == null)
            {
                return false;
            }

            using (X509Chain chain = new X509Chain())
            {
                // Revocation is checked online for every certificate in the chain. Each retrieval
                // waits up to 30 seconds. If a revocation status cannot be obtained, Build returns
                // false and the file is rejected.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(30);
                return chain.Build(new X509Certificate2(signer));
            }
        }

        #endregion
    }
}
