// Stand-in for AwesomiumSharp.JSValue (Awesomium 1.6), with only the members the program calls.
using System;
using System.Globalization;

namespace AwesomiumSharp
{
    /// <summary>
    /// A value returned by a script.
    /// </summary>
    public class JSValue
    {
        private readonly object _value;

        /// <summary>
        /// The kinds of script values.
        /// </summary>
        public enum Type
        {
            Null,
            Boolean,
            Integer,
            Double,
            String,
            Object,
            Array
        }

        internal JSValue(object value)
        {
            _value = value;
        }

        /// <summary>
        /// The kind of this value.
        /// </summary>
        public new Type GetType()
        {
            if (_value == null)
            {
                return Type.Null;
            }
            if (_value is bool)
            {
                return Type.Boolean;
            }
            if (_value is int)
            {
                return Type.Integer;
            }
            if (_value is double)
            {
                return Type.Double;
            }
            return _value is string ? Type.String : Type.Object;
        }

        /// <summary>
        /// The value as a boolean, as a script would convert it.
        /// </summary>
        public bool ToBoolean()
        {
            if (_value is string)
            {
                return ((string)_value).Length > 0;
            }
            return _value != null && Convert.ToDouble(_value, CultureInfo.InvariantCulture) != 0;
        }

        /// <summary>
        /// The value as a number; 0 for null.
        /// </summary>
        public double ToDouble()
        {
            double result;
            return _value != null && double.TryParse(Convert.ToString(_value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// The value as text; empty for null.
        /// </summary>
        public override string ToString()
        {
            return _value == null ? string.Empty : Convert.ToString(_value, CultureInfo.InvariantCulture);
        }
    }
}
