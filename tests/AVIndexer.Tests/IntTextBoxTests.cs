/*
 * Feeds characters to IntTextBox's protected OnKeyPress by reflection and reads Handled, where
 * true means the character was refused.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AVIndexer.Controls;
using Xunit;

namespace AVIndexer.Tests
{
    public class IntTextBoxTests
    {
        [Fact]
        public void IntTextBoxTakesDigitsAndControlKeysAndRefusesOtherCharacters()
        {
            using (IntTextBox box = new IntTextBox())
            {
                MethodInfo onKeyPress = typeof(IntTextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
                bool[] refused = new[] { '7', '\b', 'a', '-' }.Select(c =>
                {
                    KeyPressEventArgs e = new KeyPressEventArgs(c);
                    onKeyPress.Invoke(box, new object[] { e });
                    return e.Handled;
                }).ToArray();
                // Digits and backspace pass, while letters and the minus sign are refused, so no
                // negative number can be typed.
                Assert.Equal(new[] { false, false, true, true }, refused);
            }
        }
    }
}
