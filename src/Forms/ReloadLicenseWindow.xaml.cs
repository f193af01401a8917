/*
 * Shows a modal sign-in window that renews a product's licence. Prepare loads the login and stored
 * password hash saved in the registry for the product and then clears the loginChanged and
 * passwordChanged flags. The focus and change handlers set those flags again once the user touches
 * a box. The login button copies only the changed fields into the user object before calling
 * Authorize on the shared AuthorizationService. On success the window sets DialogResult to true.
 * On failure it shows the error row and allows up to three attempts between edits.
 */
using InstGlobal;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;
using UserAuth = InstGlobal.UserAuth;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    public partial class ReloadLicenseWindow : Window
    {
        /// <summary>
        /// Количество допустимых попыток.
        /// </summary>
        private int tries;

        /// <summary>
        /// Пользователь.
        /// </summary>
        private UserAuth.User user;

        /// <summary>
        /// Описание текущего продукта.
        /// </summary>
        private ProductDescription product;

        /// <summary>
        /// Состояние ошибки.
        /// </summary>
        private bool isErrorState = false;

        /// <summary>
        /// Сервис запросов на аутентификацию.
        /// </summary>
        private AuthorizationService authorizationService;

        /// <summary>
        /// Изменился ли логин в процессе заполнения формы.
        /// </summary>
        private bool loginChanged;

        /// <summary>
        /// Изменился лм пароль в процессе заполнения формы.
        /// </summary>
        private bool passwordChanged;

        /// <summary>
        /// Инициализация окна.
        /// </summary>
        public ReloadLicenseWindow()
        {
            InitializeComponent();

            title.Text = "Авторизация";
            email.Text = "Эл. почта или имя пользователя";
            password.Text = "Пароль";
            errorMessage.Text = "Неправильный адрес и/или пароль";
            buttonText.Content = "Войти";

            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("Забыли почту?");          

            tries = 0;
        }

        /// <summary>
        /// Инициализация окна.
        /// </summary>
        /// <param name="product"> продукт, для которого необходимо получить лицензию.</param>
        public ReloadLicenseWindow(ProductDescription product) : this()
        {
            this.product = product;

            // Hides the error row before the service is fetched and the fields are filled.
            ChangeState(false);

            // Prepare writes the product into this service, so the service has to be fetched
            // first.
            authorizationService = AuthorizationService.GetInstance();

            Prepare();
        }

        /// <summary>
        /// Инициализация окна.
        /// </summary>
        /// <param name="product"> продукт, для которого необходимо получить лицензию.</param>
        /// <param name="splash"> заставка.</param>
        public ReloadLicenseWindow(ProductDescription product, SplashScreen splash) : this(product)
        {
            // A zero TimeSpan closes the splash screen at once; when no splash is passed, nothing
            // is closed.
            splash?.Close(TimeSpan.Zero);
        }

        /// <summary>
        /// Готовит страницу к загрузке.
        /// </summary>
        /// <param name="param"> параметры, которые были переданы со страницы, с которой был переход.</param>
        private void Prepare(object param = null)
        {
            tries = 0;

            // Called from the constructor on the UI thread, so Invoke runs the delegate at once
            // and the boxes are filled before Prepare continues.
            Dispatcher.Invoke(new Action(() =>
            {
                authorizationService.CurrentProductDescription = product;

                // Stored credentials are looked up by manufacturer, locale and product name.
                user = UserAuthInfo.GetAuthInfoFromRegistry(product.Manufacturer, product.Locale, product.Name);

                if (user != null)
                {
                    // If a stored record lacks either the login or the hash, both boxes are left
                    // as they are.
                    if (!string.IsNullOrEmpty(user.Login) && !string.IsNullOrEmpty(user.PasswordHash))
                    {
                        ErrCode error;

                        // The stored login is passed through ResolveUserLogin before it is shown.
                        emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out error);
                        // The password box receives the stored hash, not a plain password. Unless
                        // the user edits this box, the click handler leaves user.Password
                        // untouched and sends the user object as it was loaded.
                        passwordLabel.Password = user.PasswordHash;
                    }
                }
                else
                {
                    // With no stored record, an empty user is created; the click handler later
                    // fills it from the boxes.
                    user = new UserAuth.User();

                    emailLabel.Text = string.Empty;
                    passwordLabel.Password = string.Empty;
                }
            }));

            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
            // This must run after the boxes are filled: setting their text raised TextChanged and
            // PasswordChanged, which set these flags, and clearing them here marks the prefilled
            // values as untouched.
            loginChanged = false;
            passwordChanged = false;
        }

        /// <summary>
        /// Блокирует/разбокирует кнопки и поля для ввода.
        /// </summary>
        /// <param name="isBlocked"> true, если нужно заблокировать.</param>
        private void Block(bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            // The remind link is locked too, so no other action starts while a request is running.
            remindLabel.IsEnabled = !isBlocked;

            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Меняет состояние страницы.
        /// </summary>
        /// <param name="isErrorState"> состояние ошибки.</param>
        /// <param name="message"> сообщение ошибки</param>
        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;

            if (isErrorState == false)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                // Without the error row the button sits 41 units higher (222 instead of 263), and
                // the remind link's bottom margin grows by the same 41 (108 instead of 67), which
                // lifts it by that amount.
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
                    Logger.Write("Неправильный адрес и/или пароль");
                    errorMessage.Text = "Неправильный адрес и/или пароль";
                }
            }
        }

        /// <summary>
        /// Обработчик события нажатия на кнопку "Войти".
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // Example: three rejected sign-ins raise tries to 3, and a fourth click is ignored
            // until either box is edited, which sets tries back to 0.
            if (tries < 3)
            {
                tries++;

                Block(true);

                // Only fields the user touched are copied, so untouched prefilled values keep what
                // was loaded from the registry.
                if (passwordChanged)
                {
                    user.Password = passwordLabel.Password;
                }
                if (loginChanged)
                {
                    user.Login = emailLabel.Text;
                }

                ErrCode error = ErrCode.None;
                if (authorizationService != null)
                {
                    Logger.Write("Пробуем продлить лицензию");

                    // Authorize runs on a thread-pool thread so the loading image keeps animating;
                    // the code is copied inside the task and read after the await returns.
                    await Task.Run(() =>
                    {
                        authorizationService.Authorize(user);
                        error = authorizationService.ErrorCode;
                    });
                }

                if (error == ErrCode.None)
                {
                    Logger.Write("Запрос выполнен успешно. Поставщик логина и пароля найден. Переходим в продукт.");

                    // Hides any error before DialogResult is set below; for a window opened with
                    // ShowDialog, this closes it and returns true to the caller.
                    ChangeState(false);

                    //Прерываем выполнение.
                    DialogResult = true;
                }
                else
                {
                    // A blocked address gets its own message telling the user to wait, and the
                    // input is unlocked again.
                    if (error == ErrCode.BlockedIp)
                    {
                        Logger.Write("Ошибка со стороны сервера. IP-адрес заблокирован. Ждите разблокировки.");
                        ChangeState(true, message: "Ошибка со стороны сервера. Ждите разблокировки");
                        Block(false);
                    }
                    else
                    {
                        // Every other failure shows the generic wrong address or password message.
                        ChangeState(true);
                        Block(false);
                    }
                }
            }
        }

        /// <summary>
        /// Обработчик события нажатия на ссылку.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start opens the address with the system's default handler; a failure is
                // only logged and the window stays as it is.
                Logger.Write("Переход по ссылке восстановления имени видеосервера из браузера");
                Process.Start(@"https://portal.example/login.php?email");
            }
            catch (Exception exc)
            {
                Logger.Write("Не удалось перейти по ссылке.", exc);
            }
        }

        /// <summary>
        /// Обработчик события получения фокуса.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the first focus of each box clears it, so a prefilled login is wiped as soon as
            // the user enters the box; later focus keeps the typed text.
            if (sender is TextBox text)
            {
                if (!loginChanged)
                {
                    text.Text = string.Empty;
                }
                loginChanged = true;
            }
            // The password box uses the same handler, so its first focus removes the stored hash
            // and the user has to type the password.
            if (sender is PasswordBox pass)
            {
                if (!passwordChanged)
                {
                    pass.Password = string.Empty;
                }
                passwordChanged = true;
            }
        }

        /// <summary>
        /// Событие изменения содержимого в поле ввода текста.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit gives three fresh attempts and marks the login as typed by the user, so the
            // click handler sends it.
            tries = 0;
            loginChanged = true;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        /// <summary>
        /// Событие изменения содержимого в поле ввода пароля.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            passwordChanged = true;
            if (isErrorState)
            {
                // Editing the password hides the error row and returns the layout to its compact
                // positions.
                ChangeState(false, message: null);
            }
        }
    }
}
