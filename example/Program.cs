/*
 * Runs one command from the arguments against ExternalAppInteraction and prints what it returns.
 * The acquire and signout commands pass an AcquireAzureTokenArg built from a zero window handle
 * and the cache file path. The signin command fills that cache itself with a username/password
 * sign-in through App.PublicClientApp. Any exception's message is printed instead, and the exit
 * code of 0 or 1 tells the two outcomes apart.
 */
using System;
using System.Threading.Tasks;

namespace TorleVio
{
    /// <summary>
    /// Does the WN page's part: calls ExternalAppInteraction as invokechrome() does.
    /// On Linux "signin" stands in for MSAL's sign-in window, which needs Windows.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                Console.WriteLine(Run(args).GetAwaiter().GetResult());
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        static async Task<object> Run(string[] args)
        {
            var wn = new ExternalAppInteraction();
            // With fewer than two arguments the empty case is chosen, which no case matches, so it
            // reaches the usage error; inside every case args[1] therefore exists.
            switch (args.Length > 1 ? args[0] : "")
            {
                case "acquire":
                    var input = new AcquireAzureTokenArg(IntPtr.Zero, args[1]);
                    input.promptConsent = args.Length > 2 && args[2] == "consent";
                    return await wn.AcquireAzureToken(input);
                case "signout":
                    return await wn.SignOut(new AcquireAzureTokenArg(IntPtr.Zero, args[1]));
                // The when guard sends signin with any other argument count to the usage error
                // too.
                case "signin" when args.Length == 4:
                    App.InitiateTokenCache(args[1]);
                    string[] scopes = { "https://priletec.example/YOUR_API_APP_ID/.default" };
                    var result = await App.PublicClientApp.AcquireTokenByUsernamePassword(scopes, args[2], args[3]).ExecuteAsync();
                    return result.Account.Username;
            }
            throw new ArgumentException("usage: acquire CACHEFILE [consent] | signout CACHEFILE | signin CACHEFILE USER PASSWORD");
        }
    }
}
