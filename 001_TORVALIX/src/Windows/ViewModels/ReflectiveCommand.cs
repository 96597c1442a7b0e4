/*
 * Exposes view-model methods, found by reflection, as an ICommand. Execute and CanExecute call the
 * stored methods on the view model given to the constructor. Each call passes the command
 * parameter only when the method declares exactly one parameter. When an event is supplied, its
 * raising on the view model is relayed through CanExecuteChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Windows.Input;

namespace TORVALIX.Windows.ViewModels {
// ReSharper disable InconsistentNaming
    public class ReflectiveCommand : ICommand {
// ReSharper restore InconsistentNaming
        private readonly object _viewModel;
        private readonly MethodInfo _executeMethodInfo;
        private readonly MethodInfo _canExecuteMethodInfo;

        public ReflectiveCommand(object viewModel, MethodInfo executeMethodInfo, MethodInfo canExecuteMethodInfo, EventInfo canExecuteChangedEventInfo) {
            Contract.Requires(canExecuteMethodInfo != null);

            _viewModel = viewModel;
            _executeMethodInfo = executeMethodInfo;
            _canExecuteMethodInfo = canExecuteMethodInfo;

            if (canExecuteChangedEventInfo != null) {
                // Subscribes on the view model, so the command's relay stays attached for as long
                // as that view model keeps the handler.
                canExecuteChangedEventInfo.AddEventHandler(viewModel, new EventHandler(OnCanExecuteChanged));
            }
        }

// ReSharper disable InconsistentNaming
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers", Justification = "Required for ICommand interface.")]
        public event EventHandler CanExecuteChanged = (sender, e) => { };
// ReSharper restore InconsistentNaming

        public bool CanExecute(object parameter) {
            // A null method means the command is always enabled; otherwise the invoked result must
            // be a bool for the cast to succeed.
            return _canExecuteMethodInfo == null || (bool)CallMethod(_canExecuteMethodInfo, parameter);
        }

        public void Execute(object parameter) {
            CallMethod(_executeMethodInfo, parameter);
        }

        private object CallMethod(MethodInfo methodInfo, object parameter) {
            object[] arguments = null;
            // Otherwise arguments stays null, which Invoke treats as calling a parameterless
            // method.
            if (methodInfo.GetParameters().Length == 1) {
                arguments = new[] { parameter };
            }

            return methodInfo.Invoke(_viewModel, arguments);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e) {
            // Forwards the view model's own sender rather than this command.
            CanExecuteChanged(sender, e);
        }
    }
}
