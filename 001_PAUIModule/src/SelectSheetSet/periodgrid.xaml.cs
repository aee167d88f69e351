/*
 * A grid of periods that scrolls the selected row into view whenever the bound PeriodVM reports a
 * selection change. The hiding DataContext property moves that subscription from the old PeriodVM
 * to the new one when it is assigned.
 */
using PAData;
using PAUIModule.Common;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.SelectSheetSet
{
    public partial class PeriodGrid : UserControl
    {
        /// <summary>
        /// Because of `new`, only assignments through a PeriodGrid-typed reference run this setter.
        /// Setting it through a base-typed reference or inherited context skips the subscription.
        /// </summary>
        public new object DataContext
        {
            get
            {
                return base.DataContext;
            }

            set
            {
                var o = base.DataContext as PeriodVM;
                if (o != null)
                {
                    o.SelectedItemChanged -= this.Tmp_SelectedItemChanged;
                }

                base.DataContext = value;

                o = base.DataContext as PeriodVM;
                if (o != null)
                {
                    o.SelectedItemChanged += this.Tmp_SelectedItemChanged;
                }
            }

        }

        private void Tmp_SelectedItemChanged()
        {
            // Any exception from scrolling is swallowed, so it does not reach whatever raised the
            // selection event.
            try
            { this.periodGrid.ScrollIntoView(this.periodGrid.SelectedItem); }
            catch { }
        }

        public PeriodGrid()
        {
            this.InitializeComponent();
        }
    }
}
