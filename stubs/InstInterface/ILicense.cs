/*
 * Stand-in for the maker's InstInterface library: a product licence received from the licence
 * service.
 */
namespace InstInterface
{
    public interface ILicense
    {
        /// <summary>
        /// The licence key, written into the product's .key file.
        /// </summary>
        string Key { get; }
    }
}
