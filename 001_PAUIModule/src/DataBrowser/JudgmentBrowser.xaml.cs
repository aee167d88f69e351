/*
 * Shows one bitmap sheet per inspection result of the selected surface and range, colouring each
 * sheet by its sheet judgment and each piece by its piece judgment. Selection changes arrive
 * through the view model's DataSelect subject, and DataSelect_DataSelected decides whether to
 * rebuild the sheets (UpdateData), reapply rotation and flip (UpdateRotation) and select or scroll
 * to the current result (UpdateView). Building and painting are separate steps: UpdateData only
 * fills the browser with framed sheets, and Draw queues them so DrawTimer_Tick paints one sheet
 * per dispatcher tick. Row selection in the browser flows back out as a ResultID notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using PAData;
using PAData.Common;

using PAUIModule;
using PAUIModule.DataBrowser.MatrixBrowserItem;
using System.Windows.Threading;

using Prism.Commands;

using PAUIModule.Common;

using System.Windows.Media.Effects;
using System.Windows.Interop;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// JudgmentBrowser.xaml の相互作用ロジック
    /// </summary>
    public partial class JudgmentBrowser : UserControl
    {
        //-------------------------------メンバ-------------------------------
        public JudgmentBrowserVM ViewModel { get { return DataContext as JudgmentBrowserVM; } }
        /// <summary>
        /// Paces the painting of queued sheets; it is restarted after each sheet so the UI thread
        /// regains control between sheets.
        /// </summary>
        DispatcherTimer DrawTimer = new DispatcherTimer();
        /// <summary>
        /// Sheets still waiting to be painted, in browse order; filled by Draw and drained one per
        /// tick.
        /// </summary>
        Queue<MatrixSheetBitmap<PieceResult>> DrawQueue = new Queue<MatrixSheetBitmap<PieceResult>>();

        public JudgmentBrowser()
        {
            InitializeComponent();

            //ViewModelのセットと、イベントの接続
            DataContext = new JudgmentBrowserVM();
            // The toolbar binds to the inner browser's view model, not to this control's, so its
            // bindings act on the browser.
            toolBar.DataContext = browser.ViewModel;
            ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;
            ViewModel.ClipEventExecuted += ViewModel_ClipEventExecuted;
            ViewModel.UpdateData += UpdateData;
            ViewModel.UpdateView += UpdateView;
            
            // Item digital zoom is limited to the range 6 to 32.
            browser.ViewModel.ItemDigitalZoomMin = 6;
            browser.ViewModel.ItemDigitalZoomMax = 32;
            browser.ResultIDChanged += Browser_ResultIDChanged;

            // Stays true until UpdateData adds at least one sheet.
            ViewModel.NoData = true;

            DrawTimer.Tick += DrawTimer_Tick;
            // One tick (100 ns) is far below dispatcher resolution, so each sheet is painted as
            // soon as the dispatcher is free.
            DrawTimer.Interval = TimeSpan.FromTicks(1);
            // Zoom changes only repaint through Draw(false); the sheet data is not rebuilt.
            browser.ViewModel.ItemDigitalZoomChanged += ViewModel_ItemDigitalZoomChanged;
        }
       
        ~JudgmentBrowser()
        {
            // Stops the timer and detaches its handler when the control is finalized.
            DrawTimer.Stop();
            DrawTimer.Tick -= DrawTimer_Tick;
        }

        //BrowserはRowを選択すると、表示されているResultIDを変更の通知が来るようになっています。
        void Browser_ResultIDChanged(uint ResultID)
        {
            // Sends only the changed ResultID; DataSelect then delivers the full selection.
            ViewModel.DataSelect.Notify(new DataSelectParameter.Notify() { IsResultIDChanged = true, ResultID = ResultID }, ViewModelBase.MainData);
        }

        /// <summary>
        /// Compares the incoming selection with the stored one before replacing it: a change of
        /// surface, stat range, range ID, unit or judgment type rebuilds the sheets, while a
        /// rotation or flip change only reapplies orientation. A first selection (Now null) always
        /// rebuilds.
        /// </summary>
        void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
        {
            bool RotationChanged = false;

            //新規接続の場合
            if (ViewModel.Now == null)
            {
                UpdateData(Parameter);
                // UpdateData's own UpdateRotation still reads the previous Now, so orientation
                // must be reapplied once Now has been replaced.
                RotationChanged = true;
            }
            else
            {
                if (ViewModel.Now.Surface != Parameter.Surface ||
                    ViewModel.Now.StatRange != Parameter.StatRange || ViewModel.Now.StatRangeID != Parameter.StatRangeID ||
                    ViewModel.Now.StatUnit != Parameter.StatUnit ||
                    ViewModel.Now.PieceJudgmentType != Parameter.PieceJudgmentType)
                {
                    UpdateData(Parameter);
                    RotationChanged = true;
                }
                // Checked even after a rebuild; both paths only set the flag, so UpdateRotation
                // runs once below.
                if (ViewModel.Now.Rotation != Parameter.Rotation || ViewModel.Now.FlipDirection != Parameter.FlipDirection)
                {
                    RotationChanged = true;
                }
            }
            
            //選択されているResult以外は、通知があれば必ずスクロールする
            bool Scroll = (ViewModel.Now != null && ViewModel.Now.ResultID != Parameter.ResultID);

            // Must be stored before UpdateRotation and UpdateView, which both read ViewModel.Now.
            ViewModel.Now = Parameter.Clone();

            if (RotationChanged)
            {
                UpdateRotation();
            }
            
            UpdateView(Scroll);
        }
        
        /// <summary>
        /// 選択されたSurfaceのSheetDataを表示します。
        /// </summary>
        void UpdateData(DataSelectParameter.Select Now)
        {
            // Cleared first, so every early return below leaves an empty browser with NoData set.
            browser.Clear();
            ViewModel.NoData = true;

            MainData m = ViewModelBase.MainData;

            if(m == null || Now == null)
            {
                return;
            }

            eJudgmentType Type = Now.PieceJudgmentType;
            AllDataSet DataSet = m.GetAllDataSet(Now.Surface);
            if(DataSet == null)
            {
                return;
            }

            List<PieceData> PieceDataList = DataSet.GetPieceDataAll().ToList();
            
            if (PieceDataList == null || PieceDataList.Any() == false)
            {
                return;
            }

            // One sheet per result ID in the selected range, sorted by test end time so the
            // browser lists them chronologically.
            List<ResultDetail> ResultList = m.GetResultID(Now.Surface, Now.StatRange, Now.StatRangeID).Select(e => DataSet.GetResultDetail(e)).OrderBy(e => e.TestEnd).ToList();
            JudgmentColorTable.BrushDict ColorDict = ViewModelBase.AppConfig.JudgmentColorTable.GetSolidColorBrushDict();
            // Largest absolute piece coordinates; if either is negative, every piece would be
            // skipped below, so no sheet is built.
            int MaxX = PieceDataList.Max(e => DataSet.GetPieceLocation_Abs(e).X);
            int MaxY = PieceDataList.Max(e => DataSet.GetPieceLocation_Abs(e).Y);

            if(MaxX >= 0 && MaxY >= 0)
            {
                foreach (ResultDetail r in ResultList)
                {
                    SheetResult SRes = DataSet.GetSheetResult(r.ResultID);
                    // Results keyed by absolute piece number; a duplicate number makes
                    // ToDictionary throw.
                    Dictionary<uint, PieceResult> ResultDict = DataSet.GetPieceResult(r.ResultID, PieceDataList.Select(e => e.PieceNum_Abs)).ToDictionary(e => e.PieceNum_Abs, e => e);
                    //MatrixSheetBitmap<T>に利用したい場合
                    MatrixSheetBitmap<PieceResult> v = new MatrixSheetBitmap<PieceResult>();
                    
                    MatrixFrameInfo Frame = new MatrixFrameInfo();

                    //セクション
                    v.ResultID = r.ResultID;
                    Frame.SheetBorderThickness = new Thickness(1);
                    Frame.SheetBorderBrush = Brushes.Gray;
                    // The sheet background carries the sheet-level judgment colour; pieces are
                    // coloured later, when painted.
                    Frame.SheetBackground = GetBrush(ColorDict, SRes, Type, m);
                    Frame.SheetPadding = new Thickness(5);
                    
                    //内側
                    Frame.PieceBorderThickness = new Thickness(1);
                    Frame.PieceBorderBrush = Brushes.Gray;
                    Frame.IsAutoPieceBorderColor = true;
                    Frame.PieceSpace = 1;
                    
                    Frame.FreezeAll();
                    v.SetFrame(Frame);

                    List<Tuple<int, int, PieceResult[,]>> NewArray = new List<Tuple<int, int, PieceResult[,]>>();
                    foreach(PieceData p in PieceDataList)
                    {
                        // Pieces without a result keep a null entry, which GetColor paints light
                        // gray.
                        PieceResult PResult = ResultDict.ContainsKey(p.PieceNum_Abs) ? ResultDict[p.PieceNum_Abs] : null;
                        IntPoint Pos = DataSet.GetPieceLocation_Abs(p);
                        // Pieces with a negative absolute position are left off the sheet.
                        if (Pos.X >= 0 && Pos.Y >= 0)
                        {
                            // Each piece becomes a 1x1 block at its (X, Y) position.
                            NewArray.Add(new Tuple<int, int, PieceResult[,]>(Pos.X, Pos.Y, new PieceResult[,] { { PResult } }));
                        }
                    }

                    v.SetData(NewArray, false);
                    browser.Add(v);
                    ViewModel.NoData = false;
                }
            }

            // Orientation is set on the new sheets before Draw(true) blanks and queues them for
            // painting.
            UpdateRotation();
            Draw(true);
        }
        
        /// <summary>
        /// Picks the sheet background from its judgment: Judgment looks the value up directly,
        /// while OJudgment first maps the numeric OJudgmentID through the sheet output-judgment ID
        /// list to a key. Missing inputs, unknown keys and other judgment types all fall back to
        /// light gray.
        /// </summary>
        public SolidColorBrush GetBrush(JudgmentColorTable.BrushDict dict, SheetResult result, eJudgmentType type, MainData main)
        {
            if (dict == null || result == null || main == null || main.DataConfig == null)
            {
                return Brushes.LightGray;
            }

            switch (type)
            {
                case eJudgmentType.Judgment:
                    if (dict.SheetJudg.ContainsKey(result.Judgment))
                    {
                        return dict.SheetJudg[result.Judgment];
                    }
                    return Brushes.LightGray;

                case eJudgmentType.OJudgment:
                    string Key = main.DataConfig.OJudgementID.SheetOutputJudgmentID.GetElement((int)result.OJudgmentID);
                    if (dict.SheetOJudg.ContainsKey(Key))
                    {
                        return dict.SheetOJudg[Key];
                    }
                    return Brushes.LightGray;

                default:
                    return Brushes.LightGray;
            }
        }

        /// <summary>
        /// Piece counterpart of GetBrush that returns a Color, used for every piece by
        /// DrawTimer_Tick; a null result, as for a piece without data, gives light gray.
        /// </summary>
        public Color GetColor(JudgmentColorTable.BrushDict dict, PieceResult result, eJudgmentType type, MainData main)
        {
            if (dict == null || result == null || main == null || main.DataConfig == null)
            {
                return Colors.LightGray;
            }

            switch (type)
            {
                case eJudgmentType.Judgment:
                    if (dict.PieceJudg.ContainsKey(result.Judgment))
                    {
                        return dict.PieceJudg[result.Judgment].Color;
                    }
                    return Colors.LightGray;

                case eJudgmentType.OJudgment:
                    string Key = main.DataConfig.OJudgementID.PieceOutputJudgmentID.GetElement((int)result.OJudgmentID);
                    if (dict.PieceOJudg.ContainsKey(Key))
                    {
                        return dict.PieceOJudg[Key].Color;
                    }
                    return Colors.LightGray;

                default:
                    return Colors.LightGray;
            }
        }
        
        /// <summary>
        /// Restarts painting from the first sheet: stopping the timer and clearing the queue drops
        /// any run in progress. ClearDisp true also blanks each sheet first, as after a rebuild;
        /// zoom changes pass false.
        /// </summary>
        public void Draw(bool ClearDisp)
        {
            DrawTimer.Stop();
            DrawQueue.Clear();

            try
            {
                foreach (IMatrixBrowsable item in browser.ViewModel.BrowseItems)
                {
                    MatrixSheetBitmap<PieceResult> w = item as MatrixSheetBitmap<PieceResult>;
                    if(w != null)
                    {
                        DrawQueue.Enqueue(w);
                        if (ClearDisp)
                        {
                            w.ClearDisp();
                        }
                    }
                }
            }
            catch { }
            DrawTimer.Start();
        }

        /// <summary>
        /// Paints one sheet per tick and restarts the timer only while entries are being drawn, so
        /// an empty queue ends the run. The colour table and judgment type are read on every tick,
        /// so changes made between ticks apply to the remaining sheets.
        /// </summary>
        void DrawTimer_Tick(object sender, EventArgs e)
        {
            DrawTimer.Stop();
            if (DrawQueue.Any())
            {
                MatrixSheetBitmap<PieceResult> v = DrawQueue.Dequeue();
                if(v != null)
                {
                    JudgmentColorTable.BrushDict BrushDict = ViewModelBase.AppConfig.JudgmentColorTable.GetSolidColorBrushDict();

                    v.Draw(p => GetColor(BrushDict, p, ViewModel.Now.PieceJudgmentType, ViewModelBase.MainData), true);
                    DrawTimer.Start();
                }
            }
        }
        
        /// <summary>
        /// Holds the current selection and the NoData flag for binding, and turns data-change
        /// notifications into UpdateData and UpdateView calls on the control.
        /// </summary>
        public class JudgmentBrowserVM : ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// Last accepted selection; null until the first DataSelected, which
            /// DataSelect_DataSelected treats as a new connection.
            /// </summary>
            public DataSelectParameter.Select Now;

            bool _NoData;
            public bool NoData
            {
                get { return _NoData; }
                set { SetProperty<bool>(ref _NoData, value); }
            }

            public event Action ClipEventExecuted;
            DelegateCommand _ClipCommand;
            public DelegateCommand ClipCommand
            {
                get
                {
                    return _ClipCommand ?? (_ClipCommand = new DelegateCommand(ExecuteClipCommand));
                }
            }

            void ExecuteClipCommand()
            {
                this.ClipEventExecuted?.Invoke();
            }
            
            public event Action<DataSelectParameter.Select> UpdateData;
            public event Action<bool> UpdateView;

            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                // Any test, result, config, page or license change rebuilds with the stored
                // selection and reselects without scrolling; with Now still null, UpdateData only
                // clears the browser.
                if (Param.IsTestDataUpdated || Param.IsResultDataUpdated || Param.IsDataConfigUpdated || Param.IsAppConfigUpdated || Param.IsPageChanged || Param.IsLicenseUpdated)
                {
                    this.UpdateData?.Invoke(this.Now);
                    this.UpdateView?.Invoke(false);
                }
            }

            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
        }

        /// <summary>
        /// Combo box entry pairing a judgment type with its localized label; reading the label
        /// throws for any type other than Judgment and OJudgment.
        /// </summary>
        public class ComboBoxItem_JudgmentType
        {
            public eJudgmentType JudgmentType { get; private set; }
            public string DispName
            {
                get
                {
                    switch (JudgmentType)
                    {
                        case eJudgmentType.Judgment:
                            return Properties.Resources.DataDefine_Judg;
                        case eJudgmentType.OJudgment:
                            return Properties.Resources.DataDefine_OJudg;
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            public ComboBoxItem_JudgmentType(eJudgmentType Element)
            {
                this.JudgmentType = Element;
            }
        }

        /// <summary>
        /// Selects the current result in the browser and scrolls to it only when asked; does
        /// nothing before the first selection.
        /// </summary>
        private void UpdateView(bool Scroll = false)
        {
            if (ViewModel.Now == null)
            {
                return;
            }

            this.browser.Select(ViewModel.Now.ResultID);
            if(Scroll)
            {
                this.browser.Scroll(ViewModel.Now.ResultID);
            }
        }

        /// <summary>
        /// Applies the selected rotation to every rotatable item; flip direction is applied only on
        /// the Back surface, so front items keep whatever flip they already had.
        /// </summary>
        private void UpdateRotation()
        {
            foreach(IMatrixBrowsable Item in browser.ViewModel.BrowseItems)
            {
                IHasRotation Rotatable = Item as IHasRotation;
                if(Rotatable != null)
                {
                    if (ViewModel?.Now != null)
                    {
                        Rotatable.Rotation = ViewModel.Now.Rotation;
                        if(ViewModel.Now.Surface == eSurface.Back)
                        {
                            Rotatable.FlipDirection = ViewModel.Now.FlipDirection;
                        }
                    }
                }
            }
        }

        private void ViewModel_ItemDigitalZoomChanged(object sender, EventArgs e)
        {
            this.Draw(false);
        }

        void ViewModel_ClipEventExecuted()
        {
            // Hands the whole browser control to the main window's clipboard copy.
            MainWindow.Main.ClipCopy(browser);
        }
    }
}
