using System;
using System.Reflection;
using BrilaZo.UnitTest;

namespace BrilaZo.Tests
{
    /// <summary>
    /// Checks TestRunner's rules by running it on this assembly: of the methods below, only the
    /// static, parameterless one marked [TestMethod] may run, and what it throws reaches the caller.
    /// </summary>
    public class TestRunnerTest
    {
        private static string s_ran = String.Empty;
        private static bool s_throw;

        [TestMethod]
        private static void Marked()
        {
            s_ran += " Marked";
            if (s_throw)
                throw new ApplicationException("Marked threw");
        }

        [TestMethod]
        private static void MarkedWithParameter(int i)
        {
            s_ran += " MarkedWithParameter";
        }

        [TestMethod]
        private void MarkedInstance()
        {
            s_ran += " MarkedInstance";
        }

        private static void Unmarked()
        {
            s_ran += " Unmarked";
        }

        public static void Run()
        {
            Assembly asm = typeof(TestRunnerTest).Assembly;
            new TestRunner().RunAllTests(asm);
            if (s_ran != " Marked")
                throw new Exception("TestRunner ran" + s_ran + " instead of Marked alone");
            s_throw = true;
            try
            {
                new TestRunner().RunAllTests(asm);
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException is ApplicationException && e.InnerException.Message == "Marked threw")
                    return;
            }
            throw new Exception("TestRunner did not pass on what a marked method threw");
        }
    }
}
