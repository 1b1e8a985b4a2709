/*
 * Marks a type that exposes a settable FPar value.
 */
namespace common.Communication
{
    using common.Communication.Profisafe.DataFormat;

    public interface IHasFpar
    {
        FPar FPar { get; set; }
    }
}
