/*
 * Request states set to 1, 2, 4 and 8, each a separate bit.
 */
using System;
using System.Xml.Serialization;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum RequestState
    {
        NotRequest = 1,
        RequestSucceed,
        RequestFailed = 4,
        IsRequesting = 8
    }
}
