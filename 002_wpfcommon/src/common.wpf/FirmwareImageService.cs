using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common.Utilities;

namespace common.wpf
{
    /// <summary>
    /// The firmware images a user can flash.
    /// </summary>
    public interface IFirmwareImageService
    {
        IEnumerable<FirmwareInfo> ListAll();
    }

    /// <summary>
    /// The GS01 firmware images (GS01*.gsbin, as <see cref="FirmwareInfo.LocateGsBinFile"/> names them) in the current
    /// directory; a file that does not load as an image is left out with a warning.
    /// </summary>
    public class FirmwareImageService : IFirmwareImageService
    {
        private readonly Logger _logger = new Logger(nameof(FirmwareImageService));

        public IEnumerable<FirmwareInfo> ListAll()
        {
            var images = new List<FirmwareInfo>();
            // Sorted by full path so the list order does not depend on the file system's
            // enumeration order. A missing directory throws out of ListAll.
            foreach (var file in Directory.GetFiles(Utility.GetCurrentDirectory(), "GS01*.gsbin").OrderBy(f => f))
            {
                // A failure for one file is only logged, so one broken file never hides the other
                // images.
                try
                {
                    images.Add(FirmwareInfo.LoadFromFile(file));
                }
                catch (Exception e)
                {
                    _logger.LogWarning("Not a firmware image: {0}: {1}", file, e.Message);
                }
            }
            return images;
        }
    }
}
