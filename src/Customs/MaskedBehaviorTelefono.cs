/*
 * An Entry behavior that inserts fixed mask characters into the text as the user types and trims
 * anything longer than the mask. Setting Mask rebuilds a cache of literal positions. Attaching
 * subscribes the handler to TextChanged, and detaching removes it. On each change the handler
 * reads that cache.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Applicacion.Customs
{
    public class MaskedBehaviorTelefono : Behavior<Entry>
    {
        private string _mask = "";
        /// <summary>
        /// Setting the mask rebuilds the position cache straight away, so the handler sees the new
        /// mask on the next keystroke.
        /// </summary>
        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        /// <summary>
        /// Maps each index of the mask to its literal character; null means no masking.
        /// </summary>
        private IDictionary<int, char> _positions;
        
        /// <summary>
        /// Caches mask positions in dictionary to leave regex check out of OnEntryTextChanged method
        /// </summary>
        private void SetPositions()
        {
            // With an empty mask the cache becomes null, and the handler then returns without
            // changing the text.
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                // 'X' marks a slot for user input; every other character is kept as a literal. For
                // "(XXX) XXX-XXXX" the cache is {0:'(', 4:')', 5:' ', 9:'-'}.
                if (Mask[i] != 'X')
                    positions.Add(i, Mask[i]);
            }

            _positions = positions;
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // Drops one trailing character per pass. Assigning Text raises TextChanged again, so
            // the handler runs again on the shorter text.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }
            foreach (var position in _positions)
            {
                // A literal is checked only once the text reaches its index. Typing "5" under the
                // mask above gives length 1, and index 0 holds "5", not "(", so the text becomes
                // "(5".
                if (text.Length >= (position.Key + 1))
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                        text = text.Insert(position.Key, value);
                }
            }

            // Assigns only when something changed, which avoids raising TextChanged with an
            // identical value.
            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
