/*
 * Adds opt-in TextBox features as attached properties: collapsing an empty box, an image or text
 * watermark, pushing the binding on Enter or on every edit, running a command on Return, a clear
 * button, and select-all or unselect on focus changes. Most features follow one path: setting the
 * public attached property runs its change callback, which uses a GetOrCreate helper to find or
 * build a per-element behavior object, hooks or unhooks its event handlers, and stores the object
 * in a private attached property. That stored object is the state shared between calls, so a later
 * change to the same property reuses it. UpdateSourceOnEnterKey has no behavior object and hooks a
 * static key handler directly. The Watermark value is also read by UpdateSourceOnTextChanged and
 * ClearOnClick, which treat text equal to it as not real input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using TORVALIX.Windows.Media.Animation;
using Microsoft.Practices.Composite.Presentation.Commands;
using Key = System.Windows.Input.Key;

namespace TORVALIX.Behaviors
{
    public static class TextBoxBehaviors
    {
        #region HideWhenEmpty

        /// <summary>
        /// Collapses a TextBox to zero height while its Text is the empty string and restores
        /// automatic height once it has text; it does nothing while Value is false.
        /// </summary>
        public class HideWhenEmptyBehavior
        {
            public TextBox Target { get; set; }

            /// <summary>
            /// When false, the TextChanged handler returns at once and leaves Height untouched, so
            /// the change callback has to undo a height of 0 itself.
            /// </summary>
            public bool Value { get; set; }

            public void Attach()
            {
                Target.TextChanged += TargetTextChanged;

                // Runs the handler once with null event args so the current text is applied at
                // once; attaching to a box that is already empty sets Height to 0 without waiting
                // for an edit.
                TargetTextChanged( Target, null );
            }

            public void Detach()
            {
                Target.TextChanged -= TargetTextChanged;
            }

            private void TargetTextChanged( object sender, TextChangedEventArgs e )
            {
                if( !Value )
                {
                    return;
                }

                // Only the exact empty string collapses the box; a single space keeps it visible.
                if( Target.Text == String.Empty )
                {
                     Target.Height = 0;
                     return;
                }
                // NaN is WPF's automatic size, so the box grows back to fit its content instead of
                // to a fixed height.
                Target.Height = Double.NaN;
            }
        }

        /// <summary>
        /// Private storage for the per-TextBox behavior, so repeated changes of HideWhenEmpty reuse
        /// one instance.
        /// </summary>
        static readonly DependencyProperty HideWhenEmptyBehaviorProperty =
            DependencyProperty.RegisterAttached( "HideWhenEmptyBehavior", typeof( HideWhenEmptyBehavior ), typeof( TextBoxBehaviors ), null );

        static readonly DependencyProperty HideWhenEmptyProperty =
            DependencyProperty.RegisterAttached( "HideWhenEmpty",
                typeof( bool ),
                typeof( TextBoxBehaviors ), new PropertyMetadata( OnHideWhenEmptyChanged ) );

        public static bool GetHideWhenEmpty( TextBox target )
        {
            return (bool) target.GetValue( HideWhenEmptyProperty );
        }

        public static void SetHideWhenEmpty( TextBox target, bool value )
        {
            target.SetValue( HideWhenEmptyProperty, value );
        }

        private static void OnHideWhenEmptyChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var target = o as TextBox;
            // The helper only builds the object; it is stored on the TextBox in the branch below.
            HideWhenEmptyBehavior behavior = GetOrCreateHideWhenEmptyBehavior( target );

            if ( e.NewValue != null )
            {
                behavior.Value = (bool) e.NewValue;
                target.SetValue( HideWhenEmptyBehaviorProperty, behavior );
                // Detach before Attach keeps a single TextChanged subscription when the same
                // stored behavior is reused; removing a handler that was never added does nothing.
                // Attach also reapplies the height right away.
                behavior.Detach();
                behavior.Attach();
                // Once Value is false the handler no longer touches Height, so a box left at 0
                // would stay hidden; this resets it, e.g. true to false on an empty box moves
                // Height from 0 back to NaN.
                if ( !behavior.Value && e.OldValue is bool && (bool) e.OldValue )
                {
                    target.Height = Double.NaN;
                }
            }
            else
            {
                target.SetValue( HideWhenEmptyBehaviorProperty, null );
                behavior.Detach();
            }
        }

        /// <summary>
        /// Returns the stored behavior or a new one bound to the target; it does not store the new
        /// one, which is left to the change callback.
        /// </summary>
        private static HideWhenEmptyBehavior GetOrCreateHideWhenEmptyBehavior( TextBox target )
        {
            var behavior = target.GetValue( HideWhenEmptyBehaviorProperty ) as HideWhenEmptyBehavior;
            if ( behavior == null )
            {
                behavior = new HideWhenEmptyBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        #endregion HideWhenEmpty

        #region ImageWatermark


        /// <summary>
        /// Hides an overlay element while the target has keyboard focus and shows it again when
        /// focus leaves. Visibility depends only on focus, not on the target's text.
        /// </summary>
        public class ImageWatermarkBehavior
        {
            private FrameworkElement _Value;
            public FrameworkElement Target { get; set; }

            public FrameworkElement Value
            {
                get { return _Value; }
                set
                {
                    // Turning off hit testing lets mouse input pass through the overlay to
                    // whatever lies beneath it, such as the text box it covers.
                    _Value = value;
                    if ( _Value != null )
                    {
                        _Value.IsHitTestVisible = false;
                    }
                }
            }

            public void Attach()
            {
                Target.GotFocus += Target_GotFocus;
                Target.LostFocus += Target_LostFocus;
            }


            public void Detach()
            {
                Target.GotFocus -= Target_GotFocus;
                Target.LostFocus -= Target_LostFocus;
            }

            private void Target_LostFocus( object sender, RoutedEventArgs e )
            {
                // Shown on every focus loss, whatever the target now contains.
                Value.Visibility = Visibility.Visible;
            }

            private void Target_GotFocus( object sender, RoutedEventArgs e )
            {
                Value.Visibility = Visibility.Hidden;
            }
        }

        private static readonly DependencyProperty ImageWatermarkBehaviorProperty =
            DependencyProperty.RegisterAttached( "ImageWatermarkBehavior", typeof( ImageWatermarkBehavior ), typeof( TextBoxBehaviors ), null );

        /// <summary>
        /// Set on the element that receives focus; the value is the overlay element that is shown
        /// or hidden.
        /// </summary>
        private static readonly DependencyProperty ImageWatermarkProperty =
            DependencyProperty.RegisterAttached( "ImageWatermark", typeof( FrameworkElement ), typeof( TextBoxBehaviors ), new PropertyMetadata( OnImageWatermarkChanged ) );

        public static FrameworkElement GetImageWatermark( FrameworkElement target )
        {
            return (FrameworkElement) target.GetValue( ImageWatermarkProperty );
        }

        public static void SetImageWatermark( FrameworkElement target, FrameworkElement value )
        {
            target.SetValue( ImageWatermarkProperty, value );
        }

        private static void OnImageWatermarkChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var target = o as FrameworkElement;

            ImageWatermarkBehavior behavior = GetOrCreateImageWatermarkBehavior( target );

            if ( e.NewValue != null )
            {
                // The focus handlers read Value only when a focus event fires, so assigning it
                // right after Attach is enough for them to find it.
                behavior.Attach();
                behavior.Value = (FrameworkElement) e.NewValue;
                target.SetValue( ImageWatermarkBehaviorProperty, behavior );
            }
            else
            {
                behavior.Detach();
                target.SetValue( ImageWatermarkBehaviorProperty, null );
            }
        }

        /// <summary>
        /// Same pattern as the other helpers: a new behavior is bound to the target but only stored
        /// by the change callback.
        /// </summary>
        private static ImageWatermarkBehavior GetOrCreateImageWatermarkBehavior( FrameworkElement target )
        {
            var behavior = target.GetValue( ImageWatermarkBehaviorProperty ) as ImageWatermarkBehavior;
            if ( behavior == null )
            {
                behavior = new ImageWatermarkBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        #endregion ImageWatermark

        #region Watermark

        /// <summary>
        /// Private storage for the per-control WatermarkBehavior; ClearOnClick also reads it to
        /// compare the text against the watermark.
        /// </summary>
        private static readonly DependencyProperty WatermarkBehaviorProperty = DependencyProperty.RegisterAttached( "WatermarkBehavior", typeof( WatermarkBehavior ), typeof( TextBoxBehaviors ) );

        /// <summary>
        /// The string is also read by UpdateSourceOnTextChanged, which does not push text equal to
        /// it into the bound source.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached( "Watermark", typeof( string ), typeof( TextBoxBehaviors ), new PropertyMetadata( OnWatermarkChanged ) );

        public static string GetWatermark( DependencyObject dependencyObject )
        {
            return (string) dependencyObject.GetValue( WatermarkProperty );
        }

        public static void SetWatermark( DependencyObject dependencyObject, string value )
        {
            dependencyObject.SetValue( WatermarkProperty, value );
        }

        /// <summary>
        /// The text hint itself is drawn and managed by WatermarkBehavior. This callback only
        /// passes it the new string. A null new value is passed on as an empty string.
        /// </summary>
        private static void OnWatermarkChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var control = d as Control;
            WatermarkBehavior watermarkBehavior = GetOrCreateWatermarkBehavior( control );
            watermarkBehavior.Value = e.NewValue == null ? String.Empty : e.NewValue.ToString();

        }

        /// <summary>
        /// Unlike most helpers here, this one stores a new behavior at once, so one instance per
        /// control is kept from the first Watermark change onward.
        /// </summary>
        private static WatermarkBehavior GetOrCreateWatermarkBehavior( Control textBox )
        {
            var behavior = textBox.GetValue( WatermarkBehaviorProperty ) as WatermarkBehavior;
            if ( behavior == null )
            {
                behavior = new WatermarkBehavior( textBox );
                textBox.SetValue( WatermarkBehaviorProperty, behavior );
            }
            return behavior;
        }


        #endregion Watermark

        #region UpdateSourceOnEnterKey

        /// <summary>
        /// The value names which bound dependency property to commit on Enter, for example
        /// TextBox.TextProperty; setting it to null removes the key handler.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceOnEnterKeyProperty
            = DependencyProperty.RegisterAttached( "UpdateSourceOnEnterKey",
                typeof( DependencyProperty ), typeof( TextBoxBehaviors ),
                new PropertyMetadata( null, OnUpdateSourceOnEnterKeyPropertyChanged ) );

        public static void SetUpdateSourceOnEnterKey( DependencyObject dp, DependencyProperty value )
        {
            dp.SetValue( UpdateSourceOnEnterKeyProperty, value );
        }

        public static DependencyProperty GetUpdateSourceOnEnterKey( DependencyObject dp )
        {
            return (DependencyProperty) dp.GetValue( UpdateSourceOnEnterKeyProperty );
        }

        private static void OnUpdateSourceOnEnterKeyPropertyChanged( DependencyObject dp, DependencyPropertyChangedEventArgs e )
        {
            var uie = dp as UIElement;

            if ( uie == null ) return;

            // Removing the old handler before adding keeps one subscription when the value moves
            // from one property to another; the handler reads the current value at key press time.
            if ( e.OldValue != null )
            {
                uie.PreviewKeyDown -= HandlePreviewKeyDown;
            }

            if ( e.NewValue != null )
            {
                uie.PreviewKeyDown += HandlePreviewKeyDown;
            }
        }

        static void HandlePreviewKeyDown( object sender, KeyEventArgs e )
        {
            // In WPF, Key.Return and Key.Enter are the same value, so this covers both Enter keys.
            // The event is not marked handled, so the key still reaches the control.
            if( e.Key == Key.Return )
            {
                // Uses e.Source rather than sender; DoUpdateSource then reads the attached
                // property from that element and stops if it is not set there.
                DoUpdateSource( e.Source );
            }
        }

        static void DoUpdateSource( object source )
        {
            var dp = GetUpdateSourceOnEnterKey( source as DependencyObject );

            if ( dp == null ) return;

            var uie = source as UIElement;

            if ( uie == null ) return;

            // UpdateSource copies the element's current value into the source. For TextBox.Text,
            // whose binding by default updates on lost focus, this commits the edit without
            // leaving the box.
            BindingExpression binding = BindingOperations.GetBindingExpression( uie, dp );
            if ( binding != null ) binding.UpdateSource();
        }

        #endregion UpdateSourceOnEnterKey

        #region UpdateSourceOnTextChanged

        private static readonly DependencyProperty UpdateSourceOnTextChangedBehaviorProperty =
            DependencyProperty.RegisterAttached( "UpdateSourceOnTextChangedBehavior", typeof( UpdateSourceOnTextChangedBehavior ), typeof( TextBoxBehaviors ) );

        /// <summary>
        /// Defaults to false; the change callback relies on both old and new values being bool.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceOnTextChangedProperty =
            DependencyProperty.RegisterAttached( "UpdateSourceOnTextChanged", typeof( bool ), typeof( TextBoxBehaviors ), new PropertyMetadata( false, OnUpdateSourceOnTextChangedChanged ) );

        public static bool GetUpdateSourceOnTextChanged( TextBox target )
        {
            return (bool) target.GetValue( UpdateSourceOnTextChangedProperty );
        }

        public static void SetUpdateSourceOnTextChanged( TextBox target, bool value )
        {
            target.SetValue( UpdateSourceOnTextChangedProperty, value );
        }

        private static void OnUpdateSourceOnTextChangedChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            // Only TextBox hosts are accepted; the direct cast fails for any other element type.
            OnUpdateSourceOnTextChangedChanged( (TextBox) o, (bool) e.OldValue, (bool) e.NewValue );
        }

        private static void OnUpdateSourceOnTextChangedChanged( TextBox textBox, bool oldValue, bool newValue )
        {
            // The behavior is created and stored on the first change, whether to true or false.
            UpdateSourceOnTextChangedBehavior behavior = GetOrCreateBehavior( textBox );
            // A change callback runs only when the value actually changes, so Attach and Detach
            // alternate and at most one TextChanged subscription exists.
            if ( newValue )
            {
                behavior.Attach();
            }
            else
            {
                behavior.Detach();
            }
        }

        /// <summary>
        /// Pushes the TextBox's Text to its binding source on every edit, instead of waiting for
        /// the binding's own trigger.
        /// </summary>
        private class UpdateSourceOnTextChangedBehavior
        {

            public UpdateSourceOnTextChangedBehavior( TextBox textBox )
            {
                Host = textBox;
            }

            public TextBox Host { get; set; }


            public void Attach()
            {
                Host.TextChanged += TextBox_TextChanged;
            }

            public void Detach()
            {
                Host.TextChanged -= TextBox_TextChanged;
            }

            private void TextBox_TextChanged( object sender, TextChangedEventArgs e )
            {
                // Text equal to the Watermark value is not pushed; with Watermark "Search", text
                // that reads exactly "Search" leaves the source unchanged, while "Searc" is
                // pushed.
                if ( Host.Text != GetWatermark( Host ) )
                {
                    // Only a binding on TextProperty is updated; an unbound box is left alone.
                    BindingExpression binding = Host.GetBindingExpression( TextBox.TextProperty );
                    if ( binding != null )
                    {
                        binding.UpdateSource();
                    }
                }
            }
        }

        private static UpdateSourceOnTextChangedBehavior GetOrCreateBehavior( TextBox textBox )
        {
            var behavior = textBox.GetValue( UpdateSourceOnTextChangedBehaviorProperty ) as UpdateSourceOnTextChangedBehavior;
            if ( behavior == null )
            {
                behavior = new UpdateSourceOnTextChangedBehavior( textBox );
                textBox.SetValue( UpdateSourceOnTextChangedBehaviorProperty, behavior );
            }
            return behavior;
        }

        #endregion UpdateSourceOnTextChanged

        #region ReturnCommand

        /// <summary>
        /// Private storage for the ReturnCommandBehavior; while it holds the instance, later
        /// property changes reuse it.
        /// </summary>
        private static readonly DependencyProperty ReturnCommandBehaviorProperty
            = DependencyProperty.RegisterAttached( "ReturnCommandBehavior", typeof( ReturnCommandBehavior ), typeof( TextBoxBehaviors ) );

        /// <summary>
        /// When true, the box is emptied after the command has run on Return.
        /// </summary>
        private static readonly DependencyProperty IsTextClearedProperty =
            DependencyProperty.RegisterAttached( "IsTextCleared", typeof( bool ), typeof( TextBoxBehaviors ), new PropertyMetadata( false, OnIsTextClearedBehaviorChanged ) );

        public static readonly DependencyProperty ReturnCommandProperty =
            DependencyProperty.RegisterAttached( "ReturnCommand", typeof( ICommand ), typeof( TextBoxBehaviors ), new PropertyMetadata( null, OnReturnCommandChanged ) );

        /// <summary>
        /// The behavior's CommandParameter is overwritten with the box contents on each Return, so
        /// a value set here is replaced at key press time.
        /// </summary>
        private static readonly DependencyProperty ReturnCommandParameterProperty =
            DependencyProperty.RegisterAttached( "ReturnCommandParameter", typeof( object ), typeof( TextBoxBehaviors ), new PropertyMetadata( OnReturnCommandParameterChanged ) );

        public static void SetReturnCommand( Control target, ICommand value )
        {
            target.SetValue( ReturnCommandProperty, value );
        }

        public static ICommand GetReturnCommand( Control target )
        {
            return (ICommand) target.GetValue( ReturnCommandProperty );
        }

        public static object GetReturnCommandParameter( FrameworkElement target )
        {
            return target.GetValue( ReturnCommandParameterProperty );
        }

        public static void SetReturnCommandParameter( FrameworkElement target, object value )
        {
            target.SetValue( ReturnCommandParameterProperty, value );
        }

        public static bool GetIsTextCleared( Control target )
        {
            return (bool) target.GetValue( IsTextClearedProperty );
        }

        public static void SetIsTextCleared( Control target, bool value )
        {
            target.SetValue( IsTextClearedProperty, value );
        }

        private static void OnReturnCommandParameterChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var fwrkElement = o as FrameworkElement;

            // The behavior is looked up through a TextBox cast of the element.
            var behavior = GetOrCreateReturnCommandBehavior( fwrkElement as TextBox );
            if ( e.NewValue != null )
            {
                behavior.CommandParameter = e.NewValue;
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, behavior );
            }
            else
            {
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, null );
            }
        }

        private static void OnIsTextClearedBehaviorChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var fwrkElement = o as Control;

            var behavior = GetOrCreateReturnCommandBehavior( fwrkElement );
            // Reading the current ReturnCommand here and IsTextCleared in the other callback makes
            // both agree whichever is set first; e.g. if IsTextCleared is set before
            // ReturnCommand, this stores the behavior with a null command and the ReturnCommand
            // callback later fills it in.
            behavior.Command = (ICommand) fwrkElement.GetValue( ReturnCommandProperty );
            behavior.IsTextCleared = (bool) e.NewValue;
            // The behavior is kept on the element while a command exists or clearing is on. Otherwise
            // the stored reference is cleared, but the key and focus handlers hooked in the
            // constructor remain on the control.
            if ( behavior.Command != null || behavior.IsTextCleared )
            {
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, behavior );
            }
            else
            {
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, null );
            }
        }

        private static void OnReturnCommandChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var fwrkElement = o as Control;

            var behavior = GetOrCreateReturnCommandBehavior( fwrkElement );
            behavior.Command = e.NewValue as ICommand;
            behavior.IsTextCleared = (bool) fwrkElement.GetValue( IsTextClearedProperty );
            // Unlike the IsTextCleared callback, only a non-null command keeps the behavior stored
            // here, even if clearing is on.
            if ( behavior.Command != null )
            {
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, behavior );
            }
            else
            {
                fwrkElement.SetValue( ReturnCommandBehaviorProperty, null );
            }
        }

        /// <summary>
        /// Does not store what it creates. Each new ReturnCommandBehavior hooks its own key and
        /// focus handlers in its constructor, so keeping the instance stored is what lets later
        /// changes reuse it.
        /// </summary>
        private static ReturnCommandBehavior GetOrCreateReturnCommandBehavior( Control textBox )
        {
            var behavior = textBox.GetValue( ReturnCommandBehaviorProperty ) as ReturnCommandBehavior;
            if ( behavior == null )
            {
                behavior = new ReturnCommandBehavior( textBox );
            }
            return behavior;
        }

        /// <summary>
        /// Builds on the Composite Presentation CommandBehaviorBase, whose TargetObject, Command,
        /// CommandParameter and ExecuteCommand it uses. It runs the command with the box contents
        /// on Return and can then clear the box or refill it with a default text.
        /// </summary>
        public class ReturnCommandBehavior : CommandBehaviorBase<Control>
        {
            public bool IsTextCleared { get; set; }

            /// <summary>
            /// Maps to Text for a TextBox and Password for a PasswordBox; any other control reads
            /// as empty and ignores writes.
            /// </summary>
            private string TextBoxContent
            {
                get
                {
                    if ( TargetObject is TextBox )
                    {
                        return ( TargetObject as TextBox ).Text;
                    }
                    if ( TargetObject is PasswordBox )
                    {
                        return ( TargetObject as PasswordBox ).Password;
                    }
                    return String.Empty;
                }
                set
                {
                    if ( TargetObject is TextBox )
                    {
                        ( TargetObject as TextBox ).Text = value;
                        return;
                    }
                    if ( TargetObject is PasswordBox )
                    {
                        ( TargetObject as PasswordBox ).Password = value;
                    }
                }
            }

            public ReturnCommandBehavior( Control textBox )
                : base( textBox )
            {
                // With AcceptsReturn off, Enter inserts no line break in the TextBox, so the key
                // is left for the command.
                if ( textBox is TextBox )
                {
                    ( textBox as TextBox ).AcceptsReturn = false;
                }
                // The handlers are anonymous lambdas, so nothing in this file can remove them from
                // the control.
                textBox.KeyDown += ( s, e ) => KeyPressed( e.Key );
                textBox.GotFocus += ( s, e ) => GotFocus();
                textBox.LostFocus += ( s, e ) => LostFocus();
            }

            /// <summary>
            /// When non-null, this text is put into an empty box on focus loss and removed again
            /// when focus returns, as a placeholder.
            /// </summary>
            public string DefaultTextAfterCommandExecution { get; set; }

            protected void KeyPressed( Key key )
            {
                if ( key == Key.Return && TargetObject != null )
                {
                    // The parameter is the contents at key press time; with Text "abc" the command
                    // runs with "abc".
                    CommandParameter = TextBoxContent;
                    ExecuteCommand();
                    if ( IsTextCleared )
                    {
                        // The reset is queued on the control's dispatcher and comes after
                        // ExecuteCommand has returned, so the command still receives the text that
                        // was typed.
                        Dispatcher dispatcher = TargetObject.Dispatcher;
                        dispatcher.Invoke( new Action( () => ResetText() ), null );
                    }
                }
            }

            private void GotFocus()
            {
                // Clearing text equal to the default means the user starts typing into an empty
                // box rather than after the placeholder.
                if ( TargetObject != null && TextBoxContent == DefaultTextAfterCommandExecution )
                {
                    ResetText();
                }
            }

            private void ResetText()
            {
                TextBoxContent = String.Empty;
            }

            private void LostFocus()
            {
                // Fills only an empty box and only when a default exists, so real input is never
                // replaced.
                if ( TargetObject != null && String.IsNullOrEmpty( TextBoxContent ) && DefaultTextAfterCommandExecution != null )
                {
                    TextBoxContent = DefaultTextAfterCommandExecution;
                }
            }
        }

        #endregion ReturnCommand

        #region ClearButtonBehavior

        private static readonly DependencyProperty ClearOnClickBehaviorProperty =
            DependencyProperty.RegisterAttached( "ClearOnClickBehavior", typeof( ClearOnClickBehavior ), typeof( TextBoxBehaviors ), null );

        /// <summary>
        /// Set on the clear button or other element; the value is the TextBox that it clears and
        /// whose text controls its fading.
        /// </summary>
        private static readonly DependencyProperty ClearOnClickProperty =
            DependencyProperty.RegisterAttached( "ClearOnClick",
                typeof (TextBox),
                typeof( TextBoxBehaviors ), new PropertyMetadata (OnClearOnClickChanged) );

        public static TextBox GetClearOnClick( FrameworkElement target )
        {
            return (TextBox) target.GetValue( ClearOnClickProperty );
        }

        public static void SetClearOnClick( FrameworkElement target, TextBox value )
        {
            target.SetValue( ClearOnClickProperty, value );
        }

        private static void OnClearOnClickChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var target = o as FrameworkElement;

            ClearOnClickBehavior behavior = GetOrCreateBehavior( target );

            if ( e.NewValue != null )
            {
                // The command and the Loaded handler read TextBox only when they run, so assigning
                // it right after Attach still reaches them.
                behavior.Attach();
                behavior.TextBox = (TextBox) e.NewValue;
                target.SetValue( ClearOnClickBehaviorProperty, behavior );
            }
            else
            {
                behavior.Detach();
                target.SetValue( ClearOnClickBehaviorProperty, null );
            }
        }

        /// <summary>
        /// The overload with a FrameworkElement parameter is chosen for this feature; the TextBox
        /// overload above is more specific and wins when a TextBox is passed, as in the
        /// UpdateSourceOnTextChanged callback.
        /// </summary>
        private static ClearOnClickBehavior GetOrCreateBehavior( FrameworkElement target )
        {
            var behavior = target.GetValue( ClearOnClickBehaviorProperty ) as ClearOnClickBehavior;
            if ( behavior == null )
            {
                behavior = new ClearOnClickBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        public class ClearOnClickBehavior
        {
            public FrameworkElement Target { get; set; }
            public TextBox TextBox { get; set; }

            public void Attach()
            {
                Target.Loaded += OnLoaded;
                // Only ButtonBase targets get the clear command; any other element is only faded
                // in and out.
                if ( Target is ButtonBase )
                {
                    (Target as ButtonBase).Command = ClearCommand;
                }
            }

            public void Detach()
            {
            }

            /// <summary>
            /// Each read builds a new RelayCommand; its action ignores the parameter and does
            /// nothing when no TextBox is set.
            /// </summary>
            public ICommand ClearCommand
            {
                get
                {
                    return new RelayCommand( ( param ) =>
                    {
                        if ( TextBox == null )
                        {
                            return;
                        }
                        // After Clear the source is updated explicitly, because the default Text
                        // binding would only update it on focus loss.
                        TextBox.Clear();
                        BindingExpression binding =
                            BindingOperations.GetBindingExpression( TextBox, TextBox.TextProperty );
                        if ( binding != null )
                        {
                            binding.UpdateSource();
                        }
                        // Focus goes back to the text box through Execute.EndOfMessageLoop, after
                        // the clear and the source update have run.
                        Execute.EndOfMessageLoop( () =>
                        {
                            TextBox.Focus();
                        } );
                    } );
                }
            }

            private void OnLoaded( object sender, RoutedEventArgs e )
            {
                // Subscribing and the first visibility check go through Execute.EndOfMessageLoop,
                // and TextBox is read inside that call, not when Loaded fires.
                Execute.EndOfMessageLoop( () =>
                {
                    if ( TextBox != null )
                    {
                        TextBox.TextChanged += OnTextChanged;
                    }
                    InvalidateButtonVisibility();
                } );
            }

            private void OnTextChanged( object sender, TextChangedEventArgs e )
            {
                InvalidateButtonVisibility();
            }

            private void InvalidateButtonVisibility()
            {
                if ( TextBox != null )
                {
                    var behavior = TextBox.GetValue( WatermarkBehaviorProperty ) as WatermarkBehavior;
                    // Text equal to the watermark counts as empty; with Watermark "Search", Text
                    // "Search" fades the button out while "S" fades it in.
                    bool textIsWatermark = behavior != null && TextBox.Text == behavior.Value;
                    if ( TextBox.Text.Length > 0 && !textIsWatermark )
                    {
                        AnimationHelper.FadeIn( Target );
                    }
                    else
                    {
                        AnimationHelper.FadeOut( Target );
                    }
                }
            }
        }

        #endregion ClearButtonBehavior

        #region SelectAllOnFocus

        #region SelectAllOnFocus

        /// <summary>
        /// The attached property sits on any FrameworkElement, and its value is the TextBox whose
        /// whole text is selected each time that TextBox gets focus.
        /// </summary>
        public class SelectAllOnFocusBehavior
        {
            public FrameworkElement Target { get; set; }
            public TextBox Value { get; set; }

            public void Attach()
            {
                Value.GotFocus += OnGotFocus;
            }

            private void OnGotFocus( object sender, RoutedEventArgs e )
            {
                Value.SelectAll();
            }

            public void Detach()
            {
                Value.GotFocus -= OnGotFocus;
            }
        }

        private static readonly DependencyProperty SelectAllOnFocusBehaviorProperty = DependencyProperty.RegisterAttached( "SelectAllOnFocusBehavior", typeof( SelectAllOnFocusBehavior ), typeof( TextBoxBehaviors ) );

        private static readonly DependencyProperty SelectAllOnFocusProperty =
            DependencyProperty.RegisterAttached( "SelectAllOnFocus", typeof( TextBox ), typeof( TextBoxBehaviors ), new PropertyMetadata( OnSelectAllOnFocusChanged ) );

        public static TextBox GetSelectAllOnFocus( FrameworkElement target )
        {
            return (TextBox) target.GetValue( SelectAllOnFocusProperty );
        }

        public static void SetSelectAllOnFocus( FrameworkElement target, TextBox value )
        {
            target.SetValue( SelectAllOnFocusProperty, value );
        }

        private static void OnSelectAllOnFocusChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var element = o as FrameworkElement;
            var behavior = GetOrCreateSelectAllOnFocusBehavior( element );

            if ( e.NewValue != null )
            {
                // Value must be set before Attach, because Attach subscribes to Value's GotFocus
                // event.
                behavior.Value = (TextBox) e.NewValue;
                behavior.Attach();
                element.SetValue( SelectAllOnFocusBehaviorProperty, behavior );
            }
            else
            {
                behavior.Detach();
                element.SetValue( SelectAllOnFocusBehaviorProperty, null );
            }
        }

        private static SelectAllOnFocusBehavior GetOrCreateSelectAllOnFocusBehavior( FrameworkElement target )
        {
            var behavior = target.GetValue( SelectAllOnFocusBehaviorProperty ) as SelectAllOnFocusBehavior;
            if ( behavior == null )
            {
                behavior = new SelectAllOnFocusBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        #endregion SelectAllOnFocus

        #endregion SelectAllOnFocus

        #region UnselectOnLostFocus

        #region UnselectOnLostFocus

        /// <summary>
        /// Sets the selection length to 0 when the TextBox loses focus, leaving the caret where the
        /// selection started, so no highlighted text is left behind.
        /// </summary>
        public class UnselectOnLostFocusBehavior
        {
            public FrameworkElement Target { get; set; }
            public TextBox Value { get; set; }

            public void Attach()
            {
                Value.LostFocus += OnLostFocus;
            }

            private void OnLostFocus( object sender, RoutedEventArgs e )
            {
                Value.SelectionLength = 0;
            }

            public void Detach()
            {
                Value.LostFocus -= OnLostFocus;
            }
        }

        private static readonly DependencyProperty UnselectOnLostFocusBehaviorProperty =
            DependencyProperty.RegisterAttached( "UnselectOnLostFocusBehavior", typeof( UnselectOnLostFocusBehavior ), typeof( TextBoxBehaviors ) );

        private static readonly DependencyProperty UnselectOnLostFocusProperty =
            DependencyProperty.RegisterAttached( "UnselectOnLostFocus", typeof( TextBox ), typeof( TextBoxBehaviors ), new PropertyMetadata( OnUnselectOnLostFocusChanged ) );

        public static TextBox GetUnselectOnLostFocus( FrameworkElement target )
        {
            return (TextBox) target.GetValue( UnselectOnLostFocusProperty );
        }

        public static void SetUnselectOnLostFocus( FrameworkElement target, TextBox value )
        {
            target.SetValue( UnselectOnLostFocusProperty, value );
        }

        private static void OnUnselectOnLostFocusChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
            var element = o as FrameworkElement;
            var behavior = GetOrCreateUnselectOnLostFocusBehavior( element );

            if ( e.NewValue != null )
            {
                // As in SelectAllOnFocus, Value is assigned before Attach because Attach
                // subscribes to its LostFocus event.
                behavior.Value = (TextBox) e.NewValue;
                behavior.Attach();
                element.SetValue( UnselectOnLostFocusBehaviorProperty, behavior );
            }
            else
            {
                behavior.Detach();
                element.SetValue( UnselectOnLostFocusBehaviorProperty, null );
            }
        }

        private static UnselectOnLostFocusBehavior GetOrCreateUnselectOnLostFocusBehavior( FrameworkElement target )
        {
            var behavior = target.GetValue( UnselectOnLostFocusBehaviorProperty ) as UnselectOnLostFocusBehavior;
            if ( behavior == null )
            {
                behavior = new UnselectOnLostFocusBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        #endregion UnselectOnLostFocus

        #endregion UnselectOnLostFocus
    }
}
