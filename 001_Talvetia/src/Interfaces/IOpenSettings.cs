/*
 * A single call for opening settings; it takes no input and returns nothing.
 */
namespace TalveTia.Interfaces
{
    public interface IOpenSettings
    {
        void OpenSettings();
    }
}
