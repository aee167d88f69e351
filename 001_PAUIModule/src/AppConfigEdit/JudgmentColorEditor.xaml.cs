/*
 * A WPF user control and its nested view model for editing the judgment color tables held by
 * AppConfig.JudgmentColorTable. Six collection properties read straight through to that table:
 * fixed-judgment colors for sheet, piece and step, and string-keyed "OJudg" colors for the same
 * three levels. The add commands open DialogAddOJudg with the level's existing names, then
 * AddOJudg appends the result. The remove commands confirm and then delete. The initialize command
 * resets the table, then BindingUpdate raises change notifications for all six collections and
 * fires RefreshEvent, which the control answers by refreshing its six grids.
 * JudgNameValidationRule wraps DataDefine.OJudgmentNameValidate for binding validation.
 */
using C1.WPF.Extended;
using PAData;
using PAUIModule.Common;
using PAUIModule.Properties;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static PAData.JudgmentColorTable;
using MessageBox = PAUIModule.Common.MessageBox;

namespace PAUIModule.AppConfigEdit
{
    /// <summary>
    /// JudgmentColorEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class JudgmentColorEditor : UserControl
    {
        #region ViewModel

        /// <summary>
        /// Returns null whenever DataContext is not a JudgmentColorEditorVM, so the constructor
        /// must assign DataContext before using this property.
        /// </summary>
        public JudgmentColorEditorVM ViewModel => DataContext as JudgmentColorEditorVM;

        public class JudgmentColorEditorVM : ViewModelBase
        {
            #region Property

            /// <summary>
            /// Each of these properties goes through ColorTable on every read, so it yields null
            /// while AppConfig or its table is null. Bindings see a replaced table only after
            /// BindingUpdate raises PropertyChanged for them.
            /// </summary>
            public ObservableCollection<JudgColor<eJudge>> SheetJudgColor => ColorTable?.SheetJudgColor;
            public ObservableCollection<JudgColor<eJudge>> PieceJudgColor => ColorTable?.PieceJudgColor;
            public ObservableCollection<JudgColor<eJudgmentCodeStep>> StepJudgColor => ColorTable?.StepJudgColor;
            public ObservableCollection<JudgColor<string>> SheetOJudgColor => ColorTable?.SheetOJudgColor;
            public ObservableCollection<JudgColor<string>> PieceOJudgColor => ColorTable?.PieceOJudgColor;
            public ObservableCollection<JudgColor<string>> StepOJudgColor => ColorTable?.StepOJudgColor;
            public JudgmentColorTable ColorTable => AppConfig?.JudgmentColorTable;

            public ColorPalette ColorPalette
            {
                get => _ColorPalette;
                set => SetProperty(ref _ColorPalette, value);
            }
            /// <summary>
            /// The palette starts as UILibrary.ColorPalette_Vivid; the setter raises change
            /// notification through SetProperty.
            /// </summary>
            private ColorPalette _ColorPalette = UILibrary.ColorPalette_Vivid;

            #endregion

            #region Command

            private DelegateCommand _InitializeOJudgColorCommand;
            /// <summary>
            /// The command is created on first access and the same instance is reused afterwards;
            /// the other commands below follow the same pattern.
            /// </summary>
            public DelegateCommand InitializeOJudgColorCommand => _InitializeOJudgColorCommand ?? (_InitializeOJudgColorCommand = new DelegateCommand(ExecuteInitializeOJudgColorCommand));

            /// <summary>
            /// Nothing changes unless the user answers OK. After ColorTable.Initialize,
            /// BindingUpdate makes every binding re-read its collection from the table and
            /// refreshes the grids, so the view shows the reset contents.
            /// </summary>
            private void ExecuteInitializeOJudgColorCommand()
            {
                MessageBoxResult result = MessageBox.Show(PAUIModule.Properties.Resources.DialogAddOJudg_Initialize, PAUIModule.Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question) ;
                if (result == MessageBoxResult.OK)
                {
                    ColorTable.Initialize();
                    BindingUpdate();
                }
            }

            private DelegateCommand<JudgColor<String>> _AddSheetOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> AddSheetOJudgColorCommand => _AddSheetOJudgColorCommand ?? (_AddSheetOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteAddSheetOJudgColorCommand));

            /// <summary>
            /// Shows a modal DialogAddOJudg owned by Main and centred on it. Only a result of true,
            /// not false or null, leads to an addition.
            /// </summary>
            private void ExecuteAddSheetOJudgColorCommand(JudgColor<String> value)
            {
                DialogAddOJudg dialog = new DialogAddOJudg();
                dialog.Owner = Main;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // The judgment names already in SheetOJudgColor are put into the dialog's
                // InvalidJudgName list before it is shown.
                foreach (var item in ColorTable.SheetOJudgColor.Select(e => e.Judg))
                {
                    dialog.ViewModel.InvalidJudgName.Add(item);
                }

                if (dialog.ShowDialog() == true)
                {
                    // AddOJudg checks for a duplicate name again before adding, so an existing
                    // name is never added twice here.
                    AddOJudg(eOJudgType.Sheet, dialog.ViewModel.JudgName, dialog.ViewModel.JudgColor);
                }
            }

            private DelegateCommand<JudgColor<String>> _AddPieceOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> AddPieceOJudgColorCommand => _AddPieceOJudgColorCommand ?? (_AddPieceOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteAddPieceOJudgColorCommand));

