/*
 * Draws the points of a board's front and back surfaces into two zoom viewers, with pads, holes, a
 * board outline and highlighted points, and keeps both viewers arranged side by side or stacked.
 * The nested view model holds the display settings, the current selection and the sets of
 * highlighted point numbers, and it raises events that the control handles to draw, fit the zoom,
 * copy to the clipboard and move the back viewer. Draw builds one canvas per surface out of reused
 * Image layers and stores the area it used as its coordinate origin. DrawAccentPad reads that
 * stored area and the current zoom rate to redraw only the highlight layers, so its output lines
 * up only after Draw has run for that surface. Selections arrive through DataSelectSubject, refill
 * the highlight sets and, when rotation or flip changes, recompute the view angles and refit the
 * zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PAData;
using PAUIModule.Common;
using CustomControlLibrary;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Media.Imaging;
using Prism.Commands;
using System.ComponentModel;

namespace PAUIModule.DataBrowser
{
    /// <summary>PointViewer.xaml の相互作用ロジック</summary>
    public partial class PointViewer : UserControl
    {
        public PointViewer()
        {
            this.InitializeComponent();
            // The DataContext has to be set before any subscription, because ViewModel casts
            // DataContext and the event hookups below would fail on a null view model.
            this.DataContext = new VM();
            this.ViewModel.DrawEvent += this.ViewModel_DrawEvent;
            this.ViewModel.OnFitSize += this.ViewModel_OnFitSize;
            this.ViewModel.AccentPointChangedEvent += this.ViewModel_AccentPointChangedEvent;
            this.ViewModel.ClipEventExecuted += this.ViewModel_ClipEventExecuted;
            this.ViewModel.ViewerLayoutChanging += this.ViewModel_ViewerLayoutChanging;
            this.ViewModel.ViewerLayoutChanged += this.ViewModel_ViewerLayoutChanged;
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            // Both viewers share one handler, which fits the zoom once the viewer's template is
            // ready and its size can be measured.
            this.zoomViewerFront.TemplateApplyed += this.ZoomViewer_TemplateApplyed;
            this.zoomViewerBack.TemplateApplyed += this.ZoomViewer_TemplateApplyed;
            // Each viewer has its own zoom handler so that only the highlight layers of the
            // surface whose zoom changed are redrawn.
            this.zoomViewerFront.ZoomRateChanged += this.ZoomViewerFront_ZoomRateChanged;
            this.zoomViewerBack.ZoomRateChanged += this.ZoomViewerBack_ZoomRateChanged;
            // Runs after every handler is attached, so the first layout pass places the back
            // viewer in the grid and sets the range-keep mode of both viewers.
            this.ViewModel.UpdateViewerLayout();
        }

        /// <summary>
        /// Returns null if DataContext is ever replaced by an object that is not a VM.
        /// </summary>
        public VM ViewModel { get { return this.DataContext as VM; } }

        /// <summary>
        /// Display outline per surface; Draw overwrites its edges on every redraw, either with the
        /// padded point bounds or with the sheet outline.
        /// </summary>
        private DrawArea SheetArea_F = new DrawArea();
        private DrawArea SheetArea_B = new DrawArea();
        /// <summary>
        /// Canvas origin per surface, stored by Draw and read by DrawAccentPad so highlights land
        /// on the same spots as the pads; all edges are 0 until the first successful Draw.
        /// </summary>
        private DrawArea PointArea_F = new DrawArea();
        private DrawArea PointArea_B = new DrawArea();
        /// <summary>
        /// The Image layers are created once and reused. Draw re-adds them after clearing the
        /// canvas, and DrawAccentPad only swaps the Source of the accent layers, which are already
        /// on the canvas.
        /// </summary>
        private Image BoardImage_F = new Image();
        private Image BoardImage_B = new Image();
        private Image PadImage_F = new Image();
        private Image PadImage_B = new Image();
        private Image PadAccentImage_F = new Image();
        private Image PadAccentImage_B = new Image();
        /// <summary>
        /// Hole layers start hidden to match the view model's HideHoles default of true, since the
        /// PropertyChanged handler only reacts to later changes.
        /// </summary>
        private Image HoleImage_F = new Image() { Visibility = Visibility.Hidden };
        private Image HoleImage_B = new Image() { Visibility = Visibility.Hidden };
        private Image AccentCircleImage_F = new Image();
        private Image AccentCircleImage_B = new Image();

        private void ZoomViewer_TemplateApplyed(object sender, EventArgs e)
        {
            (sender as ZoomViewer)?.OptimizeZoomRate();
        }
        /// <summary>
        /// Each surface is redrawn on its own; a surface with no points is left with an empty
        /// canvas.
        /// </summary>
        private void ViewModel_DrawEvent(object sender, EventArgs ev)
        {
            this.Draw(PAData.eSurface.Front);
            this.Draw(PAData.eSurface.Back);
        }
        /// <summary>
        /// The outline width of the highlighted pads and the size of the accent circles are divided
        /// by the zoom rate, so they must be rebuilt whenever the zoom changes.
        /// </summary>
        private void ZoomViewerFront_ZoomRateChanged(object sender, EventArgs e)
        {
            this.DrawAccentPad(PAData.eSurface.Front);
        }
        private void ZoomViewerBack_ZoomRateChanged(object sender, EventArgs e)
        {
            this.DrawAccentPad(PAData.eSurface.Back);
        }
        /// <summary>
        /// Only visible viewers are fitted: Front fits only the front viewer, Back only the back
        /// viewer, and Both fits both.
        /// </summary>
        private void ViewModel_OnFitSize(object sender, EventArgs e)
        {
            if(this.ViewModel.DispSurface != eDispSurface.Back)
            {
                this.zoomViewerFront.OptimizeZoomRate();
            }
            if(this.ViewModel.DispSurface != eDispSurface.Front)
            {
                this.zoomViewerBack.OptimizeZoomRate();
            }
        }
        /// <summary>
        /// Only the highlight layers are rebuilt; the board, pad and hole layers are left
        /// untouched.
        /// </summary>
        private void ViewModel_AccentPointChangedEvent(object sender, EventArgs e)
        {
            this.DrawAccentPad(PAData.eSurface.Front);
            this.DrawAccentPad(PAData.eSurface.Back);
        }
        /// <summary>
        /// Takes no arguments to match the Action signature of ClipEventExecuted, and hands the
        /// clip element to the main window.
        /// </summary>
        private void ViewModel_ClipEventExecuted()
        {
            MainWindow.Main.ClipCopy(this.clip);
        }
        /// <summary>
        /// Runs before the grid sizes change. Horizontal puts the back viewer in row 0, column 1,
        /// beside the front viewer; Vertical puts it in row 1, column 0, below it.
        /// </summary>
        private void ViewModel_ViewerLayoutChanging(object sender, System.Windows.Controls.Orientation e)
        {
            if(e == System.Windows.Controls.Orientation.Horizontal)
            {
                Grid.SetRow(this.back, 0);
                Grid.SetColumn(this.back, 1);
            }
            else
            {
                Grid.SetRow(this.back, 1);
                Grid.SetColumn(this.back, 0);
            }
        }
        /// <summary>
        /// Setting RangeKeep to No before the layout pass lets the viewers resize without keeping
        /// a range. The range is then kept in width when side by side and in height when stacked.
        /// </summary>
        private void ViewModel_ViewerLayoutChanged(object sender, System.Windows.Controls.Orientation e)
        {
            this.zoomViewerFront.RangeKeep = eRangeKeep.No;
            this.zoomViewerBack.RangeKeep = eRangeKeep.No;
            this.zoomViewerFront.UpdateLayout();
            this.zoomViewerBack.UpdateLayout();
            if(e == System.Windows.Controls.Orientation.Horizontal)
            {
                this.zoomViewerFront.RangeKeep = eRangeKeep.Width;
                this.zoomViewerBack.RangeKeep = eRangeKeep.Width;
            }
            else
            {
                this.zoomViewerFront.RangeKeep = eRangeKeep.Height;
                this.zoomViewerBack.RangeKeep = eRangeKeep.Height;
            }
        }
        /// <summary>
        /// Copies view model settings onto the viewers and the hole layers; any property name other
        /// than the two handled here is ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
            case "MouseDragMode":
                this.zoomViewerFront.MouseDragMode = this.ViewModel.MouseDragMode;
                this.zoomViewerBack.MouseDragMode = this.ViewModel.MouseDragMode;
                break;
            case "HideHoles":
                if(this.HoleImage_F != null)
                {
                    this.HoleImage_F.Visibility = this.ViewModel.HideHoles ? Visibility.Hidden : Visibility.Visible;
                }
                if(this.HoleImage_B != null)
                {
                    this.HoleImage_B.Visibility = this.ViewModel.HideHoles ? Visibility.Hidden : Visibility.Visible;
                }
                break;
            }
        }

        /// <summary>
        /// Rebuilds one surface's canvas: it collects that surface's points, works out the canvas
        /// area and display outline, sizes the canvas, turns every point into pad and hole
        /// geometry, and stacks the board, pad, accent, hole and circle images before redrawing the
        /// highlights.
        /// </summary>
        private void Draw(PAData.eSurface Surface)
        {
            var CanvasEl = Surface == eSurface.Front ? this.canvasFront : this.canvasBack;
            // The canvas fields come from the XAML, so the method returns before clearing anything
            // if the named canvas is missing.
            if(CanvasEl == null) { return; }
            // Clearing comes first because each reused Image may have only one parent; adding one
            // that is still a child of this canvas would throw.
            CanvasEl.Children.Clear();

            // Passing false refreshes the angle and flip values without raising OnFitSize, so a
            // redraw keeps the current zoom.
            this.ViewModel.UpdateScaleAngle(false);
            var MainData = ViewModelBase.MainData;
            bool HasBack = MainData.HasBack;
            // Single-sided data always reads the front data set, but the points are still filtered
            // by Surface, so back-side points in that set appear only on the back canvas.
            var DataSet = MainData.GetAllDataSet(HasBack ? Surface : eSurface.Front);
            var Points = DataSet.GetPointDataAll().Where(e => e.Surface == Surface).ToList();
            // With no points the canvas stays empty, while the stored area and the canvas size
            // keep their previous values and the highlights are not redrawn.
            if(!Points.Any()) { return; }
            // Bounding box of the points in absolute coordinates, with Y pointing up, so Top is
            // the largest Y and Bottom the smallest.
            DrawArea PointArea = new DrawArea();
            PointArea.Left = Points.Min(e => e.X_Abs);
            PointArea.Right = Points.Max(e => e.X_Abs);
            PointArea.Bottom = Points.Min(e => e.Y_Abs);
            PointArea.Top = Points.Max(e => e.Y_Abs);
            DrawArea DispArea = Surface == eSurface.Front ? this.SheetArea_F : this.SheetArea_B;
            var Sheet = DataSet.GetSheetData();
            switch(this.ViewModel.OutlineType)
            {
            // Pads every side by 1/20 of the width or height, using integer division. For example,
            // points with X from 0 to 100000 give a width of 100000 and a margin of 5000, so Left
            // becomes -5000 and Right 105000. Extents under 20 get no margin.
            case VM.eOutlineType.IncludePoints:
                {
                    var Width = (int)PointArea.Width;
                    var Height = (int)PointArea.Height;
                    PointArea.Left -= Width / 20;
                    PointArea.Right += Width / 20;
                    PointArea.Bottom -= Height / 20;
                    PointArea.Top += Height / 20;
                    DispArea.Left = PointArea.Left;
                    DispArea.Right = PointArea.Right;
                    DispArea.Bottom = PointArea.Bottom;
                    DispArea.Top = PointArea.Top;
                }
                break;
            // The display outline is the sheet, and the canvas area grows to cover both the sheet
            // and the points, so pads outside the sheet still fit on the canvas.
            case VM.eOutlineType.BoardSize:
                DispArea.Left = Sheet.SheetLeft;
                DispArea.Right = Sheet.SheetRight;
                DispArea.Bottom = Sheet.SheetBottom;
                DispArea.Top = Sheet.SheetTop;
                PointArea.Left = Math.Min(PointArea.Left, DispArea.Left);
                PointArea.Right = Math.Max(PointArea.Right, DispArea.Right);
                PointArea.Bottom = Math.Min(PointArea.Bottom, DispArea.Bottom);
                PointArea.Top = Math.Max(PointArea.Top, DispArea.Top);
                break;
            // Any outline type without a case here throws, so new enum values need a branch.
            default: throw new InvalidOperationException();
            }

            // Canvas size is the area in absolute units divided by 10000; in the example above,
            // 110000 wide becomes 11.0. Width is clamped at 0 for an inverted area.
            CanvasEl.Width = PointArea.Width / 1000.0 / 10.0;
            CanvasEl.Height = PointArea.Height / 1000.0 / 10.0;
            // Stored so that DrawAccentPad uses the same origin and its highlights overlay these
            // pads.
            if(Surface == eSurface.Front) { this.PointArea_F = PointArea; } else { this.PointArea_B = PointArea; }

            GeometryGroup PadGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
            GeometryGroup HoleGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
            foreach(var Point in Points)
            {
                // The rotation of the point's block decides whether the pad's X and Y dimensions
                // are swapped.
                var Rotate = DataSet.GetBlockData(Point.AssignedBlockNum).Rotate;
                Geometry PadEl, HoleEl;
                GetGeometry(Point, Rotate, PointArea, this.ViewModel.DefaultPadSize_subu, out PadEl, out HoleEl);
                if(PadEl != null) { PadGeometry.Children.Add(PadEl); }
                if(HoleEl != null) { HoleGeometry.Children.Add(HoleEl); }
            }

            // The transparent frame spans the whole canvas from 0,0 and is drawn into every layer,
            // so all layers, drawn with Stretch.None, share one size and stack in line.
            GeometryDrawing Frame = this.GetFrame(Surface);
            // The outline rectangle is offset from the canvas origin, with Y negated because
            // canvas Y grows downward. With IncludePoints the two areas are equal, so the
            // rectangle fills the canvas from 0,0.
            var RectGeometry = new RectangleGeometry(new Rect(((DispArea.Left - PointArea.Left) / 1000.0 / 10.0),
                                                              -((DispArea.Top - PointArea.Top) / 1000.0 / 10.0),
                                                              DispArea.Width / 1000.0 / 10.0, 
                                                              DispArea.Height / 1000.0 / 10.0));
            var BackColor = new SolidColorBrush(Color.FromRgb(0x35, 0x80, 0x00));
            var Brush = new SolidColorBrush(Color.FromRgb(255, 201, 0));
            var BoardImageSource = this.DrawGeometry(RectGeometry, BackColor, null, Frame);
            var BoardImage = Surface == eSurface.Front ? this.BoardImage_F : this.BoardImage_B;
            BoardImage.Source = BoardImageSource;
            BoardImage.Stretch = Stretch.None;
            // Children drawn later sit on top. The order is board, pads, accent pads, holes, then
            // accent circles, so holes still show through highlighted pads.
            CanvasEl.Children.Add(BoardImage);

            var PadImageSource = this.DrawGeometry(PadGeometry, Brush, null, Frame);
            var PadImage = Surface == eSurface.Front ? this.PadImage_F : this.PadImage_B;
            PadImage.Source = PadImageSource;
            PadImage.Stretch = Stretch.None;
            CanvasEl.Children.Add(PadImage);
            // Added without a new Source here; DrawAccentPad at the end of this method fills it.
            var PadAccentImage = Surface == eSurface.Front ? this.PadAccentImage_F : this.PadAccentImage_B;
            CanvasEl.Children.Add(PadAccentImage);

            var HoleImageSource = this.DrawGeometry(HoleGeometry, new SolidColorBrush(Color.FromRgb(0x14, 0x14, 0x14)), null, Frame);
            var HoleImage = Surface == eSurface.Front ? this.HoleImage_F : this.HoleImage_B;
            HoleImage.Source = HoleImageSource;
            HoleImage.Stretch = Stretch.None;
            // Adding the hole layer keeps its current Visibility, which the HideHoles property
            // sets.
            CanvasEl.Children.Add(HoleImage);

            var AccentCircleImage = Surface == eSurface.Front ? this.AccentCircleImage_F : this.AccentCircleImage_B;
            CanvasEl.Children.Add(AccentCircleImage);

            // The highlights are rebuilt last, against the area and canvas size just set.
            this.DrawAccentPad(Surface);
        }
        /// <summary>
        /// Rebuilds one surface's highlighted pads and accent circles from the view model's
        /// highlight set. Point numbers for which GetPointData returns null are dropped, as are
        /// points of the other surface; positions use the area stored by the last Draw.
        /// </summary>
        private void DrawAccentPad(PAData.eSurface Surface)
        {
            var MainData = ViewModelBase.MainData;
            bool HasBack = MainData.HasBack;
            var DataSet = MainData.GetAllDataSet(HasBack ? Surface : eSurface.Front);
            // The zoom rate of the matching viewer is used to keep line widths and circle sizes
            // constant on screen.
            double ZoomRate = (Surface == eSurface.Front ? this.zoomViewerFront : this.zoomViewerBack).ZoomRate;
            var Points = (Surface == eSurface.Front ? this.ViewModel.AccentPoints_F : this.ViewModel.AccentPoints_B).Select(e => DataSet.GetPointData(e)).Where(e => e != null).Where(e => e.Surface == Surface).ToList();
            DrawArea DispArea = Surface == eSurface.Front ? this.PointArea_F : this.PointArea_B;
            GeometryGroup PadGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
            foreach(var Point in Points)
            {
                var Rotate = DataSet.GetBlockData(Point.AssignedBlockNum).Rotate;
                Geometry PadEl, HoleEl;
                GetGeometry(Point, Rotate, DispArea, this.ViewModel.DefaultPadSize_subu, out PadEl, out HoleEl);
                if(PadEl != null) { PadGeometry.Children.Add(PadEl); }
            }
            // The outline width is min(0.1, 1/zoom): at zoom 4 it stays 0.1 canvas units, while at
            // zoom 20 it becomes 0.05, which is one screen unit. FindResource throws if the
            // HighlightBrush key cannot be found.
            var PadAccentImageSource = this.DrawGeometry(PadGeometry, this.FindResource("HighlightBrush") as SolidColorBrush, new Pen(new SolidColorBrush(Color.FromRgb(0x14, 0x14, 0x14)), Math.Min(0.1, 1.0 / ZoomRate) ), this.GetFrame(Surface));
            var PadAccentImage = Surface == eSurface.Front ? this.PadAccentImage_F : this.PadAccentImage_B;
            PadAccentImage.Source = PadAccentImageSource;
            PadAccentImage.Stretch = Stretch.None;

            // The geometry variable is reused to collect the accent circles, one for each
            // highlighted point.
            PadGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
            foreach(var Point in Points)
            {
                Geometry AccentCircle;
                // Circles are 30 screen units across: at zoom 2 the diameter is 15 canvas units,
                // so the radius is 7.5.
                GetAccentCircleGeometry(Point, DispArea, ZoomRate, new Size(30,30), out AccentCircle);
                if(AccentCircle != null) { PadGeometry.Children.Add(AccentCircle); }
            }
            // A null brush draws only outlines; a pen width of 2/zoom keeps the stroke about 2
            // screen units wide at any zoom.
            var AccentCircleImageSource = this.DrawGeometry(PadGeometry, null, 
                    new Pen(Brushes.Crimson, 2.0 / ZoomRate), 
                    this.GetFrame(Surface));
            var AccentCircleImage = Surface == eSurface.Front ? this.AccentCircleImage_F : this.AccentCircleImage_B;
            AccentCircleImage.Source = AccentCircleImageSource;
            AccentCircleImage.Stretch = Stretch.None;
        }
        /// <summary>
        /// Builds the transparent full-canvas frame from the Width and Height that Draw set on the
        /// canvas, so the frame's size comes from the last Draw.
        /// </summary>
        private GeometryDrawing GetFrame(PAData.eSurface Surface)
        {
            switch(Surface)
            {
            case eSurface.Front: return new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, this.canvasFront.Width, this.canvasFront.Height)));
            case eSurface.Back: return new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, this.canvasBack.Width, this.canvasBack.Height)));
            default:throw new ArgumentOutOfRangeException(nameof(Surface));
            }
        }
        /// <summary>
        /// Turns one point into canvas geometry. Both pad dimensions above 0 give a rectangle, with
        /// an optional round hole. Only PadDimX above 0 gives a circle of that diameter, with an
        /// optional hole. Anything else gives a DefaultDim square with no hole, including PadDimY
        /// alone.
        /// </summary>
        private static void GetGeometry(PointData Point, eRotation Rotate, DrawArea Area, uint DefaultDim, out Geometry Pad, out Geometry Hole)
        {
            Pad = null;
            Hole = null;
            // UpLeft and Right are quarter turns (270 and 90 degrees in UpdateScaleAngle), so the
            // pad's width and height are swapped for them.
            bool IsHorizontal = (Rotate == eRotation.UpLeft || Rotate == eRotation.Right);
            // Position is relative to Area's left and top, divided by 10000, with Y negated: a
            // point at Area.Top gives Y = 0, and one 10000 units lower gives Y = 1.0.
            double X = (Point.X_Abs - Area.Left) / 1000.0 / 10.0, Y = -(Point.Y_Abs - Area.Top) / 1000.0 / 10.0;
            if(Point.PadDimX > 0 && Point.PadDimY > 0)
            {
                var PaperEl = new RectangleGeometry();
                // Pad sizes are divided by 1000. For example, PadDimX 2000 and PadDimY 1000 on a
                // horizontal block give W 1.0 and H 2.0, centered on X, Y.
                double W = (IsHorizontal ? Point.PadDimY : Point.PadDimX) / 1000.0, H = (IsHorizontal ? Point.PadDimX : Point.PadDimY) / 1000.0;
                PaperEl.Rect = new Rect(X - W / 2, Y - H / 2, W, H);
                Pad = PaperEl;

                if(Point.ViaDim > 0)
                {
                    var HoleEl = new EllipseGeometry();
                    var HoleDiameter = Point.ViaDim / 1000.0;
                    HoleEl.RadiusX = HoleDiameter / 2;
                    HoleEl.RadiusY = HoleDiameter / 2;
                    HoleEl.Center = new Point(X, Y);
                    Hole = HoleEl;
                }
            }
            else if(Point.PadDimX > 0)
            {
                var PaperEl = new EllipseGeometry();
                var PaperDiameter = Point.PadDimX / 1000.0;
                PaperEl.RadiusX = PaperDiameter / 2;
                PaperEl.RadiusY = PaperDiameter / 2;
                PaperEl.Center = new Point(X, Y);
                Pad = PaperEl;
                if(Point.ViaDim > 0)
                {
                    PaperEl = new EllipseGeometry();
                    PaperDiameter = Point.ViaDim / 1000.0;
                    PaperEl.RadiusX = PaperDiameter / 2;
                    PaperEl.RadiusY = PaperDiameter / 2;
                    PaperEl.Center = new Point(X, Y);
                    Hole = PaperEl;
                }
            }
            else
            {
                var PaperEl = new RectangleGeometry();
                // With the default pad size of 0.05, DefaultDim is 500, so the square is 0.5 by
                // 0.5.
                double W = DefaultDim / 1000.0, H = DefaultDim / 1000.0;
                PaperEl.Rect = new Rect(X - W / 2, Y - H / 2, W, H);
                Pad = PaperEl;
            }
        }
        /// <summary>
        /// Builds an ellipse at the point, sized in screen units divided by the zoom rate; negative
        /// sizes are clamped to 0. The Area must be the same one used for the pads so the circle is
        /// centered on its pad.
        /// </summary>
        private static void GetAccentCircleGeometry(PointData Point, DrawArea Area, double ZoomRate, Size AbsSize, out Geometry Geo)
        {
            Geo = null;
            double X = (Point.X_Abs - Area.Left) / 1000.0 / 10.0, Y = -(Point.Y_Abs - Area.Top) / 1000.0 / 10.0;
            double SizeW = Math.Max(0, AbsSize.Width) / ZoomRate, SizeH = Math.Max(0, AbsSize.Height) / ZoomRate;
            var CircleEl = new EllipseGeometry();
            CircleEl.Center = new Point(X, Y);
            CircleEl.RadiusX = SizeW / 2;
            CircleEl.RadiusY = SizeH / 2;
            Geo = CircleEl;
        }
        /// <summary>
        /// Draws the frame first and clips to its geometry, so shapes reaching past the canvas are
        /// cut and the image always has the canvas's size. Freezing makes the image immutable, so
        /// each redraw builds a new one.
        /// </summary>
        private DrawingImage DrawGeometry(Geometry geo, Brush brush, Pen pen, GeometryDrawing frame)
        {
            var draw = new DrawingGroup();
            draw.Children.Add(frame);
            draw.ClipGeometry = frame.Geometry;

            var Drawing = new GeometryDrawing();
            Drawing.Geometry = geo;
            Drawing.Brush = brush;
            Drawing.Pen = pen;
            draw.Children.Add(Drawing);
            var DrawImage = new DrawingImage(draw);
            DrawImage.Freeze();
            return DrawImage;
        }
        /// <summary>
        /// A rectangle with Y pointing up; Width and Height are clamped at 0 when the edges are
        /// inverted.
        /// </summary>
        private class DrawArea
        {
            public uint Width { get { return (uint)Math.Max(0, this.Right - this.Left); } }
            public uint Height { get { return (uint)Math.Max(0, this.Top - this.Bottom); } }
            public int Top { get; set; }
            public int Bottom { get; set; }
            public int Left { get; set; }
            public int Right { get; set; }
        }

        /// <summary>
        /// Holds the viewer settings, the current selection and the highlight sets; it draws
        /// nothing itself and drives the control only through its events.
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            private decimal _DefaultPadSize = 0.05m;
            public decimal DefaultPadSize
            {
                get { return this._DefaultPadSize; }
                set { this.SetProperty(ref this._DefaultPadSize, value); }
            }
            /// <summary>
            /// Converts the decimal pad size to absolute units by multiplying by 10000 (0.05 gives
            /// 500); the uint cast drops any fraction.
            /// </summary>
            public uint DefaultPadSize_subu { get { return (uint)(this.DefaultPadSize * 1000.0m * 10.0m); } }
            public enum eOutlineType
            {
                IncludePoints,
                BoardSize
            }
            /// <summary>
            /// Defaults to IncludePoints, the first enum value.
            /// </summary>
            private eOutlineType _OutlineType;
            public eOutlineType OutlineType
            {
                get { return this._OutlineType; }
                set { this.SetProperty(ref this._OutlineType, value); }
            }
            /// <summary>
            /// Selections published on this subject are handled by DataSelect_DataSelected,
            /// subscribed in the constructor.
            /// </summary>
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
            public VM() : base()
            {
                this.DataSelect.DataSelected += this.DataSelect_DataSelected;
            }
            /// <summary>
            /// The setter relays out the viewers and notifies ShowOrientation, which is derived
            /// from this value; both run on every set, even when the value is unchanged.
            /// </summary>
            private eDispSurface _DispSurface = eDispSurface.Both;
            public eDispSurface DispSurface
            {
                get { return this._DispSurface; }
                set
                {
                    this.SetProperty(ref this._DispSurface, value);
                    this.UpdateViewerLayout();
                    this.RaisePropertyChanged(nameof(this.ShowOrientation));
                }
            }
            private System.Windows.Controls.Orientation _Orientation;
            /// <summary>
            /// Every set relays out the viewers, moving the back viewer and resetting the grid
            /// sizes.
            /// </summary>
            public System.Windows.Controls.Orientation Orientation
            {
                get { return this._Orientation; }
                set
                {
                    this.SetProperty(ref this._Orientation, value);
                    this.UpdateViewerLayout();
                }
            }
            /// <summary>
            /// The four grid lengths are set only by UpdateViewerLayout: 1* for a visible viewer
            /// and 0 for a hidden one or for the unused row or column.
            /// </summary>
            private GridLength _FrontWidth = new GridLength(1, GridUnitType.Star);
            public GridLength FrontWidth
            {
                get { return this._FrontWidth; }
                set { this.SetProperty(ref this._FrontWidth, value); }
            }
            private GridLength _BackWidth = new GridLength(1, GridUnitType.Star);
            public GridLength BackWidth
            {
                get { return this._BackWidth; }
                set { this.SetProperty(ref this._BackWidth, value); }
            }
            private GridLength _FrontHeight = new GridLength(1, GridUnitType.Star);
            public GridLength FrontHeight
            {
                get { return this._FrontHeight; }
                set { this.SetProperty(ref this._FrontHeight, value); }
            }
            private GridLength _BackHeight = new GridLength(1, GridUnitType.Star);
            public GridLength BackHeight
            {
                get { return this._BackHeight; }
                set { this.SetProperty(ref this._BackHeight, value); }
            }
            /// <summary>
            /// The orientation choice matters only while both surfaces are shown.
            /// </summary>
            public bool ShowOrientation { get { return eDispSurface.Both == this.DispSurface; } }
            public event EventHandler DrawEvent;
            public event EventHandler AccentPointChangedEvent;
            public event EventHandler OnFitSize;
            public event Action ClipEventExecuted;
            public event EventHandler<System.Windows.Controls.Orientation> ViewerLayoutChanging;
            public event EventHandler<System.Windows.Controls.Orientation> ViewerLayoutChanged;
            /// <summary>
            /// The pre-scales mirror the back view according to the data's configured flip
            /// direction when back data exists. The angles come from the selected rotation, with
            /// UpRight when nothing is selected, and the back scales come from the selected flip.
            /// Rotations outside the four cases leave both angles as they were.
            /// </summary>
            public void UpdateScaleAngle(bool FitSize = true)
            {
                this.PrebScaleX_B = 1.0;
                this.PrebScaleY_B = 1.0;
                if(ViewModelBase.MainData.HasBack)
                {
                    // LeftRight mirrors X and UpsideDown mirrors Y; any other value leaves both
                    // pre-scales at 1.
                    var FlipDir = ViewModelBase.MainData.DataConfig.RevFlipDirection;
                    switch(FlipDir)
                    {
                    case eFlipDirection.LeftRight: this.PrebScaleX_B = -1; break;
                    case eFlipDirection.UpsideDown: this.PrebScaleY_B = -1; break;
                    }
                }

                var Rotate = this.NowSelected?.Rotation ?? eRotation.UpRight;
                switch(Rotate)
                {
                case eRotation.UpRight:
                    this.Angle_F = 0;
                    this.Angle_B = 0;
                    break;
                case eRotation.UpLeft:
                    this.Angle_F = 270;
                    this.Angle_B = 270;
                    break;
                case eRotation.DownLeft:
                    this.Angle_F = 180;
                    this.Angle_B = 180;
                    break;
                case eRotation.Right:
                    this.Angle_F = 90;
                    this.Angle_B = 90;
                    break;
                }

                // Reset before applying, so a flip from the previous selection does not carry
                // over.
                this.ScaleX_B = 1;
                this.ScaleY_B = 1;
                var FlipDirection = this.NowSelected?.FlipDirection ?? eFlipDirection.None;
                switch(FlipDirection)
                {
                case eFlipDirection.LeftRight:
                    this.ScaleX_B = -1;
                    break;
                case eFlipDirection.UpsideDown:
                    this.ScaleY_B = -1;
                    break;
                case eFlipDirection.None:
                    break;
                }
                // Draw passes false so that redrawing keeps the zoom; selection changes use the
                // default and refit.
                if(FitSize)
                {
                    this.OnFitSize?.Invoke(this, EventArgs.Empty);
                }
            }
            private double _Angle_F;
            public double Angle_F
            {
                get { return this._Angle_F; }
                set { this.SetProperty(ref this._Angle_F, value); }
            }
            private double _PrebScaleX_B = 1;
            public double PrebScaleX_B
            {
                get { return this._PrebScaleX_B; }
                set { this.SetProperty(ref this._PrebScaleX_B, value); }
            }
            private double _PrebScaleY_B = 1;
            public double PrebScaleY_B
            {
                get { return this._PrebScaleY_B; }
                set { this.SetProperty(ref this._PrebScaleY_B, value); }
            }
            private double _ScaleX_B = 1;
            public double ScaleX_B
            {
                get { return this._ScaleX_B; }
                set { this.SetProperty(ref this._ScaleX_B, value); }
            }
            private double _ScaleY_B = 1;
            public double ScaleY_B
            {
                get { return this._ScaleY_B; }
                set { this.SetProperty(ref this._ScaleY_B, value); }
            }
            private double _Angle_B;
            public double Angle_B
            {
                get { return this._Angle_B; }
                set { this.SetProperty(ref this._Angle_B, value); }
            }
            private bool _HideHoles = true;
            public bool HideHoles
            {
                get { return this._HideHoles; }
                set { this.SetProperty(ref this._HideHoles, value); }
            }
            private eMouseDragMode _MouseDragMode;
            public eMouseDragMode MouseDragMode
            {
                get { return this._MouseDragMode; }
                set { this.SetProperty(ref this._MouseDragMode, value); }
            }
            /// <summary>
            /// A clone of the last selection, null until the first one arrives, in which case
            /// UpdateScaleAngle falls back to UpRight and no flip.
            /// </summary>
            private DataSelectParameter.Select NowSelected;
            /// <summary>
            /// HashSets collapse duplicate point numbers; only read-only enumerations are exposed,
            /// and DataSet.GetPointData resolves them when drawing.
            /// </summary>
            private readonly HashSet<uint> _AccentPoints_F = new HashSet<uint>();
            public IEnumerable<uint> AccentPoints_F { get { return this._AccentPoints_F; } }
            private readonly HashSet<uint> _AccentPoints_B = new HashSet<uint>();
            public IEnumerable<uint> AccentPoints_B { get { return this._AccentPoints_B; } }

            #region Command
            /// <summary>
            /// Each command is created on first access and then reused, so bindings keep the same
            /// instance.
            /// </summary>
            private DelegateCommand _RedrawCommand;
            public DelegateCommand RedrawCommand
            {
                get
                {
                    return this._RedrawCommand ??
                         (this._RedrawCommand = new DelegateCommand(this.ExecuteRedrawCommand, this.CanExecuteRedrawCommand));
                }
            }
            /// <summary>
            /// Only raises DrawEvent; the control does the actual drawing for both surfaces.
            /// </summary>
            private void ExecuteRedrawCommand()
            {
                this.Draw();
            }
            private bool CanExecuteRedrawCommand()
            {
                return true;
            }
            private DelegateCommand _FitSizeCommand;
            public DelegateCommand FitSizeCommand
            {
                get
                {
                    return this._FitSizeCommand ??
                         (this._FitSizeCommand = new DelegateCommand(this.ExecuteFitSizeCommand, this.CanExecuteFitSizeCommand));
                }
            }
            private void ExecuteFitSizeCommand()
            {
                this.OnFitSize?.Invoke(this, EventArgs.Empty);
            }
            private bool CanExecuteFitSizeCommand()
            {
                return true;
            }
            private DelegateCommand _ClipCommand;
            public DelegateCommand ClipCommand
            {
                get
                {
                    return this._ClipCommand ??
                         (this._ClipCommand = new DelegateCommand(this.ExecuteClipCommand));
                }
            }
            private void ExecuteClipCommand()
            {
                this.ClipEventExecuted?.Invoke();
            }
            #endregion

            /// <summary>
            /// Stores a clone of the selection, looks up its step, refills the highlight sets from
            /// the step's points and raises AccentPointChangedEvent. The clone is stored before the
            /// step check, so an unknown step still changes NowSelected.
            /// </summary>
            private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
            {
                var OldSelect = this.NowSelected;
                this.NowSelected = Parameter.Clone();
                var MainData = ViewModelBase.MainData;
                var DataSet = MainData.GetAllDataSet(MainData.HasBack ? Parameter.Surface : eSurface.Front);
                var Step = DataSet.GetStepData(Parameter.StepNum_AllAbs);
                // An unknown step returns early, keeping the previous highlights and raising no
                // event.
                if(Step == null) { return; }
                this._AccentPoints_F.Clear();
                this._AccentPoints_B.Clear();
                // With back data only the selected surface's set is filled and the other stays
                // empty. Without it, every point of the step is split by its own surface, and any
                // surface other than Front goes to the back set.
                if(MainData.HasBack)
                {
                    var Points = Step.GetPointPotAll().Select(e => DataSet.GetPointData(Step.GetPointNum_Abs(e))).Where(e => e.Surface == Parameter.Surface).ToList();
                    var AccentPoints = Parameter.Surface == eSurface.Front ? this._AccentPoints_F : this._AccentPoints_B;
                    foreach(var Point in Points)
                    {
                        AccentPoints.Add(Point.PointNum_Abs);
                    }
                }
                else
                {
                    var Points = Step.GetPointPotAll().ToList().Select(e => DataSet.GetPointData(Step.GetPointNum_Abs(e))).ToList();
                    foreach(var Point in Points)
                    {
                        switch(Point.Surface)
                        {
                        case eSurface.Front: this._AccentPoints_F.Add(Point.PointNum_Abs); break;
                        default: this._AccentPoints_B.Add(Point.PointNum_Abs); break;
                        }
                    }
                }
                this.AccentPointChangedEvent?.Invoke(this, EventArgs.Empty);
                // On the first selection OldSelect is null, so the test is true and angles are
                // computed and the zoom refitted. After that, refitting happens only when rotation
                // or flip changes.
                if(OldSelect?.Rotation != Parameter.Rotation || OldSelect?.FlipDirection != Parameter.FlipDirection)
                {
                    this.UpdateScaleAngle();
                }
            }

            private void Draw()
            {
                this.DrawEvent?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// ViewerLayoutChanging fires before the grid sizes change so the back viewer is moved
            /// first, and ViewerLayoutChanged fires after so the viewers measure their new sizes.
            /// For example, Horizontal with Front gives FrontWidth 1*, BackWidth 0, FrontHeight 1*
            /// and BackHeight 0.
            /// </summary>
            public void UpdateViewerLayout()
            {
                this.ViewerLayoutChanging?.Invoke(this, this.Orientation);
                if(this.Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    this.FrontWidth = this.DispSurface != eDispSurface.Back ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                    this.BackWidth = this.DispSurface != eDispSurface.Front ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                    this.FrontHeight = new GridLength(1, GridUnitType.Star);
                    this.BackHeight = new GridLength(0);
                }
                else
                {
                    // When stacked, the back viewer sits in column 0 with the front one, so the
                    // second column gets width 0 and visibility is set through the row heights.
                    this.FrontWidth = new GridLength(1, GridUnitType.Star);
                    this.BackWidth = new GridLength(0);
                    this.FrontHeight = this.DispSurface != eDispSurface.Back ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                    this.BackHeight = this.DispSurface != eDispSurface.Front ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
                }
                this.ViewerLayoutChanged?.Invoke(this, this.Orientation);
            }
            /// <summary>
            /// Only updates that report changed test data trigger a redraw and zoom fit; all other
            /// updates are ignored.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                if(Param.IsTestDataUpdated)
                {
                    this.Draw();
                    this.ExecuteFitSizeCommand();
                }
            }
        }
        /// <summary>
        /// Chooses which viewers get grid space; Both also enables the orientation choice.
        /// </summary>
        public enum eDispSurface
        {
            Front,
            Back,
            Both
        }
    }
}
