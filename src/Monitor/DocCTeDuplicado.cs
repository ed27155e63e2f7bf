namespace Monitor
{
    /// <summary>
    /// A row of the report of NF-e carried by more than one CT-e: the document, the name of its
    /// receiver, the analyser's reason and the XML check's finding.
    /// </summary>
    public class DocCTeDuplicado : Document
    {
        public string RecebeNome { get; set; }
        public string Reason { get; set; }
        public string XmlError { get; set; }
    }
}
