/*
 * Reads and writes the user's effect folders in the settings store through PoApp.Instance, as a
 * count key plus numbered keys effectFolder0, effectFolder1 and onward. getFolders reads the
 * numbered keys up to the count and drops blank ones. clear blanks each entry up to the stored
 * count and then zeroes the count. save writes the given entries and then their count.
 */
using System.Collections.Generic;
using Photooptimizer.Interop.classes;

namespace Photooptimizer.classes
{
    /// <summary>
    /// The user's own effect folders, kept in the settings store as a count and one entry per
    /// folder. MaxFolderCount also counts the default folder, which is not stored.
    /// </summary>
    public static class EffectFoldersValueStore
    {
        public const int MaxFolderCount = 10;

        private const string REG_EFFECTFOLDER_COUNT = "effectFolderCount";
        private const string REG_EFFECTFOLDER_PREF = "effectFolder";

        public static string[] getFolders()
        {
            List<string> aFolders = new List<string>();
            // Only keys below the stored count are read, and blank entries are dropped, so the
            // result can be shorter than the count.
            int nCount = PoApp.Instance.LoadInt(REG_EFFECTFOLDER_COUNT, 0);
            for (int i = 0; i < nCount; i++)
            {
                string sFolder = PoApp.Instance.LoadString(REG_EFFECTFOLDER_PREF + i.ToString(), "");
                if (!string.IsNullOrEmpty(sFolder))
                    aFolders.Add(sFolder);
            }
            return aFolders.ToArray();
        }

        public static void clear()
        {
            int nCount = PoApp.Instance.LoadInt(REG_EFFECTFOLDER_COUNT, 0);
            for (int i = 0; i < nCount; i++)
            {
                PoApp.Instance.StoreString(REG_EFFECTFOLDER_PREF + i.ToString(), "");
            }
            // With the count at 0, getFolders returns an empty array.
            PoApp.Instance.StoreInt(REG_EFFECTFOLDER_COUNT, 0);
        }

        public static void save(string[] aFolders)
        {
            for (int i = 0; i < aFolders.Length; i++)
            {
                PoApp.Instance.StoreString(REG_EFFECTFOLDER_PREF + i.ToString(), aFolders[i]);
            }
            // The count decides how many entries getFolders reads, so entries beyond it from a
            // longer earlier list are ignored.
            PoApp.Instance.StoreInt(REG_EFFECTFOLDER_COUNT, aFolders.Length);
        }
    }
}
