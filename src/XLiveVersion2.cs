/*
 * Reports two version strings. One is the app package version, read from the package identity. The
 * other is this class's assembly version, parsed out of the assembly's full display name.
 */
using System.Reflection;
using Windows.ApplicationModel;

namespace ElviRix
{
    /// <remarks>此类不可继承</remarks>
    [Windows.Foundation.Metadata.Version(589826U)]
    [Windows.Foundation.Metadata.Activatable(589826U)]
    [Windows.Foundation.Metadata.Static(typeof(IXLiveVersionStatic), 589826U)]
    internal sealed class XLiveVersion2 : IXLiveVersionClass
    {
        /// <summary>
        /// 获取软件的版本信息
        /// </summary>
        public static string GetPackageVersion()
        {
            PackageVersion version = Package.Current.Id.Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        /// <summary>
        /// 获取内部数据版本
        /// </summary>
        public static string GetVersion()
        {
            string assemblyName = typeof (XLiveVersion2).GetTypeInfo().Assembly.FullName;
            // The parsing needs the full name to contain "Version=" with a comma somewhere after
            // it, as assembly display names do.
            int versionBegin = assemblyName.IndexOf("Version=");
            int versionEnd = assemblyName.IndexOf(",", versionBegin);
            // 8 is the length of "Version=", so the substring runs from just after it to the next
            // comma: "Name, Version=a.b.c.d, Culture=neutral" gives "a.b.c.d".
            return assemblyName.Substring(versionBegin + 8, versionEnd - versionBegin - 8);
        }
    }
}
