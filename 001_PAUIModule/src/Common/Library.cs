/*
 * Provides a WPF-style folder picker and the base class for the module's view models.
 * FolderBrowserDialog adapts the Windows Forms folder browser to the WPF CommonDialog pattern:
 * ShowDialog leads to RunDialog, which copies the settings in and the chosen path back out.
 * ViewModelBase arranges view models in a parent/child tree. File open, close and save
 * notifications and the Can... checks recurse down the tree, while RaisePAUpdated climbs to the
 * root and then broadcasts to every node, children before their parent. It also exposes the main
 * window's data and configuration statically, and offers reflection helpers that refresh commands
 * and bindings.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Reflection;
using Prism.Mvvm;
using Prism.Commands;
using PAData;

namespace PAUIModule.Common
{
    public class FolderBrowserDialog : Microsoft.Win32.CommonDialog
    {
        /// <summary>
        /// Wraps the raw owner handle that CommonDialog passes in, because the Forms dialog's
        /// ShowDialog takes an IWin32Window.
        /// </summary>
        class Win32Window : IWin32Window
        {
            private IntPtr _handle;
            public Win32Window(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members

            public IntPtr Handle
            {
                get { return _handle; }
            }
            #endregion
        }

        public string Description { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }

        public FolderBrowserDialog()
        {
            this.Reset();
        }

        public override void Reset()
        {
            this.Description = string.Empty;
            this.RootFolder = Environment.SpecialFolder.Desktop;
            this.SelectedPath = string.Empty;
            this.ShowNewFolderButton = true;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = this.Description;
                dialog.RootFolder = this.RootFolder;
                dialog.SelectedPath = this.SelectedPath;
                dialog.ShowNewFolderButton = this.ShowNewFolderButton;
                // Any result other than OK, such as Cancel, returns false and leaves SelectedPath
                // unchanged, so the previous value survives a cancelled dialog.
                if (dialog.ShowDialog(new Win32Window(hwndOwner)) != DialogResult.OK)
                    return false;
                this.SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
    public abstract class ViewModelBase : BindableBase
    {
        //공용멤버: 전역에서 ViewModelBase 객체의 공용멤버에 대하여 접근할 수 있음.
        public static System.Windows.Window Main => MainWindow.Main;
        /// <summary>
        /// These are read through MainWindow on every access rather than cached.
        /// </summary>
        public static MainData MainData => MainWindow.MainWindowVM.MainData_Main;
        public static AppConfig AppConfig => MainWindow.MainWindowVM.AppConfig_Main;

        //계층구조: 이 객체의 하위단계의 뷰모델
        readonly System.Collections.Generic.HashSet<ViewModelBase> _Children = new System.Collections.Generic.HashSet<ViewModelBase>();
        public System.Collections.Generic.IEnumerable<ViewModelBase> Children
        {
            get { return _Children; }
        }
        protected System.Collections.Generic.IEnumerable<ViewModelBase> AllChildren
        {
            // Enumerates every descendant below this node, including the direct children.
            get { return _Children.SelectMany(c => new[] { c }.Concat(c.AllChildren)); }
        }
        private ViewModelBase Parent;

        public bool Add(ViewModelBase Child)
        {
            if (Child == null) { return false; }
            // Refuses a child that already has this node somewhere below it, because a cycle would
            // make AllChildren recurse without end. For example, after B.Add(A), a call to
            // A.Add(B) returns false.
            if (Child.AllChildren.Contains(this)) { return false; }
            if (_Children.Contains(Child)) { return false; }

            // RaisePAUpdated follows Parent upward, so Parent is set together with the set
            // membership and cleared again in Remove.
            Child.Parent = this;
            _Children.Add(Child);

            return true;
        }
        public bool Remove(ViewModelBase Child)
        {
            if (Child == null) { return false; }
            if (!_Children.Contains(Child)) { return false; }

            Child.Parent = null;
            _Children.Remove(Child);

            return true;
        }

        //파일 접근
        protected virtual bool CanOpenFile
        {
            get
            {
                // One refusing child anywhere in the subtree makes the whole node refuse. With no
                // children the answer is true.
                if (_Children.Any(e => !e.CanOpenFile)) { return false; }
                return true;
            }
        }
        protected virtual bool CanCloseFile
        {
            get
            {
                if (_Children.Any(e => !e.CanCloseFile)) { return false; }
                return true;
            }
        }
        protected virtual bool CanSaveFile
        {
            get
            {
                if (_Children.Any(e => !e.CanSaveFile)) { return false; }
                return true;
            }
        }

        protected virtual void OnFileOpening()
        {
            foreach (var child in Children) { child.OnFileOpening(); }
        }
        protected virtual void OnFileOpened()
        {
            foreach (var child in Children) { child.OnFileOpened(); }
        }
        protected virtual void OnFileClosing()
        {
            foreach (var child in Children) { child.OnFileClosing(); }
        }
        protected virtual void OnFileClosed()
        {
            foreach (var child in Children) { child.OnFileClosed(); }
        }
        protected virtual void OnFileSaving(bool SaveAs)
        {
            foreach (var child in Children) { child.OnFileSaving(SaveAs); }
        }
        protected virtual void OnFileSaved(bool SaveAs)
        {
            foreach (var child in Children) { child.OnFileSaved(SaveAs); }
        }

        //MainWindow의 OnPAUpdated에서 호출하면 모든 뷰모델의 OnPAUpdated를 호출
        protected void RaisePAUpdated(System.Object sender, PAUpdateParam param)
        {
            // Walks up to the root first so the broadcast starts at the top and reaches every view
            // model in the tree, not just this node's subtree. The original sender is passed along
            // unchanged.
            if (Parent != null)
            {
                Parent.RaisePAUpdated(sender, param);
            }
            else
            {
                PAUpdate(sender, param);
            }
        }
        public void RaisePAUpdated(PAUpdateParam param)
        {
            RaisePAUpdated(this, param);
        }

        void PAUpdate(System.Object sender, PAUpdateParam Param)
        {
            // Children are updated before this node's own OnPAUpdated runs, so a parent's handler
            // sees its children already updated.
            foreach (var child in Children) { child.PAUpdate(sender, Param); }
            OnPAUpdated(sender, Param);
        }

        //이벤트
        protected virtual void OnPAUpdated(System.Object sender, PAUpdateParam Param)
        {
        }
        protected void CheckCanExecuteCommands()
        {
            // Reads every public property through reflection, so each getter runs. Lazily created
            // commands, such as those in DefaultDialogVM, are built here if they have not been
            // read yet.
            var _Properies = GetType().GetProperties();
            foreach (var Property in _Properies)
            {
                var VMCommand = Property.GetValue(this) as DelegateCommandBase;
                VMCommand?.RaiseCanExecuteChanged();
            }
        }
        public void RaisePropertyChangedAll()
        {
            var _Properies = GetType().GetProperties();
            foreach (var Property in _Properies)
            {
                // Raises a change for every public property name, including the static ones
                // declared here, so all bindings re-read their values.
                this.RaisePropertyChanged(Property.Name);
            }
        }
    }
}
