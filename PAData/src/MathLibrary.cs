using System;

namespace PAData
{
    /// <summary>
    /// Process capability and the display of the AC phase.
    /// </summary>
    public static class MathLibrary
    {
        /// <summary>
        /// Cp = (upper limit - lower limit) / 6 sigma; NaN without both limits or without sigma.
        /// </summary>
        public static float Cp(float UppLim, float LowLim, float Sigma)
        {
            return (UppLim - LowLim) / (6 * Sigma);
        }

        /// <summary>
        /// Cpk = distance from the mean to the nearer limit / 3 sigma. With one limit only, that limit counts;
        /// NaN without a limit or without sigma.
        /// </summary>
        public static float Cpk(float UppLim, float LowLim, float Mean, float Sigma)
        {
            float upp = (UppLim - Mean) / (3 * Sigma);
            float low = (Mean - LowLim) / (3 * Sigma);
            if (float.IsNaN(upp)) return low;
            if (float.IsNaN(low)) return upp;
            return Math.Min(upp, low);
        }

        /// <summary>
        /// The AC phase (kept in degrees) in the unit shown: degrees, radians, or, for Time (shown as "DQ"), the
        /// dissipation factor D = tan(90° - |phase|) of a capacitance or else the quality factor Q = tan|phase|.
        /// </summary>
        public static float ACPhaseConvert(float ACPhase, eACPhaseUnit Unit, eMeasMode MeasMode)
        {
            switch (Unit)
            {
                case eACPhaseUnit.Rad:
                    return (float)(ACPhase * Math.PI / 180);
                case eACPhaseUnit.Time:
                    double phase = Math.Abs(ACPhase) * Math.PI / 180;
                    return (float)(MeasMode == eMeasMode.Capacitance ? Math.Tan(Math.PI / 2 - phase) : Math.Tan(phase));
                default:
                    return ACPhase;
            }
        }
    }
}
