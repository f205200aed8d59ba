/*
 * Public enum of game rating values. None is the zero default, followed by seven ratings in
 * declared order.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    public enum GameRating
    {
        None,
        EarlyChildhood,
        E,
        E10,
        T,
        M,
        AO,
        RP
    }
}
