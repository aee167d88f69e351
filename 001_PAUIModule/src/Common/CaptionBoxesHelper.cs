/*
 * Lets XAML choose which caption buttons a WPF Window shows, through the attached ControlBoxes
 * property. A change on a Window is written into its native window style: at once if the window is
 * loaded, otherwise from its Loaded event. Values set on any other element are ignored.
 * updateFlags makes the minimize, maximize and system-menu bits match the flags, and the style is
 * written back only when it differs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace PAUIModule.Common
{
	public static class CaptionBoxesHelper
	{
	    //もし他OSへの対応や新しい.Net  Frameworkで互換性が確認されない場合は、GetWindowLongPtrを使うかprocess classを使って処理をする方法に切り替える。

		private const uint WS_SYSMENU = 0x00080000;
		private const uint WS_MINIMIZEBOX = 0x00020000;
		private const uint WS_MAXIMIZEBOX = 0x00010000;
		private const int GWL_STYLE = -16;

		[DllImport("user32", EntryPoint = "GetWindowLong")]
		private static extern uint GetWindowLong(IntPtr hWnd, int index);
		[DllImport("user32", EntryPoint = "SetWindowLong")]
		private static extern uint SetWindowLong(IntPtr hWnd, int index, uint dwLong);

		public static void SetControlBoxes(DependencyObject dp, ControlBoxes value)
		{
			dp.SetValue(ControlBoxesProperty, value);
		}
		public static ControlBoxes GetControlBoxes(DependencyObject dp)
		{
			return (ControlBoxes)dp.GetValue(ControlBoxesProperty);
		}
		private static void controlBoxesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var window = o as Window;
			if (window == null) { return; }
			var cb = (ControlBoxes)e.NewValue;
			// The handle comes from the window's HwndSource, which is looked up from its visual.
			// For a window that is not loaded yet, the update waits for Loaded and uses the value
			// captured here.
			if (window.IsLoaded == false)
			{
				window.Loaded += (sender, ea) => updateStyleOfWindow(cb, window);
			}
			else
			{
				updateStyleOfWindow(cb, window);
			}
		}
		private static void updateStyleOfWindow(ControlBoxes cb, Window window)
		{
			var wndHelper = PresentationSource.FromVisual(window) as HwndSource;

			var handle = wndHelper.Handle;
			var flags = GetWindowLong(handle, GWL_STYLE);
			var newFlags = updateFlags(cb, flags);
			if (flags != newFlags)
			{
				SetWindowLong(handle, GWL_STYLE, newFlags);
			}
		}

		/// <summary>
		/// Each bit follows its own flag, and all other style bits pass through unchanged. Example:
		/// Minimize alone, on a style with all three bits set, keeps the minimize bit and clears
		/// the maximize and system-menu bits.
		/// </summary>
		private static uint updateFlags(ControlBoxes cb, uint flags)
		{
			if (cb.HasFlag(ControlBoxes.Minimize))
			{
				flags |= WS_MINIMIZEBOX;
			}
			else
			{
				flags &= ~WS_MINIMIZEBOX;
			}
			if (cb.HasFlag(ControlBoxes.Maximize))
			{
				flags |= WS_MAXIMIZEBOX;
			}
			else
			{
				flags &= ~WS_MAXIMIZEBOX;
			}
			if (cb.HasFlag(ControlBoxes.Control))
			{
				flags |= WS_SYSMENU;
			}
			else
			{
				flags &= ~WS_SYSMENU;
			}
			return flags;
		}
		/// <summary>
		/// The default is None. WPF runs the change callback only when the value actually changes,
		/// so a window that never sets the property keeps its own style.
		/// </summary>
		public static readonly DependencyProperty ControlBoxesProperty = DependencyProperty.RegisterAttached("ControlBoxes", typeof(ControlBoxes), typeof(CaptionBoxesHelper), new PropertyMetadata(ControlBoxes.None, controlBoxesChanged));
	}
}
