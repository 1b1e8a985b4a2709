using common.Utilities;

namespace common.wpf.Services
{
    /// <summary>
    /// Lets the user choose a folder.
    /// </summary>
    public interface ISelectFolderService
    {
        string Title { get; set; }

        /// <summary>The chosen folder (the folder the dialog starts in).</summary>
        string FileName { get; set; }

        /// <summary>Shows the dialog; true when a folder was chosen.</summary>
        bool? ShowDialog();
    }

    /// <summary>
    /// Chooses a folder with the Windows folder browser (<see cref="Utility.FolderSelect"/>).
    /// </summary>
    public class SelectFolderService : ISelectFolderService
    {
        public string Title { get; set; }

        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            var folder = Utility.FolderSelect(Title ?? "Select folder", FileName ?? "");
            if (folder == null)
                return false;
            FileName = folder;
            return true;
        }
    }
}
