/*
 * Leaves the assembly-level setup and cleanup hooks empty; the single test builds a GoogleDrive
 * named "test" and waits synchronously for testc to finish.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NetworkLayer.Utilitaires;

namespace NetworkLayer.Utilitaires
{
    [TestClass]
    public class TestAPIGoogle
    {
        [AssemblyInitialize()]
        static public void Classinit(TestContext context)
        {
        }

        [AssemblyCleanup()]
        static public void EndTest()
        {     
        }

        [TestMethod]
        public void Test1()
        {
            GoogleDrive DD = new GoogleDrive("test");
            // GetAwaiter().GetResult() blocks until the task completes and rethrows its exception
            // unwrapped, so the test fails on that error.
            DD.testc().GetAwaiter().GetResult();
        }
    }
}
