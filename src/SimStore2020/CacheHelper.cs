/*
 * Keeps an MSAL token cache in a file that is encrypted with Windows DPAPI for the current user.
 * GetUserCache creates one shared TokenCache, and Bind attaches the same two callbacks to any
 * other cache. Before each access, the file is read, decrypted and merged in. After an access that
 * changed the cache, the cache is serialized, encrypted and written back. FileLock keeps those
 * reads and writes from overlapping within this process.
 */
using Microsoft.Identity.Client;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Persists the MSAL token cache to one file per executable and Windows user, encrypted for
    /// that user.
    /// </summary>
    static class CacheHelper
    {
        /// <summary>
        /// There is one file per executable under the local application data folder; for App.exe
        /// the file name is App.exe.msalcache.bin.
        /// </summary>
        public static readonly string CacheFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical", "SimSW", Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".msalcache.bin");
        private static readonly object FileLock = new object();
        private static TokenCache userTokenCache;
        private static void VerifyFolder()
        {
            // create the directory if is not there, it will throw an ex.
            var folder = Path.GetDirectoryName(CacheFilePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
        /// <summary>
        /// The first call creates the cache and wires the callbacks; later calls return the same
        /// instance, so every caller shares one in-memory cache.
        /// </summary>
        public static TokenCache GetUserCache()
        {
            VerifyFolder();
            if (userTokenCache == null)
            {
                userTokenCache = new TokenCache();
                userTokenCache.SetBeforeAccess(BeforeAccessNotification);
                userTokenCache.SetAfterAccess(AfterAccessNotification);
            }

            return userTokenCache;
        }
        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            VerifyFolder();
            lock (FileLock)
            {
                // When no file exists yet, null is passed; the false argument keeps what is
                // already in memory instead of clearing it first. A file protected for another
                // Windows user cannot be unprotected, and Unprotect throws.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                                                  null,
                                                  DataProtectionScope.CurrentUser)
                        : null,false);
            }
        }
        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            VerifyFolder();
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changes in the persistent store
                    File.WriteAllBytes(CacheFilePath,
                            ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                             null,
                                                             DataProtectionScope.CurrentUser)
                                );
                }
            }
        }
        public static void Bind(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
