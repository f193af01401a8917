/*
 * Runs the standard sign-in screen. Prepare fills the fields from credentials saved in the
 * registry. Button1_Click sends the entered or saved user to the shared AuthorizationService on a
 * worker thread, then requests a licence and asks PageControl for the next page. PageControl
 * builds the page once and calls Prepare each time it is shown, which resets the attempt counter
 * and hides any error. Block and ChangeState are the only methods that toggle the inputs and the
 * error layout. The dirtyFlag field ties Prepare, the email focus handler and the click handler
 * together: while it is set, the stored user is sent instead of one built from the text boxes.
 */
using InstInterface;
using InstGlobal;
using InstGlobal.UserAuth;
using SupportLib;
using System;
using System.Windows;
using System.Windows.Controls;
using InstHostWpf.Services;
using System.Threading.Tasks;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page, IPage
    {
        /// <summary>
        /// Passed to PageControl.ErrorPage so the error page knows which page raised the error.
        /// </summary>
        PageName id;
        /// <summary>
        /// Shared service whose ErrorCode, ProductLicense and Accessibilities are read after each
        /// call to learn the outcome.
        /// </summary>
        public AuthorizationService authorizationService;
        /// <summary>
        /// Records the last ChangeState call, so the edit handlers and Prepare redo the layout only
        /// while an error is showing.
        /// </summary>
        private bool isErrorState;
        private PageControl control;
        private IProductInstallInstruction product;
        /// <summary>
        /// Set while the fields hold credentials loaded from the registry; the password box then
        /// holds a stored hash, not a typed password.
        /// </summary>
        private bool dirtyFlag;
        /// <summary>
        /// User sent on the last click, or the one read from the registry in Prepare; it is reused
        /// while dirtyFlag is set.
        /// </summary>
        private User user;
        /// <summary>
        /// Login attempts since the fields last changed or the page was prepared.
        /// </summary>
        private int tries;

        public LoginPage()
        {
            // Resource strings are assigned after InitializeComponent because the named controls
            // exist only once the XAML is loaded.
            InitializeComponent();
            title.Text = Res.L1391;
            email.Text = Res.L1257;
            password.Text = Res.L1334;
            errorMessage.Text = Res.L481;
            buttonText.Content = Res.L504;
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add(Res.L49);
            
            dirtyFlag = false;
            tries = 0;
        }

        /// <summary>
        /// Called by PageControl; the parameterless constructor runs first to build the controls,
        /// then the service and product are wired up.
        /// </summary>
        public LoginPage(PageControl control)
            : this()
        {
            this.control = control;
            try
            {
                Logger.Write(Res.L438);

                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }

                // InstructionLoader must already hold the product; PageControl.AddPages loads it
                // before creating this page. Any failure here closes the installer through
                // PageControl.Exit.
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
            }
            catch (Exception e)
            {
                Logger.Write(Res.L695, e);
                control.Exit();
            }

            id = PageName.LoginPage;
            ChangeState(false);
        }


        public bool IsWorkNeeded()
        {
            return false;
        }

        public void DoWork()
        {
        }

        #region EventHandlers
        /// <summary>
        /// Allows three attempts: clicks with tries at 0, 1 and 2 proceed, and a fourth does
        /// nothing until an edit or Prepare sets tries back to 0.
        /// </summary>
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            if (tries < 3)
            {
                tries++;
                Block(true);
                // Both values are read here, on the UI thread, because WPF controls cannot be read
                // from inside the Task.Run worker below.
                string login = emailLabel.Text;
                string password = passwordLabel.Password;
                ErrCode error = ErrCode.None;

                if (authorizationService != null)
                {
                    Logger.Write(Res.L109);
                    await Task.Run(() =>
                    {
                        // With saved credentials the registry user, which carries the password
                        // hash, is sent unchanged; otherwise a new User is built from the typed
                        // values.
                        if (!dirtyFlag)
                        {
                            this.user = new User
                            {
                                Login = login,
                                Password = password,
                            };
                        }
                        authorizationService.Authorize(this.user);
                        error = authorizationService.ErrorCode;
                    });
                }

                // The licence request also runs off the UI thread; its return value is ignored and
                // the outcome is read afterwards from ErrorCode and ProductLicense.
                if (error == ErrCode.None)
                {
                    ChangeState(false);
                    await Task.Run(() =>
                    {
                        return authorizationService.GetLicense();
                    });
                    try
                    {
                        if (authorizationService.ErrorCode != ErrCode.None)
                        {
                            // Shows a repeatable error whose message is the description attribute
                            // of the ErrCode value.
                            control.ErrorPage(id, new ErrorPageInfo { IsManyMessages = false, IsRepeatable = true, Title = Res.L401, Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode) });
                        }
                        else
                        {
                            if (authorizationService.ProductLicense != null)  //Если активная лицензия
                            {
                                control.NextPage(PageName.InstallationPage);
                            }
                            else if (authorizationService.Accessibilities.Count != 0)  //Есть доступные лицензии
                            {
                                control.NextPage(PageName.LicensePage);
                            }                             
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Res.L522, ex);
                        control.ErrorPage(id, new ErrorPageInfo { IsRepeatable = true, Message = Res.L1237, Title = Res.L401 });
                    }
                }
                else
                {
                    // Every rejected login turns the inputs back on. A blocked IP and a lost
                    // server connection get their own messages; any other code gets ChangeState's
                    // default text.
                    if (error == ErrCode.BlockedIp)
                    {
                        Logger.Write(Res.L549);
                        ChangeState(true, Res.L1298);
                        Block(false);
                    }
                    else
                    {
                        if (error == ErrCode.NoServerConnection)
                        {
                            Logger.Write(Res.L497);
                            ChangeState(true, Res.L497);
                            Block(false);
                        }
                        else
                        {
                            ChangeState(true);
                            Block(false);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Starts the target held in a resource string; a failure is only logged, so the page stays
        /// usable.
        /// </summary>
        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write(Res.L545);
                System.Diagnostics.Process.Start(Res.L41);
            }
            catch (Exception ex)
            {
                Logger.Write(Res.L538, ex);
            }
        }
        
        #endregion

        /// <summary>
        /// The error layout moves the login button down by 41 (top margin 222 to 263) and cuts the
        /// remind label's bottom margin by the same 41 (108 to 67) to make room for the message.
        /// When no message is given, the default text is used and the fallback is logged.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Collapsed;
                errorMessage.Visibility = Visibility.Collapsed;
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180, 263, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 67);
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else 
                {
                    Logger.Write(Res.L554);
                    errorMessage.Text = Res.L481;
                }
            }
        }

        /// <summary>
        /// Disables the inputs and shows the loading indicator in place of the button caption while
        /// a request runs; Block(false) undoes both.
        /// </summary>
        private void Block(bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;
            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Collapsed;
                loading.Visibility = Visibility.Visible;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Collapsed;
            }
        }

        
        /// <summary>
        /// The first focus on the email field after a registry prefill clears both fields, so the
        /// next click builds a new User instead of sending the stored hash.
        /// </summary>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (dirtyFlag)
            {
                dirtyFlag = false;
                emailLabel.Text = String.Empty;
                passwordLabel.Password = String.Empty;
            }
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        /// <summary>
        /// PageControl calls this through the page's dispatcher each time the page is shown.
        /// </summary>
        public void Prepare(object param = null)
        {
            this.tries = 0;
            dirtyFlag = false;
            Dispatcher.Invoke(new Action(() =>
            {
                this.user = UserAuthInfo.GetAuthInfoFromRegistry(this.product.ProductDescription.Manufacturer, this.product.ProductDescription.Locale, this.product.ProductDescription.Name);
                if (this.user != null)
                {
                    // Fills the fields only when both login and hash are present; the login shown
                    // is the one resolved by UserAreaFunctions.
                    if (!String.IsNullOrEmpty(this.user.Login) && !String.IsNullOrEmpty(this.user.PasswordHash))
                    {
                        ErrCode error;
                        emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(this.user.Login, out error);
                        passwordLabel.Password = this.user.PasswordHash;
                        dirtyFlag = true;
                    }
                }
                else
                {
                    // With no saved entry, any text left from an earlier visit is cleared.
                    emailLabel.Text = String.Empty;
                    passwordLabel.Password = String.Empty;
                }
                
            }));
            
            // Re-enables the inputs in case an earlier attempt left them blocked, and hides any
            // error.
            Block(false);
            if (this.isErrorState)
            { 
                ChangeState(false);
            }
        }

        /// <summary>
        /// Any edit restores three attempts and hides an error that is showing.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            this.tries = 0;
            if (this.isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.tries = 0;
            if (this.isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
