// Stand-in for Facebook.JsonObject (Facebook C# SDK 5.x): an ordered name/value object that is
// read by index or, through dynamic, by member name.
using System.Collections.Generic;
using System.Dynamic;

namespace Facebook
{
    /// <summary>
    /// A JSON object whose values are read by position or by name.
    /// </summary>
    public class JsonObject : DynamicObject
    {
        private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Adds a value under a name.
        /// </summary>
        public void Add(string name, object value)
        {
            _values.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// Gets the value at a position, in the order the values were added.
        /// </summary>
        public object this[int index]
        {
            get { return _values[index].Value; }
        }

        /// <summary>
        /// Reads a value by name for dynamic member access.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;
            foreach (var pair in _values)
            {
                if (pair.Key == binder.Name)
                {
                    result = pair.Value;
                    return true;
                }
            }

            return false;
        }
    }
}
