/*
 * Stand-in for the maker's SupportLib library: a sale of the licence service and its offer for this
 * computer.
 */
namespace SupportLib
{
    public class SaleDescription
    {
        public int Id { get; set; }
    }

    public class SaleHardwareAccessibility
    {
        public SaleDescription Sale { get; set; }

        public int Cost { get; set; }

        public override string ToString()
        {
            return $"Лицензия №{Sale.Id}, стоимость {Cost}";
        }
    }
}
