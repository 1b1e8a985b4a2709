using System;
using System.IO;
using System.Linq;

namespace common.Utilities {
    public class GsFolder {
        private static readonly Logger Logger = new Logger("Folder");

        /// <summary>
        /// Tries folderName first, then the user's personal folder, the desktop, common documents
        /// and finally the current directory. An exception or a null result from the first attempt
        /// moves on to the defaults.
        /// </summary>
        public static GsFolder CreateWithDefault(string folderName = null) {
            try {
                // Create returns null for a path that cannot be resolved, so that case falls
                // through to the defaults just as an exception does.
                if (folderName != null && Create(folderName) is GsFolder folder) {
                    return folder;
                }
            }
            catch (Exception e) {
                // We will just attempt another folder
                Logger.LogWarning($"Got an excption when trying to open folder '{folderName}'. Ex: {e}.");
            }
            // Get default user folder.
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.IsNullOrEmpty(directoryPath)) {
                // Get desktop folder.
                directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (string.IsNullOrEmpty(directoryPath)) {
                    // Get common document folder.
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                    if (string.IsNullOrEmpty(directoryPath)) {
                        directoryPath = Directory.GetCurrentDirectory();
                        Logger.LogWarning($"Not able to create folder '{folderName}', nor the default folders, logging in current directory, '{directoryPath}'");
                    }
                }
            }
            // Only the first attempt is guarded, so an exception from this call reaches the
            // caller, and a null result is returned as it is.
            return Create(directoryPath);

        }

        /// <summary>
        /// Throws on a null or empty name and returns null when the path cannot be resolved.
        /// Otherwise it ensures the directory exists and wraps its absolute path.
        /// </summary>
        public static GsFolder Create(string folderName) {
            if (folderName == null) {
                throw new Exception("Foldername is NULL - Cannot create");
            }
            if (folderName == "") {
                throw new Exception("Foldername is EMPTY - Cannot create");
            }

            if (Path.GetInvalidPathChars().Any(ill => folderName.Any(c => c == ill))) {
                Logger.LogDebug("FolderName har illegal characters. Will replace these with _");
                // Invalid characters are replaced before IsValidPath runs, so they alone never
                // make the path fail validation.
                folderName = Path.GetInvalidPathChars().Aggregate(folderName, (current, c) => current.Replace(c, '_'));
            }

            if (!IsValidPath(folderName)) { return null; }

            var fullPath = Path.GetFullPath(folderName);

            // Create folder if it does not exist
            if (!Directory.Exists(fullPath)) {
                // CreateDirectory can still throw, for example on missing permissions. That
                // exception is not caught here.
                Directory.CreateDirectory(fullPath);
            }

            return new GsFolder(fullPath);
        }

        /// <summary>
        /// Probes Path.GetFullPath and maps its known exceptions to false. Any other exception type
        /// propagates.
        /// </summary>
        private static bool IsValidPath(string folderName) {
            try {
                // Will throw if fails.
                Path.GetFullPath(folderName);
            } catch (System.Security.SecurityException e) {
                // Path discovery permission is required for the specified value.
                Logger.LogDebug($"You do not have the required permissions to create folder {folderName}. Ex: {e}");
                return false;
            } catch (ArgumentException e){
                // The system could not retrieve the absolute path.- or - path contains one or more of the invalid characters defined in as defined by InvalidPathChars-or- The file name is empty, contains only white spaces, or contains one or more of the invalid characters defined in GetInvalidFileNameChars.
                Logger.LogDebug($"The system could not retrieve the absolute path. Ex: {e}");
                return false;
            } catch (NotSupportedException e){
                // path contains a colon (":") that is not part of a volume identifier (for example, "c:\").
                Logger.LogDebug($"path contains a colon (\":\") that is not part of a volume identifier (for example, \"c:\\\"). Ex: {e}");
                return false;
            } catch (PathTooLongException e){
                // The specified path, file name, or both exceed the system-defined maximum length.
                Logger.LogDebug($"Path is Too Long. Ex: {e}");
                return false;
            }
            return true;
        }

        private GsFolder(string folderName) {
            Name = folderName;
        }
        public string Name { get; set; }

        public override string ToString() {
            return Name;
        }
    }
}
