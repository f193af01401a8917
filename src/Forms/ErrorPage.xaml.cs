/*
 * Shows one ErrorPageInfo at a time. SetError stores it with the page that reported it, fills the
 * title and either the single message or the message list, and shows the repeat and additional
 * buttons as the info asks; ResetState clears all of that again. The buttons hand control back:
 * repeat returns to the stored page through PageControl.NextPage, close calls PageControl.Exit,
 * and the additional button runs the info's own handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Page that shows an error reported by another page, with a repeat, an additional and a close
    /// button. PageControl may drive it from a worker thread, so the controls are changed through
    /// the dispatcher.
    /// </summary>
    public partial class ErrorPage : Page, IPage
    {
        /// <summary>
        /// Set only by the second constructor; both the repeat and the close button go through it.
        /// </summary>
        private PageControl control;
        private ErrorPageInfo info;
        /// <summary>
        /// The page that the repeat button returns to; ResetState leaves it as it was.
        /// </summary>
        private PageName sender;

        public ErrorPage()
        {
            InitializeComponent();
            repeatButton.Content = "Повторить";
            closeButton.Content = "Закрыть";
        }

        public ErrorPage(PageControl control) : this()
        {
            this.control = control;
        }

        public void ResetState()
        {
            // Invoke runs the body synchronously on the UI thread, so the page is cleared before
            // ResetState returns, whichever thread calls it.
            Dispatcher.Invoke(new Action(() =>
            {
                info = null;
                title.Text = string.Empty;
                messageLabel.Text = string.Empty;
                messagesList.ItemsSource = null;
                additionalButton.Visibility = Visibility.Collapsed;
                repeatButton.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Shows the error; sender is the page that the repeat button goes back to.
        /// </summary>
        public void SetError(ErrorPageInfo info, PageName sender)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.info = info;
                this.sender = sender;
                Logger.Write("Ошибка: " + info.Title + " " + info.Message, Logger.MessageStatus.Error);

                title.Text = info.Title;
                // With IsManyMessages the list takes Messages and the label is emptied; otherwise
                // only the label is filled, so the two are never shown together.
                messageLabel.Text = info.IsManyMessages ? string.Empty : info.Message;
                messagesList.ItemsSource = info.IsManyMessages ? info.Messages : null;
                repeatButton.Visibility = info.IsRepeatable ? Visibility.Visible : Visibility.Collapsed;
                additionalButton.Content = info.AdditionalButtonName;
                // An additional button with an empty caption stays hidden even when
                // AdditionalButtonAction is set.
                additionalButton.Visibility = string.IsNullOrEmpty(info.AdditionalButtonName) ? Visibility.Collapsed : Visibility.Visible;
            }));
        }

        public bool IsWorkNeeded()
        {
            // The page has no work of its own, so this and the IPage members below do nothing.
            return false;
        }

        public void DoWork()
        {
        }

        public void Prepare(object param = null)
        {
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Next page: " + this.sender);
            control.NextPage(this.sender);
        }

        private void AdditionalButton_Click(object sender, RoutedEventArgs e)
        {
            // ResetState sets info to null, so a click after a reset does nothing.
            info?.AdditionalButtonAction?.Invoke(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            control.Exit();
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hyperlink's Tag holds the target to open; any failure, including a Tag that
                // is not a string, is only logged.
                Process.Start((string)((Hyperlink)sender).Tag);
            }
            catch (Exception ex)
            {
                Logger.Write("Не удалось перейти по ссылке.", ex);
            }
        }
    }
}
