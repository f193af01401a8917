/*
 * Runs the registration step, in which a user registers by e-mail address alone and then receives
 * a licence. The address is checked locally before anything is sent. Registration and the licence
 * request then run on background tasks while the button shows a loading image. Depending on the
 * service's error code, the page moves to the login page, the installation page or an error page.
 * Up to three submissions are allowed; editing the address or calling Prepare resets the count.
 * ChangeState and Block share the error flag and handle the layout and input locking.
 */
using InstGlobal;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;
using UserAuth = InstGlobal.UserAuth;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Страница регистрации.
    /// </summary>
    public partial class RegistrationPageDemo : Page, IPage
    {
        /// <summary>
        /// Контроллер страниц.
        /// </summary>
        private PageControl control;

        /// <summary>
        /// Идентификатор страницы.
        /// </summary>
        PageName id;

        /// <summary>
        /// Сервис запросов на аутентификацию.
        /// </summary>
        public AuthorizationService authorizationService;

        /// <summary>
        /// Активно ли состояние ошибки.
        /// </summary>
        private bool isErrorState = false;

        /// <summary>
        /// Количество доступных попыток.
        /// </summary>
        private int tries;

        /// <summary>
        /// Инициализация окна.
        /// </summary>
        public RegistrationPageDemo()
        {
            InitializeComponent();

            title.Text = "Регистрация";
            message.Text = "Заполните форму для регистрации в PelrarexLogin";
            errorMessage.Text = "Проверьте правильность адреса и повторите попытку";
            buttonText.Content = "Продолжить";

            AccountLink.Inlines.Clear();
            AccountLink.Inlines.Add("Есть аккаунт");
            // The attempt counter starts at zero; NextButtonClick accepts three submissions and
            // then ignores clicks until the address text changes or Prepare runs.
            tries = 0;
        }

        /// <summary>
        /// Инициализация окна.
        /// </summary>
        /// <param name="control"> контроллер страниц.</param>
        public RegistrationPageDemo(PageControl control) : this()
        {
            this.control = control;
            try
            {
                Logger.Write("Создается экземпляр сервиса запросов на аутентификацию");
                // The field is public, so a service assigned earlier is kept; otherwise the shared
                // singleton is used.
                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }
            }
            catch (Exception e)
            {
                Logger.Write("Не удалось создать экземпляр сервиса запросов на аутентификацию", e);
                // If the service cannot be obtained, the wizard is told to exit; construction
                // still continues below.
                control.Exit();
            }
            id = PageName.RegistrationPage;
            // Starts with the error row hidden and the button and link in their compact positions.
            ChangeState(false);
        }

        /// <summary>
        /// Возвращает true если необходимо выполнить работу.
        /// </summary>
        /// <returns> true если необходимо выполнить работу.</returns>
        public bool IsWorkNeeded() => false;

        /// <summary>
        /// Выполняет необходимую работу.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// Обработчик события нажатия на кнопку.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private async void NextButtonClick(object sender, RoutedEventArgs e)
        {
            // Example: three clicks with a malformed address raise tries to 3 and show the error
            // each time. A fourth click is ignored until the user edits the box, which sets tries
            // back to 0.
            if (tries < 3)
            {
                tries++;

                // Hides any earlier error and locks the input, with the loading image, before the
                // request starts.
                ChangeState(false);
                Block(true);

                string login = emailTextBox.Text;
                // The address is validated locally first, so an invalid one never reaches the
                // registration request.
                bool isEmail = authorizationService.IsCorrectEmail(login);
                ErrCode error = ErrCode.None;

                if (isEmail)
                {
                    Logger.Write("Производится регистрация...");

                    // Registration runs on a thread-pool thread so the window keeps drawing the
                    // loading image. Its code is copied into the local variable inside the task
                    // because the service's ErrorCode is read again after GetLicense.
                    await Task.Run(() =>
                    {
                        // An empty password is sent, because this registration needs only the
                        // e-mail address.
                        authorizationService.Registration(new UserAuth.User() { Login = login, Password = string.Empty });
                        error = authorizationService.ErrorCode;
                    });

                    try
                    {
                        // An existing account sends the user to sign in, and the typed address is
                        // passed to the controller along with the login page.
                        if (error == ErrCode.UserAlreadyExists)
                        {
                            control.NextPage(PageName.LoginPage, login);
                        }
                        else // успешная регистрация или ошибка, которая не препятствует последующему входу
                        {
                            // Any other result, including success, goes on to request a licence;
                            // the check below reads the code GetLicense leaves in the service, not
                            // the registration code.
                            await Task.Run(() => authorizationService.GetLicense());

                            if (authorizationService.ErrorCode != ErrCode.None)
                            {
                                // The error page gets this page's id and a repeatable error, and
                                // its text is the description attribute of the error code, read
                                // through EnumSupport.
                                control.ErrorPage(id, new ErrorPageInfo()
                                {
                                    IsManyMessages = false,
                                    IsRepeatable = true,
                                    Title = "Ошибка",
                                    Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode)
                                });
                            }
                            else
                            {
                                // After the licence is received the input stays locked; Prepare
                                // unlocks it if the page is shown again.
                                control.NextPage(PageName.InstallationPage, null);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Catches failures in the licence request and in navigation; the
                        // registration task above is outside this block.
                        Logger.Write("Возникла непредвиденная ошибка при обращении к APIKeyService", exc);
                        control.ErrorPage(id, new ErrorPageInfo()
                        {
                            IsRepeatable = true,
                            Message = "Возникла непредвиденная ошибка",
                            Title = "Ошибка"
                        });
                    }
                }
                else
                {
                    // An invalid address shows its own message and unlocks the input for
                    // correction; the attempt still counts toward the three.
                    ChangeState(true, message: "Неверный адрес");
                    Block(false);
                }
            }
        }

        /// <summary>
        /// Обработчик события нажатия на ссылку.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void AccountLink_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Переход на страницу " + PageName.LoginPage);
            // The link goes straight to sign-in without passing an address.
            control.NextPage(PageName.LoginPage);
        }

        /// <summary>
        /// Меняет состояние страницы.
        /// </summary>
        /// <param name="isErrorState"> состояние ошибки.</param>
        /// <param name="message"> сообщение ошибки</param>
        private void ChangeState(bool isErrorState, string message = null)
        {
            // Remembered so that TextChanged and Prepare reset the layout only while an error is
            // actually shown.
            this.isErrorState = isErrorState;

            if (isErrorState == false)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                // Without the error row the button and link sit 39 units higher: 217 instead of
                // 256 for the button, and 272 instead of 311 for the link.
                nextButton.Margin = new Thickness(180, 217, 180, 0);
                linkLabel.Margin = new Thickness(185, 272, 185, 0);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                nextButton.Margin = new Thickness(180, 256, 180, 0);
                linkLabel.Margin = new Thickness(185, 311, 185, 0);

                // With no specific text, the generic address and password message is shown.
                if (message != null)
                {
                    Logger.Write("Обнаружена ошибка: " + message);
                    errorMessage.Text = message;
                }
                else
                {
                    Logger.Write("Обнаружена ошибка");
                    errorMessage.Text = "Неправильный адрес и/или пароль";
                }
            }
        }

        /// <summary>
        /// Блокирует/разбокирует кнопки и поля для ввода.
        /// </summary>
        /// <param name="isBlocked"> true, если нужно заблокировать.</param>
        private void Block(bool isBlocked)
        {
            // The link is disabled too, so the user cannot leave the page while a request is
            // running.
            nextButton.IsEnabled = !isBlocked;
            linkLabel.IsEnabled = !isBlocked;
            emailTextBox.IsEnabled = !isBlocked;

            if (isBlocked)
            {
                // The loading image takes the place of the caption inside the button while it is
                // locked.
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
        /// Готовит страницу к загрузке.
        /// </summary>
        /// <param name="param"> параметры, которые были переданы со страницы, с которой был переход.</param>
        public void Prepare(object param = null)
        {
            // Each visit starts with three fresh attempts, unlocked input and no error row.
            tries = 0;
            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
            // Clearing the box raises TextChanged if it held text, which repeats the same resets.
            emailTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Выдает сигнал о необходимости ставить процесс на паузу.
        /// </summary>
        public void Pause()
        {
        }
        
        /// <summary>
        /// Выдает сигнал о необходимости продолжить процесс.
        /// </summary>
        public void Continue()
        {
        }
        private void EmailTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit gives three fresh attempts and hides the error row.
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
