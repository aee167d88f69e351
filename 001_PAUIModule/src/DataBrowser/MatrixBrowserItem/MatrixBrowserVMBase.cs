/*
 * Holds an integer digital zoom level for a set of browsable items, together with lower and upper
 * limits, and keeps Min ≤ zoom ≤ Max with all three at least 1. Setting the zoom pushes the
 * clamped value into every item that BrowseItems returns at that moment, then raises
 * ItemDigitalZoomChanged. ZoomEasy moves the zoom along a geometric ladder built from
 * ZoomEasySpeed. The three lazily created commands route reset, zoom in and zoom out into that
 * same setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    public class MatrixBrowserVMBase : Common.ViewModelBase, IZoomable
    {
        /// <summary>
        ///  IMatrixBrowsable
        /// </summary>
        public virtual IEnumerable<IMatrixBrowsable> BrowseItems 
        {
            get
            {
                // The base class yields no items, so setting ItemDigitalZoom here only stores the
                // value and raises the event; derived view models override this to supply the
                // items that receive the zoom.
                yield break;
            }
        }
        /// <summary>
        ///  Sheet
        /// </summary>
        public int ItemDigitalZoomMax
        {
            get
            {
                return _ItemDigitalZoomMax;
            }
            set
            {
                // Lowering Max below Min drags Min down, and lowering it below the current zoom
                // drags the zoom down. For example, with Min 3 and zoom 5, setting Max to 2 ends
                // with Min 2 and zoom 2.
                var Val = Math.Max(1, value);
                _ItemDigitalZoomMax = Val;
                if (ItemDigitalZoomMax < ItemDigitalZoomMin)
                {
                    ItemDigitalZoomMin = ItemDigitalZoomMax;
                }
                if (ItemDigitalZoomMax < ItemDigitalZoom)
                {
                    ItemDigitalZoom = ItemDigitalZoomMax;
                }
            }
        }
        int _ItemDigitalZoomMax = 1;

        /// <summary>
        ///  Sheet 
        /// </summary>
        public int ItemDigitalZoomMin
        {
            get
            {
                return _ItemDigitalZoomMin;
            }
            set
            {
                // Mirror of the Max setter: a Min above Max pushes Max up, and a Min above the
                // current zoom pushes the zoom up, so the ordering holds whichever limit is set
                // first.
                var Val = Math.Max(1, value);
                _ItemDigitalZoomMin = Val;
                if (ItemDigitalZoomMax < ItemDigitalZoomMin)
                {
                    ItemDigitalZoomMax = ItemDigitalZoomMin;
                }
                if (ItemDigitalZoom < ItemDigitalZoomMin)
                {
                    ItemDigitalZoom = ItemDigitalZoomMin;
                }
            }
        }
        int _ItemDigitalZoomMin = 1;

        /// <summary>
        ///  Sheet 
        /// </summary>
        public int ItemDigitalZoom
        {
            get
            {
                return _ItemDigitalZoom;
            }
            set
            {
                // Clamps into [Min, Max] with a floor of 1: with Min 2 and Max 8, a request of 0
                // becomes 2 and 20 becomes 8. Every assignment re-applies the value to the items
                // and raises the event, even when the value is unchanged.
                var Val = Math.Max(1, Math.Max(ItemDigitalZoomMin, Math.Min(ItemDigitalZoomMax, value)));
                _ItemDigitalZoom = Val;

                foreach (var item in BrowseItems)
                {
                    item.DigitalZoom = Val;
                }

                if (ItemDigitalZoomChanged != null)
                    ItemDigitalZoomChanged(this, EventArgs.Empty);
            }
        }
        int _ItemDigitalZoom = 1;

        /// <summary>
        /// ZoomEasy  1.1,1.2 , 2 
        /// </summary>
        public double ZoomEasySpeed
        {
            get
            {
                return _ZoomEasySpeed;
            }
            set
            {
                // Kept within [1.1, 2]. The lower bound makes the powers in ZoomEasy keep growing,
                // so its loop always finds a stopping value.
                _ZoomEasySpeed = Math.Max(1.1, Math.Min(2, value)) ;
            }
        }
        double _ZoomEasySpeed = 1.2;

        /// <summary>
        ///  Zoom 
        /// </summary>
        public void ZoomEasy(eZoom Zoom)
        {
            // Walks floor(speed^1), floor(speed^2), and so on; with speed 1.2 these are 1, 1, 1,
            // 2, 2, 2, 3. Zoom in takes the first value above the current zoom, so 2 goes to 3.
            // Zoom out takes the value just before the first one at or above the current zoom, so
            // 3 goes to 2 and 1 stays 1. Any other eZoom value sets 1. The setter still clamps, so
            // zooming in at Max stays at Max.
            var PrevNewVal = 1;
            var Index = 1;
            while (true)
            {
                var NewVal = (int)(Math.Pow(ZoomEasySpeed, Index));
                if (Zoom == eZoom.ZoomIn)
                {
                    if (ItemDigitalZoom < NewVal)
                    {
                        ItemDigitalZoom = NewVal;
                        break;
                    }
                }
                else if (Zoom == eZoom.ZoomOut)
                {
                    if (ItemDigitalZoom <= NewVal)
                    {
                        ItemDigitalZoom = PrevNewVal;
                        break;
                    }
                }
                else
                {
                    ItemDigitalZoom = 1;
                    break;
                }

                PrevNewVal = NewVal;
                Index++;
            }
        }

        public event EventHandler ItemDigitalZoomChanged;

        /// <summary>
        /// Each command is created on first access and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public Prism.Commands.DelegateCommand ZoomResetCommand
        {
            get
            {
                if (zoomResetCommand == null)
                    zoomResetCommand = new Prism.Commands.DelegateCommand(ExecuteZoomReset);

                return zoomResetCommand;
            }
        }
        Prism.Commands.DelegateCommand zoomResetCommand;

        void ExecuteZoomReset()
        {
            // The setter raises 1 to ItemDigitalZoomMin, so reset means the lowest allowed zoom.
            ItemDigitalZoom = 1;
        }

        public Prism.Commands.DelegateCommand ZoomInCommand
        {
            get
            {
                if (zoomInCommand == null)
                    zoomInCommand = new Prism.Commands.DelegateCommand(ExecuteZoomIn);

                return zoomInCommand;
            }
        }
        Prism.Commands.DelegateCommand zoomInCommand;

        void ExecuteZoomIn()
        {
            var Zoom = eZoom.ZoomIn;
            ZoomEasy(Zoom);
        }

        public Prism.Commands.DelegateCommand ZoomOutCommand
        {
            get
            {
                if (zoomOutCommand == null)
                    zoomOutCommand = new Prism.Commands.DelegateCommand(ExecuteZoomOut);

                return zoomOutCommand;
            }
        }
        Prism.Commands.DelegateCommand zoomOutCommand;

        void ExecuteZoomOut()
        {
            var Zoom = eZoom.ZoomOut;
            ZoomEasy(Zoom);
        }
    }
}
