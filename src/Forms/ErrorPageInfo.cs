using System.Collections.Generic;
using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// What the error page shows and which buttons it offers.
    /// </summary>
    public class ErrorPageInfo
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Offers a button that goes back to the page that reported the error.
        /// </summary>
        public bool IsRepeatable { get; set; }

        /// <summary>
        /// Shows Messages instead of Message.
        /// </summary>
        public bool IsManyMessages { get; set; }

        public List<MessageStruct> Messages { get; set; }

        /// <summary>
        /// Caption of one more button, which runs AdditionalButtonAction; none when empty.
        /// </summary>
        public string AdditionalButtonName { get; set; }

        public RoutedEventHandler AdditionalButtonAction { get; set; }
    }
}
