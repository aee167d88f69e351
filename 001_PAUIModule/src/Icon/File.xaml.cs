/*
 * Defines a lookless file-icon control with a Text label and a DogEarBrush, both dependency
 * properties so they can be bound or styled, and takes its look from the style keyed by the File
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PAUIModule.Icon
{
    public class File : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(File), new FrameworkPropertyMetadata(""));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        /// <summary>
        /// Defaults to Transparent, so the dog-ear corner shows no colour unless a brush is set.
        /// </summary>
        public static readonly DependencyProperty DogEarBrushProperty = DependencyProperty.Register(nameof(DogEarBrush), typeof(Brush), typeof(File), new FrameworkPropertyMetadata(Brushes.Transparent));
        public Brush DogEarBrush { get => (Brush)GetValue(DogEarBrushProperty); set => SetValue(DogEarBrushProperty, value); }

        static File()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(File), new FrameworkPropertyMetadata(typeof(File)));
        }
    }
}
