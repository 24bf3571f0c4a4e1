/*
 * An Entry that rejects non-ASCII input: when the new text holds any character outside 0x00–0x7F,
 * the old text is put back.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;

namespace zentaLio
{
    public class CustomEntry : Entry
    {
        private static Regex RE_IGNORE_MULTIBYTE = new Regex(@"[^\x00-\x7F]");

        public CustomEntry()
        {
            TextChanged += OnTextChanged;
        }

        // 入力値が正規表現（RE_IGNORE_MULTIBYTE）にマッチした場合、入力前の値に書き換える
        public static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry _sender &&
                e.NewTextValue != null &&
                RE_IGNORE_MULTIBYTE.IsMatch(e.NewTextValue)) 
            {
                // Putting back the old text raises TextChanged again, and that event passes the
                // check.
                _sender.Text = e.OldTextValue;
            }
        }
    }
}
