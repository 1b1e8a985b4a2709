/*
 * Reads differential pressure, absolute pressure and capsule temperature from the latest decoded
 * packet of a subscription. It also turns differential pressure into a flow compensation factor.
 * Each property read queries the packet again, so values can change between calls. Missing or
 * unreadable data comes back as NaN rather than an exception.
 */
using System;
using common.Communication.DataFormat.PV;
using common.Communication.ISA100.Generic;
using common.Utilities;

namespace common.Communication.Gateway
{
    public class PressureTransmitter : IPressureTransmitter
    {
        private static Logger _logger = new Logger("PressureTransmitter");

        // SecureObject id for differential pressure, absolute pressure and CapsuleTemperature
        private const byte DiffPressureOid = 5;
        private const byte AbsPressureOid = 6;
        private const byte CTemperatureOid = 7;
        /// <summary>
        /// Reference pressure in kPa that the compensation formula divides by.
        /// </summary>
        public const float NormalPressure = 101.325f; // [kPa] Normal pressure
        /// <summary>
        /// Bounds in kPa, inclusive at both ends, of the differential pressure range where
        /// compensation is applied.
        /// </summary>
        public const float MinPressure = -10.0F;
        public const float MaxPressure = 10.0F;
        private readonly SubscriptionHandler _sub;

        public float Factor
        {
            get { return CalculateCompensationFactor(DifferentialPressure); }
        }

        public float DifferentialPressure
        {
            get { return GetPvValue(DiffPressureOid); }
        }

        public float AbsolutePressure
        {
            get { return GetPvValue(AbsPressureOid); }
        }

        public float CapsuleTemperature
        {
            get { return GetPvValue(CTemperatureOid); }
        }

        /// <summary>
        /// Get the latest PV value from the given secureObject.
        /// </summary>
        /// <param name="oid">Id of secure object</param>
        /// <returns>PV value</returns>
        private float GetPvValue(byte oid)
        {
            // No packet has been decoded yet, so NaN tells callers there is no reading.
            if (_sub.DecodedPacket == null)
            {
                return float.NaN;
            }

            try
            {
                // The byte oid is cast to an object id and only the AnalogInput Value attribute is
                // picked. The cast to Pv assumes that attribute holds a PV.
                return ((Pv)_sub.DecodedPacket.PickSpecificType((eIsaZalleNoObjectIds) oid, (ushort)eAnalogInputAttr.Value)).Value;
            }
            catch (ArgumentOutOfRangeException exp)
            {
                // Only a missing object or attribute, reported as ArgumentOutOfRangeException, is
                // logged and turned into NaN; other exceptions reach the caller.
                _logger.LogInfo(string.Format("Not able to log PV value from pressure transmitter. Ex: {0}", exp), new object[0]);
                return float.NaN;
            }
        }

        /// <summary>
        /// Calculate compensation factor based on the differential pressure.
        /// </summary>
        /// <param name="differentialPressure">Differential pressure in kilo Pascal</param>
        /// <returns>Compensation factor</returns>
        public static float CalculateCompensationFactor(float differentialPressure)
        {
            // NaN or out-of-range input skips compensation. For example, 10 kPa gives
            // (10/101.325+1)^-1.5 ≈ 0.868, 0 gives 1, and -10 gives about 1.169.
            if (!(Single.IsNaN(differentialPressure)) && IsInsideRange(differentialPressure))
            {
                return Convert.ToSingle(Math.Pow(differentialPressure / NormalPressure + 1.0f, -1.5));
            }
            // A factor of 1 leaves the measured value unchanged when the pressure cannot be
            // trusted.
            return 1f;
        }

        public static bool IsInsideRange(float differentialPressure)
        {
            return (MinPressure <= differentialPressure && differentialPressure <= MaxPressure);
        }

        public PressureTransmitter(SubscriptionHandler subscriptionHandler)
        {
            _sub = subscriptionHandler;
        }
    }
}
