/*
 * gas_scale_number (2) is the count of scales, not a scale.
 */
namespace common.ServicePort.sensor
{
    internal enum gas_scale_t
    {
        gas_scale_methane_100,
        gas_scale_propane_100,
        gas_scale_number
    }
}
