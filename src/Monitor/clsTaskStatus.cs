using System;
using System.Reflection;

namespace Monitor
{
    /// <summary>
    /// Status shown by a form for a running task, with up to three reflected actions and their
    /// argument arrays.
    /// </summary>
    public class clsTaskStatus
    {
        public bool Show = false;
        public bool Progress = false;
        public System.Drawing.Image Image = null;
        public String Message01 = "";
        public String Message02 = "";
        public Boolean Error = false;
        public String ButtonText = "";
        public System.Windows.Forms.LinkLabelLinkClickedEventHandler Event;
        public MethodInfo Action01;
        public Object[] Paramt01;
        public MethodInfo Action02;
        public Object[] Paramt02;
        public MethodInfo Action03;
        public Object[] Paramt03;
        public clsReturn Return;
        /// <summary>
        /// The panel to show (with the constructor arguments in ParameterList, and its object in
        /// ObjectItem), and whether an open one of the same name is rebuilt.
        /// </summary>
        public util.fiscal.io.enPanelName FormName;
        public System.Collections.Generic.List<Object> ParameterList = new System.Collections.Generic.List<Object>();
        public Object ObjectItem;
        public bool Reload = false;
        /// <summary>What the user chose on the panel, e.g. "OPEN_TABINVOICE" or "FORM_CLOSE".</summary>
        public String FormAction = "";

        public clsTaskStatus()
        {
        }

        public clsTaskStatus(bool pShow)
        {
            Show = pShow;
        }

        /// <summary>
        /// Message-only constructor turns on both the display and the progress indicator.
        /// </summary>
        public clsTaskStatus(String pMessage01)
        {
            Show = true;
            Progress = true;
            Message01 = pMessage01;
        }

        /// <summary>
        /// The status of a finished step: its first message, shown as an error when it has one.
        /// </summary>
        public clsTaskStatus(clsReturn pReturn)
        {
            Show = true;
            Error = pReturn.HasError;
            Message01 = pReturn.FirstMessage();
            Return = pReturn;
        }

        /// <summary>
        /// A notice that asks for the user's attention without being an error (shown in the
        /// warning colours).
        /// </summary>
        public Boolean Warning = false;
        /// <summary>
        /// The report features' totals, for the StatusRep panel.
        /// </summary>
        public System.Collections.Generic.List<clsObjData> TotalList = new System.Collections.Generic.List<clsObjData>();
    }
}
