/*
 * Exercises ExternalAppInteraction and App's token cache against a local sign-in server. Each test
 * first resets the cache to a single account through SignIn. The constructor points App at one
 * fixed temp file before every test. DecryptedCache reads that file back with the current user's
 * DPAPI key to inspect what was persisted. The tests check silent acquisition, that the file is
 * encrypted on disk yet reloads, and that sign-out empties the cache and can be repeated.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Xunit;

namespace TorleVio
{
    /// <summary>
    /// The calls as WN makes them, against the stand-in of stubs/run. App keeps one cache per process, so they share it.
    /// </summary>
    public class ExternalAppInteractionTests
    {
        private static readonly string CacheFile = Path.Combine(Path.GetTempPath(), "security-tests.cache.bin");
        private readonly ExternalAppInteraction wn = new ExternalAppInteraction();

        public ExternalAppInteractionTests()
        {
            App.InitiateTokenCache(CacheFile);
        }

        /// <summary>
        /// Leaves exactly one account in the cache: the given user, signed in by password as WN's sign-in window would.
        /// </summary>
        private static async Task<AuthenticationResult> SignIn(string user)
        {
            // Removing every account first stops accounts left by earlier tests from being picked
            // by the silent acquisition that the tests check afterwards.
            foreach (var account in await App.PublicClientApp.GetAccountsAsync())
            {
                await App.PublicClientApp.RemoveAsync(account);
            }
            string[] scopes = { "https://priletec.example/YOUR_API_APP_ID/.default" };
            return await App.PublicClientApp.AcquireTokenByUsernamePassword(scopes, user, "secret").ExecuteAsync();
        }

        private static string DecryptedCache()
        {
            // Null entropy means the read succeeds only if the cache was protected without entropy
            // under the current user scope.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(CacheFile), null, DataProtectionScope.CurrentUser));
        }

        [Fact]
        public async Task AcquireAzureTokenSilentlyReturnsTheSignedInUserAndToken()
        {
            var signIn = await SignIn("ann@contoso.example");

            var result = (AuthResult)await wn.AcquireAzureToken(new AcquireAzureTokenArg(IntPtr.Zero, CacheFile));

            Assert.Equal("ann@contoso.example", result.username);
            Assert.Equal(signIn.AccessToken, result.accessToken);
        }

        [Fact]
        public async Task TheCacheFileIsEncryptedAndReadBack()
        {
            var signIn = await SignIn("bob@contoso.example");
            byte[] saved = File.ReadAllBytes(CacheFile);

            Assert.DoesNotContain(signIn.AccessToken, Encoding.UTF8.GetString(saved));
            Assert.Contains(signIn.AccessToken, DecryptedCache());

            await App.PublicClientApp.RemoveAsync(signIn.Account);
            Assert.Empty(await App.PublicClientApp.GetAccountsAsync());
            // Writing the saved bytes back must bring bob back, so the cache has to be reloaded
            // from the file rather than kept only in memory.
            File.WriteAllBytes(CacheFile, saved);
            Assert.Equal("bob@contoso.example", Assert.Single(await App.PublicClientApp.GetAccountsAsync()).Username);
        }

        [Fact]
        public async Task SignOutRemovesTheAccountAndSucceedsWithNone()
        {
            await SignIn("cai@contoso.example");
            var input = new AcquireAzureTokenArg(IntPtr.Zero, CacheFile);

            Assert.Equal("OK", await wn.SignOut(input));
            Assert.Empty(await App.PublicClientApp.GetAccountsAsync());
            Assert.DoesNotContain("cai@contoso.example", DecryptedCache());

            // A second sign-out, with no account left, must still answer OK.
            Assert.Equal("OK", await wn.SignOut(input));
        }
    }
}
