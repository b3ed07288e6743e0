using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Photooptimizer.classes
{
    /// <summary>
    /// The user's favourite commands, read from Globals.FavoritesFileName in the user's Pelmerel
    /// application data folder.
    /// </summary>
    public static class FavoriteList
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public static List<MainCommands> m_FavoriteList = new List<MainCommands>();

        /// <summary>
        /// Replaces the list with the file's contents; a missing or unreadable file gives an empty
        /// list.
        /// </summary>
        public static void Load()
        {
            m_FavoriteList = new List<MainCommands>();
            string sFile = Globals.CorrectFolderName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) + @"Pelmerel\" + Globals.FavoritesFileName;
            if (!File.Exists(sFile))
                return;
            try
            {
                using (FileStream stream = File.OpenRead(sFile))
                {
                    m_FavoriteList = (List<MainCommands>)new XmlSerializer(typeof(List<MainCommands>)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }
    }
}
