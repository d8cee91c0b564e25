/*
 * Stores each PlayerValues field as its own tag in one of two ES2 files. Level, quest and oil
 * flood progress go to the main file; firstBoot, continue tokens, button side and the three
 * settings go to the persistent file. Reset deletes only the main file, so the persistent values
 * survive it. Reading a missing tag first writes its default, so the first load fills both files.
 * Both Initialize overloads call ES2.Init, and IsReady reports ES2.initialised.
 */
using System;
using UniRx;

namespace Brinonor.OilHunt2.Save
{
    public class EasySaveAdapter : ISaveAdapter
    {
        private const string fileName = "com.brinonor.oilhunt2.sav";
        public const string persistentFile = "com.brinonor.oilhunt2.persistent.sav";

        public EasySaveAdapter()
        {
        }

        public bool IsReady
        {
            get
            {
                return ES2.initialised;
            }
        }

        /// <summary>
        /// Every get reads all ten tags and every set writes all ten, with one ES2 call per tag.
        /// </summary>
        public PlayerValues Values
        {
            get
            {
                return Load();
            }
            set
            {
                this.Save(value);
            }
        }

        public void Initialize(Action onReady)
        {
            ES2.Init();
            if (onReady != null)
            {
                onReady();
            }
        }

        public IObservable<UniRx.Unit> Initialize()
        {
            // InitAdapter runs as a coroutine that initialises and ends at once, so the observable
            // emits once and completes after ES2.Init.
            return Observable.FromCoroutine(InitAdapter);
        }

        /// <summary>
        /// Single-value access for keys outside PlayerValues, with the same file choice and the
        /// same rule of writing the default when a tag is missing.
        /// </summary>
        public void SetValue<T>(string key, T dataValue, bool persistent = false)
        {
            SaveValue(key, dataValue, persistent);
        }

        public T GetValue<T>(string key, T defaultValue, bool persistent = false)
        {
            return LoadValue(key, defaultValue, persistent);
        }

        private System.Collections.IEnumerator InitAdapter(UniRx.CancellationToken cancel)
        {
            ES2.Init();
            yield break;
        }

        public void Reset()
        {
            ES2.Delete(fileName);
        }

        private PlayerValues Load()
        {
            // Each key's persistent flag must match the one in Save below; otherwise the value is
            // written to one file and read from the other.
            return new PlayerValues
            {
                firstBoot = this.LoadValue("firstBoot", true, true),
                levels = this.LoadValue("levels", 0),
                quests = this.LoadValue("quests", 0),
                oilFloodCount = this.LoadValue("oilFloodCount", GameSettings.Instance.party.oilFloodSequence[0]),
                oilFloodIndex = this.LoadValue("oilFloodIndex", 0),
                continueTokens = this.LoadValue("continueTokens", 0, true),
                buttonSide = this.LoadValue("BtnSide", ButtonSide.NoSide.ToString(), true),
                sounds = this.LoadValue("sounds", true, true),
                notifications = this.LoadValue("notifications", true, true),
                forceTouch = this.LoadValue("forceTouch", false, true)
            };
        }

        private void Save(PlayerValues values)
        {
            this.SaveValue("firstBoot", values.firstBoot, true);
            this.SaveValue("levels", values.levels);
            this.SaveValue("quests", values.quests);
            this.SaveValue("oilFloodCount", values.oilFloodCount);
            this.SaveValue("oilFloodIndex", values.oilFloodIndex);
            this.SaveValue("continueTokens", values.continueTokens, true);
            this.SaveValue("BtnSide", values.buttonSide, true);
            this.SaveValue("sounds", values.sounds, true);
            this.SaveValue("notifications", values.notifications, true);
            this.SaveValue("forceTouch", values.forceTouch, true);
        }

        private void SaveValue<T>(string key, T value, bool persistent = false)
        {
            ES2.Save(value, GetPath(key, persistent));
        }

        private T LoadValue<T>(string key, T defaultValue, bool persistent = false)
        {
            string path = GetPath(key, persistent);
            // A missing tag is written with its default first so ES2.Load can find it. On a fresh
            // install, reading levels stores 0 and returns 0.
            if (!ES2.Exists(path))
            {
                SaveValue(key, defaultValue, persistent);
            }

            return ES2.Load<T>(path);
        }

        private string GetPath(string key, bool persistent = false)
        {
            // Easy Save path form "file?tag=key", e.g. levels becomes
            // "com.brinonor.oilhunt2.sav?tag=levels".
            return string.Format("{0}?tag={1}", persistent ? persistentFile : fileName, key);
        }
    }
}
