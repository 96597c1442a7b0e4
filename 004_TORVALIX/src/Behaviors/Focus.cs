/*
 * Attached properties on Focus that tie WPF focus to other events: running an ICommand when an
 * element gets or loses focus, and focusing an element when a bound Selector selects its
 * DataContext, when it loads, when its Items view changes current item, or when IsEnabled or
 * Focusable changes. Each public property's change callback builds or reuses a helper object,
 * keeps it in a private companion attached property on the same element, and subscribes or
 * unsubscribes that helper's event handlers. The Child and Delay properties are read by the load
 * and enabled helpers: Child redirects focus to the first item container of an ItemsControl, and
 * Delay postpones focusing through AnimationHelper.Delay. Elements implementing IFocusAware
 * receive SetFocus or SetInitialFocus instead of a plain Focus call on some paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Behaviors
{
    public class Focus
    {
        #region GotFocusCommandBehavior

        /// <summary>
        /// Companion slot holding the helper for an element, so later command changes reuse the
        /// same instance and Detach removes the exact delegate Attach added; a fresh helper would
        /// unsubscribe nothing.
        /// </summary>
        private static readonly DependencyProperty GotFocusCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("GotFocusCommandBehaviorBehavior",
                                                typeof(GotFocusCommandBehaviorBehavior), typeof(Focus),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Public command property; its change callback is what subscribes and unsubscribes the
        /// GotFocus handler.
        /// </summary>
        private static readonly DependencyProperty GotFocusCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("GotFocusCommandBehavior", typeof(ICommand), typeof(Focus),
                                                new PropertyMetadata(OnGotFocusCommandBehaviorChanged));

        public static ICommand GetGotFocusCommandBehavior(FrameworkElement target)
        {
            return (ICommand) target.GetValue(GotFocusCommandBehaviorProperty);
        }

        public static void SetGotFocusCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(GotFocusCommandBehaviorProperty, value);
        }

        /// <summary>
        /// Expects o to be a FrameworkElement. Three cases: null to command subscribes once;
        /// command to null unsubscribes; command to another command only swaps Value, leaving the
        /// single subscription in place.
        /// </summary>
        private static void OnGotFocusCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            GotFocusCommandBehaviorBehavior behavior = GetOrCreateGotFocusCommandBehaviorBehavior(fe);

            // First assignment: the helper is stored before Attach so later callbacks find it
            // through GetOrCreate.
            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand) e.NewValue;
                fe.SetValue(GotFocusCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                // The local variable still refers to the helper, so clearing the slot first does
                // not stop Detach from unsubscribing it.
                fe.SetValue(GotFocusCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.NewValue != null)
            {
                behavior.Value = (ICommand) e.NewValue;
            }
        }

        /// <summary>
        /// Returns the stored helper if there is one; a newly built helper is not stored here, only
        /// on the attach path of the caller.
        /// </summary>
        private static GotFocusCommandBehaviorBehavior
            GetOrCreateGotFocusCommandBehaviorBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(GotFocusCommandBehaviorBehaviorProperty) as GotFocusCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new GotFocusCommandBehaviorBehavior {Target = target};
            }
            return behavior;
        }

        public class GotFocusCommandBehaviorBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            public void Attach()
            {
                Target.GotFocus += OnGotFocus;
            }

            public void Detach()
            {
                Target.GotFocus -= OnGotFocus;
            }

            /// <summary>
            /// Value is non-null whenever this handler is subscribed, because a null command takes
            /// the detach branch. The element itself is the command parameter.
            /// </summary>
            private void OnGotFocus(object sender, RoutedEventArgs e)
            {
                Value.Execute(Target);
            }
        }

        #endregion

        #region LostFocusCommandBehavior

        /// <summary>
        /// Companion slot for the lost-focus helper, kept for the same reason as the got-focus
        /// slot.
        /// </summary>
        private static readonly DependencyProperty LostFocusCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("LostFocusCommandBehaviorBehavior",
                                                typeof(LostFocusCommandBehaviorBehavior), typeof(Focus),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Public command property whose callback subscribes or unsubscribes the LostFocus handler.
        /// </summary>
        private static readonly DependencyProperty LostFocusCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("LostFocusCommandBehavior", typeof(ICommand), typeof(Focus),
                                                new PropertyMetadata(OnLostFocusCommandBehaviorChanged));

        public static ICommand GetLostFocusCommandBehavior(FrameworkElement target)
        {
            return (ICommand) target.GetValue(LostFocusCommandBehaviorProperty);
        }

        public static void SetLostFocusCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(LostFocusCommandBehaviorProperty, value);
        }

        /// <summary>
        /// Same three-way scheme as the got-focus callback: attach on first command, detach on
        /// null, swap Value otherwise.
        /// </summary>
        private static void OnLostFocusCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            LostFocusCommandBehaviorBehavior behavior = GetOrCreateLostFocusCommandBehaviorBehavior(fe);

            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand) e.NewValue;
                fe.SetValue(LostFocusCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                fe.SetValue(LostFocusCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.NewValue != null)
            {
                behavior.Value = (ICommand) e.NewValue;
            }
        }

        /// <summary>
        /// Reuses the stored helper or builds an unstored one bound to the target.
        /// </summary>
        private static LostFocusCommandBehaviorBehavior GetOrCreateLostFocusCommandBehaviorBehavior(
            FrameworkElement target)
        {
            var behavior = target.GetValue(LostFocusCommandBehaviorBehaviorProperty) as LostFocusCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new LostFocusCommandBehaviorBehavior {Target = target};
            }
            return behavior;
        }

        public class LostFocusCommandBehaviorBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            public void Attach()
            {
                Target.LostFocus += TargetLostFocus;
            }

            public void Detach()
            {
                Target.LostFocus -= TargetLostFocus;
            }

            private void TargetLostFocus(object sender, RoutedEventArgs e)
            {
                //There is occasionally a LostFocus event while keyboard focus is still within the target.
                //This condition ignores those events.
                if (Value != null)
                {
                    if (Target.IsKeyboardFocusWithin)
                    {
                        return;
                    }

                    // Reached only when focus has fully left the element; the element is passed as
                    // the command parameter.
                    Value.Execute(Target);
                }
            }
        }

        #endregion

        #region FocusOnSelectionChangedBehavior

        /// <summary>
        /// Private slot holding the single selection helper per element; metadata is null, so the
        /// default is null.
        /// </summary>
        private static readonly DependencyProperty FocusBehaviorProperty =
            DependencyProperty.RegisterAttached("FocusBehavior",
                                                typeof(FocusOnSelectionChangedBehavior), typeof(Focus),
                                                null);

        /// <summary>
        /// The value is a Selector to watch, not an event. Once set, the element focuses itself
        /// whenever that selector selects an item equal by reference to the element's DataContext.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty =
            DependencyProperty.RegisterAttached("SelectionChanged",
                                                typeof(Selector), typeof(Focus),
                                                new PropertyMetadata(null, OnSelectionChangedChanged));

        public static Selector GetSelectionChanged(DependencyObject target)
        {
            return (Selector) target.GetValue(SelectionChangedProperty);
        }

        public static void SetSelectionChanged(DependencyObject target, Selector value)
        {
            target.SetValue(SelectionChangedProperty, value);
        }

        private static void OnSelectionChangedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Unboxes the old and new selectors and forwards to the typed overload.
            OnSelectionChangedChanged(o, (Selector) e.OldValue, (Selector) e.NewValue);
        }

        /// <summary>
        /// The old value is not needed: the helper's Selector setter unsubscribes from whatever
        /// selector it held before.
        /// </summary>
        private static void OnSelectionChangedChanged(DependencyObject o, Selector oldValue, Selector newValue)
        {
            CreateBehavior((FrameworkElement) o, newValue);
        }

        /// <summary>
        /// Builds the helper once per element and retargets it on later changes. TargetElement must
        /// be assigned before Selector, because the Selector setter can call IsMatch and
        /// FocusAwareElement immediately, and the TargetElement getter reads the weak reference
        /// without a null check.
        /// </summary>
        private static void CreateBehavior(FrameworkElement element, Selector selector)
        {
            var behavior = element.GetValue(FocusBehaviorProperty) as FocusOnSelectionChangedBehavior;

            if (behavior == null)
            {
                behavior = new FocusOnSelectionChangedBehavior();
                element.SetValue(FocusBehaviorProperty, behavior);
            }

            behavior.TargetElement = element;
            behavior.Selector = selector;
        }

        /// <summary>
        /// Holds the element and selector only through WeakReference fields; each getter returns
        /// null once the referenced object has been collected.
        /// </summary>
        private class FocusOnSelectionChangedBehavior
        {
            private WeakReference _targetWeakReference;
            private WeakReference _selectorWeakReference;

            public FrameworkElement TargetElement
            {
                get
                {
                    // Assumes the setter has already run; CreateBehavior guarantees this before
                    // Selector is touched.
                    return _targetWeakReference.IsAlive ? (FrameworkElement) _targetWeakReference.Target : null;
                }
                set { _targetWeakReference = new WeakReference(value); }
            }

            /// <summary>
            /// Null when the target does not implement IFocusAware; both callers invoke SetFocus on
            /// it after a match, so a target whose DataContext can match must implement
            /// IFocusAware.
            /// </summary>
            public IFocusAware FocusAwareElement
            {
                get
                {
                    return TargetElement as IFocusAware;
                }
            }

            public Selector Selector
            {
                get
                {
                    return (_selectorWeakReference == null || !_selectorWeakReference.IsAlive)
                               ? null
                               : (Selector) _selectorWeakReference.Target;
                }
                // Unsubscribes from the current selector before replacing the reference, so one
                // helper never listens to two selectors. Assigning null only unsubscribes. A
                // non-null selector is subscribed and checked at once, so a selection that already
                // matches focuses the target without waiting for a change.
                set
                {
                    if (Selector != null)
                    {
                        Selector.SelectionChanged -= Selector_SelectionChanged;
                    }

                    _selectorWeakReference = new WeakReference(value);
                    if (value == null)
                    {
                        return;
                    }
                    value.SelectionChanged += Selector_SelectionChanged;

                    // The initial check compares SelectedValue, while later changes compare the
                    // items in AddedItems.
                    if (value.SelectedValue != null && IsMatch(value.SelectedValue))
                    {
                        FocusAwareElement.SetFocus();
                    }
                }
            }

            /// <summary>
            /// Uses == on object, which is reference equality: a DataContext equal in value but a
            /// different instance does not match. Returns false when the target has been collected.
            /// </summary>
            private bool IsMatch(object dataContext)
            {
                var isMatch = false;

                if (TargetElement != null && TargetElement.DataContext == dataContext)
                {
                    isMatch = true;
                } 
                
                return isMatch;
            }

            /// <summary>
            /// Scans the added items from last to first and stops at the first match, so with
            /// several added items the later ones take priority. Removed items are ignored, and
            /// focus is set at most once per event.
            /// </summary>
            private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                for (var i = e.AddedItems.Count - 1; i >= 0; i--)
                {
                    var selectedTag = e.AddedItems[i];
                    if (IsMatch(selectedTag))
                    {
                        FocusAwareElement.SetFocus();
                        return;
                    }
                }
            }
        }

        #endregion

        #region FocusOnLoadBehavior

        /// <summary>
        /// Private slot for the load helper; it is replaced with a new instance every time OnLoad
        /// becomes true.
        /// </summary>
        private static readonly DependencyProperty FocusOnLoadBehaviorProperty =
            DependencyProperty.RegisterAttached("FocusOnLoadBehavior",
                                                typeof(FocusOnLoadBehavior), typeof(Focus),
                                                null);

        /// <summary>
        /// Boolean switch, false by default. Setting it to true focuses the element on Loaded and
        /// when its Items view changes current item.
        /// </summary>
        public static readonly DependencyProperty OnLoadProperty =
            DependencyProperty.RegisterAttached("OnLoad",
                                                typeof(bool), typeof(Focus),
                                                new PropertyMetadata(false, OnOnLoadChanged));

        public static bool GetOnLoad(DependencyObject target)
        {
            return (bool) target.GetValue(OnLoadProperty);
        }

        public static void SetOnLoad(DependencyObject target, bool value)
        {
            target.SetValue(OnLoadProperty, value);
        }

        private static void OnOnLoadChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Expects a FrameworkElement and unboxes both values for the typed overload.
            OnOnLoadChanged((FrameworkElement) o, (bool) e.OldValue, (bool) e.NewValue);
        }

        /// <summary>
        /// The previous helper is not unsubscribed here. It stays subscribed until one of its
        /// handlers next fires; IsAttachedBehavior then finds it is no longer the stored helper and
        /// unsubscribes it.
        /// </summary>
        private static void OnOnLoadChanged(FrameworkElement targetControl, bool oldValue, bool newValue)
        {
            if (newValue)
            {
                var behavior = new FocusOnLoadBehavior(targetControl);
                targetControl.SetValue(FocusOnLoadBehaviorProperty, behavior);
            }
            else
            {
                targetControl.SetValue(FocusOnLoadBehaviorProperty, null);
            }
        }

        /// <summary>
        /// Subscribes once, in its constructor, to Loaded and, for an ItemsControl, to the Items
        /// view's CurrentChanged. It checks on every event that it is still the element's stored
        /// helper.
        /// </summary>
        public class FocusOnLoadBehavior
        {
            private WeakReference _targetWeakReference;
            private WeakReference _selectedItem;

            /// <summary>
            /// The target is assigned through the private setter, which performs the subscriptions.
            /// </summary>
            public FocusOnLoadBehavior(FrameworkElement target)
            {
                TargetElement = target;
            }

            public FrameworkElement TargetElement
            {
                get
                {
                    return (_targetWeakReference == null || !_targetWeakReference.IsAlive)
                               ? null
                               : (FrameworkElement) _targetWeakReference.Target;
                }
                // The constructor is the only caller shown. There TargetElement is still null, so
                // only the subscription half of this setter runs.
                private set
                {
                    if (TargetElement != null)
                    {
                        TargetElement.Loaded -= TargetElement_Loaded;
                        var collectionAware = value as ItemsControl;
                        if (collectionAware != null)
                        {
                            collectionAware.Items.CurrentChanged -= OnCollectionChanged;
                        }
                    }

                    _targetWeakReference = new WeakReference(value);

                    if (value != null)
                    {
                        value.Loaded += TargetElement_Loaded;
                        var collectionAware = value as ItemsControl;
                        if (collectionAware != null)
                        {
                            if(value is Selector && (value as Selector).SelectedItem != null)
                            {
                                _selectedItem = new WeakReference((value as Selector).SelectedItem);
                            }

                            // CurrentChanged of the Items view drives OnCollectionChanged below.
                            if (collectionAware.Items != null)
                            {
                                collectionAware.Items.CurrentChanged += OnCollectionChanged;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true while this instance is still the stored helper, or when the target is
            /// gone. Otherwise it unsubscribes both of its handlers and returns false. Example:
            /// OnLoad set true, false, true leaves two subscribed helpers; on the next Loaded the
            /// first finds the second stored, unsubscribes itself and does nothing, and only the
            /// second focuses.
            /// </summary>
            private bool IsAttachedBehavior()
            {
                var target = TargetElement;
                if (target == null || target.GetValue(FocusOnLoadBehaviorProperty) == this)
                {
                    return true;
                }
                target.Loaded -= TargetElement_Loaded;
                var collectionAware = target as ItemsControl;
                if (collectionAware != null)
                {
                    collectionAware.Items.CurrentChanged -= OnCollectionChanged;
                }
                return false;
            }

            /// <summary>
            /// Acts only if the target is alive and this is the current helper. It picks the
            /// element to focus through Child, then focuses it either at once or after Delay
            /// milliseconds.
            /// </summary>
            private void TargetElement_Loaded(object sender, RoutedEventArgs e)
            {
                if (TargetElement != null && IsAttachedBehavior())
                {
                    var element = ConsiderChild(TargetElement);

                    // Delay is a double? with a null default, so an unset Delay reads as null; a
                    // set value is a boxed double. For example, 250 becomes a TimeSpan of 0.25
                    // seconds.
                    var milliseconds = TargetElement.GetValue(DelayProperty);

                    if(milliseconds != null)
                    {
                        var delay = TimeSpan.FromMilliseconds((double) milliseconds);

                        // The lambda captures the element chosen now, so the delayed call focuses
                        // that element even if the current item changes in the meantime.
                        AnimationHelper.Delay(delay, () => FocusItem(element));
                    }
                    else
                    {
                        //Delay is a manual attached property that causes OnLoad to not focus
                        //until after a delay in milliseconds - this interferes with the popup screen animations by causing content to be rendered too early
                        FocusItem(element);    
                    }                    
                }
            }

            /// <summary>
            /// This runs whenever the current item of the Items view changes. It focuses the
            /// control and, for a Selector, resets the selection to index 0, unless the current
            /// item is the selected one: a selector synchronised with the current item moved it
            /// itself, so the user's choice stands.
            /// </summary>
            private void OnCollectionChanged(object sender, EventArgs e)
            {
                if (TargetElement != null && IsAttachedBehavior())
                {
                    var itemsList = TargetElement as Selector;
                    // Equals here is object.Equals, so item types that override Equals can match
                    // without being the same instance.
                    if (itemsList != null && itemsList.SelectedItem != null && Equals(itemsList.SelectedItem, itemsList.Items.CurrentItem))
                    {
                        return;
                    }
                    TargetElement.Focus();
                    if (itemsList != null)
                    {
                        // Runs after Focus, so the selection moves to the first item once the
                        // control has been asked to take focus.
                        itemsList.SelectedIndex = 0;
                    }
                }
            }

            /// <summary>
            /// When Child is true on an ItemsControl, moves the current item to the first one and
            /// returns that item's container, falling back to the element itself when
            /// ContainerFromItem gives no FrameworkElement, as it does for a container that has not
            /// been generated. Moving the current item can raise CurrentChanged, which reaches this
            /// helper's OnCollectionChanged.
            /// </summary>
            private FrameworkElement ConsiderChild(FrameworkElement element)
            {
                // Child is registered with null metadata, so it reads false when unset.
                if (((bool)element.GetValue(ChildProperty)))
                {
                    //find first child
                    //shortcut through items control
                    var itemsControl = element as ItemsControl;
                    if (itemsControl != null)
                    {
                        itemsControl.Items.MoveCurrentToFirst();
                        element = (itemsControl.ItemContainerGenerator.ContainerFromItem(itemsControl.Items.CurrentItem) as FrameworkElement) ?? element;
                    }
                }
                return element;
            }

            /// <summary>
            /// IFocusAware elements choose their own initial focus through SetInitialFocus; any
            /// other element gets a plain Focus call.
            /// </summary>
            private void FocusItem(FrameworkElement element)
            {
                if (element is IFocusAware)
                {
                    ((IFocusAware) element).SetInitialFocus();
                }
                else
                {
                    element.Focus();
                }
            }


        }

        #endregion

        #region FocusOnEnabledBehavior

        /// <summary>
        /// Slot for the enabled-change helper, reused across changes of FocusOnEnabled.
        /// </summary>
        private static readonly DependencyProperty FocusOnEnabledBehaviorProperty =
            DependencyProperty.RegisterAttached("FocusOnEnabledBehavior",
                                                typeof(FocusOnEnabledBehavior), typeof(Focus),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Boolean switch; when true, the element takes focus each time it becomes enabled.
        /// </summary>
        private static readonly DependencyProperty FocusOnEnabledProperty =
            DependencyProperty.RegisterAttached("FocusOnEnabled",
                                                typeof(bool), typeof(Focus),
                                                new PropertyMetadata(OnFocusOnEnabledChanged));

        public static bool GetFocusOnEnabled(FrameworkElement target)
        {
            return (bool) target.GetValue(FocusOnEnabledProperty);
        }

        public static void SetFocusOnEnabled(FrameworkElement target, bool value)
        {
            target.SetValue(FocusOnEnabledProperty, value);
        }

        /// <summary>
        /// Any non-null new value, true or false, stores the helper and resubscribes. Detach before
        /// Attach keeps exactly one subscription when the value changes again; with Value false the
        /// handler stays subscribed but does nothing.
        /// </summary>
        private static void OnFocusOnEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateFocusOnEnabledBehavior(fe);

            if (e.NewValue != null)
            {
                behavior.Value = (bool) e.NewValue;
                fe.SetValue(FocusOnEnabledBehaviorProperty, behavior);
                behavior.Detach();
                behavior.Attach();
            }
            else
            {
                fe.SetValue(FocusOnEnabledBehaviorProperty, null);
                behavior.Detach();
            }
        }

        /// <summary>
        /// Reuses the stored helper or builds a new, not yet stored, one bound to the target.
        /// </summary>
        private static FocusOnEnabledBehavior GetOrCreateFocusOnEnabledBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(FocusOnEnabledBehaviorProperty) as FocusOnEnabledBehavior;
            if (behavior == null)
            {
                behavior = new FocusOnEnabledBehavior {Target = target};
            }
            return behavior;
        }

        public class FocusOnEnabledBehavior
        {
            public FrameworkElement Target { get; set; }

            public bool Value { get; set; }

            public void Attach()
            {
                Target.IsEnabledChanged += OnIsEnabledChanged;
            }

            public void Detach()
            {
                Target.IsEnabledChanged -= OnIsEnabledChanged;
            }

            /// <summary>
            /// IsEnabledChanged fires on both transitions; only the change to enabled, with Value
            /// true, focuses. The outcome of Focus is written to the console.
            /// </summary>
            private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                if (Value && Target.IsEnabled)
                {
                    var result = Target.Focus();
                    Console.WriteLine(string.Format("Could focus on {0}? {1}", Target, result));
                }
            }
        }

        #endregion

        #region OnEnabledBehavior

        /// <summary>
        /// Slot for the OnEnabled helper, kept so later changes reuse the same instance.
        /// </summary>
        private static readonly DependencyProperty OnEnabledBehaviorProperty =
            DependencyProperty.RegisterAttached("OnEnabledBehavior",
                                                typeof(OnEnabledBehavior), typeof(Focus),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Like FocusOnEnabled, but honours Child and Delay when choosing what and when to focus.
        /// </summary>
        private static readonly DependencyProperty OnEnabledProperty =
            DependencyProperty.RegisterAttached("OnEnabled",
                                                typeof(bool), typeof(Focus),
                                                new PropertyMetadata(OnEnabledChanged));

        /// <summary>
        /// When true, the load and enabled helpers focus the first item container of an
        /// ItemsControl instead of the control itself.
        /// </summary>
        private static readonly DependencyProperty ChildProperty =
            DependencyProperty.RegisterAttached("Child",
                                                typeof(bool), typeof(Focus),
                                                null);

        /// <summary>
        /// Optional focus delay in milliseconds, read by the load and enabled helpers; null means
        /// focus immediately.
        /// </summary>
        private static readonly DependencyProperty DelayProperty =
            DependencyProperty.RegisterAttached("Delay",
                                                typeof(double?), typeof(Focus),
                                                null);

        public static bool GetOnEnabled(FrameworkElement target)
        {
            return (bool) target.GetValue(OnEnabledProperty);
        }

        public static void SetOnEnabled(FrameworkElement target, bool value)
        {
            target.SetValue(OnEnabledProperty, value);
        }

        /// <summary>
        /// Same scheme as the FocusOnEnabled callback: non-null values store the helper, and Detach
        /// then Attach keeps a single subscription.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateOnEnabledBehavior(fe);

            if (e.NewValue != null)
            {
                behavior.Value = (bool) e.NewValue;
                fe.SetValue(OnEnabledBehaviorProperty, behavior);
                behavior.Detach();
                behavior.Attach();
            }
            else
            {
                fe.SetValue(OnEnabledBehaviorProperty, null);
                behavior.Detach();
            }
        }

        public static bool GetChild(FrameworkElement target)
        {
            return (bool) target.GetValue(ChildProperty);
        }

        public static void SetChild(FrameworkElement target, bool value)
        {
            target.SetValue(ChildProperty, value);
        }

        public static double? GetDelay(FrameworkElement target)
        {
            return (double?) target.GetValue(DelayProperty);
        }

        public static void SetDelay(FrameworkElement target, double? value)
        {
            target.SetValue(DelayProperty, value);
        }

        /// <summary>
        /// Reuses the stored OnEnabled helper or builds a new, not yet stored, one.
        /// </summary>
        private static OnEnabledBehavior GetOrCreateOnEnabledBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(OnEnabledBehaviorProperty) as OnEnabledBehavior;
            if (behavior == null)
            {
                behavior = new OnEnabledBehavior {Target = target};
            }
            return behavior;
        }

        public class OnEnabledBehavior
        {
            public FrameworkElement Target { get; set; }

            public bool Value { get; set; }

            public void Attach()
            {
                Target.IsEnabledChanged += OnIsEnabledChanged;
            }

            public void Detach()
            {
                Target.IsEnabledChanged -= OnIsEnabledChanged;
            }

            /// <summary>
            /// Reacts only when the element has just become enabled and Value is true, then chooses
            /// the element through Child and focuses it now or after Delay milliseconds.
            /// </summary>
            private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                if (Value && Target.IsEnabled)
                {
                    var element = ConsiderChild(Target);

                    var delay = Target.GetValue(DelayProperty);

                    if(delay != null)
                    {
                        var timespan = TimeSpan.FromMilliseconds((double) delay);

                        // The element chosen before the delay is the one focused when the timer
                        // fires.
                        AnimationHelper.Delay(timespan, () => FocusItem(element));
                    }
                    else
                    {
                        FocusItem(element);                        
                    }
                }
            }

            /// <summary>
            /// Unlike the load helper's version, this one leaves an empty ItemsControl untouched.
            /// It also has no fallback to the control itself, so the result is whatever
            /// ContainerFromItem returns, cast to FrameworkElement.
            /// </summary>
            private FrameworkElement ConsiderChild(FrameworkElement element)
            {
                if (((bool)element.GetValue(ChildProperty)))
                {
                    //find first child
                    //shortcut through items control
                    var itemsControl = element as ItemsControl;
                    if (itemsControl != null)
                    {
                        if(itemsControl.Items.Count > 0)
                        {
                            itemsControl.Items.MoveCurrentToFirst();
                            element = itemsControl.ItemContainerGenerator.ContainerFromItem(itemsControl.Items.CurrentItem) as FrameworkElement;
                        }
                    }
                }
                return element;
            }

            /// <summary>
            /// Always uses a plain Focus call, even for IFocusAware elements, and writes the
            /// outcome to the console.
            /// </summary>
            private void FocusItem(FrameworkElement element)
            {
                var result = element.Focus();
                Console.WriteLine(string.Format("Could focus on {0}? {1}", element, result));
            }
        }

        #endregion

        #region FocusOnFocusableBehavior

        /// <summary>
        /// Slot for the Focusable helper; cleared whenever FocusOnFocusable becomes false.
        /// </summary>
        private static readonly DependencyProperty FocusOnFocusableBehaviorProperty =
            DependencyProperty.RegisterAttached("FocusOnFocusableBehavior",
                                                typeof(FocusOnFocusableBehavior), typeof(Focus),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Boolean switch; when true, the element takes focus each time Focusable becomes true.
        /// </summary>
        private static readonly DependencyProperty FocusOnFocusableProperty =
            DependencyProperty.RegisterAttached("FocusOnFocusable",
                                                typeof(bool), typeof(Focus),
                                                new PropertyMetadata(OnFocusOnFocusableChanged));

        public static bool GetFocusOnFocusable(FrameworkElement target)
        {
            return (bool)target.GetValue(FocusOnFocusableProperty);
        }

        public static void SetFocusOnFocusable(FrameworkElement target, bool value)
        {
            target.SetValue(FocusOnFocusableProperty, value);
        }

        /// <summary>
        /// Only a true value subscribes; false clears the slot and unsubscribes. Dependency
        /// property callbacks run only when the value changes, so a repeated true does not
        /// subscribe a second time.
        /// </summary>
        private static void OnFocusOnFocusableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateFocusOnFocusableBehavior(fe);

            if(e.NewValue != null && (bool)e.NewValue)
            {
                behavior.Value = (bool)e.NewValue;
                fe.SetValue(FocusOnFocusableBehaviorProperty, behavior);
                behavior.Attach();
            }
            else
            {
                fe.SetValue(FocusOnFocusableBehaviorProperty, null);
                behavior.Detach();
            }
        }

        private static FocusOnFocusableBehavior GetOrCreateFocusOnFocusableBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(FocusOnFocusableBehaviorProperty) as FocusOnFocusableBehavior;
            if (behavior == null)
            {
                behavior = new FocusOnFocusableBehavior { Target = target };
            }
            return behavior;
        }

        /// <summary>
        /// Value is stored but not read by the handler; being subscribed is what enables the
        /// behaviour.
        /// </summary>
        public class FocusOnFocusableBehavior
        {
            public FrameworkElement Target { get; set; }

            public bool Value { get; set; }

            public void Attach()
            {
                Target.FocusableChanged += OnFocusableChanged;
            }

            /// <summary>
            /// Focuses on every change of Focusable to true; a change to false is ignored.
            /// </summary>
            private void OnFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                if((bool) e.NewValue) Target.Focus();
            }

            public void Detach()
            {
                Target.FocusableChanged -= OnFocusableChanged;
            }
        }

#endregion
    }
}
