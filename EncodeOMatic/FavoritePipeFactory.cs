using System;
using System.Collections;

namespace EncodeOMatic
{
	/// <summary>
	/// A factory to create instances of the FavoritePipe class.
	/// </summary>
	[Serializable]
	public class FavoritePipeFactory : IPipeFactory
	{
		/// <summary>
		/// Gets the name of this factory.
		/// </summary>
		/// <returns>The name of this factory.</returns>
		public string GetName()
		{
			return "favorite";
		}

		/// <summary>
		/// Gets a short description of this factory.
		/// </summary>
		/// <returns>A short description of this factory.</returns>
		public string GetShortDescription()
		{
			return "Favorite";
		}

		/// <summary>
		/// Gets a longer description of this factory.
		/// </summary>
		/// <returns>A longer description of this factory.</returns>
		public string GetDescription()
		{
			return "Runs the input through the chain of a saved favorite.";
		}

		/// <summary>
		/// Creates and returns an instance of the FavoritePipe class.
		/// </summary>
		public ICreated Create()
		{
			return new FavoritePipe(this);
		}

		/// <summary>
		/// Determines if a class was created by this factory.
		/// </summary>
		/// <param name="o">The class to check.</param>
		/// <returns>True if this class was created by this factory, false otherwise.</returns>
		public bool HasCreated(ICreated o)
		{
			return o is FavoritePipe;
		}

		/// <summary>
		/// Determines if this factory can create a class.
		/// </summary>
		/// <returns>True if this factory can create a class.</returns>
		public bool CanCreate()
		{
			return true;
		}
	}

	/// <summary>
	/// A ContainerPipe whose chain is the one saved under a favorite's name. The chain is read
	/// when the name is set, so later changes to the favorite do not reach this pipe. A favorite
	/// met again while its own chain is being read keeps an empty chain, so reading ends and its
	/// input passes through; its name is still kept, so the chain is written back as it was.
	/// </summary>
	public class FavoritePipe : ContainerPipe
	{
		/// <summary>
		/// Key for the only setting: the name of the favorite.
		/// </summary>
		public const string sName = "name";

		/// <summary>
		/// No favorite at first, so the chain is empty and the input passes through.
		/// </summary>
		private string mName = "";

		/// <summary>
		/// The names of the favorites whose chains are being read.
		/// </summary>
		private static ArrayList sReading = new ArrayList();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="factory">The factory that created this class.</param>
		public FavoritePipe( IPipeFactory factory )
			: base(factory)
		{
		}

		/// <summary>
		/// Sets a named value.
		/// </summary>
		/// <param name="name">The name of the value to set.</param>
		/// <param name="val">The value to set.</param>
		/// <remarks>Valid names are specified by GetAvailableValues().</remarks>
		public override void SetValue(string name, string val)
		{
			switch (name)
			{
				case sName:
					Favorites.Favorite favorite = Favorites.GetList().GetFavorite(val);
					if (null == favorite)
					{
						throw new ConfigurableSyntaxException(name, val, "There is no favorite named \"" + val + "\".");
					}
					if (sReading.Contains(val))
					{
						SetPipes(new ArrayList());
					}
					else
					{
						sReading.Add(val);
						try
						{
							base.SetValue(ContainerPipe.sDescription, favorite.Data);
						}
						finally
						{
							sReading.Remove(val);
						}
					}
					mName = val;
					break;
				default:
					throw new Exception("FavoritePipe: Invalid name \"" + name + "\".");
			}
		}

		/// <summary>
		/// Gets a name value pair.
		/// </summary>
		/// <param name="name">The name of the value to get.</param>
		/// <returns>The value of name.</returns>
		/// <remarks>Valid names are specified by GetAvailableValues().</remarks>
		public override string GetValue(string name)
		{
			switch (name)
			{
				case sName:
					return mName;
				default:
					throw new Exception("FavoritePipe: Invalid name \"" + name + "\".");
			}
		}

		/// <summary>
		/// Gets a description of a name.
		/// </summary>
		/// <param name="name">The name of the value to describe.</param>
		/// <returns>The description of name.</returns>
		public override string GetDescription(string name)
		{
			switch (name)
			{
				case sName:
					return "The name of the favorite whose chain the input runs through.";
				default:
					throw new Exception("FavoritePipe: Invalid name \"" + name + "\".");
			}
		}

		/// <summary>
		/// Gets the default value of a name.
		/// </summary>
		/// <param name="name">The name of the value to get.</param>
		/// <returns>The default value of name.</returns>
		public override string GetDefaultValue(string name)
		{
			switch (name)
			{
				case sName:
					// The same literal as mName's start value, so PipeParser sees it as unchanged.
					return "";
				default:
					throw new Exception("FavoritePipe: Invalid name \"" + name + "\".");
			}
		}

		/// <summary>
		/// Gets all names available for get and set.
		/// </summary>
		/// <returns>All names.</returns>
		public override IList GetAvailableValues()
		{
			ArrayList result = new ArrayList();

			result.Add(sName);

			return result;
		}
	}
}
