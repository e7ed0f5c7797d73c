using System;
using System.Linq;
using Renmeza.Torridon.WinUsb;
using Renmeza.Support.Progress;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.Bootload.Firmware;
using System.Diagnostics;

namespace Renmeza.JTAG
{
    //Programming functions for new Jtag interface found on Torridon based HD products
    public class JtagUSBProgrammer
    {

        /// <summary>
        /// Non-negative values steer the request loop (Complete ends it, Continue keeps going);
        /// negative values are failures, and RespondToRequest may also pass through a device exit
        /// code cast into this type.
        /// </summary>
        public enum JtagReturnStatus
        {
            Complete        = 0x00,
            Continue        = 0x01,
            Err_Verify_Fail = -1,
            Err_NoAlgo      = -2,
            Err_NoData      = -3,
            Err_Version     = -4,
            Err_Algo_Corrupt= -5,
            Err_Data_Corrupt= -6,
            FailCrash       = -7,
            FailAborted     = -8,
            FailComms       = -9
        }

        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="Progress">Updater progress bar object to progress, progress is set to 100% on completion of a successful update</param>
        /// <returns></returns>
        public static JtagReturnStatus UploadJtagCode(CommonIOAbstract DevIo, JtagImage Image, ProgressUpdateInfo Progress)
        {

            //Return code
            JtagReturnStatus Status = JtagReturnStatus.FailCrash;

            //Running flags
            bool Done = false;    //Has process finished
            // Counts down once per answered request; when it reaches zero, 200.0 is added to the
            // progress and the counter is reset to 200, so progress advances once every 201
            // requests.
            int ProgAdd = 200;    // How many device requests before we add 1% progress
            // Each 2000 ms receive timeout adds 200, so the loop gives up after 101 timeouts in a
            // row or spread out, since the count is never reset.
            int TimeAdd = 0;      // counts timeouts, can abort after too many


            // Any exception, including a null Progress or a failed USB lock, ends as FailCrash
            // rather than reaching the caller.
            try
            {
                // --- Sanity checks ---
                if (DevIo == null || Image == null) throw new Exception("Missing required parameter");

                // --- Go into Jtag update mode ---
                //Keep trying to start the FPGA Programming
                if (DevIo.TorridonBin_LockUsbMode() == false) throw new Exception("Failed to lock device in USB mode");
                // The device needs both image sizes before it starts asking for chunks; the data
                // size is passed as an int.
                if (DevIo.TorridonBin_UpdateFPGA(Image.AlgoSize, Image.DataSize) == true)
                {
                    // Ends on the device's exit request, a user abort, or the timeout budget,
                    // whichever happens first.
                    while ((Done == false) && (Progress.Abort == false) && (TimeAdd <= 20000))
                    {
                        byte[] Response;

                        if (DevIo.TorridonBin_GetDeviceRequest(out Response, 2000) == true)
                        {
                            CmdDevRequests GotReq; int GotAddr; int GotSize;

                            //Respond to the detail of the request
                            JtagReturnStatus ResponseCode = RespondToRequest(DevIo, Image, Response, out GotReq, out GotAddr, out GotSize);
                            // Complete (0) and any negative status both stop the loop; Continue
                            // (1) keeps serving requests.
                            if (ResponseCode == JtagReturnStatus.Complete)
                            {
                                Done = true;
                                Status = JtagReturnStatus.Complete;
                            }
                            else if (ResponseCode < 0)
                            {
                                Done = true;
                                Status = ResponseCode;
                            }

                            //Uodate Progress
                            if (ProgAdd <= 0) { Progress.AddProgress(200.0); ProgAdd += 200; }
                            else ProgAdd--;

                        }
                        else
                        {
                            // A zero-sized add on each timeout still lets the progress object
                            // refresh, presumably so the user can see the wait and abort.
                            Progress.AddProgress(0);
                            // Increments by 200 to match the 20000 limit above, not by the 2000 ms
                            // wait.
                            TimeAdd += 200;
                        }

                    }//for all requests
                }
                else Status = JtagReturnStatus.FailComms;

                //Did we timeout waiting for events
                if (TimeAdd > 20000) Progress.Abort = true;

                //Did we fail due to a user initiated abort?
                if (Progress.Abort == true) Status = JtagReturnStatus.FailAborted;

            }//Main try

            catch
            {
                Status = JtagReturnStatus.FailCrash;
            }

            //Done
            return Status;

        }
        /// <summary>
        /// Upload JTAG Firmware image to the device, report progress numerically, set abort by: KillJtagUpdate()
        /// Expected Time approximately 30 sec
        /// </summary>
        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="EstimatedProgressTotal">UI update estimate of the number of requests to receive before completion</param>
        /// <returns>Returns Complete on succesful completion</returns>
        public static JtagReturnStatus UploadJtagCode(CommonIOAbstract DevIo, JtagImage Image, int EstimatedProgressTotal)
        {

            //Return code
            JtagReturnStatus Status = JtagReturnStatus.FailCrash;

            //Running flags
            bool Done = false;    //Has process finished
            // Same budget as the other overload: 200 per 2000 ms timeout, give up once above
            // 20000.
            int TimeAdd = 0;      // counts timeouts, can abort after too many

            //Progress monitoring
            double ProgressCounter = 0;

            // --- Sanity checks ---
            if (DevIo == null || Image == null) throw new Exception("Missing required parameter");

            // --- Go into Jtag update mode ---
            if (DevIo.TorridonBin_LockUsbMode() == false) throw new Exception("Failed to lock device in USB mode");
            // Unlike the ProgressUpdateInfo overload, a failure here and the lock failure above
            // throw to the caller instead of returning a status.
            if (DevIo.TorridonBin_UpdateFPGA(Image.AlgoSize, Image.DataSize) == false)
                throw new Exception("Failed to put device into FPGA update mode");

            //Loop on device requests (DEV_ALGO, DEV_DATA)
            int ProgressUI = 100;
            int ProgressMax = EstimatedProgressTotal;
            // Percent per request, e.g. an estimate of 400 requests gives 0.25% each; an estimate
            // of 0 gives infinity, so no increment is ever reported until the final catch-up.
            double ProgressChunk = (double)ProgressUI / (double)ProgressMax;
            // There is no user abort here; only the device exit request or the timeout budget ends
            // the loop.
            while ((!Done) && (TimeAdd <= 20000))
            {
                byte[] Response;

                if (DevIo.TorridonBin_GetDeviceRequest(out Response, 2000))
                {
                    CmdDevRequests GotReq; int GotAddr; int GotSize;

                    //Respond to the detail of the request
                    JtagReturnStatus ResponseCode = RespondToRequest(DevIo, Image, Response, out GotReq, out GotAddr, out GotSize);
                    if (ResponseCode == JtagReturnStatus.Complete)
                    {
                        Done = true;
                        Status = JtagReturnStatus.Complete;
                    }
                    else if (ResponseCode < 0)
                    {
                        Done = true;
                        Status = ResponseCode;
                    }

                    // Caps reporting at 100% when the device sends more requests than estimated.
                    if (ProgressCounter + ProgressChunk <= ProgressUI)
                    {
                        UpdaterProgress.SlaveWorkerProgressIncrement(ProgressChunk);
                        ProgressCounter += ProgressChunk;
                    }

                }
                else
                {
                    // Counts toward the 20000 timeout budget, not elapsed time.
                    TimeAdd += 200;
                }

            }//for all requests

            //Did we timeout waiting for events
            if (TimeAdd > 20000) Status = JtagReturnStatus.FailAborted;
            // Reports whatever is left of 100% on every exit path, including failure, so the UI
            // bar always ends full.
            double progressLeft = ProgressUI - ProgressCounter;
            if (progressLeft > 0)
                UpdaterProgress.SlaveWorkerProgressIncrement(progressLeft);
            return Status;

        }

