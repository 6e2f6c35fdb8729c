/*
 * Encrypts strings with Windows DPAPI under the current user: protect turns UTF-8 bytes into
 * Base64 ciphertext, and unprotect reverses those steps, so its input must be Base64 from protect
 * run by that user.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DPLib
{
    public class DataProtection
    {
        
        byte[] Entropy = { 0, 0, 0, 0 };
        
        
        public string protect(String data)
        {
            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] encryptedData = ProtectedData.Protect(byteData, Entropy,
                DataProtectionScope.CurrentUser);
            return (Convert.ToBase64String(encryptedData));
        }

        public string unprotect(String data)
        {
            // Invalid Base64 throws FormatException here, outside the try, so it reaches the
            // caller.
            byte[] byteData = Convert.FromBase64String(data);
            String decryptedData = "";
            try
            {
                byte[] decryptedBytes = ProtectedData.Unprotect(byteData, Entropy, DataProtectionScope.CurrentUser);
                decryptedData = Encoding.UTF8.GetString(decryptedBytes);
            }

            catch (CryptographicException)
            {
               // Ciphertext from another user, or altered ciphertext, yields an empty string, as
               // an empty original would.
               return "";
            }
            return decryptedData;
        }
    }
}
