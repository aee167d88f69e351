/*
 * Holds the parameter types for data selection. Notify pairs most selectable values with an
 * Is…Changed flag, so a receiver can tell which parts of a selection changed and read only those
 * values. Select carries a complete selection snapshot. Clone creates a new Select and fills it
 * through Overwrite, so both depend on the single property list in Overwrite.
 */
using PAData;
using System;

namespace PAUIModule
{
    public static class DataSelectParameter
    {
        /// <summary>
        /// Every change flag starts as false. ElementNum and Element2ndNum start at 1, and the
        /// other values start at their type defaults. The stat unit and stat range flags have no
        /// paired value in this class.
        /// </summary>
        public class Notify
        {
            public bool IsSurfaceChanged { get; set; } = false;
            public eSurface Surface { get; set; }

            public bool IsResultIDChanged { get; set; } = false;
            public UInt32 ResultID { get; set; }
            public bool IsResultID2ndChanged { get; set; } = false;
            public UInt32 ResultID2nd { get; set; }

            public bool IsElementNumChanged { get; set; } = false;
            public eElementKind ElementKind { get; set; }
            /// <summary>
            /// Element numbers default to 1, not 0; the same holds for Element2ndNum.
            /// </summary>
            public UInt32 ElementNum { get; set; } = 1;

            public bool IsElement2ndNumChanged { get; set; } = false;
            public eElementKind Element2ndKind { get; set; }
            public UInt32 Element2ndNum { get; set; } = 1;

            public bool IsStatUnitChanged { get; set; } = false;
            public bool IsStatRangeChanged { get; set; } = false;
            public bool IsStatRangeIDChanged { get; set; } = false;
            public uint StatRangeID { get; set; }

            public bool IsSheetJudgmentTypeChanged { get; set; } = false;
            public eJudgmentType SheetJudgmentType { get; set; }
            public bool IsPieceJudgmentTypeChanged { get; set; } = false;
            public eJudgmentType PieceJudgmentType { get; set; }
            public bool IsStepJudgmentTypeChanged { get; set; } = false;
            public eJudgmentType StepJudgmentType { get; set; }



            public bool IsRotationChanged { get; set; } = false;
            public eRotation Rotation { get; set; }

            public bool IsFlipDirectionChanged { get; set; } = false;
            public eFlipDirection FlipDirection { get; set; }


        }

        public class Select
        {
            /// <summary>
            /// The step numbers default to 1 and StatUnit defaults to Standard; the other
            /// properties keep their type defaults until they are set or overwritten.
            /// </summary>
            public UInt32 StepNum_AllAbs { get; set; } = 1;
            public UInt32 StepNum_AllAbs_2nd { get; set; } = 1;
            public eStatUnit StatUnit { get; set; } = eStatUnit.Standard;

            public eSurface Surface { get; set; }
            public UInt32 ResultID { get; set; }
            public UInt32 ResultID2nd { get; set; }

            public eStatRange StatRange { get; set; }
            public uint StatRangeID { get; set; }

            public eJudgmentType SheetJudgmentType { get; set; }
            public eJudgmentType PieceJudgmentType { get; set; }
            public eJudgmentType StepJudgmentType { get; set; }


            public eRotation Rotation { get; set; }
            public eFlipDirection FlipDirection { get; set; }


            /// <summary>
            /// The defaults of the new instance are replaced by every value Overwrite copies. A
            /// property added to Select but not to Overwrite would stay at its default in clones.
            /// </summary>
            public Select Clone()
            {
                Select new_var = new Select();
                new_var.Overwrite(this);
                return new_var;
            }
            /// <summary>
            /// Copies all thirteen Select properties by plain assignment. The order does not matter
            /// because they are auto-properties with no side effects. A null Original throws on the
            /// first read.
            /// </summary>
            public void Overwrite(Select Original)
            {

                StatUnit = Original.StatUnit;
                StatRange = Original.StatRange;
                StatRangeID = Original.StatRangeID;

                Surface = Original.Surface;
                ResultID = Original.ResultID;
                ResultID2nd = Original.ResultID2nd;

                StepNum_AllAbs = Original.StepNum_AllAbs;
                StepNum_AllAbs_2nd = Original.StepNum_AllAbs_2nd;

                SheetJudgmentType = Original.SheetJudgmentType;
                PieceJudgmentType = Original.PieceJudgmentType;
                StepJudgmentType = Original.StepJudgmentType;


                Rotation = Original.Rotation;
                FlipDirection = Original.FlipDirection;            
            }
        }


        /// <summary>
        /// Implicit values are Step 0, Piece 1 and Block 2, so an unset ElementKind in Notify reads
        /// as Step.
        /// </summary>
        public enum eElementKind
        {
            Step,
            Piece,
            Block,
        }
    }
}
