/*
 * Implements a command that minimises the window passed as its parameter and does nothing for any
 * other parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace InstHostWpf.Forms.Styles
{
    /// <summary>
    /// WindowMinimizeCommand.
    /// Таблица для связывания элементов управления с действиями
    /// минимизации.
    /// </summary>
    public class WindowMinimizeCommand : ICommand
    {
        /// <summary>
        /// Конструктор WindowMinimizeCommand.
        /// </summary>
        public WindowMinimizeCommand()
        {
        }

        /// <summary>
        /// Возвращает значение Boolean.
        /// </summary>
        /// <param name="parameter"> Объект.</param>
        /// <returns> Истина.</returns>
        public bool CanExecute(object parameter)
        {
            // Always enabled; CanExecuteChanged is never raised here, so bound controls are not
            // asked to re-check.
            return true;
        }

        /// <summary>
        /// Событие: CanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Сворачивает окно.
        /// </summary>
        /// <param name="parameter"> Объект.</param>
        public void Execute(object parameter)
        {
            if (parameter is Window window)
            {
                // Only the window state changes; the window stays open and can be restored from
                // the taskbar.
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
