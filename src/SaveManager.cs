/*
 * Holds one EasySaveAdapter behind ISaveAdapter, so callers load and save whole PlayerValues
 * snapshots or single tagged values without calling ES2 directly. Initialize returns the adapter's
 * observable, and IsReady reports whether ES2 has been initialised.
 */
using System;
using UniRx;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Save manager that forwards all save operations to a save adapter.
    /// </summary>
    public class SaveManager
    {
        private readonly ISaveAdapter save;

        public SaveManager()
        {
            save = new Save.EasySaveAdapter();
        }

        public IObservable<Unit> Initialize()
        {
            return save.Initialize();
        }

        public bool IsReady { get { return save.IsReady; } }

        public PlayerValues LoadData()
        {
            return save.Values;
        }

        public void SaveData(PlayerValues data)
        {
            save.Values = data;
        }

        public void SetValue<T>(string key, T dataValue, bool persistent = false)
        {
            save.SetValue(key, dataValue, persistent);
        }

        public T GetValue<T>(string key, T defaultValue, bool persistent = false)
        {
            return save.GetValue(key, defaultValue, persistent);
        }

        /// <summary>
        /// Deletes only the main save file; values kept in the persistent file remain.
        /// </summary>
        public void ResetData()
        {
            save.Reset();
        }
    }
}
