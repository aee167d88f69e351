using System;
using System.Windows;

namespace PAUIModule.DebugTools
{
	/// <summary>
	/// DebugTextViewer.xaml の相互作用ロジック
	/// 例外の内容を表示するウィンドウ
	/// </summary>
	public partial class DebugTextViewer : Window
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DebugTextViewer()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 例外の内容をモーダルで表示する
		/// </summary>
		public static void ShowDialog(Exception ex)
		{
			var viewer = new DebugTextViewer();
			viewer.textBox.Text = ex?.ToString() ?? "";
			viewer.ShowDialog();
		}
	}
}
