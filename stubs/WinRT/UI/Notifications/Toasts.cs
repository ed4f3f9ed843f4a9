// Part of the plain stand-in of the Windows Runtime: toast notifications, whose text goes to the host's screen (Windows.UI.Notifications).
using System.Collections.Generic;
using System.Linq;
using Windows.Data.Xml.Dom;
using Windows.UI.Xaml;

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType { ToastText01 = 4 }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) { Content = content; }
        public XmlDocument Content { get; }
        public string Tag { get; set; }
    }

    // Showing a toast puts its text (the template's text elements, joined) on the host's screen.
    public sealed class ToastNotifier
    {
        internal ToastNotifier() { }

        public void Show(ToastNotification notification)
        {
            HostScreen.AddToast(string.Join(" / ", notification.Content.GetElementsByTagName("text").Select(n => n.InnerText).Where(t => !string.IsNullOrEmpty(t))));
            ToastNotificationManager.History.Shown.Add(notification);
        }
    }

    public sealed class ToastNotificationHistory
    {
        internal readonly List<ToastNotification> Shown = new List<ToastNotification>();

        internal ToastNotificationHistory() { }

        public void Remove(string tag) => Shown.RemoveAll(n => n.Tag == tag);
    }

    public static class ToastNotificationManager
    {
        private static readonly ToastNotifier s_notifier = new ToastNotifier();

        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier() => s_notifier;

        // The toast XML for a template: a binding with one empty text element.
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text></binding></visual></toast>");
            return doc;
        }
    }
}
