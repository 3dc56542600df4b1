namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Answers the next modal window as a user does: optionally works on its controls, then presses a button.
    /// </summary>
    public static class UiDriver
    {
        /// <summary>
        /// Arms a timer on the calling thread; the modal loop of the next window runs it.
        /// </summary>
        public static void Answer(string buttonText, Action<Form> work = null)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                timer.Dispose();
                if (work != null)
                    work(form);
                Find<Button>(form, b => b.Text.Replace("&", "") == buttonText).PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// The first control of the type under the parent that matches.
        /// </summary>
        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T;
                if (found != null && match(found))
                    return found;
                found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
