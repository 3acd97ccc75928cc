using System;

namespace Mars.Common.Tools
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event only when it has a subscriber.
        /// </summary>
        public static void RaiseSafe(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        public static void RaiseSafe<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
