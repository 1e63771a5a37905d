/*
 * Holds one application-wide observable list of message texts, which other code reads by position.
 * InitializeMessages replaces the contents only when the new sequence differs, so reloading
 * identical messages raises no collection events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Instalator.Commons
{
    internal class GlobalMessages
    {
        public static ObservableCollection<string> Messages { get; private set; } = new ObservableCollection<string>();

        public static void InitializeMessages(IEnumerable<string> messages)
        {
            var messagesList = messages.ToList();
            if (!messagesList.SequenceEqual(Messages))
            {
                // A replacement raises one reset and then one add per message, so bound views
                // redraw the whole list.
                Messages.Clear();
                foreach (var message in messagesList)
                {
                    Messages.Add(message);
                }
            }
        }
    }
}
