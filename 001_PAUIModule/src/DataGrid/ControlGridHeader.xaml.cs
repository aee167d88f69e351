/*
 * Draws one grid column header with a caption, a sort arrow and a filter icon, and turns mouse
 * clicks into sort or filter requests for the owning grid. The filter icon sits in a zone at the
 * right edge. While the cursor is there the icon is fully opaque, and a 500 ms timer keeps
 * checking the cursor position so the icon dims again if the cursor leaves without another mouse
 * event. A click in that zone raises ClickFilter, and a click anywhere else raises ClickSort with
 * the opposite of the current direction. The header's own arrow and icon change only when the
 * owner calls SetSort, CancelSort, SetFilter or CancelFilter.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// ControlGridHeader.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlGridHeader : UserControl
    {
        private bool m_IsMouseOverFilter = false;
        public bool AllowFiltering { get; set; } = true;
        public bool AllowSorting { get; set; } = true;
        public event GridHeadEventHandler ClickFilter;
        public event GridHeadEventHandler ClickSort;

        public bool IsFiltered { get; private set; }
        public bool IsSorted { get; private set; }
        public ListSortDirection SortDirection { get; private set; }

        public int Col { get; private set; }
        public int Row { get; set; }
        public string Header { get { return txtValue.Text; } }

        //フィルターの矢印とソートの矢印が押せちゃうのを抑止するための
        public bool ExecSort;
        //フィルターをかけた直後に押したことにならないように
        private Timer FilterCheckTimer = new Timer(500);

        public ControlGridHeader()
        {
            InitializeComponent();

            // Elapsed is raised on a thread-pool thread, so the handler passes its work to the
            // Dispatcher.
            FilterCheckTimer.Elapsed += FilterCheckTimer_Elapsed;

            // Starts unfiltered and unsorted: the plain filter triangle is drawn, the arrow is
            // hidden and the direction is Ascending.
            CancelFilter();
            CancelSort();
        }

        public void InitGridHeader(int row, int col, string header)
        {
            Row = row;
            Col = col;
            this.txtValue.Text = header;
        }

        public void SetSort()
        {
            // Toggles the direction; after CancelSort it is Ascending, so the first call switches
            // to Descending.
            var direction = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;

            SetSort(direction);
        }

        //ソートマーク
        public void SetSort(ListSortDirection direction)
        {
            IsSorted = true;
            SortDirection = direction;

            // The arrow is a 10-by-5 triangle that points up for Ascending and down for
            // Descending.
            polSort.Visibility = Visibility.Visible;
            if (SortDirection == ListSortDirection.Ascending)
            {
                polSort.Points = new PointCollection()
                {
                    new System.Windows.Point(5,0),
                    new System.Windows.Point(0,5),
                    new System.Windows.Point(10,5),
                    new System.Windows.Point(5,0)
                };
            }
            else
            {
                polSort.Points = new PointCollection()
                {
                    new System.Windows.Point(0,0),
                    new System.Windows.Point(10,0),
                    new System.Windows.Point(5,5),
                    new System.Windows.Point(0,0),
                };
            }
        }

        public void CancelSort()
        {
            IsSorted = false;
            polSort.Visibility = Visibility.Hidden;
            SortDirection = ListSortDirection.Ascending;
        }

        //フィルターポリゴン
        public void SetFilter()
        {
            IsFiltered = true;

            // The filtered icon uses a different polygon from the triangle CancelFilter draws, so
            // the filtered state shows even without hover.
            polFilter.Points = new PointCollection()
            {
                new System.Windows.Point(0,5),
                new System.Windows.Point(3,10),
                new System.Windows.Point(5,10),
                new System.Windows.Point(9,2),
                new System.Windows.Point(8,0),
                new System.Windows.Point(4,8),
                new System.Windows.Point(2,4),
                new System.Windows.Point(0,5),
            };

            //MouseOverじゃない場合もあるから
            ChangeFilterVisible(true);
        }

        public void CancelFilter()
        {
            IsFiltered = false;

            //vv
            polFilter.Points = new PointCollection()
            {
                new System.Windows.Point(0,0),
                new System.Windows.Point(8,0),
                new System.Windows.Point(4,6),
                new System.Windows.Point(0,0),
            };

            // m_IsMouseOverFilter is kept, so the icon stays opaque if the cursor is still over it
            // when the filter is cleared.
            bool visible = m_IsMouseOverFilter || IsFiltered;

            ChangeFilterVisible(visible);
        }

        private void ChangeFilterVisible(MouseEventArgs e)
        {
            ChangeFilterVisible(e.GetPosition(this));
        }

        private void ChangeFilterVisible(Point MousePos)
        {
            // Stopping first and restarting only while the cursor is over the zone turns the timer
            // into a 500 ms polling loop. The loop ends as soon as the cursor is found outside.
            FilterCheckTimer.Stop();

            // Once AllowFiltering is false, the first call hides the icon through
            // ChangeFilterVisible(bool). Every later call returns here, so the timer is never
            // restarted.
            if (AllowFiltering == false && polFilter.Visibility != Visibility.Visible) return;

            m_IsMouseOverFilter = CursorFilter(MousePos);

            //MouseOverじゃない場合でもIsFilteredならば表示
            bool visible = m_IsMouseOverFilter || IsFiltered;

            ChangeFilterVisible(visible);

            if (m_IsMouseOverFilter)
            {
                FilterCheckTimer.Start();
            }
        }

        private void FilterCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //表示切替
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Reads the cursor position on the UI thread, relative to this header.
                ChangeFilterVisible(Mouse.GetPosition(this));
            }));
        }

        //いずれにしろMouseMouve（親要素）とMouseIn、Outで制御できるけど、明示的にやった
        public void ChangeFilterVisible(bool visible)
        {
            // Visibility depends only on AllowFiltering, while the visible argument sets just the
            // opacity. An unfiltered icon without hover is therefore drawn at 0.2 rather than
            // hidden.
            var viswillity = (AllowFiltering) ? Visibility.Visible : Visibility.Hidden;

            //表示Visible
            this.polFilter.Visibility = viswillity;
            this.polFilterLine.Visibility = viswillity;

            double opacity = visible ? 1.0 : 0.2;
            this.polFilter.Opacity = opacity;
            this.polFilterLine.Opacity = opacity;
        }

        private bool CursorFilter(Point MousePos)
        {
            // Bounds are exclusive: with ActualWidth 100 and gridFilter width 15, X must lie
            // strictly between 84 and 100, and Y strictly inside the header height.
            if (MousePos.X > this.ActualWidth - gridFilter.ActualWidth - 1 &&
                MousePos.X < this.ActualWidth &&
                MousePos.Y > 0 &&
                MousePos.Y < this.ActualHeight)
            {
                return true;
            }

            return false;
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            ChangeFilterVisible(e);
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            // The position at leave time lies outside the zone, so the icon dims unless filtered
            // and the timer is not restarted.
            ChangeFilterVisible(e);
        }

        private void Control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //2回連続できちゃう
            if (ExecSort) return;
            // Ignores another MouseUp for about 100 ms; a background task clears the flag after
            // its sleep.
            ExecSort = true;

            //フィルター
            if (CursorFilter(e.GetPosition(this)))
            {
                //Filterマークをクリックしたときだけ許可
                if (AllowFiltering)
                {
                    ClickFilter?.Invoke(this, new GridHeadEventArgs(Row, Col));
                }
            }
            else
            {
                //ソートマーク
                var direction = (SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                // Requests the opposite of the current direction without changing SortDirection
                // here.
                if (AllowSorting)
                {
                    ClickSort?.Invoke(this, new GridHeadEventArgs(Row, Col, direction));
                }
            }

            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);

                ExecSort = false;
            });

        }
    }
}
