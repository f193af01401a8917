/*
 * Stand-in for the maker's InstInterface library: values that an instruction and the host share.
 */
namespace InstInterface
{
    public static class Constants
    {
        /// <summary>
        /// Value of the StatusOfInstruction param that makes an instruction update the newest
        /// installed version.
        /// </summary>
        public const string CreateUpdateForInteractiveProduct = "CreateUpdateForInteractiveProduct";
    }
}
