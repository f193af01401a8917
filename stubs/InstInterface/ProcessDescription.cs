/*
 * Stand-in for the maker's InstInterface library: the program to start once the install is done.
 */
namespace InstInterface
{
    public class ProcessDescription
    {
        public string Path { get; set; }
    }
}
