/*
 * Displays one library book and turns whatever is assigned as its data context into a linked
 * LibraryBookViewModel. It also acts as that view model's yes/no dialog, so download errors are
 * shown through the main window's error message box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TORVALIX.Windows.Views;
using System.Windows.Shell;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryBookView : ApplicationView, IShowYesNoDialog
    {        
        public static DependencyProperty ShowHoverProperty = DependencyProperty.Register("ShowHover", typeof(bool), typeof(LibraryBookView), new PropertyMetadata(true));

        public bool ShowHover
        {
            get { return (bool)GetValue(ShowHoverProperty); }
            set { SetValue(ShowHoverProperty, value); }
        }

        public LibraryBookView()
            : base()
        {
            DefaultStyleKey = typeof(LibraryBookView);
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Replacing DataContext inside this handler raises the event again with the new view
        /// model, which lands in the second branch and sets the same dialog link. A view model
        /// assigned directly gets linked the same way.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is TORVALIX.Data.LibraryBook || e.NewValue is TORVALIX.Data.Book)
            {
                DataContext = new LibraryBookViewModel(e.NewValue as TORVALIX.Data.LibraryBook);
                ((LibraryBookViewModel)DataContext).ShowYesNoDialog = this;
            }
            else if (e.NewValue is LibraryBookViewModel)
            {
                ((LibraryBookViewModel)DataContext).ShowYesNoDialog = this;
            }
        }

        /// <summary>
        /// Shows the localized download-error text, two line breaks and the given message with
        /// Retry and Yes buttons. Only a Yes result returns true; any other result returns false.
        /// </summary>
        public bool ShowDialog(string displayMessage)
        {
            string strFull = TORVALIX.Globalization.LocalizationHelper.GetLocalizedStringResource("library_error_downloading_book") + "\n\n" + displayMessage;
            var result = (System.Windows.Application.Current.MainWindow as TORVALIX.Windows.Controls.IMirevexMainWindow).ShowErrorMessage(strFull, TORVALIX.Windows.Controls.MessageDialogButtons.RetryYes);

            if (result == TORVALIX.Windows.Controls.MessageDialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
