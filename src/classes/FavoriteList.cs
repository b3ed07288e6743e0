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

        private static readonly string FileName = Globals.CorrectFolderName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) + @"Pelmerel\" + Globals.FavoritesFileName;

        /// <summary>
        /// Replaces the list with the file's contents; a missing or unreadable file gives an empty
        /// list.
        /// </summary>
        public static void Load()
        {
            m_FavoriteList = new List<MainCommands>();
            string sFile = FileName;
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

        /// <summary>
        /// Adds the command to the file's list, or removes it when it is there, and writes the file.
        /// </summary>
        public static void Toggle(MainCommands command)
        {
            Load();
            if (!m_FavoriteList.Remove(command))
                m_FavoriteList.Add(command);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                using (FileStream stream = File.Create(FileName))
                {
                    new XmlSerializer(typeof(List<MainCommands>)).Serialize(stream, m_FavoriteList);
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }
    }
}
