/*
 * Captures a text box's text, caret and selection into a plain object and writes them back later,
 * so a message box can be returned to an earlier state. GetFrom takes the snapshot, ApplyTo
 * restores it onto any TextBox, and Clone gives an independent copy that can be kept while the
 * original changes.
 */
using System;
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.Data
{
    /// <summary>
    /// Represents a set of parameters identifies the current state of the TextBox.
    /// Is used for rollbacks in cancel-calls.
    /// Was made instead of clonning the TextBox due to deadlocks while trying to clone it to another thread.
    /// </summary>
    internal class EditorTextParameters : ICloneable
    {
        /// <summary>
        /// Gets the current text of the EditorTextBox.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets the current position of the caret
        /// </summary>
        public int CaretIndex { get; set; }

        /// <summary>
        /// Gets the location, in the EditorTextBox, of the text selection start.
        /// </summary>
        public int SelectionStart { get; set; }

        /// <summary>
        /// Gets the number of characters currently selected in the EditorTextBox.
        /// </summary>
        public int SelectionLength { get; set; }

        /// <summary>
        /// Creates an instance with the specified parameterss
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caret_idx"></param>
        /// <param name="sel_start"></param>
        /// <param name="sel_len"></param>
        public EditorTextParameters(string text, int caret_idx, int sel_start, int sel_len)
        {
            // No range checks happen here; the indices are stored as given and only meet the
            // TextBox's own rules when ApplyTo assigns them.
            Text = text;
            CaretIndex = caret_idx;
            SelectionStart = sel_start;
            SelectionLength = sel_len;
        }

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public EditorTextParameters()
            : this(null, 0, 0, 0)
        {
        }

        /// <summary>
        /// Applies these parameters to the received TextBox.
        /// </summary>
        /// <param name="text_box">TextBox to have parameters applied.</param>
        public bool ApplyTo(TextBox text_box)
        {
            // A null box is reported with false rather than an exception, and true is returned
            // only after all four values have been assigned.
            if (text_box == null)
                return false;

            // BeginChange and EndChange make the four assignments one change block, so TextChanged
            // is raised once at the end instead of once per step; the finally closes the block
            // even if an assignment throws.
            text_box.BeginChange();
            try
            {
                // Text is assigned first because the caret and selection indices refer to
                // positions in the restored text, not the text the box held before.
                text_box.Text = Text;
                text_box.CaretIndex = CaretIndex;
                text_box.SelectionStart = SelectionStart;
                text_box.SelectionLength = SelectionLength;

                return true;
            }
            finally
            {
                text_box.EndChange();
            }
        }

        /// <summary>
        /// Gets the parameters from the received EditorTextBox at the current state.
        /// </summary>
        /// <param name="text_box">EditorTextBox containing interesting parameters.</param>
        /// <returns>An instance of EditorTextParameters that idetifies the current state of the TextBox.</returns>
        public static EditorTextParameters GetFrom(TextBox text_box)
        {
            // A null box gives a null snapshot, which callers must check before calling ApplyTo on
            // the result.
            if (text_box == null)
                return null;

            return new EditorTextParameters(
                    text_box.Text
                ,   text_box.CaretIndex
                ,   text_box.SelectionStart
                ,   text_box.SelectionLength
                )
            ;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the <see cref="PeltaFen.OnlineConsultant.Data.EditorTextParameters"/>.</returns>
        public override string ToString()
        {
            // For text "hi", caret 2, start 0 and length 2 this gives "Text='hi'; CaretIndex=2;
            // SelectionStart=0; SelectionLength=2"; a null Text shows as nothing between the
            // quotes.
            var result = string.Format("Text='{0}'; CaretIndex={1}; SelectionStart={2}; SelectionLength={3}",
                    this.Text
                ,   this.CaretIndex
                ,   this.SelectionStart
                ,   this.SelectionLength
                );
            return result;
        }

        #region ICloneable Members

        /// <summary>
        /// A shallow copy is enough: the other members are ints and Text is an immutable string, so
        /// changing the copy's properties never affects the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
