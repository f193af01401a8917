/*
 * Builds the product step of the wizard and records the user's choice. The list gets one row for a
 * fresh install of the product in the loaded instruction, unless that instruction only allows
 * updating, and then one update row for each other product. Prepare rebuilds the list from the
 * InstructionLoader singleton every time the page is shown. The continue button writes the chosen
 * operation, and for updates the product being replaced, back into that shared instruction. It
 * then asks the page controller to move on. Selection changes only recolour the rows.
 */
using InstGlobal;
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstHostWpf.Forms
{
    /// <summary>
    ///  Страница выбора продукта для обновления.
    /// </summary>
    public partial class ProductsPage : Page, IPage
    {
        /// <summary>
        /// Set only by the constructor that takes a controller; the continue handler navigates
        /// through it.
        /// </summary>
        private Forms.PageControl control;

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        public ProductsPage()
        {
            InitializeComponent();

            title.Text = "Установка продуктов";
            continueButton.Content = "Продолжить";
        }

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        /// <param name="control"> контроллер страниц.</param>
        public ProductsPage(PageControl control) : this()
        {
            this.control = control;
        }

        /// <summary>
        /// Выполняет требуемую работу.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// Возвращает true если необходимо выполнить работу.
        /// </summary>
        /// <returns> true если необходимо выполнить работу.</returns>
        public bool IsWorkNeeded()
        {
            // The page waits for the user's choice instead of running background work, so the
            // controller has nothing to run here.
            return false;
        }
        
        /// <summary>
        /// Создает строчку обновления приложения.
        /// </summary>
        /// <param name="action"> операция.</param>
        /// <param name="product"> описание продукта.</param>
        /// <param name="version"> версия обновления.</param>
        public void CreateSingleProduct(ItemType action, ProductDescription product, string version = "1.0.0.0")
        {
            // Each row wraps the operation, the product and the version text; the click and
            // selection handlers act only on items of this type.
            ListItemsContainer cont = new ListItemsContainer(action, product, version);
            Products.Items.Add(cont);
        }

        /// <summary>
        /// Обработчик события нажатия на кнопку.
        /// </summary>
        /// <param name="sender"> источник сообщения.</param>
        /// <param name="e"> данные события.</param>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InstructionLoader loader = InstructionLoader.GetInstance();

            // With nothing selected, or with a selected item of another type, the click does
            // nothing and the wizard stays on this page.
            if (Products.SelectedItem is ListItemsContainer cont)
            {
                if (cont.Type == ItemType.Install)
                {
                    loader.product.Status = ProductInstructionStatusEnum.Install;
                    // A fresh install goes on to choosing the install path.
                    control.NextPage(PageName.InstallPathPage, null);
                }
                else
                {
                    loader.product.Status = ProductInstructionStatusEnum.Update;
                    // Stores which installed product is being replaced so later steps can read it
                    // from the shared instruction; an update goes through sign-in next.
                    loader.product.UpdatedProduct = cont.Product;
                    control.NextPage(PageName.LoginPage, null);
                }
            }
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

        /// <summary>
        /// Готовит страницу к загрузке.
        /// </summary>
        /// <param name="param"> параметры, которые были переданы со страницы, с которой был переход.</param>
        public void Prepare(object param = null)
        {
            // Clears the rows from an earlier visit so repeated Prepare calls don't add duplicate
            // entries.
            Products.Items.Clear();

            // загрузчик инструкции.
            IProductInstallInstruction product = InstructionLoader.GetInstance().product;

            if (!product.OnlyUpdateOldVersion)
            {
                // Here the third argument is a caption for the install row, not a version number.
                CreateSingleProduct(ItemType.Install, product.ProductDescription, "Установка");
            }

            // Операция обновления
            List<ProductDescription> products = InstructionLoader.GetInstance().OtherProducts;
            // Every update row shows the version of the product being installed, which is the
            // version each listed product will be updated to.
            string version = InstructionLoader.GetInstance().product.ProductDescription.Version;

            foreach (ProductDescription p in products)
            {
                CreateSingleProduct(ItemType.Update, p, version);
            }
            if (products.Count > 0)
            {
                // Preselects the first update row: with an install row present, rows are [install,
                // update1, ...], so index 1 is used; with OnlyUpdateOldVersion there is no install
                // row, so index 0 is used. With no other products nothing is preselected.
                Products.SelectedIndex = product.OnlyUpdateOldVersion ? 0 : 1;
            }
            // Gives the list keyboard focus so the selection can be changed with the arrow keys
            // right away.
            Products.Focus();
        }

        private void Products_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                if (e.AddedItems[i] is ListItemsContainer cont)
                {
                    // A newly selected row is drawn in white and SetColor gets true; rows leaving
                    // the selection are redrawn in black with false.
                    cont.SetColor(Brushes.White, true);
                }
            }
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                if (e.RemovedItems[i] is ListItemsContainer cont)
                {
                    cont.SetColor(Brushes.Black, false);
                }
            }
        }
    }
}
