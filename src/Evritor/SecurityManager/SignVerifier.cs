using System;
using System.IO;
using System.Security.Cryptography;

namespace Evritor.SecurityManager
{
    /// <summary>
    /// Checks the signatures of an upgrade package's files: each file X comes with X_sig beside it,
    /// holding the raw bytes of an RSA signature (PKCS#1 v1.5 over SHA-256) of X made with the tool's
    /// signing key.
    /// </summary>
    public class SignVerifier
    {
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>s9qxrvlmxaWASz5lbQ2MVToieN0svuGy7o7C8Yc675SHxSdR1wE8K0GYH0TqVgbR5v7cYSM7NCpSi2UvPZCZ6rcpDxBU1hyljOugBY+Rb2wHgVqD7eHJKpHgVxD3UiZ2eGAUwlwHjTTJFWM3QEINxTBvZzUrEZ9GFYOEk05DIIgTcSTtgc3ziXpKfFR0EsfstUGGNxSCekI1h3OzqBzOXUDo8tJ3rhsxF4t5CsSIIKVZyhW1MrQ5Pya1DleNZEZdIvZZuPPi+dJ2caUo7fnExsViwTRWhuCHkOY1AHSeISbW9WUwExjQVF0H8tlpWgLvdWLcswLajJUzLQdSP+Foiw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public bool VerifySignature(string folder, string fileName)
        {
            string filePath = folder + @"\" + fileName;
            string signaturePath = filePath + "_sig";

            if (!File.Exists(filePath) || !File.Exists(signaturePath))
            {
                return false;
            }

            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    return rsa.VerifyData(File.ReadAllBytes(filePath), File.ReadAllBytes(signaturePath), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
