using System.Collections.Generic;
using System.Windows.Forms;


namespace Monitor
{
  public class clsEventData
  {
    public bool CheckPartner = false;
    public bool EvtDownload = false;
    public bool EvtStatQuery = false;
    public bool HasDocSelect = false;
    public bool ForceScreen = false;

    public bool Cancel = false;

    /// <summary>Who asked: "Manual" (the user) or a task.</summary>
    public string Agent = string.Empty;
    /// <summary>What was asked: an event code of clsDFeCodes, "DOWNLOAD", or the status queries 949494/747474.</summary>
    public string EvtUserType = string.Empty;

    public System.Collections.Generic.List<FilialView> FilialList = new System.Collections.Generic.List<FilialView>();
    public System.Collections.Generic.List<Document> DocList = new System.Collections.Generic.List<Document>();
    public System.Collections.Generic.List<Event> EvtList = new System.Collections.Generic.List<Event>();
    public Dictionary<string, string> TypeList = new Dictionary<string, string>();

    public clsEventData()
    {
    }
  }
}
