using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Work.Tests
{
    /// <summary>
    /// MsGraphAuthenticator's TokenCache hooks as MSAL calls them, on the real cache file under
    /// ApplicationData (Mono: $XDG_CONFIG_HOME or ~/.config); a file already there is kept aside.
    /// </summary>
    public class TokenCacheTests : IDisposable
    {
        private const string ClientId = "11111111-2222-3333-4444-555555555555";
        private static readonly string CachePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welvitor", "Pro", "13", "ms_graph_token_cache.msal");
        private static readonly string BackupPath = CachePath + ".testbackup";

        public TokenCacheTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
            if (File.Exists(CachePath)) File.Move(CachePath, BackupPath);
        }

        public void Dispose()
        {
            File.Delete(CachePath);
            if (File.Exists(BackupPath)) File.Move(BackupPath, CachePath);
        }

        private static IPublicClientApplication NewClient()
        {
            // No authority, no network: only the cache is used, as by the remove command.
            var client = PublicClientApplicationBuilder.Create(ClientId).Build();
            client.UserTokenCache.SetBeforeAccess(MsGraphAuthenticator.TokenCache.Read);
            client.UserTokenCache.SetAfterAccess(MsGraphAuthenticator.TokenCache.Write);
            return client;
        }

        // A minimal MSAL v3 cache: one account and its refresh token for each user.
        private static string Entries(string kind, Func<string, string, string> entry, params string[] uids) =>
            "\"" + kind + "\":{" + string.Join(",", uids.Select(u => entry(u + ".tid", u))) + "}";

        private static string SeedJson(params string[] uids) => "{" +
            Entries("Account", (h, u) => $"\"{h}-login.microsoftonline.com-tid\":{{\"home_account_id\":\"{h}\",\"environment\":\"login.microsoftonline.com\",\"realm\":\"tid\",\"local_account_id\":\"{u}\",\"username\":\"{u}@example.com\",\"authority_type\":\"MSSTS\"}}", uids) + "," +
            Entries("RefreshToken", (h, u) => $"\"{h}-login.microsoftonline.com-refreshtoken-{ClientId}--\":{{\"home_account_id\":\"{h}\",\"environment\":\"login.microsoftonline.com\",\"credential_type\":\"RefreshToken\",\"client_id\":\"{ClientId}\",\"secret\":\"rt-{u}\"}}", uids) + "}";

        [Fact]
        public async Task WritesProtectedCacheAndReadsItBack()
        {
            // The seed comes in as plain JSON; removing ann changes the cache, so MSAL hands the
            // rest to TokenCache.Write.
            byte[] plain = null;
            var seeded = PublicClientApplicationBuilder.Create(ClientId).Build();
            seeded.UserTokenCache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(Encoding.UTF8.GetBytes(SeedJson("ann", "bob"))));
            seeded.UserTokenCache.SetAfterAccess(args => { plain = args.TokenCache.SerializeMsalV3(); MsGraphAuthenticator.TokenCache.Write(args); });
            await seeded.RemoveAsync((await seeded.GetAccountsAsync()).Single(a => a.Username == "ann@example.com"));

            byte[] stored = File.ReadAllBytes(CachePath);
            Assert.Contains("bob@example.com", Encoding.UTF8.GetString(plain));
            Assert.NotEqual(plain, stored);
            Assert.DoesNotContain("bob@example.com", Encoding.UTF8.GetString(stored));

            // A client wired as App.xaml.cs does reads the protected file back.
            var reread = await NewClient().GetAccountsAsync();
            Assert.Equal("bob@example.com", reread.Single().Username);
        }

        [Fact]
        public async Task AbsentFileIsEmptyAndDamagedFileThrows()
        {
            Assert.Empty(await NewClient().GetAccountsAsync());
            Assert.False(File.Exists(CachePath)); // nothing changed, so nothing is written

            File.WriteAllBytes(CachePath, Encoding.UTF8.GetBytes("not a protected cache"));
            await Assert.ThrowsAnyAsync<CryptographicException>(() => NewClient().GetAccountsAsync());
        }
    }
}
