/*
 * Keeps the view model of a docked selector in step with a shared data selection. The selection
 * covers the surface, result group, result number, two block/piece/step positions, judgment type,
 * rotation and flip. Edits made through property setters call Notify, which sends a
 * DataSelectParameter.Notify carrying one change flag, plus MainData, to the DataSelect subject.
 * The subject's DataSelected event is handled by DataSelect_DataSelected, which recomputes bounds,
 * rebuilds the result group list, writes back only the values that differ and sets the Show*
 * visibility flags. OnPAUpdated reacts to data, config and license updates by recomputing bounds
 * and pushing reset notifications to the same subject.
 */
namespace PAUIModule.Dock
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;

    using Prism.Commands;
    using System.ComponentModel;

    /// <summary>
    /// ControlDataSelector.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlDataSelector : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControlDataSelector()
        {
            InitializeComponent();

            // デザインモードでなければ新規作成
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // In design mode no view model is created, so ViewModel below yields null there,
                // and no DataSelect subscription or MainData access happens while the designer
                // renders the control.
                this.DataContext = new ControlDataSelectorVM();
            }
        }

        /// <summary>
        /// Uses an "as" cast, so it returns null rather than throwing whenever DataContext holds
        /// something other than a ControlDataSelectorVM, for example in the designer. Callers must
        /// check for null before use.
        /// </summary>
        public ControlDataSelectorVM ViewModel { get { return (this.DataContext as ControlDataSelectorVM); } }

        /// <summary>
        /// Holds all selection state for the control. Most selection setters return early when the
        /// value is unchanged, so assigning the current value does not send another notification to
        /// the DataSelect subject. The exceptions are ResultNum and StatUnit, whose setters have no
        /// such check.
        /// </summary>
        public class ControlDataSelectorVM : Common.ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// 表裏表示選択を行うか？
            /// </summary>
            private bool _ShowSurface;
            /// <summary>
            /// DataSelect_DataSelected sets this from MainData.HasBack. UpdateMinMax forces it to
            /// false whenever no data set exists for the current surface.
            /// </summary>
            public bool ShowSurface
            {
                get { return this._ShowSurface; }
                set { this.SetProperty(ref this._ShowSurface, value); }
            }

            /// <summary>
            /// 板グループ選択を行うか？
            /// </summary>
            private bool _ShowSheetSet;
            /// <summary>
            /// DataSelect_DataSelected sets this to true for the All, Period and Lot ranges and to
            /// false for any other range. In the false case ResultGroups keeps its previous
            /// contents.
            /// </summary>
            public bool ShowSheetSet
            {
                get { return this._ShowSheetSet; }
                set { this.SetProperty(ref this._ShowSheetSet, value); }
            }

            /// <summary>
            /// 二カ所選択を行うか？
            /// </summary>
            private bool _Show2ndNum;
            public bool Show2ndNum
            {
                get { return this._Show2ndNum; }
                set { this.SetProperty(ref this._Show2ndNum, value); }
            }

            /// <summary>
            /// ブロック内ピース値で表示するか？
            /// </summary>
            private bool _ShowRelPieceValue;
            /// <summary>
            /// True only when the unit is Block and a block holds more than one piece. With a
            /// single piece per block, the relative and absolute piece numbers carry the same
            /// information.
            /// </summary>
            public bool ShowRelPieceValue
            {
                get { return this._ShowRelPieceValue; }
                set { this.SetProperty(ref this._ShowRelPieceValue, value); }
            }

            /// <summary>
            /// ブロック内ステップ値で表示するか？
            /// </summary>
            private bool _ShowRelStepValue;
            /// <summary>
            /// DataSelect_DataSelected makes this true exactly when the statistics unit is Block,
            /// with no further condition on the data.
            /// </summary>
            public bool ShowRelStepValue
            {
                get { return this._ShowRelStepValue; }
                set { this.SetProperty(ref this._ShowRelStepValue, value); }
            }

            /// <summary>
            /// ピース種類値で表示するか？
            /// </summary>
            private bool _ShowPieceClassValue;
            /// <summary>
            /// True only when the unit is PieceClass and the data set has more than one piece
            /// class, so a single class hides the value.
            /// </summary>
            public bool ShowPieceClassValue
            {
                get { return this._ShowPieceClassValue; }
                set { this.SetProperty(ref this._ShowPieceClassValue, value); }
            }

            /// <summary>
            /// ピース種類内ステップ値で表示するか？
            /// </summary>
            private bool _ShowPcRelStepValue;
            /// <summary>
            /// DataSelect_DataSelected makes this true exactly when the statistics unit is
            /// PieceClass.
            /// </summary>
            public bool ShowPcRelStepValue
            {
                get { return this._ShowPcRelStepValue; }
                set { this.SetProperty(ref this._ShowPcRelStepValue, value); }
            }

            /// <summary>
            /// 非公開のお知らせ表示の有無
            /// </summary>
            private bool _ShowHiddenResultMessage;
            /// <summary>
            /// Written only by UpdateHiddenResultMessage. It becomes true when the data set
            /// contains result IDs that are missing from the shown ID list.
            /// </summary>
            public bool ShowHiddenResultMessage
            {
                get { return this._ShowHiddenResultMessage; }
                set { this.SetProperty(ref this._ShowHiddenResultMessage, value); }
            }

            /// <summary>
            /// データ変更通知のインスタンス
            /// </summary>
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            /// <summary>
            /// Backing field for Surface. Its default is the enum's zero value until a data
            /// selection or a data update assigns it.
            /// </summary>
            private PAData.eSurface surface;

            /// <summary>
            /// 現在選択されている表裏
            /// </summary>
            public PAData.eSurface Surface
            {
                get { return surface; }
                set
                {
                    // The early return keeps Notify from running when the value has not changed.
                    // DataSelect_DataSelected and OnPAUpdated rely on this, because both assign
                    // Surface on every call.
                    if (this.Surface == value) { return; }
                    this.SetProperty(ref this.surface, value);

                    // Sends only the surface flag and value. Other selection values are not
                    // re-sent here.
                    this.Notify(NotifyKind.Surface);
                }
            }

            /// <summary>
            /// 選択可能な板セットのリスト
            /// </summary>
            public ObservableCollection<ResultGroupComboItem> ResultGroups { get; }
                = new ObservableCollection<ResultGroupComboItem>();

            /// <summary>
            /// Backing field for SelectedResultGroup. It may hold null when DataSelect_DataSelected
            /// finds no group with a matching StatRangeID.
            /// </summary>
            private ResultGroupComboItem _SelectedResultGroup;
            /// <summary>
            /// 現在選択されている板セット
            /// </summary>
            public ResultGroupComboItem SelectedResultGroup
            {
                set
                {
                    // Returns early on the same instance, so reselecting the current group sends
                    // no SheetSet notification.
                    if (this.SelectedResultGroup == value) { return; }
                    this.SetProperty(ref this._SelectedResultGroup, value);
                    this.Notify(NotifyKind.SheetSet);
                    // Both group commands compute their enabled state from the index of the
                    // selected group, so the UI must re-query them after every change of
                    // selection.
                    this.GroupIncrementCommand.RaiseCanExecuteChanged();
                    this.GroupDecrementCommand.RaiseCanExecuteChanged();
                }
                get { return this._SelectedResultGroup; }
            }

            /// <summary>
            /// Backing field for ResultNum. It holds the displayed result number, not the ResultID;
            /// Notify converts between the two.
            /// </summary>
            private uint _ResultNum;
            /// <summary>
            /// 現在選択中の１６進表記の結果番号
            /// </summary>
            public uint ResultNum
            {
                // This setter has no equality check, so each assignment sends a ResultNum
                // notification and re-queries both result number commands. DataSelect_DataSelected
                // compares the values first to avoid this.
                set
                {
                    this.SetProperty(ref this._ResultNum, value);
                    this.Notify(NotifyKind.ResultNum);
                    this.ResultNumIncrementCommand.RaiseCanExecuteChanged();
                    this.ResultNumDecrementCommand.RaiseCanExecuteChanged();
                }
                get { return this._ResultNum; }
            }

            /// <summary>
            /// The setter only stores and raises the property. UpdateMinMax fills it with the
            /// largest ResultNum among the shown results, or with 1 when there are none.
            /// </summary>
            private uint _MaxResultNum;
            /// <summary>
            /// 現在選択中の１６進表記の結果番号で選択可能な最大値
            /// </summary>
            public uint MaxResultNum
            {
                set
                {
                    this.SetProperty(ref this._MaxResultNum, value);
                }
                get { return this._MaxResultNum; }
            }

            /// <summary>
            /// UpdateMinMax fills this with the smallest ResultNum among the shown results, or with
            /// 1 when there are none. Nothing here clamps ResultNum to this range.
            /// </summary>
            private uint _MinResultNum;
            /// <summary>
            /// 現在選択中の１６進表記の結果番号で選択可能な最小値
            /// </summary>
            public uint MinResultNum
            {
                set
                {
                    this.SetProperty(ref this._MinResultNum, value);
                }
                get { return this._MinResultNum; }
            }

            #region 選択系（ブロック／ピース／ピース種類／ステップ）

            /// <summary>
            /// ブロック数
            /// </summary>
            private uint _BlockNum;
            /// <summary>
            /// Block number of the first position. A change goes to the subject as an element of
            /// kind Block; DataSelect_DataSelected derives it from the first absolute step number.
            /// </summary>
            public uint BlockNum
            {
                set
                {
                    // The equality guard matters because UpdateMinMax(true) and
                    // DataSelect_DataSelected both assign this value, and each real change
                    // produces one notification.
                    if (this.BlockNum == value) { return; }
                    this.SetProperty(ref this._BlockNum, value);
                    this.Notify(NotifyKind.BlockNum);
                }
                get { return this._BlockNum; }
            }

            /// <summary>
            /// ２つめのブロック数
            /// </summary>
            private uint _BlockNum_2nd;
            /// <summary>
            /// Block number of the second position. It reports through the Element2nd fields of the
            /// notification instead of the Element fields.
            /// </summary>
            public uint BlockNum_2nd
            {
                set
                {
                    if (this.BlockNum_2nd == value) { return; }
                    this.SetProperty(ref this._BlockNum_2nd, value);
                    this.Notify(NotifyKind.BlockNum_2nd);
                }
                get { return this._BlockNum_2nd; }
            }

            /// <summary>
            /// ブロック数の最大値
            /// </summary>
            private uint _MaxBlockNum;
            /// <summary>
            /// Set by UpdateMinMax from the data set's MaxBlockNum, or to 1 without data. The
            /// setter sends no notification.
            /// </summary>
            public uint MaxBlockNum
            {
                set
                {
                    this.SetProperty(ref this._MaxBlockNum, value);
                }
                get { return this._MaxBlockNum; }
            }

            /// <summary>
            /// ブロック数の最小値
            /// </summary>
            private uint _MinBlockNum;
            /// <summary>
            /// UpdateMinMax always sets this to 1, both with and without data.
            /// </summary>
            public uint MinBlockNum
            {
                set
                {
                    this.SetProperty(ref this._MinBlockNum, value);
                }
                get { return this._MinBlockNum; }
            }

            /// <summary>
            /// ピース数
            /// </summary>
            private uint _PieceNum_Abs;
            /// <summary>
            /// Absolute piece number of the first position. A change is sent as an element of kind
            /// Piece.
            /// </summary>
            public uint PieceNum_Abs
            {
                set
                {
                    if (this.PieceNum_Abs == value) { return; }
                    this.SetProperty(ref this._PieceNum_Abs, value);
                    this.Notify(NotifyKind.PieceNum);
                }
                get { return this._PieceNum_Abs; }
            }

            /// <summary>
            /// ２つめのピース数
            /// </summary>
            private uint _PieceNum_Abs_2nd;
            /// <summary>
            /// Absolute piece number of the second position. A change is sent through the
            /// Element2nd fields with kind Piece.
            /// </summary>
            public uint PieceNum_Abs_2nd
            {
                set
                {
                    if (this.PieceNum_Abs_2nd == value) { return; }
                    this.SetProperty(ref this._PieceNum_Abs_2nd, value);
                    this.Notify(NotifyKind.PieceNum_2nd);
                }
                get { return this._PieceNum_Abs_2nd; }
            }

            /// <summary>
            /// ピース数の最大値
            /// </summary>
            private uint _MaxPieceNum_Abs;
            /// <summary>
            /// Upper bound for the piece number, taken from the data set's MaxPieceNum, or 1
            /// without data.
            /// </summary>
            public uint MaxPieceNum_Abs
            {
                set
                {
                    this.SetProperty(ref this._MaxPieceNum_Abs, value);
                }
                get { return this._MaxPieceNum_Abs; }
            }

            /// <summary>
            /// ピース数の最小値
            /// </summary>
            private uint _MinPieceNum_Abs;
            /// <summary>
            /// UpdateMinMax always sets this to 1.
            /// </summary>
            public uint MinPieceNum_Abs
            {
                set
                {
                    this.SetProperty(ref this._MinPieceNum_Abs, value);
                }
                get { return this._MinPieceNum_Abs; }
            }

            /// <summary>
            /// ブロック内ピース数
            /// </summary>
            private uint _PieceNum_Rel;
            /// <summary>
            /// The private setter has no Notify call, so this value is display only. Only
            /// DataSelect_DataSelected writes it, using GetPieceNum_Rel on the piece assigned to
            /// the first step.
            /// </summary>
            public uint PieceNum_Rel
            {
                private set
                {
                    this.SetProperty(ref this._PieceNum_Rel, value);
                }
                get { return this._PieceNum_Rel; }
            }

            /// <summary>
            /// ２つめピース数／ブロック内ピース数
            /// </summary>
            private uint _PieceNum_Rel_2nd;
            /// <summary>
            /// Display-only counterpart of PieceNum_Rel for the second step position. It is written
            /// only in DataSelect_DataSelected.
            /// </summary>
            public uint PieceNum_Rel_2nd
            {
                private set
                {
                    this.SetProperty(ref this._PieceNum_Rel_2nd, value);
                }
                get { return this._PieceNum_Rel_2nd; }
            }

            /// <summary>
            /// ピース種類数
            /// </summary>
            private uint _PieceClassNum;
            /// <summary>
            /// Display-only piece class number, taken from GetAssignedPieceClassNum for the first
            /// absolute step. No notification is sent when it changes.
            /// </summary>
            public uint PieceClassNum
            {
                private set
                {
                    this.SetProperty(ref this._PieceClassNum, value);
                }
                get { return this._PieceClassNum; }
            }

            /// <summary>
            /// ２つめのピース種類数
            /// </summary>
            private uint _PieceClassNum_2nd;
            /// <summary>
            /// Display-only piece class number for the second absolute step, written only by
            /// DataSelect_DataSelected.
            /// </summary>
            public uint PieceClassNum_2nd
            {
                private set
                {
                    this.SetProperty(ref this._PieceClassNum_2nd, value);
                }
                get { return this._PieceClassNum_2nd; }
            }

            /// <summary>
            /// ステップ数
            /// </summary>
            private uint _StepNum_AllAbs;
            /// <summary>
            /// Absolute step number of the first position. The copy and swap commands also write it
            /// through this setter, so they produce the same Step notification as a direct edit.
            /// </summary>
            public uint StepNum_AllAbs
            {
                set
                {
                    if (this.StepNum_AllAbs == value) { return; }
                    this.SetProperty(ref this._StepNum_AllAbs, value);
                    this.Notify(NotifyKind.StepNum);
                }
                get { return this._StepNum_AllAbs; }
            }

            /// <summary>
            /// ２つめのステップ数
            /// </summary>
            private uint _StepNum_AllAbs_2nd;
            /// <summary>
            /// Absolute step number of the second position. A change is sent through the Element2nd
            /// fields with kind Step.
            /// </summary>
            public uint StepNum_AllAbs_2nd
            {
                set
                {
                    if (this.StepNum_AllAbs_2nd == value) { return; }
                    this.SetProperty(ref this._StepNum_AllAbs_2nd, value);
                    this.Notify(NotifyKind.StepNum_2nd);
                }
                get { return this._StepNum_AllAbs_2nd; }
            }

            /// <summary>
            /// ステップ数の最大値
            /// </summary>
            private uint _MaxStepNum_AllAbs;
            /// <summary>
            /// Set by UpdateMinMax from the data set's MaxStepNum_All, or to 1 without data.
            /// </summary>
            public uint MaxStepNum_AllAbs
            {
                set
                {
                    this.SetProperty(ref this._MaxStepNum_AllAbs, value);
                }
                get { return this._MaxStepNum_AllAbs; }
            }

            /// <summary>
            /// ステップ数の最小値
            /// </summary>
            private uint _MinStepNum_AllAbs;
            /// <summary>
            /// UpdateMinMax always sets this to 1.
            /// </summary>
            public uint MinStepNum_AllAbs
            {
                set
                {
                    this.SetProperty(ref this._MinStepNum_AllAbs, value);
                }
                get { return this._MinStepNum_AllAbs; }
            }

            /// <summary>
            /// （ブロック内の）ステップ数
            /// </summary>
            private uint _StepNum_AllRel;
            /// <summary>
            /// Display-only step number within the block, from GetStepNum_AllRel for the first
            /// absolute step.
            /// </summary>
            public uint StepNum_AllRel
            {
                private set
                {
                    this.SetProperty(ref this._StepNum_AllRel, value);
                }
                get { return this._StepNum_AllRel; }
            }

            /// <summary>
            /// ２つめの（ブロック内の）ステップ数
            /// </summary>
            private uint _StepNum_AllRel_2nd;
            /// <summary>
            /// Display-only step number within the block for the second absolute step.
            /// </summary>
            public uint StepNum_AllRel_2nd
            {
                private set
                {
                    this.SetProperty(ref this._StepNum_AllRel_2nd, value);
                }
                get { return this._StepNum_AllRel_2nd; }
            }

            /// <summary>
            /// （ピース種類内の）ステップ数
            /// </summary>
            private uint _StepNum_AllPcRel;
            /// <summary>
            /// Display-only step number within the piece class, from GetStepNum_AllPcRel for the
            /// first absolute step.
            /// </summary>
            public uint StepNum_AllPcRel
            {
                private set
                {
                    this.SetProperty(ref this._StepNum_AllPcRel, value);
                }
                get { return this._StepNum_AllPcRel; }
            }

            /// <summary>
            /// ２つめの（ピース種類内の）ステップ数
            /// </summary>
            private uint _StepNum_AllPcRel_2nd;
            /// <summary>
            /// Display-only step number within the piece class for the second absolute step.
            /// </summary>
            public uint StepNum_AllPcRel_2nd
            {
                private set
                {
                    this.SetProperty(ref this._StepNum_AllPcRel_2nd, value);
                }
                get { return this._StepNum_AllPcRel_2nd; }
            }

            #endregion

            /// <summary>
            /// 現在の判定
            /// </summary>
            public JudgmentTypeComboItem SelectedJudgmentType
            {
                // Setting null is possible, for example when no JudgmentTypes entry matches.
                // Notify then falls back to Judg.
                set
                {
                    if (this.SelectedJudgmentType == value) { return; }
                    this.SetProperty(ref this._SelectedJudgmentType, value);
                    this.Notify(NotifyKind.JudgmentType);
                }
                get { return this._SelectedJudgmentType; }
            }
            /// <summary>
            /// Backing field for SelectedJudgmentType. It starts as null, so the constructor's
            /// first assignment counts as a change and is notified.
            /// </summary>
            private JudgmentTypeComboItem _SelectedJudgmentType;

            /// <summary>
            /// 選択可能な判定
            /// </summary>
            public ObservableCollection<JudgmentTypeComboItem> JudgmentTypes { get; }
                = new ObservableCollection<JudgmentTypeComboItem>();

            /// <summary>
            /// 現在の回転方向
            /// </summary>
            public PAData.eRotation Rotation
            {
                // The early return keeps a reassignment of the same rotation from reaching the
                // subject again.
                set
                {
                    if (this.Rotation == value) { return; }
                    this.SetProperty(ref this._Rotation, value);
                    this.Notify(NotifyKind.Rotation);
                }
                get { return this._Rotation; }
            }
            private PAData.eRotation _Rotation;

            /// <summary>
            /// 現在のフリップ方向
            /// </summary>
            public PAData.eFlipDirection FlipDirection
            {
                // Like Rotation, this setter sends a notification only when the flip direction
                // actually changes.
                set
                {
                    if (this.FlipDirection == value) { return; }
                    this.SetProperty(ref this._FlipDirection, value);
                    this.Notify(NotifyKind.FlipDirection);
                }
                get { return this._FlipDirection; }
            }
            private PAData.eFlipDirection _FlipDirection;

            /// <summary>
            /// 現在の個数の単位
            /// </summary>
            public PAData.eStatUnit StatUnit
            {
                // There is no equality check and no Notify call. The unit comes in from the
                // subject, and StatUnitStr is raised so that its text follows each assignment.
                set
                {
                    this.SetProperty(ref this._StatUnit, value);
                    this.RaisePropertyChanged(nameof(this.StatUnitStr));
                }
                get { return this._StatUnit; }
            }
            /// <summary>
            /// Starts as Block, so before the first selection arrives StatUnitStr shows the Block
            /// text.
            /// </summary>
            private PAData.eStatUnit _StatUnit = PAData.eStatUnit.Block;

            /// <summary>
            /// 現在の個数の単位の文字列
            /// </summary>
            public string StatUnitStr
            {
                // Maps the three known units to resource strings. Any other unit value throws
                // NotImplementedException when a binding reads this property.
                get
                {
                    switch (this.StatUnit)
                    {
                        case PAData.eStatUnit.Sheet:
                            return Properties.Resources.ControlDataSelector_StatUnit_Sheet;
                        case PAData.eStatUnit.Block:
                            return Properties.Resources.ControlDataSelector_StatUnit_Block;
                        case PAData.eStatUnit.PieceClass:
                            return Properties.Resources.ControlDataSelector_StatUnit_PieceClass;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            #region コマンド

            /// <summary>
            /// グループを１つインクリメントするコマンド
            /// </summary>
            public DelegateCommand GroupIncrementCommand
                => this._GroupIncrementCommand ?? (this._GroupIncrementCommand = new DelegateCommand(
                    this.ExecuteGroupIncrement, this.CanExecuteGroupIncrement));
            /// <summary>
            /// The command is created on first access and then cached, so the setters'
            /// RaiseCanExecuteChanged calls reach the same instance that the UI is bound to.
            /// </summary>
            private DelegateCommand _GroupIncrementCommand;

            /// <summary>
            /// グループを１つインクリメントコマンド
            /// </summary>
            private void ExecuteGroupIncrement()
            {
                try
                {
                    // IndexOf returns -1 when no group is selected or the selection is not in the
                    // list, so incrementing then selects index 0, the first group.
                    int index = this.ResultGroups.IndexOf(this.SelectedResultGroup);
                    ++index;

                    // Example: with three groups and index 2 selected, index becomes 3; 3 > 3 is
                    // false, so the selection stays on the last group.
                    if (this.ResultGroups.Count > index)
                    {
                        this.SelectedResultGroup = this.ResultGroups[index];
                    }
                }
                catch { }
            }

            /// <summary>
            /// グループを１つインクリメントできるか？
            /// </summary>
            private bool CanExecuteGroupIncrement()
            {
                try
                {
                    // Returns true while a next item exists. With no selection, index -1 gives
                    // Count > 0, so the command stays enabled whenever the list is not empty.
                    int index = this.ResultGroups.IndexOf(this.SelectedResultGroup);
                    return (this.ResultGroups.Count > index + 1);
                }
                catch { return true; }
            }

            /// <summary>
            /// グループを１つデクリメントするコマンド
            /// </summary>
            public DelegateCommand GroupDecrementCommand
                => this._GroupDecrementCommand ?? (this._GroupDecrementCommand = new DelegateCommand(
                    this.ExecuteGroupDecrement, this.CanExecuteGroupDecrement));
            /// <summary>
            /// Cached in the same way as the increment command, so the same instance receives the
            /// RaiseCanExecuteChanged calls.
            /// </summary>
            private DelegateCommand _GroupDecrementCommand;

            /// <summary>
            /// グループを１つデクリメントコマンド
            /// </summary>
            private void ExecuteGroupDecrement()
            {
                try
                {
                    // With no selection, IndexOf gives -1 and then -2, so the check below fails
                    // and nothing is selected.
                    int index = this.ResultGroups.IndexOf(this.SelectedResultGroup);
                    --index;

                    // Example: index 1 becomes 0, and the first group is selected.
                    if (0 <= index)
                    {
                        this.SelectedResultGroup = this.ResultGroups[index];
                    }
                }
                catch { }
            }

            /// <summary>
            /// グループを１つデクリメントできるか？
            /// </summary>
            private bool CanExecuteGroupDecrement()
            {
                try
                {
                    // Example: index 0 gives -1, so the command is disabled at the first group,
                    // and also when nothing is selected.
                    int index = this.ResultGroups.IndexOf(this.SelectedResultGroup);
                    return (0 <= index - 1);
                }
                catch { return true; }
            }

            /// <summary>
            /// 結果番号を１つインクリメントするコマンド
            /// </summary>
            public DelegateCommand ResultNumIncrementCommand
                => this._ResultNumIncrementCommand ?? (this._ResultNumIncrementCommand = new DelegateCommand(
                    this.ExecuteResultNumIncrement, this.CanExecuteResultNumIncrement));
            /// <summary>
            /// Cached like the other commands. The ResultNum setter re-queries it after each
            /// change.
            /// </summary>
            private DelegateCommand _ResultNumIncrementCommand;

            /// <summary>
            /// 結果番号を１つインクリメントコマンド
            /// </summary>
            private void ExecuteResultNumIncrement()
            {
                try
                {
                    // Takes the selected group's result IDs limited to the shown IDs from
                    // GetResultIDAll, maps each to its ResultNum, sorts them ascending, skips
                    // every number up to the current one and takes the next. Example: numbers {1,
                    // 3, 5} with current 3 skip 1 and 3 and give 5. If no group is selected, the
                    // null-conditional chain yields null as a whole.
                    uint? result = this.SelectedResultGroup?.GetResultID(this.Surface,
                            new HashSet<uint>(MainData.GetResultIDAll(this.Surface)))
                        .Select(e => MainData.GetAllDataSet(Surface).GetResultDetail(e)?.ResultNum).OrderBy(e => e)
                        .SkipWhile(e => e <= this.ResultNum).FirstOrDefault();

                    // A null result means there is no larger number or no group, so ResultNum is
                    // left unchanged.
                    if (result != null)
                    {
                        this.ResultNum = result.Value;
                    }
                }
                catch { }
            }

            /// <summary>
            /// 結果番号を１つインクリメントできるか？
            /// </summary>
            private bool CanExecuteResultNumIncrement()
            {
                try
                {
                    // The shown-ID set is built again on each query so that hidden results are
                    // excluded, matching the execute path.
                    var ids = this.SelectedResultGroup?.GetResultID(this.Surface,
                        new HashSet<uint>(MainData.GetResultIDAll(this.Surface)));

                    // Max over uint? skips null entries and returns null when nothing remains. A
                    // null max fails the lifted comparison below, so the command is disabled.
                    uint? max = ids?.Select(e => MainData.GetAllDataSet(Surface).GetResultDetail(e)?.ResultNum).Max();

                    if (max > this.ResultNum) { return true; }
                    return false;
                }
                catch { return true; }
            }

            /// <summary>
            /// 結果番号を１つデクリメントするコマンド
            /// </summary>
            public DelegateCommand ResultNumDecrementCommand
                => this._ResultNumDecrementCommand ?? (this._ResultNumDecrementCommand = new DelegateCommand(
                    this.ExecuteResultNumDecrement, this.CanExecuteResultNumDecrement));
            /// <summary>
            /// Cached like the other commands. It is re-queried together with the increment command
            /// on every ResultNum change.
            /// </summary>
            private DelegateCommand _ResultNumDecrementCommand;

            /// <summary>
            /// 結果番号を１つデクリメントコマンド
            /// </summary>
            private void ExecuteResultNumDecrement()
            {
                try
                {
                    // Mirror of the increment path: numbers are sorted descending, every number at
                    // or above the current one is skipped, and the first remaining one is taken.
                    // Example: {1, 3, 5} with current 3 give 1.
                    uint? result = this.SelectedResultGroup?.GetResultID(this.Surface,
                            new HashSet<uint>(MainData.GetResultIDAll(this.Surface)))
                        .Select(e => MainData.GetAllDataSet(Surface).GetResultDetail(e)?.ResultNum)
                        .OrderByDescending(e => e).SkipWhile(e => e >= this.ResultNum).FirstOrDefault();

                    // A null result means nothing smaller exists or no group is selected, and
                    // ResultNum stays as it is.
                    if (result != null)
                    {
                        this.ResultNum = result.Value;
                    }
                }
                catch { }
            }

            /// <summary>
            /// 結果番号を１つデクリメントできるか？
            /// </summary>
            private bool CanExecuteResultNumDecrement()
            {
                try
                {
                    var ids = this.SelectedResultGroup?.GetResultID(this.Surface,
                                new HashSet<uint>(MainData.GetResultIDAll(this.Surface)));

                    // Enabled only when some shown result number is below the current one. A null
                    // min, from no group or no numbers, disables the command.
                    uint? min = ids?.Select(e => MainData.GetAllDataSet(Surface).GetResultDetail(e)?.ResultNum).Min();

                    if (min < this.ResultNum) { return true; }
                    return false;
                }
                catch { return true; }
            }

            /// <summary>
            /// ステップ数欄１の内容を欄２へコピーするコマンド
            /// </summary>
            public DelegateCommand CopyStepNum1to2Command
                => this._CopyStepNum1to2Command ?? (this._CopyStepNum1to2Command = new DelegateCommand(
                    this.ExecuteCopyStepNum1to2Command, this.CanExecuteCopyStepNum1to2Command));
            /// <summary>
            /// Cached command. Its enabled state is constant, so it is never re-queried.
            /// </summary>
            private DelegateCommand _CopyStepNum1to2Command;

            /// <summary>
            /// ステップ数欄１の内容を欄２へコピーコマンド
            /// </summary>
            private void ExecuteCopyStepNum1to2Command()
            {
                // The assignment goes through the StepNum_AllAbs_2nd setter, which notifies the
                // subject only if the value actually differs.
                this.StepNum_AllAbs_2nd = this.StepNum_AllAbs;
            }

            /// <summary>
            /// ステップ数欄１の内容を欄２へコピーできるか？
            /// </summary>
            private bool CanExecuteCopyStepNum1to2Command()
            {
                return true;
            }

            /// <summary>
            /// ステップ数欄２の内容を欄１へコピーするコマンド
            /// </summary>
            public DelegateCommand CopyStepNum2to1Command
                => this._CopyStepNum2to1Command ?? (this._CopyStepNum2to1Command = new DelegateCommand(
                    this.ExecuteCopyStepNum2to1Command, this.CanExecuteCopyStepNum2to1Command));
            /// <summary>
            /// Cached command, always enabled.
            /// </summary>
            private DelegateCommand _CopyStepNum2to1Command;

            /// <summary>
            /// ステップ数欄２の内容を欄１へコピーコマンド
            /// </summary>
            private void ExecuteCopyStepNum2to1Command()
            {
                // Goes through the StepNum_AllAbs setter, so a real change sends a Step
                // notification for the first position.
                this.StepNum_AllAbs = this.StepNum_AllAbs_2nd;
            }

            /// <summary>
            /// ステップ数欄２の内容を欄１へコピーできるか？
            /// </summary>
            private bool CanExecuteCopyStepNum2to1Command()
            {
                return true;
            }

            /// <summary>
            /// ステップ数欄１と欄２を入れ替えるコマンド
            /// </summary>
            public DelegateCommand SwapStepNumCommand
                => this._SwapStepNumCommand ?? (this._SwapStepNumCommand = new DelegateCommand(
                    this.ExecuteSwapStepNumCommand, this.CanExecuteSwapStepNumCommand));
            /// <summary>
            /// Cached command, always enabled.
            /// </summary>
            private DelegateCommand _SwapStepNumCommand;

            /// <summary>
            /// ステップ数欄１と欄２を入れ替えるコマンド
            /// </summary>
            private void ExecuteSwapStepNumCommand()
            {
                // Both values are read before either is written. Each assignment then notifies
                // separately, so the subject sees the first slot changed while the second still
                // holds its old value. Equal values send no notification.
                uint temp = this.StepNum_AllAbs;
                uint temp2 = this.StepNum_AllAbs_2nd;
                this.StepNum_AllAbs = temp2;
                this.StepNum_AllAbs_2nd = temp;
            }

            /// <summary>
            /// ステップ数欄１と欄２を入れ替えられるか？
            /// </summary>
            private bool CanExecuteSwapStepNumCommand()
            {
                return true;
            }
            #endregion

            /// <summary>
            /// The base class constructor has already run here, and DataSelect was created by its
            /// field initializer, so Notify calls made during construction have a subject to reach.
            /// </summary>
            public ControlDataSelectorVM()
            {
                // With UpdateValue true and data present, this resets the result number and both
                // block, piece and step positions to 1, and each setter notifies the subject.
                // Without data, only the bounds are set to 1.
                this.UpdateMinMax(true);
                // Subscribing after the initial reset means DataSelected events raised while those
                // first values are written do not reach this instance's handler.
                this.DataSelect.DataSelected += this.DataSelect_DataSelected;
                // Fixes the list at exactly Judg and OJudg, in that order.
                this.JudgmentTypes.Clear();
                this.JudgmentTypes.Add(new JudgmentTypeComboItem(PAData.eJudgmentType.Judg));
                this.JudgmentTypes.Add(new JudgmentTypeComboItem(PAData.eJudgmentType.OJudg));
                // Because the backing field starts as null, this assignment always counts as a
                // change and sends the JudgmentType notification with Judg.
                this.SelectedJudgmentType = this.JudgmentTypes[0];
            }

            /// <summary>
            /// One value for each setter that forwards to the subject. Display-only values such as
            /// PieceNum_Rel have no entry.
            /// </summary>
            private enum NotifyKind
            {
                Surface,
                SheetSet,
                ResultNum,
                BlockNum,
                BlockNum_2nd,
                PieceNum,
                PieceNum_2nd,
                StepNum,
                StepNum_2nd,
                JudgmentType,
                Rotation,
                FlipDirection
            }

            /// <summary>
            /// Each case fills only the fields that belong to its kind and sets one change flag, or
            /// the three judgment flags for JudgmentType, and passes MainData along.
            /// </summary>
            private void Notify(NotifyKind Kind)
            {
                // DataSelect is a get-only property set by its initializer. This guard only covers
                // the case where it has no value.
                if (this.DataSelect == null) { return; }

                switch (Kind)
                {
                    case NotifyKind.Surface:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsSurfaceChanged = true,
                            Surface = this.Surface,
                        }, MainData);
                        break;

                    case NotifyKind.ResultNum:
                        // Converts the displayed result number back to a ResultID through the data
                        // set of the current surface.
                        var ResultID =
                            MainData.GetAllDataSet(this.Surface).GetResultID(this.ResultNum);
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsResultIDChanged = true,
                            ResultID = ResultID,
                        }, MainData);
                        break;

                    case NotifyKind.SheetSet:
                        // With no selected group, nothing is sent, so clearing the selection does
                        // not change the range ID held by the subject.
                        if (this.SelectedResultGroup != null)
                        {
                            this.DataSelect.Notify(new DataSelectParameter.Notify
                            {
                                IsStatRangeIDChanged = true,
                                StatRangeID = this.SelectedResultGroup.StatRangeID,
                            }, MainData);
                        }
                        break;

                    case NotifyKind.BlockNum:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElementNumChanged = true,
                            ElementKind = DataSelectParameter.eElementKind.Block,
                            ElementNum = this.BlockNum,
                        }, MainData);
                        break;

                    case NotifyKind.BlockNum_2nd:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElement2ndNumChanged = true,
                            Element2ndKind = DataSelectParameter.eElementKind.Block,
                            Element2ndNum = this.BlockNum_2nd,
                        }, MainData);
                        break;

                    case NotifyKind.PieceNum:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElementNumChanged = true,
                            ElementKind = DataSelectParameter.eElementKind.Piece,
                            ElementNum = this.PieceNum_Abs,
                        }, MainData);
                        break;

                    case NotifyKind.PieceNum_2nd:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElement2ndNumChanged = true,
                            Element2ndKind = DataSelectParameter.eElementKind.Piece,
                            Element2ndNum = this.PieceNum_Abs_2nd,
                        }, MainData);
                        break;

                    case NotifyKind.StepNum:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElementNumChanged = true,
                            ElementKind = DataSelectParameter.eElementKind.Step,
                            ElementNum = this.StepNum_AllAbs,
                        }, MainData);
                        break;

                    case NotifyKind.StepNum_2nd:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsElement2ndNumChanged = true,
                            Element2ndKind = DataSelectParameter.eElementKind.Step,
                            Element2ndNum = this.StepNum_AllAbs_2nd,
                        }, MainData);
                        break;

                    case NotifyKind.JudgmentType:
                        // A null selection falls back to Judg, and the same type is applied to the
                        // sheet, piece and step levels together.
                        PAData.eJudgmentType judgmentType = (this.SelectedJudgmentType != null) ?
                            this.SelectedJudgmentType.JudgmentType : PAData.eJudgmentType.Judg;
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsSheetJudgmentTypeChanged = true,
                            SheetJudgmentType = judgmentType,
                            IsPieceJudgmentTypeChanged = true,
                            PieceJudgmentType = judgmentType,
                            IsStepJudgmentTypeChanged = true,
                            StepJudgmentType = judgmentType,
                        }, MainData);
                        break;

                    case NotifyKind.Rotation:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsRotationChanged = true,
                            Rotation = this.Rotation,
                        }, MainData);
                        break;

                    case NotifyKind.FlipDirection:
                        this.DataSelect.Notify(new DataSelectParameter.Notify
                        {
                            IsFlipDirectionChanged = true,
                            FlipDirection = this.FlipDirection,
                        }, MainData);
                        break;
                }
            }

            /// <summary>
            /// Applies one selection coming from the subject to every mirrored property. Surface
            /// and StatUnit are set first, because UpdateMinMax and the GetAllDataSet calls below
            /// read this.Surface.
            /// </summary>
            private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
            {
                // Without MainData no data set can be resolved, so the selection is ignored and
                // all properties keep their previous values.
                if (MainData == null) { return; }

                // 表裏
                this.Surface = Parameter.Surface;

                // 単位
                this.StatUnit = Parameter.StatUnit;
                // Uses UpdateValue false, so the bounds follow the new surface while the current
                // values stay. The values are rewritten further down from the parameter.
                this.UpdateMinMax();

                // グループ
                switch (Parameter.StatRange)
                {
                    // For the All range the list holds a single group, the whole data set of the
                    // current surface, and that group is selected.
                    case PAData.eStatRange.All:
                        this.ShowSheetSet = true;
                        this.ResultGroups.Clear();
                        this.ResultGroups.Add(new ResultGroupComboItem(MainData.GetAllDataSet(this.Surface)));
                        this.SelectedResultGroup = this.ResultGroups.FirstOrDefault();
                        break;

                    case PAData.eStatRange.Period:
                        this.ShowSheetSet = true;
                        this.ResultGroups.Clear();
                        // Rebuilds the list from every period range ID of the current surface. A
                        // Lot range below follows the same pattern with lot groups.
                        this.ResultGroups.AddRange(MainData.GetStatRangeIDAll(
                                this.Surface, PAData.eStatRange.Period).Select(e =>
                            new ResultGroupComboItem(MainData.GetSheetSet_Period(e))));
                        var StatRangeID_Period = Parameter.StatRangeID;
                        // Selects the group whose StatRangeID equals the parameter's. If none
                        // matches, the selection becomes null, the SheetSet notification is
                        // skipped and both group commands are re-queried.
                        this.SelectedResultGroup = this.ResultGroups.FirstOrDefault(e => e.StatRangeID == StatRangeID_Period);
                        break;

                    case PAData.eStatRange.Lot:
                        this.ShowSheetSet = true;
                        this.ResultGroups.Clear();
                        this.ResultGroups.AddRange(MainData.GetStatRangeIDAll(
                                this.Surface, PAData.eStatRange.Lot).Select(e =>
                            new ResultGroupComboItem(MainData.GetSheetSet_Lot(e))));
                        var StatRangeID_Lot = Parameter.StatRangeID;
                        this.SelectedResultGroup = this.ResultGroups.FirstOrDefault(e => e.StatRangeID == StatRangeID_Lot);
                        break;

                    default:
                        // For any other range the selector is hidden, but ResultGroups and
                        // SelectedResultGroup are left as they were.
                        this.ShowSheetSet = false;
                        break;
                }

                // All current values are derived from this one data set, the full set for the
                // surface that was just applied.
                var resultDataSet = MainData.GetAllDataSet(this.Surface);

                // 現在値の集計
                var CurrentResultNum = resultDataSet.GetResultOrder(Parameter.ResultID);
                // Block, piece, piece class and both relative step numbers are all derived from
                // the absolute step number. Each position therefore needs only StepNum_AllAbs from
                // the parameter.
                var CurrentBlockNum = resultDataSet.GetAssignedBlockNum(Parameter.StepNum_AllAbs);
                var CurrentPieceNum_Abs = resultDataSet.GetAssignedPieceNum(Parameter.StepNum_AllAbs);
                var CurrentPieceNum_Rel = resultDataSet.GetPieceNum_Rel(
                    resultDataSet.GetAssignedPieceNum(Parameter.StepNum_AllAbs));
                var CurrentPieceClassNum = resultDataSet.GetAssignedPieceClassNum(Parameter.StepNum_AllAbs);
                var CurrentStepNum_AllAbs = Parameter.StepNum_AllAbs;
                var CurrentStepNum_AllRel = resultDataSet.GetStepNum_AllRel(Parameter.StepNum_AllAbs);
                var CurrentStepNum_AllPcRel = resultDataSet.GetStepNum_AllPcRel(Parameter.StepNum_AllAbs);
                // The second position repeats the same derivation from StepNum_AllAbs_2nd.
                var CurrentBlockNum_2nd = resultDataSet.GetAssignedBlockNum(Parameter.StepNum_AllAbs_2nd);
                var CurrentPieceNum_Abs_2nd = resultDataSet.GetAssignedPieceNum(Parameter.StepNum_AllAbs_2nd);
                var CurrentPieceNum_Rel_2nd = resultDataSet.GetPieceNum_Rel(
                    resultDataSet.GetAssignedPieceNum(Parameter.StepNum_AllAbs_2nd));
                var CurrentPieceClassNum_2nd = resultDataSet.GetAssignedPieceClassNum(Parameter.StepNum_AllAbs_2nd);
                var CurrentStepNum_AllAbs_2nd = Parameter.StepNum_AllAbs_2nd;
                var CurrentStepNum_AllRel_2nd = resultDataSet.GetStepNum_AllRel(Parameter.StepNum_AllAbs_2nd);
                var CurrentStepNum_AllPcRel_2nd = resultDataSet.GetStepNum_AllPcRel(Parameter.StepNum_AllAbs_2nd);

                // 反映（プロパティごとに毎回Slelect発生するとコマンドが軒並み
                // 再評価されてしまうので、無駄な更新を避ける）
                if (this.ResultNum != CurrentResultNum)
                {
                    // The ResultNum setter has no guard of its own, so the comparison above is
                    // what prevents a notification and a re-query of both result number commands
                    // when nothing changed.
                    this.ResultNum = CurrentResultNum;
                }

                if (this.BlockNum != CurrentBlockNum)
                {
                    this.BlockNum = CurrentBlockNum;
                }
                if (this.PieceNum_Abs != CurrentPieceNum_Abs)
                {
                    this.PieceNum_Abs = CurrentPieceNum_Abs;
                }
                if (this.PieceNum_Rel != CurrentPieceNum_Rel)
                {
                    this.PieceNum_Rel = CurrentPieceNum_Rel;
                }
                if (this.PieceClassNum != CurrentPieceClassNum)
                {
                    this.PieceClassNum = CurrentPieceClassNum;
                }
                if (this.StepNum_AllAbs != CurrentStepNum_AllAbs)
                {
                    this.StepNum_AllAbs = CurrentStepNum_AllAbs;
                }
                if (this.StepNum_AllRel != CurrentStepNum_AllRel)
                {
                    this.StepNum_AllRel = CurrentStepNum_AllRel;
                }
                if (this.StepNum_AllPcRel != CurrentStepNum_AllPcRel)
                {
                    this.StepNum_AllPcRel = CurrentStepNum_AllPcRel;
                }

                if (this.BlockNum_2nd != CurrentBlockNum_2nd)
                {
                    this.BlockNum_2nd = CurrentBlockNum_2nd;
                }
                if (this.PieceNum_Abs_2nd != CurrentPieceNum_Abs_2nd)
                {
                    this.PieceNum_Abs_2nd = CurrentPieceNum_Abs_2nd;
                }
                if (this.PieceNum_Rel_2nd != CurrentPieceNum_Rel_2nd)
                {
                    this.PieceNum_Rel_2nd = CurrentPieceNum_Rel_2nd;
                }
                if (this.PieceClassNum_2nd != CurrentPieceClassNum_2nd)
                {
                    this.PieceClassNum_2nd = CurrentPieceClassNum_2nd;
                }
                if (this.StepNum_AllAbs_2nd != CurrentStepNum_AllAbs_2nd)
                {
                    this.StepNum_AllAbs_2nd = CurrentStepNum_AllAbs_2nd;
                }
                if (this.StepNum_AllRel_2nd != CurrentStepNum_AllRel_2nd)
                {
                    this.StepNum_AllRel_2nd = CurrentStepNum_AllRel_2nd;
                }
                if (this.StepNum_AllPcRel_2nd != CurrentStepNum_AllPcRel_2nd)
                {
                    this.StepNum_AllPcRel_2nd = CurrentStepNum_AllPcRel_2nd;
                }

                // The type is only replaced when a current item exists and differs from the
                // parameter. With a null current item, the parameter's step judgment type is not
                // applied.
                if (this.SelectedJudgmentType != null &&
                    this.SelectedJudgmentType.JudgmentType != Parameter.StepJudgmentType)
                {
                    // If no list item matches, this assigns null, and Notify then falls back to
                    // Judg.
                    this.SelectedJudgmentType = this.JudgmentTypes.FirstOrDefault(
                        e => e.JudgmentType == Parameter.StepJudgmentType);
                }

                // メニュー項目の表示／非表示
                this.ShowSurface = MainData.HasBack;
                // Example: with unit Block and PieceNumInBlock 1, the flag is false. With 4 pieces
                // per block it is true.
                this.ShowRelPieceValue = (this.StatUnit == PAData.eStatUnit.Block) &&
                    (1 < resultDataSet.PieceNumInBlock);
                // The relative step value is offered for every Block selection, without the count
                // condition used for pieces.
                this.ShowRelStepValue = (this.StatUnit == PAData.eStatUnit.Block);
                this.ShowPieceClassValue = (this.StatUnit == PAData.eStatUnit.PieceClass)
                    && (1 < resultDataSet.MaxPieceClassNum);
                this.ShowPcRelStepValue = (this.StatUnit == PAData.eStatUnit.PieceClass);

                // Passes the property Surface, which already holds the surface applied at the
                // start of this method.
                this.UpdateHiddenResultMessage(Surface);
            }

            /// <summary>
            /// Handles data-level updates. It recomputes bounds, resets the surface and pushes
            /// notifications that make the subject publish a fresh selection.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                // Without MainData none of the lookups below can run, so the update is ignored.
                if (MainData == null) { return; }

                // A change of test or result data can change the bounds. UpdateValue stays false,
                // so the current values are kept.
                if (Param.IsTestDataUpdated || Param.IsResultDataUpdated)
                {
                    this.UpdateMinMax();
                    // Forces the front surface. The Surface setter notifies only if the surface
                    // was something else.
                    this.Surface = PAData.eSurface.Front;
                }

                if (Param.IsDataConfigUpdated || Param.IsTestDataUpdated || Param.IsResultDataUpdated)
                {
                    // Config changes and data changes mark the range and the unit as changed. The
                    // remaining fields stay unflagged.
                    var notify = new DataSelectParameter.Notify
                    {
                        IsStatRangeChanged = true,
                        IsStatUnitChanged = true,
                    };

                    // Only a test data update also resets the surface to Front and both step
                    // positions to 1, placing the selection at the first step again.
                    if (Param.IsTestDataUpdated)
                    {
                        notify.IsSurfaceChanged = true;
                        notify.Surface = PAData.eSurface.Front;
                        notify.IsElementNumChanged = true;
                        notify.ElementKind = DataSelectParameter.eElementKind.Step;
                        notify.ElementNum = 1;
                        notify.IsElement2ndNumChanged = true;
                        notify.Element2ndKind = DataSelectParameter.eElementKind.Step;
                        notify.Element2ndNum = 1;
                    }

                    // One combined notification is sent, so the subject sees every flagged change
                    // at once instead of one per field.
                    this.DataSelect.Notify(notify, MainData);
                }

                if(Param.IsLicenseUpdated)
                {
                    // ライセンス情報の更新を反映するために、一通りNotify相当の流れを発生させる
                    this.DataSelect.Notify(new DataSelectParameter.Notify(), MainData);
                }

                // A result data change can alter which result IDs are shown, and so can a license
                // change, so the hidden-result notice is recomputed for both.
                if (Param.IsResultDataUpdated || Param.IsLicenseUpdated)
                {
                    this.UpdateHiddenResultMessage(this.Surface);
                }
            }

            /// <summary>
            /// 選択肢の最大／最小を更新する
            /// </summary>
            private void UpdateMinMax(bool UpdateValue = false)
            {
                // Null when MainData is missing or when it has no data set for the current
                // surface. Either case takes the fallback below.
                var currentDataSet = (MainData != null) ? MainData.GetAllDataSet(this.Surface) : null;

                // データ未出来の場合
                if (currentDataSet == null)
                {
                    // Without data every bound becomes 1 and the surface choice is hidden. The
                    // current values are not touched, even when UpdateValue is true.
                    this.ShowSurface = false;
                    this.MaxResultNum = 1;
                    this.MinResultNum = 1;
                    this.MaxBlockNum = 1;
                    this.MinBlockNum = 1;
                    this.MaxPieceNum_Abs = 1;
                    this.MinPieceNum_Abs = 1;
                    this.MaxStepNum_AllAbs = 1;
                    this.MinStepNum_AllAbs = 1;
                    // Returns before any value is reset. Example: the constructor without MainData
                    // changes no selection value, so it sends no element notification.
                    return;
                }

                // ResultNum
                var resultID = MainData.GetResultIDAll(this.Surface);

                // The details are limited to shown result IDs, so the bounds cover only the
                // results that can be selected.
                var detailList = currentDataSet.GetResultDetail(resultID).ToList();

                // Example: shown result numbers {2, 5, 9} give a max of 9. An empty list gives 1.
                this.MaxResultNum = detailList.Any() ?
                    detailList.Max(e => e.ResultNum) : 1;
                // The ResultNum setter always notifies, so a reset here always sends a ResultNum
                // notification, even if the value was already 1.
                if (UpdateValue) { this.ResultNum = 1; }

                // Example: for {2, 5, 9} the min is 2, while the reset above still writes 1 when
                // UpdateValue is true.
                this.MinResultNum = detailList.Any() ?
                    detailList.Min(e => e.ResultNum) : 1;

                // BlockNum
                this.MaxBlockNum = currentDataSet.MaxBlockNum;
                // The reset writes both positions. Their setters notify only the ones that were
                // not already 1.
                if (UpdateValue)
                {
                    this.BlockNum = 1;
                    this.BlockNum_2nd = 1;
                }
                // The lower bound for blocks is fixed at 1 and does not come from the data set.
                this.MinBlockNum = 1;

                // PieceNum
                this.MaxPieceNum_Abs = currentDataSet.MaxPieceNum;
                // Resets both piece positions, with the same per-slot notification rule as the
                // blocks above.
                if (UpdateValue)
                {
                    this.PieceNum_Abs = 1;
                    this.PieceNum_Abs_2nd = 1;
                }
                this.MinPieceNum_Abs = 1;

                // StepNum
                this.MaxStepNum_AllAbs = currentDataSet.MaxStepNum_All;
                // Resets both step positions to the first step. Pieces and steps use a fixed lower
                // bound of 1, just like blocks.
                if (UpdateValue)
                {
                    this.StepNum_AllAbs = 1;
                    this.StepNum_AllAbs_2nd = 1;
                }
                this.MinStepNum_AllAbs = 1;
            }

            /// <summary>
            /// 「非公開のお知らせ」表記の表示有無を更新
            /// </summary>
            private void UpdateHiddenResultMessage(PAData.eSurface Surface)
            {
                // This method does not check MainData for null. Both callers in this class reach
                // it only after their own MainData null check.
                var resultDataSet = MainData.GetAllDataSet(Surface);
                // The shown IDs go into a set so that each Contains check below is a hash lookup.
                HashSet<uint> ShownID = new HashSet<uint>(MainData.GetResultIDAll(Surface));
                // True when any ID, hidden ones included, is missing from the shown set. Example:
                // all IDs {1, 2, 3} with shown {1, 3} give true because of 2.
                this.ShowHiddenResultMessage = resultDataSet.GetResultIDAll_ContainHidden()
                    .Any(e => false == ShownID.Contains(e));
            }

            /// <summary>
            /// 板セットの選択肢
            /// </summary>
            public class ResultGroupComboItem
            {
                /// <summary>
                /// 板セットそのもの
                /// </summary>
                private PAData.IResultGroup ResultGroup;

                /// <summary>
                /// 板セットの種類
                /// </summary>
                public PAData.eStatRange StatRange => this.ResultGroup?.StatRange ?? PAData.eStatRange.All;

                /// <summary>
                /// 板セットの一意ID
                /// </summary>
                public uint StatRangeID => this.ResultGroup?.StatRangeID ?? 0u;

                /// <summary>
                /// コンボボックス選択時／ヘッダー左上の表示
                /// </summary>
                public string OutlineMult => this.ToString();

                /// <summary>
                /// コンストラクタ
                /// </summary>
                public ResultGroupComboItem(PAData.IResultGroup ResultGroup)
                {
                    // The group is stored as given. StatRange and StatRangeID fall back to All and
                    // 0 when it is null.
                    this.ResultGroup = ResultGroup;
                }

                public override string ToString()
                {
                    // OutlineMult returns this same text, so the combo box and the header show the
                    // same multiline label.
                    return Common.UILibrary.GetString(this.ResultGroup, Common.UILibrary.ResultIDContainerNameType.Multiline);
                }

                public IEnumerable<uint> GetResultID(PAData.eSurface Surface, HashSet<uint> AllowedResultId)
                {
                    // Forwards to the wrapped group, with AllowedResultId limiting the returned
                    // IDs. The result number commands pass the shown IDs from GetResultIDAll here.
                    return this.ResultGroup.GetResultID(Surface, AllowedResultId);
                }
            }

            /// <summary>
            /// 選択可能な判定
            /// </summary>
            public class JudgmentTypeComboItem
            {
                /// <summary>
                /// 判定＼概観判定
                /// </summary>
                public PAData.eJudgmentType JudgmentType { get; set; }

                /// <summary>
                /// 実際に表示する文字列
                /// </summary>
                public string DispString
                {
                    // Only Judg and OJudg map to resource text. Any other type throws
                    // NotImplementedException when read, which matches the constructor adding only
                    // those two.
                    get
                    {
                        switch (this.JudgmentType)
                        {
                            case PAData.eJudgmentType.Judg:
                                return Properties.Resources.DataDefine_Judg;
                            case PAData.eJudgmentType.OJudg:
                                return Properties.Resources.DataDefine_OJudg;
                            default:
                                throw new NotImplementedException();
                        }
                    }
                }

                /// <summary>
                /// コンストラクタ
                /// </summary>
                public JudgmentTypeComboItem(PAData.eJudgmentType JudgmentType)
                {
                    // JudgmentType has a public setter, so DispString follows any later change to
                    // it.
                    this.JudgmentType = JudgmentType;
                }

                public override string ToString()
                {
                    // Returns DispString, so the combo box can show the localized text even
                    // without a display member path.
                    return this.DispString;
                }
            }
        }
    }

}
