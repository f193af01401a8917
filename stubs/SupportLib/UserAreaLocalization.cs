/*
 * Stand-in for the maker's SupportLib library: the language of the account service's answers.
 */
namespace SupportLib
{
    public static class UserAreaLocalization
    {
        public static string Localization { get; set; }
    }
}
