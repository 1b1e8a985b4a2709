/*
 * Maps EEPROM page enum values to byte addresses and byte counts, using 32-byte pages.
 */
using System.Linq;

namespace common.ServicePort.Messages {
    public static class EepromPageExtensions {
        private const uint EepromPageSize = 32;

        public static uint AsEepromAddress(this eEepromPages page) {
            // Page 3 starts at byte 96.
            return (uint)page * EepromPageSize;
        }

        public static eEepromPages PageAtOffset(this eEepromPages page, int offset) {
            // An offset of 70 from a page lands two pages further on, and PageOffset gives the 6
            // bytes left over.
            return page + (byte)(offset / EepromPageSize);
        }
        public static int PageOffset(this eEepromPages page, int offset) {
            return offset % (int)EepromPageSize;
        }

        /// <summary>
        /// The range is inclusive: pages 2 to 4 span 3 pages, which is 96 bytes.
        /// </summary>
        public static uint ByteCount(this eEepromPages firstPage, eEepromPages lastPage) => ((uint)(lastPage - firstPage) + 1) * EepromPageSize;
        /// <summary>
        /// Without lastPage, one page is filled, giving 32 elements.
        /// </summary>
        public static T[] Fill<T>(this eEepromPages firstPage, T fillValue, eEepromPages? lastPage = null) => Enumerable.Repeat(fillValue, (int)ByteCount(firstPage, lastPage??firstPage)).ToArray();
     }
}
