/*
 * Builds the installer window, gets the shared InstructionLoader and creates the PageControl that
 * switches between pages. When the window is closed on any page except the success and error
 * pages, the closing handler pauses the current page and shows ExitConfirm, using the uninstall
 * wording when the product status is Uninstall. It resumes the page afterwards whatever the
 * answer. Declining cancels the close. Confirming on InstallationPage outside uninstall sets
 * IsAbortedByUser and also keeps the window open. Any other confirmed close goes ahead.
 */
#region Using Directives
using System;
using System.ComponentModel;
using InstHostWpf.Services;
using InstInterface;
#endregion

namespace InstHostWpf.Forms
{
    public partial class InstallationWindow
    {
        private PageControl control;
        private InstructionLoader instructionLoader;
        private bool isSuccessInstall;
        public AuthorizationService authorizationService;

        public InstallationWindow()
        {
            InitializeComponent();

            try
            {
                Logger.Write("Инициализируем компоненты компоновки");
                instructionLoader = InstructionLoader.GetInstance();
            }
            catch (Exception ex)
            {
                Logger.Write("Ошибка при инициализации компоновки.", ex);
                // A failed setup closes the window; control may stay null, and the Closing
                // handler then closes without confirmation.
                Close();
            }
            
            try
            {
                Logger.Write("Инициализируем механизм переходов между страницами установки");
                // The page controller receives this window and its Dispatcher.
                control = new PageControl(this, Dispatcher);
            }
            catch (Exception ex)
            {
                Logger.Write("Критическая ошибка при запуске механизма переходов между страницами установки.", ex);
                Close();
            }
        }

        public bool IsSuccessInstall
        {
            get { return isSuccessInstall; }
            set { isSuccessInstall = value; }
        }

        private void InstallationWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing from the success or error page, or before the pages exist, needs no
            // confirmation.
            if (control != null && control.CurrentPageName != PageName.SuccessPage && control.CurrentPageName != PageName.ErrorPage)
            {
                bool isUninstalling = false;
                if (InstructionLoader.GetInstance().product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    isUninstalling = true;
                }

                var confirm = new ExitConfirm(isUninstalling);
                confirm.Owner = this;
                // Pause comes before the modal dialog and Continue after it for every answer, so
                // the install thread is held only while the dialog is open.
                control.CurrentPage.Pause();
                bool? dialogResult = confirm.ShowDialog();
                if (dialogResult == true)
                {
                    InstallationPage page = control.CurrentPage as InstallationPage;
                    // Only this case sets IsAbortedByUser, which InstallProcessDone later turns
                    // into a retryable error page.
                    if (page != null && InstructionLoader.GetInstance().product.Status != ProductInstructionStatusEnum.Uninstall)
                    {
                        Logger.Write("Пользователь инициализировал процесс отката операции");
                        page.IsAbortedByUser = true;
                        e.Cancel = true;
                    }
                }
                else
                {
                    e.Cancel = true;
                }
                control.CurrentPage.Continue();
            }
        }
    }
}
