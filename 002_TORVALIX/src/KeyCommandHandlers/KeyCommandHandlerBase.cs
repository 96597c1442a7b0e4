using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Windows;
using System.Windows;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// UI elements on each page handle keyboard commands specific to their view
    /// </summary>
    public abstract class KeyCommandHandlerBase : IKeyCommandHandler
    {
        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        abstract public Type ParentControl { get; }
        
        /// <summary>
        /// The UI control the KeyCommandHandler is registered on
        /// </summary>
        protected FrameworkElement RegisteredElement;

        /// <summary>
        /// Dictionary between the key combination and the function it should execute
        /// </summary>
        protected Dictionary<KeyCombination, System.Action> Actions;

        /// <summary>
        /// Allow inherited types to implement custom checks to
        /// verify whether the CommandRouter should run the method
        /// associated with the key combination
        /// </summary>
        /// <param name="keyCombination">The keys pressed by user</param>
        /// <returns>Specifies whether the associated command can be executed.</returns>
        abstract protected bool CanExecute(KeyCombination keyCombination);


        /// <summary>
        /// A list of supported key combinations
        /// </summary>
        public List<KeyCombination> KeyCombinations { get { return Actions.Keys.ToList(); } }

        /// <summary>
        /// Find the method associated with a KeyCombination and execute it
        /// </summary>
        public void CommandRouter(object sender, EventArgs args)
        {
            // Events of other argument types, unmapped keys and keys refused by CanExecute are
            // ignored and left unhandled.
            KeyCommandEventArgs eventArgs = args as KeyCommandEventArgs;
            if (eventArgs == null ||
                !Actions.ContainsKey(eventArgs.KeyCombination) ||
                !CanExecute(eventArgs.KeyCombination))
            {
                return;
            }


            //Invoke the method and indicate the event was handled
            Actions[eventArgs.KeyCombination].Invoke();
            // Marking the routed event handled stops other handlers from acting on the same key
            // press.
            eventArgs.RoutedEventArgs.Handled = true;
        }

        /// <summary>
        /// Register a page or control to respond to keyboard commands.
        /// </summary>
        /// <param name="control">The control that is registering.</param>
        public void Register(FrameworkElement control)
        {
            // A null control is ignored, so an element registered earlier stays registered.
            if (null == control)
            {
                return;
            }

            // Only the last registered element is kept; actions and CanExecute checks run against
            // it.
            RegisteredElement = control;
        }
    }
}
