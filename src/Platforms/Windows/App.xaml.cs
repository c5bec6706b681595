namespace TempleTour.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : global::Microsoft.Maui.MauiWinUIApplication
    {
        public App()
        {
            this.InitializeComponent();
        }

        protected override global::Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            // The Windows host leaves all app setup to the shared MauiProgram.
            return MauiProgram.CreateMauiApp();
        }
    }
}
