/*
 * A WPF control that lays out sheet controls in a scrolling wrap panel, zooms them together and
 * reports which one was clicked. The constructor builds the ScrollViewer and WrapPanel in code and
 * places them in the XAML-declared Border. It also wires the nested view model so that its
 * BrowseItems enumerates the panel's children, which means a zoom change reaches every sheet
 * currently shown. Add and Remove attach and detach the mouse handlers that turn a press and
 * release on the same sheet into ResultIDChanged. Select highlights sheets matched by ResultID,
 * and Scroll brings the first match into view. MatrixFrameInfo holds brushes, spacing and
 * thickness settings for sheets and pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// MatrixBrowser.xaml   
    /// </summary>
     /// <summary>
    /// MatrixBrowserSingle.xaml  MatrixBrowserWrap.xaml,MatrixBrowserSinglePar.xaml
    /// </summary>
    public partial class MatrixBrowserWrap : UserControl
    {
        /// <summary>
        ///  (Matrix ) ScrollViewer
        /// </summary>
        ScrollViewer ScrollViewer;

        /// <summary>
        ///  (Matrix ) WrapPanel
        /// </summary>
        WrapPanel WrapPanel;

        /// <summary>
        ///   MouseDown   
        /// </summary>
        object MouseDownObj;

        /// <summary>
        ///     
        /// </summary>
        public MatrixBrowserWrapVM ViewModel
        {
            // Returns null if DataContext is later replaced with something other than a
            // MatrixBrowserWrapVM.
            get { return this.DataContext as MatrixBrowserWrapVM; }
        }

        /// <summary>
        ///  ( ) 
        /// </summary>
        public System.Windows.Controls.ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get
            {
                // Passes through to the inner ScrollViewer. The constructor starts it as Disabled,
                // so the WrapPanel gets a bounded width and wraps items onto new rows.
                return ScrollViewer.HorizontalScrollBarVisibility;
            }
            set
            {
                ScrollViewer.HorizontalScrollBarVisibility = value;
            }
        }

        /// <summary>
        ///  Matrix ResultID  
        /// </summary>
        public event Action<uint> ResultIDChanged;

        /// <summary>
        ///    
        /// </summary>
        double ElementMargin = 7;

        /// <summary>
        /// Only gates Ctrl+wheel zooming; the public Zoom method and the view model's commands
        /// still work when this is false.
        /// </summary>
        public bool CanZoom { get; set; } = true;

        public MatrixBrowserWrap()
        {
            InitializeComponent();

            // DataContext must be set first, because the ViewModel property reads it when
            // GetChildrenEvent is hooked at the end of the constructor.
            this.DataContext = new MatrixBrowserWrapVM();
            ScrollViewer = new ScrollViewer();
            ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            ScrollViewer.Padding = new Thickness(0, 0, 10, 0);
            ScrollViewer.PreviewMouseWheel += new MouseWheelEventHandler(ScrollViewer_PreviewMouseWheel);
            Border.Child = ScrollViewer;
            WrapPanel = new WrapPanel();
            ScrollViewer.Content = WrapPanel;
            ViewModel.GetChildrenEvent += ViewModel_GetChildrenEvent;
                //    
            this.Loaded += MatrixBrowserWrap_Loaded;
        }
        void MatrixBrowserWrap_Loaded(object sender, RoutedEventArgs e)
        {
            // Picks a starting zoom from the first sheet's size each time Loaded fires.
            Zoom(eZoom.Reset);
        }

        /// <summary>
        ///   ViewModel   IMatrixBrowsable   
        /// </summary>
        IEnumerable<IMatrixBrowsable> ViewModel_GetChildrenEvent()
        {
            // Lazy, so each enumeration walks the panel's current children and yields only those
            // that implement IMatrixBrowsable.
            foreach (var item in WrapPanel.Children)
            {
                var IMP = item as IMatrixBrowsable;
                if (IMP == null)
                    continue;
                yield return IMP;
            }
        }
        protected void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!CanZoom)
                return;

            //  Zoom 
            if (!Common.UILibrary.IsKeyDown(Key.LeftCtrl, Key.RightCtrl))
                return;

            //   Zoom
            var ZoomVal = (0 < e.Delta) ? eZoom.ZoomIn : eZoom.ZoomOut;
            // A positive Delta zooms in and anything else zooms out. Marking the event handled
            // stops the ScrollViewer from also scrolling.
            Zoom(ZoomVal, e);

            //Handled 
            e.Handled = true;
        }
        protected void Sheet_MouseDown(object sender, MouseEventArgs ev)
        {
            // Remembers the pressed element so MouseUp can check that the press and the release
            // landed on the same sheet.
            MouseDownObj = sender;
        }
        protected void Sheet_MouseUp(object sender, MouseEventArgs ev)
        {
            // Fires ResultIDChanged only when the release is on the same element as the last press
            // and that element is an IMatrixSheet. Pressing sheet A and releasing on sheet B
            // raises nothing.
            if (MouseDownObj == null)
                return;
            var Ctrl = sender as IMatrixSheet;
            if (Ctrl == null)
                return;
            //  Down   Up     
            if (MouseDownObj == sender)
            {
                //    
                if (ResultIDChanged != null)
                    ResultIDChanged(Ctrl.ResultID);
            }
        }

        /// <summary>
        ///  
        /// </summary>
        public void Zoom(eZoom ZoomVal)
        {
            Zoom(ZoomVal, null);
        }
        void Zoom(eZoom ZoomVal, MouseWheelEventArgs e)
        {
            //In , Out,Reset 
            if (ZoomVal == eZoom.ZoomIn || ZoomVal == eZoom.ZoomOut || ZoomVal == eZoom.Reset)
            {
                //  
                if (ZoomVal == eZoom.Reset)
                {
                    // Reset steps the first item's DigitalZoom up from Min until its
                    // ExpectedOriginalSize exceeds 200 in width or height, then applies that zoom
                    // to all items. With Min 1 and Max 10, a sheet 180 wide at zoom 3 and 240 wide
                    // at zoom 4 stops the loop at 4. If the sheet never exceeds 200, the loop ends
                    // at Max. With no items, the zoom falls to Min.
                    var FirstMatrixSheetCtrl 
                        = ViewModel.BrowseItems.FirstOrDefault();

                    var PreferedSize = 200; //  

                    //sheet      
                    if (FirstMatrixSheetCtrl != null)
                    {
                        for (int N = ViewModel.ItemDigitalZoomMin; N <= ViewModel.ItemDigitalZoomMax; N++)
                        {
                            FirstMatrixSheetCtrl.DigitalZoom = N;
                       
                            //    
                            if (PreferedSize < FirstMatrixSheetCtrl.ExpectedOriginalSize.Width)
                                break;
                            if (PreferedSize < FirstMatrixSheetCtrl.ExpectedOriginalSize.Height)
                                break;
                        }

                        int TenMM = FirstMatrixSheetCtrl.DigitalZoom;

                        ViewModel.ItemDigitalZoom = TenMM;
                    }
                    else
                    {
                        ViewModel.ItemDigitalZoom = ViewModel.ItemDigitalZoomMin;
                    }
                }
                else
                {
                    // Zoom in and out use the view model's stepping ladder, which stays within its
                    // Min and Max.
                    ViewModel.ZoomEasy(ZoomVal);
                }
                return;
            }
        }

        /// <summary>
        /// File  Folder 
        /// </summary>
        public bool Add(IEnumerable<IMatrixBrowsable> Ms)
        {
            // The sequence is materialized once before the loop. Items that are not
            // FrameworkElements are skipped without notice, and the method returns true in every
            // case.
            var MList = Ms.ToList();

            foreach (var item in MList)
            {
                var V = item as FrameworkElement;
                if (V == null)
                    continue;

                V.Margin = new Thickness(ElementMargin);

                // New items take the current shared zoom so they match the sheets already shown.
                item.DigitalZoom = ViewModel.ItemDigitalZoom;

                //  MouseDown
                V.MouseDown += Sheet_MouseDown;

                //  MouseUp
                V.MouseUp += Sheet_MouseUp;

                WrapPanel.Children.Add(V);
            }
            return true;
        }
        public bool Add(IMatrixBrowsable M)
        {
            return Add(new[] { M });
        }

        public bool Remove(IMatrixBrowsable b)
        {
            var V = b as FrameworkElement;
            if (V == null)
                return false;
            // Handlers are detached only for elements that are in the panel. False means the item
            // was not a FrameworkElement or was not present.
            if (WrapPanel.Children.Contains(V))
            {
                //  MouseDown
                V.MouseDown -= Sheet_MouseDown;

                // Click
                V.MouseUp -= Sheet_MouseUp;

                WrapPanel.Children.Remove(V);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  
        /// </summary>
        public void Clear()
        {
            // After this, BrowseItems is empty, so zoom changes affect nothing until items are
            // added again.
            WrapPanel.Children.Clear();
        }

        /// <summary>
        ///   WrapPanel    ResultID  
        ///       
        /// </summary>
        public void Select(uint ResultID)
        {
            // Every UIElement child loses its Effect first, so only sheets with the given ResultID
            // glow afterwards, and every such sheet does, not just the first. A ShadowDepth of 0
            // puts the shadow directly behind the sheet, so it shows as a halo.
            foreach (var item in WrapPanel.Children)
            {
                //  
                var Visual = item as UIElement;
                if (Visual == null)
                    continue;

                Visual.Effect = null;

                var C = item as IMatrixSheet;
                if (C == null)
                    continue;

                if (C.ResultID != ResultID)
                    continue;
                var Effect = new DropShadowEffect();
                Effect.ShadowDepth = 0;
                Effect.BlurRadius = 18;

                Effect.Color = Color.FromRgb(76, 251, 76);
                Visual.Effect = Effect;
            }
        }

        /// <summary>
        ///   ResultID   
        /// </summary>
        public void Scroll(uint ResultID)
        {
            // Only the first sheet with the ResultID is handled; the loop breaks after it whether
            // or not scrolling happened.
            foreach (FrameworkElement item in WrapPanel.Children)
            {
                var C = item as IMatrixSheet;
                if (C == null)
                    continue;

                if (C.ResultID != ResultID)
                    continue;

                // PointToScreen and PointFromScreen throw when the element is not connected to a
                // presentation source, such as before the control is shown. Any exception simply
                // skips the scroll.
                try
                {
                    // PosStart and PosEnd give the sheet's top and bottom within the visible
                    // viewport. PosStart2 and PosEnd2 give the same points within the panel, which
                    // is the scroll content, so they can serve directly as offsets.
                    var PosStart = ScrollViewer.PointFromScreen(item.PointToScreen(new Point(0, 0)));
                    var PosEnd = ScrollViewer.PointFromScreen(item.PointToScreen(new Point(0, item.ActualHeight)));

                    var PosStart2 = WrapPanel.PointFromScreen(item.PointToScreen(new Point(0, 0)));
                    var PosEnd2 = WrapPanel.PointFromScreen(item.PointToScreen(new Point(0, item.ActualHeight)));

                    //   
                    double VerticalMargin = double.NaN;
                    // If the top is above or within ElementMargin of the viewport's top, the view
                    // scrolls so the top sits ElementMargin below the edge. If the bottom is past
                    // the viewport's bottom, the view scrolls so the bottom sits ElementMargin
                    // above it. For example, a 500-high viewport and a sheet spanning 900 to 1100
                    // in the panel give an offset of 1100 + 7 - 500 = 607. A sheet already fully
                    // visible leaves the offset unchanged.
                    if (PosStart.Y - ElementMargin < 0)
                    {
                        VerticalMargin = PosStart2.Y - ElementMargin;
                    }
                    else if (PosEnd.Y + ElementMargin > ScrollViewer.ActualHeight)
                    {
                        VerticalMargin = PosEnd2.Y + ElementMargin - ScrollViewer.ActualHeight;
                    }

                    //  
                    if (!double.IsNaN(VerticalMargin))
                    {
                        ScrollViewer.ScrollToVerticalOffset(VerticalMargin);
                    }
                }
                catch
                {
                    
                }
                break;
            }
        }

        public class MatrixBrowserWrapVM : MatrixBrowserVMBase
        {
            /// <summary>
            ///  Browse  IMatrixBrowsable 
            /// </summary>
            public override IEnumerable<IMatrixBrowsable> BrowseItems
            {
                get
                {
                    // With no subscriber the sequence is empty, and nulls from the subscriber are
                    // dropped. Because it is lazy, it reflects the panel's children at the moment
                    // of each enumeration.
                    if (GetChildrenEvent != null)
                    {
                        foreach (var item in GetChildrenEvent())
                        {
                            if (item == null)
                                continue;
                            yield return item;
                        }
                    }
                }
            }

            /// <summary>
            ///   
            /// </summary>
            public event Func<IEnumerable<IMatrixBrowsable>> GetChildrenEvent;
        }

    }



    /// <summary>
    ///          
    /// </summary>
    public class MatrixFrameInfo
    {
        public System.Windows.Media.SolidColorBrush PieceBackground { get; set; } 

        public System.Windows.Media.SolidColorBrush PieceBorderBrush 
        { 
            get
            {
                //   
                if (IsAutoPieceBorderColor)
                {
                    // In auto mode the border contrasts with SheetBackground: a brightness under
                    // 128 gives the light gray (192), otherwise the dark gray (64).
                    // SheetBackground must be non-null here, since its Color is read.
                    var Brightness = Common.UILibrary.GetBrightness(SheetBackground.Color);
                    if(Brightness < 128)
                        return LightGrayBrush;
                    else
                        return DarkGrayBrush;
                }
                else
                {
                    // Outside auto mode the stored brush is returned as it was set, which may be
                    // null.
                    return _PieceBorderBrush;
                }
            } 
            set
            { 
                _PieceBorderBrush = value;
            } 
        }
        System.Windows.Media.SolidColorBrush _PieceBorderBrush;

        System.Windows.Media.SolidColorBrush LightGrayBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        System.Windows.Media.SolidColorBrush DarkGrayBrush = new SolidColorBrush(Color.FromRgb(64, 64, 64));

        /// <summary>
        ///    
        /// </summary>
        public bool IsAutoPieceBorderColor { get; set; }

        public int PieceSpace
        {
            get
            {
                return _PieceSpace;
            }
            set
            {
                _PieceSpace = value;
            }
        }
        int _PieceSpace = 1;

        //  Size   
        public System.Windows.Media.SolidColorBrush SheetBackground { get; set; } = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));
        public System.Windows.Thickness SheetPadding { get; set; } = new System.Windows.Thickness(0);
        //  Size , Padding,  Border     
        public System.Windows.Thickness SheetBorderThickness { get; set; } = new System.Windows.Thickness(0);
        public System.Windows.Media.SolidColorBrush SheetBorderBrush  { get; set; } = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));

        //    Size   
        public System.Windows.Thickness PiecePadding { get; set; } = new System.Windows.Thickness(0);

        //    Size, Padding,   Border 
        public System.Windows.Thickness PieceBorderThickness { get; set; } = new System.Windows.Thickness(0);
        

        public MatrixFrameInfo()
        {
            Initialize();
        }
        public void Initialize()
        {
            // Overwrites the property initializers with the same gray brushes and zero thickness
            // and sets PieceSpace to 1. It does not touch the padding properties,
            // PieceBorderThickness or IsAutoPieceBorderColor.
            SheetBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));
            SheetBorderThickness = new System.Windows.Thickness(0);
            SheetBorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));
            PieceBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));
            SheetBorderThickness = new System.Windows.Thickness(0);
            PieceBorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 70, 70, 70));
            PieceSpace = 1;
        }

        public void FreezeAll()
        {
            // Freezing makes each non-null brush read-only so it can be shared across threads. In
            // auto mode PieceBorderBrush returns one of the two gray brushes, so that gray is
            // frozen rather than the stored brush.
            if(SheetBackground != null)
                SheetBackground.Freeze();
            if(SheetBorderBrush != null)
                SheetBorderBrush.Freeze();
            if(PieceBackground != null)
                PieceBackground.Freeze();
            if(PieceBorderBrush != null)
                PieceBorderBrush.Freeze();
        }
    }
}
