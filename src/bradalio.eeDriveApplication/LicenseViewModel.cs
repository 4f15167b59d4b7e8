/*
 * Backs the license page. It signs the user in through OpenID Connect in the system browser and
 * keeps the resulting tokens. It uses them to download a license for a serial number and hand it
 * to LicenseManager. The loggedIn flag drives the visibility properties and the can-execute state
 * of the commands, so updateCommands runs after each change. Importing logs in first if needed,
 * refreshes an expired access token, asks for a serial number in a dialog, then fetches, decodes
 * and stores the license.
 */
using bradalio.Language.Properties;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml;
using System.Security.Principal;
using IdentityModel;
using log4net;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Net;
using System.Security.Claims;
using IdentityModel.Client;

namespace bradalio.eeDriveApplication
{
    public class LicenseViewModel : BaseViewModel
    {
        public LicenseViewModel()
        {
            // Sets the proxy for every HttpClient in the process and sends the current Windows
            // user's credentials to it.
            HttpClient.DefaultProxy = new WebProxy
            {
                Credentials = CredentialCache.DefaultCredentials
            };

            // Sign-in opens the system browser at the authority's login page. Both back-channel
            // handlers also send Windows default credentials.
            var options = new OidcClientOptions
            {
                Authority      = "https://keycloak.identity.example/auth/realms/products",
                ClientId       = "YOUR_CLIENT_ID",
                Scope          = "openid",
                RedirectUri    = "http://localhost/sample",
                Browser        = new SystemBrowser(),
                BackchannelHandler = new HttpClientHandler { UseDefaultCredentials = true},
                RefreshTokenInnerHttpHandler = new HttpClientHandler { UseDefaultCredentials = true }
            };
            client = new OidcClient(options);

            ImportLicenseCommand = new StandardCommand(canImportLicense, importLicense);
            DeleteLicenseCommand = new StandardCommand(canDeleteLicense, deleteLicense);
            // The lambda wraps the Task-returning login so it fits the command delegate.
            // Exceptions are already caught inside login.
            LoginCommand         = new StandardCommand(canLogin, async (obj) => await login(obj));
            LogoutCommand        = new StandardCommand(canLogout, logout);
            ToggleLicenseCommand = new StandardCommand(null, toggleLicense);
            // Setting the field directly skips the change notifications and command refresh that
            // the LoggedIn setter would raise.
            loggedIn = false;
            logger = LogManager.GetLogger(typeof(LicenseViewModel));
        }

        private OidcClient client;

        private string accessToken;

        /// <summary>
        /// importLicense compares this with the local clock to decide whether to refresh before
        /// calling the license service.
        /// </summary>
        private DateTimeOffset accessTokenExpiration;

        private string refreshToken;

        private bool loggedIn;
       
        private ILog logger;

        public StandardCommand ImportLicenseCommand
        {
            get;
        }

        public StandardCommand DeleteLicenseCommand
        {
            get;
        }

        public StandardCommand LoginCommand
        {
            get;
        }

        public StandardCommand LogoutCommand
        {
            get;
        }

        public StandardCommand ToggleLicenseCommand
        {
            get;
        }

        private string name;

        public string Name
        {
            get => name;
            private set
            {
                name = value;
                onPropertyChanged(nameof(Name));
            }
        }

