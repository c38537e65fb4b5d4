/*
 * A text box that checks spelling against the given custom dictionaries. Setting the dictionaries
 * turns the check on and loads them; null turns it off and unloads them. The property works so on
 * any text box (the editable part of the main window's reply box).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
    public class TextBoxCheckSpelling : TextBox
    {
        public static readonly DependencyProperty SpellingDictionariesProperty = DependencyProperty.Register(
            "SpellingDictionaries", typeof(IEnumerable<Uri>), typeof(TextBoxCheckSpelling),
            new PropertyMetadata(null, (d, e) => LoadDictionaries((TextBoxBase)d, (IEnumerable<Uri>)e.NewValue)));

        public IEnumerable<Uri> SpellingDictionaries
        {
            get { return (IEnumerable<Uri>)GetValue(SpellingDictionariesProperty); }
            set { SetValue(SpellingDictionariesProperty, value); }
        }

        static void LoadDictionaries(TextBoxBase textBox, IEnumerable<Uri> dictionaries)
        {
            var custom = SpellCheck.GetCustomDictionaries(textBox);
            custom.Clear();

            SpellCheck.SetIsEnabled(textBox, dictionaries != null);
            if (dictionaries == null) return;

            foreach (var uri in dictionaries)
            {
                custom.Add(uri);
            }
        }
    }
}
