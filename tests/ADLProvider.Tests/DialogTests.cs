/*
 * Shows the checked-in file's dialog modally and answers it from a handler armed beforehand, which
 * inspects the form's radio buttons and picks one before OK closes it. The tests then check
 * ShowDialog's result and the dialog's Answer. The first test covers the default choice and the
 * in-memory answer, and the second covers the choices left after ForceCheckChoice.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using Xunit;

    /// <summary>
    /// The edit question, answered as a user does.
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void AnswerFollowsTheChosenButton()
        {
            using (var dialog = new DlgQueryEditCheckedInFile("a.cs"))
            {
                // Filled inside the handler while the form is shown, and checked only after
                // ShowDialog returns.
                string shown = null;
                UiDriver.Answer("OK", form =>
                {
                    shown = UiDriver.Find<RadioButton>(form, r => r.Checked).Text;
                    UiDriver.Find<RadioButton>(form, r => r.Text == "Edit in memory").PerformClick();
                });

                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal("Check out", shown);
                Assert.Equal((int)UserQueryAnswers.AllowInMemoryEdit, dialog.Answer);
            }
        }

        [Fact]
        public void ForceCheckChoiceLeavesOnlyTheTwoCheckOuts()
        {
            using (var dialog = new DlgQueryEditCheckedInFile("a.cs"))
            {
                dialog.ForceCheckChoice();
                string[] choices = null;
                var canCancel = true;
                UiDriver.Answer("OK", form =>
                {
                    choices = form.Controls.OfType<RadioButton>().Where(r => r.Visible).Select(r => r.Text).ToArray();
                    // Cancelling counts as possible through the title bar's control box or through
                    // any visible Cancel button.
                    canCancel = form.ControlBox || form.Controls.OfType<Button>().Any(b => b.Visible && b.Text == "Cancel");
                    UiDriver.Find<RadioButton>(form, r => r.Text == "Private check out").PerformClick();
                });

                dialog.ShowDialog();

                Assert.Equal(new[] { "Check out", "Private check out" }, choices);
                Assert.False(canCancel);
                Assert.Equal((int)UserQueryAnswers.PrivateCheckOut, dialog.Answer);
            }
        }
    }
}
