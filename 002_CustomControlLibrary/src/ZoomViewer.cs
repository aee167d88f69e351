/*
 * Hosts one piece of content inside a templated Canvas and lets the user pan and zoom it with the
 * mouse. The template must supply a Canvas named "canvas", a ContentPresenter named "mainContent"
 * and a Rectangle named "selectFrame". Panning and zooming move the presenter by setting its
 * Canvas.Left and Canvas.Top, and the scale is kept in ZoomRate, which is clamped between
 * MinimumZoomRate and MaximumZoomRate. ZoomRateX and ZoomRateY are read-only values derived from
 * ZoomRate and ReverseX, and ZoomRateChanged is raised when they are refreshed. OnApplyTemplate
 * hooks the canvas events; mouse down, move and up then share NowMouseDragMode, StartPoint and
 * PrebPoint to run one drag from press to release or to leaving the canvas.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace CustomControlLibrary
{
    /// <summary>
    /// マウスドラッグモード
    /// </summary>
    public enum eMouseDragMode
    {
        /// <summary>
        /// 移動
        /// </summary>
        Move,
        /// <summary>
        /// ズーム
        /// </summary>
        Zoom,
    }

    /// <summary>
    /// 範囲保持
    /// </summary>
    public enum eRangeKeep
    {
        /// <summary>
        /// しない
        /// </summary>
        No,
        /// <summary>
        /// 幅
        /// </summary>
        Width,
        /// <summary>
        /// 高さ
        /// </summary>
        Height,
    }

    /// <summary>
    /// ズームビューワー
    /// </summary>
    public class ZoomViewer : ContentControl
    {
        /// <summary>
        /// ズーム倍率プロパティ
        /// </summary>
        public static readonly DependencyProperty ZoomRateProperty = DependencyProperty.Register(nameof(ZoomRate), typeof(double), typeof(ZoomViewer), new PropertyMetadata(1.0, ZoomRatePropertyChanged, CoerceZoomRateProperty));
        /// <summary>
        /// ズーム倍率
        /// </summary>
        public double ZoomRate
        {
            get => (double)GetValue(ZoomRateProperty);
            set => SetValue(ZoomRateProperty, value);
        }
        /// <summary>
        /// Any change to ZoomRate recomputes ZoomRateX and ZoomRateY and raises ZoomRateChanged
        /// through UpdateZoomRate.
        /// </summary>
        private static void ZoomRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZoomViewer)?.UpdateZoomRate();
        }
        private static object CoerceZoomRateProperty(DependencyObject d, object baseValue)
        {
            var Viewer = d as ZoomViewer;
            // Clamps every requested rate into the range from MinimumZoomRate to MaximumZoomRate.
            // With the defaults, 3000 becomes 2500 and 0.05 becomes 0.1.
            return Math.Max(Viewer.MinimumZoomRate, Math.Min(Viewer.MaximumZoomRate, (double)baseValue));
        }

        /// <summary>
        /// ズーム倍率最大値プロパティ
        /// </summary>
        public static readonly DependencyProperty MaximumZoomRateProperty = DependencyProperty.Register(nameof(MaximumZoomRate), typeof(double), typeof(ZoomViewer), new PropertyMetadata(2500.0, MaximumZoomRatePropertyChanged, CoerceMaximumZoomRateProperty));
        /// <summary>
        /// ズーム倍率最大値
        /// </summary>
        public double MaximumZoomRate
        {
            get => (double)GetValue(MaximumZoomRateProperty);
            set => SetValue(MaximumZoomRateProperty, value);
        }
        private static void MaximumZoomRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZoomViewer)?.UpdateZoomRate();
        }
        private static object CoerceMaximumZoomRateProperty(DependencyObject d, object baseValue)
        {
            var Viewer = d as ZoomViewer;
            // The maximum is held between the current MinimumZoomRate and a fixed ceiling of 2500.
            // For example, a request of 5000 gives 2500, and a value below the minimum gives the
            // minimum.
            return Math.Max(Viewer.MinimumZoomRate, Math.Min(2500, (double)baseValue));
        }

        /// <summary>
        /// ズーム倍率最小値プロパティ
        /// </summary>
        public static readonly DependencyProperty MinimumZoomRateProperty = DependencyProperty.Register(nameof(MinimumZoomRate), typeof(double), typeof(ZoomViewer), new PropertyMetadata(0.1, MinimumZoomRatePropertyChanged, CoerceMinimumZoomRateProperty));
        /// <summary>
        /// ズーム倍率最小値
        /// </summary>
        public double MinimumZoomRate
        {
            get => (double)GetValue(MinimumZoomRateProperty);
            set => SetValue(MinimumZoomRateProperty, value);
        }
        private static void MinimumZoomRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZoomViewer)?.UpdateZoomRate();
        }
        private static object CoerceMinimumZoomRateProperty(DependencyObject d, object baseValue)
        {
            var Viewer = d as ZoomViewer;
            // The minimum is held between 0.001 and the current MaximumZoomRate. The positive
            // floor keeps ZoomRate above zero, so the ratio NextZoomRate / ZoomRate in Zoom never
            // divides by zero.
            return Math.Max(0.001, Math.Min(Viewer.MaximumZoomRate, (double)baseValue));
        }

        /// <summary>
        /// ズーム倍率Xプロパティキー
        /// </summary>
        public static readonly DependencyPropertyKey ZoomRateXPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ZoomRateX), typeof(double), typeof(ZoomViewer), new PropertyMetadata(1.0));
        /// <summary>
        /// ズーム倍率Xプロパティ
        /// </summary>
        public static readonly DependencyProperty ZoomRateXProperty = ZoomRateXPropertyKey.DependencyProperty;
        /// <summary>
        /// ズーム倍率X
        /// </summary>
        public double ZoomRateX
        {
            get => (double)GetValue(ZoomRateXProperty);
            // Set only in UpdateZoomRate, through the private key, so callers outside the class
            // can read the value but not write it.
            private set => SetValue(ZoomRateXPropertyKey, value);
        }
        /// <summary>
        /// ズーム倍率Yプロパティキー
        /// </summary>
        public static readonly DependencyPropertyKey ZoomRateYPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ZoomRateY), typeof(double), typeof(ZoomViewer), new PropertyMetadata(1.0));
        /// <summary>
        /// ズーム倍率Yプロパティ
        /// </summary>
        public static readonly DependencyProperty ZoomRateYProperty = ZoomRateYPropertyKey.DependencyProperty;
        /// <summary>
        /// ズーム倍率Y
        /// </summary>
        public double ZoomRateY
        {
            get => (double)GetValue(ZoomRateYProperty);
            private set => SetValue(ZoomRateYPropertyKey, value);
        }

        /// <summary>
        /// 左右反転プロパティ
        /// </summary>
        public static readonly DependencyProperty ReverseXProperty = DependencyProperty.Register(nameof(ReverseX), typeof(bool), typeof(ZoomViewer), new PropertyMetadata(false, ReverseXPropertyChanged));
        /// <summary>
        /// 左右反転
        /// </summary>
        public bool ReverseX
        {
            get => (bool)GetValue(ReverseXProperty);
            set => SetValue(ReverseXProperty, value);
        }
        /// <summary>
        /// Toggling ReverseX flips the sign of ZoomRateX without changing ZoomRate.
        /// </summary>
        private static void ReverseXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZoomViewer)?.UpdateZoomRate();
        }

        /// <summary>
        /// マウスドラッグモードプロパティ
        /// </summary>
        public static readonly DependencyProperty MouseDragModeProperty = DependencyProperty.Register(nameof(MouseDragMode), typeof(eMouseDragMode), typeof(ZoomViewer), new PropertyMetadata(eMouseDragMode.Move));
        /// <summary>
        /// マウスドラッグモード
        /// </summary>
        public eMouseDragMode MouseDragMode
        {
            // This is the base mode only. Holding Ctrl swaps it for the other mode when a drag
            // starts; see MouseDragMode_Actual.
            get => (eMouseDragMode)GetValue(MouseDragModeProperty);
            set => SetValue(MouseDragModeProperty, value);
        }

        /// <summary>
        /// 範囲保持プロパティ
        /// </summary>
        public static readonly DependencyProperty RangeKeepProperty = DependencyProperty.Register(nameof(RangeKeep), typeof(eRangeKeep), typeof(ZoomViewer), new PropertyMetadata(eRangeKeep.No));
        /// <summary>
        /// 範囲保持
        /// </summary>
        public eRangeKeep RangeKeep
        {
            // Read in Canvas_SizeChanged to decide whether a resize also rescales the content.
            get => (eRangeKeep)GetValue(RangeKeepProperty);
            set => SetValue(RangeKeepProperty, value);
        }

        /// <summary>
        /// キャンバス
        /// </summary>
        private Canvas canvas => GetTemplateChild("canvas") as Canvas;
        /// <summary>
        /// メインコンテンツ
        /// </summary>
        private ContentPresenter mainContent => GetTemplateChild("mainContent") as ContentPresenter;
        /// <summary>
        /// 選択枠
        /// </summary>
        private Rectangle selectFrame => GetTemplateChild("selectFrame") as Rectangle;

        /// <summary>
        /// テンプレートが適用された時のイベント
        /// </summary>
        public event EventHandler TemplateApplyed;

        /// <summary>
        /// ズーム倍率が変更された時のイベント
        /// </summary>
        public event EventHandler ZoomRateChanged;

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static ZoomViewer()
        {
            // Points the default style key at this type, so the theme style for ZoomViewer
            // supplies the template with the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomViewer), new FrameworkPropertyMetadata(typeof(ZoomViewer)));
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ZoomViewer()
        {
            // The initial fit has to wait until Loaded, because sizes are not measured before
            // then.
            Loaded += ZoomViewer_Loaded;
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">ルーテッドイベント引数</param>
        private void ZoomViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces a layout pass first so that the ActualWidth and ActualHeight values read by
            // OptimalZoomRate are measured rather than zero.
            UpdateLayout();
            OptimizeZoomRate();
        }

        /// <summary>
        /// ズーム倍率をリセット
        /// </summary>
        public void ResetZoomRate()
        {
            // The rate of 1.0 still passes through coercion before MoveContentCenter uses it to
            // center the content.
            ZoomRate = 1.0;
            MoveContentCenter();
        }

        /// <summary>
        /// 最適なズーム倍率
        /// </summary>
        public void OptimizeZoomRate()
        {
            // With no presenter in the template there is nothing to fit.
            if (mainContent == null)
            {
                // 何もしない
                return;
            }

            // Both elements are laid out again so that the fit ratio uses their current sizes.
            canvas?.UpdateLayout();
            mainContent?.UpdateLayout();

            var NewZoomRate = 1.0;
            try
            {
                // If reading the getter throws, the rate falls back to 1.0 below.
                NewZoomRate = OptimalZoomRate;
            }
            catch
            {
                NewZoomRate = 1.0;
            }

            // The assignment is coerced into the min–max range before MoveContentCenter reads
            // ZoomRate.
            ZoomRate = NewZoomRate;
            MoveContentCenter();
        }

        /// <summary>
        /// テンプレート適用
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Assumes the template has been applied and contains "canvas". Until then no mouse,
            // wheel or size handling happens.
            canvas.MouseWheel += Canvas_MouseWheel;
            canvas.MouseLeave += Canvas_MouseLeave;
            // The Preview events run during tunneling, so the drag logic sees presses and moves
            // before the content's own handlers do.
            canvas.PreviewMouseDown += Canvas_MouseDown;
            canvas.PreviewMouseMove += Canvas_MouseMove;
            canvas.PreviewMouseUp += Canvas_MouseUp;

            canvas.SizeChanged += Canvas_SizeChanged;

            // Raised only after every handler is attached.
            TemplateApplyed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// キャンバスのマウスホイールイベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">マウスホイールイベント引数</param>
        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch scales by 4/3. A negative delta uses 3/4 instead, so one notch in
            // followed by one notch out returns to the same rate unless clamping intervened.
            var ZoomStep = (double)4 / 3;
            if (e.Delta < 0)
            {
                ZoomStep = 1 / ZoomStep;
            }

            // Over the content, the point under the cursor stays fixed. Elsewhere, the zoom is
            // anchored at the canvas center.
            if (IsMouseOnContent)
            {
                var MousePoint = e.GetPosition(canvas);
                ZoomUp(MousePoint.X, MousePoint.Y, ZoomStep);
            }
            else
            {
                ZoomUp(ZoomStep);
            }
        }

        /// <summary>
        /// キャンバスのマウスリーブイベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">マウスイベント引数</param>
        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the canvas cancels any drag without applying a range zoom.
            NowMouseDragMode = null;
            StartPoint = new Point();
            PrebPoint = new Point();
            selectFrame.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// キャンバスのマウスダウンイベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">マウスボタンイベント引数</param>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                // 左ボタンでない場合は抜ける
                return;
            }
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            // A pan drag may only start on the content. A zoom drag may start anywhere on the
            // canvas.
            if (MouseDragMode_Actual == eMouseDragMode.Move)
            {
                if (!IsMouseOnContent)
                {
                    // カーソルがコンテンツ上ではない場合は抜ける
                    return;
                }
            }

            // The effective mode, including the Ctrl swap, is fixed at the press and kept for the
            // whole drag.
            NowMouseDragMode = MouseDragMode_Actual;

            StartPoint = e.GetPosition(canvas);
            // Starting PrebPoint at the press point makes the first pan delta zero.
            PrebPoint = StartPoint;

            // The frame is shown from the press and then sized to 0×0 at the press point by the
            // ExecuteMouseMove call.
            if (NowMouseDragMode == eMouseDragMode.Zoom)
            {
                // ズームの場合

                // 選択枠を表示
                selectFrame.Visibility = Visibility.Visible;
            }

            // 押下時はマウス移動処理を行う
            ExecuteMouseMove(e);
        }

        /// <summary>
        /// キャンバスのマウス移動イベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">マウスイベント引数</param>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // A null mode means no press started a drag, so moves are ignored.
            if (NowMouseDragMode == null)
            {
                // ドラッグ処理中ではない場合

                return;
            }

            // A zoom drag stays live only while the base mode is Zoom or Ctrl is held. For
            // example, if the base mode is Move and Ctrl is released mid-drag, the frame is
            // hidden.
            if (NowMouseDragMode == eMouseDragMode.Zoom)
            {
                // 描画中はズームの場合

                if (NowMouseDragMode == MouseDragMode || IsCtrlDown)
                {
                    // 現在はズームの場合

                    // 選択枠を表示
                    selectFrame.Visibility = Visibility.Visible;
                }
                else
                {
                    // 現在はズームでない場合は

                    // 選択枠を非表示
                    selectFrame.Visibility = Visibility.Collapsed;

                    // Returning here also leaves PrebPoint and the frame geometry unchanged until
                    // the zoom condition holds again.
                    return;
                }
            }
            // A pan drag always reaches this point, as does a zoom drag that is still live.
            ExecuteMouseMove(e);
        }

        /// <summary>
        /// キャンバスのマウスアップイベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">マウスボタンイベント引数</param>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                // 左ボタンでない場合は抜ける
                return;
            }
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            var MousePoint = e.GetPosition(canvas);

            // The same Ctrl rule as in Canvas_MouseMove applies. If the zoom condition no longer
            // holds at release, no zoom is applied.
            if (NowMouseDragMode == eMouseDragMode.Zoom)
            {
                // ズームの場合

                if (NowMouseDragMode == MouseDragMode || IsCtrlDown)
                {
                    // 現在はズームの場合

                    var Width = Math.Abs(StartPoint.X - MousePoint.X);
                    var Height = Math.Abs(StartPoint.Y - MousePoint.Y);
                    // Both sides must exceed 5 pixels for a range zoom. For example, a 100×3 drag
                    // counts as a click and zooms by 4/3 about the midpoint of the press and
                    // release points.
                    if (Width > 5 && Height > 5)
                    {
                        // 一定以上ドラッグされた場合

                        // 範囲ズーム
                        ZoomRange(StartPoint.X, MousePoint.X, StartPoint.Y, MousePoint.Y);
                    }
                    else
                    {
                        // 一定以上ドラッグされていない場合

                        // 中央ズーム
                        ZoomUp((StartPoint.X + MousePoint.X) / 2, (StartPoint.Y + MousePoint.Y) / 2, (double)4 / 3);
                    }
                }
            }

            // The drag state is cleared after every left release, whatever the mode was.
            NowMouseDragMode = null;
            StartPoint = new Point();
            PrebPoint = new Point();
            selectFrame.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// キャンバスのサイズ変更イベント
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">サイズ変更イベント引数</param>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shifting by half the size change keeps the content at the same offset from the
            // canvas center. For example, widening from 800 to 1000 moves it 100 to the right.
            MoveContentDelta(
                (e.NewSize.Width - e.PreviousSize.Width) / 2,
                (e.NewSize.Height - e.PreviousSize.Height) / 2
                );

            var RangeMagnification = double.NaN;
            switch (RangeKeep)
            {
                case eRangeKeep.Width:
                    // For example, 800 to 1000 gives 1.25, so the same horizontal span stays
                    // visible. When the previous width is 0, the ratio is infinite and ZoomUp
                    // clamps it to 10. A 0/0 ratio is NaN and is skipped.
                    RangeMagnification = e.NewSize.Width / e.PreviousSize.Width;
                    break;

                case eRangeKeep.Height:
                    RangeMagnification = e.NewSize.Height / e.PreviousSize.Height;
                    break;
            }
            // NaN marks the No case, in which only the recentering above applies.
            if (!double.IsNaN(RangeMagnification))
            {
                ZoomUp(RangeMagnification);
            }
        }

        /// <summary>
        /// マウス移動処理
        /// </summary>
        /// <param name="e">マウスイベント引数</param>
        private void ExecuteMouseMove(MouseEventArgs e)
        {
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            // Both template parts are needed before either drag mode can run.
            if (selectFrame == null)
            {
                // 選択枠がない場合は抜ける
                return;
            }

            var PositionPoint = e.GetPosition(canvas);

            switch (NowMouseDragMode)
            {
                // Pans by the movement since the last handled event rather than since the press,
                // so deltas do not accumulate.
                case eMouseDragMode.Move:
                    // 移動の場合

                    MoveContentDelta(
                        PositionPoint.X - PrebPoint.X,
                        PositionPoint.Y - PrebPoint.Y
                        );
                    break;

                // Left/Right and Top/Bottom are normalised, so the frame has a non-negative size
                // whichever way the drag goes.
                case eMouseDragMode.Zoom:
                    // ズームの場合

                    var Left = Math.Min(StartPoint.X, PositionPoint.X);
                    var Right = Math.Max(StartPoint.X, PositionPoint.X);
                    var Top = Math.Min(StartPoint.Y, PositionPoint.Y);
                    var Bottom = Math.Max(StartPoint.Y, PositionPoint.Y);

                    // 左・上位置を設定
                    Canvas.SetLeft(selectFrame, Left);
                    Canvas.SetTop(selectFrame, Top);
                    // 幅・高さを設定
                    selectFrame.Width = Right - Left;
                    selectFrame.Height = Bottom - Top;
                    break;
            }

            // 前回座標を更新
            PrebPoint = PositionPoint;
        }

        /// <summary>
        /// コンテンツを移動(相対移動)
        /// </summary>
        /// <param name="dx">X座標移動値</param>
        /// <param name="dy">Y座標移動値</param>
        private void MoveContentDelta(double dx, double dy)
        {
            if (mainContent == null)
            {
                // コンテンツがない場合は抜ける
                return;
            }

            // An attached Left or Top that was never set reads as NaN and stays NaN after the
            // addition. MoveContentCenter on Loaded gives them real values.
            var CurrentX = Canvas.GetLeft(mainContent);
            var CurrentY = Canvas.GetTop(mainContent);

            Canvas.SetLeft(mainContent, CurrentX + dx);
            Canvas.SetTop(mainContent, CurrentY + dy);
        }

        /// <summary>
        /// コンテンツを中央に移動(絶対移動)
        /// </summary>
        private void MoveContentCenter()
        {
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            if (mainContent == null)
            {
                // コンテンツがない場合は抜ける
                return;
            }

            // Treats the displayed content size as ActualWidth × ZoomRate. For example, a canvas
            // 800 wide, content 200 wide and a rate of 2 give Left = (800 − 400) / 2 = 200.
            var NextX = (canvas.ActualWidth - mainContent.ActualWidth * ZoomRate) / 2;
            var NextY = (canvas.ActualHeight - mainContent.ActualHeight * ZoomRate) / 2;

            Canvas.SetLeft(mainContent, NextX);
            Canvas.SetTop(mainContent, NextY);
        }

        /// <summary>
        /// ズームアップ(全範囲)
        /// </summary>
        /// <param name="UpRate">アップ倍率</param>
        private void ZoomUp(double UpRate)
        {
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            // Zooms about the canvas center.
            ZoomUp(canvas.ActualWidth / 2, canvas.ActualHeight / 2, UpRate);
        }

        /// <summary>
        /// ズームアップ
        /// </summary>
        /// <param name="Ox">ズーム原点Ｘ座標</param>
        /// <param name="Oy">ズーム原点Ｙ座標</param>
        /// <param name="UpRate">アップ倍率</param>
        private void ZoomUp(double Ox, double Oy, double UpRate)
        {
            // A single step is limited to a factor between 0.1 and 10 before it is multiplied in.
            UpRate = Math.Max(0.1, Math.Min(10, UpRate));

            var NextZoomRate = ZoomRate * UpRate;

            Zoom(Ox, Oy, NextZoomRate);
        }

        /// <summary>
        /// ズーム
        /// </summary>
        /// <param name="NextZoomRate">ズーム倍率</param>
        private void Zoom(double NextZoomRate)
        {
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            // Used by ZoomRange, after the selection center has been moved to the canvas center.
            Zoom(canvas.ActualWidth / 2, canvas.ActualHeight / 2, NextZoomRate);
        }

        /// <summary>
        /// ズーム
        /// </summary>
        /// <param name="Ox">ズーム原点Ｘ座標</param>
        /// <param name="Oy">ズーム原点Ｙ座標</param>
        /// <param name="NextZoomRate">ズーム倍率</param>
        private void Zoom(double Ox, double Oy, double NextZoomRate)
        {
            if (mainContent == null)
            {
                // コンテンツがない場合は抜ける
                return;
            }

            // Clamped here as well as by coercion, so the ratio below matches the rate that
            // ZoomRate will actually hold.
            NextZoomRate = Math.Max(MinimumZoomRate, Math.Min(MaximumZoomRate, NextZoomRate));

            var NextX = Canvas.GetLeft(mainContent);
            var NextY = Canvas.GetTop(mainContent);

            // Scaling the offset from the origin keeps the content point under the origin fixed.
            // For example, Left 100, origin 300, rate 1 to 2: (100 − 300) × 2 + 300 = −100. The
            // point 200 units into the content is then 400 pixels in, back at 300.
            NextX -= Ox;
            NextY -= Oy;
            NextX *= NextZoomRate / ZoomRate;
            NextY *= NextZoomRate / ZoomRate;
            NextX += Ox;
            NextY += Oy;

            // The previous rate must be kept before assigning, because the assignment triggers
            // UpdateZoomRate.
            var PrebZoomRate = ZoomRate;
            ZoomRate = NextZoomRate;

            // Zooming out below the fit rate pulls the content toward the canvas center, and pulls
            // harder the nearer the rate gets to the minimum.
            if (ZoomRate < OptimalZoomRate && ZoomRate < PrebZoomRate)
            {
                // 最適ズーム倍率よりもズームが小さく、前回からズームアウトされた場合

                mainContent.UpdateLayout();
                // The content center uses the scaled size and the new offsets.
                var ContentCenter = new Point(
                    mainContent.ActualWidth * ZoomRate / 2 + NextX,
                    mainContent.ActualHeight * ZoomRate / 2 + NextY
                    );
                var CanvasCenter = new Point(
                    canvas.ActualWidth / 2,
                    canvas.ActualHeight / 2
                    );

                // The denominator is at least MinimumZoomRate, so it stays positive when the
                // previous rate is close to the minimum.
                var DenomZoomRate = Math.Max(MinimumZoomRate, PrebZoomRate - MinimumZoomRate);

                // 移動割合（最小値が１、最大値が０）
                var RangeMagnification = 1 - (ZoomRate - MinimumZoomRate) / DenomZoomRate;

                // For example, Min 0.1, previous rate 0.5 and new rate 0.375 give a factor of 1 −
                // 0.275 / 0.4 = 0.3125, so about 31% of the gap to center is closed. At the
                // minimum rate the factor is 1 and the content is fully centered.
                NextX += (CanvasCenter.X - ContentCenter.X) * RangeMagnification;
                NextY += (CanvasCenter.Y - ContentCenter.Y) * RangeMagnification;
            }

            Canvas.SetLeft(mainContent, NextX);
            Canvas.SetTop(mainContent, NextY);
        }

        /// <summary>
        /// 範囲ズーム
        /// </summary>
        /// <param name="X1">範囲の１つ目のＸ座標</param>
        /// <param name="X2">範囲の２つ目のＸ座標</param>
        /// <param name="Y1">範囲の１つ目のＹ座標</param>
        /// <param name="Y2">範囲の２つ目のＹ座標</param>
        private void ZoomRange(double X1, double X2, double Y1, double Y2)
        {
            if (canvas == null)
            {
                // キャンバスがない場合は抜ける
                return;
            }

            // まずはズーム範囲の中心を画面中央に移動
            var RangeCenterX = (X1 + X2) / 2;
            // The selection's center is moved to the canvas center first, so the later Zoom about
            // the center keeps it there.
            var RangeCenterY = (Y1 + Y2) / 2;
            MoveContentDelta(
                canvas.ActualWidth / 2 - RangeCenterX,
                canvas.ActualHeight / 2 - RangeCenterY
                );

            // ズーム倍率は、画面サイズとズーム範囲の比から求める
            var RangeX1 = Math.Min(X1, X2);
            var RangeX2 = Math.Max(X1, X2);
            var RangeY1 = Math.Min(Y1, Y2);
            var RangeY2 = Math.Max(Y1, Y2);
            // Canvas size divided by the selection size in unscaled content units. For example, a
            // canvas 800 wide and a 200-pixel selection at rate 2 (100 units) give 8. The height
            // ratio then caps the result, so the whole selection fits.
            var NextZoomRate = canvas.ActualWidth / ((RangeX2 - RangeX1) / ZoomRate);
            NextZoomRate = Math.Min(canvas.ActualHeight / ((RangeY2 - RangeY1) / ZoomRate), NextZoomRate);
            // A NaN result keeps the current rate.
            if (double.IsNaN(NextZoomRate))
            {
                NextZoomRate = ZoomRate;
            }

            Zoom(NextZoomRate);
        }

        /// <summary>
        /// ズーム倍率更新
        /// </summary>
        private void UpdateZoomRate()
        {
            // A negative X factor mirrors the horizontal scale while keeping its magnitude.
            ZoomRateX = ReverseX ? -ZoomRate : ZoomRate;
            ZoomRateY = ZoomRate;

            // Raised only after both factors are updated.
            ZoomRateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 指定キーが押下中かどうか
        /// </summary>
        /// <param name="Key">キー</param>
        /// <returns>指定キーが押下中の場合はtrue</returns>
        private bool IsKeyDown(Key Key)
        {
            // Tests only the Down flag, ignoring the Toggled bit.
            return (Keyboard.GetKeyStates(Key) & KeyStates.Down) == KeyStates.Down;
        }

        /// <summary>
        /// カーソルがコンテンツ上にいるかどうか
        /// </summary>
        private bool IsMouseOnContent
        {
            get
            {
                if (mainContent == null)
                {
                    return false;
                }

                // The position is in the presenter's own coordinates and is compared with its
                // ActualWidth and ActualHeight. Points on the edges count as on the content.
                var Position = Mouse.GetPosition(mainContent);
                if (Position.X < 0 || mainContent.ActualWidth < Position.X)
                {
                    // カーソル位置がコンテンツより右もしくは左の場合
                    return false;
                }
                if (Position.Y < 0 || mainContent.ActualHeight < Position.Y)
                {
                    // カーソル位置がコンテンツより上もしくは下の場合
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 最適なズーム倍率
        /// </summary>
        private double OptimalZoomRate
        {
            get
            {
                if (canvas == null || mainContent == null)
                {
                    // キャンバスもしくはコンテンツがない場合は抜ける
                    return 1;
                }

                // Max(1, …) prevents division by zero for empty content. For example, a canvas of
                // 800×600 and content of 400×400 give min(2, 1.5) = 1.5, so the whole content
                // fits.
                var XRate = canvas.ActualWidth / Math.Max(1, mainContent.ActualWidth);
                var YRate = canvas.ActualHeight / Math.Max(1, mainContent.ActualHeight);
                if (!double.IsNaN(XRate) && !double.IsNaN(YRate))
                {
                    return Math.Min(XRate, YRate);
                }
                return 1;
            }
        }

        /// <summary>
        /// Ctrlキーが押下中かどうか
        /// </summary>
        private bool IsCtrlDown
        {
            // Either Ctrl key counts.
            get => IsKeyDown(Key.LeftCtrl) || IsKeyDown(Key.RightCtrl);
        }

        /// <summary>
        /// 現在のマウスドラッグモード
        /// </summary>
        private eMouseDragMode MouseDragMode_Actual
        {
            get
            {
                // Ctrl swaps the base mode: Move becomes Zoom and Zoom becomes Move.
                switch (MouseDragMode)
                {
                    case eMouseDragMode.Move:
                        if (IsCtrlDown)
                        {
                            return eMouseDragMode.Zoom;
                        }
                        else
                        {
                            return eMouseDragMode.Move;
                        }

                    case eMouseDragMode.Zoom:
                        if (IsCtrlDown)
                        {
                            return eMouseDragMode.Move;
                        }
                        else
                        {
                            return eMouseDragMode.Zoom;
                        }
                }

                // Reached only for values outside the two named members, which are returned
                // unchanged.
                return MouseDragMode;
            }
        }

        /// <summary>
        /// 現在のマウスドラッグ処理モード（nullはドラッグ処理中ではない）
        /// </summary>
        private eMouseDragMode? NowMouseDragMode;
        /// <summary>
        /// ドラッグ開始時の座標
        /// </summary>
        private Point StartPoint;
        /// <summary>
        /// ドラッグ移動前の座標
        /// </summary>
        private Point PrebPoint;
    }

}
