/*
 * Routes WPF keyboard commands to per-view handlers. The constructor fixes a table that maps each
 * key combination to a routed command, a description and scopes, choosing one of two tables by
 * platform name. MEF fills Handlers and then sets MainMirevexWindow, whose setter binds every
 * table command on the main window, builds a per-type delegate cache from the handlers, and hooks
 * focus loss so owned windows get the same bindings. When a bound command fires,
 * RouteCommandToExecute maps it back to its key combination and tries the current navigation view,
 * then the current dialog view, then the main window's own type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Configuration;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Windows
{
    /// <summary>
    /// Payload handed to a cached view delegate: the key combination that fired plus the original
    /// routed-command arguments, so the handler can still inspect the WPF event.
    /// </summary>
    public class KeyCommandEventArgs : EventArgs
    {
        public KeyCombination KeyCombination { get; set; }
        public ExecutedRoutedEventArgs RoutedEventArgs { get; set; }
    }

    /// <summary>
    /// MEF creates the instance through the private constructor before any property import is
    /// assigned, so the command table exists before either import setter runs.
    /// </summary>
    [Export]
    public class KeyCommandManager
    {

        /// <summary>
        /// Stays null until MEF assigns Handlers; the cache builder and CheckKeyCombinations both
        /// enumerate it.
        /// </summary>
        private List<IKeyCommandHandler> _handlerList;
        /// <summary>
        /// Filled by MEF with every exported handler; this must be set before MainMirevexWindow, since
        /// that setter builds the cache from it.
        /// </summary>
        [ImportMany(typeof(IKeyCommandHandler))]
        public List<IKeyCommandHandler> Handlers
        {
            get { return _handlerList; }
            set { _handlerList = value; }
        }

        /// <summary>
        /// User friendly string representations of key command scopes
        /// </summary>
        private Dictionary<KeyCommandScopes, string> _keyCommandScopeToString;
        /// <summary>
        /// Built lazily on first read and returned unchanged afterwards, so each label is looked up
        /// through LocalStringExtension only once. Six scopes get an entry.
        /// </summary>
        public Dictionary<KeyCommandScopes, string> KeyCommandScopeToString
        {
            get
            {
                if (_keyCommandScopeToString == null)
                    _keyCommandScopeToString = new Dictionary<KeyCommandScopes, string>
                        {
                            {KeyCommandScopes.Book_Detail_Page, LocalStringExtension.Lookup("key_command_book_detail_page")},
                            {KeyCommandScopes.Book_Reading_View, LocalStringExtension.Lookup("key_command_book_reading_view")},
                            {KeyCommandScopes.Global, LocalStringExtension.Lookup("key_command_global")},
                            {KeyCommandScopes.Library, LocalStringExtension.Lookup("key_command_library")},
                            {KeyCommandScopes.Settings_Page, LocalStringExtension.Lookup("key_command_settings_page")},
                            {KeyCommandScopes.Store, LocalStringExtension.Lookup("key_command_store")},
                        };

                return _keyCommandScopeToString;
            }
        }

        /// <summary>
        /// Key command data structure
        /// </summary>
        public class KeyCommandDetails
        {
            public KeyCombination Combination { get; set; }
            public RoutedCommand Command { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// A command can belong to several scopes; in the non-MBM table Ctrl_E lists both
            /// Library and Store. Routing in this class never reads this list, so it serves as
            /// descriptive data.
            /// </summary>
            public List<KeyCommandScopes> CommandScope { get; set; }
        }

        /// <summary>
        /// Type that defines view and corresponding control that is capable of handling keys based on a view
        /// </summary>
        public Dictionary<Type, Type> AvailableKeyHandlers { get; private set; }

        /// <summary>
        /// Used to cache key handles for current view
        /// </summary>
        public Dictionary<Type, EventHandler> CommandHandlerCache { get; private set; }

        /// <summary>
        /// Records registered key commands for screen readers that care about such things
        /// </summary>
        private readonly Dictionary<KeyCombination, KeyCommandDetails> _keyCommands;
        /// <summary>
        /// Returns the live table, not a copy, so a caller that edits it changes what
        /// RouteCommandToExecute searches, while bindings already added to windows stay as they
        /// were.
        /// </summary>
        public Dictionary<KeyCombination, KeyCommandDetails> KeyDescriptions {
            get{ return _keyCommands; }
        }
     
        /// <summary>
        /// Local global command handling only works with the main window, but we need to be able
        /// to easily deal with up and downstream window hierarchies and subsequent routing, such as
        /// Store->User Info Dialog and Title Detail Scan->File dialog
        /// </summary>
        private System.Windows.Window _mainMirevexWindow;

        /// <summary>
        /// Configure key commnds for the application
        /// </summary>
        private KeyCommandManager()
        {
            // The two tables share most entries; the non-MBM branch adds Ctrl_B for buying on the
            // detail page and Alt_2 for the store view, and also gives Ctrl_E the Store scope.
            // Each command appears only once per table, which lets RouteCommandToExecute map a
            // command back to a single key.
            if (TORVALIX.Configuration.Platform.Instance.Name == "MBM")
            {
                this._keyCommands = new Dictionary<KeyCombination, KeyCommandDetails>
                {
                { KeyCombination.Alt_Left, new KeyCommandDetails(){ Combination = KeyCombination.Alt_Left, Command = Commands.NavigateBack, Description = LocalStringExtension.Lookup("key_command_navigate_back"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Alt_Right, new KeyCommandDetails(){ Combination = KeyCombination.Alt_Right, Command = Commands.NavigateForward, Description = LocalStringExtension.Lookup("key_command_navigate_forward"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Ctrl_E, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_E, Command = Commands.Search, Description = LocalStringExtension.Lookup("key_command_focus_search"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Library}} },                
                { KeyCombination.Ctrl_F, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_F, Command = Commands.Find, Description = LocalStringExtension.Lookup("key_command_focus_find"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_I, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_I, Command = Commands.Info, Description = LocalStringExtension.Lookup("key_command_book_info"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Library}} },
                { KeyCombination.Ctrl_L, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_L, Command = Commands.SignInOut, Description = LocalStringExtension.Lookup("key_command_log_in_out"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Ctrl_P, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_P, Command = Commands.TogglePlayPause, Description = LocalStringExtension.Lookup("key_command_toggle_play_pause"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_T, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_T, Command = Commands.ShowTableOfContents, Description = LocalStringExtension.Lookup("key_command_show_table_of_contents"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_C, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_C, Command = Commands.CopySelectedText, Description = LocalStringExtension.Lookup("key_command_copy_selected_text"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },

                { KeyCombination.Alt_0, new KeyCommandDetails(){ Combination = KeyCombination.Alt_0, Command = Commands.GoToSettingsView, Description = LocalStringExtension.Lookup("key_command_settings_page"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Alt_1, new KeyCommandDetails(){ Combination = KeyCombination.Alt_1, Command = Commands.GoToLibraryView, Description = LocalStringExtension.Lookup("key_command_library"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} }
                };
            }
            else
            {
                this._keyCommands = new Dictionary<KeyCombination, KeyCommandDetails>
                {
                { KeyCombination.Alt_Left, new KeyCommandDetails(){ Combination = KeyCombination.Alt_Left, Command = Commands.NavigateBack, Description = LocalStringExtension.Lookup("key_command_navigate_back"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Alt_Right, new KeyCommandDetails(){ Combination = KeyCombination.Alt_Right, Command = Commands.NavigateForward, Description = LocalStringExtension.Lookup("key_command_navigate_forward"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Ctrl_B, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_B, Command = Commands.BuyBook, Description = LocalStringExtension.Lookup("key_command_buy_book"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Detail_Page}} },                
                { KeyCombination.Ctrl_E, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_E, Command = Commands.Search, Description = LocalStringExtension.Lookup("key_command_focus_search"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Library, KeyCommandScopes.Store}} },                
                { KeyCombination.Ctrl_F, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_F, Command = Commands.Find, Description = LocalStringExtension.Lookup("key_command_focus_find"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_I, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_I, Command = Commands.Info, Description = LocalStringExtension.Lookup("key_command_book_info"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Library}} },
                { KeyCombination.Ctrl_L, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_L, Command = Commands.SignInOut, Description = LocalStringExtension.Lookup("key_command_log_in_out"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Ctrl_P, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_P, Command = Commands.TogglePlayPause, Description = LocalStringExtension.Lookup("key_command_toggle_play_pause"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_T, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_T, Command = Commands.ShowTableOfContents, Description = LocalStringExtension.Lookup("key_command_show_table_of_contents"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },
                { KeyCombination.Ctrl_C, new KeyCommandDetails(){ Combination = KeyCombination.Ctrl_C, Command = Commands.CopySelectedText, Description = LocalStringExtension.Lookup("key_command_copy_selected_text"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Book_Reading_View}} },

                { KeyCombination.Alt_0, new KeyCommandDetails(){ Combination = KeyCombination.Alt_0, Command = Commands.GoToSettingsView, Description = LocalStringExtension.Lookup("key_command_settings_page"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Alt_1, new KeyCommandDetails(){ Combination = KeyCombination.Alt_1, Command = Commands.GoToLibraryView, Description = LocalStringExtension.Lookup("key_command_library"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} },
                { KeyCombination.Alt_2, new KeyCommandDetails(){ Combination = KeyCombination.Alt_2, Command = Commands.GoToStoreView, Description = LocalStringExtension.Lookup("key_command_store"), CommandScope = new List<KeyCommandScopes>(){KeyCommandScopes.Global}} }
                };
            }
        }

        /// <summary>
        /// Property that is passed in from main application view containing key handling in ExportProvider
        /// </summary>
        [Import]
        public System.Windows.Window MainMirevexWindow
        {
            get { return _mainMirevexWindow; }
            set  {
                _mainMirevexWindow = value;
                RegisterCommands(_mainMirevexWindow);  
                // Both type maps are rebuilt from scratch each time a window is assigned, and the
                // builder reads the new window's type to decide which handlers get a live router.
                ConstuctKeyHandlerCache();
                //attempt to keyboard commands from sub windows
                _mainMirevexWindow.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(_mainMirevexWindow_LostKeyboardFocus);
            }
        }

        /// <summary>
        /// Runs on every focus loss from the main window and binds all table commands on each
        /// window it currently owns, so commands raised inside those windows also reach
        /// RouteCommandToExecute.
        /// </summary>
        void _mainMirevexWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            foreach (var ownedWindow in _mainMirevexWindow.OwnedWindows)
            {
                // OwnedWindows enumerates plain objects, hence the cast; its members are Window
                // instances.
                RegisterCommands((Window)ownedWindow);
            }
        }

        /// <summary>
        /// Register commands that we are listening for
        /// 
        ///  Easily extensible and single point of configuration
        /// </summary>
        /// <param name="window">Window that to register the command against</param> 
        private void RegisterCommands(System.Windows.Window window)
        {
            // Every binding sends Executed to the same router whichever command fired; the router
            // works out the key combination afterwards.
            foreach(var keyValuePair in _keyCommands)
            {
                window.CommandBindings.Add(new CommandBinding(
                    keyValuePair.Value.Command,
                    new ExecutedRoutedEventHandler(this.RouteCommandToExecute)));
            }
        }

        /// <summary>
        /// Check if the view type and key combination are associated with a handler
        /// </summary>
        /// <param name="viewType">Control type currently in view</param>
        /// <param name="keyCombination">Keys pressed</param>
        private bool CheckKeyCombinations(Type viewType, KeyCombination keyCombination)
        {
            // All three must hold: a non-null type, a cache entry for that type, and at least one
            // handler whose ParentControl is exactly that type (no base-type match) and whose
            // KeyCombinations contains the key. Any handler for the type can supply the match, not
            // only the first one the cache builder recorded.
            return 
                viewType != null 
                && CommandHandlerCache.ContainsKey(viewType)
                && _handlerList.Any(keyCommandHandler => keyCommandHandler.ParentControl == viewType && keyCommandHandler.KeyCombinations.Contains(keyCombination));
        }

        /// <summary>
        /// Last resort when neither the navigation view nor the dialog view claims the key: the
        /// main window's own type is checked the same way and, on a match, its cached delegate
        /// runs; otherwise the command is dropped.
        /// </summary>
        private void ExecuteGlobalCommand(KeyCombination keyCombination, ExecutedRoutedEventArgs e)
        {
            if (CheckKeyCombinations(_mainMirevexWindow.GetType(), keyCombination))
            {
                CommandHandlerCache[_mainMirevexWindow.GetType()](this,
                        new KeyCommandEventArgs { KeyCombination = keyCombination, RoutedEventArgs = e });
            }
        }

        /// <summary>
        /// Captures all keyboard shortcuts and routes to deligate. Supports the idea
        /// that the control that currently has mouse focus, spefically in Mirevex, mop menu
        /// 
        /// Also executes global commands defined at the main window level.
        /// </summary>
        private void RouteCommandToExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Reverse lookup from routed command to key combination. If no entry matches,
            // FirstOrDefault yields a default pair and its default Key is passed on to the checks.
            var keyCombination = _keyCommands.FirstOrDefault(routedCommand => e.Command == routedCommand.Value.Command).Key;
            // The navigation's current item supplies the first candidate type; with no current
            // item viewType is null, which CheckKeyCombinations rejects.
            var viewType = ApplicationModel.Current.Navigation.CurrentItem != null ? ApplicationModel.Current.Navigation.CurrentItem.Type : null;
            
            if (!CheckKeyCombinations(viewType, keyCombination))
            {
                // The second candidate is the type of the dialog's current view. For example,
                // Ctrl_T in a reading view first tries the reading view's type, then the dialog
                // view's type, then the main window's type.
                viewType = DialogViewModel.Instance.CurrentView != null ? DialogViewModel.Instance.CurrentView.GetType() : null;
                if (!CheckKeyCombinations(viewType, keyCombination))
                {
                    ExecuteGlobalCommand(keyCombination, e);
                    return;
                }
            }
            
            // Reached only after one of the two checks passed, with viewType holding the type that
            // passed.
            if (viewType != null)
            {
                // Invokes whatever delegate chain the cache holds for the type; the builder gives
                // types other than the main window's only EmptyHandler, so the call has no effect
                // unless other code has added to the public cache.
                CommandHandlerCache[viewType](this,
                    new KeyCommandEventArgs { KeyCombination = keyCombination, RoutedEventArgs = e });
            }
        }

        /// <summary>
        /// Used in the CommandHandlerCache to initialize key to empty event
        /// </summary>
        private static void EmptyHandler(object sender, EventArgs args) { }

        /// <summary>
        /// Used to dynamically create a controller that can respond to key commands. This allows for
        /// dynamic behavior depending on the control, vs. a controller with many if then possibilities.
        /// 
        /// Hooks up controles to the key commands they are capable of handling.
        /// </summary>
        private void ConstuctKeyHandlerCache()
        {
            // Both maps are replaced rather than cleared, so references to the old dictionaries
            // keep the old contents.
            CommandHandlerCache = new Dictionary<Type, EventHandler>();
            AvailableKeyHandlers = new Dictionary<Type, Type>();

            foreach (var controller in _handlerList)
            {
                // Only the first handler seen for a ParentControl type is recorded; later handlers
                // for that type are skipped here, though CheckKeyCombinations still reads their
                // key lists.
                if(!CommandHandlerCache.ContainsKey(controller.ParentControl))
                {
                    AvailableKeyHandlers.Add(controller.ParentControl, controller.GetType());
                    // EmptyHandler seeds every entry, so invoking any cached entry never
                    // dereferences null.
                    CommandHandlerCache.Add( controller.ParentControl, EmptyHandler);
                    // Only handlers bound to the main window's own type get their CommandRouter
                    // attached.
                    if (_mainMirevexWindow.GetType() == controller.ParentControl)
                    {
                        CommandHandlerCache[controller.ParentControl] += new EventHandler(controller.CommandRouter);
                    }
                }
            }
        }
    }
}
