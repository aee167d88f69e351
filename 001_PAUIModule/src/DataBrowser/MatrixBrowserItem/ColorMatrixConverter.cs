/*
 * Turns a two-dimensional array into a WPF Bgra32 bitmap, one pixel per element. The extension
 * helpers treat dimension 0 as rows (height) and dimension 1 as columns (width). GetBitmap first
 * sizes an empty bitmap from the matrix with GetEmptyBitmap, then fills it with DrawBitmap.
 * DrawBitmap can also repaint an existing bitmap, but only when it is unfrozen and exactly the
 * matrix's size. Each element is mapped to a Color by the caller's function, optionally on a
 * mirrored copy, packed into a byte buffer and written over the whole bitmap in one call.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// Matrix 정보를 조회하고 WriteableBitmap을 생성한다. 
    /// </summary>
    public static class ColorMatrixConverter
    {
        /// <summary>
        /// FlipUDLR applies both mirrors, so an element at (y, x) ends up at (h-1-y, w-1-x), the
        /// same as a 180-degree turn.
        /// </summary>
        public enum eFlip
        {
            NoFlip,
            FlipUD,
            FlipLR,
            FlipUDLR
        }
        #region Matrix 정보
        /// <summary>
        /// Column count. A null matrix gives 0, so callers cannot tell a null matrix from an empty
        /// one.
        /// </summary>
        public static int Width<T>(this T[,] Matrix)
        {
            if (Matrix == null)
                return 0;
            return Matrix.GetLength(1);
        }
        public static int Height<T>(this T[,] Matrix)
        {
            if (Matrix == null)
                return 0;
            return Matrix.GetLength(0);
        }

        /// <summary>
        /// 이 Color Matrix에서 X, Y 좌표에 있는 값을 반환한다
        /// </summary>
        /// <param name="x">Index X</param>
        /// <param name="y">Index Y</param>
        /// <param name="Default">유효하지 않은 인덱스의 경우 반환할 값</param>
        /// <returns></returns>
        public static T GetXYValue<T>(this T[,] Matrix, int x, int y, T Default = default(T))
        {
            // A null matrix also lands here and returns Default, because its Width is 0 and every
            // x is either negative or at least 0.
            if (x < 0 || Matrix.Width() <= x)
                return Default;
            if (y < 0 || Matrix.Height() <= y)
                return Default;
            // Arrays are indexed row first, so y comes before x.
            return Matrix[y, x];
        }

        public static SizeInt GetSize<T>(this T[,] Matrix)
        {
            return new SizeInt(Matrix.Width(), Matrix.Height());
        }
        #endregion


        /// <summary>
        /// For a null or empty matrix GetEmptyBitmap returns null and DrawBitmap then returns
        /// false, so the result is null.
        /// </summary>
        public static WriteableBitmap GetBitmap<T>(T[,] Matrix, Func<T, Color> ColorConvertFunc, eFlip Flip = eFlip.NoFlip, double bpi = 96.0)
        {
            WriteableBitmap Targe = GetEmptyBitmap(Matrix, bpi);
            DrawBitmap(Targe, Matrix, ColorConvertFunc, Flip);
            return Targe;
        }

        /// <summary>
        /// Draw a matrix to a bitmap. The size of two data should be same or not update.
        /// </summary>
        public static bool DrawBitmap<T>(WriteableBitmap bmp, T[,] Matrix, Func<T, Color> ColorConvertFunc, eFlip Flip = eFlip.NoFlip)
        {
            // Failures are reported as false rather than thrown, and a frozen bitmap cannot be
            // written to.
            if (bmp == null || Matrix == null)
                return false;
            if (bmp.IsFrozen)
                return false;
            // The bitmap is never resized here, so any size mismatch leaves it untouched.
            if (bmp.PixelWidth != Width(Matrix) || bmp.PixelHeight != Height(Matrix))
                return false;
            try
            {
                // The whole buffer is built before anything is written, so an exception from the
                // colour function leaves the bitmap unchanged and returns false.
                byte[] dat = GetDataToWrite(Matrix, ColorConvertFunc, Flip);
                WriteBitmap(bmp, dat);
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The same bpi is used for both horizontal and vertical DPI.
        /// </summary>
        public static WriteableBitmap GetEmptyBitmap<T>(this T[,] Matrix, double bpi = 96.0)
        {
            if (Matrix == null)
                return null;
            if (Matrix.Width() == 0 || Matrix.Height() == 0)
                return null;
            WriteableBitmap Output = new WriteableBitmap(Matrix.Width(), Matrix.Height(),
                bpi, bpi, PixelFormats.Bgra32, null);
            return Output;
        }

        static byte[] GetDataToWrite<T>(T[,] Matrix, Func<T, Color> ColorConvertFunc, eFlip Flip = eFlip.NoFlip)
        {
            int height = Matrix.Height();
            int width = Matrix.Width();
            // Four bytes per pixel, so a 3x2 matrix needs 24 bytes.
            byte[] dat = new byte[width * height * 4];
            T[,] matrix = null;
            // Each flip case builds a new array, while NoFlip reads the caller's array directly.
            switch(Flip)
            {
                case eFlip.NoFlip:
                    matrix = Matrix; break;
                case eFlip.FlipLR:
                    matrix = FlipLR(Matrix); break;
                case eFlip.FlipUD:
                    matrix = FlipUD(Matrix); break;
                case eFlip.FlipUDLR:
                    matrix = FlipUD(FlipLR(Matrix)); break;
            }
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Do not using Span<>... support .Net Framework v4.6
                    var color = ColorConvertFunc(matrix[y, x]);
                    // Row-major offset: with width 3, the element at x=1, y=2 starts at (2*3+1)*4
                    // = 28.
                    int pos = (y * width + x) * 4;
                    dat[pos + 0] = color.B;
                    dat[pos + 1] = color.G;
                    dat[pos + 2] = color.R;
                    // Alpha is always written as opaque, so any alpha in the converted Color is
                    // ignored.
                    dat[pos + 3] = 255;
                }
            }
            return dat;
        }
        static void WriteBitmap(WriteableBitmap bmp, byte[] dat)
        {
            if (bmp == null)
                return;
            int width = (int)bmp.PixelWidth;
            int height = (int)bmp.PixelHeight;
            // The stride of width*4 matches the packing in GetDataToWrite.
            bmp.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), dat.ToArray(), width * 4, 0);
        }

        #region Flip

        /// <summary>
        /// Mirrors the columns into a new array: with w=4, column 0 goes to 3 and column 3 goes to
        /// 0.
        /// </summary>
        static T[,] FlipLR<T>(this T[,] Matrix)
        {
            T[,] Output = new T[Matrix.GetLength(0), Matrix.GetLength(1)];
            int w = Matrix.Width();
            for (int y = 0; y < Matrix.Height(); ++y)
            {
                for (int x = 0; x < Matrix.Width(); ++x)
                {
                    var item = Matrix[y, x];
                    Output[y, w - 1 - x] = item;
                }
            }
            return Output;
        }
        /// <summary>
        /// Mirrors the rows into a new array in the same way: with h=4, row 0 goes to row 3.
        /// </summary>
        static T[,] FlipUD<T>(this T[,] Matrix)
        {
            T[,] Output = new T[Matrix.GetLength(0), Matrix.GetLength(1)];
            int h = Matrix.Height();
            for (int y = 0; y < Matrix.Height(); ++y)
            {
                for (int x = 0; x < Matrix.Width(); ++x)
                {
                    var item = Matrix[y, x];
                    Output[h - 1 - y, x] = item;
                }
            }
            return Output;
        }
        #endregion
    }
}
