/*
 * Flags for where implicit use applies. Default equals Itself (1), and WithMembers is Itself |
 * Members (3).
 */
using System;

namespace common.Properties
{
    [Flags]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
