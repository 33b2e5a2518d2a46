/*
 * Creates the database named by the "Vault" connection string when its file is missing, then
 * connects the vault and makes its root and folder. It puts every argument file, reads the first
 * back to disk, and prints the folder listing and each file's history; with no arguments only the
 * listing is printed.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Example
{
	/// <summary>
	/// Puts the files named on the command line into the vault folder example:/files, gets the first
	/// one back to disk, then prints the folder's listing and each file's history.
	/// </summary>
	static class Program
	{
		private const string Folder = "example:/files/";

		static void Main(string[] args)
		{
			// Runs before the vault is connected, so the schema is in place first.
			CreateDatabase();
			Vault vault = new Vault();
			vault.Connect();
			vault.MakeDirectory("example:/");
			vault.MakeDirectory(Folder);

			foreach (string file in args)
			{
				VaultItem item = new VaultItem();
				item[VaultItem.Property.Bytes] = File.ReadAllBytes(file);
				item.Comment = "put from " + file;
				// Only the file name is kept, so same-named files from different directories map
				// to one vault path.
				vault.Put(Folder + Path.GetFileName(file), item);
			}

			if (args.Length > 0)
			{
				// For an argument dir/a.txt the copy is a.txt.copy in the current working
				// directory.
				string copy = Path.GetFileName(args[0]) + ".copy";
				vault.Get(Folder + Path.GetFileName(args[0]), copy);
				Console.WriteLine("Got {0} back as {1} ({2} bytes)", args[0], copy, new FileInfo(copy).Length);
			}

			Console.WriteLine("Listing of {0}", Folder);
			foreach (VaultItem item in vault.GetDirectoryListing(Folder))
			{
				Console.WriteLine("  {0}  revision {1}  {2} bytes", item[VaultItem.Property.Name], item[VaultItem.Property.HeadRevision], item[VaultItem.Property.Size]);
			}

			// A name repeated among the arguments prints its history once per occurrence.
			foreach (string file in args)
			{
				Console.WriteLine("History of {0}{1}", Folder, Path.GetFileName(file));
				foreach (VaultItem item in vault.GetFileHistory(Folder + Path.GetFileName(file)))
				{
					Console.WriteLine("  {0}. {1}, revision {2}, by {3} on {4} at {5}: {6}", item[VaultItem.Property.Transaction], item[VaultItem.Property.Action],
						item[VaultItem.Property.Revision], item[VaultItem.Property.UserName], item[VaultItem.Property.Computer], item[VaultItem.Property.ModifiedTime], item.Comment);
				}
			}
		}

		/// <summary>
		/// Creates the vault database from the library's schema when its file is new.
		/// </summary>
		private static void CreateDatabase()
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Vault"];
			// The connection string's Data Source is taken as the database file path. When that
			// file exists, nothing runs. A connection string without that key throws here.
			if (File.Exists(new DbConnectionStringBuilder { ConnectionString = settings.ConnectionString }["Data Source"].ToString()))
			{
				return;
			}

			using (DbConnection cn = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
			{
				cn.ConnectionString = settings.ConnectionString;
				cn.Open();
				DbCommand command = cn.CreateCommand();
				// The whole of Schema.sql, from the program's base directory, is sent as one
				// command.
				command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
				command.ExecuteNonQuery();
			}
		}
	}
}
