/*
 * Lists bootload file kinds and target pages; both default to None, value 0.
 */
using System;
using System.Runtime;

namespace Torridon_Updater_2
{
    enum BootloadFileType
    {
        None,
        Firmware,
        CPLD
    }

    enum BootloadTargetPage
    {
        None,
        Module,
        Array
    }

}
