using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace EncodeOMatic
{
	/// <summary>
	/// The named chains the user keeps, shared by the whole program. The window stores its
	/// settings here, "Last Session" among them, and writes them out on every ListChanged.
	/// </summary>
	public class Favorites
	{
		/// <summary>
		/// A name and a chain in command line form, such as "[ hexencode ]".
		/// </summary>
		public class Favorite
		{
			private string mName;
			private string mData;

			public Favorite(string name, string data)
			{
				mName = name;
				mData = data;
			}

			public string Name
			{
				get { return mName; }
			}

			public string Data
			{
				get { return mData; }
			}
		}

		private static Favorites sList = new Favorites();

		/// <summary>
		/// The favorites in the order they were added; names may repeat.
		/// </summary>
		private ArrayList mList = new ArrayList();

		/// <summary>
		/// Raised after AddFavorite or RemoveFavorite.
		/// </summary>
		public event EventHandler ListChanged;

		public static Favorites GetList()
		{
			return sList;
		}

		/// <summary>
		/// Replaces the list with the defaults: only "Last Session", holding the chain the window
		/// starts with.
		/// </summary>
		public void LoadDefaults()
		{
			mList = new ArrayList();
			mList.Add(new Favorite("Last Session", "[ nochange ]"));
		}

		/// <summary>
		/// Writes the number of favorites, then each name and chain, then the pipe factory list.
		/// </summary>
		public void Save(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(mList.Count);
			foreach (Favorite favorite in mList)
			{
				writer.Write(favorite.Name);
				writer.Write(favorite.Data);
			}
			writer.Flush();
			PipeFactoryList.GetList().Save(stream);
		}

		/// <summary>
		/// Reads what Save wrote. Throws if the stream ends early or goes on past the pipe factory
		/// list; the favorites are replaced only after the whole stream was read.
		/// </summary>
		public void Load(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			ArrayList list = new ArrayList();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				list.Add(new Favorite(name, reader.ReadString()));
			}
			PipeFactoryList.GetList().Load(stream);
			if (-1 != stream.ReadByte())
			{
				throw new Exception("Favorites: Unexpected data after the pipe factory list.");
			}
			mList = list;
		}

		/// <summary>
		/// Adds a favorite at the end, even if one of that name exists; GetFavorite finds the first.
		/// </summary>
		public void AddFavorite(string name, string data)
		{
			mList.Add(new Favorite(name, data));
			OnListChanged();
		}

		/// <summary>
		/// Removes every favorite of that name.
		/// </summary>
		public void RemoveFavorite(string name)
		{
			for (int i = mList.Count - 1; i >= 0; i--)
			{
				if (((Favorite)mList[i]).Name == name)
				{
					mList.RemoveAt(i);
				}
			}
			OnListChanged();
		}

		/// <summary>
		/// The first favorite of that name, or null if there is none.
		/// </summary>
		public Favorite GetFavorite(string name)
		{
			foreach (Favorite favorite in mList)
			{
				if (favorite.Name == name)
				{
					return favorite;
				}
			}
			return null;
		}

		/// <summary>
		/// Fills favoritesMenu, or a new "F&amp;avorites" menu when it is null, with "Add to
		/// Favorites..." and one item per favorite that applies its chain to the window. A new
		/// menu is refilled on every ListChanged.
		/// </summary>
		public MenuItem CreateFavoritesMenu(Window window, MenuItem favoritesMenu)
		{
			if (null == favoritesMenu)
			{
				MenuItem newMenu = new MenuItem("F&avorites");
				ListChanged += delegate(object o, EventArgs e) { CreateFavoritesMenu(window, newMenu); };
				favoritesMenu = newMenu;
			}
			favoritesMenu.MenuItems.Clear();

			MenuItem addItem = new MenuItem("Add to Favorites...");
			addItem.Click += delegate(object o, EventArgs e)
			{
				TextBoxWindow nameWindow = new TextBoxWindow("Add to Favorites", "Favorite Name:", "", true, true);
				// Closing the window other than with OK adds nothing.
				if (DialogResult.OK == nameWindow.DialogResult)
				{
					AddFavorite(nameWindow.GetText(), window.ToCommandLine());
				}
			};
			favoritesMenu.MenuItems.Add(addItem);
			favoritesMenu.MenuItems.Add(new MenuItem("-"));

			foreach (Favorite favorite in mList)
			{
				Favorite chosen = favorite;
				MenuItem item = new MenuItem(favorite.Name);
				item.Click += delegate(object o, EventArgs e) { window.FromCommandLine(new string[]{chosen.Data}); };
				favoritesMenu.MenuItems.Add(item);
			}
			return favoritesMenu;
		}

		private void OnListChanged()
		{
			if (null != ListChanged)
			{
				ListChanged(this, null);
			}
		}
	}
}
