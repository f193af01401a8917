/*
 * Runs the sign-in screen for the demo-with-licence variant. Like the standard login page, it
 * authorizes off the UI thread and then requests a licence. The difference is that any successful
 * licence call goes straight to the installation page, with no licence-choice step. A register
 * link leads to the registration page. Prepare can take a login string in place of the registry
 * lookup, so another page can open this one with the email already filled in. Block and
 * ChangeState also move and toggle the register link and separator. The dirtyFlag, tries and
 * isErrorState fields play the same roles as on the standard page.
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
    /// Interaction logic for LoginPageDemo.xaml
    /// </summary>
    public partial class LoginPageDemo : Page, IPage
    {
        /// <summary>
        /// Sent with errors to PageControl.ErrorPage; it carries the LoginPage name because this
        /// page is registered under that key.
        /// </summary>
        PageName id;
        public AuthorizationService authorizationService;
        private bool isErrorState;
        private PageControl control;
        private IProductInstallInstruction product;
        /// <summary>
        /// True while the fields show registry credentials, so the saved User with its password
        /// hash is sent as is.
        /// </summary>
        private bool dirtyFlag;
        private User user;
        /// <summary>
        /// Counts clicks since the last edit or Prepare; Button1_Click ignores clicks once it
        /// reaches three.
        /// </summary>
        private int tries;

        public LoginPageDemo()
        {
            InitializeComponent();
            title.Text = Res.L1391;
            email.Text = Res.L1257;
            password.Text = Res.L1334;
            errorMessage.Text = Res.L481;
            buttonText.Content = Res.L504;
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add(Res.L49);
            // Both hyperlinks have their XAML inlines replaced by the resource text.
            RegisterLink.Inlines.Clear();
            RegisterLink.Inlines.Add(Res.L1463);            
            // Prepare sets this back to false before the page is first shown, and sets it again
            // only if it finds saved credentials.
            this.dirtyFlag = true;
        }

        /// <summary>
        /// PageControl creates this only when the product's custom parameter selects the
        /// demo-with-licence mode.
        /// </summary>
        public LoginPageDemo(PageControl control)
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
                               
                // Depends on PageControl.AddPages having loaded the product first; if any step
                // fails, the installer closes.
                this.product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = this.product;
            }
            catch (Exception e)
            {
                Logger.Write(Res.L695, e);
                control.Exit();
            }
            
            this.id = PageName.LoginPage;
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
        /// Click with tries at 0, 1 or 2 proceeds; once tries reaches 3, clicks are ignored until
        /// TextChanged, PasswordChanged or Prepare resets it.
        /// </summary>
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            if (tries < 3)
            {                
                Block(true);
                this.tries++;
                // Field values are copied on the UI thread before the worker starts, since the
                // worker cannot touch WPF controls.
                string login = emailLabel.Text;
                string password = passwordLabel.Password;
                ErrCode error = ErrCode.None;

                if (authorizationService != null)
                {
                    Logger.Write(Res.L109);
                    await Task.Run(() =>
                    {
                        // A new User is built only when the fields were typed by hand; otherwise
                        // the stored user from Prepare is reused.
                        if (!this.dirtyFlag)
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

                if (error == ErrCode.None)
                {
                    ChangeState(false);
                    // The licence call's return value is discarded; success or failure is read
                    // from ErrorCode once it finishes.
                    await Task.Run(() =>
                    {
                        return authorizationService.GetLicense();                        
                    });
                    try
                    {
                        if (authorizationService.ErrorCode != ErrCode.None)
                        {
                            control.ErrorPage(id, new ErrorPageInfo { IsManyMessages = false, IsRepeatable = true, Title = Res.L401, Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode) });
                        }
                        else
                        {
                            // Unlike the standard login page, success does not check
                            // ProductLicense or Accessibilities; this variant has no LicensePage
                            // to go to.
                            control.NextPage(PageName.InstallationPage);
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
                    // Failed logins re-enable the inputs and show an error. The blocked-IP message
                    // uses a different resource from the standard page.
                    if (error == ErrCode.BlockedIp)
                    {
                        Logger.Write(Res.L549);
                        ChangeState(true, Res.L1302);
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
        /// Goes to the registration page through PageControl; a failed switch is logged and the
        /// page stays as it is.
        /// </summary>
        private void RegisterLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write(Res.L1419 + PageName.RegistrationPage);
                control.NextPage(PageName.RegistrationPage);
            }
            catch (Exception ex)
            {
                Logger.Write(Res.L538, ex);
            }
        }

        /// <summary>
        /// Starts the target held in a resource string; any exception is logged and swallowed.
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
        /// Also disables the register link, so no navigation can start while authorization is in
        /// flight.
        /// </summary>
        private void Block(bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;
            registerLabel.IsEnabled = !isBlocked;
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
        /// In the error layout the login button, register link and separator all move down by 41
        /// (222 to 263, 277 to 318, 282 to 323), and the remind label's bottom margin drops by 41
        /// (108 to 67). The default error text differs from the one set in the constructor.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null)
        {            
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Collapsed;
                errorMessage.Visibility = Visibility.Collapsed;                                
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(184, 0, 345, 108);
                registerLabel.Margin = new Thickness(353, 277, 186, 0);
                separator.Margin = new Thickness(321, 282, 329, 0);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180, 263, 180, 0);
                remindLabel.Margin = new Thickness(184, 0, 345, 67);
                registerLabel.Margin = new Thickness(353, 318, 186, 0);
                separator.Margin = new Thickness(321, 323, 329, 0);
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else
                {
                    Logger.Write(Res.L554);
                    errorMessage.Text = Res.L467;
                }
            }
        }

        /// <summary>
        /// Clears prefilled registry credentials on the first focus, making the user type new ones.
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
        
        /// <summary>
        /// Public reset that empties both fields and leaves the error layout; unlike the focus
        /// handler, it leaves dirtyFlag unchanged.
        /// </summary>
        public void ResetState()
        {
            emailLabel.Text = String.Empty;
            passwordLabel.Password = String.Empty;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        /// <summary>
        /// Runs on the page's dispatcher. A non-null param must be a string (the login to show),
        /// and other types throw InvalidCastException. When param is given, the registry lookup is
        /// skipped and the password box is left as it was.
        /// </summary>
        public void Prepare(object param = null)
        {
            this.tries = 0;
            this.dirtyFlag = false;
            Dispatcher.Invoke(new Action(() =>
            {
                if (param != null)
                {                                      
                    emailLabel.Text = (string)param;
                }
                else
                {
                    // The registry entry is keyed by the product's manufacturer, locale and name.
                    this.user = UserAuthInfo.GetAuthInfoFromRegistry(this.product.ProductDescription.Manufacturer, this.product.ProductDescription.Locale, this.product.ProductDescription.Name);
                    if (this.user != null)
                    {
                        // Fills both fields and sets dirtyFlag only when login and hash are both
                        // present; a partial entry leaves the fields untouched.
                        if (!String.IsNullOrEmpty(this.user.Login) && !String.IsNullOrEmpty(this.user.PasswordHash))
                        {
                            ErrCode error;
                            emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(this.user.Login, out error);
                            passwordLabel.Password = this.user.PasswordHash;
                            this.dirtyFlag = true;
                        }
                    }
                    else
                    {
                        emailLabel.Text = String.Empty;
                        passwordLabel.Password = String.Empty;
                    }
                }
            }));
            
            // Leaves the page unblocked and in the normal layout, whatever the state of its last
            // visit.
            Block(false);
            if (this.isErrorState)
            {
                ChangeState(false);
            }
        }

        public void Pause()
        {

        }

        public void Continue()
        {

        }

        /// <summary>
        /// Editing the email gives three fresh attempts and hides a visible error.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            this.tries = 0;
            if (this.isErrorState)
            {
                ChangeState(false);
            }
        }

        /// <summary>
        /// Password edits reset the attempt counter and error display the same way.
        /// </summary>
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
