/*
 * Lets XAML attach localization keys to WPF elements through six attached properties, and turns
 * each key into a displayed or spoken value. Text and Content look the key up and assign the
 * result by reflection to a CLR property of the same name; ToolTip and AutomationName set the
 * looked-up value on the matching dependency property. ReadAloud parses a small expression
 * language into literal, resource, self, element-name and formatting bindings on
 * AutomationProperties.Name, while ReadStringAloud sets that name exactly as given. The
 * accessibility paths also install a custom TextBlock automation peer and tie Focusable to the
 * accessible-mode setting.
 */
namespace TORVALIX.Globalization
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Configuration;
    using Reflection;

    /// <summary>
    /// A dependency-property based marker for resource ids. Properties on this class can
    /// be set on XAML elements to indicate that the relevant property should be looked up as
    /// a resource. Resulting values can then (if they might change as the culture changes)
    /// be bound directly to properties by UI elements to provide fully-localizable UI.
    /// </summary>
    public static class Culture
    {
        private static List<Type> Resources = new List<Type>();
        private static Dictionary<string, object> ResourceMap = new Dictionary<string, object>();
        /// <summary>
        /// Token-to-text pairs stored by SetReplacementParameter and applied by ReplaceByToken.
        /// </summary>
        private static Dictionary<string, string> ParameterMap = new Dictionary<string, string>();
        /// <summary>
        /// This one helper instance is the Source of every resource binding built in
        /// ConstructBinding, so all such bindings resolve through the same indexer.
        /// </summary>
        private static ResourceLookupHelper ResourceLookupHelperInstance = new ResourceLookupHelper();
        /// <summary>
        /// These converter instances are reused by every MultiBinding built here; neither converter
        /// keeps per-binding state.
        /// </summary>
        private static ConcatenatingConverter ConcatenatingConverterInstance = new ConcatenatingConverter();
        private static FormattingConverter FormattingConverterInstance = new FormattingConverter();
        /// <summary>
        /// Set by DiscoverResources. The Text, Content, ToolTip and AutomationName callbacks check
        /// it, so after the first successful call that step is skipped.
        /// </summary>
        private static bool _Initialized = false;

        /// <summary>
        /// WPF calls OnTextPropertyChanged only when the attached value actually changes, so
        /// setting the same key again does not repeat the lookup.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached
            ("Text",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnTextPropertyChanged)
                )
            );

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached
            ("Content",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnContentPropertyChanged)
                )
            );

        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.RegisterAttached
            ("ToolTip",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnToolTipPropertyChanged)
                )
            );

        public static readonly DependencyProperty AutomationNameProperty =
            DependencyProperty.RegisterAttached
            ("AutomationName",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnAutomationNamePropertyChanged)
                )
            );

        /// <summary>
        /// ReadAloud holds a binding expression rather than a key; ConstructMultiBinding and
        /// ConstructBinding define its syntax.
        /// </summary>
        public static readonly DependencyProperty ReadAloudProperty =
            DependencyProperty.RegisterAttached
            ("ReadAloud",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnReadAloudPropertyChanged)
                )
            );

        public static readonly DependencyProperty ReadStringAloudProperty =
            DependencyProperty.RegisterAttached
            ("ReadStringAloud",
            typeof(string),
            typeof(Culture),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnReadStringAloudPropertyChanged)
                )
            );

        /// <summary>
        /// Adds a new parameterized string to the translation dictionary.  Useful for things like version numbers and build
        /// dates that might change during the run of the application.
        /// </summary>
        /// <param name="token">The token to be replaced.</param>
        /// <param name="replaceWith">The string to replace the token with.</param>
        public static void SetReplacementParameter(string token, string replaceWith)
        {
            // A null or empty token or replacement is ignored, so this method cannot clear an
            // existing mapping or set it to empty.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(replaceWith))
            {
                return;
            }

            if (!ParameterMap.ContainsKey(token))
            {
                ParameterMap.Add(token, replaceWith);
            }
            else
            {
                ParameterMap[token] = replaceWith;
            }
        }

        /// <summary>
        /// The Get and Set pairs below are the static accessors XAML needs to read and write each
        /// attached property by name.
        /// </summary>
        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        public static void SetContent(DependencyObject obj, string value)
        {
            obj.SetValue(ContentProperty, value);
        }

        public static string GetContent(DependencyObject obj)
        {
            return (string)obj.GetValue(ContentProperty);
        }

        public static void SetToolTip(DependencyObject obj, string value)
        {
            obj.SetValue(ToolTipProperty, value);
        }

        public static string GetToolTip(DependencyObject obj)
        {
            return (string)obj.GetValue(ToolTipProperty);
        }

        public static void SetAutomationName(DependencyObject obj, string value)
        {
            obj.SetValue(AutomationNameProperty, value);
        }

        public static string GetAutomationName(DependencyObject obj)
        {
            return (string)obj.GetValue(AutomationNameProperty);
        }

        public static void SetReadAloud(DependencyObject obj, string value)
        {
            obj.SetValue(ReadAloudProperty, value);
        }

        public static string GetReadAloud(DependencyObject obj)
        {
            return (string)obj.GetValue(ReadAloudProperty);
        }

        public static void SetReadStringAloud(DependencyObject obj, string value)
        {
            obj.SetValue(ReadStringAloudProperty, value);
        }

        public static string GetReadStringAloud(DependencyObject obj)
        {
            return (string)obj.GetValue(ReadStringAloudProperty);
        }

        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!_Initialized)
            {
                DiscoverResources();
            }

            // Assigns through reflection to a public property called Text on the element's runtime
            // type, so elements without one are left unchanged.
            TrySetLanguageProperty("Text", obj, e.NewValue);
        }

        private static void OnContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!_Initialized)
            {
                DiscoverResources();
            }

            TrySetLanguageProperty("Content", obj, e.NewValue);
        }

        private static void OnToolTipPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!_Initialized)
            {
                DiscoverResources();
            }

            // ToolTip uses the dependency-property overload, so any DependencyObject receives the
            // value, not only types that declare a ToolTip property.
            TrySetLanguageProperty(ToolTipService.ToolTipProperty, obj, e.NewValue);
        }

        private static void OnAutomationNamePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!_Initialized)
            {
                DiscoverResources();
            }

            TrySetLanguageProperty(AutomationProperties.NameProperty, obj, e.NewValue);

            // Focusable is bound only when a non-empty name is set; clearing the name leaves any
            // earlier Focusable binding in place.
            if (!string.IsNullOrEmpty((string)e.NewValue))
                BindFocusableIfNeeded(obj);
        }

        private static void OnReadAloudPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Runs before the empty check, so even clearing ReadAloud installs the custom peer on
            // a TextBlock in accessible mode.
            SetNewTextBlockAutomationPeer(obj);
            string readAloud = (string)e.NewValue;
            if (string.IsNullOrEmpty(readAloud))
            {
                // Removes the binding that an earlier non-empty ReadAloud value placed on the
                // automation name.
                BindingOperations.ClearBinding(obj, AutomationProperties.NameProperty);
                return;
            }

            // ReadAloud and ReadStringAloud both write AutomationProperties.Name, so whichever is
            // set last on an element decides its name.
            BindingBase binding = ConstructMultiBinding(readAloud);
            BindingOperations.SetBinding(obj, AutomationProperties.NameProperty, binding);
            BindFocusableIfNeeded(obj);
        }

        private static void OnReadStringAloudPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SetNewTextBlockAutomationPeer(obj);
            string readAloud = (string)e.NewValue;
            if (string.IsNullOrEmpty(readAloud))
            {
                // ClearValue is enough here because this path sets a local value rather than a
                // binding.
                obj.ClearValue(AutomationProperties.NameProperty);
                return;
            }

            AutomationProperties.SetName(obj, readAloud);
            BindFocusableIfNeeded(obj);
        }

        /// <summary>
        /// This will set a new TextBlockAutomationPeer for Midezo controls of type TextBlock
        /// to provide an additional AccessibilityRole and AutomationControlType for the text blocks.
        /// </summary>
        /// <param name="obj">Can represent any visual class diagram.</param>
        private static void SetNewTextBlockAutomationPeer(DependencyObject obj)
        {
            // Only TextBlocks get the replacement peer, and only if EnableAccessibleMode is on at
            // the moment the property changes.
            if (UserSettings.Instance.EnableAccessibleMode && !(null == obj) && obj is TextBlock)
            {
                TextBlock objTextBlock = obj as TextBlock;
                // To use reflection in this to assign a new automation peer this can not be set in XAML.
                try
                {
                    // Reaches non-public UIElement members by reflection: it marks the element as
                    // having a peer, then stores a TextBlockToLabelAutomationPeer for it through
                    // the static AutomationPeerField, whose SetValue takes the element and the
                    // peer. Any exception from these calls is swallowed, so the property change
                    // still goes on.
                    typeof(UIElement).InvokeMember(
                    "HasAutomationPeer", BindingFlags.NonPublic | BindingFlags.SetProperty | BindingFlags.Instance,
                    null, objTextBlock, new object[] { true });

                    // To construct a TextBlockToLabelAutomationPeer object, we need to set a new static member
                    // of UIElement. Get a reference to the  the member.
                    object oAutomationPeerField = typeof(UIElement).InvokeMember(
                        "AutomationPeerField", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField,
                        null, objTextBlock, null);
                    if (oAutomationPeerField != null)
                    {
                        // then set the mmember with a new TextBlockToLabelAutomationPeer.
                        oAutomationPeerField.GetType().InvokeMember("SetValue",
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod,
                            null, oAutomationPeerField, new object[] { objTextBlock, new TextBlockToLabelAutomationPeer(objTextBlock) });
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Constructs a MultiBinding if the input string contains a '+', otherwise returns a regular Binding.
        /// This method cannot fail.
        /// </summary>
        /// <param name="readAloud">The readAloud parameter.</param>
        /// <returns>The constructed binding.</returns>
        private static BindingBase ConstructMultiBinding(string readAloud)
        {
            // The split ignores quotes and parentheses, so a '+' inside a literal or a format
            // argument also separates parts; empty pieces such as those from '++' are dropped.
            string[] bindingParts = readAloud.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);

            // One part needs no concatenation. A string made only of '+' gives zero parts and
            // takes the other branch, which produces a MultiBinding with no child bindings.
            if (bindingParts.Length == 1)
            {
                return ConstructBinding(bindingParts[0]);
            }
            else
            {
                try
                {
                    MultiBinding binding = new MultiBinding();
                    // For example, "'Page' + PageNumber" yields the literal Page and a resource
                    // binding with path [PageNumber]; ConcatenatingConverter then gives "Page ",
                    // the looked-up text and a trailing space.
                    binding.Converter = ConcatenatingConverterInstance;

                    foreach (string s in bindingParts)
                    {
                        BindingBase b = ConstructBinding(s);
                        binding.Bindings.Add(b);
                    }

                    return binding;
                }
                catch (Exception)
                {
                    // If building any part throws, the whole expression is tried again as a single
                    // part.
                    return ConstructBinding(readAloud);
                }
            }
        }

        /// <summary>
        /// Constructs a binding. This can either a literal binding, or an lookup in this class, 
        /// or a source path search.
        /// </summary>
        /// <param name="part">The string.</param>
        /// <returns>A binding corresponding to the content of the string.</returns>
        private static BindingBase ConstructBinding(string part)
        {
            part = part.Trim();
            if ((part.Length > 0) && (part[0] == '\''))
            {
                // Trim strips every leading and trailing quote, so 'Hello' and ''Hello'' both give
                // Hello; a Binding with only a Source yields that string itself.
                string literal = part.Trim('\'');
                return new Binding()
                {
                    Source = literal
                };
            }

            int iIndex = part.IndexOf('(');
            // A '(' at position 0 does not count as formatting, and such a part falls through to
            // the dot rules below.
            if (iIndex > 0) // Formating
            {
                if ((part.Length > 0) && (')' == part[part.Length - 1])) // Have closing braces?
                {
                    MultiBinding binding = new MultiBinding();
                    binding.Converter = FormattingConverterInstance;

                    // Have format string?
                    string format = part.Substring(0, iIndex);
                    // The text before '(' is itself a part, so a bare word there is a resource key
                    // whose localized text becomes the format string for FormattingConverter.
                    binding.Bindings.Add(ConstructBinding(format));

                    // Length minus iIndex minus 2 drops both parentheses: for Fmt(A,'b'), with
                    // iIndex 3 and length 10, it takes the 5 characters A,'b'.
                    string resourcesplusparams = part.Substring(iIndex + 1, (part.Length - iIndex - 2));

                    // Each argument binding supplies the next placeholder: A becomes resource [A]
                    // as {0} and 'b' the literal b as {1}. The comma split does not track nesting,
                    // so an argument that is itself a format call with commas is split apart.
                    string[] bindingParts = resourcesplusparams.Split(new char[] { ',' });
                    foreach (string s in bindingParts)
                    {
                        binding.Bindings.Add(ConstructBinding(s));
                    }

                    return binding;
                } 
                else
                {
                    // Without a final ')' the text becomes an ordinary path binding against the
                    // element's DataContext.
                    return new Binding(part);
                }
            }
            else
            {
                // Only the first dot splits, so Box.Text.Length binds element Box with path
                // Text.Length.
                int index = part.IndexOf('.');
                if (index == -1)
                {
                    // A plain word becomes an indexer path into ResourceLookupHelper, so the key
                    // is looked up through LocalizedStrings.
                    string resourceId = "[" + part + "]";
                    return new Binding(resourceId)
                    {
                        Source = ResourceLookupHelperInstance
                    };
                }
                else if (index == 0)
                {
                    // A leading dot binds to the element's own property; for example, .Tag reads
                    // this element's Tag.
                    string fullPath = part.Substring(1);
                    return new Binding(fullPath)
                    {
                        RelativeSource = System.Windows.Data.RelativeSource.Self
                    };
                }
                else
                {
                    string element = part.Substring(0, index);
                    string property = part.Substring(index + 1);
                    
                    return new Binding(property)
                    {
                        ElementName = element
                    };
                }
            }
        }

        /// <summary>
        /// Types whose registered Focusable default is true are left alone, and so is any element
        /// with a local Focusable value. Other elements get Focusable bound to
        /// UserSettings.Instance.EnableAccessibleMode. A binding set by an earlier call also counts
        /// as a local value, so repeat calls change nothing.
        /// </summary>
        private static void BindFocusableIfNeeded(DependencyObject obj)
        {
            PropertyMetadata metaData = UIElement.FocusableProperty.GetMetadata(obj);

            if ((bool) metaData.DefaultValue == false)
            {
                object localValue = obj.ReadLocalValue(UIElement.FocusableProperty);
                if(localValue == DependencyProperty.UnsetValue)
                {
                    BindingOperations.SetBinding(
                        obj, UIElement.FocusableProperty, new Binding("EnableAccessibleMode") 
                        { 
                            Source = UserSettings.Instance 
                        });
                }                        
            }            
        }

        private static void TrySetLanguageProperty(string propertyName, DependencyObject obj, object val)
        {
            // GetResourceValue returns string.Empty, not null, for a non-string value, so clearing
            // the attached property to null writes an empty string. A null result can only come
            // from LocalStringExtension.Lookup, and then the raw value's text is used instead.
            object resourceVal = GetResourceValue(val);

            Type t = obj.GetType();
            PropertyInfo pi = t.GetProperty(propertyName);
            if (pi != null)
            {
                pi.SetValue(obj, resourceVal == null ? (val == null ? string.Empty : val.ToString()) : resourceVal, null);
            }
        }

        private static void TrySetLanguageProperty(DependencyProperty property, DependencyObject obj, object val)
        {
            object resourceVal = GetResourceValue(val);

            // Unlike the string overload there is no fallback: whatever GetResourceValue returns,
            // including null, is set directly.
            obj.SetValue(property, resourceVal);
        }

        private static object GetResourceValue(object keyOrVal)
        {
            if (!(keyOrVal is string))
            {
                return string.Empty;
            }

            return LocalStringExtension.Lookup(keyOrVal as string);
        }

        private static string ReplaceByToken(object val)
        {
            // A null value becomes an empty string and is returned without any substitution.
            string retVal = val != null ? val.ToString() : string.Empty;
            if (!string.IsNullOrEmpty(retVal))
            {
                // Tokens are applied one after another in dictionary order: with %N% mapped to 5,
                // Page %N% becomes Page 5, and a replacement that contains another token may be
                // replaced again later.
                foreach (string token in ParameterMap.Keys)
                {
                    if (retVal.Contains(token))
                    {
                        retVal = retVal.Replace(token, ParameterMap[token]);
                    }
                }
            }

            return retVal;
        }

        private static object FormatDefault(object keyOrVal)
        {
            // A non-null key is shown in parentheses, so title becomes (title); null gives the
            // fixed text (Invalid ID).
            return keyOrVal != null ? string.Format("({0})", keyOrVal) : "(Invalid ID)";
        }

        /// <summary>
        /// Writes one debug line and sets _Initialized; the try block guards only those two steps.
        /// </summary>
        private static void DiscoverResources()
        {
            try
            {
                Debug.WriteLine("Discover and map all resource types.");
                _Initialized = true;
            }
            catch (Exception)
            {
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object",
            Justification = "Not a solvable issue, since the esoteric base case of Object will always be present.")]
        private static void OnResourceClassDiscovered(object sender, AssemblyTypeEventArgs e)
        {
            try
            {
                Resources.Add(e.Type);
            }
            catch (Exception)
            {
            }
        }
    }		
    
}
