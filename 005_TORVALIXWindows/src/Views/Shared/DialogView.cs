namespace TORVALIX.Windows.Views.Shared
{
    /// <summary>
    /// The modal dialog host placed in the ModalRegion: shows the dialog navigation's views with
    /// back, forward and close buttons. Its look comes from the theme; it binds to the one
    /// dialog view model.
    /// </summary>
    public class DialogView : System.Windows.Controls.Control
    {
        public DialogView()
        {
            DefaultStyleKey = typeof(DialogView);
            DataContext = DialogViewModel.Instance;
        }
    }
}
