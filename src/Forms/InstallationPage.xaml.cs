/*
 * Runs the product's install, reinstall, repair or uninstall actions and reports the outcome.
 * Prepare reads the product from InstructionLoader, picks the mode and install path from its
 * status, and shrinks the title font until it fits. DoWork marks the product's key under the
 * current user's registry as not installed, runs product.DoActions on a separate thread and waits
 * for it to end. On success it marks the key installed and creates shortcuts. The
 * IProductInstallInstructionProcessor methods form the other half: ReportProgress moves the bar
 * through the dispatcher, InstallProcessError starts one rollback, and InstallProcessDone records
 * the result and opens the success or error page.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstHostWpf.Services;
using InstInterface;
using Microsoft.Win32;
using SupportLib;
using System.Threading;
#endregion

namespace InstHostWpf.Forms
{
    public partial class InstallationPage : Page, IPage, IProductInstallInstructionProcessor
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Set by the first InstallProcessError so that later errors do not start a second
        /// rollback; only Prepare clears it.
        /// </summary>
        private bool abortPending;
        /// <summary>
        /// Only DoWork assigns this field; Prepare works with a local of the same name.
        /// SendErrorMessage and ResetState read this field.
        /// </summary>
        private IProductInstallInstruction product;
        public AuthorizationService authorizationService;
        /// <summary>
        /// Written by InstallProcessDone and read by DoWork once the install thread has been
        /// joined.
        /// </summary>
        private bool isSuccess;
        private string lastErrorMessage;
        /// <summary>
        /// Wording put into the error page title and the rollback label; Prepare replaces both with
        /// the uninstall texts when the status is Uninstall.
        /// </summary>
        private string errorType;
        private string reverseType;
        private bool uninstallMode;
        /// <summary>
        /// ReportProgress compares the calling thread with this one, so a pause blocks only the
        /// install thread.
        /// </summary>
        private Thread installThread;
        /// <summary>
        /// Reset by Pause and set by Continue; the install thread waits on it at its next progress
        /// report, so it is never stopped while it holds a lock.
        /// </summary>
        private readonly ManualResetEvent notPaused = new ManualResetEvent(true);

        public InstallationPage()
        {
            InitializeComponent();
            messageLabel.Text = Res.message0;
            errorType = Res.message3;
            reverseType = Res.message2;
        }

        public InstallationPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.InstallationPage;
        }

        public string InstallPath { get; set; }

        public string ChosenPath { get; set; }

        public bool IsAbortedByUser { get; set; }

        public bool IsWorkNeeded()
        {
            return true;
        }

        public void DoWork()
        {
            product = InstructionLoader.GetInstance().product;
            RegistryKey userApplication = null;

            try
            {
                // The subkey path is made from manufacturer, locale, name and version, for example
                // Software\Maker\en\App\1.0, under HKEY_CURRENT_USER.
                string productInfo = String.Format(@"Software\{0}\{1}\{2}\{3}", product.ProductDescription.Manufacturer, product.ProductDescription.Locale, product.ProductDescription.Name, product.ProductDescription.Version);

                userApplication = Registry.CurrentUser.OpenSubKey(productInfo, true);

                // user software didn't changed if we uninstalling software
                if (uninstallMode)
                {
                    // In uninstall mode the key is not created here; userApplication may be null,
                    // and only a key that was opened is closed below.
                    Logger.Write("Данные о ключе удаляются при откате операции. Для этого будет недостаточно прав у программы");
                }
                else
                {
                    if (userApplication == null)
                    {
                        userApplication = Registry.CurrentUser.CreateSubKey(productInfo);
                    }
                    // Written before the actions run, so an interrupted run leaves the key marked
                    // not installed; RegistryKey.SetValue stores a bool as its text, False or
                    // True, in a string value.
                    userApplication.SetValue("IS_INSTALLED", false);

                    Logger.Write("Обновление информации о программе: начало процесса установки");

                    // The license stays in product.Licenses for this run; ResetState clears the
                    // list after a failure.
                    product.Licenses.Add(AuthorizationService.GetInstance().ProductLicense);
                }

                // Join blocks the caller until DoActions returns. The separate thread is still
                // needed, because ReportProgress recognises it by identity and holds it while the
                // page is paused.
                installThread = new Thread(product.DoActions);
                installThread.Start();
                installThread.Join();

                // isSuccess must already have been set by InstallProcessDone during the actions
                // for the key and shortcuts to be updated.
                if (!uninstallMode && isSuccess)
                {
                    // if product corrupted and we're repairing
                    if (product.Status == ProductInstructionStatusEnum.Repair)
                    {
                        // For a repair, the key is closed and reopened as writable before the
                        // final value is written.
                        userApplication.Close();
                        userApplication = Registry.CurrentUser.OpenSubKey(productInfo, true);
                    }
                    userApplication.SetValue("IS_INSTALLED", true);

                    ProductShortcut.CreateShortcuts(product, this, product.ProductShortcuts);
                }
            }
            catch (Exception ex)
            {
                // The logged action text depends on the mode: message5 for uninstall, message3
                // otherwise.
                string action;
                if (uninstallMode)
                {
                    action = Res.message5;
                }
                else
                {
                    action = Res.message3;
                }

                SendErrorMessage(action, ex.Message, isRepeatable: false, exception: ex);
            }
            finally
            {
                // The null checks cover uninstall mode, where the key may never have been opened.
                userApplication?.Close();
                userApplication?.Dispose();
            }
        }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            // A report from any other thread, such as the rollback thread, is never held by a
            // pause.
            if (Thread.CurrentThread == installThread)
            {
                notPaused.WaitOne();
            }
            // BeginInvoke only queues the bar update on the UI thread, so the reporting thread
            // does not wait for it.
            Dispatcher.BeginInvoke(new Action(
                delegate()
                {
                    ProgressBar.Value = progressState;
                }));
        }

        public void InstallProcessError(string errorMessage)
        {
            // The text after the first colon decides: "Copy failed:" leaves an empty second part
            // and is replaced by message6, while "Copy: disk full" is kept.
            if (errorMessage.Split(':')[1] == String.Empty)
            {
                errorMessage = Res.message6;
            }
            if (abortPending)
            {
                return;
            }
            // The flag is set on the calling thread before the UI work is queued, so a second
            // error that arrives before the rollback starts returns at once.
            abortPending = true;

            try
            {
                Logger.Write("InstallProcessError called: начало процесса отката операции");

                Dispatcher.BeginInvoke(new Action(
                    delegate()
                    {
                        Logger.Write("Ошибка во время операции: " + errorMessage, Logger.MessageStatus.Error);
                        Logger.Write("Попытка инициировать процесс отката операции");

                        // The bar turns red (218, 71, 47) during rollback; ResetState sets it back
                        // to blue (70, 140, 210).
                        ProgressBar.Foreground = new SolidColorBrush(Color.FromArgb(255, 218, 71, 47));

                        ProductDescription productDescription = product.ProductDescription;
                        productInfoLabel.Text = String.Format(Res.title2,reverseType, productDescription.Name, productDescription.Locale, productDescription.Version);

                        // Saved for InstallProcessDone, which shows it when the failure was not a
                        // user abort; set before the rollback starts, since it may finish at once.
                        this.lastErrorMessage = errorMessage;

                        // The rollback thread is neither joined nor recognised by ReportProgress,
                        // so pausing does not hold it.
                        new Thread(product.RollbackActions).Start();
                    }), null);
            }
            catch (Exception ex)
            {
                // Only a failure to queue the delegate reaches this catch; exceptions inside the
                // delegate surface later, on the UI thread.
                SendErrorMessage("InstallProcessError call back didn't heard at time", ex.Message, isRepeatable: false, exception: ex);
            }
        }

        public void InstallProcessDone(bool isSuccess)
        {
            this.isSuccess = isSuccess;

            if (isSuccess)
            {
                Logger.Write("Next page: " + PageName.SuccessPage);
                control.NextPage(PageName.SuccessPage);
            }
            else
            {
                Logger.Write("Next page: " + PageName.ErrorPage);

                // A user abort gives a retryable page with message4; any other failure shows the
                // saved error text and offers no retry.
                if (!IsAbortedByUser)
                {
                    SendErrorMessage(Res.message3, lastErrorMessage, isRepeatable:false);
                }
                else
                {
                    SendErrorMessage(Res.message3, Res.message4, isRepeatable:true);
                }

                // Runs after the error page has been requested, clearing the licenses and the bar
                // so the page can be used again.
                ResetState();
            }
        }

        private void SendErrorMessage(string loggerMessage, string errorMessage, bool isRepeatable, Exception exception = null)
        {
            Logger.Write(loggerMessage, exception);
            // The title joins errorType and the product name through message7; the product field
            // must be set, which only DoWork does.
            control.ErrorPage(id, new ErrorPageInfo
            {
                Title = String.Format(Res.message7, errorType, product.ProductDescription.Name),
                Message = errorMessage,
                IsRepeatable = isRepeatable
            });
        }

        public void ResetState()
        {
            IsAbortedByUser = false;
            product.Licenses.Clear();
            ProductDescription description = product.ProductDescription;

            // Invoke blocks until the UI thread has applied the reset, unlike the BeginInvoke
            // calls elsewhere.
            Dispatcher.Invoke(new Action(
                delegate()
                {
                    ProgressBar.Foreground = new SolidColorBrush(Color.FromArgb(255, 70, 140, 210));
                    ProgressBar.Value = 0;

                    productInfoLabel.Text = String.Format(Res.title4, description.Name, description.Locale, description.Version);
                }));
        }

        public void Pause()
        {
            // The close confirmation freezes the install while it is shown: the install thread
            // stops at its next progress report until Continue.
            notPaused.Reset();
        }

        public void Continue()
        {
            // Releases an install thread waiting in ReportProgress.
            notPaused.Set();
        }

        public void Prepare(object param = null)
        {
            abortPending = false;
            IsAbortedByUser = false;

            try
            {
                // create a reference to the instance of AuthorizationService
                authorizationService = AuthorizationService.GetInstance();
                // This local shadows the product field, so Prepare itself does not set the field.
                IProductInstallInstruction product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;

                ProductDescription description = product.ProductDescription;
                productInfoLabel.Text = String.Format(Res.title4, description.Name, description.Locale, description.Version);

                // Install takes its path from the validation service, reinstall and repair from
                // InstructionLoader; uninstall sets no InstallPath.
                switch (product.Status)
                {
                    case ProductInstructionStatusEnum.Install:
                        InstallPath = PathValidationService.GetInstance().Path;
                        uninstallMode = false;
                        break;

                    case ProductInstructionStatusEnum.Reinstall:
                    case ProductInstructionStatusEnum.Repair:
                        InstallPath = InstructionLoader.GetInstance().ChoosenPath;
                        uninstallMode = false;
                        break;

                    case ProductInstructionStatusEnum.Uninstall:
                        productInfoLabel.Text = String.Format(Res.title3, description.Name, description.Locale, description.Version);
                        errorType = Res.message5;
                        reverseType = Res.message8;
                        uninstallMode = true;
                        break;
                }

                // Lowers the font one unit at a time until the measured text fits; if Width is not
                // set (NaN), the comparison is false and the loop does not run.
                while (IsTextTrimmed())
                {
                    productInfoLabel.FontSize--;
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing the page ends the installer.
                Logger.Write(ex.Message, ex);
                control.Exit();
            }
        }

        /// <summary>
        /// Measures the label text in its current font and the current thread's culture, and
        /// reports whether it is wider than the label's Width.
        /// </summary>
        private bool IsTextTrimmed()
        {
            Typeface typeface = new Typeface(productInfoLabel.FontFamily, productInfoLabel.FontStyle, 
                productInfoLabel.FontWeight, productInfoLabel.FontStretch);

            FormattedText currentText = new FormattedText(productInfoLabel.Text, Thread.CurrentThread.CurrentCulture,
                productInfoLabel.FlowDirection, typeface, productInfoLabel.FontSize, productInfoLabel.Foreground);

            return currentText.Width > productInfoLabel.Width;
        }
    }
}
