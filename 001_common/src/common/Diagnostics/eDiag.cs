/*
 * NUM_OF_ENTRY_TYPES (3) counts only the hourly, daily and monthly entries. SNAPSHOT_ENTRY is 4.
 */
namespace common.Diagnostics
{
    public enum eDiag : byte
    {
        HOURLY_ENTRY = 0,
        DAILY_ENTRY,
        MONTHLY_ENTRY,
        NUM_OF_ENTRY_TYPES,
        SNAPSHOT_ENTRY
    }
}
