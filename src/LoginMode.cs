/*
 * Login modes; XML serialization writes "0" and "1" instead of names.
 */
using System;
using System.Xml.Serialization;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    internal enum LoginMode
    {
        [XmlEnum("0")] Login,
        [XmlEnum("1")] Connect
    }
}
