/*
 * Lets the user choose what an uninstall removes, then moves the wizard on to the installation
 * page. The button handler copies each ticked checkbox into a flag on the shared product from
 * InstructionLoader, where the installation step can read it. Prepare clears both boxes each time
 * the page is shown.
 */
using System.Windows;
using System.Windows.Controls;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
    public partial class UninstallOptions : Page, IPage
    {
        private PageControl control;

        public UninstallOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets the translated texts; the parameterless one leaves the XAML
        /// defaults.
        /// </summary>
        public UninstallOptions(PageControl control) : this()
        {
            this.control = control;
            title.Text = Translator.GetPhrase("uninstall_options_title");
            deleteAllCheck.Content = Translator.GetPhrase("delete_all_application_files_checkbox");
            deleteAllMessage.Text = Translator.GetPhrase("delete_all_application_files_message");
            deleteFromAppCheck.Content = Translator.GetPhrase("delete_from_ap_pd_checkbox");
            deleteFromAppDataMessage.Text = Translator.GetPhrase("delete_from_AP-PD_message");
            continueButton.Content = Translator.GetPhrase("button_continue");
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        public void Pause()
        {
        }

        public void Prepare(object param = null)
        {
            deleteAllCheck.IsChecked = false;
            deleteFromAppCheck.IsChecked = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Flags are only raised here, never lowered, so an unticked box leaves any value set
            // earlier unchanged. IsChecked is nullable, hence the comparison with true.
            if (deleteFromAppCheck.IsChecked == true)
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromAppData = true;
            }

            if (deleteAllCheck.IsChecked == true)
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = true;
            }

            control.NextPage(PageName.InstallationPage, null);
        }
    }

    public struct UninstallMessageInfo
    {
        public bool IsUninstallMode { get; set; }
    }
}
