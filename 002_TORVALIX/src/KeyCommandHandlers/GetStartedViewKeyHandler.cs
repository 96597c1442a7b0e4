/*
 * Binds Tool4 on the get-started view to the command of the registered button, so the key does
 * whatever clicking that button would.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Windows;
using System.Windows.Controls;

namespace TORVALIX.KeyCommandHandlers
{
    class GetStartedViewKeyHandler: KeyCommandHandlerBase
    {
        public GetStartedViewKeyHandler():base()
        {
            Actions = new Dictionary<KeyCombination, Action>() 
            {
                { KeyCombination.Tool4, ()=> 
                    {
                        ((Button)RegisteredElement).Command.Execute(null);
                    }
                }
            };
        }

        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override System.Type ParentControl
        {
            get { return typeof(GetStartedView); }
        }

        /// <summary>
        /// Guards the Button cast in the Tool4 action: CommandRouter calls this before invoking, so
        /// the action runs only for a visible Button.
        /// </summary>
        protected override bool CanExecute(KeyCombination keyCombination)
        {
            return RegisteredElement is Button && RegisteredElement.IsVisible; 
        }

    }
}
