/*
 * Stand-in for the player's media library, which MonoGame's DesktopGL build lacks: reads the music
 * folder (Environment.SpecialFolder.MyMusic), an album for each folder in it with the .ogg files
 * there as its songs. A missing folder gives no albums.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public class Album
    {
        public List<Song> Songs = new List<Song>();
    }

    public class MediaLibrary
    {
        public List<Album> Albums = new List<Album>();

        public MediaLibrary(MediaSource mediaSource)
        {
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (!Directory.Exists(music))
                return;
            foreach (string folder in Directory.GetDirectories(music))
            {
                Album album = new Album();
                foreach (string file in Directory.GetFiles(folder, "*.ogg"))
                    album.Songs.Add(Song.FromUri(Path.GetFileNameWithoutExtension(file), new Uri(file, UriKind.Relative)));
                Albums.Add(album);
            }
        }
    }
}
