/*
 * Keeps one shared selection state and pushes it to every registered subject. Add registers a
 * subject, hands a newly seen one the current selection at once, and attaches this observer to it;
 * Remove detaches it. When a subject reports a change through Notify, the observer starts from a
 * copy of the current state and applies each flagged change. The changes it covers are surface,
 * result IDs, statistics range, primary and second step, judgment types, rotation and flip. It
 * then commits the result into Now and sends a copy to every subject in SubjectsList. NowDelivery
 * drops notifications raised while that push is running, and StopDelivery drops all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PAData;
using PAData.Extension.EnumerableEx;

namespace PAUIModule
{
    /// <summary>
    /// データ選択Observer
    /// </summary>
    public class DataSelectObserver
    {
        /// <summary>
        /// アクセス用
        /// </summary>
        private readonly HashSet<DataSelectSubject> SubjectsList = new HashSet<DataSelectSubject>();

        /// <summary>
        /// Notify処理中ならTrue
        /// </summary>
        private bool NowDelivery = false;

        /// <summary>
        /// 現在の選択状態
        /// </summary>
        private DataSelectParameter.Select Now { get; } = new DataSelectParameter.Select();

        /// <summary>
        /// 一時的に送信を停止
        /// </summary>
        public bool StopDelivery { get; set; } = false;

        /// <summary>
        /// Observerの登録
        /// </summary>
        public void Add(IDataSelectable Elem)
        {
            if (Elem == null || Elem.DataSelect == null) return;
            // Only a subject not yet in the set is sent the current selection, so a newly
            // registered page starts in sync and re-adding sends nothing twice.
            if (!SubjectsList.Contains(Elem.DataSelect))
            {
                Elem.DataSelect.Select(Now);
                SubjectsList.Add(Elem.DataSelect);
            }
            // Called even for a subject that was already registered; AddObserver ignores an
            // observer it already holds.
            Elem.DataSelect.AddObserver(this);
        }

        /// <summary>
        /// Observerの解除
        /// </summary>
        public void Remove(IDataSelectable Elem)
        {
            if (Elem == null || Elem.DataSelect == null) return;
            if (SubjectsList.Contains(Elem.DataSelect))
            {
                SubjectsList.Remove(Elem.DataSelect);
            }
            // Runs even when the subject was not in the set; RemoveObserver ignores an observer it
            // does not hold.
            Elem.DataSelect.RemoveObserver(this);
        }

        /// <summary>
        /// Subjectからの通知を受け取る
        /// </summary>
        public void Notify(DataSelectSubject Sender, DataSelectParameter.Notify Parameter, MainData MainData)
        {
            if (NowDelivery) return;
            if (StopDelivery) { return; }
            if (MainData == null) return;

            // before keeps the old state for fallbacks and for step lookups on the old surface;
            // next collects the changes and is committed only at the end.
            DataSelectParameter.Select before = Now.Clone();
            DataSelectParameter.Select next = Now.Clone();
            try
            {
                NowDelivery = true;
                // The null-conditional call skips the check when no license manager is set.
                MainData.LicenseManager?.Check();

                if (Parameter.IsSurfaceChanged)
                {
                    next.Surface = Parameter.Surface;
                }

                // Two data sets are needed: the old surface's to locate the previous step, and the
                // new surface's to resolve every new number.
                var beforeDataSet = MainData.GetAllDataSet(before.Surface);
                var nextDataSet = MainData.GetAllDataSet(next.Surface);

                uint targetResultID;

                if (Parameter.IsResultIDChanged) { targetResultID = Parameter.ResultID; } else { targetResultID = before.ResultID; }
                // An effective result ID that is not allowed (0 excepted) is replaced by the
                // result with the smallest ResultNum on the new surface, or 0 if none exists.
                // Example: the ID is not allowed, and results with ResultNum 3 and 7 exist, so the
                // one with 3 is chosen. Parameter itself is changed and flagged, so the block
                // below applies it as a result change.
                if (!MainData.AllowedResultID.Contains(targetResultID) && targetResultID != 0)
                {
                    Parameter.IsResultIDChanged = true;
                    var resultIDAll = MainData.GetResultIDAll(next.Surface).
                        Select(e => nextDataSet.GetResultDetail(e)).
                        Where(e => e != null).
                        ToList();
                    Parameter.ResultID = resultIDAll.Any() ? resultIDAll.MinBy(e => e.ResultNum).ResultID : 0;
                }

                if (Parameter.IsResultID2ndChanged) { targetResultID = Parameter.ResultID2nd; } else { targetResultID = before.ResultID2nd; }
                // The same replacement for the second result ID; its value is applied further down
                // where ResultID2nd is copied.
                if (!MainData.AllowedResultID.Contains(targetResultID))
                {
                    Parameter.IsResultID2ndChanged = true;
                    var resultIDAll = MainData.GetResultIDAll(next.Surface).
                        Select(e => nextDataSet.GetResultDetail(e)).
                        Where(e => e != null).
                        ToList();
                    Parameter.ResultID2nd = resultIDAll.Any() ? resultIDAll.MinBy(e => e.ResultNum).ResultID : 0;
                }

                if (Parameter.IsStatUnitChanged)
                {
                    // Unit and range come from MainData.DataConfig, not from Parameter.
                    next.StatUnit = MainData.DataConfig.StatUnit;
                }
                if (Parameter.IsStatRangeChanged)
                {
                    next.StatRange = MainData.DataConfig.StatRange;
                }

                // Result picked when the range ID or range type changes; its ResultID becomes
                // next.ResultID below.
                ResultDetail target = null;

                // On an explicit result change the range ID follows the result. AllResults and
                // unlisted ranges get 0. Period and Lot keep the previous sheet set if it contains
                // the new result on the new surface, otherwise they look up the range ID for that
                // result.
                if (Parameter.IsResultIDChanged)
                {
                    next.ResultID = Parameter.ResultID;
                    switch (next.StatRange)
                    {
                        case eStatRange.AllResults:
                            next.StatRangeID = (uint)0;
                            break;

                        case eStatRange.Period:
                            if (MainData.HasSheetSet_Period(before.StatRangeID) &&
                                MainData.GetSheetSet_Period(before.StatRangeID).HasResultID(next.Surface, next.ResultID))
                            {
                                next.StatRangeID = before.StatRangeID;
                            }
                            else
                            {
                                next.StatRangeID = nextDataSet.GetStatRangeID(next.StatRange, MainData, next.ResultID);
                            }
                            break;

                        case eStatRange.Lot:
                            if (MainData.HasSheetSet_Lot(before.StatRangeID) &&
                                MainData.GetSheetSet_Lot(before.StatRangeID).HasResultID(next.Surface, next.ResultID))
                            {
                                next.StatRangeID = before.StatRangeID;
                            }
                            else
                            {
                                next.StatRangeID = nextDataSet.GetStatRangeID(next.StatRange, MainData, next.ResultID);
                            }
                            break;

                        default:
                            next.StatRangeID = (uint)0;
                            break;
                    }
                }
                else
                {
                    // On an explicit range ID change the result follows the range. Period and Lot
                    // keep the previous result if the set contains it, and otherwise take the
                    // oldest result in the set. AllResults takes the oldest overall. Panel and
                    // Result pick nothing, which leaves ResultID unchanged. An unknown ID falls
                    // back to the oldest of all results but still keeps the given range ID.
                    if (Parameter.IsStatRangeIDChanged)
                    {
                        next.StatRangeID = Parameter.StatRangeID;

                        if (MainData.HasStatRangeID(next.Surface, next.StatRange, Parameter.StatRangeID))
                        {
                            switch (next.StatRange)
                            {
                                case eStatRange.AllResults:
                                    target = GetOldest(next.StatRange, MainData, Parameter.StatRangeID, next.Surface);
                                    break;

                                case eStatRange.Period:
                                    if (MainData.GetSheetSet_Period(next.StatRangeID).HasResultID(next.Surface, before.ResultID))
                                    {
                                        target = nextDataSet.GetResultDetail(before.ResultID);
                                    }
                                    else
                                    {
                                        target = GetOldest(next.StatRange, MainData, Parameter.StatRangeID, next.Surface);
                                    }
                                    break;

                                case eStatRange.Lot:
                                    if (MainData.GetSheetSet_Lot(next.StatRangeID).HasResultID(next.Surface, before.ResultID))
                                    {
                                        target = nextDataSet.GetResultDetail(before.ResultID);
                                    }
                                    else
                                    {
                                        target = GetOldest(next.StatRange, MainData, Parameter.StatRangeID, next.Surface);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            target = GetOldest(eStatRange.AllResults, MainData, 0, next.Surface);
                        }
                    }
                    else if (Parameter.IsStatRangeChanged || Parameter.IsSurfaceChanged)
                    {
                        switch (next.StatRange)
                        {
                            case eStatRange.AllResults:
                                target = GetOldest(eStatRange.AllResults, MainData, 0, next.Surface);
                                break;

                            case eStatRange.Period:
                            case eStatRange.Lot:
                            case eStatRange.Panel:
                            case eStatRange.Result:
                                var Linq = nextDataSet.GetResultDetail(MainData.GetResultIDAll(next.Surface)).
                                    Where(e => nextDataSet.GetStatRangeID(next.StatRange, MainData, e.ResultID) != 0);
                                target = GetOldest(Linq);
                                break;
                        }
                        if (target != null)
                        {
                            next.StatRangeID = nextDataSet.GetStatRangeID(next.StatRange, MainData, target.ResultID);
                        }
                        else
                        {
                            next.StatRangeID = (uint)0;
                        }
                    }
                    else
                    {
                        // Nothing relevant changed, so the range ID and result ID stay as before.
                        target = null;
                        next.StatRangeID = before.StatRangeID;
                    }

                    if (target != null)
                    {
                        next.ResultID = target.ResultID;
                    }
                }

                if (Parameter.IsResultID2ndChanged)
                {
                    next.ResultID2nd = Parameter.ResultID2nd;
                }

                // A surface change takes precedence over an element change. The selection moves to
                // the top step of the piece that held the previous step, or of piece 1 if that
                // step does not exist on the old surface or that piece not on the new one.
                if (Parameter.IsSurfaceChanged)
                {
                    StepData stepData;
                    // A step that no longer exists is treated as unknown, so the fallbacks below
                    // use piece 1 and relative step 1.
                    if (!beforeDataSet.TryGetStepData(before.StepNum_AllAbs, out stepData))
                    {
                        stepData = null;
                    }
                    var pieceData = nextDataSet.GetPieceData(stepData != null ? stepData.AssignedPieceNum_Abs : 1);
                    // A PieceNum_Abs of 0 is handled as the piece being absent on the new surface.
                    if (pieceData.PieceNum_Abs == 0)
                    {
                        pieceData = nextDataSet.GetPieceData(1);
                    }
                    next.StepNum_AllAbs = pieceData.TopStepNum_AllAbs;
                }
                else if (Parameter.IsElementNumChanged)
                {
                    StepData stepData;
                    if (!beforeDataSet.TryGetStepData(before.StepNum_AllAbs, out stepData))
                    {
                        stepData = null;
                    }
                    uint stepNum_AllAbs_Target = 0;
                    switch (Parameter.ElementKind)
                    {
                        case DataSelectParameter.eElementKind.Block:
                            var blockNum_Abs = Parameter.ElementNum;
                            stepNum_AllAbs_Target = nextDataSet.GetStepNum_AllAbs(blockNum_Abs, stepData != null ? stepData.StepNum_AllRel : 1);
                            break;

                        case DataSelectParameter.eElementKind.Piece:
                            var pieceData = nextDataSet.GetPieceData(Parameter.ElementNum);
                            if (pieceData.PieceNum_Abs != 0)
                            {
                                var abs_Pc = stepData != null ? beforeDataSet.GetStepNum_AllPcRel(stepData.StepNum_AllAbs) : 1;
                                stepNum_AllAbs_Target = nextDataSet.GetStepNum_AllAbs_Pc(pieceData.PieceNum_Abs, Math.Min(abs_Pc, pieceData.TotalStepNum));
                            }
                            break;

                        case DataSelectParameter.eElementKind.Step:
                            stepNum_AllAbs_Target = Parameter.ElementNum;
                            break;
                    }
                    // A target of 0 (missing piece or unknown kind) or above MaxStepNum_All leaves
                    // the step unchanged.
                    if (1 <= stepNum_AllAbs_Target && stepNum_AllAbs_Target <= nextDataSet.MaxStepNum_All)
                    {
                        next.StepNum_AllAbs = stepNum_AllAbs_Target;
                    }
                }

                // The second step selection is handled the same way, independently of the primary
                // one.
                if (Parameter.IsSurfaceChanged)
                {
                    StepData stepData;
                    if (!beforeDataSet.TryGetStepData(before.StepNum_AllAbs_2nd, out stepData))
                    {
                        stepData = null;
                    }
                    var pieceData = nextDataSet.GetPieceData(stepData != null ? stepData.AssignedPieceNum_Abs : 1);
                    if (pieceData.PieceNum_Abs == 0)
                    {
                        pieceData = nextDataSet.GetPieceData(1);
                    }
                    next.StepNum_AllAbs_2nd = pieceData.TopStepNum_AllAbs;
                }
                else if (Parameter.IsElement2ndNumChanged)
                {
                    StepData stepData;
                    if (!beforeDataSet.TryGetStepData(before.StepNum_AllAbs_2nd, out stepData))
                    {
                        stepData = null;
                    }
                    uint stepNum_AllAbs_Target = 0;
                    switch (Parameter.Element2ndKind)
                    {
                        case DataSelectParameter.eElementKind.Block:
                            var blockNum_Abs = Parameter.Element2ndNum;
                            stepNum_AllAbs_Target = nextDataSet.GetStepNum_AllAbs(blockNum_Abs, stepData != null ? stepData.StepNum_AllRel : 1);
                            break;

                        case DataSelectParameter.eElementKind.Piece:
                            var pieceData = nextDataSet.GetPieceData(Parameter.Element2ndNum);
                            if (pieceData.PieceNum_Abs != 0)
                            {
                                var abs_Pc = stepData != null ? beforeDataSet.GetStepNum_AllPcRel(stepData.StepNum_AllAbs) : 1;
                                stepNum_AllAbs_Target = nextDataSet.GetStepNum_AllAbs_Pc(pieceData.PieceNum_Abs, Math.Min(abs_Pc, pieceData.TotalStepNum));
                            }
                            break;

                        case DataSelectParameter.eElementKind.Step:
                            stepNum_AllAbs_Target = Parameter.Element2ndNum;
                            break;
                    }
                    if (1 <= stepNum_AllAbs_Target && stepNum_AllAbs_Target <= nextDataSet.MaxStepNum_All)
                    {
                        next.StepNum_AllAbs_2nd = stepNum_AllAbs_Target;
                    }
                }

                // Judgment types, rotation and flip are copied as given whenever they are flagged.
                if (Parameter.IsSheetJudgmentTypeChanged)
                {
                    next.SheetJudgmentType = Parameter.SheetJudgmentType;
                }

                if (Parameter.IsPieceJudgmentTypeChanged)
                {
                    next.PieceJudgmentType = Parameter.PieceJudgmentType;
                }

                if (Parameter.IsStepJudgmentTypeChanged)
                {
                    next.StepJudgmentType = Parameter.StepJudgmentType;
                }

                if (Parameter.IsRotationChanged)
                {
                    next.Rotation = Parameter.Rotation;
                }

                if (Parameter.IsFlipDirectionChanged)
                {
                    next.FlipDirection = Parameter.FlipDirection;
                }

                // Overwrite writes into the existing Now instance; subjects are then passed the
                // object Clone returns, not Now itself.
                Now.Overwrite(next);
                var select = Now.Clone();

                // Iterates a snapshot, so a subject that is added or removed during its Select
                // call does not invalidate the enumeration of the set.
                foreach (var elem in SubjectsList.ToList())
                {
                    elem.Select(select);
                }
            }
            finally
            {
                // Runs even on an exception, so later notifications are not blocked for good.
                NowDelivery = false;
            }
        }

        /// <summary>
        /// 日時順で最古のResultDetailを得る
        /// </summary>
        private ResultDetail GetOldest(eStatRange StatRange, MainData MainData, uint StatRangeID, eSurface Surface)
        {
            if (MainData == null) return null;
            // Period, Lot and Panel filter their results by AllowedResultID, while AllResults
            // takes every result ID on the surface. Result returns that single result if present.
            // An unknown range ID gives null.
            switch (StatRange)
            {
                case eStatRange.AllResults:
                    return GetOldest(MainData.GetAllDataSet(Surface).GetResultDetail(MainData.GetResultIDAll(Surface)));

                case eStatRange.Period:
                    SheetSet_Period Period = null;
                    if (MainData.TryGetSheetSet_Period(StatRangeID, ref Period))
                    {
                        return GetOldest(MainData.GetAllDataSet(Surface).GetResultDetail(Period.GetResultID(Surface, MainData.AllowedResultID)));
                    }
                    return null;

                case eStatRange.Lot:
                    SheetSet_Lot Lot = null;
                    if (MainData.TryGetSheetSet_Lot(StatRangeID, ref Lot))
                    {
                        return GetOldest(MainData.GetAllDataSet(Surface).GetResultDetail(Lot.GetResultID(Surface, MainData.AllowedResultID)));
                    }
                    return null;

                case eStatRange.Panel:
                    PAData.Panel Panel = null;
                    if (MainData.TryGetPanel(StatRangeID, ref Panel))
                    {
                        return GetOldest(MainData.GetAllDataSet(Surface).GetResultDetail(Panel.GetResultID(Surface, MainData.AllowedResultID)));
                    }
                    return null;

                case eStatRange.Result:
                    if (MainData.GetAllDataSet(Surface).HasResultID(Surface, StatRangeID))
                    {
                        return MainData.GetAllDataSet(Surface).GetResultDetail(StatRangeID);
                    }
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// 日時順で最古のResultDetailを得る
        /// </summary>
        private ResultDetail GetOldest(IEnumerable<ResultDetail> Details)
        {
            // The result with the earliest TestEnd wins, and on a tie the first one listed is
            // kept. An empty input gives null, as does one where every TestEnd equals
            // DateTime.MaxValue, because the comparison is strict.
            var detailsList = Details.ToList();

            if (detailsList.Count == 0)
            {
                return null;
            }
            else
            {
                var timeMin = DateTime.MaxValue;
                ResultDetail pResultDetail = null;
                foreach (var elem in detailsList)
                {
                    if (elem.TestEnd < timeMin)
                    {
                        timeMin = elem.TestEnd;
                        pResultDetail = elem;
                    }
                }
                return pResultDetail;
            }
        }
    }
}
