using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Newtonsoft.Json;

namespace Quavefen.Common
{
    /// <summary>
    /// Keeps the session state across a termination: the navigation state of the window's frame
    /// (its pages, their parameters and the back stack) and the session state are written
    /// to a file in the local folder when the app suspends, and read back when it is launched again
    /// after the system ended it.
    /// </summary>
    public static class SuspensionManager
    {
        private const string SessionStateFilename = "_sessionState.json";
        private const string FrameStateKey = "_Frame";

        private static Dictionary<string, object> _sessionState = new Dictionary<string, object>();

        /// <summary>
        /// Saves the navigation state of the window's frame together with the session state.
        /// </summary>
        public static async Task SaveAsync()
        {
            try
            {
                var rootFrame = Window.Current.Content as Frame;
                if (rootFrame != null)
                {
                    _sessionState[FrameStateKey] = rootFrame.GetNavigationState();
                }

                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(SessionStateFilename, CreationCollisionOption.ReplaceExisting);
                await FileIO.WriteTextAsync(file, JsonConvert.SerializeObject(_sessionState));
            }
            catch (Exception e)
            {
                throw new SuspensionManagerException(e);
            }
        }

        /// <summary>
        /// Reads back what SaveAsync wrote and returns the window's frame to the page it was on,
        /// with its back stack. Without a saved session this throws SuspensionManagerException and
        /// leaves the frame as it is.
        /// </summary>
        public static async Task RestoreAsync()
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync(SessionStateFilename);
                var text = await FileIO.ReadTextAsync(file);
                _sessionState = JsonConvert.DeserializeObject<Dictionary<string, object>>(text) ?? new Dictionary<string, object>();

                object navigationState;
                var rootFrame = Window.Current.Content as Frame;
                if (rootFrame != null && _sessionState.TryGetValue(FrameStateKey, out navigationState))
                {
                    rootFrame.SetNavigationState((string)navigationState);
                }
            }
            catch (Exception e)
            {
                throw new SuspensionManagerException(e);
            }
        }
    }
}
