/*
 * Extension helpers for WPF geometry, XML and element trees. They compare a string with a property
 * name taken from a lambda, trim a type name, scale and round Size, Point and Rect values, and
 * mark an unset point. They also place a child on a Canvas, walk an XElement down a chain of child
 * names, count words, and climb parent links to find an ancestor of a given type. The
 * parameterless Round overloads pass 0 places to their sibling overloads, and TryFindParent calls
 * GetParentObject one level at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace TORVALIX
{
    public static class Extensions
    {
        /// <summary>
        /// Compares a string with the name of the member that the lambda refers to, so
        /// "Width".Equals(() =&gt; size.Width) is true. A UnaryExpression body, such as a
        /// conversion around the member, is unwrapped first. Any other body shape makes the cast to
        /// MemberExpression throw InvalidCastException.
        /// </summary>
        public static bool Equals<TProperty>
            (this string a,
            System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            System.Linq.Expressions.MemberExpression memberExpression;
            if (property.Body is System.Linq.Expressions.UnaryExpression)
            {
                System.Linq.Expressions.UnaryExpression unaryExpression;
                unaryExpression = (System.Linq.Expressions.UnaryExpression)property.Body;
                memberExpression = (System.Linq.Expressions.MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (System.Linq.Expressions.MemberExpression)property.Body;
            }
            string s2 = memberExpression.Member.Name;
            if (object.ReferenceEquals(a, s2))
                return true;
            if ((a == null) || (s2 == null))
                return false;
            return a == s2;
        }

        // return the class name of an object
        public static string ClassName(this object obj)
        {
            // Scans back from the last character to the last '.', so a type string
            // "TORVALIX.Extensions" yields "Extensions".
            string t = obj.GetType().ToString();
            int i = t.Length - 1;
            for (; i > 0; i--)
            {
                if (t[i] == '.') break;
            }
            return t.Substring(i + 1);
        }

        public static Size Scale(this Size s, double scale)
        {
            return new Size(s.Width * scale, s.Height * scale);
        }

        /// <summary>
        /// Round Size to whole numbers (default)
        /// </summary>
        public static Size Round(this Size s)
        {
            return Round(s, 0);
        }

        public static Size Round(this Size s, int places)
        {
            // factor is 10 raised to places. With places 2, factor is 100, so 1.236 becomes
            // Math.Round(123.6) / 100 = 1.24. Zero or negative places leave factor at 1.
            // Math.Round defaults to rounding halves to even, so 2.5 becomes 2.
            long factor = 1;
            while (places-- > 0)
            {
                factor *= 10;
            }

            return new Size(
                Math.Round((double)factor * s.Width) / factor,
                Math.Round((double)factor * s.Height) / factor);
        }

        /// <summary>
        /// Sentinel for "no point". IsUndefined recognises it only when both coordinates are
        /// positive infinity.
        /// </summary>
        public static Point UndefinedPoint = new Point(Double.PositiveInfinity, Double.PositiveInfinity);

        /// <summary>
        /// Round Point to whole numbers (default)
        /// </summary>
        public static Point Round(this Point s)
        {
            return Round(s, 0);
        }

        public static Point Round(this Point s, int places)
        {
            long factor = 1;
            while (places-- > 0)
            {
                factor *= 10;
            }

            return new Point(
                Math.Round((double)factor * s.X) / factor,
                Math.Round((double)factor * s.Y) / factor);
        }

        /// <summary>
        /// Round Rect to whole numbers (default)
        /// </summary>
        public static Rect Round(this Rect r)
        {
            return Round(r, 0);
        }

        public static Rect Round(this Rect r, int places)
        {
            // Rect.Empty has infinite position and negative-infinite size, and the Rect
            // constructor throws on a negative width or height. Returning it unchanged avoids that
            // exception.
            if (r.IsEmpty)
                return r;

            long factor = 1;
            while (places-- > 0)
            {
                factor *= 10;
            }

            return new Rect(
                Math.Round((double)factor * r.X) / factor,
                Math.Round((double)factor * r.Y) / factor,
                Math.Round((double)factor * r.Width) / factor,
                Math.Round((double)factor * r.Height) / factor);
        }

        public static bool IsUndefined(this Point point)
        {
            return point.X == double.PositiveInfinity && point.Y == double.PositiveInfinity;
        }

        public static void AddChildAtLeftTop(this Canvas canvas, FrameworkElement child, double left, double top)
        {
            // The attached Left and Top values are set on the child before it joins the canvas.
            Canvas.SetLeft(child, left);
            Canvas.SetTop(child, top);
            canvas.Children.Add(child);
        }

        /// <summary>
        /// Takes the first child with each name in turn. A null start or any missing step gives
        /// null, and an empty path returns the starting element.
        /// </summary>
        public static XElement PathElement(this XElement element, string[] path)
        {
            if (element == null)
                return null;
            foreach (var p in path)
            {
                element = element.Element(p);
                if (element == null)
                    return null;
            }
            return element;
        }

        public static string PathValue(this XElement element, string[] path)
        {
            if (element == null)
                return null;
            foreach (var p in path)
            {
                element = element.Element(p);
                if (element == null)
                    return null;
            }
            return element.Value;
        }

        /// <summary>
        /// Walks the path the same way as PathValue, but returns "" instead of null, so callers can
        /// use the result without a null check.
        /// </summary>
        public static string NonNullValue(this XElement element, string[] path)
        {
            if (element == null)
                return "";
            foreach (var p in path)
            {
                element = element.Element(p);
                if (element == null)
                    return "";
            }
            return element.Value ?? "";
        }

        public static int WordCount(this string target)
        {
            // Splits only on the space character, so tabs or newlines do not separate words. For
            // example, "a  b" counts 2 because the empty entry is removed. A null target throws.
            return target.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Recurses upward and returns the nearest ancestor of type T, never the child itself. It
        /// returns null once no parent is left.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child)
        where T : DependencyObject
        {
            DependencyObject parentObject = GetParentObject(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return TryFindParent<T>(parentObject);
            }
        }

        // From http://stackoverflow.com/questions/732635/wpf-unable-to-find-any-visual-tree-helpers-which-support-a-contentelement (01/16/14)
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;

            // Handle content elements separately.
            ContentElement contentElement = child as ContentElement;
            // A ContentElement, such as a Run in a FlowDocument, is not a Visual. For it, the
            // content parent is tried first and then the logical parent.
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            // For a FrameworkElement the logical Parent is preferred. When it is null, as for
            // elements created by a template, the visual parent is used instead.
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            // It's not a ContentElement, so try getting the Visual Tree parent.
            return VisualTreeHelper.GetParent(child);
        }
    }
}
