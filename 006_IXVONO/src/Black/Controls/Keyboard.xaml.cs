/*
 * An on-screen keyboard control that types into a target set by the host: the TextBox txt if it is
 * set, otherwise the PasswordBox pass. All 45 character buttons share one click handler, which
 * reads the glyph currently shown on the pressed button. Shift and Caps Lock change case only by
 * rewriting the button labels from the two parallel arrays. Shift lasts for one character press
 * and Caps Lock lasts until it is pressed again; turning either on clears the other. Backspace and
 * space have their own handlers and choose the target in the same order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;



namespace  IXVONO.Black.Controls
{
    public partial class Keyboard : UserControl
    {
        /// <summary>
        /// capsOn and shift are never both true, because each on-switch clears the other flag.
        /// </summary>
        bool capsOn = false;
        bool shift = false;

        /// <summary>
        /// When txt is non-null it takes priority, and pass receives no input.
        /// </summary>
        public TextBox txt;
        public PasswordBox pass;

        /// <summary>
        /// Labels for the character buttons in layout order, matched to alphaKeys by index. This
        /// array has 45 entries at the same positions as keys_upper, so index i gives the shifted
        /// form of the same key (index 0 is '1' and '!').
        /// </summary>
        char[] keys_lower = { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', '-', '='
                         , 'q', 'w', 'e', 'r', 't', 'y', 'u', 'i', 'o', 'p', '[', ']'
                         , 'a', 's', 'd', 'f', 'g', 'h', 'j', 'k', 'l', ';', '\''
                         , 'z', 'x', 'c', 'v', 'b', 'n', 'm', ',', '.', '/'};

        char[] keys_upper = { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+'
                         , 'Q', 'W', 'E', 'R', 'T', 'Y', 'U', 'I', 'O', 'P', '{', '}'
                         , 'A', 'S', 'D', 'F', 'G', 'H', 'J', 'K', 'L', ':', '"'
                         , 'Z', 'X', 'C', 'V', 'B', 'N', 'M', '<', '>', '?' };


        /// <summary>
        /// b1 gets index 0 and b45 gets index 44. SetToLower and SetToUpper index this list by the
        /// array length, so fewer than 45 buttons would make them throw.
        /// </summary>
        List<Button> alphaKeys = new List<Button>();

        public Keyboard()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Keyboard_Loaded);

            alphaKeys.Add(b1);
            alphaKeys.Add(b2);
            alphaKeys.Add(b3);
            alphaKeys.Add(b4);
            alphaKeys.Add(b5);
            alphaKeys.Add(b6);
            alphaKeys.Add(b7);
            alphaKeys.Add(b8);
            alphaKeys.Add(b9);
            alphaKeys.Add(b10);
            alphaKeys.Add(b11);
            alphaKeys.Add(b12);
            alphaKeys.Add(b13);
            alphaKeys.Add(b14);
            alphaKeys.Add(b15);
            alphaKeys.Add(b16);
            alphaKeys.Add(b17);
            alphaKeys.Add(b18);
            alphaKeys.Add(b19);
            alphaKeys.Add(b20);
            alphaKeys.Add(b21);
            alphaKeys.Add(b22);
            alphaKeys.Add(b23);
            alphaKeys.Add(b24);
            alphaKeys.Add(b25);
            alphaKeys.Add(b26);
            alphaKeys.Add(b27);
            alphaKeys.Add(b28);
            alphaKeys.Add(b29);
            alphaKeys.Add(b30);
            alphaKeys.Add(b31);
            alphaKeys.Add(b32);
            alphaKeys.Add(b33);
            alphaKeys.Add(b34);
            alphaKeys.Add(b35);
            alphaKeys.Add(b36);
            alphaKeys.Add(b37);
            alphaKeys.Add(b38);
            alphaKeys.Add(b39);
            alphaKeys.Add(b40);
            alphaKeys.Add(b41);
            alphaKeys.Add(b42);
            alphaKeys.Add(b43);
            alphaKeys.Add(b44);
            alphaKeys.Add(b45);

            for (int i = 0; i < alphaKeys.Count; i++)
            {
                alphaKeys[i].Click += new RoutedEventHandler(Keyboard_Click);
            }

            // The keyboard starts in lowercase with both modifiers off, matching the initial field
            // values.
            SetToLower();
        }

        void Keyboard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        void Keyboard_Click(object sender, RoutedEventArgs e)
        {
            // The typed character is the first char of the label set by SetToLower or SetToUpper,
            // so the label is the only record of the current case.
            char addChar = ((Button)sender).Content.ToString()[0];

            if(txt != null)
            {
                // The caret is saved first because assigning Text resets the selection.
                int caretPosition = txt.SelectionStart;
                string selection = txt.SelectedText;

                // A selection is replaced by keeping the text before SelectionStart, then the new
                // char, then the text after the selection. For example, "hello" with "ell"
                // selected (start 1, length 3) and 'a' pressed gives "h" + "a" + "o" = "hao".
                if(selection.Length > 0)
                {
                    string rightFromSelection = txt.Text.Substring(txt.SelectionStart);
                    rightFromSelection = addChar + rightFromSelection.Substring(txt.SelectionLength);

                    if (txt.SelectionStart > 0)
                    {
                        txt.Text = txt.Text.Substring(0, txt.SelectionStart) + rightFromSelection;
                    }
                    else
                    {
                        txt.Text = rightFromSelection;
                    }
                }
                else
                {
                    txt.Text = txt.Text.Insert(txt.SelectionStart, addChar.ToString());
                }
                
                txt.Focus();

                // This puts the caret right after the inserted char: 1 + 1 = 2 in the "hao"
                // example.
                txt.SelectionStart = caretPosition + 1;
            }
            else if(pass != null)
            {
                // Password input always appends at the end.
                pass.Password = pass.Password + addChar;
                pass.Focus();
            }

            // Shift is one-shot, so after any character key the labels return to lowercase; Caps
            // Lock is left unchanged.
            if (shift)
            {
                shift = false;
                this.SetToLower();
            }
        }

        public void SetToLower()
        {
            for (int i = 0; i < keys_lower.Length; i++)
            {
                alphaKeys[i].Content = keys_lower[i];
            }
        }

        public void SetToUpper()
        {
            for (int i = 0; i < keys_upper.Length; i++)
            {
                alphaKeys[i].Content = keys_upper[i];
            }
        }

        /// <summary>
        /// Toggles persistent uppercase and clears shift if it was on, so later character keys stay
        /// uppercase.
        /// </summary>
        private void bCapsLock_Click(object sender, RoutedEventArgs e)
        {
            if (capsOn == false)
            {
                if (shift)
                    shift = false;

                capsOn = true;
                SetToUpper();
            }
            else
            {
                capsOn = false;
                SetToLower();
            }
        }

        private void bBack_Click(object sender, RoutedEventArgs e)
        {
            if(txt != null)
            {
                int cp = txt.SelectionStart;            // kludge to fix textbox cursor control behavior
                // At position zero there is nothing before the caret to delete.
                if(cp == 0) { return; }                 // ^^^

                // Both branches do the same thing: delete the char just before the caret and move
                // the caret back by one. For example, "abc" with the caret at 2 becomes "ac" with
                // the caret at 1. A selection is not deleted; the char before SelectionStart is
                // removed instead.
                if (txt.Text.Length > 0 && cp != txt.Text.Length)
                {
                    txt.Text = txt.Text.Remove(cp - 1, 1);
                    if (cp > 0)
                        txt.SelectionStart = cp - 1;
                }
                else if (txt.Text.Length > 0 && cp == txt.Text.Length)
                {
                    txt.Text = txt.Text.Remove(cp - 1, 1);
                    if (cp > 0)
                        txt.SelectionStart = cp - 1;
                }
            }
            else if (pass != null)
            {
                if (pass.Password.Length > 0)
                {
                    // For a password, the last char is always removed.
                    pass.Password = pass.Password.Remove(pass.Password.Length - 1);
                }
            }
        }

        private void bEnter_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Turns on one-shot uppercase and clears Caps Lock; pressing Shift again before a
        /// character key goes back to lowercase.
        /// </summary>
        private void bShift_Click(object sender, RoutedEventArgs e)
        {
            if (shift == false)
            {
                if (capsOn)
                    capsOn = false;

                shift = true;
                SetToUpper();
            }
            else
            {
                shift = false;
                SetToLower();
            }
        }

        /// <summary>
        /// Inserts a space the same way Keyboard_Click inserts a character, but it leaves shift set
        /// and does not call Focus.
        /// </summary>
        private void bSpace_Click(object sender, RoutedEventArgs e)
        {
            char addChar = ' ';

            if (txt != null)
            {
                int caretPosition = txt.SelectionStart;
                string selection = txt.SelectedText;

                if(selection.Length > 0)
                {
                    string rightFromSelection = txt.Text.Substring(txt.SelectionStart);
                    rightFromSelection = addChar + rightFromSelection.Substring(txt.SelectionLength);

                    if (txt.SelectionStart > 0)
                    {
                        txt.Text = txt.Text.Substring(0, txt.SelectionStart) + rightFromSelection;
                    }
                    else
                    {
                        txt.Text = rightFromSelection;
                    }

                    // The caret is placed after the space from the position saved before Text was
                    // reassigned.
                    txt.SelectionStart = caretPosition + 1;
                }
                else
                {
                    txt.Text = txt.Text.Insert(txt.SelectionStart, addChar.ToString());

                    // bug fix
                    txt.SelectionStart = caretPosition + 1;
                }
            }
            else if(pass != null)
            {
                pass.Password = pass.Password + " ";
            }

            
        }
    }
}
