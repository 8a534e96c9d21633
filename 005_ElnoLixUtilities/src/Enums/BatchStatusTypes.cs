/*
 * Batch status codes without Description attributes: values 1 to 13 follow the create, transfer,
 * preflight, print, cut and fulfil steps in order, and 14 to 16 are Failed, Waiting and
 * NoItemsFound.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum BatchStatusTypes
    {

        CreateStarted = 1,
        CreateInProgress = 2,
        CreateFinished = 3,
        TransferStarted = 4,
        TransferFinished = 5,
        PreflightStarted = 6,
        PreflightFinished = 7,
        PrintStarted = 8,
        PrintFinished = 9,
        CutStarted = 10,
        CutFinished = 11,
        FulfillStarted = 12,
        FulfillFinished = 13,
        Failed = 14,
        Waiting = 15,
        NoItemsFound = 16
    }
}
