/*
 * Holds the display details of one saved game as strings, plus its directory path and the folder
 * name taken from that path. The setters store their text as given, and SetPath also derives
 * FileName. Complete reports whether the listed fields are filled.
 */
using System;
using System.IO;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Save
{
    public class Data
    {
        [SerializeField]
        public string Name = null;

        [SerializeField]
        public string Population = null;

        [SerializeField]
        public string Funds = null;

        [SerializeField]
        public string Date = null;

        [SerializeField]
        public string Time = null;

        [SerializeField]
        public string VersionNumber = null;

        [SerializeField]
        public string Path = null;

        [SerializeField]
        public string FileName = null;

        public void SetName( string text )
        {
            Name = text;
        }

        public void SetPopulation( string text )
        {
            Population = text;
        }

        public void SetFunds( string text )
        {
            Funds = text;
        }

        public void SetDate( string text )
        {
            Date = text;
        }

        public void SetTime( string text )
        {
            Time = text;
        }

        public void SetVersionNumber( string text )
        {
            VersionNumber = text;
        }

        /// <summary>
        /// FileName is the last segment of the path via DirectoryInfo.Name, so a path ending in
        /// "/SaveData/NewTown 1" gives "NewTown 1". Assigning Path directly leaves FileName
        /// unchanged.
        /// </summary>
        public void SetPath( string text )
        {
            Path = text;

            FileName = new DirectoryInfo( text ).Name;
        }

        /// <summary>
        /// Name only has to be non-null and may be empty, while every other checked field must be
        /// non-empty. FileName is not checked.
        /// </summary>
        public bool Complete()
        {
            if( Name == null ) return false;
            if( String.IsNullOrEmpty( Population ) ) return false;
            if( String.IsNullOrEmpty( Funds ) ) return false;
            if( String.IsNullOrEmpty( Date ) ) return false;
            if( String.IsNullOrEmpty( Time ) ) return false;
            if( String.IsNullOrEmpty( VersionNumber ) ) return false;
            if( String.IsNullOrEmpty( Path ) ) return false;

            return true;
        }
    }
}
