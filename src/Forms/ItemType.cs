/*
 * Names the three kinds of item: install, update and license.
 */
namespace InstHostWpf.Forms
{
    public enum ItemType
    {
        Install,
        Update,
        License
    }
}
