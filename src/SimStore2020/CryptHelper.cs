using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Reads and writes the stored login and content files, encrypted for the current user as
    /// CacheHelper does for its cache.
    /// </summary>
    public static class CryptHelper
    {
        /// <summary>
        /// Returns the decrypted text, or null for a file that is missing or cannot be decrypted.
        /// </summary>
        public static string DecryptStorageFile(string path)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Unable to read storage file " + path);
                return null;
            }
        }

        /// <summary>
        /// Writes the text encrypted, creating the folder when it is missing.
        /// </summary>
        public static void EncryptStorageFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }
    }
}
