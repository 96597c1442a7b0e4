using TORVALIX.Windows.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    /// <summary>
    /// The ShareButtonView will allow the user to share the content on Facebook or Twitter.
    /// </summary>
    public class ShareButtonView : ApplicationView
    {
        /// <summary>
        /// DependencyProperty for FacebookCommand
        /// </summary>
        private static readonly DependencyProperty FacebookCommandProperty
            = DependencyProperty.Register("FacebookCommand", typeof(ICommand), typeof(ShareButtonView));

        /// <summary>
        /// DependencyProperty for TwitterCommand
        /// </summary>
        private static readonly DependencyProperty TwitterCommandProperty
            = DependencyProperty.Register("TwitterCommand", typeof(ICommand), typeof(ShareButtonView));

        /// <summary>
        /// DependencyProperty for ShareCommandParameter
        /// </summary>
        public static readonly DependencyProperty ShareCommandParameterProperty 
            = DependencyProperty.Register("ShareCommandParameter", typeof(object), typeof(ShareButtonView));
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShareButtonView" /> class.
        /// </summary>
        public ShareButtonView()
            : base()
        {
            // Keyed to its own type, so the theme style written for ShareButtonView is applied
            // rather than one for the base class.
            DefaultStyleKey = typeof(ShareButtonView);
            // Each button gets its own view model, which switches between the Sharing and
            // NotSharing visual states.
            DataContext = new ShareButtonViewModel();
        }

        /// <summary>
        /// Gets or sets the FacebookCommand assigned to this Object.
        /// </summary>
        public ICommand FacebookCommand
        {
            // WPF bindings and styles call GetValue and SetValue directly, bypassing these
            // wrappers. Any logic put here would not run for bound values.
            get { return (ICommand)GetValue(FacebookCommandProperty); }
            set { SetValue(FacebookCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TwitterCommand assigned to this Object.
        /// </summary>
        public ICommand TwitterCommand
        {
            get { return (ICommand)GetValue(TwitterCommandProperty); }
            set { SetValue(TwitterCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ShareCommandParameter assigned to this Object.
        /// </summary>
        public object ShareCommandParameter
        {
            get { return (object)GetValue(ShareCommandParameterProperty); }
            set { SetValue(ShareCommandParameterProperty, value); }
        }
    }
}
