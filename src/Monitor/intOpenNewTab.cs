using System;

namespace Monitor
{
    /// <summary>
    /// A panel that asks the main form to open a tab; the tab is named by the FormAction of the
    /// clsTaskStatus in the panel's Tag.
    /// </summary>
    public interface intOpenNewTab
    {
        event EventHandler EventOpenNewTab;
    }
}
