/*
 * Builds an analysis page from a tab control that holds a data selection bar and a fixed set of
 * browser panes. Each pane's view model is joined to the page's view model, so selections made on
 * the bar reach every pane through one DataSelectObserver. The page's view model is also a
 * selection receiver: it keeps a clone of the latest selection and uses it to start the external
 * fail viewer through the main window's FailViewerManager and to highlight the selected step's
 * nets and points. The fail-viewer command's availability is refreshed after each selection, after
 * each start and when the viewer closes. The constructor must set DataContext before anything
 * reads ViewModel, because that property only casts DataContext.
 */
namespace PAUIModule.Dock
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Prism.Commands;

    using PAUIModule.DataBrowser;

    /// <summary>
    /// ControlDockBase.xaml の相互作用ロジック（解析ページ）
    /// </summary>
    public partial class ControlDockBase : UserControl
    {
        /// <summary>
        /// Returns null whenever DataContext holds something other than a ControlDockBaseVM, so
        /// every use below depends on the assignment in the constructor.
        /// </summary>
        public ControlDockBaseVM ViewModel { get { return this.DataContext as ControlDockBaseVM; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControlDockBase()
        {
            this.InitializeComponent();
            // This assignment must come before the first read of ViewModel, which only reads
            // DataContext.
            this.DataContext = new ControlDockBaseVM();

            // データ選択バー
            this.ViewModel.Join(this.dataSelector.ViewModel);

            // ブラウザ
            this.AddPane(Properties.Resources.ControlDockBase_SheetInfo, new SheetInfo());
            // Some headers join two resource strings with a space, for example the sheet label and
            // the result list label.
            this.AddPane(Properties.Resources.ControlDockBase_Sheet + " " + Properties.Resources.ControlDockBase_SheetResultList, new SheetResultGrid());
            this.AddPane(Properties.Resources.ControlDockBase_Sheet + " " + Properties.Resources.ControlDockBase_SheetStatList, new SheetStatGrid());
            this.AddPane(Properties.Resources.ControlDockBase_PieceList, new PieceGrid());
            this.AddPane(Properties.Resources.ControlDockBase_Piece + " " + Properties.Resources.ControlDockBase_PieceResultList, new PieceResultGrid());
            this.AddPane(Properties.Resources.ControlDockBase_Piece + " " + Properties.Resources.ControlDockBase_PieceStatList, new PieceStatGrid());
            this.AddPane(Properties.Resources.ControlDockBase_Step + " " + Properties.Resources.ControlDockBase_StepResultList, new StepResultGrid());
            this.AddPane(Properties.Resources.ControlDockBase_Histogram, new Histogram());
            this.AddPane(Properties.Resources.ControlDockBase_Histogram_SD, new Histogram_All());
            this.AddPane(Properties.Resources.ControlDockBase_JudgMap, new JudgmentBrowser());
            this.AddPane(Properties.Resources.ControlDockBase_PointViewer, new PointViewer());
            this.AddPane(Properties.Resources.ControlDockBase_SingularityDegreeList, new SingularityDegreeGrid());
            this.AddPane(Properties.Resources.ControlDockBase_ExportCSV, new ExportCSV());

            // 不良解析：外部ビューアを起動するボタン（選択はこのページのViewModelが受け取る）
            var FailViewerButton = new Button
            {
                Content = Properties.Resources.ControlDockBase_FailViewer,
                Command = this.ViewModel.FailViewerCommand,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(4),
            };
            // This tab is added directly rather than through AddPane, so no pane view model is
            // joined for it; its button runs the page view model's command.
            this.tabControl.Items.Add(new DockItem(FailViewerButton) { Header = Properties.Resources.ControlDockBase_FailViewer });

            // Selects the first tab added, which is the sheet info pane.
            this.tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// ブラウザをタブとして追加し、そのViewModelをデータ選択につなぐ
        /// </summary>
        private void AddPane(string Header, FrameworkElement Pane)
        {
            // The order of the AddPane calls sets the tab order.
            this.tabControl.Items.Add(new DockItem(Pane) { Header = Header });
            // The pane's view model is taken from its DataContext, so each pane must set its
            // DataContext before it is passed in.
            this.ViewModel.Join(Pane.DataContext as Common.ViewModelBase);
        }

        /// <summary>
        /// Registers itself with its own observer, so it receives the same selections as the panes
        /// and can track the current step.
        /// </summary>
        public class ControlDockBaseVM : Common.ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// 選択バーと各ブラウザの間で選択を配信する
            /// </summary>
            private readonly DataSelectObserver Observer = new DataSelectObserver();

            /// <summary>
            /// データ変更通知のインスタンス（不良解析の強調表示用）
            /// </summary>
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            /// <summary>
            /// 現在の選択
            /// </summary>
            private DataSelectParameter.Select NowSelected = null;

            /// <summary>
            /// Read through MainWindow.Main on every access, so the main window and its view model
            /// must exist before this view model is built.
            /// </summary>
            private FailViewerManager FVManager { get { return MainWindow.Main.ViewModel.FVManager; } }

            public ControlDockBaseVM()
            {
                // Incoming selections are stored in NowSelected by DataSelect_DataSelected, and
                // both command methods depend on that field.
                this.DataSelect.DataSelected += this.DataSelect_DataSelected;
                this.Observer.Add(this);
                this.FVManager.FailViewerClosed += this.FVManager_FailViewerClosed;
            }

            /// <summary>
            /// 子のViewModelとして登録し（PA更新・ファイル処理を受ける）、選択の配信先に加える
            /// </summary>
            public void Join(Common.ViewModelBase PaneVM)
            {
                // The cast yields null for a pane view model that does not implement
                // IDataSelectable.
                this.Add(PaneVM);
                this.Observer.Add(PaneVM as IDataSelectable);
            }

            #region 不良解析
            /// <summary>
            /// Created once, on first access. Its CanExecute is checked again only when
            /// RaiseCanExecuteChanged is called.
            /// </summary>
            public DelegateCommand FailViewerCommand => this._FailViewerCommand ?? (this._FailViewerCommand = new DelegateCommand(this.ExecuteFailViewerCommand, this.CanExecuteFailViewerCommand));
            private DelegateCommand _FailViewerCommand;

            /// <summary>
            /// 選択中のステップの機種のWDFで不良解析を起動する（起動中なら終了後に起動し直す）
            /// </summary>
            private void ExecuteFailViewerCommand()
            {
                // Uses NowSelected without a null check. CanExecute returns false while it is
                // null, which keeps the button disabled.
                var PieceClassNum = this.GetSelectedPieceClassNum();
                // Highlighting is applied only when Start reports success.
                if (this.FVManager.Start(MainData.HPAData.GetFVPath(PieceClassNum), PieceClassNum))
                {
                    this.HighlightSelectedStep();
                }
                // After a successful start on the selected piece class, CanExecute turns false and
                // the button is disabled.
                this.FailViewerCommand.RaiseCanExecuteChanged();
            }

            private bool CanExecuteFailViewerCommand()
            {
                if (this.NowSelected == null) { return false; }
                var PieceClassNum = this.GetSelectedPieceClassNum();
                // 選択中の機種を表示している間は起動し直さない
                if (this.FVManager.IsRunning && this.FVManager.PieceClassNum == PieceClassNum) { return false; }
                return !string.IsNullOrEmpty(MainData.HPAData.GetFVPath(PieceClassNum));
            }

            private uint GetSelectedPieceClassNum()
            {
                // Looks up the piece class assigned to the selected step's absolute number in the
                // data set of the selected surface.
                return MainData.GetAllDataSet(this.NowSelected.Surface).GetAssignedPieceClassNum(this.NowSelected.StepNum_AllAbs);
            }

            /// <summary>
            /// 選択中のステップのネットとポイントを強調表示する
            /// </summary>
            private void HighlightSelectedStep()
            {
                var DataSet = MainData.GetAllDataSet(this.NowSelected.Surface);
                var Step = DataSet.GetStepData(this.NowSelected.StepNum_AllAbs);
                // With no step data, the method returns before clearing, so the previous
                // highlights stay on screen.
                if (Step == null) { return; }

                // Clears before adding, so nets and points of an earlier selection do not remain
                // highlighted.
                this.FVManager.ClearHighlightNet();
                this.FVManager.ClearHighlightPoint();
                // Maps each point position of the step to its absolute point number and skips
                // points that have no point data.
                foreach (var Point in Step.GetPointPotAll().Select(e => DataSet.GetPointData(Step.GetPointNum_Abs(e))).Where(e => e != null))
                {
                    // ネットNO 0 は未接続
                    if (Point.NetNum != 0)
                    {
                        this.FVManager.AddHighlightNet(Point.NetNum);
                    }
                    // ネットリスト（SPDファイル）の元ポイントNOと、機種単位のWDF上の相対ポイントNOで指定する
                    this.FVManager.AddHighlightPoint(Point.OriginalPointNum, Point.PointNum_Rel);
                }
                // Redraws once, after all highlights are added.
                this.FVManager.Redraw();
            }

            private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
            {
                // Stores the clone rather than the object that was passed in.
                this.NowSelected = Parameter.Clone();

                // 起動中の不良解析が選択中の機種を表示していれば、強調表示を選択に合わせる
                if (this.FVManager.IsRunning && this.FVManager.PieceClassNum == this.GetSelectedPieceClassNum())
                {
                    this.HighlightSelectedStep();
                }
                this.FailViewerCommand.RaiseCanExecuteChanged();
            }

            /// <summary>
            /// 終了通知はスレッドプールから来るので、UIスレッドで起動可否を更新する
            /// </summary>
            private void FVManager_FailViewerClosed(object sender, EventArgs e)
            {
                // When Application.Current is null, nothing is queued. Otherwise the refresh runs
                // later on the UI thread.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() => this.FailViewerCommand.RaiseCanExecuteChanged()));
            }

            /// <summary>
            /// 閉じるデータのWDFを表示したままにしない
            /// </summary>
            protected override void OnFileClosing()
            {
                // Stops the viewer before the base closing logic runs.
                this.FVManager.Stop(false);
                base.OnFileClosing();
            }
            #endregion
        }
    }
}
