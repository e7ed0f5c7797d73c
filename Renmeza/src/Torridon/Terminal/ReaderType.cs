/*
 * Declares three reader enums: the data format read, whether parsing strips a terminal address,
 * and the reader's status.
 */
namespace Renmeza.Torridon.Terminal
{
    public enum ReaderType
    {
        TerminalAscii,
        TerminalBinary,
        StreamBinary
    }


    public enum ReaderParseMode
    {
        Default,
        StripTerminalAddress
    }

    public enum ReaderStatus
    {
        Idle,
        WaitingResponse,
        Reading,
        Complete,
        Closed
    }

}
