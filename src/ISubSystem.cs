using System;
using UniRx;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// A part of the app that AppManager boots: Initialize runs first, Setup once every part is up.
    /// </summary>
    public interface ISubSystem
    {
        IObservable<Unit> Initialize();
        void Setup(AppManager app);
    }
}
