/*
 * Two-list editor that moves items between an Omit list and a Contain list. The two Selected
 * properties are kept mutually exclusive, and each refreshes the can-execute state of the command
 * that moves items out of it, so only the command for the list holding a selection is enabled.
 * Moving an item removes it from its source, rebuilds the target sorted by ToString, and selects
 * it there.
 */
using PAUIModule.Common;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PAUIModule.AppConfigEdit
{
	/// <summary>
	/// DialogContainOmitEditor.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogContainOmitEditor : Window
	{
		public DialogContainOmitEditor.VM ViewModel => this.DataContext as DialogContainOmitEditor.VM;

		public DialogContainOmitEditor()
		{
			InitializeComponent();

			this.DataContext = new VM();

			ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
			ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
		}

		private void ViewModel_OKButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = true;
		}

		private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = false;
		}

		public class VM : DefaultDialogVM
		{
			public VM()
			{
			}

			private object _SelectedOmit;
			public object SelectedOmit
			{
				get { return this._SelectedOmit; }
				// A non-null omit selection clears the contain selection, whose setter in turn
				// refreshes CommandOmit, so both commands stay in step with a single selection.
				set { this.SetProperty(ref this._SelectedOmit, value); CommandContain.RaiseCanExecuteChanged(); if (value != null) this.SelectedContain = null; }
			}

			private object _SelectedContain;
			public object SelectedContain
			{
				get { return this._SelectedContain; }
				set { this.SetProperty(ref this._SelectedContain, value); CommandOmit.RaiseCanExecuteChanged(); if (value != null) this.SelectedOmit = null; }
			}

			public ObservableCollection<object> Omit { get; } = new ObservableCollection<object>();

			public ObservableCollection<object> Contain { get; } = new ObservableCollection<object>();

			private DelegateCommand _CommandOmit;
			public DelegateCommand CommandOmit => _CommandOmit ?? (_CommandOmit = new DelegateCommand(ExecuteCommandOmit, CanExecuteCommandOmit));

			private void ExecuteCommandOmit()
			{
				if (SelectedContain == null)
					return;

				var selected = SelectedContain;
				// The Contains check skips a selection that is no longer in the list, so a stale
				// item is never added to Omit twice.
				if (Contain.Contains(selected))
				{
					Contain.Remove(selected);
					// Clearing the selection before rebuilding Omit disables CommandOmit straight
					// away.
					SelectedContain = null;

					var newOmit = Omit.ToList();
					newOmit.Add(selected);
					Omit.Clear();
					// The target is rebuilt in full rather than inserted into, which keeps it
					// ordered: Omit "A","C" plus "B" becomes "A","B","C".
					Omit.AddRange(newOmit.OrderBy(e => e.ToString()));

					// Selecting the moved item in its new list also enables CommandContain, so the
					// move can be reversed at once.
					SelectedOmit = selected;
				}
			}

			private bool CanExecuteCommandOmit()
			{
				return SelectedContain != null;
			}

			private DelegateCommand _CommandContain;
			public DelegateCommand CommandContain => _CommandContain ?? (_CommandContain = new DelegateCommand(ExecuteCommandContain, CanExecuteCommandContain));

			private void ExecuteCommandContain()
			{
				if (SelectedOmit == null)
					return;

				var selected = SelectedOmit;
				if (Omit.Contains(selected))
				{
					Omit.Remove(selected);
					SelectedOmit = null;

					var newContain = Contain.ToList();
					newContain.Add(selected);
					Contain.Clear();
					// Same rebuild as for Omit, ordered by each item's ToString text.
					Contain.AddRange(newContain.OrderBy(e => e.ToString()));

					SelectedContain = selected;
				}
			}

			private bool CanExecuteCommandContain()
			{
				return SelectedOmit != null;
			}
		}
	}
}
