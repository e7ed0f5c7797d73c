/*
 * Declares bootloader calls to run code, erase a device and program it, reporting progress.
 */
using System;
using Renmeza.Support.Progress;

namespace Renmeza.Torridon.Bootload
{
    interface IUsbBootloader
    {

        bool ExecuteCode();

        bool EraseDevice(ProgressUpdateInfo Progress);

        bool ProgramDevice(ProgressUpdateInfo Progress);

    }
}
