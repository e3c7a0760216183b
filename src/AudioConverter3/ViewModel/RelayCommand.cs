using System;
using System.Windows.Input;

namespace AudioConverter3.ViewModel
{
    /// <summary>
    /// A command that runs an action and can always execute.
    /// </summary>
    class RelayCommand : ICommand
    {
        private Action m_Execute;

        public RelayCommand(Action execute)
        {
            m_Execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Execute();
        }
    }
}
