/*
 * Finds static, parameterless methods marked with TestMethodAttribute in an assembly and invokes
 * them, treating a false result from a bool-returning test as a failure. RunAllTests walks each
 * module's global methods and each type's static methods, and ExecuteTestMethods filters and runs
 * them in the order reflection returns them.
 */
using System;
using System.Reflection;

namespace BrilaZo.UnitTest
{
    [AttributeUsage(AttributeTargets.Method, Inherited=true, AllowMultiple=false)]
    public class TestMethodAttribute : Attribute
    {
        public TestMethodAttribute()
        {
        }
    }

    public class TestRunner
    {

        public TestRunner()
        {
        }

        public void RunAllTests()
        {
            // With no argument, the assembly searched is the one that contains TestRunner.
            RunAllTests(typeof (TestRunner).Module.Assembly);
        }
        public void RunAllTests(Assembly asm)
        {
            if(asm == null)
                return;
            foreach (Module module in asm.GetModules())
            {
                MethodInfo[] moduleMethods = module.GetMethods();
                if(moduleMethods.Length > 0)
                    ExecuteTestMethods(moduleMethods);
                foreach(Type type in module.GetTypes())
                {
                    // Without FlattenHierarchy only static methods declared on the type are
                    // listed, so instance methods are never run even when marked.
                    MethodInfo[] methodList = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if(methodList.Length > 0)
                        ExecuteTestMethods(methodList);
                }
            }
        }

        private static bool IsTestMethod (MemberInfo mi)
        {
            // Only methods marked with the TestMethodAttribute are test methods
            object[] attributeList = mi.GetCustomAttributes (typeof (TestMethodAttribute), false);
            // AllowMultiple=false means a method carries at most one such attribute, so a count of
            // one means the method is marked.
            return (attributeList.Length == 1);
        }

        private static void ExecuteTestMethods (MethodInfo[] methodList)
        {
            foreach(MethodInfo mi in methodList)
            {
                if(IsTestMethod(mi))
                {
                    ParameterInfo[] paramList = mi.GetParameters();
                    // Marked methods that take parameters are skipped; the rest are invoked with a
                    // null target, which works because only static methods reach here.
                    if(paramList.Length == 0)
                    {
                        if(mi.ReturnType == typeof(bool))
                        {
                            // A false result surfaces as an exception, as a test's own exceptions
                            // do, and stops the run.
                            bool bSuccess = (bool)mi.Invoke (null, null);
                            if(!bSuccess)
                                throw new Exception("Test method " + mi.DeclaringType + "." + mi.Name + " returned false");
                        }
                        else
                            mi.Invoke (null, null);
                    }
                }
            }
        }
    }
}
