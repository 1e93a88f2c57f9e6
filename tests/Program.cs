using System;
using System.Diagnostics;
using System.Reflection;
using BrilaZo.UnitTest;

namespace BrilaZo.Tests
{
    /// <summary>
    /// Checks TestRunner's rules, then runs the [TestMethod]s of the TreeConfiguration assembly
    /// (Test.cs) through it. Exits non-zero at the first test that throws.
    /// </summary>
    public class Program
    {
        public static int Main()
        {
            Assembly asm = typeof(BrilaZo.Configuration.TreeConfiguration).Assembly;
            try
            {
                TestRunnerTest.Run();
                new TestRunner().RunAllTests(asm);
            }
            catch (Exception e)
            {
                Exception cause = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
                Console.WriteLine("FAILED: " + TestName(cause));
                Console.WriteLine(cause);
                return 1;
            }
            Console.WriteLine("tests: " + CountTests(asm) + " passed, 0 failed");
            return 0;
        }

        /// <summary>
        /// Gets the name of the [TestMethod] that the exception passed through, else its message.
        /// </summary>
        private static string TestName(Exception e)
        {
            foreach (StackFrame frame in new StackTrace(e).GetFrames() ?? new StackFrame[0])
            {
                MethodBase method = frame.GetMethod();
                if (method != null && method.IsDefined(typeof(TestMethodAttribute), false))
                    return method.DeclaringType.FullName + "." + method.Name;
            }
            return e.Message;
        }

        /// <summary>
        /// Counts the static parameterless [TestMethod]s, the ones TestRunner runs.
        /// </summary>
        private static int CountTests(Assembly asm)
        {
            int count = 0;
            foreach (Type type in asm.GetTypes())
                foreach (MethodInfo mi in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (mi.IsDefined(typeof(TestMethodAttribute), false) && mi.GetParameters().Length == 0)
                        count++;
            return count;
        }
    }
}
