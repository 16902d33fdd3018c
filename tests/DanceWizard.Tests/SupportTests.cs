/*
 * Checks that RtfUtility.EncodeText escapes RTF special characters. It also checks that
 * ObservableCollectionWithItemNotify subscribes to each item's PropertyChanged when built and
 * unsubscribes on Clear, counting subscriptions with a stub item.
 */
using System.ComponentModel;
using DanceWizard;
using DanceWizard.Support;
using Xunit;

namespace DanceWizard.Tests
{
    // The RTF text that PrintPlaylistWindow exports, and the collection that passes its items' changes on
    public class SupportTests
    {
        [Fact]
        public void EncodeText_EscapesBackslashesAndBraces()
        {
            // Verbatim strings: each backslash and brace gets a leading backslash.
            Assert.Equal(@"Two \{Step\} \\ Waltz", RtfUtility.EncodeText(@"Two {Step} \ Waltz"));
        }

        private class Item : INotifyPropertyChanged
        {
            public int Listeners;
            public event PropertyChangedEventHandler PropertyChanged
            {
                // Custom add and remove only count subscriptions; no handler is stored or raised.
                add { Listeners++; }
                remove { Listeners--; }
            }
        }

        [Fact]
        public void Clear_ReleasesTheItems()
        {
            Item item = new Item();
            ObservableCollectionWithItemNotify<Item> items = new ObservableCollectionWithItemNotify<Item>(new[] { item });
            Assert.Equal(1, item.Listeners);

            items.Clear();
            // Back to zero only if Clear detaches the handler it attached at construction.
            Assert.Equal(0, item.Listeners);
        }
    }
}
