/*
 * Runs JtagUSBProgrammer.UploadJtagCode against PlayedDevice, an in-memory device that hands out
 * one queued request packet per wait and records every algo and data chunk it is sent. Each test
 * queues a script of requests, runs the upload, and then checks the returned status, the recorded
 * chunks, the number of waits and the progress reported.
 */
using System;
using System.Collections.Generic;
using Renmeza.JTAG;
using Renmeza.Support.Progress;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Torridon.WinUsb;
using Xunit;
using Status = Renmeza.JTAG.JtagUSBProgrammer.JtagReturnStatus;

namespace Tests
{
    public class JtagUploadTests
    {
        /// <summary>Plays a device's requests in order; with none left, every wait times out.</summary>
        class PlayedDevice : CommonIOAbstract
        {
            public readonly Queue<byte[]> Requests = new Queue<byte[]>();
            public readonly List<byte[]> Algo = new List<byte[]>(), Data = new List<byte[]>();
            public int Waits;

            public PlayedDevice Play(byte RequestStatus, CmdDevRequests Request, int Address, int Size)
            {
                // Packet layout: byte 4 is the status, byte 5 is the request, bytes 6-9 are the
                // address and bytes 10-13 are the size, in BitConverter's machine byte order.
                // Bytes 0-3 stay zero.
                byte[] packet = new byte[14];
                packet[4] = RequestStatus;
                packet[5] = (byte)Request;
                BitConverter.GetBytes(Address).CopyTo(packet, 6);
                BitConverter.GetBytes(Size).CopyTo(packet, 10);
                Requests.Enqueue(packet);
                return this;
            }

            public override bool TorridonBin_LockUsbMode() { return true; }
            public override bool TorridonBin_UpdateFPGA(int AlgoSize, int DataSize) { return true; }
            public override void TorridonBin_SendJtagAlgo(byte[] Chunk) { Algo.Add(Chunk); }
            public override void TorridonBin_SendJtagData(byte[] Chunk) { Data.Add(Chunk); }

            public override bool TorridonBin_GetDeviceRequest(out byte[] Request, int TimeoutMs)
            {
                // Counted on every call, including calls that time out, so a test can check how
                // long the upload keeps waiting.
                Waits++;
                Request = Requests.Count > 0 ? Requests.Dequeue() : null;
                return Request != null;
            }
        }

        /// <summary>
        /// Algo byte n is 10+n and data byte n is 20+n, so a recorded chunk shows both its offset
        /// and its length. For example, {12,13,14} is algo offset 2, size 3.
        /// </summary>
        static readonly JtagImage Image = new JtagImage { Algo = new byte[] { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 }, Data = new byte[] { 20, 21, 22, 23, 24, 25, 26, 27, 28, 29 } };

        static Status Upload(PlayedDevice Device)
        {
            return JtagUSBProgrammer.UploadJtagCode(Device, Image, new ProgressUpdateInfo(100));
        }

        [Fact]
        public void ChunksFollowRequestsAndExitZeroCompletes()
        {
            // The data request carrying BAD_ARG status is expected to be skipped. Only algo offset
            // 2 size 3 gives {12,13,14}, and data offset 5 size 2 gives {25,26}. Data bytes 20-23
            // never appear.
            var device = new PlayedDevice()
                .Play(0, CmdDevRequests.JTAG_REQ_ALGO, 2, 3)
                .Play((byte)CmdErrorReturn.BAD_ARG, CmdDevRequests.JTAG_REQ_DATA, 0, 4)
                .Play(0, CmdDevRequests.JTAG_REQ_DATA, 5, 2)
                .Play(0, CmdDevRequests.DEV_EXIT_MASTER, 0, 0);
            Assert.Equal(Status.Complete, Upload(device));
            Assert.Equal(new[] { new byte[] { 12, 13, 14 } }, device.Algo);
            Assert.Equal(new[] { new byte[] { 25, 26 } }, device.Data);
        }

        [Fact]
        public void ExitCodeAndOutOfRangeChunkEndTheUpload()
        {
            // An exit whose address field is -4 ends with Err_Version instead of Complete, so the
            // address is read as the exit code and zero is success.
            Assert.Equal(Status.Err_Version, Upload(new PlayedDevice().Play(0, CmdDevRequests.DEV_EXIT_MASTER, -4, 0)));
            // Offset 8 plus size 5 reaches byte 13 of a 10-byte algo. That ends the upload with
            // FailCrash, and the queued exit packet is left unread.
            var device = new PlayedDevice().Play(0, CmdDevRequests.JTAG_REQ_ALGO, 8, 5).Play(0, CmdDevRequests.DEV_EXIT_MASTER, 0, 0);
            Assert.Equal(Status.FailCrash, Upload(device));
            Assert.Single(device.Requests);
        }

        [Fact]
        public void TimeoutBudgetAndUserAbortEndAborted()
        {
            var silent = new PlayedDevice();
            // A device that never answers is waited on 101 times before the upload gives up with
            // FailAborted.
            Assert.Equal(Status.FailAborted, Upload(silent));
            Assert.Equal(101, silent.Waits);
            Assert.Equal(Status.FailAborted, JtagUSBProgrammer.UploadJtagCode(new PlayedDevice(), Image, 10));

            var device = new PlayedDevice().Play(0, CmdDevRequests.DEV_EXIT_MASTER, 0, 0);
            // With Abort already set, the upload returns FailAborted before its first wait.
            Assert.Equal(Status.FailAborted, JtagUSBProgrammer.UploadJtagCode(device, Image, new ProgressUpdateInfo(100) { Abort = true }));
            Assert.Equal(0, device.Waits);
        }

        [Fact]
        public void ProgressEndsFull()
        {
            // One add of 200 per 201 answered requests.
            var device = new PlayedDevice();
            // 200 one-byte algo requests plus the exit make 201 answered requests against a
            // progress total of 200, and progress must still end at exactly 100.
            for (int i = 0; i < 200; i++) device.Play(0, CmdDevRequests.JTAG_REQ_ALGO, 0, 1);
            device.Play(0, CmdDevRequests.DEV_EXIT_MASTER, 0, 0);
            var progress = new ProgressUpdateInfo(200);
            Assert.Equal(Status.Complete, JtagUSBProgrammer.UploadJtagCode(device, Image, progress));
            Assert.Equal(100.0, progress.Percentage);

            // UpdaterProgress.Progress is static and shared, so only its rise during this upload
            // is compared, to 6 decimal places.
            double before = UpdaterProgress.Progress;
            device = new PlayedDevice().Play(0, CmdDevRequests.JTAG_REQ_ALGO, 0, 1).Play(0, CmdDevRequests.DEV_EXIT_MASTER, 0, 0);
            Assert.Equal(Status.Complete, JtagUSBProgrammer.UploadJtagCode(device, Image, 4));
            Assert.Equal(100.0, UpdaterProgress.Progress - before, 6);
        }

        [Fact]
        public void UsbScanFindsNothingWithoutWinUsb()
        {
            List<string> locked;
            // No WinUsb device is expected on the test machine, so both the device list and the
            // locked list come back empty.
            Assert.Empty(WinUsbInterface.FindAttachedDevicesAndPaths(out locked));
            Assert.Empty(locked);
        }
    }
}