        public System.Windows.Visibility LoggedInVisible
        {
            get
            {
                if (loggedIn)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        public System.Windows.Visibility NotLoggedInVisible
        {
            get
            {
                if (loggedIn)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        public bool LoggedIn 
        { 
            get => loggedIn;
            // Each change notifies both visibility properties, which derive from the same flag,
            // and re-evaluates the commands that depend on login state.
            private set
            {
                loggedIn = value;
                onPropertyChanged(nameof(LoggedIn));
                onPropertyChanged(nameof(LoggedInVisible));
                onPropertyChanged(nameof(NotLoggedInVisible));
                updateCommands();
            }
        }

        private string username;

        public string Username
        {
            get => username;
            set
            {
                username = value;
                onPropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// ToggleLicenseCommand is left out; it is created with null as its can-execute argument.
        /// </summary>
        private void updateCommands()
        {
            ImportLicenseCommand.RaiseCanExecuteChanged();
            DeleteLicenseCommand.RaiseCanExecuteChanged();
            LoginCommand.RaiseCanExecuteChanged();
            LogoutCommand.RaiseCanExecuteChanged();
        }

        private async void logout(object obj)
        {
            try
            {
                // On an error result the user stays logged in and nothing is shown. Only
                // exceptions produce a dialog.
                var logoutResult = await client.LogoutAsync(null);
                if (!logoutResult.IsError)
                {
                    LoggedIn = false;
                    Username = string.Empty;
                    Name = string.Empty;
                }
            }
            catch (Exception e)
            {
                _ = DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.UserManagementString, Resources.LogoutErrorString + ": " + e.Message);
                logger.Error("Error logout: " + e.Message, e);
            }
            updateCommands();
        }

        private void toggleLicense(object arg)
        {
            TestLicenseWindow testLicenseWindow = new TestLicenseWindow();
            testLicenseWindow.ShowDialog();
            // Raising the change makes the bound list read a fresh copy from LicenseManager after
            // the modal window closes.
            onPropertyChanged("Licenses");
        }

        private bool canLogout(object arg)
        {
            return loggedIn;
        }

        private async Task login(object obj)
        {
            try
            {
                // LoginAsync waits for the browser round trip. An error text of "UserCancel" gets
                // a separate message below.
                var loginResult = await client.LoginAsync(null);

                if (loginResult.IsError)
                {
                    var dialogString = Resources.LoginErrorString + ": " + loginResult.Error;
                    if (loginResult.Error == "UserCancel")
                    {
                        dialogString = Resources.UserCancelString;
                    }
                    _ = DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.UserManagementString, dialogString);
                    logger.Info("Error during login process: " + loginResult.Error);
                }
                else
                {
                    logger.Info("Successful login");
                    LoggedIn = true;
                    Name = loginResult.User.Identity.Name;
                    // Username stays unchanged when the token has no preferred_username claim.
                    var username = loginResult.User.FindFirst("preferred_username");
                    if (username != null)
                    {
                        Username = username.Value;
                    }
                    // importLicense uses these three values to call the license service and renew
                    // access.
                    accessToken = loginResult.AccessToken;
                    accessTokenExpiration = loginResult.AccessTokenExpiration;
                    refreshToken = loginResult.RefreshToken;
                }
            }
            catch (Exception e)
            {
                _ = DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.UserManagementString, Resources.LoginErrorString + ": " + e.Message);
                logger.Error("Error logging in: " + e.Message, e);
            }
            updateCommands();
            
        }

        private bool canLogin(object arg)
        {
            return !loggedIn;
        }

        private bool canImportLicense(object arg)
        {
            return true;
        }

        private string selectedLicense;

        private void deleteLicense(object obj)
        {
            // DeleteLicense ignores keys not in the dictionary. canDeleteLicense keeps a null
            // selection from reaching it.
            LicenseManager.Instance.DeleteLicense(selectedLicense);
            onPropertyChanged("Licenses");
        }

        private bool canDeleteLicense(object arg)
        {
            return selectedLicense != null;
        }

        /// <summary>
        /// async void: the command cannot await it, so every failure after login is caught here and
        /// shown as a dialog.
        /// </summary>
        private async void importLicense(object obj)
        {
            if (!loggedIn)
            {
                // When login fails or is cancelled, loggedIn stays false and the import stops
                // here; login has already shown its own message.
                await login(null);
                if (!loggedIn)
                {
                    return;
                }
            }

            try
            {
                // The DateTimeOffset is compared with local time. A failed refresh keeps the old
                // tokens, and the request goes ahead with them.
                if (DateTime.Now > accessTokenExpiration)
                {
                    var refreshResult = await client.RefreshTokenAsync(refreshToken);
                    if (!refreshResult.IsError)
                    {
                        accessToken = refreshResult.AccessToken;
                        accessTokenExpiration = refreshResult.AccessTokenExpiration;
                        refreshToken = refreshResult.RefreshToken;
                    }
                }

                

                HttpClientHandler clientHandler = new HttpClientHandler
                {
                    UseDefaultCredentials = true
                };
                // A new client per import carries the bearer token in its default headers for the
                // request below.
                HttpClient httpClient = new HttpClient(clientHandler);
                httpClient.DefaultRequestHeaders.Add("accept", "*/*");
                httpClient.DefaultRequestHeaders.Add("authorization", "Bearer " + accessToken);
                

                CustomDialog dialog = new CustomDialog
                {
                    Title = Resources.ImportLicenseString
                };
                // The view model calls back to hide the dialog. WaitUntilUnloadedAsync then
                // resumes here once the dialog is gone, and DialogResult and Serialnumber are read
                // from the view model.
                var dataContext = new ImportLicenseViewModel(() => { _ = DialogCoordinator.Instance.HideMetroDialogAsync(this, dialog); });
                dialog.Content = new ImportLicenseControl
                {
                    DataContext = dataContext
                };
                await DialogCoordinator.Instance.ShowMetroDialogAsync(this, dialog);
                await dialog.WaitUntilUnloadedAsync();
                
                
                if (dataContext.DialogResult)
                {   
                   
                    // For example, serial number 123 requests LicenseAddress?serialnumber=123,
                    // with the value appended as typed.
                    var response = await httpClient.GetAsync(eeDriveApplication.Properties.Settings.Default.LicenseAddress + "?serialnumber=" + dataContext.Serialnumber);

                    
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is Base64 text of UTF-8 XML. Bad Base64 or bad XML throws into
                        // the catch below.
                        var licBytes = Convert.FromBase64String(await response.Content.ReadAsStringAsync());
                        var xmlLicense = new XmlDocument();
                        xmlLicense.LoadXml(Encoding.UTF8.GetString(licBytes));
                        if (xmlLicense != null)
                        {
                            LicenseManager.Instance.AddLicense(xmlLicense);
                            onPropertyChanged(nameof(Licenses));
                        }
                    }
                    else
                    {
                        // Non-success status codes show the HTTP reason phrase instead.
                        _ = DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ImportLicenseString, Resources.ImportLicenseFailedString + ": " + response.ReasonPhrase);
                    }
                }
                
            }
            catch (Exception e)
            {
                _ = DialogCoordinator.Instance.ShowModalMessageExternal(this, Resources.ImportLicenseString, Resources.ImportLicenseFailedString + ": " + e.Message);
            }
        }

        /// <summary>
        /// Holds the dictionary key of the selected list row, which is the controller serial
        /// number, and enables or disables delete.
        /// </summary>
        public string SelectedLicense
        {
            get => selectedLicense;
            set
            {
                selectedLicense = value;
                DeleteLicenseCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Each read returns a new array from LicenseManager, so raising a change for this name
        /// refreshes the bound list.
        /// </summary>
        public IEnumerable<KeyValuePair<string,LicenseObject>> Licenses
        {
            get => LicenseManager.Instance.Licenses;
        }
    }
}
