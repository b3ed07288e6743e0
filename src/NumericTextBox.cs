using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Photooptimizer
{
    public class NumericTextBox : TextBox
    {
        /// <summary>The modes that can be set on the TextBox.</summary>
        public enum Modes 
        { 
            /// <summary>The default value, can only take integers as input.</summary>
            Integer, 
            /// <summary>Can take floats as input, with '.' as the decimal point char.</summary>
            Float 
        }

        /// <summary>Gets or sets the mode enum of the TextBox.</summary>
        [Description("Gets or sets the mode enum of the TextBox.")]
        [Category("Layout")]
        public Modes Mode { get; set; }

        public NumericTextBox()
        {
            Mode = Modes.Integer;
        }

        /// <summary>
        /// Space arrives as a key, not as text input, so it has to be blocked here.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only signs and digits (and '.' in Float mode) pass; a sign or point is accepted in
            // any position, so text such as "1-+2" or "1.2.3" can still be entered.
            String regex = "[^\\+\\-0-9]+";
            if (Mode == Modes.Float)
                regex = "[^\\+\\-0-9\\.]+";
            e.Handled = new Regex(regex).IsMatch(e.Text);
            if (!e.Handled)
            {
                base.OnPreviewTextInput(e);
            }
        }
    }
}