        /// <summary>
        /// Upload JTAG Firmware image to the device, report progress via GUI class, set abort by: KillJtagUpdate() or GUI
        /// May take some time as it keeps trying to get the hardware into bootload and then lock
        /// Expected Time approximately 30 sec
        /// </summary>
        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="Progress">Updater progress bar object to progress, progress is set to 100% on completion of a successful update</param>
        /// <returns></returns>
        public static JtagReturnStatus UploadJtagCode(WinUsbDevice Device, JtagImage Image, ProgressUpdateInfo Progress)
        {
            // The cast assumes commonIO is a CommonIOAbstract; otherwise an InvalidCastException
            // is thrown before any upload starts.
            return UploadJtagCode((CommonIOAbstract)Device.commonIO, Image, Progress);
        }
        /// <summary>
        /// Upload JTAG Firmware image to the device, report progress numerically, set abort by: KillJtagUpdate()
        /// Expected Time approximately 30 sec
        /// </summary>
        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="EstimatedProgressTotal">UI update estimate of the number of requests to receive before completion</param>
        /// <returns>Returns Complete on succesful completion</returns>	
        public static JtagReturnStatus UploadJtagCode(WinUsbDevice Device, JtagImage Image, int EstimatedProgressTotal)
        {
            return UploadJtagCode((CommonIOAbstract)Device.commonIO, Image, EstimatedProgressTotal);
        }

