/*
 * Builds and queries the results of one surface, held in Results and keyed by ResultID. AddResult
 * turns the result files of one tested sheet into a ResultSet. It fills the piece and step arrays
 * from the rows of piece and step files, then derives the piece and sheet judgments the files
 * lack. AddResult indexes by row numbers without checking them, so a file that fails
 * CanTakeResultFile would throw there. NumberResults assigns ResultNum in test-start order and
 * rebuilds ExistJudgments after results change. Piece lookups drop missing entries, while step
 * lookups put an empty StepResult in their place.
 */
using System.Collections.Generic;
using System.Linq;
using PAData.Reader;

namespace PAData
{
    public partial class AllDataSet
    {
        //==============================================================================================================
        #region Reading results
        //==============================================================================================================

        /// <summary>
        /// False when the rows of the file name a step or piece the test data doesn't have.
        /// </summary>
        internal bool CanTakeResultFile(ResultFileReader File)
        {
            // Group, Module and Net files are accepted without checks.
            switch (File.Kind)
            {
                case ResultFileReader.eKind.Step:
                    // Step numbers are those used in the file; a single number missing from
                    // StepNumOfTestData rejects the whole file.
                    return File.Rows.All(e => StepNumOfTestData.ContainsKey(e.Num));
                case ResultFileReader.eKind.Piece:
                    // Piece numbers are 1-based. With 4 pieces, a row numbered 0 or 5 rejects the
                    // file.
                    return File.Rows.All(e => 1 <= e.Num && e.Num <= Pieces.Count);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Makes one result from the files of one tested sheet. The header values of the group file come first. A
        /// piece without a piece-file row is judged from its steps (FAIL on an NG step), a sheet without a judgment
        /// in the headers from its pieces (NG on a FAIL piece); the sheet's output judgment is the first in the headers.
        /// </summary>
        internal void AddResult(uint ResultID, List<ResultFileReader> Files, DataConfig DataConfig)
        {
            // Sorting by Kind's enum value sets which file's header values win below and the order
            // in which paths are recorded. An empty Files list throws at files[0].
            var files = Files.OrderBy(e => e.Kind).ToList();
            var detail = new ResultDetail(ResultID, files[0].SheetName)
            {
                TestStart = files.Select(e => e.TestStart).FirstOrDefault(e => e.HasValue) ?? default,
                TestEnd = files.Select(e => e.TestEnd).FirstOrDefault(e => e.HasValue) ?? default,
                MachineID = files.Select(e => e.MachineID).FirstOrDefault(e => e != "") ?? "",
                LotName = files.Select(e => e.LotName).FirstOrDefault(e => e != "") ?? "",
                SheetLocationID = files.Select(e => e.SheetLocationID).FirstOrDefault(e => e.HasValue) ?? 0,
                ResultFile = new ResultFile(),
            };
            // Starts with one blank result per piece and per step of the test data, each stored at
            // its number minus one.
            var set = new ResultSet
            {
                Detail = detail,
                Sheet = new SheetResult(detail),
                Pieces = Pieces.Select(e => new PieceResult(detail, e.PieceNum_Abs)).ToArray(),
                Steps = Steps.Select(e => new StepResult(detail, e.StepNum_AllAbs)).ToArray(),
            };

            foreach (var file in files)
            {
                switch (file.Kind)
                {
                    case ResultFileReader.eKind.Group:
                        detail.ResultFile.GroupFiles.Add(file.Path);
                        file.AddOJudgmentNames(DataConfig.OJudgementID.SheetOutputJudgmentID);
                        break;
                    case ResultFileReader.eKind.Module:
                        detail.ResultFile.ModuleFiles.Add(file.Path);
                        break;
                    case ResultFileReader.eKind.Net:
                        detail.ResultFile.NetFiles.Add(file.Path);
                        break;
                    case ResultFileReader.eKind.Piece:
                        detail.ResultFile.PieceFiles.Add(file.Path);
                        file.AddOJudgmentNames(DataConfig.OJudgementID.PieceOutputJudgmentID);
                        foreach (var row in file.Rows)
                        {
                            // Row numbers are 1-based, so piece 3 goes to Pieces[2].
                            var piece = set.Pieces[row.Num - 1];
                            piece.Judgment = row.Judgment;
                            piece.OJudgmentID = row.OJudgmentID;
                            // Marks the piece so the step-based judgment below leaves it alone.
                            piece.FromFile = true;
                        }
                        break;
                    case ResultFileReader.eKind.Step:
                        detail.ResultFile.StepFiles.Add(file.Path);
                        file.AddOJudgmentNames(DataConfig.OJudgementID.StepOutputJudgmentID);
                        foreach (var row in file.Rows)
                        {
                            // Maps the file's step number to the test data's step number, then
                            // subtracts one for the index. If StepNumOfTestData[105] is 7, the row
                            // fills Steps[6].
                            var step = set.Steps[StepNumOfTestData[row.Num] - 1];
                            step.MeasValue_NotFiltered = row.Value;
                            step.JudgmentCode = row.StepJudgment;
                            step.StatJudgmentCode = row.StatJudgment;
                            step.OJudgmentID = row.OJudgmentID;
                            step.ACPhase = row.ACPhase;
                        }
                        break;
                }
            }

            // Covers only pieces that no piece-file row has judged.
            foreach (var piece in set.Pieces.Where(e => !e.FromFile))
            {
                var data = GetPieceData(piece.PieceNum_Abs);
                // A piece's steps are contiguous. With TopStepNum_AllAbs 5 and TotalStepNum 3, the
                // code skips 4 steps and takes steps 5 to 7.
                var judgments = set.Steps.Skip((int)data.TopStepNum_AllAbs - 1).Take((int)data.TotalStepNum).Select(e => e.JudgmentCode).ToList();
                // An NG step gives FAIL; otherwise a Pass step gives PASS; otherwise the judgment
                // stays at its initial value.
                piece.Judgment = judgments.Contains(eJudgmentCodeStep.NG) ? eJudge.FAIL : judgments.Contains(eJudgmentCodeStep.Pass) ? eJudge.PASS : piece.Judgment;
            }

            // The first file, in Kind order, that carries a sheet judgment decides the sheet
            // judgment.
            var header = files.FirstOrDefault(e => e.SheetJudgment.HasValue);
            if (header != null)
            {
                set.Sheet.Judgment = header.SheetJudgment.Value;
            }
            else
            {
                // A FAIL piece gives NG; otherwise a PASS piece gives OK; otherwise the judgment
                // is unchanged.
                set.Sheet.Judgment = set.Pieces.Any(e => e.Judgment == eJudge.FAIL) ? eJudge.NG : set.Pieces.Any(e => e.Judgment == eJudge.PASS) ? eJudge.OK : set.Sheet.Judgment;
            }
            // Takes the first non-zero value, or 0 when no file has one.
            set.Sheet.OJudgmentID = files.Select(e => e.SheetOJudgmentID).FirstOrDefault(e => e != 0);

            // Replaces any result already stored under the same ID.
            Results[ResultID] = set;
        }

        /// <summary>
        /// Numbers the results in order of test start and gathers the judgments that occur.
        /// </summary>
        internal void NumberResults()
        {
            // Numbers start at 1 and follow the test start time.
            uint num = 1;
            // Ties on TestStart are broken by ResultID. If IDs 9 and 4 share a start time, 4 gets
            // the lower number.
            foreach (var set in Results.Values.OrderBy(e => e.Detail.TestStart).ThenBy(e => e.Detail.ResultID))
            {
                set.Detail.ResultNum = num++;
            }

            // Rebuilt from scratch, so judgments of results that are gone do not linger.
            ExistJudgments = new ExistJudgments();
            foreach (var set in Results.Values)
            {
                ExistJudgments.SheetJudgment.Add(set.Sheet.Judgment);
                ExistJudgments.PieceJudgment.UnionWith(set.Pieces.Select(e => e.Judgment));
                ExistJudgments.StepJudgmentCode.UnionWith(set.Steps.Select(e => e.JudgmentCode));
            }
        }

        internal void ClearResults()
        {
            Results.Clear();
            // Reset together with Results, so the two stay consistent.
            ExistJudgments = new ExistJudgments();
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Results
        //==============================================================================================================

        internal IEnumerable<ResultDetail> GetResultDetailAll() => Results.Values.Select(e => e.Detail);

        /// <summary>
        /// The result, or an empty one (ResultID 0) when there is none.
        /// </summary>
        public ResultDetail GetResultDetail(uint ResultID)
        {
            // Returns a new empty detail instead of null, so callers can read its fields without a
            // check.
            return Results.TryGetValue(ResultID, out var set) ? set.Detail : new ResultDetail();
        }

        /// <summary>
        /// The results that exist among ResultIDs.
        /// </summary>
        public IEnumerable<ResultDetail> GetResultDetail(IEnumerable<uint> ResultIDs)
        {
            // Skips unknown IDs and keeps the input order.
            return ResultIDs.Where(e => Results.ContainsKey(e)).Select(e => Results[e].Detail);
        }

        /// <summary>
        /// The ID of the result with that number; 0 for none.
        /// </summary>
        public uint GetResultID(uint ResultNum)
        {
            // A linear search over all results, returning 0 when no result has that number.
            return Results.Values.FirstOrDefault(e => e.Detail.ResultNum == ResultNum)?.Detail.ResultID ?? 0;
        }

        public uint GetResultOrder(uint ResultID) => GetResultDetail(ResultID).ResultNum;

        public uint GetSheetLocationID(uint ResultID) => GetResultDetail(ResultID).SheetLocationID;

        /// <summary>
        /// All result IDs, those the licence hides too.
        /// </summary>
        public IEnumerable<uint> GetResultIDAll_ContainHidden() => Results.Keys.OrderBy(e => e);

        public IEnumerable<uint> GetResultID(eSurface Surface, HashSet<uint> Allowed)
        {
            // Returns only IDs that are both stored and in Allowed, in ascending order.
            return Results.Keys.Where(e => Allowed.Contains(e)).OrderBy(e => e);
        }

        public bool HasResultID(eSurface Surface, uint ResultID) => Results.ContainsKey(ResultID);

        public SheetResult GetSheetResult(uint ResultID)
        {
            // Returns null when the ID is absent, unlike GetResultDetail.
            return Results.TryGetValue(ResultID, out var set) ? set.Sheet : null;
        }

        public IEnumerable<SheetResult> GetSheetResult(IEnumerable<uint> ResultIDs)
        {
            return ResultIDs.Where(e => Results.ContainsKey(e)).Select(e => Results[e].Sheet);
        }

        /// <summary>
        /// Block judgments: FAIL when a piece of the block failed, else PASS when one passed.
        /// </summary>
        public IEnumerable<BlockResult> GetBlockResult(uint ResultID, IEnumerable<uint> BlockNums)
        {
            // An unknown result yields an empty sequence. Because this is an iterator, nothing
            // runs until it is enumerated.
            if (!Results.TryGetValue(ResultID, out var set))
            {
                yield break;
            }
            // Block numbers with no block data are skipped.
            foreach (var block in BlockNums.Where(e => GetBlockData(e) != null))
            {
                // Looks up each piece's block assignment to collect the judgments of the pieces in
                // this block.
                var judgments = set.Pieces.Where(e => GetPieceData(e.PieceNum_Abs).AssignedBlockNum == block).Select(e => e.Judgment).ToList();
                // When no piece in the block passed or failed, the block gets the default eJudge
                // value.
                yield return new BlockResult(set.Detail, block, judgments.Contains(eJudge.FAIL) ? eJudge.FAIL : judgments.Contains(eJudge.PASS) ? eJudge.PASS : default);
            }
        }

        /// <summary>
        /// The pieces that exist, of one result.
        /// </summary>
        public IEnumerable<PieceResult> GetPieceResult(uint ResultID, IEnumerable<uint> PieceNums_Abs)
        {
            // Missing pieces are dropped, so the output can be shorter than the input.
            return PieceNums_Abs.Select(e => FindPieceResult(ResultID, e)).Where(e => e != null);
        }

        public IEnumerable<PieceResult> GetPieceResult(IEnumerable<uint> ResultIDs, uint PieceNum_Abs)
        {
            return ResultIDs.Select(e => FindPieceResult(e, PieceNum_Abs)).Where(e => e != null);
        }

        public IEnumerable<PieceResult> GetPieceResult(IEnumerable<stID_Num> Keys)
        {
            return Keys.Select(e => FindPieceResult(e.ResultID, e.ElementNum)).Where(e => e != null);
        }

        private PieceResult FindPieceResult(uint ResultID, uint PieceNum_Abs)
        {
            // Checks the bounds 1 to Length. With 4 pieces, numbers 0 and 5 give null.
            return Results.TryGetValue(ResultID, out var set) && 1 <= PieceNum_Abs && PieceNum_Abs <= set.Pieces.Length ? set.Pieces[PieceNum_Abs - 1] : null;
        }

        /// <summary>
        /// One step result per step asked for, in order; an empty one where there is none.
        /// </summary>
        public IEnumerable<StepResult> GetStepResult(uint ResultID, IEnumerable<uint> StepNums_AllAbs)
        {
            // Evaluated lazily, with one output per requested step.
            return StepNums_AllAbs.Select(e => FindStepResult(ResultID, e));
        }

        /// <summary>
        /// One step result per result asked for, in order; an empty one where there is none.
        /// </summary>
        public IEnumerable<StepResult> GetStepResult(IEnumerable<uint> ResultIDs, uint StepNum_AllAbs)
        {
            return ResultIDs.Select(e => FindStepResult(e, StepNum_AllAbs));
        }

        public IEnumerable<StepResult> GetStepResult(IEnumerable<stID_Num> Keys)
        {
            return Keys.Select(e => FindStepResult(e.ResultID, e.ElementNum));
        }

        private StepResult FindStepResult(uint ResultID, uint StepNum_AllAbs)
        {
            // Returns a new StepResult for an absent result or an out-of-range step, so the output
            // count matches the input count.
            return Results.TryGetValue(ResultID, out var set) && 1 <= StepNum_AllAbs && StepNum_AllAbs <= set.Steps.Length ? set.Steps[StepNum_AllAbs - 1] : new StepResult();
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
