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

        public static ControllContext Start()
        {
            if (!started)
            {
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
