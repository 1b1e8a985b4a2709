/*
 * Implicit-use kinds as flags. Default is Access | Assign |
 * InstantiatedWithFixedConstructorSignature (1 | 2 | 4 = 7), which leaves out
 * InstantiatedNoFixedConstructorSignature (8).
 */
using System;

namespace common.Properties
{
    [Flags]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
