/*
 * View model for a generic dialog. Four bindable properties set the message text and whether the
 * text, the OK button and the Cancel button are shown. The OK and Cancel commands only raise
 * OKButtonClicked or CancelButtonClicked, and the owner of the dialog handles them. SetProperty
 * raises change notification only when the new value differs from the stored one.
 */
using PAData;
using PAData.Common;
using Prism.Commands;
using Prism.Mvvm;

namespace PAUIModule.Common
{
    public class DefaultDialogVM : ViewModelBase
    {
        string _Text = "";
        public string Text
        {
            get { return _Text; }
            set { SetProperty(ref _Text, value); }
        }
        bool _ShowText = true;
        public bool ShowText
        {
            get { return _ShowText; }
            set { SetProperty(ref _ShowText, value); }
        }
        bool _ShowOKButton = true;
        public bool ShowOKButton
        {
            get { return _ShowOKButton; }
            set { SetProperty(ref _ShowOKButton, value); }
        }
        bool _ShowCancelButton = true;
        public bool ShowCancelButton
        {
            get { return _ShowCancelButton; }
            set { SetProperty(ref _ShowCancelButton, value); }
        }
        DelegateCommand _CancelCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                // The command is created on first read and then reused, so the binding and any
                // later RaiseCanExecuteChanged call act on the same instance.
                return _CancelCommand ?? (_CancelCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand));
            }
        }
        public event System.EventHandler CancelButtonClicked;
        public void ExecuteCancelCommand()
        {
            CancelButtonClicked?.Invoke(this, System.EventArgs.Empty);
        }
        public virtual bool CanExecuteCancelCommand()
        {
            return true;
        }
        public event System.EventHandler OKButtonClicked;
        DelegateCommand _OKCommand;
        public DelegateCommand OKCommand
        {
            get
            {
                return _OKCommand ?? (_OKCommand = new DelegateCommand(ExecuteOKCommand, CanExecuteOKCommand));
            }
        }
        public void ExecuteOKCommand()
        {
            OKButtonClicked?.Invoke(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Both CanExecute methods are virtual and return true here. A subclass that overrides them
        /// can call CheckCanExecuteCommands from the base class so that bound buttons re-query
        /// their state.
        /// </summary>
        public virtual bool CanExecuteOKCommand()
        {
            return true;
        }
    }
}
