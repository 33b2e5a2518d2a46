using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Wraps one folder or file of the vault's tree; a root has no parent.
	/// </summary>
	internal class RepositoryNode
	{
		private FileNodeEntity _entity;

		private RepositoryNode(FileNodeEntity entity)
		{
			_entity = entity;
		}

		public FileNodeEntity Entity
		{
			get { return _entity; }
		}

		/// <summary>
		/// The node's vault path, "root:/folder/file"; "root:/" for a root.
		/// </summary>
		public string Path
		{
			get
			{
				string path = "";
				FileNodeEntity node = _entity;
				while (node.ParentID != int.MinValue)
				{
					path = "/" + node.Name + path;
					node = FileNodeEntity.FindByID(node.Connection, node.ParentID);
				}
				return node.Name + ":" + (path.Length == 0 ? "/" : path);
			}
		}

		/// <summary>
		/// Every child of the node, deleted ones included.
		/// </summary>
		public List<RepositoryNode> GetChildren()
		{
			FileNodeEntity child = FileNodeEntity.Create(_entity.Connection);
			child.ParentID = _entity.NodeID;
			return child.FindAll(FileNodeEntity.Field.ParentID).ConvertAll(delegate(FileNodeEntity entity) { return new RepositoryNode(entity); });
		}

		/// <summary>
		/// The child of that name that is deleted, or not; null when there is none.
		/// </summary>
		public RepositoryNode GetChild(string name, bool deleted)
		{
			return GetChildren().Find(delegate(RepositoryNode child) { return child.Entity.Name == name && child.Entity.IsDeleted == deleted; });
		}

		public static RepositoryNode Create(VaultConnection cn, int parentID, string name, bool isDirectory)
		{
			FileNodeEntity entity = FileNodeEntity.Create(cn);
			entity.ParentID = parentID;
			entity.Name = name;
			entity.IsDirectory = isDirectory;
			entity.Save();
			return new RepositoryNode(entity);
		}

		public static RepositoryNode GetFileLocation(VaultConnection cn, int nodeID, bool throwIfMissing)
		{
			FileNodeEntity entity = FileNodeEntity.FindByID(cn, nodeID);
			if (entity == null && throwIfMissing)
			{
				throw new VaultException(string.Format(Resources.ErrorPathNotFound, nodeID));
			}
			return (entity == null) ? null : new RepositoryNode(entity);
		}

		/// <summary>
		/// Finds the node at a path through nodes that are not deleted.
		/// </summary>
		public static RepositoryNode GetFileLocation(VaultConnection cn, VString path, bool throwIfMissing)
		{
			FileNodeEntity root = FileNodeEntity.Create(cn);
			root.Name = path.Root;
			RepositoryNode node = (root.Find(FileNodeEntity.Field.ParentID, FileNodeEntity.Field.Name) == int.MinValue) ? null : new RepositoryNode(root);
			for (int i = 0; i < path.Names.Length && node != null; i++)
			{
				node = node.GetChild(path.Names[i], false);
			}

			if (node == null && throwIfMissing)
			{
				throw new VaultException(string.Format(Resources.ErrorPathNotFound, path));
			}
			return node;
		}
	}
}
