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

    public System.Collections.Generic.List<FilialView> FilialList = new System.Collections.Generic.List<FilialView>();
    public System.Collections.Generic.List<Document> DocList = new System.Collections.Generic.List<Document>();
    public System.Collections.Generic.List<Event> EvtList = new System.Collections.Generic.List<Event>();
    public Dictionary<string, string> TypeList = new Dictionary<string, string>();

    public clsEventData()
    {
    }
  }
}
