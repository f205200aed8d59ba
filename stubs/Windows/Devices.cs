// Stand-in for the Windows Runtime's device and package information. Devices are not rebuilt:
// the hardware token is derived from this machine's name, the device list is empty, and the
// package version is the running program's assembly version.
using global::System.Collections.Generic;
using global::System.Reflection;
using global::System.Security.Cryptography;
using global::System.Text;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.System.Profile
{
    public sealed class HardwareToken
    {
        internal HardwareToken(IBuffer id)
        {
            Id = id;
        }

        public IBuffer Id { get; private set; }
    }

    public static class HardwareIdentification
    {
        public static HardwareToken GetPackageSpecificToken(IBuffer nonce)
        {
            string machine = global::System.Environment.MachineName;
            // The nonce is ignored here, and the token has only an Id. The Windows Runtime token
            // also carries a Signature and a Certificate, and it uses the nonce for the signature.
            return new HardwareToken(new ByteBuffer(SHA256.HashData(Encoding.UTF8.GetBytes(machine))));
        }
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        All
    }

    public sealed class DeviceInformation
    {
        private DeviceInformation()
        {
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(DeviceClass deviceClass)
        {
            return global::System.WindowsRuntimeSystemExtensions.AsAsyncOperation(Task.FromResult(new DeviceInformationCollection()));
        }
    }

    public sealed class DeviceInformationCollection : List<DeviceInformation>
    {
    }
}

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        internal PackageId()
        {
        }

        public PackageVersion Version
        {
            get
            {
                global::System.Version version = (Assembly.GetEntryAssembly() ?? typeof(PackageId).Assembly).GetName().Version;
                return new PackageVersion
                {
                    Major = (ushort)version.Major,
                    Minor = (ushort)version.Minor,
                    Build = (ushort)version.Build,
                    Revision = (ushort)version.Revision
                };
            }
        }
    }

    public sealed class Package
    {
        private static readonly Package s_Current = new Package();

        private Package()
        {
            Id = new PackageId();
        }

        public static Package Current
        {
            get { return s_Current; }
        }

        public PackageId Id { get; private set; }
    }
}
