/*
 * Runs the page where the user picks an installation folder and then moves on. Prepare fetches the
 * shared PathValidationService, puts a default text in the path box and disables Continue. Every
 * change to the path box, whether typed or set by the folder dialog, runs PathValidation.
 * PathValidation hands the text to the service and, for the Incorrect or NotEnoughMemory state,
 * shows an error and blocks Continue. The confirm handler stores the service's path in
 * InstructionLoader and then goes to the registration page when the product's "PAYED" custom
 * parameter is "TRUE", or to the login page otherwise.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using InstHostWpf.Services;
using InstInterface;
#endregion

namespace InstHostWpf.Forms
{
    public partial class InstallPathPage : Page, IPage
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Stays null until Prepare assigns it; while it is null, PathValidation leaves the
        /// controls untouched.
        /// </summary>
        private PathValidationService service;

        public InstallPathPage()
        {
            InitializeComponent();
            title.Text = Res.title0;
            messageLabel.Text = Res.label1;

            ChooseButton.Content = Res.button0;
            continueButton.Content = Res.button1;
        }

        /// <summary>
        /// Only this constructor sets control; the parameterless one leaves it null, and the
        /// navigation in ConfirmButton_Click depends on it.
        /// </summary>
        public InstallPathPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.InstallPathPage;

            errorLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The page has no background work: it returns false here, DoWork is empty, and everything
        /// happens in its event handlers.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return false;
        }

        public void DoWork()
        {
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // A folder that does not exist yet is created here; for any other state this does nothing.
            service.CreateFolder();

            // InstallationPage reads ChoosenPath back for reinstall and repair.
            InstructionLoader.GetInstance().ChoosenPath = service.Path;

            // The comparison is exact and case-sensitive, so any value other than "TRUE" leads to
            // LoginPage.
            if (InstructionLoader.GetInstance().product.GetCustomParam("PAYED") == "TRUE")
            {
                Logger.Write("Next page: " + PageName.RegistrationPage);
                control.NextPage(PageName.RegistrationPage);
            }
            else
            {
                Logger.Write("Next page: " + PageName.LoginPage);
                control.NextPage(PageName.LoginPage);
            }
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("ChooseButton пресснули");

            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Res.message0;
                    // Cancelling leaves PathLabel unchanged; setting its text raises TextChanged,
                    // which revalidates the new path.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        PathLabel.Text = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while showing the dialog ends the installer through control.Exit.
                Logger.Write("Произошла ошибка при выборе пути установки", ex);
                control.Exit();
            }
        }

        private void PathLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            PathValidation();
        }

        private void PathValidation()
        {
            if (service != null)
            {
                service.Path = PathLabel.Text;

                // FolderNotFound enables Continue just as Correct does; a state not listed here
                // leaves the label and button as they were.
                switch (service.CurrentPathState)
                {
                    case PathState.FolderNotFound:
                        errorLabel.Visibility = Visibility.Hidden;
                        continueButton.IsEnabled = true;
                        break;
                    case PathState.Correct:
                        errorLabel.Visibility = Visibility.Hidden;
                        continueButton.IsEnabled = true;
                        break;
                    case PathState.Incorrect:
                        errorLabel.Content = Res.message1;
                        errorLabel.Visibility = Visibility.Visible;
                        continueButton.IsEnabled = false;
                        break;
                    case PathState.NotEnoughMemory:
                        errorLabel.Content = Res.message2;
                        errorLabel.Visibility = Visibility.Visible;
                        continueButton.IsEnabled = false;
                        break;
                }
            }
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
            errorLabel.Visibility = Visibility.Hidden;
            // The text is set before the service is fetched, so on the first visit the TextChanged
            // it raises finds service null; the explicit PathValidation call below then validates
            // the default text.
            PathLabel.Text = Res.label3;
            service = PathValidationService.GetInstance();
            continueButton.IsEnabled = false;
            PathValidation();
        }
    }
}
