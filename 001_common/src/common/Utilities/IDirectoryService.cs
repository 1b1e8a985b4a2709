/*
 * Supplies the current directory path as a string.
 */
namespace common.Utilities
{
    public interface IDirectoryService
    {
        string CurrentDirectory { get; }
    }
}