            /// <summary>
            /// Same flow as the sheet command, but it works on PieceOJudgColor.
            /// </summary>
            private void ExecuteAddPieceOJudgColorCommand(JudgColor<String> value)
            {
                DialogAddOJudg dialog = new DialogAddOJudg();
                dialog.Owner = Main;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                foreach (var item in ColorTable.PieceOJudgColor.Select(e => e.Judg))
                {
                    dialog.ViewModel.InvalidJudgName.Add(item);
                }

                if (dialog.ShowDialog() == true)
                {
                    AddOJudg(eOJudgType.Piece, dialog.ViewModel.JudgName, dialog.ViewModel.JudgColor);
                }
            }

            private DelegateCommand<JudgColor<String>> _AddStepOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> AddStepOJudgColorCommand => _AddStepOJudgColorCommand ?? (_AddStepOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteAddStepOJudgColorCommand));

            /// <summary>
            /// Same flow as the sheet command, but it works on StepOJudgColor.
            /// </summary>
            private void ExecuteAddStepOJudgColorCommand(JudgColor<String> value)
            {
                DialogAddOJudg dialog = new DialogAddOJudg();
                dialog.Owner = Main;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                foreach (var item in ColorTable.StepOJudgColor.Select(e => e.Judg))
                {
                    dialog.ViewModel.InvalidJudgName.Add(item);
                }

                if (dialog.ShowDialog() == true)
                {
                    AddOJudg(eOJudgType.Step, dialog.ViewModel.JudgName, dialog.ViewModel.JudgColor);
                }
            }

            private DelegateCommand<JudgColor<String>> _RemoveSheetOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> RemoveSheetOJudgColorCommand => _RemoveSheetOJudgColorCommand ?? (_RemoveSheetOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteRemoveSheetOJudgColorCommand));

            /// <summary>
            /// Any answer other than OK leaves the collection unchanged.
            /// </summary>
            private void ExecuteRemoveSheetOJudgColorCommand(JudgColor<String> value)
            {
                if(MessageBox.Show(PAUIModule.Properties.Resources.JudgmentColorEditor_RemoveCheck, PAUIModule.Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }

                // The item is removed from the table's own collection, so the configuration itself
                // changes. The ObservableCollection raises its own change notification, so
                // BindingUpdate is not needed.
                if (SheetOJudgColor.Contains(value))
                {
                    SheetOJudgColor.Remove(value);
                }
            }

            private DelegateCommand<JudgColor<String>> _RemovePieceOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> RemovePieceOJudgColorCommand => _RemovePieceOJudgColorCommand ?? (_RemovePieceOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteRemovePieceOJudgColorCommand));

            private void ExecuteRemovePieceOJudgColorCommand(JudgColor<String> value)
            {
                if (MessageBox.Show(PAUIModule.Properties.Resources.JudgmentColorEditor_RemoveCheck, PAUIModule.Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }

                if (PieceOJudgColor.Contains(value))
                {
                    PieceOJudgColor.Remove(value);
                }
            }

            private DelegateCommand<JudgColor<String>> _RemoveStepOJudgColorCommand;
            public DelegateCommand<JudgColor<String>> RemoveStepOJudgColorCommand => _RemoveStepOJudgColorCommand ?? (_RemoveStepOJudgColorCommand = new DelegateCommand<JudgColor<String>>(ExecuteRemoveStepOJudgColorCommand));

            private void ExecuteRemoveStepOJudgColorCommand(JudgColor<String> value)
            {
                if (MessageBox.Show(PAUIModule.Properties.Resources.JudgmentColorEditor_RemoveCheck, PAUIModule.Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }

                if (StepOJudgColor.Contains(value))
                {
                    StepOJudgColor.Remove(value);
                }
            }

            #endregion

            #region Event Handler

            /// <summary>
            /// The hosting control subscribes to this event to refresh the grids' item views after
            /// a rebind.
            /// </summary>
            public event System.EventHandler RefreshEvent;

            /// <summary>
            /// Raises PropertyChanged for all six collections so bindings fetch them again from the
            /// current ColorTable. It then fires RefreshEvent so each grid also regenerates its
            /// rows when the collection instances are unchanged.
            /// </summary>
            private void BindingUpdate()
            {
                RaisePropertyChanged(nameof(SheetJudgColor));
                RaisePropertyChanged(nameof(PieceJudgColor));
                RaisePropertyChanged(nameof(StepJudgColor));
                RaisePropertyChanged(nameof(SheetOJudgColor));
                RaisePropertyChanged(nameof(PieceOJudgColor));
                RaisePropertyChanged(nameof(StepOJudgColor));
                RefreshEvent?.Invoke(this, System.EventArgs.Empty);
            }

            #endregion

            /// <summary>
            /// Selects the target collection by level; an enum value outside Sheet, Piece and Step
            /// throws a plain Exception. The new entry is added only when no existing entry has the
            /// same Judg. The comparison uses string inequality, so it is case-sensitive: for
            /// example, "NG1" and "ng1" can both be added.
            /// </summary>
            private void AddOJudg(eOJudgType OJudgType, string OJudgment, Color Color)
            {
                ObservableCollection<JudgColor<String>> colors;

                switch (OJudgType)
                {
                    case eOJudgType.Sheet:
                        colors = ColorTable.SheetOJudgColor;
                        break;
                    case eOJudgType.Piece:
                        colors = ColorTable.PieceOJudgColor;
                        break;
                    case eOJudgType.Step:
                        colors = ColorTable.StepOJudgColor;
                        break;
                    default:
                        throw new System.Exception();
                }

                // All returns true on an empty collection, so the first entry for a level is
                // always added.
                if (colors.All(e => e.Judg != OJudgment))
                {
                    colors.Add(new JudgColor<String>(OJudgment, Color, true));
                }
            }


            #region Override Method

            /// <summary>
            /// Rebinds only when the app config or the test data has been updated; other update
            /// notices are ignored.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                if (Param.IsAppConfigUpdated || Param.IsTestDataUpdated)
                {
                    BindingUpdate();
                }
            }

            #endregion

        }

        #endregion

        #region Enum

        /// <summary>
        /// Sheet is explicitly 0, so Piece is 1 and Step is 2.
        /// </summary>
        public enum eOJudgType
        {
            Sheet = 0,
            Piece,
            Step,
        }

        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent creates the named grids, DataContext must be set
        /// before ViewModel can return non-null, and only then can the handler be subscribed.
        /// </summary>
        public JudgmentColorEditor()
        {
            this.InitializeComponent();
            this.DataContext = new JudgmentColorEditorVM();
            ViewModel.RefreshEvent += ViewModel_RefreshEvent;

        }

        /// <summary>
        /// Items.Refresh rebuilds each grid's view from its current source, so rows pick up values
        /// changed without notification.
        /// </summary>
        private void ViewModel_RefreshEvent(object sender, System.EventArgs e)
        {
            sheetgrid.Items.Refresh();
            piecegrid.Items.Refresh();
            stepgrid.Items.Refresh();
            sheetogrid.Items.Refresh();
            pieceogrid.Items.Refresh();
            stepogrid.Items.Refresh();
        }
    }



    /// <summary>
    /// A binding validation rule for OJudg names that passes the bound value to the static
    /// Validate.
    /// </summary>
    public class JudgNameValidationRule : System.Windows.Controls.ValidationRule
    {
        #region Override Method

        /// <summary>
        /// The cast throws InvalidCastException for a non-string value; a null value is passed
        /// through as null.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string OJudgmentName = (string)value;

            return Validate(OJudgmentName);
        }

        #endregion

        /// <summary>
        /// Public and static, so it can also be called outside a binding. A failure carries the
        /// localized DialogAddOJudg_InvalidChar message as its error content.
        /// </summary>
        public static ValidationResult Validate(string value)
        {
            bool result = DataDefine.OJudgmentNameValidate(value);

            if(result)
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, Resources.DialogAddOJudg_InvalidChar);
            }
        }
    }
}
