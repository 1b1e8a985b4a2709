using System;

namespace common
{
  /// <summary>
  ///   diagnostics as defined in wcidiag.h (used in wci2 interface)
  /// </summary>
  [Flags]
  public enum eWciDiag : uint
  {
    WCI_DIAG_NULL = 0,
    WCI_DIAG_F = (1u << 31), // fatal fault in the device , 
    /// <summary>
    /// A signed shift is fine up to bit 30. Bit 31 needs 1u, because 1 &lt;&lt; 31 is a negative
    /// int that cannot be a uint constant.
    /// </summary>
    WCI_DIAG_C = (1 << 30), // CHECK (chapter 5.4.1) , 
    WCI_DIAG_O = (1 << 29), // OUT_OF_SERVICE (chapter 5.4.1) , 
    WCI_DIAG_M = (1 << 28), // MAINTENANCE_REQUIRED (chapter 5.4.1) , 

    /// <summary>
    /// Each composite sets one category bit from F, C, O or M plus one detail bit. For example,
    /// FAULTS_SENSOR is 0x84000000. Because many values share F, test with a full mask rather than
    /// the category bit alone.
    /// </summary>
    WCI_DIAG_FAULTS_ELECTRONICS = (1u << 31) | (1u << 27),
    WCI_DIAG_FAULTS_SENSOR = (1u << 31) | (1u << 26),

    WCI_DIAG_OUT_OF_SERVICE = (1u << 30) | (1u << 24),
    WCI_DIAG_OUTSIDE_LIMITS = (1u << 29) | (1u << 23),
    WCI_DIAG_ENVIRONMENTAL = (1u << 29) | (1u << 22),
    WCI_DIAG_FAULT_PREDICTION = (1u << 28) | (1u << 21),

    /// <summary>
    /// Not really an error, but may be indicative of client behaviour
    /// </summary>
    WCI_DIAG_POWER_CRITICAL = (1u << 31) | (1u << 28) | (1u << 20),

    /// <summary>
    /// Not really an error, but may be indicative of client behaviour
    /// </summary>
    WCI_DIAG_POWER_LOW = (1u << 28) | (1u << 19),

    WCI_DIAG_SIMULATION_IS_ACTIVE = (1u << 30) | (1u << 17), // Simulation is activated

    WCI_DIAG_OTHER_FAULTS = (1u << 31) | (1u << 14),

    WCI_DIAG_FAULTS_NO_SENSOR = (1u << 31) | (1u << 13),
    /// <summary>
    /// Sets both F and M, giving 0x90000100, like POWER_CRITICAL.
    /// </summary>
    WCI_DIAG_OPTICAL_BEAM_FAULT = (1u << 31) | (1u << 28) | (1u << 8),
    WCI_DIAG_DIRTY_OPTICS = (1u << 28) | (1u << 7),
    WCI_DIAG_WARMUP = (1u << 28) | (1u << 6),
  }
}
