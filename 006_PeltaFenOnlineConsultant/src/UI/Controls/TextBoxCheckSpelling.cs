/*
 * A text box that checks spelling against the given custom dictionaries. Setting the dictionaries
 * turns the check on and loads them; null turns it off and unloads them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
    public class TextBoxCheckSpelling : TextBox
    {
        public static readonly DependencyProperty SpellingDictionariesProperty = DependencyProperty.Register(
            "SpellingDictionaries", typeof(IEnumerable<Uri>), typeof(TextBoxCheckSpelling),
            new PropertyMetadata(null, (d, e) => ((TextBoxCheckSpelling)d).LoadDictionaries((IEnumerable<Uri>)e.NewValue)));

        public IEnumerable<Uri> SpellingDictionaries
        {
            get { return (IEnumerable<Uri>)GetValue(SpellingDictionariesProperty); }
            set { SetValue(SpellingDictionariesProperty, value); }
        }

        void LoadDictionaries(IEnumerable<Uri> dictionaries)
        {
            var custom = SpellCheck.GetCustomDictionaries(this);
            custom.Clear();

            SpellCheck.SetIsEnabled(this, dictionaries != null);
            if (dictionaries == null) return;

            foreach (var uri in dictionaries)
            {
                custom.Add(uri);
            }
        }
    }
}
