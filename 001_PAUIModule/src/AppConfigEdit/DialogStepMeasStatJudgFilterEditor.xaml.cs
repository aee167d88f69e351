/*
 * Edits which step judgments and which string judgments a statistics filter omits, through a
 * window whose nested view model holds an omit list and a contain list for each kind. The caller
 * sets Filter and OJudgments before showing the window. Once content renders, UpdateBinding sorts
 * every candidate into one of the two lists. On OK, only the omit set for the active JudgmentType
 * is cleared and refilled in the caller's Filter object, and the other set is left as it was.
 */
using PAData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.AppConfigEdit
{
    /// <summary>
    /// DialogStepMeasStatJudgFilterEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogStepMeasStatJudgFilterEditor : Window
    {
        #region バインディングプロパティ
        /// <summary>
        /// ViewModel
        /// </summary>
        public DialogStepMeasStatJudgFilterEditorVM ViewModel { get { return DataContext as DialogStepMeasStatJudgFilterEditorVM; } }

        /// <summary>
        /// フィルタ
        /// </summary>
        public StepMeasStatFilter Filter { get { return _Filter; } set { _Filter = value; } }
        StepMeasStatFilter _Filter = null;

        /// <summary>
        /// 除外(以下)判定一覧
        /// </summary>
        public HashSet<string> OJudgments
        {
            get { return _OJudgments; }
            set
            {
                // A null assignment becomes an empty set, so UpdateBinding can enumerate
                // OJudgments without a null check.
                if (value != null)
                    _OJudgments = value;
                else
                    _OJudgments = new HashSet<string>();
            }
        }
        HashSet<string> _OJudgments = new HashSet<string>();
        #endregion

        #region 初期化
        /// <summary>
        /// The view model is created here, so the ViewModel property is non-null from construction
        /// on unless DataContext is replaced with another type.
        /// </summary>
        public DialogStepMeasStatJudgFilterEditor()
        {
            InitializeComponent();
            DataContext = new DialogStepMeasStatJudgFilterEditorVM();
            ViewModel.Text = PAUIModule.Properties.Resources.DialogStepMeasStatJudgFilterEditor_Text;
            ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
            ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
        }
        #endregion

        #region バインディング
        /// <summary>
        /// Loading waits for the first render so that Filter and OJudgments, which can only be
        /// assigned after construction, are already in place.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            UpdateBinding();
        }

        private void ViewModel_OKButtonClicked(object sender, EventArgs e)
        {
            if (Filter != null && ViewModel != null)
            {
                switch (ViewModel.JudgmentType)
                {
                    case eJudgmentType.MeasJudg:
                        // The filter's set is cleared first so items the user moved back to the
                        // contain list are dropped, then it is refilled from the omit list as
                        // shown.
                        Filter.OmitJudgment.Clear();
                        foreach (var item in ViewModel.OmitJudgment)
                        {
                            Filter.OmitJudgment.Add(item.Judg);
                        }
                        break;
                    case eJudgmentType.MeasOJudg:
                        Filter.OmitOJudgment.Clear();
                        foreach (var item in ViewModel.OmitOJudgment)
                        {
                            Filter.OmitOJudgment.Add(item.Judg);
                        }
                        break;
                }
                DialogResult = true;
            }
            else
                DialogResult = false;
        }

        private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// DataContextにバインディング
        /// </summary>
        private void UpdateBinding()
        {
            // Both lists are only appended to here and never cleared, so this expects to run once
            // on an empty view model.
            if (Filter == null || ViewModel == null)
                return;
            foreach (eJudgmentCodeStep judg in Enum.GetValues(typeof(eJudgmentCodeStep)))
            {
                // Values rejected by DataDefine.IsUsed appear in neither list. Because OK rebuilds
                // OmitJudgment from the omit list alone, any such value the filter held is gone
                // after OK.
                if (DataDefine.IsUsed(judg))
                {
                    if (Filter.OmitJudgment.Contains(judg))
                        ViewModel.OmitJudgment.Add(new DialogStepMeasStatJudgFilterEditorVM.JudgString<eJudgmentCodeStep>(judg));
                    else
                        ViewModel.ContainJudgment.Add(new DialogStepMeasStatJudgFilterEditorVM.JudgString<eJudgmentCodeStep>(judg));
                }
            }

            foreach (string op in OJudgments)
            {
                if (Filter.OmitOJudgment.Contains(op))
                    ViewModel.OmitOJudgment.Add(new DialogStepMeasStatJudgFilterEditorVM.JudgString<string>(op));
                else
                    ViewModel.ContainOJudgment.Add(new DialogStepMeasStatJudgFilterEditorVM.JudgString<string>(op));
            }
            ViewModel.Sort();
        }
        #endregion
    }
}
