/*
 * A template-driven control that holds a check state and three solid brushes, one each for the
 * Doing, Done and Failed marks, and uses a default style keyed to its own type. The class has no
 * drawing or logic of its own. None of its dependency properties registers a change callback, so
 * any reaction to State or to the brushes is left to whatever style or template is applied.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class CheckMark : Control
    {
        /// <summary>
        /// State starts at eCheckMarkState.NoCheck, and the property system accepts only values of
        /// that type.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(eCheckMarkState)
                                                                , typeof(CheckMark)
                                                                , new FrameworkPropertyMetadata(eCheckMarkState.NoCheck)
                                                                );
        /// <summary>
        /// The brush properties are typed SolidColorBrush, so gradient or image brushes are
        /// rejected. Their defaults are the shared frozen Black, Blue and Red brushes from Brushes.
        /// </summary>
        public static readonly DependencyProperty DoingMarkBrushProperty = DependencyProperty.Register("DoingMarkBrush", typeof(SolidColorBrush)
                                                                         , typeof(CheckMark)
                                                                         , new FrameworkPropertyMetadata(Brushes.Black)
                                                                         );
        public static readonly DependencyProperty DoneMarkBrushProperty = DependencyProperty.Register("DoneMarkBrush", typeof(SolidColorBrush)
                                                                        , typeof(CheckMark)
                                                                        , new FrameworkPropertyMetadata(Brushes.Blue)
                                                                        );
        public static readonly DependencyProperty FailedMarkBrushProperty = DependencyProperty.Register("FailedMarkBrush", typeof(SolidColorBrush)
                                                                          , typeof(CheckMark)
                                                                          , new FrameworkPropertyMetadata(Brushes.Red)
                                                                          );

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue. Bindings and XAML set the
        /// dependency properties directly, so any logic added here would be bypassed.
        /// </summary>
        public eCheckMarkState State
        {
            get { return (eCheckMarkState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public SolidColorBrush DoingMarkBrush
        {
            get { return (SolidColorBrush)GetValue(DoingMarkBrushProperty); }
            set { SetValue(DoingMarkBrushProperty, value); }
        }

        public SolidColorBrush DoneMarkBrush
        {
            get { return (SolidColorBrush)GetValue(DoneMarkBrushProperty); }
            set { SetValue(DoneMarkBrushProperty, value); }
        }

        public SolidColorBrush FailedMarkBrush
        {
            get { return (SolidColorBrush)GetValue(FailedMarkBrushProperty); }
            set { SetValue(FailedMarkBrushProperty, value); }
        }

        static CheckMark()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckMark), new FrameworkPropertyMetadata(typeof(CheckMark)));
        }
    }
}
