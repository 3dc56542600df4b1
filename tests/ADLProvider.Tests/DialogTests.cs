namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.CATWSDialog;
    using Xunit;

    /// <summary>
    /// The edit and save questions and the confirmation panel, answered as a user does.
    /// </summary>
    public class DialogTests
    {
        [Theory]
        [InlineData(false, "Check out", UserQueryAnswers.Checkout)]
        [InlineData(false, "Private check out", UserQueryAnswers.PrivateCheckOut)]
        [InlineData(false, "Edit in memory", UserQueryAnswers.AllowInMemoryEdit)]
        [InlineData(false, "Cancel", UserQueryAnswers.Checkout)]
        [InlineData(true, "Check out", UserQueryAnswers.Checkout)]
        [InlineData(true, "Private check out", UserQueryAnswers.PrivateCheckOut)]
        [InlineData(true, "Save as is", UserQueryAnswers.SaveAs)]
        [InlineData(true, "Cancel", UserQueryAnswers.Checkout)]
        public void AnswerFollowsTheChosenButton(bool save, string choice, UserQueryAnswers expected)
        {
            var saveDialog = save ? new DlgQuerySaveCheckedInFile("a.cs") : null;
            var editDialog = save ? null : new DlgQueryEditCheckedInFile("a.cs");
            Form dialog = saveDialog ?? (Form)editDialog;
            string shown = null;
            UiDriver.Answer(choice == "Cancel" ? "Cancel" : "OK", form =>
            {
                shown = UiDriver.Find<RadioButton>(form, r => r.Checked).Text;
                var radio = UiDriver.Find<RadioButton>(form, r => r.Text == choice);
                if (radio != null)
                    radio.PerformClick();
            });

            var result = dialog.ShowDialog();

            Assert.Equal("Check out", shown);
            Assert.Equal(choice == "Cancel" ? DialogResult.Cancel : DialogResult.OK, result);
            Assert.Equal((int)expected, save ? saveDialog.Answer : editDialog.Answer);
            dialog.Dispose();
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
                    canCancel = form.ControlBox || form.Controls.OfType<Button>().Any(b => b.Visible && b.Text == "Cancel");
                    UiDriver.Find<RadioButton>(form, r => r.Text == "Private check out").PerformClick();
                });

                dialog.ShowDialog();

                Assert.Equal(new[] { "Check out", "Private check out" }, choices);
                Assert.False(canCancel);
                Assert.Equal((int)UserQueryAnswers.PrivateCheckOut, dialog.Answer);
            }
        }

        [Theory]
        [InlineData("Yes", DialogResult.Yes)]
        [InlineData("No", DialogResult.No)]
        public void ConfirmPanelAnswersYesOrNo(string button, DialogResult expected)
        {
            var details = "a.cs" + Environment.NewLine + "b.cs" + Environment.NewLine;
            TextBox box = null;
            string question = null;
            UiDriver.Answer(button, form =>
            {
                box = UiDriver.Find<TextBox>(form, t => true);
                question = UiDriver.Find<Label>(form, l => true).Text;
            });

            var result = ConfirmPanel.Show("Forget Local Changes", "Restore 2 file(s)?", details);

            Assert.Equal(expected, result);
            Assert.Equal("Restore 2 file(s)?", question);
            Assert.Equal(details, box.Text);
            Assert.True(box.ReadOnly && box.Multiline);
        }
    }
}
