/*
 * Backs a context-menu background whose Arrow element, defined in its XAML, can be moved through
 * SetOffset, and exposes a bindable ArrowOffset value.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Windows.Controls
{
   /// <summary>
   /// Interaction logic for ContextMenuBackground.xaml
   /// </summary>
   public partial class ContextMenuBackground : UserControl
   {
      /// <summary>
      /// The default is written as -2d because the metadata default must match the registered
      /// double type; an int literal would make registration throw.
      /// </summary>
      public static DependencyProperty ArrowOffsetProperty =
         DependencyProperty.Register("ArrowOffset", typeof(double), typeof(ContextMenuBackground), new PropertyMetadata(-2d));

      public ContextMenuBackground()
      {
         InitializeComponent();
      }

      public void SetOffset(Thickness offset)
      {
         // This replaces the whole margin on all four sides and does not read or change
         // ArrowOffset.
         Arrow.Margin = offset;
      }

      /// <summary>
      /// Get or set the ArrowOffset bindable property
      /// </summary>
      public double ArrowOffset
      {
         get { return (double)GetValue(ArrowOffsetProperty); }
         set { SetValue(ArrowOffsetProperty, value); }
      }

   }
}
