/*
 * Three values numbered 0 to 2 by position; DocIn is 0, so also the default.
 */
namespace Monitor
{
    public enum enContDirect
    {
        DocIn
        ,DocOut
        ,NotDefined
    }
}
