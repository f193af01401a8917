/*
 * Implements a command that closes the window passed as its parameter and does nothing for any
 * other parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace InstHostWpf.Forms.Styles
{
    /// <summary>
    /// WindowCloseCommand.
    /// Таблица для связывания элементов управления с действиями
    /// закрытия кнопки.
    /// </summary>
    public class WindowCloseCommand : ICommand
    {
        /// <summary>
        /// Конструктор WindowCloseCommand.
        /// </summary>
        public WindowCloseCommand()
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
        /// Закрывает окно.
        /// </summary>
        /// <param name="parameter"> Объект.</param>
        public void Execute(object parameter)
        {
            // A null parameter or one that is not a window is ignored.
            if (parameter is Window window)
            {
                window.Close();
            }
        }
    }
}
