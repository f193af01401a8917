/*
 * Stand-in for the maker's InstGlobal library: names of the custom params of an install instruction.
 */
namespace InstGlobal
{
    public static class ProductDescCustomParams
    {
        /// <summary>
        /// "true" when the product also takes a proxifier key with its licence.
        /// </summary>
        public const string TAKE_PROXIFIERS = "TAKE_PROXIFIERS";

        /// <summary>
        /// The proxifier key received with the licence.
        /// </summary>
        public const string PROXIFIERS_KEY = "PROXIFIERS_KEY";

        /// <summary>
        /// "true" when signing in removes the .key files of the other installed versions.
        /// </summary>
        public const string TAKE_OLD_KEY = "TAKE_OLD_KEY";
    }
}
