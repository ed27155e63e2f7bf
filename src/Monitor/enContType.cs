/*
 * Twelve members numbered 0 to 11 by position; NFeDoc is the default and NotDefined is 11.
 */
namespace Monitor
{
    public enum enContType
    {
        NFeDoc
        ,NFeEvt
        ,NFeDist
        ,NFCeDoc
        ,NFCeEvt
        ,NFCeDist
        ,CTeDocTom
        ,CTeDocTer
        ,CTeEvt
        ,MDFeDoc
        ,MDFeEvt
        ,NotDefined
    }
}
