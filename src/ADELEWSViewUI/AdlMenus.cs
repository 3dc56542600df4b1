namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;

    /// <summary>
    /// The engine's workspace menu actions.
    /// </summary>
    public class AdlMenus
    {
        private static readonly AdlMenus _instance = new AdlMenus();

        public static AdlMenus Instance()
        {
            return _instance;
        }

        public void _OnPromote(object sender, EventArgs e) { throw new NotImplementedException(); }
    }
}
