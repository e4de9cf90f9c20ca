// SKELETON: placeholder so the build compiles; replaced by the real class.
using System;
using System.IO;
using System.Windows.Forms;
namespace EncodeOMatic
{
    public class Favorites
    {
        public class Favorite { public string Data = "[ nochange ]"; }
        static Favorites sList = new Favorites();
        public static Favorites GetList() { return sList; }
        public void LoadDefaults() { }
        public void Save(Stream s) { }
        public void Load(Stream s) { }
        public void AddFavorite(string name, string data) { }
        public void RemoveFavorite(string name) { }
        public Favorite GetFavorite(string name) { return new Favorite(); }
        public MenuItem CreateFavoritesMenu(Window window, MenuItem item) { return new MenuItem("F&avorites"); }
        public event EventHandler ListChanged;
    }
}
