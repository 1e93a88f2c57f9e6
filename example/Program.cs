using System;
using System.IO;
using BrilaZo.Configuration;

namespace BrilaZo.Example
{
    /// <summary>
    /// Usage: Example settings-file [PATH=VALUE ...]. Loads the file when it exists, sets each
    /// PATH to VALUE as a string (an empty VALUE removes the key), saves and prints the tree.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example <settings file> [PATH=VALUE ...]");
                return 2;
            }
            XmlConfiguration configuration = new XmlConfiguration(args[0], "Settings");
            if (File.Exists(args[0]) && !configuration.Load())
            {
                Console.WriteLine("Cannot load " + args[0]);
                return 1;
            }
            try
            {
                for (int i = 1; i < args.Length; i++)
                {
                    int equals = args[i].IndexOf('=');
                    if (equals < 0)
                        throw new ArgumentException("Expected PATH=VALUE: " + args[i]);
                    string value = args[i].Substring(equals + 1);
                    configuration[args[i].Substring(0, equals)] = (value.Length > 0) ? value : null;
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            if (!configuration.Save())
            {
                Console.WriteLine("Cannot save " + args[0]);
                return 1;
            }
            Print(configuration.FindNode("/"), String.Empty);
            return 0;
        }

        /// <summary>
        /// Prints a node with its keys and values, then its subnodes one level deeper.
        /// </summary>
        private static void Print(ConfigurationNode node, string indent)
        {
            Console.WriteLine(indent + node.Name + "/");
            foreach (string key in node.Keys)
                Console.WriteLine(indent + "  " + key + " = " + node[key]);
            foreach (ConfigurationNode subNode in node.Nodes)
                Print(subNode, indent + "  ");
        }
    }
}
