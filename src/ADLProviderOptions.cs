namespace QuavaNex.VisualStudio.ADLProvider
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// The Tools > Options page of the provider; its window is AdlProviderOptionsControl.
    /// </summary>
    [Guid("b0bac05d-5000-41d1-a6c3-704e6c1a3de2")]
    public class ADLProviderOptions : DialogPage
    {
        protected override IWin32Window Window
        {
            get
            {
                var control = new AdlProviderOptionsControl();
                control.OptionsPage = this;
                return control;
            }
        }
    }
}
