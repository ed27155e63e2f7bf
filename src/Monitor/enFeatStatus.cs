/*
 * Explicit codes 0, 1, 2 and 9; ftPayed and ftTrial share 1 and compare equal.
 */
namespace Monitor
{
    public enum enFeatStatus
    {
        ftFree = 0
        ,ftPayed = 1
        ,ftLocked = 2
        ,ftTrial = 1
        ,ftNotLoad = 9
    }
}
