/*
 * Carries one BookActions value, chosen at construction and read-only afterwards.
 */
using System;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class BookActionMessage
    {
        public BookActions Action { get; private set; }

        public BookActionMessage(BookActions action)
        {
            Action = action;
        }
    }
}
