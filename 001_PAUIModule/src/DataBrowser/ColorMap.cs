/*
 * Builds fixed lookup tables that map an integer index to a WPF Color, and can render any such
 * table as a strip image one pixel thick. Four tables are created once, from static field
 * initializers. One is a literal list, and the other three come from loops that step the RGB
 * channels in straight ramps. GetColorMap picks one of these shared tables from an enum value.
 * GetImage fills a temporary matrix whose cells hold their own index, so that
 * ColorMatrixConverter.GetBitmap can look up each pixel's colour in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

using PAUIModule.DataBrowser.MatrixBrowserItem;
using PAData;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// A colour table is an ordinary List&lt;Color&gt; in which the position is the lookup key,
    /// from index 0 up to Count-1. Because it is a plain mutable list, entries can be added,
    /// removed or replaced like in any other list.
    /// </summary>
    public class ColorMap :List<Color>
    {
        #region Property
        /// <summary>
        /// Returns the same shared instance on every call. Any change made through it is seen by
        /// every later caller of this property and of GetColorMap.
        /// </summary>
        public static ColorMap Parula
        {
            get
            {
                return _Parula;
            }
        }

        /// <summary>
        /// Like Parula, this hands back the single table built by CreateGrayScale(16, 240), not a
        /// copy.
        /// </summary>
        public static ColorMap GrayScale
        {
            get
            {
                return _GrayScale;
            }
        }
        /// <summary>
        /// Produces one gray per byte value from Black to White inclusive, with equal red, green
        /// and blue. For 16 and 240 that is 240 - 16 + 1 = 225 entries, running from dark to light.
        /// If Black is greater than White the loop never runs and the map is empty.
        /// </summary>
        private static ColorMap CreateGrayScale(byte Black, byte White)
        {
            ColorMap Map = new ColorMap();
            // The counter is a byte, so White must stay below 255. At 255 the increment wraps to
            // 0, and the condition b <= White would stay true forever.
            for (byte b=Black; b<=White; b++)
            {
                Map.Add(Color.FromRgb(b, b, b));
            } //for
            return Map;
        } //CreateGrayScale

        /// <summary>
        /// Returns the single shared table that CreateRainbow1 produced during type initialization.
        /// </summary>
        public static ColorMap Rainbow1
        {
            get
            {
                return _Rainbow1;
            }
        }
        /// <summary>
        /// Chains five channel ramps into 128 + 256 + 256 + 256 + 128 = 1024 entries, so the two
        /// outer segments are half as long as the three middle ones. Each segment starts on the
        /// colour the previous one ended on. As a result (0,0,255), (0,255,255), (255,255,0) and
        /// (255,0,0) each appear twice in a row.
        /// </summary>
        private static ColorMap CreateRainbow1()
        {
            ColorMap Map = new ColorMap();
            int rIndex;

            //LightBlue to Blue
            for (rIndex = 127+1; rIndex <= 255; rIndex++)
            {
                // Blue climbs from 128 to 255 with red and green at zero, so entry 0 is (0,0,128)
                // and entry 127 is (0,0,255).
                Map.Add(Color.FromRgb(0, 0, (byte)rIndex));
            } //for

            //Blue to Green
            for (rIndex = 0; rIndex <= 255; rIndex++)
            {
                // Green rises from 0 to 255 under full blue, ending at cyan (0,255,255).
                Map.Add(Color.FromRgb(0, (byte)rIndex, 255));
            } //for

            //Green to Yellow
            for (rIndex = 0; rIndex <= 255; rIndex++)
            {
                // Red rises while blue falls by the same step, so green stays at 255 and the
                // colour moves from cyan to yellow. At rIndex 128 the entry is (128,255,127).
                Map.Add(Color.FromRgb((byte)rIndex, 255, (byte)(255 - rIndex)));
            } //for

            //Yellow to Red
            for (rIndex = 0; rIndex <= 255; rIndex++)
            {
                // With red held at 255, green falls to zero, taking yellow to pure red.
                Map.Add(Color.FromRgb(255, (byte)(255-rIndex), 0));
            } //for

            //Dark Red
            for (rIndex = 0; rIndex <= 127; rIndex++)
            {
                // Red falls from 255 to 128, so the last entry, index 1023, is (128,0,0).
                Map.Add(Color.FromRgb((byte)(255-rIndex), 0, 0));
            } //for

            return Map;
        } //CreateRainbow1

        /// <summary>
        /// Returns the single shared table that CreateRainbow2 produced during type initialization.
        /// </summary>
        public static ColorMap Rainbow2
        {
            get
            {
                return _Rainbow2;
            }
        }
        /// <summary>
        /// Three ramps of 256 steps give 768 entries, from blue (0,0,255) through cyan and yellow
        /// to red (255,0,0). As in Rainbow1, the colour at each segment boundary appears twice in a
        /// row.
        /// </summary>
        private static ColorMap CreateRainbow2()
        {
            ColorMap Map = new ColorMap();
            int rIndex; //R, G, or B index

            //Blue <-> Cyan
            for(rIndex=0; rIndex<=255; rIndex++)
            {
                // Green rises under full blue, so entry 255 is cyan (0,255,255).
                Map.Add(Color.FromRgb(0, (byte)rIndex, 255));
            } //for

            //Cyan <->Green
            for (rIndex = 0; rIndex <= 255; rIndex++)
            {
                // Red rises and blue falls together while green stays at 255, so this segment ends
                // on yellow (255,255,0). Pure green (0,255,0) never occurs in this table, because
                // red or blue is at 255 in every entry.
                Map.Add(Color.FromRgb((byte)rIndex, 255, (byte)(255-rIndex)));
            } //for

            //Green<->Yellow
            for(rIndex=0; rIndex<=255; rIndex++)
            {
                // Red stays fixed at 255 while green falls, moving from yellow to red. The final
                // entry, index 767, is (255,0,0).
                Map.Add(Color.FromRgb((byte)255, (byte)(255-rIndex), 0));
            } //for

            return Map;
        } //CreateRainbow2
        #endregion Property

        #region public Funtion
        /// <summary>
        /// Get the corresponding color table without generating image.  
        /// </summary>
        /// No image is generated. 
        public static ColorMap GetColorMap(eColorMapType ColorMapType)
        {
            // Returns the shared table for the four handled enum values. Any other value,
            // including an integer cast to eColorMapType, reaches the default branch and throws
            // NotImplementedException. A new enum member therefore needs its own case here.
            switch (ColorMapType)
            {
                case eColorMapType.Parula:
                    return Parula;
                case eColorMapType.GrayScale:
                    return GrayScale;
                case eColorMapType.Rainbow1:
                    return Rainbow1;
                case eColorMapType.Rainbow2:
                    return Rainbow2;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Get a BitmapSource with the specified color table and orientation. 
        /// </summary>
        /// Because MatrixBrowserItem provides a static member function (ColorMatrixConverter.GetBitmap),
        /// it is easier to generate the image, instead of drawing the pixel by pixel. 
        /// In order to accomplish this, a temporary 2D array is needed.
        public static BitmapSource GetImage(eColorMapType ColorMapType, Orientation Orientation)
        {
            //Get the color table from the type
            ColorMap Map = GetColorMap(ColorMapType);

            //Get the BitmapSource
            return GetImage(Map, Orientation);
        } //GetImage

        /// <summary>
        /// Get an BitmapSource with a color map and a orientation
        /// </summary>
        public static BitmapSource GetImage(ColorMap Map, Orientation Orientation)
        {
            // Both branches build a matrix one pixel thick whose cells hold 0 to Count-1 along its
            // length. The Converter then turns each cell back into Map[index], so the strip shows
            // every entry of the table exactly once, in order. Vertical uses Count rows and one
            // column. Every other Orientation value falls to the horizontal branch, and the two
            // branches differ only in shape and in the flip argument, FlipUD versus NoFlip.
            if (Orientation == Orientation.Vertical)
            {
                //Generate a  2D array
                int[,] TmpMat = new int[Map.Count, 1];
                int cIndex;

                //Use index as the pixel value
                for (cIndex = 0; cIndex < Map.Count; cIndex++)
                {
                    // For the 1024-entry Rainbow1, row 0 holds 0 and row 1023 holds 1023 before
                    // the flip is applied.
                    TmpMat[cIndex, 0] = cIndex;
                } //for

                //Get the converter that converts pixel to color
                Func<int, Color> Converter = (p) =>
                {
                    // The lambda captures Map itself and indexes it with the cell value. Those
                    // values come from the loop above, so they always fall inside the list.
                    return Map[(int)p];
                }; //Converter

                //Generate the image flipped upside down
                WriteableBitmap Image = ColorMatrixConverter.GetBitmap<int>(TmpMat, Converter, ColorMatrixConverter.eFlip.FlipUD, 96);

                // The WriteableBitmap is returned through the BitmapSource return type, since
                // WriteableBitmap derives from BitmapSource.
                return Image;
            }
            else
            {
                //Generate a  2D array
                int[,] TmpMat = new int[1, Map.Count];
                int cIndex;

                //Use index as the pixel value
                for (cIndex = 0; cIndex < Map.Count; cIndex++)
                {
                    // Column c holds c, so in the horizontal strip entry 0 sits at column 0 and
                    // the last entry at column Count-1.
                    TmpMat[0, cIndex] = cIndex;
                } //for

                //Get the converter that converts pixel to color
                Func<int, Color> Converter = (p) =>
                {
                    // This is the same lookup as in the vertical branch; each branch builds its
                    // own lambda over the same captured Map.
                    return Map[(int)p];
                }; //Converter

                //Generate the image without flipping
                WriteableBitmap Image = ColorMatrixConverter.GetBitmap<int>(TmpMat, Converter, ColorMatrixConverter.eFlip.NoFlip, 96);

                return Image;
            } //if
        } //GetImage
        #endregion
        #region Static member
        #region color table

        /// <summary>
        /// The table is written out entry by entry, so its length is just the number of listed
        /// colours. The generated tables instead get their sizes from loop bounds, so code that
        /// indexes any table must use Count rather than assume a fixed size.
        /// </summary>
        private static ColorMap _Parula = new ColorMap
        {
            Color.FromRgb(62, 38, 168), Color.FromRgb(62, 39, 172), Color.FromRgb(63, 40, 175), Color.FromRgb(63, 41, 178), Color.FromRgb(64, 42, 180), Color.FromRgb(64, 43, 183), Color.FromRgb(65, 44, 186), Color.FromRgb(65, 45, 189), Color.FromRgb(66, 46, 191), Color.FromRgb(66, 47, 194), Color.FromRgb(67, 48, 197), Color.FromRgb(67, 49, 200), Color.FromRgb(67, 50, 202), Color.FromRgb(68, 51, 205), Color.FromRgb(68, 52, 208), Color.FromRgb(69, 53, 210), Color.FromRgb(69, 55, 213), Color.FromRgb(69, 56, 215), Color.FromRgb(70, 57, 217), Color.FromRgb(70, 58, 220), Color.FromRgb(70, 59, 222), Color.FromRgb(70, 61, 224), Color.FromRgb(71, 62, 225), Color.FromRgb(71, 63, 227), Color.FromRgb(71, 65, 229), Color.FromRgb(71, 66, 230), Color.FromRgb(71, 68, 232), Color.FromRgb(71, 69, 233), Color.FromRgb(71, 70, 235), Color.FromRgb(72, 72, 236), Color.FromRgb(72, 73, 237), Color.FromRgb(72, 75, 238), Color.FromRgb(72, 76, 240), Color.FromRgb(72, 78, 241), Color.FromRgb(72, 79, 242), Color.FromRgb(72, 80, 243), Color.FromRgb(72, 82, 244), Color.FromRgb(72, 83, 245), Color.FromRgb(72, 84, 246), Color.FromRgb(71, 86, 247), Color.FromRgb(71, 87, 247), Color.FromRgb(71, 89, 248), Color.FromRgb(71, 90, 249), Color.FromRgb(71, 91, 250), Color.FromRgb(71, 93, 250), Color.FromRgb(70, 94, 251), Color.FromRgb(70, 96, 251), Color.FromRgb(70, 97, 252), Color.FromRgb(69, 98, 252), Color.FromRgb(69, 100, 253), Color.FromRgb(68, 101, 253), Color.FromRgb(67, 103, 253), Color.FromRgb(67, 104, 254), Color.FromRgb(66, 106, 254), Color.FromRgb(65, 107, 254), Color.FromRgb(64, 109, 254), Color.FromRgb(63, 110, 255), Color.FromRgb(62, 112, 255), Color.FromRgb(60, 113, 255), Color.FromRgb(59, 115, 255), Color.FromRgb(57, 116, 255), Color.FromRgb(56, 118, 254), Color.FromRgb(54, 119, 254), Color.FromRgb(53, 121, 253), Color.FromRgb(51, 122, 253), Color.FromRgb(50, 124, 252), Color.FromRgb(49, 125, 252), Color.FromRgb(48, 127, 251), Color.FromRgb(47, 128, 250), Color.FromRgb(47, 130, 250), Color.FromRgb(46, 131, 249), Color.FromRgb(46, 132, 248), Color.FromRgb(46, 134, 248), Color.FromRgb(46, 135, 247), Color.FromRgb(45, 136, 246), Color.FromRgb(45, 138, 245), Color.FromRgb(45, 139, 244), Color.FromRgb(45, 140, 243), Color.FromRgb(45, 142, 242), Color.FromRgb(44, 143, 241), Color.FromRgb(44, 144, 240), Color.FromRgb(43, 145, 239), Color.FromRgb(42, 147, 238), Color.FromRgb(41, 148, 237), Color.FromRgb(40, 149, 236), Color.FromRgb(39, 151, 235), Color.FromRgb(39, 152, 234), Color.FromRgb(38, 153, 233), Color.FromRgb(38, 154, 232), Color.FromRgb(37, 155, 232), Color.FromRgb(37, 156, 231), Color.FromRgb(36, 158, 230), Color.FromRgb(36, 159, 229), Color.FromRgb(35, 160, 229), Color.FromRgb(35, 161, 228), Color.FromRgb(34, 162, 228), Color.FromRgb(33, 163, 227), Color.FromRgb(32, 165, 227), Color.FromRgb(31, 166, 226), Color.FromRgb(30, 167, 225), Color.FromRgb(29, 168, 225), Color.FromRgb(29, 169, 224), Color.FromRgb(28, 170, 223), Color.FromRgb(27, 171, 222), Color.FromRgb(26, 172, 221), Color.FromRgb(25, 173, 220), Color.FromRgb(23, 174, 218), Color.FromRgb(22, 175, 217), Color.FromRgb(20, 176, 216), Color.FromRgb(18, 177, 214), Color.FromRgb(16, 178, 213), Color.FromRgb(14, 179, 212), Color.FromRgb(11, 179, 210), Color.FromRgb(8, 180, 209), Color.FromRgb(6, 181, 207), Color.FromRgb(4, 182, 206), Color.FromRgb(2, 183, 204), Color.FromRgb(1, 183, 202), Color.FromRgb(0, 184, 201), Color.FromRgb(0, 185, 199), Color.FromRgb(0, 186, 198), Color.FromRgb(1, 186, 196), Color.FromRgb(2, 187, 194), Color.FromRgb(4, 187, 193), Color.FromRgb(6, 188, 191), Color.FromRgb(9, 189, 189), Color.FromRgb(13, 189, 188), Color.FromRgb(16, 190, 186), Color.FromRgb(20, 190, 184), Color.FromRgb(23, 191, 182), Color.FromRgb(26, 192, 181), Color.FromRgb(29, 192, 179), Color.FromRgb(32, 193, 177), Color.FromRgb(35, 193, 175), Color.FromRgb(37, 194, 174), Color.FromRgb(39, 194, 172), Color.FromRgb(41, 195, 170), Color.FromRgb(43, 195, 168), Color.FromRgb(44, 196, 166), Color.FromRgb(46, 196, 165), Color.FromRgb(47, 197, 163), Color.FromRgb(49, 197, 161), Color.FromRgb(50, 198, 159), Color.FromRgb(51, 199, 157), Color.FromRgb(53, 199, 155), Color.FromRgb(54, 200, 153), Color.FromRgb(56, 200, 150), Color.FromRgb(57, 201, 148), Color.FromRgb(59, 201, 146), Color.FromRgb(61, 202, 144), Color.FromRgb(64, 202, 141), Color.FromRgb(66, 202, 139), Color.FromRgb(69, 203, 137), Color.FromRgb(72, 203, 134), Color.FromRgb(75, 203, 132), Color.FromRgb(78, 204, 129), Color.FromRgb(81, 204, 127), Color.FromRgb(84, 204, 124), Color.FromRgb(87, 204, 122), Color.FromRgb(90, 204, 119), Color.FromRgb(94, 205, 116), Color.FromRgb(97, 205, 114), Color.FromRgb(100, 205, 111), Color.FromRgb(103, 205, 108), Color.FromRgb(107, 205, 105), Color.FromRgb(110, 205, 102), Color.FromRgb(114, 205, 100), Color.FromRgb(118, 204, 97), Color.FromRgb(121, 204, 94), Color.FromRgb(125, 204, 91), Color.FromRgb(129, 204, 89), Color.FromRgb(132, 204, 86), Color.FromRgb(136, 203, 83), Color.FromRgb(139, 203, 81), Color.FromRgb(143, 203, 78), Color.FromRgb(147, 202, 75), Color.FromRgb(150, 202, 72), Color.FromRgb(154, 201, 70), Color.FromRgb(157, 201, 67), Color.FromRgb(161, 200, 64), Color.FromRgb(164, 200, 62), Color.FromRgb(167, 199, 59), Color.FromRgb(171, 199, 57), Color.FromRgb(174, 198, 55), Color.FromRgb(178, 198, 53), Color.FromRgb(181, 197, 51), Color.FromRgb(184, 196, 49), Color.FromRgb(187, 196, 47), Color.FromRgb(190, 195, 45), Color.FromRgb(194, 195, 44), Color.FromRgb(197, 194, 42), Color.FromRgb(200, 193, 41), Color.FromRgb(203, 193, 40), Color.FromRgb(206, 192, 39), Color.FromRgb(208, 191, 39), Color.FromRgb(211, 191, 39), Color.FromRgb(214, 190, 39), Color.FromRgb(217, 190, 40), Color.FromRgb(219, 189, 40), Color.FromRgb(222, 188, 41), Color.FromRgb(225, 188, 42), Color.FromRgb(227, 188, 43), Color.FromRgb(230, 187, 45), Color.FromRgb(232, 187, 46), Color.FromRgb(234, 186, 48), Color.FromRgb(236, 186, 50), Color.FromRgb(239, 186, 53), Color.FromRgb(241, 186, 55), Color.FromRgb(243, 186, 57), Color.FromRgb(245, 186, 59), Color.FromRgb(247, 186, 61), Color.FromRgb(249, 186, 62), Color.FromRgb(251, 187, 62), Color.FromRgb(252, 188, 62), Color.FromRgb(254, 189, 61), Color.FromRgb(254, 190, 60), Color.FromRgb(254, 192, 59), Color.FromRgb(254, 193, 58), Color.FromRgb(254, 194, 57), Color.FromRgb(254, 196, 56), Color.FromRgb(254, 197, 55), Color.FromRgb(254, 199, 53), Color.FromRgb(254, 200, 52), Color.FromRgb(254, 202, 51), Color.FromRgb(253, 203, 50), Color.FromRgb(253, 205, 49), Color.FromRgb(253, 206, 49), Color.FromRgb(252, 208, 48), Color.FromRgb(251, 210, 47), Color.FromRgb(251, 211, 46), Color.FromRgb(250, 213, 46), Color.FromRgb(249, 214, 45), Color.FromRgb(249, 216, 44), Color.FromRgb(248, 217, 43), Color.FromRgb(247, 219, 42), Color.FromRgb(247, 221, 42), Color.FromRgb(246, 222, 41), Color.FromRgb(246, 224, 40), Color.FromRgb(245, 225, 40), Color.FromRgb(245, 227, 39), Color.FromRgb(245, 229, 38), Color.FromRgb(245, 230, 38), Color.FromRgb(245, 232, 37), Color.FromRgb(245, 233, 36), Color.FromRgb(245, 235, 35), Color.FromRgb(245, 236, 34), Color.FromRgb(245, 238, 33), Color.FromRgb(246, 239, 32), Color.FromRgb(246, 241, 31), Color.FromRgb(246, 242, 30), Color.FromRgb(247, 244, 28), Color.FromRgb(247, 245, 27), Color.FromRgb(248, 247, 26), Color.FromRgb(248, 248, 24), Color.FromRgb(249, 249, 22), Color.FromRgb(249, 251, 21)
        };

        /// <summary>
        /// Holds 225 grays from (16,16,16) to (240,240,240), so the table stops short of pure black
        /// and pure white.
        /// </summary>
        private static ColorMap _GrayScale = CreateGrayScale(16, 240);

        /// <summary>
        /// C# runs these initializers before any of these fields is first read, so the property
        /// getters never see them unset. The Create methods read no other static fields, so the
        /// order of these declarations does not matter.
        /// </summary>
        private static ColorMap _Rainbow1 = CreateRainbow1();

        /// <summary>
        /// Holds the 768 entries from CreateRainbow2; this instance is shared by the Rainbow2
        /// property and GetColorMap.
        /// </summary>
        private static ColorMap _Rainbow2 = CreateRainbow2();
        #endregion
        #endregion
    } //class ColorMap
} //namespace PAUIModule.DataBrowser
