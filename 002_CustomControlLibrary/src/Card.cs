/*
 * An ItemsControl that takes its look from a default style keyed to Card.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class Card : ItemsControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }
}
