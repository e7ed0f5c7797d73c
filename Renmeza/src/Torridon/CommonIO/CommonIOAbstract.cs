using System;
using System.Diagnostics;
using System.Threading;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.WinUsb;

namespace Renmeza.Torridon.CommonIONameSpace
{
    /// <summary>
    /// The binary command set of a device, as the JTAG programmer uses
    /// it. A WinUsbDevice provides it as its commonIO.
    /// </summary>
    public abstract class CommonIOAbstract
    {
        public abstract bool TorridonBin_LockUsbMode();

        /// <summary>
        /// Starts the FPGA update; the device then asks for algo and data chunks.
        /// </summary>
        public abstract bool TorridonBin_UpdateFPGA(int AlgoSize, int DataSize);

        /// <summary>
        /// Waits up to TimeoutMs for the device's next request: status at byte 4, request
        /// (CmdDevRequests) at 5, address at 6-9, size at 10-13. False when none came.
        /// </summary>
        public abstract bool TorridonBin_GetDeviceRequest(out byte[] Request, int TimeoutMs);

        public abstract void TorridonBin_SendJtagAlgo(byte[] Chunk);

        public abstract void TorridonBin_SendJtagData(byte[] Chunk);
    }

    /// <summary>
    /// The binary command set over a WinUSB device (layout: BinaryPacket).
    /// </summary>
    internal class WinUsbCommonIO : CommonIOAbstract
    {
        private const int PollIntervalMs = 5;
        private readonly WinUsbDevice mDevice;

        internal WinUsbCommonIO(WinUsbDevice Device)
        {
            mDevice = Device;
        }

        public override bool TorridonBin_LockUsbMode()
        {
            return BinaryPacket.IsOk(mDevice.BinaryCommand(CmdBinaryCommand.LOCK_USB_MODE, null));
        }

        public override bool TorridonBin_UpdateFPGA(int AlgoSize, int DataSize)
        {
            byte[] args = new byte[9];
            args[0] = (byte)CmdRunActions.FPGA_UPDATE;
            BitConverter.GetBytes(AlgoSize).CopyTo(args, 1);
            BitConverter.GetBytes(DataSize).CopyTo(args, 5);
            return BinaryPacket.IsOk(mDevice.BinaryCommand(CmdBinaryCommand.RUN_ACTION, args));
        }

        public override bool TorridonBin_GetDeviceRequest(out byte[] Request, int TimeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Request = mDevice.BinaryCommand(CmdBinaryCommand.GET_DEVICE_REQUEST, null);
                if (Request != null && Request.Length >= BinaryPacket.RequestLength) return true;
                Thread.Sleep(PollIntervalMs);
            } while (watch.ElapsedMilliseconds < TimeoutMs);
            Request = null;
            return false;
        }

        public override void TorridonBin_SendJtagAlgo(byte[] Chunk)
        {
            mDevice.BinaryCommand(CmdBinaryCommand.JTAG_ALGO, Chunk);
        }

        public override void TorridonBin_SendJtagData(byte[] Chunk)
        {
            mDevice.BinaryCommand(CmdBinaryCommand.JTAG_DATA, Chunk);
        }
    }
}
