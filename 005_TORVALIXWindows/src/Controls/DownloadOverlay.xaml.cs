using System.Windows;
using System.Windows.Controls;


namespace TORVALIX.Windows.Controls
{
   /// <summary>
   /// Interaction logic for Downloadoverlay.xaml
   /// </summary>
   public partial class DownloadOverlay : UserControl
   {
      public DownloadOverlay()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Access the progressbar it contains.
      /// </summary>
      public ProgressBar ProgressBar
      {
         // Returns the named ProgressBar from the markup, whose range is 0 to 100. Callers set
         // Value as a percentage, so 50 fills half the bar.
         get { return Progress; }
      }       
   }
}
