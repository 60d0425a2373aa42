using System;
using System.IO;
using app2.contextContr;
using storageUtils;
using Xunit;

// ControllContext and AppContext are singletons: the tests share them and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace app2.Tests
{
    /// <summary>
    /// Starts the program's context the way Main does, once per test run, without the login form.
    /// </summary>
    static class TestApp
    {
        static bool started;

        /// <summary>Folder the RF adapter stand-in reads its meter files from.</summary>
        public static readonly string MetersDir = Path.Combine(Path.GetTempPath(), "app2_meters_" + Guid.NewGuid().ToString("N"));

        public static ControllContext Start()
        {
            if (!started)
            {
                Directory.CreateDirectory(MetersDir);
                // The adapter stand-in answers on this port, so detection at start finds it.
                Environment.SetEnvironmentVariable("REDAS_STUB_METERS", MetersDir);
                Environment.SetEnvironmentVariable("REDAS_STUB_PORT", "COM7");
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                ControllContext.setCurrentWorkingDirectory();
                FileUtilsLib.prepareLogStructure();
                ControllContext.InstanceCC.initControllContext();
                started = true;
            }
            return ControllContext.InstanceCC;
        }
    }
}
