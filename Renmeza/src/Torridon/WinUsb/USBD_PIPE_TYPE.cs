/*
 * Lists the four USB pipe kinds as int values 0 to 3 in declared order.
 */
namespace Renmeza.Torridon.WinUsb
{

    internal enum USBD_PIPE_TYPE : int
    {
        UsbdPipeTypeControl,
        UsbdPipeTypeIsochronous,
        UsbdPipeTypeBulk,
        UsbdPipeTypeInterrupt
    }


}
