/*
 * Runs the request that App chose. It either gets a token silently from the cache, falling back to
 * interactive sign-in, or removes a cached account. Each path awaits its work, stores the outcome
 * in App.ResultData and then closes the window. Errors are turned into result codes rather than
 * thrown, so App_Exit always has a code to report.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace MsGraphAuthenticator
{
    public class MainWindow : Window
    {
        public MainWindow(Request request, string identity, string scope, bool canChangeMail)
        {
            switch (request)
            {
                case Request.AcquireToken:
                    AcquireToken(identity, scope, canChangeMail);
                    break;

                case Request.DeleteAccount:
                    DeleteAccount(identity);
                    break;

                default:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Called without awaiting from the constructor; ResultData is set before Close so that
        /// App_Exit can read it.
        /// </summary>
        private async void AcquireToken(string identity, string scope, bool canChangeMail)
        {
            App.ResultData = await Authenticate(identity, scope, canChangeMail);
            this.Close();
        }

        private async Task<MsGraphResultData> Authenticate(string identity, string scope, bool canChangeMail)
        {
            AuthenticationResult result = null;
            var scopes = new List<string>();
            // The list holds a single scope, which is null when fewer than four arguments were
            // given.
            scopes.Add(scope);
            // The username match ignores case. With no match, account stays null
            // and the silent call throws MsalUiRequiredException, which leads to the interactive
            // sign-in.
            var accounts = await App.Client.GetAccountsAsync();
            IAccount account = null;
            foreach (var acc in accounts)
            {
                if (string.Equals(acc.Username, identity, StringComparison.OrdinalIgnoreCase))
                {
                    account = acc;
                    break;
                }
            }
            try
            {
                try
                {
                    result = await App.Client
                        .AcquireTokenSilent(scopes, account)
                        .ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    // MsalException from the interactive call, including a user cancel, gives
                    // UserCanceledCode. Other exceptions from either call reach the outer
                    // handlers: HttpRequestException gives HttpErrorCode, and anything else gives
                    // GenericErrorCode.
                    try
                    {
                        result = await App.Client
                            .AcquireTokenInteractive(scopes)
                            .WithLoginHint(identity)
                            .ExecuteAsync();
                    }
                    catch (MsalException e)
                    {
                        Console.WriteLine("Error acquiring token: " + e.Message);
                        return new MsGraphResultData(WelvitorMsGraph.UserCanceledCode);
                    }
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("Error acquiring token: " + e.Message);
                return new MsGraphResultData(WelvitorMsGraph.HttpErrorCode);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error acquiring token: " + e.Message);
                return new MsGraphResultData(WelvitorMsGraph.GenericErrorCode);
            }

            if (result != null)
            {
                // When CanChangeMail is false, a sign-in as a different user shows a warning and
                // starts the whole lookup again. This repeats until the usernames match ignoring
                // case, or a failure code comes back.
                if (!canChangeMail && !string.Equals(result.Account.Username, identity, StringComparison.OrdinalIgnoreCase))
                {
                    string message = string.Format(Properties.MSGraphAuthenticator.ConfimWithRequestedUser, identity);
                    string title = Properties.MSGraphAuthenticator.AlertDialogTitle;
                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return (await Authenticate(identity, scope, canChangeMail));
                }
                return new MsGraphResultData(result.Account.Username, result.AccessToken);
            }
            // Reached only if a call returned null without throwing.
            return new MsGraphResultData(WelvitorMsGraph.GenericErrorCode);
        }

        private async void DeleteAccount(string identity)
        {
            App.ResultData = await DeleteAccountFromStorage(identity);
            this.Close();
        }

        private async Task<MsGraphResultData> DeleteAccountFromStorage(string identity)
        {
            var accounts = await App.Client.GetAccountsAsync();
            IAccount accountFound = null;
            foreach (var acc in accounts)
            {
                // This loop has no break, so if several cached accounts match, the last one is the
                // one removed.
                if (string.Equals(acc.Username, identity, StringComparison.OrdinalIgnoreCase))
                {
                    accountFound = acc;
                }
            }
            if (accountFound != null)
            {
                try
                {
                    // Removal changes the cache, so the Write hook then saves the file without
                    // this account.
                    await App.Client.RemoveAsync(accountFound);
                    return new MsGraphResultData(WelvitorMsGraph.SuccessCode);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error deleting account: " + e.Message);
                }
            }
            // Both "no matching account" and a failed removal end here with the generic error
            // code.
            return new MsGraphResultData(WelvitorMsGraph.GenericErrorCode);
        }
    }
}
