/*
 * Subclasses the shared reading view to give it its own default style and a ReadingViewModel, and
 * to start a guided reading tour after the first render. The constructor subscribes to
 * InitialRenderingCompletedMessage through the service-located event aggregator, and Release
 * unsubscribes from it, so Release must run for the subscription to be dropped. GetTemplateChild
 * and GoToVisualState are republished as public members, which ReadingTour can call on the view it
 * is given.
 */
using System;
using System.Windows;
using TORVALIX.Mirevex.Windows.Views;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Configuration;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    public class ReadingView : TORVALIX.Windows.Views.Reading.ReadingView,
        IEventSink<InitialRenderingCompletedMessage>
    {
        public ReadingView()
        {
            DefaultStyleKey = typeof(ReadingView);
            DataContext = new ReadingViewModel();
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.Subscribe<InitialRenderingCompletedMessage>(this);
        }

        protected override void Release()
        {
            base.Release();
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.Unsubscribe<InitialRenderingCompletedMessage>(this);
        }

        /// <summary>
        /// Starts the tour at most once per document kind, and never in accessible mode. The flag
        /// is set before the tour starts, so a second render message for the same kind does
        /// nothing.
        /// </summary>
        public void HandleEvent(InitialRenderingCompletedMessage initialRenderingCompletedMessage)
        {
            if (!UserSettings.Instance.EnableAccessibleMode)
            {
                // Because && binds tighter than ||, this reads as (fixed tour not run and fixed
                // format) or (flow tour not run and not fixed). For example, a fixed-format
                // document with HasReadingTourRunForFixed false and HasReadingTourRunForFlow true
                // still shows the tour.
                if(!UserSettings.Instance.HasReadingTourRunForFixed && 
                    (DataContext as ReadingViewModel).HasFixedFormatOptions ||
                    !UserSettings.Instance.HasReadingTourRunForFlow &&
                    !(DataContext as ReadingViewModel).HasFixedFormatOptions
                )
                {
                    if((DataContext as ReadingViewModel).HasFixedFormatOptions)
                        UserSettings.Instance.HasReadingTourRunForFixed = true;
                    else
                        UserSettings.Instance.HasReadingTourRunForFlow = true;

                    ReadingTour tour = new ReadingTour(this);
                    tour.Start();
                }
            }
        }
                    
        /// <summary>
        /// The 'new' modifier hides the base member, so this public version is found only through a
        /// ReadingView-typed reference.
        /// </summary>
        public new T GetTemplateChild<T>(string name, bool required = true) where T : FrameworkElement
        {
            return base.GetTemplateChild<T>(name, required);
        }

        public void GoToVisualState(string stateName)
        {
            base.GoToVisualState(stateName, true);
        }

    }


}
