/*
 * Names the reading sidebar tabs, numbered from zero, with None set to -1 for no tab.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Windows.Views;

namespace TORVALIX.Windows.Views.Reading.SideBar
{    
    public enum SideBarTabs
    {
        None = -1,
        TableOfContents = 0,
        Notes,
        Highlights,
        Bookmarks,
        Search, 
    }
}
