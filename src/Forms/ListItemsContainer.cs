/*
 * Builds one row of a selectable list, either for a license or for a product to install or update.
 * The license constructor uses LicenseGrid; the product constructor uses InstallGrid or
 * UpdateControl, depending on the item type. Each constructor takes the template's MainGrid,
 * zeroes its margin, copies its height, fills in the text, collects the labels and shows the grid
 * as this control's content. SetColor recolours those collected labels when the row is selected or
 * deselected. A label named "updateProductName" gets the update template's brushes in place of the
 * brush passed in.
 */
using System;
using System.Collections.Generic;

using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using SupportLib;

using InstHostWpf.Containers;
using InstInterface;

namespace InstHostWpf.Forms
{
    public class ListItemsContainer : UserControl
    {
        private Grid grid;

        /// <summary>
        /// Holds labels that are direct children of the grid or of a StackPanel directly inside it;
        /// deeper labels are not recoloured by SetColor.
        /// </summary>
        private List<Label> lables;

        /// <summary>
        /// Taken from the update template's resources; both remain null for license and install
        /// rows.
        /// </summary>
        private Brush normal;
        private Brush selected;

        public ItemType Type { get; }
        public ProductDescription Product { get; }
        public SaleHardwareAccessibility License { get; }

        public ListItemsContainer(SaleHardwareAccessibility license)
        {
            lables = new List<Label>();
            Type = ItemType.License;
            License = license;

            // This local shadows the grid field, which is assigned a few lines below.
            var grid = new LicenseGrid();

            // The margin is cleared so that the row's Height, copied from the grid, matches what
            // is drawn.
            grid.MainGrid.Margin = new Thickness();
            this.Height = grid.MainGrid.Height;
            // The row text is the license's ToString result.
            grid.LicenseLabel.Content = license.ToString();

            this.grid = grid.MainGrid;
            foreach (var children in this.grid.Children)
            {

                if (children is Label)
                {
                    lables.Add(children as Label);
                }
                if (children is StackPanel)
                {
                    foreach (var child in (children as StackPanel).Children)
                    {
                        if (child is Label)
                        {
                            lables.Add(child as Label);
                        }
                    }

                }
            }
            this.Content = this.grid;
        }

        /// <summary>
        /// Only Install and Update build a grid; newVersion is used only for the Update text.
        /// </summary>
        public ListItemsContainer(ItemType type, ProductDescription product, string newVersion = "1.0.0.0")
        {
            this.lables = new List<Label>();
            Type = type;
            Product = product;

            switch (Type)
            {
                case ItemType.Install:
                    var installGrid = new InstallGrid();

                    installGrid.MainGrid.Margin = new Thickness();
                    this.Height = installGrid.MainGrid.Height;
                    installGrid.ProductName.Content = String.Format(Res.label, Product.Name, Product.Locale, Product.Version);

                    grid = installGrid.MainGrid;
                    break;
                case ItemType.Update:
                    var updateControl = new UpdateControl();

                    // The `as` casts give null if a resource is not a Brush.
                    normal = updateControl.Resources["CustomControlBorder"] as Brush;
                    selected = updateControl.Resources["CustomControlSelectedBorder"] as Brush;

                    updateControl.MainGrid.Margin = new Thickness();
                    this.Height = updateControl.MainGrid.Height;
                    updateControl.ProductName.Content = String.Format(Res.label0, Product.Name, Product.Locale, Product.Version, newVersion);
                    // The update row also shows the product's current install directory.
                    updateControl.ProductPath.Content = product.InstallDir;

                    this.grid = updateControl.MainGrid;
                    break;
            }

            // Scans the same two levels as the license constructor.
            foreach (var children in this.grid.Children)
            {

                if (children is Label)
                {
                    lables.Add(children as Label);
                }
                if (children is StackPanel)
                {
                    foreach (var child in (children as StackPanel).Children)
                    {
                        if (child is Label)
                        {
                            lables.Add(child as Label);
                        }
                    }

                }
            }

            this.Content = this.grid;
        }

        /// <summary>
        /// Example: SetColor(White, true) makes every label white except "updateProductName", which
        /// gets the selected brush; SetColor(Black, false) gives it the normal brush.
        /// </summary>
        public void SetColor(Brush brush, bool selection)
        {
            foreach (Label label in lables)
            {
                if (label.Name == "updateProductName")
                {
                    if (selection)
                    {
                        label.Foreground = selected;
                    }
                    else
                    {
                        label.Foreground = normal;
                    }
                }
                else
                {
                    label.Foreground = brush;
                }
            }
        }

    }
}
