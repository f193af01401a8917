/*
 * Stand-in for the maker's InstInterface library: what a run does with the product.
 */
namespace InstInterface
{
    /// <summary>
    /// Reinstall is the zero value: the system check sends default(ProductInstructionStatusEnum) to
    /// sign-in.
    /// </summary>
    public enum ProductInstructionStatusEnum
    {
        Reinstall,
        Install,
        Update,
        Unknown,
        Uninstall,
        Repair,
        Failed
    }
}
