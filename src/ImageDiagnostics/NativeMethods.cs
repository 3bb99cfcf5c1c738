using System.Runtime.InteropServices;

using System.Text;



namespace ImageDiagnostics {

    internal static class NativeMethods {

        /// <summary>kernel32; off Windows the call throws, and its caller catches that.</summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]

        [return: MarshalAs(UnmanagedType.Bool)]

        internal static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize, out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

    }

}
