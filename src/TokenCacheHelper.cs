/*
 * Persists an MSAL user token cache in one file, encrypted with Windows DPAPI for the current
 * user. EnableSerialization stores the path and registers two callbacks. Before each cache access,
 * the file, if present, is decrypted and loaded into the cache. After an access that changed the
 * cache, the cache is serialized, encrypted and written back, so read-only accesses leave the file
 * untouched.
 */
using Microsoft.Identity.Client;
using System.IO;
using System.Security.Cryptography;

namespace TorleVio
{
    static class TokenCacheHelper
    {
        /// <summary>
        /// Path to the token cache
        /// </summary>
        public static string CacheFilePath;

        private static readonly object FileLock = new object();

        /// <summary>
        /// import token cache notification method
        /// </summary>
        /// <param name="args"></param>
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // This is the same lock the write uses, so within this process a load never reads a
            // half-written file.
            lock (FileLock)
            {
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                    ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                                              null,
                                              DataProtectionScope.CurrentUser)
                    : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changesin the persistent store
                    File.WriteAllBytes(CacheFilePath,
                                       ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                              null,
                                                              DataProtectionScope.CurrentUser)
                                      );
                }
            }
        }
        internal static void EnableSerialization(ITokenCache tokenCache, string _cacheFilePath)
        {
            // Both callbacks read this static path, so it is set before they are registered.
            CacheFilePath = _cacheFilePath;
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
