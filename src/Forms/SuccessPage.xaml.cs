/*
 * Shows the last wizard page in install or uninstall wording and closes the application when its
 * button is pressed. Prepare reads the current product from InstructionLoader, fills in the
 * product name, picks the texts and records whether this run was an uninstall. The button handler
 * uses that flag to decide whether to launch the product's run-after process before it calls
 * control.Exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using InstHostWpf.Services;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для SuccessPage.xaml
    /// </summary>
    public partial class SuccessPage : Page, IPage
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Set by Prepare; when true, the button does not start the product.
        /// </summary>
        private bool isUninstallState;
        /// <summary>
        /// Filled by Prepare, so the button handler relies on Prepare having run first.
        /// </summary>
        private IProductInstallInstruction product;

        public SuccessPage()
        {
            InitializeComponent();

            run1.Text = Translator.GetPhrase("full_software");
            run2.Text = Translator.GetPhrase("success_message");
            StartButton.Content = Translator.GetPhrase("success_start_button");
        }

        public SuccessPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.SuccessPage;
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        public void DoWork()
        {
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an install run launches anything; after an uninstall the button just
                // closes.
                if (!isUninstallState)
                {
                    Logger.Write("Starting product");
                    var afterProcessDesc = product.GetRunAfterProcess();
                    if (afterProcessDesc?.Path != null)
                    {
                        var processStartInfo = new ProcessStartInfo(afterProcessDesc.Path);
                        // The process starts in the executable's own folder. GetDirectoryName
                        // gives null or empty for a root or bare file name, and then the default
                        // working directory is kept.
                        var wd = Path.GetDirectoryName(afterProcessDesc.Path);
                        if (!string.IsNullOrEmpty(wd))
                        {
                            processStartInfo.WorkingDirectory = wd;
                        }

                        Process.Start(processStartInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error starting product", ex);
            }

            // Reached whether the launch succeeded, was skipped or threw, so the button always
            // ends the wizard.
            control.Exit();
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
            product = InstructionLoader.GetInstance().product;
            productName.Text = product.ProductDescription.Name;

            run1.Text = Translator.GetPhrase("full_software");
            run2.Text = Translator.GetPhrase("success_message");
            StartButton.Content = Translator.GetPhrase("success_start_button");
            // Reset before the status check so that a page shown again does not keep the state of
            // an earlier uninstall run.
            isUninstallState = false;

            if (product.Status == ProductInstructionStatusEnum.Uninstall)
            {
                isUninstallState = true;
                run1.Text = Translator.GetPhrase("uninstall_software");
                run2.Text = Translator.GetPhrase("uninstall_success");
                StartButton.Content = Translator.GetPhrase("uninstall_close");
            }
        }
    }
}
