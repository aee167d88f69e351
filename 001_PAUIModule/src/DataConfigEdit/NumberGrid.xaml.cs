/*
 * Draws a grid of bordered cells on a canvas, each holding a shrink-only Viewbox around a
 * TextBlock, and lets callers write or clear a number by row and column. Initialize and
 * UpdateCellSize both rebuild every cell and the lookup dictionary, so any text shown before is
 * discarded. Until Initialize runs, or for out-of-range indices, the lookup fails and SetNum and
 * ClearNum do nothing. Neighbouring cells overlap by the 1-pixel border, so shared edges are drawn
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PAUIModule.DataConfigEdit
{
    /// <summary>
    /// NumberGrid.xaml の相互作用ロジック
    /// このクラスを生成した場合は、まず最初にInitializeメソッドを行の数、列の数を引数として呼び出してください。
    /// </summary>
    public partial class NumberGrid : UserControl
    {
        /// <summary>
        /// 行の数
        /// </summary>
        public int RowCount { get; private set; }

        /// <summary>
        /// 列の数
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// セルの幅
        /// </summary>
        public int CellWidth { get; private set; } = 32;

        /// <summary>
        /// セルの高さ
        /// </summary>
        public int CellHeight { get; private set; } = 32;

        /// <summary>
        /// セルの文字前景色。デフォルトは黒
        /// </summary>
        public Brush CellForeground { get; set; } = Brushes.Black;

        /// <summary>
        /// セルの背景色。デフォルトは白。
        /// </summary>
        public Brush CellBackground { get; set; } = Brushes.White;

        /// <summary>
        /// セルの枠色。デフォルトは黒。
        /// </summary>
        public Brush CellBorderBrush { get; set; } = Brushes.Black;

        /// <summary>
        /// [行,[列,セルのBorder]]
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, Border>> CellDict = new ();

        public NumberGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 指定行数、指定列数でこのクラスを初期化する
        /// </summary>
        /// <param name="RowCount"></param>
        /// <param name="ColumnCount"></param>
        public void Initialize(int RowCount, int ColumnCount)
        {
            // Negative counts are clamped to 0, which produces an empty canvas.
            this.RowCount = Math.Max(0, RowCount);
            this.ColumnCount = Math.Max(0, ColumnCount);
            InitializeGridCell();
        }

        public void UpdateCellSize(int CellWidth, int CellHeight)
        {
            // Sizes are clamped to at least 1, and the rebuild clears all displayed numbers.
            this.CellWidth = Math.Max(1, CellWidth);
            this.CellHeight = Math.Max(1, CellHeight);
            this.InitializeGridCell();
        }

        /// <summary>
        /// 指定した行列にセルに数字を表示する
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="Num"></param>
        public void SetNum(int row, int column, int Num)
        {
            var tb = GetTextBlock(row, column);
            if (tb != null)
            {
                tb.Text = Num.ToString();
            }
        }

        /// <summary>
        /// 指定した行列の表示をクリアする
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void ClearNum(int row, int column)
        {
            // Out-of-range indices are ignored, as in SetNum.
            var tb = GetTextBlock(row, column);
            if (tb != null)
            {
                tb.Text = "";
            }
        }

        /// <summary>
        /// 全てのセルを削除して、RowCount行ColumnCount列のセルを作り直す。
        /// </summary>
        private void InitializeGridCell()
        {
            // Brushes are read only while cells are built, so changing CellForeground,
            // CellBackground or CellBorderBrush affects only cells created by a later rebuild.
            canvas.Children.Clear();
            CellDict.Clear();
            var Width = 1;
            // Each cell steps by its size minus the border so borders overlap. For example, 3
            // columns of 32 give (32−1)×3+1 = 94 wide.
            canvas.Width = (CellWidth - Width) * ColumnCount + Width;
            canvas.Height = (CellHeight - Width) * RowCount + Width;
            canvas.Margin = new Thickness(0);
            for (int yArrayCount = 0; yArrayCount < RowCount; yArrayCount++)
            {
                for (int xArrayCount = 0; xArrayCount < ColumnCount; xArrayCount++)
                {
                    var Frame = new Border();
                    Frame.BorderThickness = new Thickness(Width);
                    Frame.BorderBrush = CellBorderBrush;
                    Frame.Background = CellBackground;
                    Frame.Height = CellHeight;
                    Frame.Width = CellWidth;
                    Frame.HorizontalAlignment = HorizontalAlignment.Left;
                    Frame.VerticalAlignment = VerticalAlignment.Top;
                    // The margin offsets each cell from the canvas origin. For example, row 1,
                    // column 2 with 32-pixel cells lands at left 62, top 31.
                    Frame.Margin = new Thickness((CellWidth - Width) * xArrayCount, (CellHeight - Width) * yArrayCount, 0, 0);
                    Frame.Padding = new Thickness(1);
                    Frame.IsHitTestVisible = true;

                    var vb = new Viewbox();
                    // DownOnly shrinks long numbers to fit the cell but never enlarges short ones.
                    vb.StretchDirection = StretchDirection.DownOnly;
                    vb.IsHitTestVisible = true;

                    var tb = new TextBlock();
                    tb.Foreground = CellForeground;
                    tb.HorizontalAlignment = HorizontalAlignment.Stretch;
                    tb.VerticalAlignment = VerticalAlignment.Center;
                    tb.IsHitTestVisible = true;
                    vb.Child = tb;

                    Frame.Child = vb;

                    canvas.Children.Add(Frame);

                    // Cells are keyed by row, then by column. The dictionaries are cleared before
                    // the loop, so the overwrite branch only matters if indices repeat.
                    if (!CellDict.ContainsKey(yArrayCount))
                    {
                        CellDict.Add(yArrayCount, new Dictionary<int, Border>());
                    }
                    if (!CellDict[yArrayCount].ContainsKey(xArrayCount))
                    {
                        CellDict[yArrayCount].Add(xArrayCount, Frame);
                    }
                    else
                    {
                        CellDict[yArrayCount][xArrayCount] = Frame;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the row or column is unknown or the cell's content is not the Viewbox
        /// and TextBlock built by InitializeGridCell; callers treat null as "no such cell".
        /// </summary>
        private TextBlock GetTextBlock(int row, int column)
        {
            if (!CellDict.ContainsKey(row))
            {
                return null;
            }

            if (!CellDict[row].ContainsKey(column))
            {
                return null;
            }

            var border = CellDict[row][column];
            if (border == null)
            {
                return null;
            }

            var viewb = border.Child as Viewbox;
            if (viewb == null)
            {
                return null;
            }

            var tb = viewb.Child as TextBlock;
            return tb;
        }
    }
}
