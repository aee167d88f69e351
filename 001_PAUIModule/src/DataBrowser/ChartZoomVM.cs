using C1.WPF.C1Chart;
using PAUIModule.Common;
using Prism.Commands;
using System;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Zooms the X axis of a chart: Axis.Scale is the visible part of the whole range (1 = all),
    /// halved on zoom in and doubled on zoom out.
    /// </summary>
    public class ChartZoomVM : ViewModelBase, IZoomable
    {
        /// <summary>
        /// Smallest visible part of the range, 1/64.
        /// </summary>
        const double MinScale = 1.0 / 64;

        public C1Chart Chart { get; set; }

        #region コマンド

        private DelegateCommand _ZoomInCommand;
        public DelegateCommand ZoomInCommand =>
            _ZoomInCommand ?? (_ZoomInCommand = new DelegateCommand(ExecuteZoomInCommand));

        private DelegateCommand _ZoomOutCommand;
        public DelegateCommand ZoomOutCommand =>
            _ZoomOutCommand ?? (_ZoomOutCommand = new DelegateCommand(ExecuteZoomOutCommand));

        private DelegateCommand _ZoomResetCommand;
        public DelegateCommand ZoomResetCommand =>
            _ZoomResetCommand ?? (_ZoomResetCommand = new DelegateCommand(ExecuteZoomResetCommand));

        #endregion

        /// <summary>
        /// Without a chart the commands do nothing.
        /// </summary>
        private Axis AxisX => Chart?.View?.AxisX;

        private void ExecuteZoomInCommand()
        {
            if (AxisX == null) return;
            AxisX.Scale = Math.Max(MinScale, AxisX.Scale / 2);
        }

        private void ExecuteZoomOutCommand()
        {
            if (AxisX == null) return;
            AxisX.Scale = Math.Min(1, AxisX.Scale * 2);
        }

        private void ExecuteZoomResetCommand()
        {
            if (AxisX == null) return;
            AxisX.Scale = 1;
        }
    }
}
