/*
 * Hosts a single browsable item on a canvas that the user can drag to pan and scroll the mouse
 * wheel to zoom, with a fit-to-view reset on load. The view model learns its items only through
 * `GetChildrenEvent`, which this control answers by reading the canvas children live. So every
 * method that needs "the item" takes the first child that is an `IMatrixBrowsable`
 * `FrameworkElement`, and does nothing when there is none. Position is kept only in the canvas
 * `Top`/`Left` attached properties, and zoom is a step count on the view model and item. `Add`
 * replaces the current child while keeping its position and zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
	/// <summary>
	/// MatrixBrowserSingle.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class MatrixBrowserSingle : UserControl
	{
		#region ViewModel
		/// <summary>
		/// Returns null if `DataContext` is replaced with another type, so the constructor must
		/// assign the view model before subscribing through this property.
		/// </summary>
		public MatrixBrowserSingleVM ViewModel { get { return this.DataContext as MatrixBrowserSingleVM; } }
		public MatrixBrowserSingle()
		{
			InitializeComponent();

			this.DataContext = new MatrixBrowserSingleVM();
			this.ViewModel.GetChildrenEvent += ViewModel_GetChildrenEvent;
			this.Loaded += MatrixBrowserSingle_Loaded;
		}

		/// <summary>
		/// Runs after layout, when `ActualWidth` and `ActualHeight` are known, so `Reset` can fit
		/// the item to the control's real size.
		/// </summary>
		private void MatrixBrowserSingle_Loaded(object sender, RoutedEventArgs e)
		{
			this.Zoom(eZoom.Reset);
		}


		public class MatrixBrowserSingleVM : MatrixBrowserVMBase
		{
			public event Func<IEnumerable<IMatrixBrowsable>> GetChildrenEvent;

			/// <summary>
			/// Yields nothing while no handler is attached. It is re-evaluated on every read, so it
			/// always reflects the current canvas children.
			/// </summary>
			public override IEnumerable<IMatrixBrowsable> BrowseItems
			{
				get { if (this.GetChildrenEvent != null) foreach (var item in this.GetChildrenEvent()) yield return item; }
			}
		}

		IEnumerable<IMatrixBrowsable> ViewModel_GetChildrenEvent()
		{
			foreach (var item in this.Canvas.Children)
			{
				var t = item as IMatrixBrowsable;
				if (t != null)
					yield return t;
			}
		}
		#endregion

		#region Mouse draggable event
		bool MouseMoving;
		bool FirstMove;
		Point MousePoint;
		/// <summary>
		/// Tests the point relative to the element against its own bounds. A null event returns
		/// false, which keeps keyboard or programmatic zooms off the mouse-anchored path.
		/// </summary>
		private bool MouseOnElement(MouseEventArgs e, FrameworkElement Element)
		{
			if (e == null)
				return false;

			var MousePoint = e.GetPosition(Element);
			var Contained = (0 <= MousePoint.X && MousePoint.X <= Element.ActualWidth && 0 <= MousePoint.Y && MousePoint.Y <= Element.ActualHeight);
			return Contained;
		}
		/// <summary>
		/// A drag starts only when the press lands on the item. The start point is taken relative
		/// to this control, and only differences are used, so the offset between coordinate spaces
		/// cancels out.
		/// </summary>
		private void Canvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var t = this.ViewModel.BrowseItems.FirstOrDefault();
			var element = t as FrameworkElement;
			if (element == null)
				return;

			if (this.MouseOnElement(e, element))
			{
				this.MouseMoving = true;
				this.FirstMove = true;
				this.MousePoint = e.GetPosition(this);
			}
		}
		private void Canvas_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (this.MouseMoving)
			{
				var NowMousePoint = e.GetPosition(this);
				// Movement is ignored until the pointer has travelled at least 3 pixels on either
				// axis, so a plain click does not nudge the item.
				if(this.FirstMove)
				{
					var Diff = Math.Max(Math.Abs(NowMousePoint.X - this.MousePoint.X), Math.Abs(NowMousePoint.Y - this.MousePoint.Y));
					if (Diff < 3)
						return;

					this.FirstMove = false;
				}
				this.MoveItem(this.MousePoint, NowMousePoint);
				this.MousePoint = NowMousePoint;
			}
		}

		/// <summary>
		/// Snaps the item to whole-pixel coordinates once dragging ends.
		/// </summary>
		private void Canvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.MouseMoving = false;
			var t = this.ViewModel.BrowseItems.FirstOrDefault();
			var element = t as FrameworkElement;
			if (element == null)
				return;

			Canvas.SetTop(element, (int)Canvas.GetTop(element));
			Canvas.SetLeft(element, (int)Canvas.GetLeft(element));
		}


		private void Canvas_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Leaving the canvas ends the drag, so a button released outside it cannot leave
		/// `MouseMoving` stuck true.
		/// </summary>
		private void Canvas_MouseLeave(object sender, MouseEventArgs e)
		{
			this.MouseMoving = false;
		}

		private void MoveItem(Point MousePoint, Point NowMousePoint)
		{
			var t = this.ViewModel.BrowseItems.FirstOrDefault();
			var element = t as FrameworkElement;
			if (element == null)
				return;

			var MoveX = NowMousePoint.X - MousePoint.X;
			var MoveY = NowMousePoint.Y - MousePoint.Y;

			Canvas.SetTop(element, Canvas.GetTop(element) + MoveY);
			Canvas.SetLeft(element, Canvas.GetLeft(element) + MoveX);
		}

		#endregion

		#region Zoom
		/// <summary>
		/// A positive delta zooms in and anything else zooms out. Marking the event handled stops
		/// other handlers from processing it.
		/// </summary>
		protected void Canvas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var ZoomVal = 0 < e.Delta ? eZoom.ZoomIn : eZoom.ZoomOut;

			this.Zoom(ZoomVal, e);
			e.Handled = true;
		}

		public void Zoom(eZoom ZoomVal)
		{
			this.Zoom(ZoomVal, null);
		}
		private void Zoom(eZoom ZoomVal, MouseWheelEventArgs e)
		{
			var t = this.ViewModel.BrowseItems.FirstOrDefault();
			var element = t as FrameworkElement;
			if (element == null)
				return;

			// With no mouse event the anchor is (0,0), but that anchor is only used when
			// `MouseOnEl` is true, which requires an event.
			var CenterRatio = (e == null) ? new Point() : e.GetPosition(Canvas);
			var CenterDist = CenterRatio - new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
			// Captured before the zoom changes so the scale ratio old-to-new can be applied to
			// positions below.
			var OldElementSize = t.ExpectedSize;
			var MouseOnEl = this.MouseOnElement(e, element);
			var OrgDigitalZoom = this.ViewModel.ItemDigitalZoom;

			#region ZoominDigital
			switch (ZoomVal)
			{
				case eZoom.ZoomIn:
				case eZoom.ZoomOut:
					this.ViewModel.ZoomEasy(ZoomVal);
					break;

				case eZoom.Reset:
					var Mbsi = this.ViewModel.BrowseItems.FirstOrDefault();
					var Elementsize = new Size(this.ActualWidth, this.ActualHeight);
					if (Mbsi != null && !double.IsNaN(Elementsize.Width) && !double.IsNaN(Elementsize.Height))
					{
						Mbsi.DigitalZoom = this.ViewModel.ItemDigitalZoomMin;
						// Tries each zoom step from min to max and keeps the last one whose
						// expected size fits inside this control. If even max fits, the loop ends
						// at max.
						for (int i = this.ViewModel.ItemDigitalZoomMin; i <= this.ViewModel.ItemDigitalZoomMax; i++)
						{
							Mbsi.DigitalZoom = i;
							var RectSize = Mbsi.ExpectedSize;
							if (Elementsize.Width < RectSize.Width || Elementsize.Height < RectSize.Height)
							{
								Mbsi.DigitalZoom = Math.Max(this.ViewModel.ItemDigitalZoomMin, i - 1);
								break;
							}
						}
						var NewZoom = Mbsi.DigitalZoom;
						this.ViewModel.ItemDigitalZoom = NewZoom;
					}
					break;
			}
			#endregion

			// Read again after the zoom step so the ratios reflect whatever `ZoomEasy` or the
			// reset changed.
			var NewElementSize = t.ExpectedSize;
			var NewTop = 0.0;
			var NewLeft = 0.0;
			switch (ZoomVal)
			{
				case eZoom.ZoomIn:
					if (MouseOnEl)
					{
						// Keeps the point under the mouse fixed. For example, mouse at (100,100),
						// item at (60,40), and size doubling gives left 100−40×2=20 and top
						// 100−60×2=−20.
						NewTop = CenterRatio.Y - CenterDist.Y * (NewElementSize.Height / OldElementSize.Height);
						NewLeft = CenterRatio.X - CenterDist.X * (NewElementSize.Width / OldElementSize.Width);
					}
					else
					{
						var ElRatio = new Point(OldElementSize.Width / 2, OldElementSize.Height / 2);
						var Origin = new Point(Canvas.GetLeft(element) + ElRatio.X, Canvas.GetTop(element) + ElRatio.Y);
						NewTop = Origin.Y - ElRatio.Y * (NewElementSize.Height / OldElementSize.Height);
						NewLeft = Origin.X - ElRatio.X * (NewElementSize.Width / OldElementSize.Width);
					}
					break;

				case eZoom.ZoomOut:
					{
						// When the item already fits inside the canvas, zooming out recentres it
						// instead of anchoring on the mouse.
						var OutCanvas = OldElementSize.Height < Canvas.ActualHeight && OldElementSize.Width < Canvas.ActualWidth;
						var ElRatio = new Point(OldElementSize.Width / 2, OldElementSize.Height / 2);
						var OldSsize = new Point(NewElementSize.Width / 2, NewElementSize.Height / 2);
						var Origin = new Point(Canvas.GetLeft(element) + ElRatio.X, Canvas.GetTop(element) + ElRatio.Y);
						var Center = new Point(this.Canvas.ActualWidth / 2, this.Canvas.ActualHeight / 2);
						if (!MouseOnEl || OutCanvas || this.ViewModel.ItemDigitalZoom == 1)
						{
							NewTop = Origin.Y - ElRatio.Y * (NewElementSize.Height / OldElementSize.Height);
							NewLeft = Origin.X - ElRatio.X * (NewElementSize.Width / OldElementSize.Width);
							// Scales about the item's own centre, then moves part way toward the
							// canvas centre. Going from zoom 5 to 4 gives 1−3/4=0.25 of the
							// distance, and reaching zoom 1 gives the full distance.
							var LerpRatio = 1 - ((this.ViewModel.ItemDigitalZoom - 1.0) / (Math.Max(1.0, OrgDigitalZoom - 1.0)));
							NewTop += (Center.Y - Origin.Y) * LerpRatio;
							NewLeft += (Center.X - Origin.X) * LerpRatio;
						}
						else
						{
							NewTop = CenterRatio.Y - CenterDist.Y * (NewElementSize.Height / OldElementSize.Height);
							NewLeft = CenterRatio.X - CenterDist.X * (NewElementSize.Width / OldElementSize.Width);
						}
					}
					break;

				case eZoom.Reset:
					{
						// Centres the fitted item in the canvas.
						var QuterRatio = new Point(NewElementSize.Width / 2, NewElementSize.Height / 2);
						var Center = new Point(this.Canvas.ActualWidth / 2, this.Canvas.ActualHeight / 2);
						NewTop = Center.Y - QuterRatio.Y;
						NewLeft = Center.X - QuterRatio.X;
					}
					break;
			}
			// Casting to int truncates, keeping the item on whole pixels.
			Canvas.SetTop(element, (int)NewTop);
			Canvas.SetLeft(element, (int)NewLeft);
		}
		#endregion
		private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var t = this.ViewModel.BrowseItems.FirstOrDefault();
			var element = t as FrameworkElement;
			if (element == null)
				return;

			// Shifts by half the size change so the item keeps its place relative to the centre.
			// Widening from 800 to 1000 moves it 100 to the right.
			var HeightDiff = (e.NewSize.Height - e.PreviousSize.Height) / 2;
			var WidthDiff = (e.NewSize.Width - e.PreviousSize.Width) / 2;
			Canvas.SetTop(element, (int)(Canvas.GetTop(element) + HeightDiff)); //Center
			Canvas.SetLeft(element, (int)(Canvas.GetLeft(element) + WidthDiff)); //Center
			e.Handled = true;
		}

		public bool Add(IMatrixBrowsable b)
		{
			var element = b as FrameworkElement;
			if (element == null)
				return false;

			lock(this)
			{
				// Both reads happen before `Clear` because `BrowseItems` reads the canvas
				// children, which would be empty afterwards.
				var OldElement = this.ViewModel.BrowseItems.FirstOrDefault() as FrameworkElement;
				var OldMatrixBrowsable = this.ViewModel.BrowseItems.FirstOrDefault();
				this.Canvas.Children.Clear();
				this.Canvas.Children.Add(element);

				double Top = (int)(this.Canvas.ActualHeight / 2 - b.ExpectedSize.Height / 2);
				double Left = (int)(this.Canvas.ActualWidth / 2 - b.ExpectedSize.Width / 2);
				// A replaced item's position and zoom step carry over to the new one. Otherwise
				// the new item is centred by its expected size.
				if (OldElement != null && OldMatrixBrowsable != null)
				{
					Top = Canvas.GetTop(OldElement);
					Left = Canvas.GetLeft(OldElement);
					b.DigitalZoom = OldMatrixBrowsable.DigitalZoom;
				}
				Canvas.SetTop(element, Top); //Center
				Canvas.SetLeft(element, Left); //Center
			}
			return true;
		}
		/// <summary>
		/// Clears every child regardless of which item is passed. The argument only decides the
		/// return value.
		/// </summary>
		public bool Remove(IMatrixBrowsable b)
		{
			var element = b as FrameworkElement;
			if (element == null)
				return false;

			lock(this)
			{
				this.Canvas.Children.Clear();
			}
			return true;
		}
	}
}
