/*
 * Public enums for follow relations and feature states. Their member names match the internal
 * InternalFollowState and ServiceState, but these carry no XmlEnum mappings.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    public enum FollowState
    {
        None,
        FollowPlayer,
        FollowMe,
        Friends
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    public enum FeatureStates
    {
        Start,
        Active,
        Close,
        TimeOut,
        Shutdown
    }
}
