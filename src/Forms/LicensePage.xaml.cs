/*
 * Runs the license choice page. Prepare lists one ListItemsContainer for each accessibility from
 * AuthorizationService, preselects the one with the lowest Cost and focuses the list. Selection
 * changes recolour the rows: white text for newly selected rows and black for deselected ones. The
 * button requests licenses for the selected entry. It goes to InstallationPage when ErrorCode is
 * None, and otherwise opens a retryable error page that returns here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using InstGlobal;
using InstHostWpf.Services;
using SupportLib;

namespace InstHostWpf.Forms
{
    public partial class LicensePage : Page, IPage
    {
        private PageControl control;

        public LicensePage()
        {
            InitializeComponent();
            
            title.Text = Res.title5;
            continueButton.Content = Res.button1;
            messageLabel.Text = Res.license;
        }

        public LicensePage(PageControl control) : this()
        {
            this.control = control;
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
            // Cleared first, so entering the page again does not duplicate rows.
            Licenses.Items.Clear();

            List<ListItemsContainer> items = new List<ListItemsContainer>();

            foreach (SaleHardwareAccessibility license in AuthorizationService.GetInstance().Accessibilities)
            {
                ListItemsContainer item = new ListItemsContainer(license);
                items.Add(item);
                Licenses.Items.Add(item);
            }

            //sort and select cheapest license
            items.Sort((item1, item2) => item1.License.Cost - item2.License.Cost);
            Licenses.SelectedItem = items[0];
            Licenses.Focus();
            // Only the temporary list is emptied; the rows remain in Licenses.
            items.Clear();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var license = (Licenses.SelectedItem as ListItemsContainer).License;
            // GetLicenses reports its outcome through ErrorCode, which is read right after.
            AuthorizationService.GetInstance().GetLicenses(license);

            // Any result other than None opens a retryable error page that returns to this
            // page.
            if (AuthorizationService.GetInstance().ErrorCode == ErrCode.None)
            {
                control.NextPage(PageName.InstallationPage);
            }
            else
            {
                this.control.ErrorPage(PageName.LicensePage, new ErrorPageInfo
                {
                    IsRepeatable = true,
                    Message = Res.message8,
                    Title = Res.message9
                });
            }
        }

        private void Licenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.AddedItems.Count; ++i)
            {
                // Pattern matching skips any item that is not a ListItemsContainer.
                if (e.AddedItems[i] is ListItemsContainer currentItem)
                {
                    currentItem.SetColor(System.Windows.Media.Brushes.White, true);
                }
            }

            for (int i = 0; i < e.RemovedItems.Count; ++i)
            {
                if (e.RemovedItems[i] is ListItemsContainer prevItem)
                {
                    prevItem.SetColor(System.Windows.Media.Brushes.Black, false);
                }
            }
        }
    }
}
