namespace zentaLio
{
    /// <summary>
    /// Represents the main application entry for dalraRen Client.
    /// Manages application lifecycle, initial window creation, and resource loading.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds a reference to the main application window.
        /// </summary>
        private static Window? _previousWindow;
        /// <summary>
        /// Shared by all instances; it is not read or assigned in this class.
        /// </summary>
        private static MauiContext? _context;

        /// <summary>
        /// Initializes the application, sets the user theme, and prepares resources.
        /// </summary>
        public App()
        {
            // Installed before any other setup so that failures during theme setup and XAML
            // loading are also handled.
            MauiProgram.SetUnhandleException();

            Current!.UserAppTheme = AppTheme.Light;

            InitializeComponent();
        }

        /// <summary>
        /// Creates or restores the main application window.
        /// </summary>
        /// <param name="activationState">Current activation state of the application.</param>
        /// <returns>The main application window instance.</returns>
        protected override Window CreateWindow(IActivationState? activationState)
        {
            // Later calls return the same window instead of creating a second shell.
            if (_previousWindow != null)
                return _previousWindow;

            _previousWindow = new Window(new AppShell());

            return _previousWindow;
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            // Only absolute links with the app's own scheme are handled; any other link is passed
            // to the base class alone.
            if (uri.IsAbsoluteUri && uri.AbsoluteUri.StartsWith("zentalio://"))
            {
                var mainPage = MauiCompat.MainPage;
                if (mainPage != null)
                {
                    // Navigation runs on the page's dispatcher because link requests may arrive
                    // off the UI thread.
                    mainPage.Dispatcher.DispatchAsync(() =>
                    {
                        if (mainPage is Main main)
                        {
                            main.NavigateToUrl("https://yahool.co.jp");
                        }
                    });
                }
            }
        }
    }
}
