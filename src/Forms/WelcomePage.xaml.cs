/*
 * Shows the first wizard page, with the product name and version line, a license-agreement
 * checkbox and link, and one button whose meaning depends on the product status. Prepare reads the
 * product from InstructionLoader, switches between the install and uninstall layouts and shrinks
 * the name font until it fits. The button handler then routes to the error page, the uninstall
 * options, straight to installation, or to software inspection. In install mode the button is
 * enabled only while the agreement box is ticked.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstHostWpf.Services;
using Instructions.StepActions;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page, IPage
    {
        private PageControl control;
        private PageName id;

        public WelcomePage()
        {
            InitializeComponent();

            Button1.Content = Translator.GetPhrase("welcome_page_buttonInstall").Trim();
            // The translated sentence has its "this_license" phrase replaced by the "license_name"
            // phrase, so the sentence names the actual license.
            run1.Text = Translator.GetPhrase("accept_machine_copies")
                .Replace(Translator.GetPhrase("this_license"), Translator.GetPhrase("license_name"));
            LicenseLink.Inlines.Clear();
            LicenseLink.Inlines.Add(Translator.GetPhrase("License_agreement"));
        }

        public WelcomePage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.WelcomePage;
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("Demanded license file. Mode " + id);
                // The translated "license_file" phrase is handed to Process.Start to open; if it
                // cannot be opened, the error is only logged.
                Process.Start(Translator.GetPhrase("license_file"));
            }
            catch (Exception exception)
            {
                Logger.Write("Not found license file", exception);
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            var product = InstructionLoader.GetInstance().product;

            // A Failed status shows an error page that cannot be repeated, whose extra button
            // still leads on to software inspection.
            if (product.Status == ProductInstructionStatusEnum.Failed)
            {
                Logger.Write($"Переход -> {PageName.ErrorPage}");
                control.ErrorPage(id, new ErrorPageInfo
                {
                    Title = string.Format(Translator.GetPhrase("app_limits_exceeded_title"),
                        product.ProductDescription.Name),
                    Message = Translator.GetPhrase("app_limits_exceeded_message"),
                    IsRepeatable = false,
                    AdditionalButtonName = Translator.GetPhrase("software_inspection_page_title"),
                    AdditionalButtonAction = (object o, RoutedEventArgs args) =>
                    {
                        Logger.Write($"Переход -> {PageName.SoftwareInspectionPage}");
                        control.NextPage(PageName.SoftwareInspectionPage, null);
                    }
                });
            }
            else
            {
                if (product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    // When the "paramrestore" custom param is "true", the options page is skipped
                    // and Program Files removal is forced; any other value lets the user choose.
                    if (product.GetCustomParam("paramrestore") == "true")
                    {
                        Logger.Write($"Переход -> {PageName.InstallationPage}");
                        InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = true;
                        control.NextPage(PageName.InstallationPage, null);
                    }
                    else
                    {
                        Logger.Write($"Переход -> {PageName.UninstallOptions}");
                        control.NextPage(PageName.UninstallOptions, null);
                    }
                }
                else
                {
                    Logger.Write($"Переход -> {PageName.SoftwareInspectionPage}");
                    control.NextPage(PageName.SoftwareInspectionPage, null);
                }
            }
        }

        public void Prepare(object param = null)
        {
            var product = InstructionLoader.GetInstance().product;
            productNameLabel.Text = product.ProductDescription.Name;
            productInfoLabel.Text = string.Format(Translator.GetPhrase("name_label"),
                product.ProductDescription.Locale, product.ProductDescription.Version);

            if (product.Status == ProductInstructionStatusEnum.Uninstall)
            {
                ChangeState(true);
            }
            else
            {
                ChangeState(false);
            }

            // Each pass lowers the font size by one and measures again. If the label has no fixed
            // Width, its Width is NaN, the comparison is false and the loop does not run.
            while (IsTextTrimmed())
            {
                // trim size
                productNameLabel.FontSize--;
            }
        }

        /// <summary>
        /// Measures the name in the label's current font, culture and size and reports whether it
        /// is wider than the label's Width; for example, text measuring 320 against a Width of 300
        /// returns true.
        /// </summary>
        private bool IsTextTrimmed()
        {
            var typeface = new Typeface(productNameLabel.FontFamily, productNameLabel.FontStyle,
                productNameLabel.FontWeight, productNameLabel.FontStretch);
            var formattedText = new FormattedText(productNameLabel.Text, Thread.CurrentThread.CurrentCulture,
                productNameLabel.FlowDirection, typeface, productNameLabel.FontSize, productNameLabel.Foreground);
            return formattedText.Width > productNameLabel.Width;
        }

        private void ChangeState(bool isUninstallState)
        {
            if (isUninstallState)
            {
                Button1.Content = Translator.GetPhrase("uninstall_software");
                licenseAgree.Visibility = Visibility.Hidden;
                // Uninstalling needs no agreement, so the button is enabled directly while the
                // checkbox is hidden.
                Button1.IsEnabled = true;

                Button1.Margin = new Thickness(358, 163, 32, 192);
            }
            else
            {
                Button1.Content = Translator.GetPhrase("welcome_page_buttonInstall").Trim();
                licenseAgree.Visibility = Visibility.Visible;
            }
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
        }

        private void LicenseAgree_OnChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and an indeterminate state counts as not agreed.
            Button1.IsEnabled = licenseAgree.IsChecked ?? false;
        }
    }
}
