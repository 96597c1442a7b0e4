using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace TORVALIX.Windows
{
    /// <summary>
    /// Handles the key commands of one view type. Every implementing class is exported to MEF, so
    /// KeyCommandManager's ImportMany finds the handlers.
    /// </summary>
    [InheritedExport(typeof(IKeyCommandHandler))]
    public interface IKeyCommandHandler
    {
        /// <summary>
        /// Type of the view this handler handles keys for.
        /// </summary>
        Type ParentControl { get; }

        /// <summary>
        /// The key combinations this handler has actions for.
        /// </summary>
        List<KeyCombination> KeyCombinations { get; }

        /// <summary>
        /// Runs the action for the KeyCommandEventArgs' key combination.
        /// </summary>
        void CommandRouter(object sender, EventArgs args);

        /// <summary>
        /// Registers the element the actions work on.
        /// </summary>
        void Register(FrameworkElement control);
    }
}
