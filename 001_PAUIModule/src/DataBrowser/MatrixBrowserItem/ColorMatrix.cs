using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// Shows one matrix as a bitmap, each value a square of DigitalZoom units, and reports the
    /// value under a left click through DataSelected.
    /// </summary>
    public class ColorMatrix<T> : Image
    {
        public T[,] Data { get; private set; }
        public event EventHandler<T> DataSelected;

        public int DigitalZoom
        {
            get => _DigitalZoom;
            set
            {
                _DigitalZoom = value;
                UpdateSize();
            }
        }
        int _DigitalZoom = 1;

        /// <summary>
        /// Flip of the last drawing; a click is mapped back through it to the data index.
        /// </summary>
        ColorMatrixConverter.eFlip Flip = ColorMatrixConverter.eFlip.NoFlip;

        public Size ExpectedSize => new Size(Data.Width() * DigitalZoom, Data.Height() * DigitalZoom);

        public ColorMatrix(T[,] Data)
        {
            Stretch = Stretch.Fill;
            SetData(Data, true);
        }

        /// <summary>
        /// The old bitmap stays shown until the next Draw unless ClearDisp is set.
        /// </summary>
        public void SetData(T[,] Data, bool ClearDisp)
        {
            this.Data = Data;
            UpdateSize();
            if (ClearDisp) this.ClearDisp();
        }

        public void ClearDisp()
        {
            Source = null;
        }

        public void Draw(Func<T, Color> ColorRule, bool Freeze, ColorMatrixConverter.eFlip Flip)
        {
            this.Flip = Flip;
            var Bitmap = ColorMatrixConverter.GetBitmap(Data, ColorRule, Flip);
            if (Freeze && Bitmap != null) Bitmap.Freeze();
            Source = Bitmap;
        }

        void UpdateSize()
        {
            Size Size = ExpectedSize;
            Width = Size.Width;
            Height = Size.Height;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point P = e.GetPosition(this);
            int x = (int)(P.X / DigitalZoom);
            int y = (int)(P.Y / DigitalZoom);
            if (Flip == ColorMatrixConverter.eFlip.FlipLR || Flip == ColorMatrixConverter.eFlip.FlipUDLR) x = Data.Width() - 1 - x;
            if (Flip == ColorMatrixConverter.eFlip.FlipUD || Flip == ColorMatrixConverter.eFlip.FlipUDLR) y = Data.Height() - 1 - y;
            if (0 <= x && x < Data.Width() && 0 <= y && y < Data.Height())
            {
                DataSelected?.Invoke(this, Data[y, x]);
            }
        }
    }
}
