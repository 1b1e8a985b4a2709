/*
 * Exposes the process working directory through IDirectoryService with one shared static instance.
 */
using System.IO;

namespace common.Utilities
{
    public class StandardDirectoryService : IDirectoryService
    {
        public string CurrentDirectory => Directory.GetCurrentDirectory();

        public static IDirectoryService Instance { get; } = new StandardDirectoryService();
    }
}
