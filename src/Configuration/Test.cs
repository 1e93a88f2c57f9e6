/*
 * Exercises a tree-shaped configuration store through its path indexer, its key, value and node
 * collections, node find, create and remove, Clear, and XML save and load round trips. Each test
 * marked with the test attribute gets its store from CreateTreeConfigurationInstance, which always
 * points at one fixed file under local application data. Passing true deletes that file for an
 * empty start, and passing false reopens the file the same test has just saved, so that Load can
 * be checked. Check compares with Object.Equals after turning nodes into their names, and Items
 * turns an unordered collection into one sorted string. Tests that change the thread culture or
 * the current directory put it back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;

namespace BrilaZo.Configuration
{
	public class Test
	{
		/// <summary>
		/// Stored as an enum value and checked to come back as Digits.Eight; Check needs the same
		/// type, so an int 8 or the string "Eight" would fail.
		/// </summary>
		private enum Digits
		{
			Zero = 0,
			One = 1,
			Two = 2,
			Three = 3,
			Four = 4,
			Five = 5,
			Six = 6,
			Seven = 7,
			Eight = 8,
			Nine = 9
		}

		/// <summary>
		/// Every test gets its store from here. With deleteExistingFile true, the file left by an
		/// earlier test is removed first, so the test starts empty. An exception here fails the
		/// test with its real cause.
		/// </summary>
		private static TreeConfiguration CreateTreeConfigurationInstance(bool deleteExistingFile)
		{
			// The name is fixed, so every test shares this one file; reopening with false works
			// only because of that.
			string fileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
				+ Path.DirectorySeparatorChar + "TreeConfigurationTest.cfg";

			TreeConfiguration configuration = null;
			try
			{
				// With false the file is kept, so a following Load reads what the same test saved.
				if (deleteExistingFile && File.Exists(fileName))
					File.Delete(fileName);

				// The XmlConfiguration is returned as its base type; tests that need its Filename
				// cast it back.
				configuration = new XmlConfiguration(fileName, "MyApplication");
			}
			catch (Exception e)
			{
				// The message names the file, and the inner exception keeps the real cause.
				throw new Exception("Cannot create the store " + fileName, e);
			}

			return configuration;
		}

		/// <summary>
		/// Throws when actual is not equal to expected, with the same type. A node stands for its
		/// name, so a missing node (null) differs from any name.
		/// </summary>
		private static void Check(string what, object expected, object actual)
		{
			// FindNode results are compared by name, so the expected value is a string; a null
			// node stays null and matches only an expected null.
			if (actual is ConfigurationNode)
				actual = ((ConfigurationNode)actual).Name;
			// Object.Equals also needs the same type: expected 123 (Int32) against 123 (Int64)
			// fails with "expected 123 (Int32), got 123 (Int64)".
			if (!Object.Equals(expected, actual))
				throw new Exception(what + ": expected " + Show(expected) + ", got " + Show(actual));
		}

		private static string Show(object value)
		{
			// The type name is added so that values which print alike, such as 123 and "123", give
			// different messages.
			return (value == null) ? "null" : value + " (" + value.GetType().Name + ")";
		}

		/// <summary>
		/// Lists a collection's items (nodes by name) sorted, so that two collections compare in
		/// any order.
		/// </summary>
		private static string Items(ICollection items)
		{
			ArrayList list = new ArrayList();
			foreach (object item in items)
				list.Add(Show(item is ConfigurationNode ? ((ConfigurationNode)item).Name : item));
			// Ordinal sorting gives an order that does not depend on the culture: {"key2", "key1"}
			// becomes "key1 (String), key2 (String)".
			list.Sort(StringComparer.Ordinal);
			return String.Join(", ", (string[])list.ToArray(typeof(string)));
		}

		/// <summary>
		/// Cuts a date down to whole units of ticks, such as TimeSpan.TicksPerMinute.
		/// </summary>
		private static DateTime Truncate(DateTime date, long ticks)
		{
			// Removes the remainder below the unit: with TimeSpan.TicksPerMinute, 12:34:56.789
			// becomes 12:34:00. Parts smaller than the unit then have no effect on the comparison.
			return date.AddTicks(-(date.Ticks % ticks));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestPathSyntax()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			// The leading slash is optional when setting: both forms are used here.
			configuration["/node1/node2/key1"] = "1";
			configuration["node1/node2/key2"] = "2";
			configuration["rootkey1"] = "root1";
			configuration["/rootkey2"] = "root2";
			string[] paths = { "node1/node2/key1", "node1/node2/key2", "rootkey1", "rootkey2" };
			string[] values = { "1", "2", "root1", "root2" };
			// Each key is read both without and with the leading slash, so both forms must reach
			// the same key whichever form set it.
			for (int i = 0; i < paths.Length; i++)
			{
				Check(paths[i], values[i], configuration[paths[i]]);
				Check("/" + paths[i], values[i], configuration["/" + paths[i]]);
			}
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestEmptyPath()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/key1"] = "1";
			// Both "" and "/" name the root itself rather than a key.
			foreach (string path in new string[] { "", "/" })
			{
				try
				{
					configuration[path] = "x";
					// This exception is not an ArgumentException, so it is not caught and fails
					// the test.
					throw new Exception("Setting \"" + path + "\" did not throw");
				}
				catch (ArgumentException)
				{
				}
				// RemoveNode of the root must return false rather than empty the tree, which the
				// next checks confirm.
				Check("RemoveNode(\"" + path + "\")", false, configuration.RemoveNode(path));
			}
			Check("keys of /", 0, configuration.Keys["/"].Count);
			Check("/node1/key1", "1", configuration["/node1/key1"]);
			ConfigurationNode rootNode = configuration.FindNode("/");
			// Reference equality: creating the subnode "/" must give back the same node, not a new
			// child.
			Check("CreateSubNode(\"/\") gives the node itself", true, rootNode.CreateSubNode(new ConfigurationPath("/")) == rootNode);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestSetGetValue()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node/StringKey"] = "abc";
			// Several value types go in through the same indexer; each must come back with its own
			// type, since Check compares types.
			configuration["/node/IntKey"] = 123;
			configuration["/node/DoubleKey"] = 123.45678;
			configuration["/node/BooleanKey"] = true;
			DateTime now = DateTime.Now;
			configuration["/node/DateTimeKey"] = now;
			configuration["/node/EnumKey"] = Digits.Eight;
			Check("/node/StringKey", "abc", configuration["/node/StringKey"]);
			Check("/node/IntKey", 123, configuration["/node/IntKey"]);
			Check("/node/DoubleKey", 123.45678, configuration["/node/DoubleKey"]);
			Check("/node/BooleanKey", true, configuration["/node/BooleanKey"]);
			// Nothing is saved and reloaded here, so the date is compared exactly to the tick,
			// without Truncate.
			Check("/node/DateTimeKey", now, configuration["/node/DateTimeKey"]);
			Check("/node/EnumKey", Digits.Eight, configuration["/node/EnumKey"]);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestPathCaseInsensitivity()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/Node1/Node2/Key"] = "abc";
			// Node and key names are matched regardless of case.
			Check("/node1/NODE2/key", "abc", configuration["/node1/NODE2/key"]);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestUnknownKey()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			// Setting null on a path that does not exist must not throw, and the read gives null.
			configuration["/NonExistingNode/ThisKeyShouldNotExist"] = null;
			Check("/NonExistingNode/ThisKeyShouldNotExist", null, configuration["/NonExistingNode/ThisKeyShouldNotExist"]);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestEnumerateKeys()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);

			// Enumerating a missing path must not throw; each item is cast to string, so an item
			// of another type would throw InvalidCastException.
			foreach (object item in configuration.Keys["/NonExistingNode1/NonExistingNode2"])
			{
				string key = (string)item;
			}
			Check("keys of a missing path", 0, configuration.Keys["/NonExistingNode1/NonExistingNode2"].Count);

			configuration["/node1/node2/key1"] = "abcdef";
			configuration["/node1/node2/key2"] = 123;
			configuration["/node1/node2/key3"] = true;

			ICollection keys = configuration.Keys["/node1/node2"];
			string[] keyArray = new string[keys.Count];
			// CopyTo into an array sized by Count checks that Count and CopyTo agree.
			keys.CopyTo(keyArray, 0);
			Check("keys of /node1/node2", Items(new string[] { "key1", "key2", "key3" }), Items(keyArray));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestEnumerateValues()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);

			foreach (object value in configuration.Values["/NonExistingNode1/NonExistingNode2"])
			{
			}
			Check("values of a missing path", 0, configuration.Values["/NonExistingNode1/NonExistingNode2"].Count);

			configuration["/node1/node2/key1"] = "abcdef";
			configuration["/node1/node2/key2"] = 123;
			DateTime now = DateTime.Now;
			configuration["/node1/node2/key3"] = now;

			ICollection values = configuration.Values["/node1/node2"];
			object[] valueArray = new object[values.Count];
			values.CopyTo(valueArray, 0);
			// The DateTime is compared as its ToString text, which in the general format holds no
			// fraction of a second.
			Check("values of /node1/node2", Items(new object[] { "abcdef", 123, now }), Items(valueArray));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestEnumerateSubNodes()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);

			foreach (object item in configuration.Nodes["/NonExistingNode1/NonExistingNode2"])
			{
				// Each item of Nodes must be a ConfigurationNode, or the cast throws.
				ConfigurationNode node = (ConfigurationNode)item;
			}
			Check("nodes of a missing path", 0, configuration.Nodes["/NonExistingNode1/NonExistingNode2"].Count);

			configuration["/node1/node2/key1"] = "abc";
			configuration["/node1/node2/key2"] = 123;
			configuration["/node1/node3/key1"] = DateTime.Now;
			configuration["/node1/node4/node5/node6/key1"] = true;

			// Only direct children of node1 are listed: node5 and node6 under node4 are not.
			ICollection nodes = configuration.Nodes["/node1"];
			ConfigurationNode[] nodeArray = new ConfigurationNode[nodes.Count];
			nodes.CopyTo(nodeArray, 0);

			StringCollection nodeNames = new StringCollection();
			foreach (ConfigurationNode node in nodeArray)
				nodeNames.Add(node.Name);
			Check("nodes of /node1", Items(new string[] { "node2", "node3", "node4" }), Items(nodeNames));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestDynamicStructure()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["node1/key1"] = "abc";

			// CreateSubNode is called on node1, not on the root, so the root's node collection
			// being enumerated does not change during the loop.
			foreach (ConfigurationNode node in configuration.Nodes["/"])
			{
				if (node.Name == "node1")
				{
					// The path is relative to node1, so it creates /node1/node2/node3, with node3
					// holding no keys.
					ConfigurationPath path = new ConfigurationPath("node2/node3");
					node.CreateSubNode(path);
				}
			}

			Check("/node1/node2", "node2", configuration.FindNode("/node1/node2"));
			Check("/node1/node2/node3", "node3", configuration.FindNode("/node1/node2/node3"));
			// Save must also succeed with a node that has neither keys nor subnodes.
			Check("Save", true, configuration.Save());
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestFindNode()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/node2/node3/node4/key1"] = "find";
			Check("/node1/node2/node3", "node3", configuration.FindNode("/node1/node2/node3"));
			Check("/node1/node2/node3/node4", "node4", configuration.FindNode("/node1/node2/node3/node4"));
			// A missing path gives null; FindNode does not create the nodes.
			Check("/node5/node6/node7/node8", null, configuration.FindNode("/node5/node6/node7/node8"));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestRemoveNode()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/node2/node3/node4/key1"] = "delete me";
			// Removing node3 removes its whole subtree, so node4 goes too, while its parent node2
			// stays.
			Check("RemoveNode /node1/node2/node3", true, configuration.RemoveNode("/node1/node2/node3"));
			Check("/node1/node2/node3", null, configuration.FindNode("/node1/node2/node3"));
			Check("/node1/node2/node3/node4", null, configuration.FindNode("/node1/node2/node3/node4"));
			Check("/node1/node2", "node2", configuration.FindNode("/node1/node2"));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestRemoveMissingNode()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/key1"] = "1";
			// Removing a missing child returns false and leaves node1 in place, so the next
			// removal still finds it.
			Check("RemoveNode /node1/missing", false, configuration.RemoveNode("/node1/missing"));
			Check("RemoveNode /node1", true, configuration.RemoveNode("/node1"));
			Check("/node1", null, configuration.FindNode("/node1"));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestRemoveKey()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/node2/node3/node4/key1"] = "One";
			configuration["/node1/node2/node3/node4/key2"] = 2;
			configuration["/node1/node2/node3/node4/key3"] = false;
			// Setting a key to null removes it: only key1 and key3 are left.
			configuration["/node1/node2/node3/node4/key2"] = null;
			ICollection keys = configuration.Keys["/node1/node2/node3/node4"];
			Check("keys of node4", Items(new string[] { "key1", "key3" }), Items(keys));
			// node4 is still there after one of its keys is removed.
			Check("/node1/node2/node3/node4", "node4", configuration.FindNode("/node1/node2/node3/node4"));
			configuration["/node1/node2/node3/node4/key1"] = null;
			configuration["/node1/node2/node3/node4/key3"] = null;
			// Once all keys are set to null, none is listed.
			Check("keys of node4 at last", 0, configuration.Keys["/node1/node2/node3/node4"].Count);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestClear()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["/node1/node2/node3/node4/key1"] = "One";
			configuration["/node1/node2/node3/node4/key2"] = 2;
			configuration["/node1/node2/node3/node4/key3"] = true;
			configuration["/node1/node2/key1"] = "abcdef";
			configuration["/node1/node2/key2"] = 123;
			configuration["/node2/node3/key1"] = DateTime.Now;
			configuration["/node3/node5/node6/node7/key1"] = "hi!";
			configuration["/rootkey1"] = 1;
			configuration["/rootkey2"] = "two";

			ICollection nodes = configuration.Nodes["/"];
			ICollection keys = configuration.Keys["/"];
			ICollection values = configuration.Values["/"];
			Check("nodes of /", Items(new string[] { "node1", "node2", "node3" }), Items(nodes));
			Check("keys of /", Items(new string[] { "rootkey1", "rootkey2" }), Items(keys));
			Check("values of /", Items(new object[] { 1, "two" }), Items(values));

			configuration.Clear();

			nodes = configuration.Nodes["/"];
			keys = configuration.Keys["/"];
			values = configuration.Values["/"];
			// Counts are never negative, so a sum of zero means each of the three is zero.
			Check("nodes, keys and values of / after Clear", 0, nodes.Count + keys.Count + values.Count);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestCustomTypeConverter()
		{
			XmlConfiguration configuration = (XmlConfiguration)CreateTreeConfigurationInstance(true);
			BrilaZo.CustomTypeConverters.MyClass myClass =
				new BrilaZo.CustomTypeConverters.MyClass("text", 123, DateTime.Now);
			configuration["/MyClassSetting"] = myClass;
			configuration.Save();

			// Reopened with false, so the file just saved is kept and loaded.
			configuration = (XmlConfiguration)CreateTreeConfigurationInstance(false);
			Check("Load", true, configuration.Load());
			BrilaZo.CustomTypeConverters.MyClass loadedMyClass =
				(BrilaZo.CustomTypeConverters.MyClass)configuration["/MyClassSetting"];
			Check("/MyClassSetting loaded", true, loadedMyClass != null);
			Check("MyClass.Text", myClass.Text, loadedMyClass.Text);
			Check("MyClass.Number", myClass.Number, loadedMyClass.Number);
			// Dates are compared to whole seconds only.
			Check("MyClass.Date", Truncate(myClass.Date, TimeSpan.TicksPerSecond), Truncate(loadedMyClass.Date, TimeSpan.TicksPerSecond));
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestCustomTypeConverterComma()
		{
			XmlConfiguration configuration = (XmlConfiguration)CreateTreeConfigurationInstance(true);
			// Text holding a comma must come back unchanged after save and load.
			configuration["/MyClassSetting"] = new BrilaZo.CustomTypeConverters.MyClass("a,b", 1, DateTime.Now);
			Check("Save", true, configuration.Save());
			configuration = (XmlConfiguration)CreateTreeConfigurationInstance(false);
			Check("Load", true, configuration.Load());
			Check("MyClass.Text", "a,b", ((BrilaZo.CustomTypeConverters.MyClass)configuration["/MyClassSetting"]).Text);
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestCustomTypeConverterCulture()
		{
			// The culture is restored in finally, so later tests do not run under de-DE or fr-FR
			// even when a check fails.
			CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// Saved in en-US, the configuration's culture, while the current culture is de-DE,
				// and loaded while it is fr-FR.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				XmlConfiguration configuration = (XmlConfiguration)CreateTreeConfigurationInstance(true);
				configuration.Culture = "en-US";
				// The date has no fraction of a second, so it is compared exactly after reload,
				// without Truncate.
				DateTime date = new DateTime(2020, 1, 2, 3, 4, 5);
				configuration["/MyClassSetting"] = new BrilaZo.CustomTypeConverters.MyClass("text", 1, date);
				Check("Save", true, configuration.Save());
				// Loaded under a third culture, differing from both the saving culture and the
				// configuration's culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
				configuration = (XmlConfiguration)CreateTreeConfigurationInstance(false);
				Check("Load", true, configuration.Load());
				Check("MyClass.Date", date, ((BrilaZo.CustomTypeConverters.MyClass)configuration["/MyClassSetting"]).Date);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestLoadSave()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			configuration["rootkey1"] = "root1";
			configuration["/rootkey2"] = "root2";
			configuration["/node1/node2/key1"] = "abc";
			configuration["/node1/node2/key2"] = 123;
			DateTime now = DateTime.Now;
			configuration["/node1/node2/key3"] = now;
			configuration["/node1/node3/key1"] = true;
			configuration["/node1/node4/node5/node6/key1"] = "hi!";
			configuration["/node1/node4/node7/node8/key1"] = 123.4567;
			configuration["/node9/key1"] = Digits.Eight;
			// node10 holds only the empty node11, so it is saved as a Node element with no children,
			// before node9's key1.
			configuration.FindNode("/node9").CreateSubNode(new ConfigurationPath("node10/node11"));
			// A Color and a Font also go through save and load.
			configuration["/Colors/Foreground"] = SystemColors.WindowText;
			Font font = new Font("Tahoma", 12f, FontStyle.Bold);
			configuration["/Font"] = font;
			configuration.Save();

			// Reopened with false, so Load reads the file just saved.
			configuration = CreateTreeConfigurationInstance(false);
			Check("Load", true, configuration.Load());
			DateTime loadedDate = (DateTime)configuration["/node1/node2/key3"];
			// Dates are compared to whole minutes only.
			Check("/node1/node2/key3", Truncate(now, TimeSpan.TicksPerMinute), Truncate(loadedDate, TimeSpan.TicksPerMinute));
			ICollection keys = configuration.Keys["/node1/node2"];
			ICollection nodes = configuration.Nodes["/node1"];
			Font loadedFont = (Font)configuration["/Font"];
			Check("rootkey1", "root1", configuration["rootkey1"]);
			Check("/rootkey2", "root2", configuration["/rootkey2"]);
			Check("/node1/node2/key1", "abc", configuration["/node1/node2/key1"]);
			Check("/node1/node2/key2", 123, configuration["/node1/node2/key2"]);
			Check("/node1/node3/key1", true, configuration["/node1/node3/key1"]);
			Check("/node1/node4/node5/node6/key1", "hi!", configuration["/node1/node4/node5/node6/key1"]);
			Check("/node1/node4/node7/node8/key1", 123.4567, configuration["/node1/node4/node7/node8/key1"]);
			Check("/node9/key1", Digits.Eight, configuration["/node9/key1"]);
			Check("/Colors/Foreground", SystemColors.WindowText, configuration["/Colors/Foreground"]);
			// Font.Equals compares the font's properties, so a loaded copy can equal the original.
			Check("/Font", font, loadedFont);
			Check("keys of /node1/node2", Items(new string[] { "key1", "key2", "key3" }), Items(keys));
			Check("nodes of /node1", Items(new string[] { "node2", "node3", "node4" }), Items(nodes));
			// Both fonts are disposed once every check has passed.
			font.Dispose();
			loadedFont.Dispose();
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestSaveInCurrentFolder()
		{
			string folder = Environment.CurrentDirectory;
			// A bare file name resolves against the current directory, so the file is saved in the
			// temporary folder.
			Environment.CurrentDirectory = Path.GetTempPath();
			try
			{
				// File.Delete does not throw when the file is missing, so the first run needs no
				// Exists check.
				File.Delete("TreeConfigurationTest.cfg");
				XmlConfiguration configuration = new XmlConfiguration("TreeConfigurationTest.cfg", "MyApplication");
				configuration["key1"] = "abc";
				Check("Save", true, configuration.Save());
				Check("TreeConfigurationTest.cfg saved", true, File.Exists("TreeConfigurationTest.cfg"));
				File.Delete("TreeConfigurationTest.cfg");
			}
			finally
			{
				// Restored even when a check fails, so later tests see the original directory.
				Environment.CurrentDirectory = folder;
			}
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestLoadOtherXml()
		{
			XmlConfiguration configuration = (XmlConfiguration)CreateTreeConfigurationInstance(true);
			// One document has a root other than Configuration, the other has a Configuration root
			// in a namespace with an unknown child; Load must return false for both.
			string[] files = { "<Other><x/></Other>",
				"<Configuration xmlns='urn:xmlns:brilazo-com:configuration'><x/></Configuration>" };
			foreach (string xml in files)
			{
				// Overwrites the store's own file, so Load reads exactly this text.
				File.WriteAllText(configuration.Filename, xml);
				// Starts true, so only a Load that actually returns false passes the second check.
				bool loaded = true;
				// Load runs on its own thread, so that a Load that never returns fails the test.
				Thread thread = new Thread(delegate() { loaded = configuration.Load(); });
				// A background thread does not keep the process alive if Load never returns.
				thread.IsBackground = true;
				thread.Start();
				// Join returns false when the thread is still running after 10000 ms.
				Check("Load of " + xml + " returned", true, thread.Join(10000));
				Check("Load of " + xml, false, loaded);
			}
		}

		[BrilaZo.UnitTest.TestMethod]
		public static void TestCulture()
		{
			TreeConfiguration configuration = CreateTreeConfigurationInstance(true);
			float number = 123.456f;
			DateTime date = DateTime.Now;

			// The root culture is set before any value is written.
			configuration.Culture = "fr-FR";
			ConfigurationNode rootNode = configuration.FindNode("/");
			configuration["french/number"] = number;
			configuration["french/date"] = date;

			ConfigurationPath path = new ConfigurationPath("southafrican");
			ConfigurationNode southAfricanNode = rootNode.CreateSubNode(path);
			southAfricanNode["number"] = number;
			southAfricanNode["date"] = date;
			// The node's culture is set after its values are stored; after reload both values must
			// come back equal, and the culture must read back as af-ZA.
			southAfricanNode.Culture = "af-ZA";
			configuration.Save();

			configuration = CreateTreeConfigurationInstance(false);
			Check("Load", true, configuration.Load());
			// number is a float, so the loaded value must be a Single too, compared exactly.
			Check("/french/number", number, configuration["/french/number"]);
			Check("/southafrican/number", number, configuration["/southafrican/number"]);
			DateTime frenchDate = (DateTime)configuration["/french/date"];
			DateTime southAfricanDate = (DateTime)configuration["/southafrican/date"];
			Check("/french/date", Truncate(date, TimeSpan.TicksPerMinute), Truncate(frenchDate, TimeSpan.TicksPerMinute));
			Check("/southafrican/date", Truncate(date, TimeSpan.TicksPerMinute), Truncate(southAfricanDate, TimeSpan.TicksPerMinute));
			// The root's culture is saved and loaded along with the values.
			Check("culture of the root", "fr-FR", configuration.Culture);
			Check("culture of southafrican", "af-ZA", configuration.FindNode("/southafrican").Culture);
		}
	}
}
