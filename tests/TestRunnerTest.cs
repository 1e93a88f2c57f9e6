/*
 * Runs TestRunner three times over this assembly and uses the static flags to steer the marked
 * methods between runs. On the first run everything passes, and the names collected must be
 * exactly the static, parameterless marked methods. On the second run Marked throws, and the
 * runner must pass that on wrapped. On the third run MarkedReturningBool returns false, and the
 * runner must report it by name.
 */
using System;
using System.Reflection;
using BrilaZo.UnitTest;

namespace BrilaZo.Tests
{
    /// <summary>
    /// Checks TestRunner's rules by running it on this assembly: of the methods below, only the
    /// static, parameterless ones marked [TestMethod] may run, and what one throws, or a false
    /// result, reaches the caller.
    /// </summary>
    public class TestRunnerTest
    {
        /// <summary>
        /// Each call appends a space and its name. The field is never reset, so only the first
        /// run's check reads it.
        /// </summary>
        private static string s_ran = String.Empty;
        private static bool s_throw;
        private static bool s_returnFalse;

        [TestMethod]
        private static void Marked()
        {
            s_ran += " Marked";
            if (s_throw)
                throw new ApplicationException("Marked threw");
        }

        [TestMethod]
        private static bool MarkedReturningBool()
        {
            s_ran += " MarkedReturningBool";
            return !s_returnFalse;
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

        /// <summary>
        /// Returns whatever the runner threw, or null, so Run can judge each pass.
        /// </summary>
        private static Exception RunAllTests()
        {
            try
            {
                new TestRunner().RunAllTests(typeof(TestRunnerTest).Assembly);
            }
            catch (Exception e)
            {
                return e;
            }
            return null;
        }

        public static void Run()
        {
            Exception e = RunAllTests();
            if (e != null)
                throw new Exception("TestRunner failed on passing methods", e);
            // Trim drops the leading space, and sorting makes the check independent of the order
            // the runner visits methods.
            string[] ran = s_ran.Trim().Split(' ');
            Array.Sort(ran, StringComparer.Ordinal);
            if (String.Join(" ", ran) != "Marked MarkedReturningBool")
                throw new Exception("TestRunner ran" + s_ran + " instead of Marked and MarkedReturningBool");
            s_throw = true;
            e = RunAllTests();
            // A null result also fails here, because the is-test is false for null.
            if (!(e is TargetInvocationException) || e.InnerException.Message != "Marked threw")
                throw new Exception("TestRunner did not pass on what a marked method threw", e);
            // Cleared so that only the false result can make the third run fail.
            s_throw = false;
            s_returnFalse = true;
            e = RunAllTests();
            if (e == null || e.Message.IndexOf("MarkedReturningBool") < 0)
                throw new Exception("TestRunner did not report a marked method's false result", e);
        }
    }
}
