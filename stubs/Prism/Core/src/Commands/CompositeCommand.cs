// Stand-in for Prism Microsoft.Practices.Prism.Commands.CompositeCommand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// Runs every registered command. When monitoring activity, only registered commands that are
    /// IActiveAware and active (or not IActiveAware) take part.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> registeredCommands = new List<ICommand>();
        private readonly bool monitorCommandActivity;

        public CompositeCommand()
            : this(false)
        {
        }

        public CompositeCommand(bool monitorCommandActivity)
        {
            this.monitorCommandActivity = monitorCommandActivity;
        }

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get { lock (registeredCommands) return registeredCommands.ToList(); }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            if (command == this) throw new ArgumentException("Cannot register a CompositeCommand in itself.");
            lock (registeredCommands)
            {
                if (registeredCommands.Contains(command)) throw new InvalidOperationException("Cannot register the same command twice in the same CompositeCommand.");
                registeredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            var aware = command as IActiveAware;
            if (monitorCommandActivity && aware != null) aware.IsActiveChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (registeredCommands) removed = registeredCommands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            var aware = command as IActiveAware;
            if (monitorCommandActivity && aware != null) aware.IsActiveChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        /// <summary>True when at least one command takes part and all that take part can execute.</summary>
        public virtual bool CanExecute(object parameter)
        {
            bool any = false;
            foreach (ICommand command in RegisteredCommands)
            {
                if (!ShouldExecute(command)) continue;
                if (!command.CanExecute(parameter)) return false;
                any = true;
            }
            return any;
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
            {
                if (ShouldExecute(command)) command.Execute(parameter);
            }
        }

        protected virtual bool ShouldExecute(ICommand command)
        {
            var aware = command as IActiveAware;
            return !monitorCommandActivity || aware == null || aware.IsActive;
        }

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }
    }
}
