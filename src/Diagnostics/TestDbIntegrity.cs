/*
 * Finds every BatchTest subclass in the first module of the executing assembly except this one,
 * creates each through its parameterless constructor, gives it this test's connection and runs
 * them in the order found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
	/// <summary>
	/// Runs every other batch test found in this assembly against the database connection.
	/// </summary>
	internal class TestDbIntegrity : BatchTest
	{
		public TestDbIntegrity(VaultConnection cn)
		{
			_cn = cn;
		}

		protected override void OnRun()
		{
			List<BatchTest> list = new List<BatchTest>();

			Module[] modules = Assembly.GetExecutingAssembly().GetModules(false);
			Module module = modules[0];

			Type[] types = module.FindTypes(Module.FilterTypeName, "*");
			foreach (Type type in types)
			{
				// Skipping this class matters because it has no parameterless constructor, so
				// Activator.CreateInstance on it would throw MissingMethodException.
				if (type.IsSubclassOf(typeof(BatchTest)) && type != typeof(TestDbIntegrity))
				{
					BatchTest test = Activator.CreateInstance(type) as BatchTest;
					test.Connection = _cn;
					list.Add(test);
				}
			}

			foreach (BatchTest test in list)
			{
				RunTest(test);
			}
		}
	}
}
