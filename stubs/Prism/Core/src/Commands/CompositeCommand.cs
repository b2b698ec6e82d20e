// Stand-in for Prism Microsoft.Practices.Prism.Commands.CompositeCommand.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// Runs every registered command. The project registers none (this stand-in has no
    /// RegisterCommand), so the command cannot execute and does nothing.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        /// <summary>The flag is accepted as in Prism; with no registered commands it has no effect.</summary>
        public CompositeCommand(bool monitorCommandActivity)
        {
        }

        /// <summary>Never raised: the set of registered commands (none) never changes.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>True when at least one registered command takes part and all that take part can execute: never here.</summary>
        public virtual bool CanExecute(object parameter)
        {
            return false;
        }

        public virtual void Execute(object parameter)
        {
        }
    }
}
