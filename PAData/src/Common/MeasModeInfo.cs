namespace PAData.Common
{
    /// <summary>
    /// Display traits of a measurement mode (see Library.GetMeasModeInfo).
    /// </summary>
    public class MeasModeInfo
    {
        public readonly string ModeString;
        public readonly eUnit UnitKind;
        public readonly eAcDc AcDc;
        /// <summary>Show the measured value and its statistics.</summary>
        public readonly bool DispMeas;
        /// <summary>Show the reference value.</summary>
        public readonly bool DispRef;
        /// <summary>Show the limits (and Cp/Cpk).</summary>
        public readonly bool DispLim;
        /// <summary>Show the judgments.</summary>
        public readonly bool DispJudg;
        /// <summary>Show the applied (act) value.</summary>
        public readonly bool DispAct;
        /// <summary>Show the measurement range.</summary>
        public readonly bool DispRange;

        internal MeasModeInfo(string ModeString, eUnit UnitKind, eAcDc AcDc, bool DispMeas, bool DispRef, bool DispLim, bool DispJudg, bool DispAct, bool DispRange)
        {
            this.ModeString = ModeString;
            this.UnitKind = UnitKind;
            this.AcDc = AcDc;
            this.DispMeas = DispMeas;
            this.DispRef = DispRef;
            this.DispLim = DispLim;
            this.DispJudg = DispJudg;
            this.DispAct = DispAct;
            this.DispRange = DispRange;
        }
    }
}
