/*
 * Formats text typed into a BorderlessEntry against a mask, where every mask character other than
 * 'X' is a literal that gets inserted automatically. Setting Mask rebuilds an index-to-literal
 * map, attaching subscribes to TextChanged and detaching unsubscribes. On each text change, input
 * longer than the mask is trimmed, then a literal is appended or removed when the text length
 * reaches that literal's index.
 */
using AgeCalculatorPro.CustomRenders;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AgeCalculatorPro.Behaviors
{
    public class MaskedBehavior : Behavior<BorderlessEntry>
    {
        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                // The map is rebuilt on every set, so a new mask applies from the next text
                // change.
                SetPositions();
            }
        }

        private string _mask = "";
        private IDictionary<int, char> _positions;

        protected override void OnAttachedTo(BorderlessEntry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(BorderlessEntry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
            }
            else
            {
                var pos = new Dictionary<int, char>();
                for (int i = 0; i < Mask.Length; i++)
                {
                    var c = Mask[i];
                    // 'X' marks a free slot, so the mask "XX/XX" stores only {2: '/'}.
                    if (c != 'X')
                        pos.Add(i, c);
                }
                _positions = pos;
            }
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as BorderlessEntry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null) return;
            if (text.Length > _mask.Length)
            {
                // Assigning Text raises TextChanged again, which reruns this handler on the
                // shortened text.
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            foreach (var position in _positions)
            {
                if (text.Length == position.Key)
                {
                    // When a deletion leaves the text at a literal's index, one more character
                    // goes; with "XX/XX", deleting from "12/" to "12" yields "1".
                    if (args.NewTextValue.Length < args.OldTextValue.Length)
                    {
                        //backspace
                        text = text.Remove(text.Length - 1);
                    }
                    else
                    {
                        var value = position.Value.ToString();
                        // With "XX/XX", typing "12" becomes "12/".
                        text += value;
                    }
                }
            }

            // Assigning only on a difference re-raises TextChanged once, and that rerun then finds
            // nothing to change.
            if (entry.Text != text) entry.Text = text;
        }
    }
}
