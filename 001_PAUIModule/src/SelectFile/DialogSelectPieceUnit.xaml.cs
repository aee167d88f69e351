/*
 * Modal dialog that asks for a TestDataReaderXyFly.ePieceUnit and returns the choice. The nested
 * view model extends DefaultDialogVM with the selected unit and a ShowWarning flag that is true
 * only for Pin. Its constructor hides the cancel button and sets the message text. The window
 * creates that view model, closes with a true DialogResult when the view model raises
 * OKButtonClicked, and calls CaptionBoxesHelper with ControlBoxes.None. The static Show method
 * runs the dialog modally and returns whatever PieceUnit holds once it closes.
 */
using CustomControlLibrary;
using PAData.Reader;
using PAUIModule.Common;
using PAUIModule.DebugTools;
using PAUIModule.Properties;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;


namespace PAUIModule.SelectFile
{
    /// <summary>
    /// DialogSelectPieceUnit.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogSelectPieceUnit : Window
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================
        public class DialogSelectPieceUnitVM : DefaultDialogVM
        {
            /// <summary>
            /// Setting the unit also raises ShowWarning, because that flag is computed from
            /// PieceUnit and has no setter of its own.
            /// </summary>
            public TestDataReaderXyFly.ePieceUnit PieceUnit
            {
                get { return _PieceUnit; }
                set { 
                    SetProperty(ref _PieceUnit, value);
                    RaisePropertyChanged(nameof(ShowWarning));
                }
            }
            /// <summary>
            /// Starts at the enum's default value, which Show returns if the selection is never
            /// changed.
            /// </summary>
            private TestDataReaderXyFly.ePieceUnit _PieceUnit;

            public bool ShowWarning => (PieceUnit == TestDataReaderXyFly.ePieceUnit.Pin);


            public DialogSelectPieceUnitVM() : base()
            {
                // These run after the base constructor, so they replace whatever DefaultDialogVM
                // set for ShowCancelButton and Text.
                ShowCancelButton = false;
                Text = Properties.Resources.DialogSelectPieceUnit_Message;
            }
        }
        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        public DialogSelectPieceUnitVM ViewModel => DataContext as DialogSelectPieceUnitVM;

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Events
        //==============================================================================================================

        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Constructor
        //==============================================================================================================
        public DialogSelectPieceUnit()
        {
            InitializeComponent();
            // DataContext must be set before the subscription below, because ViewModel reads it
            // back through an as cast and would be null earlier.
            DataContext = new DialogSelectPieceUnitVM();
            ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
            CaptionBoxesHelper.SetControlBoxes(this, ControlBoxes.None);
        }


        /// <summary>
        /// Setting DialogResult to true closes the modal window and ends the ShowDialog call in
        /// Show.
        /// </summary>
        private void ViewModel_OKButtonClicked(object sender, EventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Owner is optional; the dialog gets an owner only when one is passed. The ShowDialog
        /// result is not checked, so the selected unit is returned however the window was closed.
        /// </summary>
        public static TestDataReaderXyFly.ePieceUnit Show(Window Owner = null)
        {
            var sw = new DialogSelectPieceUnit();
            if (Owner != null)
            {
                sw.Owner = Owner;
            }                
            sw.ShowDialog();
            return sw.ViewModel.PieceUnit;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Overrides and Event handlers
        //==============================================================================================================
        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Methods
        //==============================================================================================================
        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
