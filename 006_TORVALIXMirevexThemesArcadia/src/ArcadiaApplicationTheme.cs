/*
 * Supplies the "Arcadia" theme to the ApplicationTheme base: a fixed name and title, a resource
 * dictionary loaded from a XAML component URI, and creation delays of 1.4 seconds for the library
 * and 1 second for the store.
 */
using System;
using System.Windows;
using TORVALIX.Windows.Themes;

namespace TORVALIX.Mirevex.Themes.Arcadia
{
    public class ArcadiaApplicationTheme : ApplicationTheme
    {
        public override string Name
        {
            get { return "Arcadia"; }
        }

        public override string Title
        {
            get { return "Arcadia"; }
        }

        private ResourceDictionary _resources;
        public override ResourceDictionary Resources
        {
            get
            {
                // The dictionary is built on the first read and cached in _resources, so every
                // later read returns the same instance instead of loading the XAML again.
                return _resources ?? (_resources = new ResourceDictionary { Source = new Uri("/Midezo.Themes;component/Arcadia/Arcadia.xaml", UriKind.RelativeOrAbsolute) });
            }
        }

        public override TimeSpan LibraryDelayCreation
        {
            get { return TimeSpan.FromSeconds(1.4); }
        }

        public override TimeSpan StoreDelayCreation
        {
            get { return TimeSpan.FromSeconds(1); }
        }
    }
}
