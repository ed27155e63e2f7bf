using System;

namespace Monitor
{
    public delegate void EventPanelManagerHandler(object sender, EventPanelManagerEventArgs e);

    /// <summary>What the user chose on a notice (UserAction) and the object it was about.</summary>
    public class EventPanelManagerEventArgs : EventArgs
    {
        public string UserAction { get; }
        public object ObjectItem { get; }

        public EventPanelManagerEventArgs(string pUserAction, object pObjectItem)
        {
            UserAction = pUserAction;
            ObjectItem = pObjectItem;
        }
    }
}
