using System.Collections.Generic;

namespace PAData
{
    /// <summary>
    /// One measurement step of the test data.
    /// </summary>
    public class StepData
    {
        /// <summary>
        /// How a limit is given: as a value, or as a percentage of RefValue.
        /// </summary>
        public enum eAbsPer
        {
            Abs,
            Absolute = Abs,
            Per,
        }

        /// <summary>
        /// Step number over the sheet, from 1.
        /// </summary>
        public uint StepNum_AllAbs { get; internal set; }

        /// <summary>
        /// Step number inside its block.
        /// </summary>
        public uint StepNum_AllRel { get; internal set; }

        /// <summary>
        /// Step number inside its piece.
        /// </summary>
        public uint StepNum_AllPcRel { get; internal set; }

        /// <summary>
        /// Step number over the sheet among the steps of its measurement category.
        /// </summary>
        public uint StepNum_CateAbs { get; internal set; }

        /// <summary>
        /// The step number the test data and the result files give.
        /// </summary>
        public uint StepNum_TestData { get; internal set; }

        public uint AssignedBlockNum { get; internal set; }
        public uint AssignedPieceNum_Abs { get; internal set; }
        public uint AssignedPieceClassNum { get; internal set; }

        public string StepName { get; internal set; } = "";
        public eMeasCategory MeasCategory { get; internal set; }
        public eMeasMode MeasMode { get; internal set; }
        public byte MeasRange { get; internal set; }
        public float RefValue { get; internal set; }
        public float ActValue { get; internal set; }

        public eAbsPer LowAbsPer { get; internal set; }
        public float LowLimAbs { get; internal set; } = float.NaN;
        public float LowLimPer { get; internal set; } = float.NaN;
        public eAbsPer UppAbsPer { get; internal set; }
        public float UppLimAbs { get; internal set; } = float.NaN;
        public float UppLimPer { get; internal set; } = float.NaN;

        /// <summary>
        /// The step is skipped.
        /// </summary>
        public bool Jump { get; internal set; }

        /// <summary>
        /// The high-side point; 0 for none.
        /// </summary>
        public uint HPointNum_Abs { get; internal set; }

        /// <summary>
        /// The low-side point; 0 for none.
        /// </summary>
        public uint LPointNum_Abs { get; internal set; }

        public uint GetPointNum_Abs(ePot Pot)
        {
            return Pot == ePot.Hi ? HPointNum_Abs : Pot == ePot.Lo ? LPointNum_Abs : 0;
        }

        /// <summary>
        /// The potentials that have a point.
        /// </summary>
        public IEnumerable<ePot> GetPointPotAll()
        {
            if (HPointNum_Abs != 0) yield return ePot.Hi;
            if (LPointNum_Abs != 0) yield return ePot.Lo;
        }

        /// <summary>
        /// Sets a limit from its text: a value, or a percentage of RefValue when it ends with '%'.
        /// </summary>
        internal static void ParseLimit(string Text, float Ref, out eAbsPer AbsPer, out float Abs, out float Per)
        {
            Text = Text.Trim();
            AbsPer = Text.EndsWith("%") ? eAbsPer.Per : eAbsPer.Abs;
            if (AbsPer == eAbsPer.Per)
            {
                Per = Reader.TestDataText.ParseFloat(Text.TrimEnd('%'));
                Abs = Ref * (1 + Per / 100);
            }
            else
            {
                Abs = Text.Length == 0 ? float.NaN : Reader.TestDataText.ParseFloat(Text);
                Per = (Abs / Ref - 1) * 100;
            }
        }
    }
}
