/*
 * Stores the MSAL user token cache in a file under the user's roaming application data folder,
 * encrypted with DPAPI for the current Windows user. App.SetupCache registers Read to run before
 * each cache access and Write to run after it. A static lock stops the two from using the file at
 * the same time within this process.
 */
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Security.Cryptography;

namespace MsGraphAuthenticator
{
    public class TokenCache
    {
        private static readonly object FileLock = new object();

        public static void Read(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                string cachePath = GetCachePath();
                if (File.Exists(cachePath))
                {
                    byte[] encryptedData = File.ReadAllBytes(cachePath);
                    byte[] decryptedData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                    // With shouldClearExistingCache false, the file's contents are merged into the
                    // in-memory cache instead of replacing it.
                    args.TokenCache.DeserializeMsalV3(decryptedData, shouldClearExistingCache: false);
                }
            }
        }

        public static void Write(TokenCacheNotificationArgs args)
        {
            // Skips the disk write when the access did not change the cache.
            if (!args.HasStateChanged)
            {
                return;
            }
            lock (FileLock)
            {
                string cachePath = GetCachePath();
                byte[] dataToEncrypt = args.TokenCache.SerializeMsalV3();
                byte[] encryptedData = ProtectedData.Protect(dataToEncrypt, null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(cachePath, encryptedData);
            }
        }

        private static string GetCachePath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Per major version, e.g. MAJOR_STRING "13" gives a file under Pro\13 in the roaming
            // folder.
            return Path.Combine(appDataPath, "Welvitor", "Pro", WelvitorVersion.MAJOR_STRING, "ms_graph_token_cache.msal");
        }
    }
}
