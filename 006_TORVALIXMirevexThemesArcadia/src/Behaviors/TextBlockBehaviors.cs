/*
 * Adds an attached "AreSuperscriptsAdjusted" flag for a TextBlock. When it is true, the
 * TextBlock's inlines are rebuilt so each ® sign in the first Run becomes a small superscript Run.
 * The change callback reuses or creates an AreSuperscriptsAdjustedBehavior stored in a private
 * attached property. It detaches the behavior, updates Value, stores it and attaches it again.
 * Attach rewrites the inlines at once and again each time the TextBlock raises Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public class TextBlockBehaviors
    {
        private static readonly DependencyProperty AreSuperscriptsAdjustedBehaviorProperty =
            DependencyProperty.RegisterAttached("AreSuperscriptsAdjustedBehavior", typeof(AreSuperscriptsAdjustedBehavior), typeof(TextBlockBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty AreSuperscriptsAdjustedProperty =
            DependencyProperty.RegisterAttached("AreSuperscriptsAdjusted", typeof(bool), typeof(TextBlockBehaviors), new PropertyMetadata(OnAreSuperscriptsAdjustedChanged));

        public static bool GetAreSuperscriptsAdjusted(TextBlock target)
        {
            return (bool)target.GetValue(AreSuperscriptsAdjustedProperty);
        }

        public static void SetAreSuperscriptsAdjusted(TextBlock target, bool value)
        {
            target.SetValue(AreSuperscriptsAdjustedProperty, value);
        }

        private static void OnAreSuperscriptsAdjustedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var textblock = o as TextBlock;

            var behavior = GetOrCreateAreSuperscriptsAdjustedBehavior(textblock);

            if (e.NewValue != null)
            {
                // Detach runs before Value changes because it only unhooks Loaded when Value is
                // true. With the old Value still in place, a handler added earlier is removed
                // before Attach may add it again.
                behavior.Detach();
                behavior.Value = (bool)e.NewValue;
                textblock.SetValue(AreSuperscriptsAdjustedBehaviorProperty, behavior);
                behavior.Attach();
            }
            else
            {
                textblock.SetValue(AreSuperscriptsAdjustedBehaviorProperty, null);
                behavior.Detach();
            }
        }

        private static AreSuperscriptsAdjustedBehavior GetOrCreateAreSuperscriptsAdjustedBehavior(TextBlock target)
        {
            var behavior = target.GetValue(AreSuperscriptsAdjustedBehaviorProperty) as AreSuperscriptsAdjustedBehavior;

            if (behavior == null)
            {
                behavior = new AreSuperscriptsAdjustedBehavior
                {
                    Target = target
                };
            }

            return behavior;
        }

        public class AreSuperscriptsAdjustedBehavior
        {
            public TextBlock Target { get; set; }
            public bool Value { get; set; }

            /// <summary>
            /// With Value false nothing changes. The inlines are copied to a list before Clear,
            /// because Clear empties the collection being read.
            /// </summary>
            public void Attach()
            {
                if (Value)
                {
                    var inlines = ConstructInlines(Target.Inlines.ToList());

                    Target.Inlines.Clear();
                    inlines.ForEach(inline => Target.Inlines.Add(inline));

                    // Running the rewrite again on already rewritten inlines leaves them
                    // unchanged: the first Run is then the prefix, which holds no ®.
                    Target.Loaded += OnTargetUpdated;
                }
            }

            public void Detach()
            {
                if (Value)
                {
                    Target.Loaded -= OnTargetUpdated;
                }
            }

            private void OnTargetUpdated(object sender, System.Windows.RoutedEventArgs e)
            {
                var inlines = ConstructInlines(Target.Inlines.ToList());

                Target.Inlines.Clear();
                inlines.ForEach(inline => Target.Inlines.Add(inline));
            }

            /// <summary>
            /// Null or empty lists come back as they are, and a first inline that is not a Run
            /// throws. Otherwise the first Run is split at its first ® into prefix, symbol and
            /// suffix. The suffix is put back at the front and the method recurses, so every ® in
            /// that Run is split; inlines after it are never searched. Example: "A®B®" becomes Runs
            /// "A", "®", "B", "®", "".
            /// </summary>
            private List<Inline> ConstructInlines(List<Inline> inlines)
            {
                if (inlines == null || inlines.Count == 0) return inlines;

                Run firstInline = inlines.First() as Run;

                if (firstInline == null) throw new Exception("The superscript behavior currently only supports inlines of type Run");

                inlines.Remove(firstInline);

                var index = firstInline.Text.IndexOf('®');
                if (index == -1) return new List<Inline> { firstInline }.Concat(inlines).ToList();

                // The new Runs are built from text only, so formatting set on the original Run
                // itself is not carried over.
                var prefix = new Run(firstInline.Text.Substring(0, index));
                var symbol = new Run(firstInline.Text.Substring(index, 1));
                var suffix = new Run(firstInline.Text.Substring(index + 1));
                inlines.Insert(0, suffix);

                symbol.BaselineAlignment = BaselineAlignment.Superscript;
                // The symbol is drawn at 30% of the TextBlock's font size, for example 4.8 when
                // FontSize is 16.
                symbol.FontSize = Target.FontSize * 0.3;
                var newInlines = new List<Inline> { prefix, symbol };
                newInlines.AddRange(ConstructInlines(inlines.ToList()));

                return newInlines;
            }
        }
    }
}
