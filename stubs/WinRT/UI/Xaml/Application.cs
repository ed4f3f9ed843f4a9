// Part of the plain stand-in of the Windows Runtime: the XAML application object (Windows.UI.Xaml.Application).
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml
{
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public sealed class ApplicationInitializationCallbackParams
    {
        internal ApplicationInitializationCallbackParams() { }
    }

    public class Application
    {
        private ResourceDictionary _resources;

        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources => _resources ??= new ResourceDictionary { FallsBackToSystem = true };

        public ApplicationTheme RequestedTheme { get; set; } = ApplicationTheme.Dark;

        public event SuspendingEventHandler Suspending;

        // Makes the calling thread the UI thread and creates the application; it returns at once, the host runs the UI queue.
        public static void Start(ApplicationInitializationCallback callback)
        {
            HostScreen.AttachUiThread();
            // The callback runs before Start returns; on Windows, Application.Start runs the UI
            // message loop and does not return until the app exits.
            callback(new ApplicationInitializationCallbackParams());
        }

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.LoadComponent(component, resourceLocator);

        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }
        protected virtual void OnActivated(IActivatedEventArgs args) { }

        internal void InvokeLaunched(LaunchActivatedEventArgs args) => OnLaunched(args);
        internal void InvokeActivated(IActivatedEventArgs args) => OnActivated(args);

        internal Task RaiseSuspending()
        {
            var operation = new SuspendingOperation();
            Suspending?.Invoke(this, new SuspendingEventArgs(operation));
            return operation.HandlersReturned();
        }
    }
}
