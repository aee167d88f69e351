/*
 * View model for the list of sheet-set time periods the user edits. Its commands add a period
 * covering the whole data range, add one-day periods for each day that has test results, and sort,
 * reset, delete or clear periods. Every change to PeriodItems recomputes DataBegin and DataEnd
 * from MainData's front and back result details, then raises ItemNumChanged. The collection
 * handler reads MainData with no null check, so MainData must be available before PeriodItems
 * changes.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PAData;
using PAData.Common;
using PAUIModule.Common;
using PAUIModule.Properties;
using System.Linq;
using System.Collections.Specialized;
using MessageBox = PAUIModule.Common.MessageBox;

namespace PAUIModule.SelectSheetSet
{
	public class PeriodVM : ViewModelBase
	{

		#region パブリックメンバ

		private SheetSet_Period _SelectedItem = null;
		public SheetSet_Period SelectedItem
		{
			get
			{
				// The getter never returns null. With nothing selected it returns a fresh empty
				// period on each read, so edits made to that object are not kept.
				if (null != _SelectedItem)
				{
					return (_SelectedItem);
				}
				else
				{
					return (new SheetSet_Period());
				}
			}
			set
			{
				SetProperty(ref _SelectedItem, value);
				// Raised on every set, even when SetProperty finds the value unchanged.
				SelectedItemChanged?.Invoke();
			}
		}

		private string _CustomDateFormat = null;

		/// <summary>
		/// 期間の日付基本表示書式
		/// </summary>
		public string CustomDateFormat
		{
			get { return _CustomDateFormat; }
			set { SetProperty(ref _CustomDateFormat, value); }
		}

		private string _CustomTimeFormat = null;
		/// <summary>
		/// 時間の基本表示・入力書式
		/// </summary>
		public string CustomTimeFormat
		{
			get { return _CustomTimeFormat; }
			set { SetProperty(ref _CustomTimeFormat, value); }
		}

		#endregion

		#region プロパティ

		System.DateTime _DataBegin = Library.DATE_TIME_ZERO;
		public System.DateTime DataBegin
		{
			get
			{
				return (_DataBegin);
			}
			set
			{
				// Stored through Library.PositiveDateTime. No change notification is raised here
				// or in DataEnd.
				_DataBegin = Library.PositiveDateTime(value);
			}
		}

		System.DateTime _DataEnd = Library.DATE_TIME_ZERO;
		public System.DateTime DataEnd
		{
			get
			{
				return (_DataEnd);
			}
			set
			{
				_DataEnd = Library.PositiveDateTime(value);
			}
		}

		#endregion


		#region コマンド


		private DelegateCommand _AddPeriodCommand = null;
		public DelegateCommand AddPeriodCommand
		{
			get { return _AddPeriodCommand ?? (_AddPeriodCommand = new DelegateCommand(ExecuteAddPeriod)); }
		}
		public void ExecuteAddPeriod()
		{
			if (null != MainData)
			{
				// Copies the range computed before this Add. The CollectionChanged handler
				// recomputes DataBegin and DataEnd only afterwards.
				SheetSet_Period item = new SheetSet_Period() { From = DataBegin, To = DataEnd };
				PeriodItems.Add(item);
				SelectedItem = item;
			}
		}


		private DelegateCommand _AddAllDatePeriodCommand = null;
		public DelegateCommand AddAllDatePeriodCommand
		{
			get { return _AddAllDatePeriodCommand ?? (_AddAllDatePeriodCommand = new DelegateCommand(ExecuteAddAllDatePeriodCommand)); }
		}
		public void ExecuteAddAllDatePeriodCommand()
		{
			if (null != MainData)
			{
				var dlg = new DialogAddPeriod() { Owner = Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
				if (false == dlg.ShowDialog())
				{
					return;
				}
				// BorderTime is the time of day at which each generated day starts and ends.
				var border = dlg.BorderTime.Value;
				// Takes TestMiddle from all front and back results and shifts each by the border
				// so days run border to border. It then keeps distinct dates in ascending order.
				// With a 06:00 border, a result at 03:00 on the 5th gives the day 06:00 on the 4th
				// to 06:00 on the 5th.
				var days = MainData.DataSet_Front.GetResultDetail(MainData.GetResultIDAll(eSurface.FRONT)).Concat(MainData.DataSet_Back.GetResultDetail(MainData.GetResultIDAll(eSurface.BACK))).Select(e => e.TestMiddle).Select(e => (e - border).Date).Distinct().OrderBy(e => e).Select(e => e).Select(e => e + border).ToList();
				SheetSet_Period periodSelected = null;
				foreach (var day in days)
				{
					var item = new SheetSet_Period() { From = day, To = day.AddDays(1) };
					PeriodItems.Add(item);
					// The earliest day becomes the selection. If there are no results, nothing is
					// added and the selection is unchanged.
					if (null == periodSelected)
					{
						periodSelected = item;
					}
				}
				if (null != periodSelected)
				{
					SelectedItem = periodSelected;
				}

			}

		}


		private DelegateCommand _SortPeriodCommand = null;
		public DelegateCommand SortPeriodCommand
		{
			get { return _SortPeriodCommand ?? (_SortPeriodCommand = new DelegateCommand(ExecuteSortPeriodCommand)); }
		}
		public void ExecuteSortPeriodCommand()
		{
			// The collection is rebuilt rather than moved in place. OrderBy is stable, so periods
			// with equal From keep their relative order.
			var list = PeriodItems.OrderBy(e => e.From).ToList();
			PeriodItems.Clear();
			PeriodItems.AddRange(list);
		}



		private DelegateCommand _ClearPeriodCommand = null;
		public DelegateCommand ClearPeriodCommand
		{
			get { return _ClearPeriodCommand ?? (_ClearPeriodCommand = new DelegateCommand(ExecuteClearPeriod)); }
		}
		public void ExecuteClearPeriod()
		{
			if (PeriodItems.Any())
			{
				// Confirmation is asked only when periods exist, and the list is cleared only on
				// OK.
				var result = MessageBox.Show(Resources.ControlPeriodSheetSet_ClearAllPeriod, Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
				if (MessageBoxResult.OK == result)
				{
					PeriodItems.Clear();
				}
			}
		}

		private DelegateCommand<SheetSet_Period> _ResetPeriodCommand = null;
		public DelegateCommand<SheetSet_Period> ResetPeriodCommand
		{
			get { return _ResetPeriodCommand ?? (_ResetPeriodCommand = new DelegateCommand<SheetSet_Period>(ExecuteResetPeriod)); }
		}
		public void ExecuteResetPeriod(SheetSet_Period Data)
		{
			if (null != Data)
			{
				// Resets the period to the padded range of all result data.
				Data.From = DataBegin;
				Data.To = DataEnd;
			}
		}

		private DelegateCommand<SheetSet_Period> _DeletePeriodCommand = null;
		public DelegateCommand<SheetSet_Period> DeletePeriodCommand
		{
			get { return _DeletePeriodCommand ?? (_DeletePeriodCommand = new DelegateCommand<SheetSet_Period>(ExecuteDeletePeriod)); }
		}
		public void ExecuteDeletePeriod(SheetSet_Period Data)
		{
			// A null period, or one not in the list, is ignored.
			if (PeriodItems.Contains(Data))
			{
				PeriodItems.Remove(Data);
			}
		}


		#endregion


		#region イベント

		public event Action SelectedItemChanged;
		public event Action ItemNumChanged;

		#endregion


		public ObservableCollection<SheetSet_Period> PeriodItems { get; } = new ObservableCollection<SheetSet_Period>();

		public PeriodVM()
		{
			PeriodItems.CollectionChanged += PeriodItems_CollectionChanged;
		}


		private void PeriodItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs ev)
		{
			bool noDataFlag = true;

			var res1 = MainData.DataSet_Front.GetResultDetail(MainData.GetResultIDAll(eSurface.FRONT)).OrderBy(e => e.TestEnd).ToList();
			var res2 = MainData.DataSet_Back.GetResultDetail(MainData.GetResultIDAll(eSurface.BACK)).OrderBy(e => e.TestEnd).ToList();

			if (res1.Any() || res2.Any())
			{
				var start = res1.Concat(res2).Select(e => e.TestStart).Min();
				var end = res1.Concat(res2).Select(e => e.TestEnd).Max();
				var span = end - start;
				// Padding is one percent of the span on each side. Results spanning 100 hours give
				// one hour before the first start and one hour after the last end.
				span = new System.TimeSpan(span.Ticks / 100);
				DataBegin = start.Add(span.Negate());
				DataEnd = end.Add(span);
				noDataFlag = false;
			}

			// データが見つからない場合
			if (noDataFlag)
			{
				// With no results, both ends become the current time.
				DataBegin = DateTime.Now;
				DataEnd = DateTime.Now;
			}

			// Raised after every collection change, including clears and the bulk re-add from
			// sorting.
			ItemNumChanged?.Invoke();
		}
	}
}
