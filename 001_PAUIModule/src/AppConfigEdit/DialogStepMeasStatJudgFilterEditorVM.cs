/*
 * Holds the dialog state as two pairs of observable omit and contain lists, one pair for enum step
 * judgments and one for string judgments, plus one selection per list and four move commands.
 * Selecting an item in one list clears the selection in its partner list, and each selection
 * change re-evaluates the command that moves items out of the partner list. A move takes the
 * selected item from its source list, adds it to the destination, calls Sort to restore display
 * order, and selects the moved item in its new list. JudgmentType decides which pair the view
 * shows.
 */
using PAData;
using PAUIModule.Common;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PAUIModule.AppConfigEdit
{
    public partial class DialogStepMeasStatJudgFilterEditor
    {
        /// <summary>
        /// Text, OKButtonClicked, CancelButtonClicked, SetProperty and RaisePropertyChanged are not
        /// declared in this class and come from DefaultDialogVM.
        /// </summary>
        public class DialogStepMeasStatJudgFilterEditorVM : DefaultDialogVM
        {
            /// <summary>
            /// 選択されている除外判定
            /// </summary>
            JudgString<eJudgmentCodeStep> _SelectedOmitJudgment = null;
            public JudgString<eJudgmentCodeStep> SelectedOmitJudgment
            {
                get
                {
                    return _SelectedOmitJudgment;
                }
                set
                {
                    SetProperty<JudgString<eJudgmentCodeStep>>(ref _SelectedOmitJudgment, value);
                    // This selection is what CommandContainJudgment moves out of the omit list, so
                    // that command's enabled state is refreshed on every change.
                    CommandContainJudgment.RaiseCanExecuteChanged();
                    // Clearing the partner selection keeps at most one item of the pair selected.
                    // The recursion stops because the partner setter clears back only when it
                    // receives a non-null value.
                    if (value != null)
                        SelectedContainJudgment = null;
                }
            }
            /// <summary>
            /// 選択されている除外しない判定
            /// </summary>
            JudgString<eJudgmentCodeStep> _SelectedContainJudgment = null;
            public JudgString<eJudgmentCodeStep> SelectedContainJudgment
            {
                get
                {
                    return _SelectedContainJudgment;
                }
                set
                {
                    SetProperty<JudgString<eJudgmentCodeStep>>(ref _SelectedContainJudgment, value);
                    CommandOmitJudgment.RaiseCanExecuteChanged();
                    if (value != null)
                        SelectedOmitJudgment = null;
                }
            }

            /// <summary>
            /// 選択されている除外判定（以下）
            /// </summary>
            JudgString<string> _SelectedOmitOJudgment = null;
            public JudgString<string> SelectedOmitOJudgment
            {
                get
                {
                    return _SelectedOmitOJudgment;
                }
                set
                {
                    SetProperty<JudgString<string>>(ref _SelectedOmitOJudgment, value);
                    CommandContainOJudgment.RaiseCanExecuteChanged();
                    if (value != null)
                        SelectedContainOJudgment = null;
                }
            }
            /// <summary>
            /// 選択されている除外しない判定（以下）
            /// </summary>
            JudgString<string> _SelectedContainOJudgment = null;
            public JudgString<string> SelectedContainOJudgment
            {
                get
                {
                    return _SelectedContainOJudgment;
                }
                set
                {
                    SetProperty<JudgString<string>>(ref _SelectedContainOJudgment, value);
                    CommandOmitOJudgment.RaiseCanExecuteChanged();
                    if (value != null)
                        SelectedOmitOJudgment = null;
                }
            }

            /// <summary>
            /// 判定、判定（以下）のどちらを入力するか
            /// </summary>
            public eJudgmentType JudgmentType
            {
                get
                {
                    return _JudgmentType;
                }
                set
                {
                    // ShowJudgment and ShowOJudgment are derived from this value, so their change
                    // notifications are raised here. Exactly one of them is true for MeasJudg or
                    // MeasOJudg, and neither is true for any other value.
                    _JudgmentType = value;
                    RaisePropertyChanged("ShowJudgment");
                    RaisePropertyChanged("ShowOJudgment");
                }
            }
            private eJudgmentType _JudgmentType = eJudgmentType.MeasJudg;

            /// <summary>
            /// 判定の入力部分を表示するか
            /// </summary>
            public bool ShowJudgment
            {
                get
                {
                    return JudgmentType == eJudgmentType.MeasJudg;
                }
            }
            /// <summary>
            /// 判定(以下)の入力部分を表示するか
            /// </summary>
            public bool ShowOJudgment
            {
                get
                {
                    return JudgmentType == eJudgmentType.MeasOJudg;
                }
            }

            /// <summary>
            /// 除外する判定
            /// </summary>
            public ObservableCollection<JudgString<eJudgmentCodeStep>> OmitJudgment { get; } = new ObservableCollection<JudgString<eJudgmentCodeStep>>();

            /// <summary>
            /// 除外しない判定
            /// </summary>
            public ObservableCollection<JudgString<eJudgmentCodeStep>> ContainJudgment { get; } = new ObservableCollection<JudgString<eJudgmentCodeStep>>();

            /// <summary>
            /// 除外する判定（以下）
            /// </summary>
            public ObservableCollection<JudgString<string>> OmitOJudgment { get; } = new ObservableCollection<JudgString<string>>();

            /// <summary>
            /// 除外しない判定（以下）
            /// </summary>
            public ObservableCollection<JudgString<string>> ContainOJudgment { get; } = new ObservableCollection<JudgString<string>>();

            DelegateCommand _CommandOmitJudgment = null;
            public DelegateCommand CommandOmitJudgment
            {
                get
                {
                    // The command is created on first access and cached, so the view and the
                    // selection setters all work with one instance.
                    return _CommandOmitJudgment ?? (_CommandOmitJudgment = new DelegateCommand(() =>
                    {
                        if (SelectedContainJudgment == null)
                            return;
                        var obj = SelectedContainJudgment;
                        // JudgString does not override Equals, so Contains matches by reference.
                        // Only the exact object held in this list qualifies.
                        if (ContainJudgment.Contains(obj))
                        {
                            ContainJudgment.Remove(obj);
                            // Clearing the source selection goes through its setter, which
                            // disables this command before the destination list is rebuilt.
                            SelectedContainJudgment = null;
                            var omit = OmitJudgment.ToList();
                            omit.Add(obj);
                            OmitJudgment.Clear();
                            // The destination is rebuilt as a sorted copy that includes the item.
                            // Sort then reorders it again so that Undefined comes last.
                            OmitJudgment.AddRange(omit.OrderBy((e) => e.Judg));
                            Sort();
                            // Selecting the moved item in its new list also clears the partner
                            // selection and enables the reverse command, so the move can be undone
                            // right away.
                            SelectedOmitJudgment = obj;
                        }
                    }, () =>
                    {
                        // This is enabled only while a contain item is selected. The selection
                        // setters call RaiseCanExecuteChanged, so this check is re-evaluated
                        // whenever the selection changes.
                        return SelectedContainJudgment != null;
                    }));
                }
            }
            DelegateCommand _CommandContainJudgment = null;
            public DelegateCommand CommandContainJudgment
            {
                get
                {
                    // This mirrors CommandOmitJudgment and moves the selected omit item back into
                    // the contain list.
                    return _CommandContainJudgment ?? (_CommandContainJudgment = new DelegateCommand(() =>
                    {
                        if (SelectedOmitJudgment == null)
                            return;
                        var obj = SelectedOmitJudgment;
                        if (OmitJudgment.Contains(obj))
                        {
                            OmitJudgment.Remove(obj);
                            SelectedOmitJudgment = null;
                            var contain = ContainJudgment.ToList();
                            contain.Add(obj);
                            ContainJudgment.Clear();
                            ContainJudgment.AddRange(contain.OrderBy((e) => e.Judg));
                            Sort();
                            SelectedContainJudgment = obj;
                        }
                    }, () =>
                    {
                        return SelectedOmitJudgment != null;
                    }));
                }
            }
            DelegateCommand _CommandOmitOJudgment = null;
            public DelegateCommand CommandOmitOJudgment
            {
                get
                {
                    // The string pair follows the same steps as the enum pair, with Sort putting
                    // the empty string last.
                    return _CommandOmitOJudgment ?? (_CommandOmitOJudgment = new DelegateCommand(() =>
                    {
                        if (SelectedContainOJudgment == null)
                            return;
                        var obj = SelectedContainOJudgment;
                        if (ContainOJudgment.Contains(obj))
                        {
                            ContainOJudgment.Remove(obj);
                            SelectedContainOJudgment = null;
                            var omit = OmitOJudgment.ToList();
                            omit.Add(obj);
                            OmitOJudgment.Clear();
                            OmitOJudgment.AddRange(omit.OrderBy((e) => e.Judg));
                            Sort();
                            SelectedOmitOJudgment = obj;
                        }
                    }, () =>
                    {
                        return SelectedContainOJudgment != null;
                    }));
                }
            }
            DelegateCommand _CommandContainOJudgment = null;
            public DelegateCommand CommandContainOJudgment
            {
                get
                {
                    return _CommandContainOJudgment ?? (_CommandContainOJudgment = new DelegateCommand(() =>
                    {
                        if (SelectedOmitOJudgment == null)
                            return;
                        var obj = SelectedOmitOJudgment;
                        if (OmitOJudgment.Contains(obj))
                        {
                            OmitOJudgment.Remove(obj);
                            SelectedOmitOJudgment = null;
                            var contain = ContainOJudgment.ToList();
                            contain.Add(obj);
                            ContainOJudgment.Clear();
                            ContainOJudgment.AddRange(contain.OrderBy((e) => e.Judg));
                            Sort();
                            SelectedContainOJudgment = obj;
                        }
                    }, () =>
                    {
                        return SelectedOmitOJudgment != null;
                    }));
                }
            }

            /// <summary>
            /// This is called by the window after loading and by every move command. The list
            /// properties are get-only, so the same collection instances are cleared and refilled
            /// in place rather than replaced.
            /// </summary>
            public void Sort()
            {
                // Enum items sort by numeric value, with Undefined mapped to int.MaxValue so it
                // goes last. For example, codes 3, Undefined, 1 become 1, 3, Undefined.
                var TmpOmitJudgment = OmitJudgment.OrderBy((e) => e.Judg == eJudgmentCodeStep.Undefined ? int.MaxValue : (int)e.Judg).ToList();
                OmitJudgment.Clear();
                OmitJudgment.AddRange(TmpOmitJudgment);
                var TmpContainJudgment = ContainJudgment.OrderBy((e) => e.Judg == eJudgmentCodeStep.Undefined ? int.MaxValue : (int)e.Judg).ToList();
                ContainJudgment.Clear();
                ContainJudgment.AddRange(TmpContainJudgment);

                // Strings sort with the default comparer, which puts the empty string first. The
                // block below moves it to the end, so "", "B", "A" becomes "A", "B", "".
                var TmpOmitOJudgment = OmitOJudgment.OrderBy((e) => e.Judg).ToList();
                OmitOJudgment.Clear();
                OmitOJudgment.AddRange(TmpOmitOJudgment);
                // Items are matched by reference, so the empty-string wrapper has to be located by
                // its Judg value before it can be removed and appended.
                if (OmitOJudgment.Any((e) => e.Judg == ""))
                {
                    var jb = OmitOJudgment.First((e) => e.Judg == "");
                    OmitOJudgment.Remove(jb);
                    OmitOJudgment.Add(jb);
                }
                var TmpContainOJudgment = ContainOJudgment.OrderBy((e) => e.Judg).ToList();
                ContainOJudgment.Clear();
                ContainOJudgment.AddRange(TmpContainOJudgment);
                if (ContainOJudgment.Any((e) => e.Judg == ""))
                {
                    var jb = ContainOJudgment.First((e) => e.Judg == "");
                    ContainOJudgment.Remove(jb);
                    ContainOJudgment.Add(jb);
                }
            }

            /// <summary>
            /// Wraps one judgment value for display in a list. Judg is fixed at construction.
            /// </summary>
            public class JudgString<T>
            {
                public T Judg { get; private set; }
                public JudgString(T Judg)
                {
                    this.Judg = Judg;
                }
                public override string ToString()
                {
                    // T is generic, so the value is cast through object before the cast to a
                    // concrete type. The runtime type test picks the matching
                    // DataDefine.GetStringFromJudg overload.
                    if (Judg is eJudge)
                        return DataDefine.GetStringFromJudg((eJudge)(object)Judg);
                    else if (Judg is eJudgmentCodeStep)
                        return DataDefine.GetStringFromJudg((eJudgmentCodeStep)(object)Judg);
                    else if (Judg is string)
                        return DataDefine.GetStringFromJudg((string)(object)Judg);
                    // Any other T falls back to the value's own ToString.
                    return Judg.ToString();
                }
            }
        }
    }
}
