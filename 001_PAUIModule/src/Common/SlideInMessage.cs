/*
 * Slides a caller-given element into a Grid at one of six edge positions, holds it there, slides
 * it out again, then moves it into a history panel. Show wraps the element in two Borders and
 * animates the outer Border's Height through three storyboards chained by their Completed events:
 * 0.5 s in, ShowSeconds held, 0.5 s out. The final step removes the wrapper and rebuilds
 * HistoryStack from ElementQueue. That queue persists across calls and keeps the newest
 * HistoryCount elements, which are listed newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using PAUIModule.Common;
using System.Windows.Media.Animation;

namespace PAUIModule.Common
{
	public class SlideInMessage
	{
		#region Public

		/// <summary>
		/// メッセージ履歴を表示するパネル
		/// </summary>
        public System.Windows.Controls.StackPanel HistoryStack { get; } = new StackPanel();

        /// <summary>表示位置</summary>
        public enum eShowPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

		/// <summary>
		/// Maximum number of finished messages kept in ElementQueue and listed in HistoryStack.
		/// </summary>
		public int HistoryCount { get; set; } = 10;

		public SlideInMessage()
		{
			// Placeholder shown until the first message finishes; the history rebuild clears it.
			HistoryStack.Children.Add(new TextBlock() { Text = PAUIModule.Properties.Resources.SlideInMessage_NoMessages, Margin = new Thickness(10) });
		}

		/// <summary>
		/// メッセージを表示
		/// </summary>
		/// <param name="OwnerGrid">結果情報を表示するGrid</param>
		/// <param name="Child">表示要素</param>
		/// <param name="Pos">表示位置</param>
		/// <param name="ShowSeconds">表示を保持する時間</param>
		public void Show(Grid OwnerGrid, FrameworkElement Child, eShowPosition Pos, double ShowSeconds = 1)
		{
			// グリッドにこの要素が含まれている場合は削除しておく
			if (OwnerGrid.Children.Contains(Child)) OwnerGrid.Children.Remove(Child);

			// 表示秒数は0以上
			ShowSeconds = Math.Max(0, ShowSeconds);

			// 表示する時のボーダー
			var borderOut = new Border();
			// The outer Border's Height is animated while the inner one keeps the child's full
			// height, so the content is revealed from the edge as the outer one grows.
			var borderIn = new Border();
			borderOut.Child = borderIn;

			// 表示位置設定
			switch (Pos)
			{
				// Top positions pin the outer Border to the top and the inner one to its bottom,
				// so the child's lower edge appears first and it seems to slide down; bottom
				// positions mirror this.
				case eShowPosition.TopLeft:
				case eShowPosition.TopCenter:
				case eShowPosition.TopRight:
					borderOut.VerticalAlignment = VerticalAlignment.Top;
					borderIn.VerticalAlignment = VerticalAlignment.Bottom;
					break;
				case eShowPosition.BottomLeft:
				case eShowPosition.BottomCenter:
				case eShowPosition.BottomRight:
					borderOut.VerticalAlignment = VerticalAlignment.Bottom;
					borderIn.VerticalAlignment = VerticalAlignment.Top;
					break;
			}

			// 表示位置設定
			switch (Pos)
			{
				case eShowPosition.TopLeft:
				case eShowPosition.BottomLeft:
					borderOut.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					break;
				case eShowPosition.TopCenter:
				case eShowPosition.BottomCenter:
					borderOut.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
					break;
				// The default branch covers TopRight and BottomRight.
				default:
					borderOut.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
					break;
			}

			// 広めに設定しておく
			Grid.SetRowSpan(borderOut, Int32.MaxValue);
			// Spans of Int32.MaxValue cover every row and column whatever the grid's layout,
			// because Grid limits a span to the cells that exist; Height NaN leaves the height
			// automatic until the animation drives it.
			Grid.SetColumnSpan(borderOut, Int32.MaxValue);
			borderOut.Height = double.NaN;

			borderIn.Child = Child;

			OwnerGrid.Children.Add(borderOut);
			OwnerGrid.Visibility = Visibility.Visible;

			// 表示に必要な高さを計算する。
			Child.Measure(OwnerGrid.RenderSize);
			// Measured against the grid's current rendered size; e.g. a child needing 40 px gives
			// animations from 0 to 40, a hold at 40 for ShowSeconds, then 40 to 0, lasting 2 s in
			// all with the default of 1 s.
			double childHeight = Child.DesiredSize.Height;

			// 子要素の高さを設定
			borderIn.Height = childHeight;

			#region アニメーション実行用ストーリーボード
			// 入場用
			var sb1 = new Storyboard();
			var sb2 = new Storyboard();  // 表示時間用
										 // 退場用
			var sb3 = new Storyboard();

			#region 親要素高さアニメーション追加
			// 入場
			DoubleAnimation anime = null;
			anime = new DoubleAnimation();
			Storyboard.SetTarget(anime, borderOut);
			Storyboard.SetTargetProperty(anime, new PropertyPath(FrameworkElement.HeightProperty.Name));
			anime.From = 0;
			anime.To = childHeight;
			anime.Duration = TimeSpan.FromSeconds(0.5);
			anime.EasingFunction = new SineEase() { EasingMode = EasingMode.EaseOut };
			sb1.Children.Add(anime);

			// 表示時間分保持
			anime = new DoubleAnimation();
			Storyboard.SetTarget(anime, borderOut);
			Storyboard.SetTargetProperty(anime, new PropertyPath(FrameworkElement.HeightProperty.Name));
			// From and To are equal, so this storyboard only times the hold, and its Completed
			// event starts the exit.
			anime.From = childHeight;
			anime.To = childHeight;
			// ShowSeconds was clamped to zero or more above, so -3 becomes 0 and the exit follows
			// the entrance at once.
			anime.Duration = TimeSpan.FromSeconds(ShowSeconds);
			sb2.Children.Add(anime);

			// 退場
			anime = new DoubleAnimation();
			Storyboard.SetTarget(anime, borderOut);
			Storyboard.SetTargetProperty(anime, new PropertyPath(FrameworkElement.HeightProperty.Name));
			anime.From = childHeight;
			anime.To = 0;
			anime.Duration = TimeSpan.FromSeconds(0.5);
			anime.EasingFunction = new SineEase() { EasingMode = EasingMode.EaseIn };
			sb3.Children.Add(anime);
			#endregion

			#region イベント
			// 入場終了
			sb1.Completed += (o, e) => sb2.Begin();

			// 表示時間終了
			sb2.Completed += (o, e) => { sb3.Begin(); };

			// 退場終了
			sb3.Completed += (o, e) =>
			{
				// 親要素の退出
				OwnerGrid.Children.Remove(borderOut);

				// 要素の退出
				borderIn.Child = null;
				// The child is detached first so it can be added to HistoryStack, since an element
				// can have only one parent; it is then stretched to the history list's width.
				Child.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

				//履歴に追加
				while (ElementQueue.Count >= this.HistoryCount) ElementQueue.Dequeue();
				// The oldest entries are dropped until there is room; e.g. with HistoryCount 10
				// and 10 stored, one is dequeued and adding the new one makes 10 again.
				ElementQueue.Enqueue(Child);
				HistoryStack.Children.Clear();
				// The queue enumerates oldest first, so Reverse puts the newest at the top; the
				// Clear above also removes dequeued elements and the placeholder.
				foreach (var element in ((IEnumerable<FrameworkElement>)ElementQueue).Reverse())
				{
					element.Margin = new Thickness(6, 3, 6, 3);
					HistoryStack.Children.Add(element);
				}
			};
			#endregion
			#endregion

			// オープンする
			sb1.Begin();
		}


		#endregion

		/// <summary>
		/// メッセージ履歴を管理する列
		/// </summary>
		private System.Collections.Generic.Queue<FrameworkElement> ElementQueue = new Queue<FrameworkElement>();
    }
}
