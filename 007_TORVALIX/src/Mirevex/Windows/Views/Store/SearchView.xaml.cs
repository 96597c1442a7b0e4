using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;


namespace TORVALIX.Mirevex.Windows.Views.Store
{
	/// <summary>
	/// Values are implicit, starting at Books = 0; inserting a member shifts every later index.
	/// </summary>
	public enum StoreSearchOptions
	{
        //  This enum is used to index into the Language Option combobox.  
        //  If they are re-ordered, the Silverlight.Store.Pages.SearchView.Views.Store.Xaml needs to be updated.  
        Books,
		FreeBooks, 
		EBooks, 
		PhysicalBooks
	}
}
