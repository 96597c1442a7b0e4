namespace TORVALIX.Data
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// This class represent xml helper
    /// </summary>
    public static class XElementHelpers
    {
        #region Static Methods
        
        /// <summary>
        /// This method gets the attribte by name and convert it into the string
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>string</returns>
        public static string AttributeToString(this XElement element, XName name)
        {
            // A null element gives the default instead of throwing, so calls can be chained on
            // Element() results that may be missing.
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    return ((string)attribute).Trim();
                }
            }

            // A missing element or attribute gives an empty string, never null, so it cannot be
            // told apart from an empty value.
            return string.Empty;
        }

        /// <summary>
        /// This method gets the attribte by name and convert it into the boolean value
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>bool</returns>
        public static bool AttributeToBoolean(this XElement element, XName name)
        {
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    // Unlike ElementToBool, this throws FormatException for any text other than
                    // "true" or "false", in any letter case. A missing attribute gives false.
                    return bool.Parse(((string)attribute).Trim());
                }
            }

            return false;
        }

        /// <summary>
        /// This method gets the attribte by name and convert it into the uri object
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>System.Uri</returns>
        public static Uri AttributeToUri(this XElement element, XName name)
        {
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    // Text that is neither an absolute nor a relative URI throws
                    // UriFormatException. A missing attribute gives null.
                    return new Uri(((string)attribute).Trim(), UriKind.RelativeOrAbsolute);
                }
            }

            return null;
        }

        /// <summary>
        /// This method gets the attribte by name and convert it into the int32 
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>int</returns>
        public static int AttributeToInt32(this XElement element, XName name)
        {
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    int var = 0;
                    // TryParse uses the current culture and leaves 0 on failure. Bad text,
                    // overflow and a missing attribute therefore all read as 0.
                    Int32.TryParse(((string)attribute).Trim(), out var);
                    return var;
                }
            }

            return 0;
        }

        /// <summary>
        /// This method gets the attribte by name and convert it into the double 
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>double</returns>
        public static double AttributeToDouble(this XElement element, XName name)
        {
            if (element != null)
            {
                XAttribute attribute = element.Attribute(name);
                if (attribute != null)
                {
                    double var = 0;
                    // This parses with the invariant culture's number format. Unparsable text gives
                    // 0, the same as a missing attribute.
                    double.TryParse(((string)attribute).Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var);
                    return var;
                }
            }

            return 0;
        }

        /// <summary>
        /// This method gets the element by name and convert it into the string
        /// </summary>
        /// <param name="element">attribute of the container element of node </param>
        /// <param name="name">attribute at the node </param>
        /// <returns>string</returns>
        public static string ElementToString(this XElement element, XName name)
        {
            if (element != null)
            {
                XElement childElement = element.Element(name);
                if (childElement != null)
                {
                    // Casting an XElement to string joins the text of all its descendant text
                    // nodes, not just the direct text.
                    return ((string)childElement).Trim();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This method gets the element by node and convert it into the uri object 
        /// </summary>
        /// <param name="element">Attribute of the container element of node </param>
        /// <param name="name">element at the node</param>
        /// <returns>System.Uri</returns>
        public static Uri ElementToUri(this XElement element, XName name)
        {
            if (element != null)
            {
                XElement childElement = element.Element(name);
                if (childElement != null)
                {
                    // Text that is neither an absolute nor a relative URI throws
                    // UriFormatException. A missing child gives null.
                    return new Uri(((string)childElement).Trim(), UriKind.RelativeOrAbsolute);
                }
            }

            return null;
        }

        /// <summary>
        /// This method gets the element by node and convert it into the double 
        /// </summary>
        /// <param name="element">Attribute of the container element of node </param>
        /// <param name="name">element at the node</param>
        /// <returns>double</returns>
        public static double ElementToDouble(this XElement element, XName name)
        {
            if (element != null)
            {
                XElement childElement = element.Element(name);
                if (childElement != null)
                {
                    double var = 0;
                    // This parses with the invariant culture's number format. Unparsable text gives
                    // 0, the same as a missing element.
                    double.TryParse(((string)childElement).Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var);
                    return var;
                }
            }

            return 0;
        }

        /// <summary>
        /// This method gets the element by node and convert it into the boolean 
        /// </summary>
        /// <param name="element">Attribute of the container element of node </param>
        /// <param name="name">element at the node</param>
        /// <returns>bool</returns>
        public static bool ElementToBool(this XElement element, XName name)
        {
            if (element != null)
            {
                XElement childElement = element.Element(name);
                if (childElement != null)
                {
                    bool flag = false;
                    // Only "true" or "false", in any letter case, parse. Text such as "1" or "yes"
                    // gives false.
                    bool.TryParse(((string)childElement).Trim(), out flag);
                    return flag;
                }
            }

            return false;
        }

        /// <summary>
        /// This method gets the element by node and convert it into the datetime 
        /// </summary>
        /// <param name="element">Attribute of the container element of node </param>
        /// <param name="name">element at the node</param>
        /// <returns>System.DateTime</returns>
        public static DateTime ElementToDateTime(this XElement element, XName name)
        {
            if (element != null)
            {
                XElement childElement = element.Element(name);
                if (childElement != null)
                {
                    // Unlike the number helpers, unparsable text throws FormatException here.
                    // Parsing uses the current culture, and a missing element gives
                    // DateTime.MinValue.
                    return DateTime.Parse(((string)childElement).Trim());
                }
            }

            return DateTime.MinValue;
        }
        #endregion
    }
}
