/*
 * Pairs a SideBarTabs value with a string naming the tab type.
 */
namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class SideBarTabItem
    {
        public SideBarTabs TabIndex { get; set; }
        public string SideBarTabType { get; set; }
    }
}
