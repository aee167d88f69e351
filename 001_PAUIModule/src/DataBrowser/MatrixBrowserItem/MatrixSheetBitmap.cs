/*
 * Lays out a grid of ColorMatrix children on a Canvas, keyed by (column, row), with sheet and
 * piece borders, padding and spacing taken from a MatrixFrameInfo. SetData adds new cells or
 * updates existing ones and then calls Resize. Resize runs Reallocate, which finds each column's
 * widest and each row's tallest cell and places every child, then sets the canvas size and redraws
 * the frame background. SetMarker stores the position of the first element that matches a
 * predicate, and Reallocate places a triangle marker on it. Rotation and FlipDirection rebuild a
 * LayoutTransform for the sheet and a counter-transform for the marker. Selection events from the
 * cells are passed on through DataSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    class MatrixSheetBitmap<T> : Canvas, IMatrixBrowsable, IMatrixSheet, IHasRotation
    {
        /// <summary>
        /// Keyed by column or row index, these hold the largest ExpectedSize of any cell in that
        /// column or row. Reallocate rebuilds them on every call.
        /// </summary>
        readonly Dictionary<int, double> ColWidth = new Dictionary<int, double>();
        readonly Dictionary<int, double> RowHeight = new Dictionary<int, double>();
        /// <summary>
        /// Left and top offsets of each column's and row's content area, after the borders and
        /// padding in front of it.
        /// </summary>
        readonly Dictionary<int, double> ColX = new Dictionary<int, double>();
        readonly Dictionary<int, double> RowY = new Dictionary<int, double>();
        /// <summary>
        /// The key's X is the column and its Y is the row, matching the order of the arguments to
        /// SetData.
        /// </summary>
        readonly Dictionary<PAData.Common.IntPoint, MatrixCell> MatrixSets = new Dictionary<PAData.Common.IntPoint, MatrixCell>();
        readonly Image BackgroundImage = new Image();
        readonly Viewbox Marker;


        public uint ResultID { get; set; }
        public event EventHandler<T> DataSelected;

        /// <summary>
        /// Setting a different value triggers Resize. Reallocate then pushes the zoom to every cell
        /// before it measures them.
        /// </summary>
        public int DigitalZoom
        {
            get => _DigitalZoom;
            set
            {
                bool changed = _DigitalZoom != value;
                _DigitalZoom = value;
                if (changed) Resize();
            }
        }
        int _DigitalZoom = 1;

        /// <summary>
        /// The canvas's own Width and Height stay unrotated. Because rotation is applied as a
        /// LayoutTransform, the outer size swaps its sides for 90 and 270 degrees. Any undefined
        /// rotation value throws.
        /// </summary>
        public System.Windows.Size ExpectedSize
        {
            get
            {
                Size size = ExpectedSize_NoRotation;
                switch (Rotation)
                {
                    case PAData.eRotation.Degrees0:
                    case PAData.eRotation.Degrees180:
                        return size;
                    case PAData.eRotation.Degrees90:
                    case PAData.eRotation.Degrees270:
                        return new Size(size.Height, size.Width);
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        public System.Windows.Size ExpectedOriginalSize => ExpectedSize;

        /// <summary>
        /// Example: two columns of width 100, sheet border 1 on each side, no sheet padding, piece
        /// border 1 and piece padding 2 on each side, and space 5 give 2 + 200 + (1+1+2+2)*2 + 5*1
        /// = 219.
        /// </summary>
        System.Windows.Size ExpectedSize_NoRotation
        {
            get
            {
                double width = 0;
                double height = 0;

                var frame = _FrameInfo;

                width += frame.SheetBorderThickness.Left + frame.SheetBorderThickness.Right;
                width += frame.SheetPadding.Left + frame.SheetPadding.Right;
                height += frame.SheetBorderThickness.Top + frame.SheetBorderThickness.Bottom;
                height += frame.SheetPadding.Top + frame.SheetPadding.Bottom;

                width += ColWidth.Values.Sum();
                height += RowHeight.Values.Sum();
                
                width += (frame.PieceBorderThickness.Left + frame.PieceBorderThickness.Right
                    + frame.PiecePadding.Left + frame.PiecePadding.Right) * ColWidth.Count();
                height += (frame.PieceBorderThickness.Top + frame.PieceBorderThickness.Bottom
                    + frame.PiecePadding.Top + frame.PiecePadding.Bottom) * RowHeight.Count();

                width += frame.PieceSpace * Math.Max(0, ColWidth.Count() - 1);
                height += frame.PieceSpace * Math.Max(0, RowHeight.Count() - 1);

                return new Size(width, height);
            }
        }

        public MatrixFrameInfo FrameInfo
        {
            get => _FrameInfo;
            // A null value is replaced with a default frame, so frame reads never see null.
            // Assigning here does not resize the sheet; SetFrame does.
            set => _FrameInfo = value != null ? value : new MatrixFrameInfo();
        }
        MatrixFrameInfo _FrameInfo = new MatrixFrameInfo();

        /// <summary>
        /// Each assignment rebuilds both transforms, even when the value has not changed.
        /// </summary>
        public PAData.eRotation Rotation
        {
            get => _Rotation;
            set
            {
                _Rotation = value;
                UpdateRotateAndFlip();
            }
        }
        PAData.eRotation _Rotation;
        public PAData.eFlipDirection FlipDirection
        {
            get => _FlipDirection;
            set
            {
                _FlipDirection = value;
                UpdateRotateAndFlip();
            }
        }
        PAData.eFlipDirection _FlipDirection;

        /// <summary>
        /// The marker is a child of this canvas, so it inherits the layout transform. Its own group
        /// applies the same mirror and then the opposite rotation, which is the reverse of the
        /// layout sequence. The two cancel in orientation, so the marker keeps its screen
        /// orientation while it follows its element.
        /// </summary>
        private void UpdateRotateAndFlip()
        {
            TransformGroup layout = new TransformGroup() { Children = new TransformCollection() };
            TransformGroup marker = new TransformGroup() { Children = new TransformCollection() };

            switch (Rotation)
            {
                case PAData.eRotation.Degrees0:
                    break;
                case PAData.eRotation.Degrees90:
                    layout.Children.Add(new RotateTransform(-90));
                    break;
                case PAData.eRotation.Degrees180:
                    layout.Children.Add(new RotateTransform(180));
                    break;
                case PAData.eRotation.Degrees270:
                    layout.Children.Add(new RotateTransform(90));
                    break;
                default:
                    throw new NotImplementedException();
            }
            switch (FlipDirection)
            {
                case PAData.eFlipDirection.None:
                    break;
                case PAData.eFlipDirection.UpDown:
                    layout.Children.Add(new ScaleTransform(-1, 1));
                    marker.Children.Add(new ScaleTransform(-1, 1));
                    break;
                case PAData.eFlipDirection.LeftRight:
                    layout.Children.Add(new ScaleTransform(1, -1));
                    marker.Children.Add(new ScaleTransform(1, -1));
                    break;
                default:
                    break;
            }
            switch (Rotation)
            {
                case PAData.eRotation.Degrees0:
                    break;
                case PAData.eRotation.Degrees90:
                    marker.Children.Add(new RotateTransform(90));
                    break;
                case PAData.eRotation.Degrees180:
                    marker.Children.Add(new RotateTransform(-180));
                    break;
                case PAData.eRotation.Degrees270:
                    marker.Children.Add(new RotateTransform(-90));
                    break;
                default:
                    throw new NotImplementedException();
            }
            LayoutTransform = layout;
            Marker.RenderTransform = marker;
        }

        /// <summary>
        /// NearestNeighbor keeps zoomed elements as sharp blocks instead of blurring them.
        /// FindResource throws if the two brush keys cannot be resolved from this element.
        /// </summary>
        public MatrixSheetBitmap()
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            Marker = new Viewbox() { IsHitTestVisible = false };
            var marker = new Polygon();
            marker.Points = new PointCollection() { new Point(0, 0), new Point(20, 60), new Point(60, 20), new Point(0, 0) };
            marker.Fill = this.FindResource("HighlightBrush") as SolidColorBrush;
            marker.Stroke = this.FindResource("HighlightAccent1Brush") as SolidColorBrush;
            marker.Width = 60;
            marker.Height = 60;
            marker.Opacity = 0.75;
            marker.RenderTransform = new RotateTransform(-135);
            Marker.Child = marker;
            // The Z index of 1 keeps the marker above the cell children and the background image.
            SetZIndex(Marker, 1);
            // Clear adds the background image and the marker as the first children, so they must
            // exist before any cell is added.
            Clear();
        }

        /// <summary>
        /// Resize runs once after all cells are set, which is why the per-cell overload does not
        /// resize. If the same (column, row) appears twice, the later entry updates the cell
        /// created by the earlier one.
        /// </summary>
        public void SetData(IEnumerable<Tuple<int, int, T[,]>> Ms, bool ClearDisp)
        {
            foreach (var M in Ms.ToList())
                SetData(M.Item1, M.Item2, M.Item3, ClearDisp);
            Resize();
        }
        /// <summary>
        /// An existing cell keeps its ColorMatrix and only receives the new data. A new cell gets a
        /// ColorMatrix that is subscribed to selection and added to Children. Cells are removed
        /// only by Clear.
        /// </summary>
        void SetData(int Col, int Row, T[,] Data, bool ClearDisp)
        {
            PAData.Common.IntPoint P = new PAData.Common.IntPoint(Col, Row);
            if (MatrixSets.ContainsKey(P))
            {
                MatrixSets[P].Matrix.SetData(Data, ClearDisp);
            }
            else
            {
                ColorMatrix<T> Matrix = new ColorMatrix<T>(Data);
                Matrix.DataSelected += Matrix_DataSelected;
                MatrixSets.Add(P, new MatrixCell(Matrix, Col, Row));
                Children.Add(Matrix);
            }
        }
        /// <summary>
        /// Scans the cells in dictionary order and each matrix row by row, stopping at the first
        /// match, so only one element can be marked. A cell with null data is skipped because
        /// Height() returns 0 for it.
        /// </summary>
        public void SetMarker(Func<T, bool> SelectFunc)
        {
            bool Matched = false;
            PAData.Common.IntPoint celIndex=default, dataIndex= default;
            foreach(var Cell in MatrixSets)
            {
                var Matrix = Cell.Value.Matrix.Data;
                for(int y=0; y<Matrix.Height(); ++y)
                {
                    for(int x =0; x<Matrix.Width(); ++x)
                    {
                        if(SelectFunc(Matrix[y,x]))
                        {
                            Matched = true;
                            celIndex = new PAData.Common.IntPoint(Cell.Value.Column, Cell.Value.Row);
                            dataIndex = new PAData.Common.IntPoint(x, y);
                            break;
                        }
                    }
                    if (Matched) break;
                }
                if (Matched) break;
            }
            if(!Matched)
            {
                ClearMarker();
                return;
            }
            MarkerPosition = new MatrixPosition(celIndex, dataIndex);
            // Reallocate is what positions the marker and makes it visible for the new position.
            Reallocate();
        }
        /// <summary>
        /// Once MarkerPosition is null, Reallocate leaves the marker hidden until SetMarker finds a
        /// match again.
        /// </summary>
        public void ClearMarker()
        {
            Marker.Visibility = Visibility.Collapsed;
            MarkerPosition = null;
        }

        /// <summary>
        /// The sender passed on is the ColorMatrix that raised the event, not this sheet.
        /// </summary>
        private void Matrix_DataSelected(object sender, T e)
        {
            DataSelected?.Invoke(sender, e);
        }

        public void SetFrame(MatrixFrameInfo FrameInfo)
        {
            this.FrameInfo = FrameInfo;
            Resize();
        }
        public void InitFrame()
        {
            SetFrame(new MatrixFrameInfo());
        }

        /// <summary>
        /// Always draws without flipping, because orientation is handled by this sheet's
        /// transforms.
        /// </summary>
        public void Draw(Func<T, Color> ColorRule, bool Freeze)
        {
            foreach (var matrix in MatrixSets)
            {
                matrix.Value.Matrix.Draw(ColorRule, Freeze, ColorMatrixConverter.eFlip.NoFlip);
            }
        }
        public void ClearDisp()
        {
            foreach (var matrix in MatrixSets)
            {
                matrix.Value.Matrix.ClearDisp();
            }
        }
        /// <summary>
        /// Resizing with no cells shrinks the canvas to just the sheet border and padding. The
        /// child list is then rebuilt with only the background and the marker, which drops the old
        /// cells.
        /// </summary>
        public void Clear()
        {
            MatrixSets.Clear();
            ClearMarker();
            Resize();
            Children.Clear();
            Children.Add(BackgroundImage);
            Children.Add(Marker);
        }
        /// <summary>
        /// Returns Default when there is no position, no such cell, no data, or an index outside
        /// the data.
        /// </summary>
        T GetMatrixData(MatrixPosition P, T Default = default(T))
        {
            if (P == null)
                return Default;
            if (!MatrixSets.ContainsKey(P.CellIndex))
                return Default;
            T[,] data = MatrixSets[P.CellIndex]?.Matrix?.Data;
            if (data == null)
                return Default;
            return data.GetXYValue(P.MatrixIndex.X, P.MatrixIndex.Y, Default);
        }

        /// <summary>
        /// Reallocate must run first because ExpectedSize_NoRotation sums ColWidth and RowHeight,
        /// which Reallocate rebuilds.
        /// </summary>
        private void Resize()
        {
            Reallocate();
            Size Size = ExpectedSize_NoRotation;
            Width = Size.Width;
            Height = Size.Height;
            UpdateBackground();
        }
        void Reallocate()
        {
            ColWidth.Clear();
            RowHeight.Clear();
            foreach (var Kvp in MatrixSets)
            {
                MatrixCell CurCell = Kvp.Value;
                if (CurCell != null)
                {
                    CurCell.Matrix.DigitalZoom = DigitalZoom;
                    Size Size = CurCell.Matrix.ExpectedSize;

                    int col = Kvp.Key.X;
                    int row = Kvp.Key.Y;
                    // A column takes the width of its widest cell; rows below do the same with
                    // their tallest cell.
                    if (ColWidth.ContainsKey(col))
                        ColWidth[col] = Math.Max(Size.Width, ColWidth[col]);
                    else
                        ColWidth.Add(col, Size.Width);
                    if (RowHeight.ContainsKey(row))
                        RowHeight[row] = Math.Max(Size.Height, RowHeight[row]);
                    else
                        RowHeight.Add(row, Size.Height);
                }
            }
            ColX.Clear();
            RowY.Clear();

            // Example: sheet border 1, no sheet padding, piece border 1 and piece padding 2 put
            // the first column at 4. With width 100 and space 5, the next column starts at 4 + 100
            // + 2 + 1 + 5 + 1 + 2 = 115.
            double curX = FrameInfo.SheetBorderThickness.Left + FrameInfo.SheetPadding.Left
                    + FrameInfo.PieceBorderThickness.Left + FrameInfo.PiecePadding.Left;
            double curY = FrameInfo.SheetBorderThickness.Top + FrameInfo.SheetPadding.Top
                    + FrameInfo.PieceBorderThickness.Top + FrameInfo.PiecePadding.Top;
           
            // Columns are placed in ascending key order, and gaps between indices leave no empty
            // space.
            foreach (var p in ColWidth.OrderBy(e => e.Key))
            {
                ColX.Add(p.Key, curX);
                curX += p.Value + FrameInfo.PiecePadding.Right + FrameInfo.PieceBorderThickness.Right
                    + FrameInfo.PieceSpace + FrameInfo.PieceBorderThickness.Left + FrameInfo.PiecePadding.Left;
            }
            foreach (var p in RowHeight.OrderBy(e => e.Key))
            {
                RowY.Add(p.Key, curY);
                curY += p.Value + FrameInfo.PiecePadding.Bottom + FrameInfo.PieceBorderThickness.Bottom
                    + FrameInfo.PieceSpace + FrameInfo.PieceBorderThickness.Top + FrameInfo.PiecePadding.Top;
            }

            foreach (var item in MatrixSets)
            {
                double x = ColX[item.Key.X];
                double y = RowY[item.Key.Y];
                Canvas.SetLeft(item.Value.Matrix, x);
                Canvas.SetTop(item.Value.Matrix, y);
                if (MarkerPosition != null)
                    if (MarkerPosition.CellIndex.X == item.Key.X)
                        if (MarkerPosition.CellIndex.Y == item.Key.Y)
                        {
                            // The marker grows with the log of the zoom and is never smaller than
                            // 20: zoom 1 gives 20, zoom 10 gives about 46. It is placed at the
                            // element's centre, so with zoom 4 and element x 3 it sits at x + 12 +
                            // 2.
                            double zoom = item.Value.Matrix.DigitalZoom;
                            Marker.Width = Math.Max(20, Math.Log(zoom) * 20);
                            Marker.Height = Math.Max(20, Math.Log(zoom) * 20);
                            double mx = x + MarkerPosition.MatrixIndex.X * zoom + zoom / 2;
                            double my = y + MarkerPosition.MatrixIndex.Y * zoom + zoom / 2;
                            Canvas.SetLeft(Marker, mx);
                            Canvas.SetTop(Marker, my);
                            Marker.Visibility = Visibility.Visible;
                        }
            }

        }
        /// <summary>
        /// Draws the full rectangle in the sheet border brush and then the sheet background inset
        /// by the border thickness. For each placed cell it then draws two nested rectangles, with
        /// later drawings painted over earlier ones.
        /// </summary>
        void UpdateBackground()
        {
            BackgroundImage.Width = Width;
            BackgroundImage.Height = Height;

            var width = Width;
            var height = Height;

            DrawingGroup group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.NearestNeighbor);

            Drawing draw = null;
            draw = new GeometryDrawing(FrameInfo.SheetBorderBrush, null, new RectangleGeometry(new Rect(0, 0, width, height)));
            draw.Freeze();
            group.Children.Add(draw);

            Point P1 = new Point(FrameInfo.SheetBorderThickness.Left, FrameInfo.SheetBorderThickness.Top);
            Point P2 = new Point(width- FrameInfo.SheetBorderThickness.Right, height- FrameInfo.SheetBorderThickness.Bottom);
            draw = new GeometryDrawing(FrameInfo.SheetBackground, null, new RectangleGeometry(new Rect(P1, P2)));
            draw.Freeze();
            group.Children.Add(draw);

            foreach (var child in MatrixSets)
            {
                if (ColX.ContainsKey(child.Key.X))
                {
                    if (RowY.ContainsKey(child.Key.Y))
                    {
                        MatrixCell cell = child.Value;
                        double x = ColX[child.Key.X];
                        double y = RowY[child.Key.Y];
                        // Uses the cell's own size rather than its column width, so each piece
                        // frame fits its own cell.
                        double w = cell.Matrix.Width;
                        double h = cell.Matrix.Height;

                        P1 = new Point(x - FrameInfo.PiecePadding.Left-FrameInfo.PieceBorderThickness.Left, y - FrameInfo.PiecePadding.Top-FrameInfo.PieceBorderThickness.Top);
                        P2 = new Point(x + w + FrameInfo.PiecePadding.Right + FrameInfo.PieceBorderThickness.Right, y + h + FrameInfo.PiecePadding.Bottom+FrameInfo.PieceBorderThickness.Bottom);
                        draw = new GeometryDrawing(FrameInfo.PieceBorderBrush, null, new RectangleGeometry(new Rect(P1, P2)));
                        draw.Freeze();
                        group.Children.Add(draw);
                        
                        P1 = new Point(x-FrameInfo.PiecePadding.Left, y - FrameInfo.PiecePadding.Top);
                        P2 = new Point(x + w + FrameInfo.PiecePadding.Right, y + h + FrameInfo.PiecePadding.Bottom);
                        draw = new GeometryDrawing(FrameInfo.PieceBorderBrush, null, new RectangleGeometry(new Rect(P1, P2)));
                        draw.Freeze();
                        group.Children.Add(draw);

                    }
                }
            }

            // Freezing lets the finished image be shared without further change tracking; each
            // call replaces the whole background source.
            DrawingImage Img = new DrawingImage(group);
            Img.Freeze();
            BackgroundImage.Source = Img;
        }

        class MatrixCell
        { 
            public int Column { get; set; } = 0;
            public int Row { get; set; } = 0;
            public ColorMatrix<T> Matrix { get; private set; }

            public MatrixCell(ColorMatrix<T> Matrix, int Column, int Row)
            {
                this.Column = Column;
                this.Row = Row;
                this.Matrix = Matrix;
            }
        }
        /// <summary>
        /// Gives the element under the marker, or default(T) when no marker is set.
        /// </summary>
        public T MarkeredItem => GetMatrixData(MarkerPosition);
        private MatrixPosition MarkerPosition = null;
        /// <summary>
        /// CellIndex is the (column, row) key into MatrixSets, and MatrixIndex is the (x, y)
        /// element inside that cell's data.
        /// </summary>
        class MatrixPosition
        {
            public PAData.Common.IntPoint CellIndex { get; set; }
            public PAData.Common.IntPoint MatrixIndex { get; set; }
            public MatrixPosition()
            {
            }

            public MatrixPosition(PAData.Common.IntPoint CellIndex, PAData.Common.IntPoint MatrixIndex)
            {
                this.CellIndex = CellIndex;
                this.MatrixIndex = MatrixIndex;
            }
        }
    }
}
