/*
 * Dialog that edits a caller-supplied FilterConditions, either by picking values or by a
 * condition, depending on the window type. The constructor chooses which radio button and panel
 * are shown. AddValues then hands the values and the current conditions to the child controls.
 * Apply clears FilterList and lets the panel that is shown fill it again. The window closes on
 * Apply, Cancel or, once rendered, on losing focus, and Result tells the caller whether Apply was
 * used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// WindowFilterCondition.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowFilterCondition : Window
    {
        /// <summary>
        /// Stays false when the window closes through Cancel or deactivation.
        /// </summary>
        public bool Result { get; private set; } // Applyボタンクリック時にTrue

        /// <summary>
        /// The caller's own object: Apply rewrites its FilterList in place, so the caller sees the
        /// changes without a return value.
        /// </summary>
        private FilterConditions Conditions;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowFilterCondition(FilterConditions conditions,
                                     enFilterWindowType FilterWindowType,
                                     Type ColsDataType)
        {
            InitializeComponent();
            this.Conditions = conditions;

            // ウィンドウタイプ設定
            switch (FilterWindowType)
            {
                // Values-only windows hide the condition choice and open on the value list.
                case enFilterWindowType.Values:
                    radioCondi.Visibility = Visibility.Collapsed;
                    radioValue.IsChecked = true;
                    break;

                // Handled the same way as the Num and Percent types below: the value choice is
                // hidden and the condition panel is used.
                case enFilterWindowType.Condition_NumUnit:
                    radioValue.Visibility = Visibility.Collapsed;
                    radioCondi.IsChecked = true;
                    break;
                    
                case enFilterWindowType.Condition_Num:
				case enFilterWindowType.Condition_Percent:
                    radioValue.Visibility = Visibility.Collapsed;
                    radioCondi.IsChecked = true;
                    break;
                    
                // Both choices stay visible and the value list is preselected, which is also the
                // fallback for any type not listed.
                case enFilterWindowType.ValuesAndConditionNum:
                default:
                    radioValue.IsChecked = true;
                    break;
            }
            
            ctrlGridFilterCondition.FilterWindowType = FilterWindowType;
            
            ctrlGridFilterCondition.ColsDataType = ColsDataType;

            // 表示有無のタグ更新
            ctrlGridFilterValue.Visibility = radioValue.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            // Shows only the panel that matches the radio button chosen above.
            ctrlGridFilterCondition.Visibility = radioCondi.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// フィルタで使用可能な値を追加
        /// </summary>
        public void AddValues(Dictionary<uint, string> values)
        {
            // The value panel gets both the available values and the conditions, while the
            // condition panel gets only the conditions.
            ctrlGridFilterValue.InitializeValues(values, this.Conditions);
            ctrlGridFilterCondition.InitializeValues(this.Conditions);
        }

        /// <summary>
        /// フォーカスが外れたら閉じる(仮)
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Closeしていない場合のみ実施。
            if (this.IsVisible)
                this.Close();
        }
        
        /// <summary>
        /// Deactivated is subscribed only after the short wait and Activate. Focus changes before
        /// the window is shown and activated therefore do not close it.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(10);
            this.Activate();
            this.Deactivated += Window_Deactivated;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means the result holds only the filters from the panel now selected.
            // If neither radio button is checked, the list ends up empty and Result is still set
            // to true.
            Conditions.FilterList.Clear();
            if (radioValue.IsChecked.Value)
            {
                // 値フィルタークリック時
                ctrlGridFilterValue.ApplyFilterConditions(ref Conditions);
            }
            else if (radioCondi.IsChecked.Value)
            {
                // 条件フィルタークリック時
                ctrlGridFilterCondition.ApplyFilterConditions(ref Conditions);
            }

            Result = true;
            if (this.IsVisible)
                this.Close();
        }
        /// <summary>
        /// Closes without touching Conditions, so Result stays false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
                this.Close();
        }

        private void radioFilterType_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still running, before the named panels
            // are assigned, so the handler waits until both exist.
            if (ctrlGridFilterValue == null || ctrlGridFilterCondition == null)
                return;
            // 表示有無のタグ更新
            ctrlGridFilterValue.Visibility = radioValue.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            ctrlGridFilterCondition.Visibility = radioCondi.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
