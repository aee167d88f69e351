using PAData;
using PAData.Common;
using PAUIModule.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace PAUIModule.DataConfigEdit
{
    /// <summary>
    /// PieceLocationEditor.xaml の相互作用ロジック
    /// Places the pieces of one surface in the sheet matrix (column X, row Y, from the top left).
    /// Auto and semi-auto lay the blocks out in a grid and the pieces of each block in a grid
    /// inside it, each filled in the order of the wrap style (Z: every line the same way, S:
    /// every second line turned back; the direction gives the start corner and the first way).
    /// Auto picks near-square grids itself; semi-auto takes the counts and wrap styles from the
    /// user. Manual takes the matrix as text: one line per row, absolute piece numbers separated
    /// by commas or tabs, 0 or nothing for an empty cell.
    /// </summary>
    public partial class PieceLocationEditor : UserControl
    {
        public PieceLocationEditorVM ViewModel => DataContext as PieceLocationEditorVM;

        private AllDataSet DataSet;

        public PieceLocationEditor()
        {
            InitializeComponent();
            DataContext = new PieceLocationEditorVM();
            ViewModel.LayoutChanged += ViewModel_LayoutChanged;
        }

        /// <summary>
        /// Starts in auto mode on the blocks and pieces of the data set; the manual text starts
        /// from the layout the data set already has.
        /// </summary>
        public void ConstructAutoPiece(AllDataSet DataSet)
        {
            this.DataSet = DataSet;
            var PieceNums = DataSet.GetBlockDataAll().Select(b => b.BlockNum).OrderBy(b => b)
                .Select(b => DataSet.GetPieceDataAll().Where(p => p.AssignedBlockNum == b).OrderBy(p => p.PieceNum_Rel).Select(p => p.PieceNum_Abs).ToList())
                .ToList();
            ViewModel.SetData(PieceNums, DataSet.AnalyzingConfig.PieceLocation_Abs);
        }

        public bool IsLackingBlock() => ViewModel.LackingBlock;
        public bool IsExcessBlock() => ViewModel.ExcessBlock;
        public bool IsLackingPiece() => ViewModel.LackingPiece;
        public bool IsExcessPiece() => ViewModel.ExcessPiece;

        /// <summary>
        /// Writes the edited layout to the data set's analysis settings.
        /// </summary>
        public void UpdateLocationData()
        {
            DataSet.AnalyzingConfig.PieceLocation_Abs = new Dictionary<uint, IntPoint>(ViewModel.Locations);
        }

        private void ViewModel_LayoutChanged(object sender, EventArgs e)
        {
            var Locations = ViewModel.Locations;
            int Rows = Locations.Any() ? Locations.Values.Max(p => p.Y) + 1 : 0;
            int Columns = Locations.Any() ? Locations.Values.Max(p => p.X) + 1 : 0;
            preview.Initialize(Rows, Columns);
            foreach (var Pair in Locations)
            {
                preview.SetNum(Pair.Value.Y, Pair.Value.X, (int)Pair.Key);
            }
        }

        public class PieceLocationEditorVM : ViewModelBase
        {
            #region プロパティ

            /// <summary>
            /// Absolute piece numbers of each block, blocks in number order, pieces in their order
            /// inside the block.
            /// </summary>
            private List<List<uint>> PieceNums = new List<List<uint>>();

            private enum eMode { Auto, SemiAuto, Manual }
            private eMode Mode = eMode.Auto;

            public bool IsAuto { get => Mode == eMode.Auto; set { if (value) SetMode(eMode.Auto); } }
            public bool IsSemiAuto { get => Mode == eMode.SemiAuto; set { if (value) SetMode(eMode.SemiAuto); } }
            public bool IsManual { get => Mode == eMode.Manual; set { if (value) SetMode(eMode.Manual); } }

            public int TotalBlockCount => PieceNums.Count;
            public int PieceCountInBlock => PieceNums.Any() ? PieceNums.Max(b => b.Count) : 0;
            public int TotalPieceCount => PieceNums.Sum(b => b.Count);

            private int _BlockCountX = 1;
            public int BlockCountX { get => _BlockCountX; set { SetProperty(ref _BlockCountX, Math.Max(1, value)); UpdateLayout(); } }
            private int _BlockCountY = 1;
            public int BlockCountY { get => _BlockCountY; set { SetProperty(ref _BlockCountY, Math.Max(1, value)); UpdateLayout(); } }
            private eWrapType _BlockWrapType = eWrapType.Z;
            public eWrapType BlockWrapType { get => _BlockWrapType; set { SetProperty(ref _BlockWrapType, value); UpdateLayout(); } }
            private eWrapDirection _BlockWrapDirection = eWrapDirection.NW_E;
            public eWrapDirection BlockWrapDirection { get => _BlockWrapDirection; set { SetProperty(ref _BlockWrapDirection, value); UpdateLayout(); } }

            private int _PieceCountX = 1;
            public int PieceCountX { get => _PieceCountX; set { SetProperty(ref _PieceCountX, Math.Max(1, value)); UpdateLayout(); } }
            private int _PieceCountY = 1;
            public int PieceCountY { get => _PieceCountY; set { SetProperty(ref _PieceCountY, Math.Max(1, value)); UpdateLayout(); } }
            private eWrapType _PieceWrapType = eWrapType.Z;
            public eWrapType PieceWrapType { get => _PieceWrapType; set { SetProperty(ref _PieceWrapType, value); UpdateLayout(); } }
            private eWrapDirection _PieceWrapDirection = eWrapDirection.NW_E;
            public eWrapDirection PieceWrapDirection { get => _PieceWrapDirection; set { SetProperty(ref _PieceWrapDirection, value); UpdateLayout(); } }

            private string _ManualText = "";
            public string ManualText { get => _ManualText; set { SetProperty(ref _ManualText, value); UpdateLayout(); } }

            /// <summary>
            /// The layout being edited: absolute piece number to (column, row).
            /// </summary>
            public Dictionary<uint, IntPoint> Locations { get; private set; } = new Dictionary<uint, IntPoint>();

            private bool _LackingBlock;
            public bool LackingBlock { get => _LackingBlock; private set => SetProperty(ref _LackingBlock, value); }
            private bool _ExcessBlock;
            public bool ExcessBlock { get => _ExcessBlock; private set => SetProperty(ref _ExcessBlock, value); }
            private bool _LackingPiece;
            public bool LackingPiece { get => _LackingPiece; private set => SetProperty(ref _LackingPiece, value); }
            private bool _ExcessPiece;
            public bool ExcessPiece { get => _ExcessPiece; private set => SetProperty(ref _ExcessPiece, value); }

            public event EventHandler LayoutChanged;

            /// <summary>
            /// Set while several settings change together, so the layout is made once at the end.
            /// </summary>
            private bool Updating = false;

            #endregion

            public void SetData(List<List<uint>> PieceNums, Dictionary<uint, IntPoint> CurrentLocations)
            {
                this.PieceNums = PieceNums;
                RaisePropertyChanged(nameof(TotalBlockCount));
                RaisePropertyChanged(nameof(PieceCountInBlock));
                RaisePropertyChanged(nameof(TotalPieceCount));
                Updating = true;
                ManualText = ToText(CurrentLocations);
                Updating = false;
                SetMode(eMode.Auto);
            }

            /// <summary>
            /// Auto sets near-square grids with the Z style from the top left; manual starts from
            /// the layout made so far.
            /// </summary>
            private void SetMode(eMode NewMode)
            {
                if (NewMode == eMode.Manual && Mode != eMode.Manual && Locations.Any())
                {
                    Updating = true;
                    ManualText = ToText(Locations);
                    Updating = false;
                }
                Mode = NewMode;
                if (Mode == eMode.Auto)
                {
                    Updating = true;
                    BlockCountX = (int)Math.Ceiling(Math.Sqrt(TotalBlockCount));
                    BlockCountY = (int)Math.Ceiling((double)TotalBlockCount / BlockCountX);
                    PieceCountX = (int)Math.Ceiling(Math.Sqrt(PieceCountInBlock));
                    PieceCountY = (int)Math.Ceiling((double)PieceCountInBlock / PieceCountX);
                    BlockWrapType = PieceWrapType = eWrapType.Z;
                    BlockWrapDirection = PieceWrapDirection = eWrapDirection.NW_E;
                    Updating = false;
                }
                RaisePropertyChanged(nameof(IsAuto));
                RaisePropertyChanged(nameof(IsSemiAuto));
                RaisePropertyChanged(nameof(IsManual));
                UpdateLayout();
            }

            private void UpdateLayout()
            {
                if (Updating) return;
                if (Mode == eMode.Manual)
                {
                    // Blocks are not laid out by hand: every piece and every entry is checked.
                    var Pieces = new HashSet<uint>(PieceNums.SelectMany(b => b));
                    Locations = ParseText(ManualText, out int EntryCount);
                    LackingBlock = false;
                    ExcessBlock = false;
                    LackingPiece = Pieces.Any(p => !Locations.ContainsKey(p));
                    ExcessPiece = EntryCount > Locations.Count || Locations.Keys.Any(p => !Pieces.Contains(p));
                    Locations = Locations.Where(e => Pieces.Contains(e.Key)).ToDictionary(e => e.Key, e => e.Value);
                }
                else
                {
                    int BlockSlots = BlockCountX * BlockCountY;
                    int PieceSlots = PieceCountX * PieceCountY;
                    Locations = new Dictionary<uint, IntPoint>();
                    for (int b = 0; b < PieceNums.Count && b < BlockSlots; b++)
                    {
                        IntPoint BlockPos = GetWrapPosition(b, BlockCountX, BlockCountY, BlockWrapType, BlockWrapDirection);
                        for (int p = 0; p < PieceNums[b].Count && p < PieceSlots; p++)
                        {
                            IntPoint PiecePos = GetWrapPosition(p, PieceCountX, PieceCountY, PieceWrapType, PieceWrapDirection);
                            Locations.Add(PieceNums[b][p], new IntPoint(BlockPos.X * PieceCountX + PiecePos.X, BlockPos.Y * PieceCountY + PiecePos.Y));
                        }
                    }
                    LackingBlock = BlockSlots < TotalBlockCount;
                    ExcessBlock = BlockSlots > TotalBlockCount;
                    LackingPiece = PieceSlots < PieceCountInBlock;
                    ExcessPiece = PieceSlots > PieceCountInBlock;
                }
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// (column, row) of the Index-th cell (from 0) of a CountX x CountY grid filled in
            /// the wrap style. The direction's name is the start corner and the first way: SW_E
            /// starts bottom left going east and wraps to the row above, NW_S starts top left going
            /// south and wraps to the column on the right.
            /// </summary>
            private static IntPoint GetWrapPosition(int Index, int CountX, int CountY, eWrapType Type, eWrapDirection Direction)
            {
                string Name = Direction.ToString();
                bool StartSouth = Name[0] == 'S';
                bool StartEast = Name[1] == 'E';
                char Way = Name[3];
                bool Horizontal = Way == 'E' || Way == 'W';

                int LineLength = Horizontal ? CountX : CountY;
                int Line = Index / LineLength;
                int Pos = Index % LineLength;
                if (Type == eWrapType.S && Line % 2 == 1)
                {
                    Pos = LineLength - 1 - Pos;
                }

                if (Horizontal)
                {
                    return new IntPoint(Way == 'E' ? Pos : CountX - 1 - Pos, StartSouth ? CountY - 1 - Line : Line);
                }
                return new IntPoint(StartEast ? CountX - 1 - Line : Line, Way == 'S' ? Pos : CountY - 1 - Pos);
            }

            private static string ToText(Dictionary<uint, IntPoint> Locations)
            {
                if (!Locations.Any()) return "";
                int Rows = Locations.Values.Max(p => p.Y) + 1;
                int Columns = Locations.Values.Max(p => p.X) + 1;
                var Cells = new uint[Rows, Columns];
                foreach (var Pair in Locations.Where(e => e.Value.X >= 0 && e.Value.Y >= 0))
                {
                    Cells[Pair.Value.Y, Pair.Value.X] = Pair.Key;
                }
                return string.Join(Environment.NewLine, Enumerable.Range(0, Rows)
                    .Select(r => string.Join(",", Enumerable.Range(0, Columns).Select(c => Cells[r, c]))));
            }

            /// <summary>
            /// The pieces of the text; EntryCount counts every non-zero entry, so a number given
            /// twice makes it larger than the result (the first place is kept). Entries that are
            /// not numbers count as entries too.
            /// </summary>
            private static Dictionary<uint, IntPoint> ParseText(string Text, out int EntryCount)
            {
                var Result = new Dictionary<uint, IntPoint>();
                EntryCount = 0;
                string[] Lines = (Text ?? "").Replace("\r\n", "\n").Split('\n');
                for (int Row = 0; Row < Lines.Length; Row++)
                {
                    string[] Cells = Lines[Row].Split(',', '\t');
                    for (int Column = 0; Column < Cells.Length; Column++)
                    {
                        string Cell = Cells[Column].Trim();
                        if (Cell == "" || Cell == "0") continue;
                        EntryCount++;
                        if (uint.TryParse(Cell, out uint Piece) && !Result.ContainsKey(Piece))
                        {
                            Result.Add(Piece, new IntPoint(Column, Row));
                        }
                    }
                }
                return Result;
            }
        }
    }
}
