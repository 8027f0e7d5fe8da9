using System;
using System.IO;
using System.Linq;

namespace Cryoprison
{
    /// <summary>
    /// Stands in for Cryoprison's Factory, Environment and jailbreak detector, with the Android detector's
    /// check for su binaries: the device counts as rooted when one of them is found in the places rooting
    /// tools install it. Android is Linux, so the detector works wherever that file layout applies.
    /// </summary>
    public static class Factory
    {
        public static bool IsSupported => OperatingSystem.IsAndroid() || OperatingSystem.IsLinux();

        public static Environment CreateEnvironment() => new Environment();

        /// <summary>
        /// A simulator-friendly detector reports no jailbreak on a simulator (an emulator), where su is
        /// part of the image; null means not simulator-friendly.
        /// </summary>
        public static IJailbreakDetector CreateJailbreakDetector(Environment env, bool? simulatorFriendly)
        {
            return new JailbreakDetector(env, simulatorFriendly ?? false);
        }
    }

    /// <summary>
    /// The device the detector runs on. An Android emulator is known by its qemu devices and tools.
    /// </summary>
    public class Environment
    {
        static readonly string[] EmulatorFiles =
        {
            "/dev/qemu_pipe",
            "/dev/goldfish_pipe",
            "/system/bin/qemu-props",
        };

        public bool IsSimulator => EmulatorFiles.Any(File.Exists);
    }

    public interface IJailbreakDetector
    {
        bool IsJailbroken { get; }
    }

    class JailbreakDetector : IJailbreakDetector
    {
        static readonly string[] SuPaths =
        {
            "/system/app/Superuser.apk",
            "/sbin/su",
            "/system/bin/su",
            "/system/xbin/su",
            "/data/local/xbin/su",
            "/data/local/bin/su",
            "/system/sd/xbin/su",
            "/system/bin/failsafe/su",
            "/data/local/su",
            "/su/bin/su",
        };

        readonly Environment environment;
        readonly bool simulatorFriendly;

        public JailbreakDetector(Environment environment, bool simulatorFriendly)
        {
            this.environment = environment;
            this.simulatorFriendly = simulatorFriendly;
        }

        public bool IsJailbroken => !(simulatorFriendly && environment.IsSimulator) && SuPaths.Any(File.Exists);
    }
}
