/*
 * A modal window that asks for a boundary time used when adding a period. The view model's OK and
 * Cancel events set DialogResult, which closes a window shown with ShowDialog and gives true or
 * false to the caller. The caller then reads BorderTime.
 */
using C1.WPF.DateTimeEditors;
using PAData.Common;
using PAUIModule.Common;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;

namespace PAUIModule.SelectSheetSet
{
    /// <summary>
    /// DialogAddPeriod.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogAddPeriod : Window
    {
        public DialogAddPeriod.DialogAddPeriodVM ViewModel => this.DataContext as DialogAddPeriodVM;
        /// <summary>
        /// Never null: returns Zero when there is no view model, and the view model itself also
        /// maps null to Zero.
        /// </summary>
        public TimeSpan? BorderTime
        {
            get
            {
                if (ViewModel == null)
                {
                    return TimeSpan.Zero;
                }

                return ViewModel.BorderTime;
            }

        }

        public DialogAddPeriod()
        {
            this.InitializeComponent();

            this.DataContext = new DialogAddPeriodVM();

            ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
            ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;


            ViewModel.Text = Properties.Resources.DialogAddPeriod_Text;

            this.time.Format = C1.WPF.DateTimeEditors.C1TimeEditorFormat.Custom;
            // Uses the same short time format that the period page applies to PeriodVM.
            this.time.CustomFormat = Library.ShortTimeFormat;
        }

        private void ViewModel_OKButtonClicked(object sender, EventArgs e)
        {
            this.DialogResult = true;
        }

        private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }

        public class DialogAddPeriodVM : DefaultDialogVM
        {

            /// <summary>
            /// 境界時間
            /// </summary>
            public TimeSpan? BorderTime
            {
                // The editor may store null when cleared, but readers always get Zero instead.
                get
                {
                    if (!_BorderTime.HasValue)
                    {
                        return TimeSpan.Zero;
                    }
                    return _BorderTime;
                }
                set
                {
                    SetProperty(ref this._BorderTime, value);
                }
            }
            private TimeSpan? _BorderTime = TimeSpan.Zero;
        }
    }



}
