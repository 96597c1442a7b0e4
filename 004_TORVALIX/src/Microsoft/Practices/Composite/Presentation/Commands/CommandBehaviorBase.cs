using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    //
    // Base class that provides command behavior. 
    // Implementors should provide a way to attach the behavior to a supported element
    // (eg an attached property or base class for Silverlight behaviors)
    // as well as an appropriate event handler for the behavior.
    //
    public class CommandBehaviorBase<T> where T : Control
    {
        ICommand command;
        object commandParameter;
        /// <summary>
        /// Weak, so this behavior does not keep the control alive. The command's CanExecuteChanged
        /// subscription still holds this object.
        /// </summary>
        readonly WeakReference targetObject;

        public CommandBehaviorBase(T targetObject)
        {
            this.targetObject = new WeakReference(targetObject);
        }

        //
        // Command to execute when event occurs
        //
        public ICommand Command
        {
            get { return command; }
            set
            {
                // Unsubscribe from the old command first, so one behavior never listens to two
                // commands.
                if (command != null)
                {
                    command.CanExecuteChanged -= CommandCanExecuteChanged;
                }
                command = value;
                if (command != null)
                {
                    command.CanExecuteChanged += CommandCanExecuteChanged;
                    UpdateEnabledState();
                }
            }
        }

        //
        // Parameter to pass to command
        //
        public object CommandParameter
        {
            get { return commandParameter; }
            set
            {
                // This is a reference comparison. Two equal strings held in different instances
                // still count as a change and re-query CanExecute.
                if (commandParameter != value)
                {
                    commandParameter = value;
                    UpdateEnabledState();
                }
            }
        }

        #region "Protected Methods"

        protected T TargetObject
        {
            get { return targetObject.Target as T; }
        }

        /// <summary>
        /// Mirrors CanExecute onto the control's IsEnabled.
        /// </summary>
        protected virtual void UpdateEnabledState()
        {
            // Once the control has been collected, clearing Command drops the CanExecuteChanged
            // subscription. The re-entrant call made by CommandParameter = null finds nothing left
            // to change, so it stops.
            if (TargetObject == null)
            {
                Command = null;
                CommandParameter = null;
            }
            else if (Command != null)
            {
                T c = TargetObject;
                c.IsEnabled = Command.CanExecute(CommandParameter);
            }
        }

        void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateEnabledState();
        }

        protected virtual void ExecuteCommand()
        {
            if (Command != null)
                Command.Execute(CommandParameter);
        }

        #endregion
    }
}