        /// <summary>
        /// Upload JTAG Firmware image to the device, report progress via GUI class, set abort by KillJtagUpdate()
        /// Expected Time approximately 30 sec
        /// </summary>
        /// <param name="Device">Device interface to the programming device</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="Progress">Updater progress bar object to progress, progress is set to 100% on completion of a successful update</param>
        /// <returns>Returns Complete on succesful completion</returns>	
        public static JtagReturnStatus UploadJtagCode(ITerminalComms Device, JtagImage Image, ProgressUpdateInfo Progress)
        {
            return UploadJtagCode(Device.commonIO, Image, Progress);
        }
        /// <summary>
        /// Upload JTAG Firmware image to the device, report progress numerically, set abort by: KillJtagUpdate()
        /// Expected Time approximately 30 sec
        /// </summary>
        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="EstimatedProgressTotal">UI update estimate of the number of requests to receive before completion</param>
        /// <returns>Returns Complete on succesful completion</returns>	
        public static JtagReturnStatus UploadJtagCode(ITerminalComms Device, JtagImage Image, int EstimatedProgressTotal)
        {
            return UploadJtagCode(Device.commonIO, Image, EstimatedProgressTotal);
        }
        /// <summary>
        /// Process the JTAG request from the device, some requests involve responding with data or code
        /// </summary>
        /// <param name="DevIo">Main IO interface to the programming device, obtained from TorridonDevice.TorridonBinaryIO</param>
        /// <param name="Image">A JTAG image, as obtained from file using the QfwFpgaReader class</param>
        /// <param name="Request">The raw request details from the device</param>
        /// <param name="Req">The request itself, enum as used in CmdDevRequests class</param>
        /// <param name="ReqAddr">The requested address within the device (may be irrelevent)</param>
        /// <param name="DataSize">The requested payload size within the device (may be irrelevent)</param>
        /// <returns>Returns Continue if normal or Complete on completion of the program set-up</returns>			
        static JtagReturnStatus RespondToRequest(CommonIOAbstract DevIo, JtagImage Image, byte[] Request, out CmdDevRequests Req, out int ReqAddr, out int DataSize)
        {
            //Exit code
            JtagReturnStatus Response = JtagReturnStatus.Continue;

            //Safe parser
            byte[] parser = new byte[4];

            //Defaults
            ReqAddr = 0;
            // Out values are only meaningful for ALGO and DATA requests; on any other request or
            // any failure they stay at these defaults.
            Req = CmdDevRequests.DEV_EXIT_MASTER;
            DataSize = 0;

            // A short request buffer or a chunk address/size outside the image throws, and the
            // catch turns it into FailCrash, which stops the upload loop.
            try
            {
                //Parse the fields of the request
                byte Status = Request[BinaryPacket.StatusIndex];
                // Request layout: byte 4 is the status, byte 5 the request code, bytes 6-9 the
                // address and 10-13 the size, both in the host's byte order as read by
                // BitConverter.
                CmdDevRequests GotRequest = (CmdDevRequests)Request[BinaryPacket.DataIndex];
                Array.ConstrainedCopy(Request, 6, parser, 0, 4);
                int GotReqAddr = BitConverter.ToInt32(parser, 0);
                Array.Copy(Request, 10, parser, 0, 4);
                int GotSize = BitConverter.ToInt32(parser, 0);

                ReqAddr = GotReqAddr;
                DataSize = GotSize;


                //if requests is OK
                if (Status == (byte)CmdErrorReturn.NONE)
                {
                    //Check request
                    if (GotRequest == CmdDevRequests.JTAG_REQ_ALGO)
                    {
                        //Send a big chunk of ALGO
                        byte[] Chunk = new byte[GotSize];
                        // The device chooses offset and length; the image is sent exactly as it
                        // was loaded.
                        Array.Copy(Image.Algo, GotReqAddr, Chunk, 0, GotSize);
                        DevIo.TorridonBin_SendJtagAlgo(Chunk);
                        Req = CmdDevRequests.JTAG_REQ_ALGO;
                    }
                    else if (GotRequest == CmdDevRequests.JTAG_REQ_DATA)
                    {
                        byte[] Chunk = new byte[GotSize];
                        Array.Copy(Image.Data, GotReqAddr, Chunk, 0, GotSize);
                        DevIo.TorridonBin_SendJtagData(Chunk);
                        Req = CmdDevRequests.JTAG_REQ_DATA;
                    }
                    else if (GotRequest == CmdDevRequests.DEV_EXIT_MASTER)
                    {
                        // A non-zero address on exit carries the device's own result code, and it
                        // is passed through as a status even when it isn't a named member.
                        if (GotReqAddr == 0) Response = JtagReturnStatus.Complete;
                        else Response = (JtagReturnStatus)GotReqAddr;
                    }


                }
            }


            catch
            {
                Response = JtagReturnStatus.FailCrash;
            }//Main try

            // A request with a non-OK status byte is ignored and returns Continue, so the loop
            // keeps waiting.
            return Response;

        }//Respond to request



    }//Class JtagUSBProgrammer

}
