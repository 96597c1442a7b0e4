/*
 * Exposes LocalizedStrings.Lookup through a string indexer so that bindings with the path [key]
 * resolve resource keys.
 */
namespace TORVALIX.Globalization
{
	using TORVALIX.Globalization;
  
    public class ResourceLookupHelper
    {
        public string this[string key]
        {
            get
            {
                return LocalizedStrings.Lookup(key, true);
            }
        }
    }
}
