/*
 * Shows a checklist of the distinct values in a grid column and turns the ticked values into
 * filter conditions. InitializeValues builds FilterValue items from row-key/text pairs, ticks them
 * in advance from an existing EqualString condition, and binds them through a ListCollectionView
 * to the FlexGrid. The text box narrows that view by substring. Item PropertyChanged events and
 * the check-all box keep each other in step, and the Updating flag stops them from feeding back
 * into each other. ApplyFilterConditions writes the ticked set back, so InitializeValues must run
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// ControlGridFilterValue.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlGridFilterValue : UserControl
    {
        /// <summary>
        /// Null until InitializeValues first runs; after that it wraps m_FilterValueCollection with
        /// Contains as its filter.
        /// </summary>
        private ListCollectionView m_ListCollectionView;
        /// <summary>
        /// Holds every distinct value, including those the text filter hides; check-all,
        /// GetFilterList and GetItemCount work on this collection rather than on the view.
        /// </summary>
        private ObservableCollection<FilterValue> m_FilterValueCollection = new ObservableCollection<FilterValue>();

        public ControlGridFilterValue()
        {
            InitializeComponent();

            c1Grid.AllowSorting = false;
            c1Grid.ShowMarquee = false;
            c1Grid.AutoGenerateColumns = false;

            c1Grid.AllowMerging = C1.WPF.FlexGrid.AllowMerging.None;

            // Clears any existing columns, rows, header rows and row-header columns so that only
            // the two columns added below remain.
            c1Grid.Columns.Clear();
            c1Grid.Rows.Clear();
            c1Grid.ColumnHeaders.Rows.Clear();
            c1Grid.RowHeaders.Columns.Clear();

            c1Grid.MaxRowHeight = 18;

            var C1Column = new C1.WPF.FlexGrid.Column();
            // Two-way, so ticking a box in the grid writes IsChecked back to the FilterValue,
            // which raises PropertyChanged and updates the check-all box.
            C1Column.Binding = new Binding("IsChecked") { Mode = BindingMode.TwoWay };
            C1Column.HorizontalAlignment = HorizontalAlignment.Left;
            C1Column.Width = new GridLength(25, GridUnitType.Pixel);
            c1Grid.Columns.Add(C1Column);

            C1Column = new C1.WPF.FlexGrid.Column();
            C1Column.Binding = new Binding("Name") { Mode = BindingMode.OneWay };
            C1Column.HorizontalAlignment = HorizontalAlignment.Left;
            C1Column.IsReadOnly = true;
            // Star width lets the name column take all the space left after the fixed 25-pixel
            // check column.
            C1Column.Width = new GridLength(20, GridUnitType.Star);
            c1Grid.Columns.Add(C1Column);

            Loaded += ControlGridFilterValue_Loaded;
        }

        private void ControlGridFilterValue_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the search box so the user can start narrowing the list without
            // clicking first.
            filterTextBox.Focus();
        }

        //コントロールを初期化
        public void InitializeValues(Dictionary<uint, string> values, FilterConditions conditions)
        {
            // Stays set for the whole rebuild so per-item events do not recompute the check-all
            // box one item at a time; it is computed once near the end.
            Updating = true;

            //Check済みのデータを探す
            HashSet<string> checkFilter = null;
            // If several EqualString conditions exist, the last one wins; with none, checkFilter
            // stays null and every value starts ticked.
            foreach (var filter in conditions.FilterList)
            {
                if (filter.Condition == enFilterCondition.EqualString)
                {
                    checkFilter = filter.FilterValues;
                }
            }

            m_FilterValueCollection.Clear();

            var filterValueList = new Dictionary<string, FilterValue>();

            bool valueNumber = true;
            foreach (var colValue in values)
            {
                // Values are compared after trimming, so " A" and "A " become one item whose
                // NumList holds both row keys.
                var vTrim = colValue.Value.Trim();

                //キーを持っていなければ、アイテムを作成
                if (!filterValueList.ContainsKey(vTrim))
                {
                    bool ischecked = checkFilter == null || checkFilter.Contains(vTrim);

                    FilterValue fvalue = new FilterValue(colValue.Key, vTrim, ischecked);
                    fvalue.PropertyChanged += FilterValue_PropertyChanged;
                    filterValueList.Add(vTrim, fvalue);
                }
                else
                {
                    filterValueList[vTrim].AddNum(colValue.Key);
                }

                // valueNumber stays true only while every trimmed value parses as a decimal; one
                // failure, an empty string included, switches the list to text ordering and skips
                // TryParse from then on.
                if (valueNumber)
                    valueNumber = decimal.TryParse(vTrim, out var _);
            }

            List<FilterValue> orderByList;
            if (valueNumber)
            {
                // Numeric ordering puts "2" before "10", where text ordering would put "10" first.
                orderByList = filterValueList.Values.OrderBy(e => Decimal.Parse(e.Name)).ToList();
            }
            else
            {
                orderByList = filterValueList.Values.OrderBy(e => e.Name).ToList();
            }

            foreach (var filterValue in orderByList)
            {
                m_FilterValueCollection.Add(filterValue);
            }

            // A new view is built on each call so the text filter applies to the freshly filled
            // collection.
            m_ListCollectionView = new ListCollectionView(m_FilterValueCollection)
            {
                Filter = Contains
            };

            c1Grid.ItemsSource = m_ListCollectionView;

            // Sets the check-all box to true, false or indeterminate to match the values ticked in
            // advance.
            CheckAllCheckBox();

            Updating = false;
        }

        private bool Updating;

        //チェックチェンジイベント
        void FilterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Updating == false)
            {
                CheckAllCheckBox();
            }
        }

        //チェックボックスの状態に合わせてCheckAllを変更
        private void CheckAllCheckBox()
        {
            // The previous flag is saved and restored rather than cleared, so a call made during a
            // bulk update leaves Updating set for its caller.
            var oldUpdating = Updating;
            Updating = true;

            // Stays null for an empty collection, which leaves check-all indeterminate. Example:
            // ticks true, true, false keep true through the first two items, then the mismatch
            // sets null and returns early.
            bool? allListIsChecked = null;
            try
            {
                foreach (var filterValue in m_FilterValueCollection)
                {
                    if (allListIsChecked != null && filterValue.IsChecked != allListIsChecked)
                    {
                        checkAll.IsChecked = null;
                        return;
                    }
                    else
                    {
                        allListIsChecked = filterValue.IsChecked;
                    }
                }

                //ここまで来たってことはallListIsChecked == filterValue.IsCheckedってことだから
                checkAll.IsChecked = allListIsChecked;
            }
            catch { }
            finally
            {
                Updating = oldUpdating;
            }
        }

        private void checkAll_Click(object sender, RoutedEventArgs e)
        {
            bool ischecked = false;
            // An indeterminate check-all box after a click counts as unchecked, so every item is
            // cleared.
            if (checkAll.IsChecked != null)
                ischecked = checkAll.IsChecked.Value;

            // Stops the per-item PropertyChanged handler from recomputing the check-all box once
            // for every item being set.
            Updating = true;

            foreach (var filterValue in m_FilterValueCollection)
            {
                filterValue.IsChecked = ischecked;
            }

            Updating = false;
        }

        public HashSet<string> GetFilterList()
        {
            var fList = new HashSet<string>();

            // Walks the full collection, so ticked values hidden by the text filter are still
            // included.
            foreach (var filterValue in m_FilterValueCollection)
            {
                if (filterValue.IsChecked)
                    fList.Add(filterValue.Name);
            }

            return fList;
        }

        //すべてのアイテム数を返す(rows.Count)
        public int GetItemCount()
        {
            return m_FilterValueCollection.Count();
        }

        public void ApplyFilterConditions(ref FilterConditions Conditions)
        {
            var fc = new FilterCondition();
            fc.Condition = enFilterCondition.EqualString;
            fc.FilterValues = GetFilterList();

            // Cleared first, so previous conditions of any kind are dropped.
            Conditions.FilterList.Clear();

            // Only a partial selection becomes a filter. With 5 items and 3 ticked, one Or
            // condition with an EqualString entry is added. With all 5 ticked, the list stays
            // empty and AndOr None lets every row through. With 0 of 5 ticked, a condition with no
            // values is still added.
            if (GetItemCount() != fc.FilterValues.Count())
            {
                Conditions.AndOr = enAndOr.Or;
                Conditions.FilterType = enFilterType.Values;

                Conditions.FilterList.Add(fc);
            }
            else
            {
                //なにもしなければ全データ表示
                Conditions.AndOr = enAndOr.None;
            }
        }

        private bool Contains(object de)
        {
            FilterValue fo = de as FilterValue;
            if (fo == null) return false;

            //空欄の場合
            if (String.IsNullOrEmpty(filterTextBox.Text)) return true;

            // Empty text shows every item; otherwise an item shows when its trimmed name contains
            // the text, matched case-sensitively and ordinally.
            return (fo.Name.Contains(filterTextBox.Text));
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reassigning the same predicate makes the view run Contains again over every item.
            m_ListCollectionView.Filter = m_ListCollectionView.Filter;
        }
    }
}
