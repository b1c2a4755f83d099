// Stand-in for Unity's UnityEngine.PlayerPrefs: a key/value store kept in PlayerPrefs.json in the
// data folder (setting TALLAREN_DATA, default ~/.tallaren), written on every change and re-read
// when the data folder changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static readonly object s_lock = new object();
        private static Store s_store;
        private static string s_loadedFrom;

        /// <summary>The data folder, read from TALLAREN_DATA each time.</summary>
        internal static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable( "TALLAREN_DATA" );
                if ( string.IsNullOrEmpty( folder ) )
                    folder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), ".tallaren" );
                return folder;
            }
        }

        private static string FilePath { get { return Path.Combine( DataFolder, "PlayerPrefs.json" ); } }

        private static Store Current
        {
            get
            {
                string path = FilePath;
                if ( s_store == null || s_loadedFrom != path )
                {
                    s_store = File.Exists( path ) ? JsonSerializer.Deserialize<Store>( File.ReadAllText( path ) ) ?? new Store() : new Store();
                    s_loadedFrom = path;
                }
                return s_store;
            }
        }

        private static void Write()
        {
            Directory.CreateDirectory( DataFolder );
            File.WriteAllText( FilePath, JsonSerializer.Serialize( Current ) );
        }

        public static void SetString( string key, string value )
        {
            lock ( s_lock )
            {
                Current.strings[ key ] = value ?? "";
                Write();
            }
        }

        public static string GetString( string key ) { return GetString( key, "" ); }

        public static string GetString( string key, string defaultValue )
        {
            lock ( s_lock )
                return Current.strings.TryGetValue( key, out string value ) ? value : defaultValue;
        }

        public static bool HasKey( string key )
        {
            lock ( s_lock )
                return Current.strings.ContainsKey( key );
        }

        public static void DeleteKey( string key )
        {
            lock ( s_lock )
            {
                Current.strings.Remove( key );
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock ( s_lock )
            {
                s_store = new Store();
                s_loadedFrom = FilePath;
                Write();
            }
        }

        public static void Save()
        {
            // Every setter has already written the file, so this only rewrites the same contents.
            // Unity keeps changes in memory until Save or quit.
            lock ( s_lock )
                Write();
        }
    }
}
