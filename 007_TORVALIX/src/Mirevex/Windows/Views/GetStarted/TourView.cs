using System.Windows.Input;
using TORVALIX.Messaging;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    /// <summary>
    /// The application tour, shown in the main window's "TourRegion" (above the dialogs) from the
    /// start screen and from the help settings. Its last step closes it and publishes a
    /// <see cref="TourMessage"/> saying what the user chose.
    /// </summary>
    public class TourView : ApplicationView
    {
        public TourView()
        {
            DefaultStyleKey = typeof(TourView);
        }

        /// <summary>Ends the tour by opening the first free sample book.</summary>
        public ICommand OpenSampleBookCommand
        {
            get { return new RelayCommand(param => Publish(new TourMessage { OpenSampleBook = true })); }
        }

        /// <summary>Ends the tour at the sign-up button.</summary>
        public ICommand CreateAccountCommand
        {
            get { return new RelayCommand(param => Publish(new TourMessage { CreateAccount = true })); }
        }

        /// <summary>Ends the tour with nothing further.</summary>
        public ICommand CloseTourCommand
        {
            get { return new RelayCommand(param => Publish(new TourMessage())); }
        }

        private void Publish(TourMessage message)
        {
            // The tour closes itself: the start screen, which also closes it, may be gone.
            RegionView.GetRegion(this, "TourRegion").Remove(this);
            Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IEventAggregator>().Publish(message);
        }
    }
}
