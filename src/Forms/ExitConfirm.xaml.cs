using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Asks whether to stop the installation, or the uninstall; yes gives DialogResult true.
    /// </summary>
    public partial class ExitConfirm : Window
    {
        public ExitConfirm(bool isUninstalling)
        {
            InitializeComponent();
            Title = isUninstalling ? "Удаление программы" : "Установка программы";
            question.Text = isUninstalling ? "Прервать удаление программы?" : "Прервать установку программы?";
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
