using System;
using UniRx;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Storage behind SaveManager; persistent values survive a progress reset.
    /// </summary>
    public interface ISaveAdapter
    {
        bool IsReady { get; }
        PlayerValues Values { get; set; }
        IObservable<Unit> Initialize();
        void SetValue<T>(string key, T dataValue, bool persistent = false);
        T GetValue<T>(string key, T defaultValue, bool persistent = false);
        void Reset();
    }
}
