/*
 * Controls the start menu scene. Start waits for AppManager to initialize, then InitMenu sets up
 * audio and UI, and BuildWorld places the player and balloon, shows finished quests and either
 * plays the entrance animation or lifts the screen fade. Scene-to-scene data comes from AppManager
 * parameters: "IsAnimating" and "DidPlayerLose" are read here and reset at the end of BuildWorld,
 * and "IsAnimating" is set again by AnimateExit before PlayLevel loads the "Game" scene. The
 * fields startSequence and isAnimating keep the DOTween sequences from overlapping, and
 * askForRating carries a rating request from DisplayQuests to the end of the entrance sequence.
 */
using UnityEngine;
using UniRx;
using DarkTonic.MasterAudio;
using DG.Tweening;
using GameAnalyticsSDK;
using UnityToolbag;
using TextSource = UnityToolbag.TextSource;
using Spine;
using SpineExtensions;

namespace Brinonor.OilHunt2 {
    using SocialGame;

    public class StartMenu : MonoBehaviour {
        /// <summary>
        /// Raised at the end of InitMenu, after the world is built, and raised again by
        /// ButtonTutorial when a tutorial starts.
        /// </summary>
        public static event System.Action<StartMenu> OnInitialize;

        /// <summary>
        /// Assigned in InitMenu, not in Awake, so it stays null until the AppManager initialization
        /// callback runs; OnDestroy clears it.
        /// </summary>
        public static StartMenu Instance { get; protected set; }

        public Camera Cam => cam;
        public UIStartMenu UI => uiRoot;

        /// <summary>
        /// True only while a sequence exists, is playing and the flag is set. The entrance sequence
        /// keeps the flag false, so in practice only the exit sequence reports true.
        /// </summary>
        public bool IsAnimating {
            get {
                if (startSequence == null) return false;
                if (!startSequence.IsPlaying()) return false;
                return isAnimating;
            }
        }

        public PlayerCatcher Player => player;

        /// <summary>
        /// Adds the player's BoundsMax.y to its position; with the player at y = 1 and BoundsMax.y
        /// = 2 this returns y = 3.
        /// </summary>
        public Vector3 PlayerHeadPos {
            get {
                Vector3 pos = player.transform.position;
                pos.y += player.BoundsMax.y;
                return pos;
            }
        }

        [Header("Settings References")]
        [SerializeField]
        protected GameSettings gameSettings;
        [SerializeField]
        protected OverworldSettings worldSettings;

        [Header("Object References")]
        [SerializeField]
        protected Transform playerPosition;
        [SerializeField]
        protected Transform playerPositionSad;
        [SerializeField]
        protected Transform shipPosition;
        [SerializeField]
        protected UIStartMenu uiRoot;
        [SerializeField]
        protected Camera cam;
        [SerializeField]
        protected PlayerCatcher player;
        [SerializeField]
        protected Balloon ship;
        [SerializeField]
        protected SpriteFill oilFill;
        [SerializeField]
        protected UITokenCounter tokenCount;
        /// <summary>
        /// Oil bar amount the entrance animation starts from; after a win it is tweened from here
        /// up to 1.
        /// </summary>
        [SerializeField]
        protected float winFill = 0.5f;

        [Header("Sound")]
        [SerializeField]
        protected DynamicSoundGroupCreator sounds;
        [SerializeField]
        protected string playlistMusic;
        [SerializeField]
        protected string playlistWaves;
        [SerializeField]
        protected PlaylistController music;
        [SerializeField]
        protected PlaylistController waves;
        /// <summary>
        /// Duration for FadePlaylists and for the screen fade before the final level in PlayLevel.
        /// </summary>
        [SerializeField]
        protected float fadeTime;
        [SoundGroup]
        [SerializeField]
        protected string sfxOilDeposit;

        [Header("Loading")]
        [SerializeField]
        protected float panUp;
        [SerializeField]
        protected float panTime;

        [Header("Texts")]
        [TextSource.TextSourceId]
        [SerializeField]
        protected string txtRateTitle;
        [TextSource.TextSourceId]
        [SerializeField]
        protected string txtRateMessage;
        [TextSource.TextSourceId]
        [SerializeField]
        protected string txtConfirmReset;
        [TextSource.TextSourceId]
        [SerializeField]
        protected string txtConfirmExit;

        [Header("Rating IDs")]
        [SerializeField]
        protected string ratingAppleId;
        [SerializeField]
        protected string ratingGoogleId;

        [Header("Debug")]
        [SerializeField]
        protected bool noAnimation = false;
        [SerializeField]
        protected bool debugEntryAnim = false;
        [SerializeField]
        protected bool debugWin;

        /// <summary>
        /// Set by AnimateEntrance to the opposite of a win: after a loss the player still hangs
        /// from the balloon, so AnimateExit skips the walk back to it.
        /// </summary>
        bool atBalloonPosition;
        /// <summary>
        /// Set by DisplayQuests when the newly achieved quest is at a rating breakpoint; only the
        /// entrance sequence's OnComplete reads and clears it.
        /// </summary>
        bool askForRating;
        bool bootAdShown;

        /// <summary>
        /// Non-null while an entrance or exit sequence is alive. AnimateExit refuses to start while
        /// it is set, and each sequence's OnComplete clears it.
        /// </summary>
        Sequence startSequence;
        bool isAnimating;
       
        void Start () {
            // Both playlists start disabled. SetupPlaylist later enables waves, and DisplayQuests
            // enables music if it is not ready yet.
            music.gameObject.SetActive(false);
            waves.gameObject.SetActive(false);
            
            // All menu setup waits for this callback, because it depends on AppManager.Instance
            // and the player data.
            AppManager.Initialize(InitMenu);
        }

        void InitMenu() {
            Instance = this;

            // Inspector references take precedence; the singleton assets fill in only when a
            // reference is left empty.
            if (gameSettings == null) gameSettings = GameSettings.Instance;
            if (worldSettings == null) worldSettings = OverworldSettings.Instance;

            // Records the load-end design event with the seconds since startup as its value.
            GameAnalytics.NewDesignEvent("GameLoad.End", Time.realtimeSinceStartup);
            var app = AppManager.Instance;

            // Make the bar empty if first player opens the game
            if (app.PlayerData.levelsWon.Value == 0)
                oilFill.FillAmount = 0f;

            // Covers the screen while the world is built. BuildWorld or AnimateEntrance later
            // calls Fade(0f, -1f) to reveal it.
            app.Fade(1f, -1f);
            
            // Set up audio
            sounds.CreateItems();
            SetupPlaylist(waves, playlistWaves);

            // Show main UI
            if (uiRoot != null) {
                uiRoot.gameObject.SetActive(true);
                uiRoot.Init(this);
            }

            // Social sign-in is only attempted when the previous scene set "FromBoot".
            // TakeUntilDestroy ends the subscription if the menu is destroyed first.
            var isFromBoot = app.GetParameter<bool>("FromBoot", false);
            Debug.LogFormat("From boot {0}", isFromBoot);

            if (isFromBoot) {
                app.Social.Initialize()
                    .TakeUntilDestroy(this)
                    .Subscribe();
            }

            BuildWorld();

            if (OnInitialize != null) OnInitialize(this);
        }

        void OnDestroy() {
            Instance = null;
        }

        /// <summary>
        /// Set up visuals and world
        /// </summary>
        void BuildWorld() {
            // Prefabs are only instantiated when the scene has no instances assigned.
            if(player == null) 
                player = Instantiate(gameSettings.prefabs.player);

            if(ship == null)
                ship = Instantiate(gameSettings.prefabs.balloon);

            ship.transform.position = shipPosition.position;
            player.SpineSprite.Initialize(true);
            player.SpineSprite.skeleton.FlipX = true;

            var app = AppManager.Instance;
            
            // Set to true by AnimateExit before the level loads, so returning from a level plays
            // the entrance. The debugEntryAnim flag forces it when testing the menu on its own.
            bool animPending = app.GetParameter<bool>("IsAnimating",false);

            if (!animPending && debugEntryAnim) animPending = true;

            // A player who has won any level stands happy at playerPosition; a new player is
            // placed at playerPositionSad with the sad beach animation.
            if (app.PlayerData.levelsWon.Value > 0) {
                player.SetAnim(0, player.RandomHappy, true);
                player.transform.position = playerPosition.position;

            } else {
                player.SetAnim(0, player.anims.beachSad, true);
                player.transform.position = playerPositionSad.position;
            }

            // Cleared before DisplayQuests, which may set it again for the current achieved quest.
            askForRating = false;
            DisplayQuests();

            if(app.GetParameter<bool>("QuestUpdate", false))
                app.Notifier.NotificationUpdate();

            // The balloon starts empty; a win sets Fill to 1 in AnimateEntrance.
            ship.Fill = 0f;
			ship.PlayIdle(true);

            // noAnimation overrides any pending entrance; without the entrance, the screen fade is
            // simply lifted.
            if (animPending && !noAnimation) {
                AnimateEntrance();

            } else {
                app.Fade(0f, -1f);
            }

            // Must stay last: AnimateEntrance, called just above, still reads "DidPlayerLose" and
            // "IsAnimating", so resetting earlier would make every return look like a win without
            // animation.
            app.ResetParameters();
        }

        /// <summary>
        /// Check quest achievements and display them
        /// </summary>
        public void DisplayQuests() {
            // Counts won quests that advance the music. For example, three such quests restart the
            // playlist and skip three songs, so the fourth track plays.
            int playlistAdvances = 0;
            var app = AppManager.Instance;

            // Display current quest per world position
            foreach (var quest in worldSettings.quests) {
                // Quests whose scene object cannot be found are skipped entirely, so they add no
                // music advance even if they are won.
                GameObject go = ScenePathExtension.FindByScenePath(quest.sceneId);
                if (go == null) continue;

                bool done = app.Quests.IsQuestWon(quest.id);

                // Each quest's world object is visible only once that quest is won.
                go.SetActive(done);

                if (done && quest.advanceMusic) {
                    Debug.Log(quest.id + " advance music playlist");
                    playlistAdvances++;
                }
            }

            // Check for achieved quest
            if (app.Quests.QuestAchieved != null) {
                var questData = app.Quests.QuestAchieved;
                // The quest's position in worldSettings.quests is what rateBreakpoints is matched
                // against.
                int index = System.Array.IndexOf(worldSettings.quests, questData);

                Debug.LogFormat("Quest achieved: {0}, index: {1}",
                    questData.id, index
                );

                if (worldSettings.rateBreakpoints.Contains(index)) {
                    askForRating = true;
                }

                // Send achievement to platform
                if (app.Social.IsAuthenticated) {
                    app.Social.ReportQuestComplete(questData.id);
                }
            }

            // Update the music track
            System.Action setupMusic = () => {
                // Restart to clear cache
                music.RestartPlaylist();

                for (int i = 0; i < playlistAdvances; i++) {
                    music.PlayNextSong();
                }
            };

            // If the controller is not ready, it is enabled and the setup is tried once on the
            // next frame.
            if (music.ControllerIsReady) {
                setupMusic();
            } else {
                music.gameObject.SetActive(true);
                Observable.NextFrame()
                    .Subscribe( _ => setupMusic());
            }
        }

        /// <summary>
        /// Animate entrance of player on screen
        /// </summary>
        void AnimateEntrance () {
            var app = AppManager.Instance;
            // The fade is snapped fully on, then faded out, so the entrance always starts from a
            // covered screen.
            app.Fade(1f,0f);
            app.Fade(0f,-1f);

            oilFill.FillAmount = winFill;            
            // Counts as a win when the parameter is missing.
            bool win = !app.GetParameter<bool>("DidPlayerLose", false);

            // The debug win value is used only when the entrance was forced by debugEntryAnim
            // rather than requested by the level.
            if (debugEntryAnim && !app.GetParameter<bool>("IsAnimating", false)) {
                win = debugWin;
            }

            var playerT = player.transform;
            var shipT = ship.transform;
            var cam = Camera.main;

            // Keeps the ship's screen X and moves it to the top edge, pixelHeight. The depth from
            // WorldToScreenPoint is kept, so ScreenToWorldPoint returns a point on the same plane.
            // The player is placed there and attached.
            var shipStartPos = cam.WorldToScreenPoint(shipT.position);
            shipStartPos.y = cam.pixelHeight;
            
            shipStartPos = cam.ScreenToWorldPoint(shipStartPos);
            shipT.position = shipStartPos;
            playerT.position = shipStartPos;

            // Depends on player win/loss
            ship.AttachPlayer(playerT, true);
            player.FlipX = false;

            // Start anim
            player.SetAnim(0, player.anims.balloonHang, true);
            ship.PlayIdle(false);

            player.anims.balloonDismount.FillData(player.SpineSprite.skeleton.Data);
            
            var animSettings = worldSettings.animation;
            // After a loss the player stays on the balloon, so the next exit does not need to walk
            // back to it.
            atBalloonPosition = !win;
            var targetPosition = shipPosition.position;

            AppManager.Instance.ShowLoadSpinner(false);
            isAnimating = false;
            // First step: over shipStartLandTime, Y eases to shipPosition.y while X shifts
            // relatively by shipXMovement. The sequence's OnStart hides the buttons and fades the
            // playlists from 0 to 1.
            startSequence = DOTween.Sequence()

                // Ship lands from transition
                .OnStart(() => {
                    uiRoot.ButtonRoot.SetActive(false);

                    ship.PlayBurnerSound(false, animSettings.shipStartLandTime);
                    FadePlaylists(0f, 1f);
                })
                .Append(DOTween.Sequence()
                    .Insert(0f, shipT.DOMoveY(targetPosition.y, animSettings.shipStartLandTime)
                        .SetEase(animSettings.shipLandCurve)
                    ).Insert(0f, shipT.DOMoveX(animSettings.shipXMovement, animSettings.shipStartLandTime)
                        .SetRelative(true)
                        .SetEase(animSettings.shipLandXCurve)
                    )
                );

            // After a loss, the buttons come back as soon as the ship has landed.
            if (!win) {
                startSequence.AppendCallback(UI.ShowButtons);

            } else {
                // Update fill bg after deposit
                ship.Fill = 1f;
                float suctionTime = ship.DepositOilTime;

                // Oil deposit anim
                startSequence
                    .AppendCallback(() => {
                        ship.PlayAttachHose(true);
                        ship.PlayOilDeposit();
                        ship.AnimateOilFill(false, suctionTime);
                        MasterAudio.PlaySound(sfxOilDeposit);
                    })
                    .Append(DOTween.To(() => oilFill.FillAmount, amt => oilFill.FillAmount = amt, 1f, suctionTime)
                        .SetDelay(0.1f)
                    )
                    .AppendCallback(() => { // Show button when oil fill
                        // During the tutorial the buttons are not shown here.
                        if (!app.InTutorial)
                            UI.ShowButtons();
                    })
                    .Insert(animSettings.shipStartLandTime * animSettings.startDropOffRatio, DOTween.Sequence()
                        .AppendCallback(() => {
                            ship.AttachPlayer(playerT, false);
                            ship.PlayMonsterRide(false, null);
                            player.ExecuteAnim(0, new[] {player.anims.balloonDismount, player.anims.idleNoPipe}, false, false);
                        })
                        .Append(playerT.DOMove(targetPosition, animSettings.detachSnapTime))
                        .AppendCallback(() => {
                            // Snaps to the exact ship position after the tween, then faces the
                            // player the other way for the walk.
                            playerT.position = shipPosition.position;
                            player.FlipX = true;
                        })
                        .AppendInterval(animSettings.landPause)

                        // Player walks from ship to position
                        .Append(playerT.DOMove(playerPosition.position, animSettings.walkTime)
                            .OnStart(() => {
                                player.SetAnim(0, player.anims.walk, true);
                            }).OnComplete( () => {
                                player.SetAnim(0, player.RandomHappy, true);
                            })
                        )
                    );
            }

            // Clearing startSequence here is what lets AnimateExit run; any rating request waits
            // until the entrance has finished.
            startSequence.SetAutoKill(true)
                .OnComplete(() => {
                    isAnimating = false;
                    startSequence = null;

                    if (askForRating) {
                        ShowRateRequest();
                    }

                    askForRating = false;
                })
                .Play();
        }
        void AnimateExit() {
            // Start taps are ignored until the entrance (or a previous exit) sequence has
            // completed.
            if (startSequence != null) return;

            var playerT = player.transform;
            var shipT = ship.transform;
            var cam = Camera.main;
            // Tells the menu to play the entrance animation when the player returns from the
            // level.
            AppManager.Instance.SetParameter("IsAnimating", true);

            var animSettings = worldSettings.animation;

            // Set position to offscreen
            var shipStartPos = cam.WorldToScreenPoint(shipT.position);
            // Places the launch target above the top edge by shipStartOffset pixels, so the ship
            // leaves the screen completely.
            shipStartPos.y = cam.pixelHeight + animSettings.shipStartOffset;
            
            shipStartPos = cam.ScreenToWorldPoint(shipStartPos);

            startSequence = DOTween.Sequence();

            // Ship takes player to balloon position
            if (!atBalloonPosition) {
                startSequence.AppendCallback(() => {
                        ship.PlayAttachHose(false);
                        player.SpineSprite.skeleton.FlipX = false;
                        player.SetAnim(0, player.anims.walk, true);
                    })
                    .Append(playerT.DOMove(ship.PlayerAttachPosition, animSettings.walkTime))
                .AppendCallback(() => {
                    playerT.SetParent(shipT);
                    playerT.localPosition = Vector3.zero;

                    player.ExecuteAnim(0, new[] { player.anims.balloonJump, player.anims.balloonHang }, false, false);
                    ship.PlayMonsterRide(true);

                    Observable.Timer(System.TimeSpan.FromSeconds(animSettings.attachDelay))
                        .Subscribe(_ => {
                            ship.AttachPlayer(playerT, true);
                        });
                });
            }

            // Ship to take off and move to the left once tap
            startSequence
                .Append(DOTween.Sequence()
                    .OnStart(() => {
                        // The level starts loading when takeoff begins, so loading overlaps the
                        // launch. The global listener volume fades to 0 over the launch time.
                        PlayLevel();
                        ship.PlayBurnerSound(true, animSettings.shipLaunchTimeStart);

                        FadePlaylists(1f, 0f);

                        if (AudioListener.volume > 0f) {
                            DOTween.To(() => AudioListener.volume, vol => AudioListener.volume = vol, 0f, animSettings.shipLaunchTimeStart);
                        }
                    })
                    .Insert(0f, shipT.DOMoveY(shipStartPos.y, animSettings.shipLaunchTimeStart)
                        .SetEase(animSettings.shipLaunchCurve)
                    ).Insert(0f, shipT.DOMoveX(animSettings.shipXMovement, animSettings.shipLaunchTimeStart)
                        .SetRelative(true)
                        .SetEase(animSettings.shipLaunchXCurve)
                    )
                )
                .SetAutoKill(true)
                .OnStart(() => {
                    isAnimating = true;
                    HideMainUI();
                })
                // Startanim false on complete
                .OnComplete(() => {
                    isAnimating = false;
                    startSequence = null;
                })
                .Play();
        }

        /// <summary>
        /// Hide UI when animating to overworld
        /// </summary>
        void HideMainUI() {
            // Each part is hidden only if it is currently shown. Both PlayLevel and the exit
            // sequence's OnStart call this, and the second call does nothing.
            if(UI.QuestDisplay.IsShowing) {
                UI.QuestDisplay.ShowPanel(false);
            }

            if(uiRoot.ButtonGroup.interactable)
                uiRoot.HideButtons();
        }

        void ShowStartButtons() {
            uiRoot.ButtonRoot.SetActive(true);
            uiRoot.ButtonGroup.interactable = false;

            var buttonGroup = uiRoot.ButtonGroup.GetComponent<RectTransform>();
            // From() animates from an anchored Y of -170 to the current position; the buttons stay
            // non-interactable until the tween completes.
            buttonGroup.DOAnchorPosY(-170f, 1f)
                .From()
                .SetEase(Ease.OutBack)
                .OnComplete(() => {
                    uiRoot.ButtonGroup.interactable = true;
                });
        }

        void PlayLevel() {
            // Start loading level
            var loader = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Game");

            HideMainUI();

            var app = AppManager.Instance;
            app.SetParameter("UsePlayerLevel", true);

            // Pan the camera up and display end prompt
            if (app.PlayerData.levelsWon.Value < worldSettings.LevelCount - 1) {
                // For example, with LevelCount 10, levelsWon 0 to 8 takes this pan branch and 9 or
                // more takes the fade branch.
                cam.transform.DOMoveY(panUp, panTime);
                
                if (UI.LevelProgress != null)
                    UI.LevelProgress.ShowLoader(worldSettings, loader);

            // Just fade the screen for the final world
            } else {
                // Scene activation is held until the fade finishes, so the switch happens on a
                // covered screen.
                loader.allowSceneActivation = false;
                app.Fade(1f, fadeTime, () => {
                    loader.allowSceneActivation = true;
                });
            }
        }
        
        public void ButtonStartGame() {
            // Ignored while the exit sequence is running.
            if (isAnimating) return;

            ButtonSFX();

            if (!noAnimation) {
                AnimateExit();

            // Start loading level
            } else {
                PlayLevel();
            }
        }

        public void ButtonResetData() {
            ButtonSFX();

            string prompt = TextSource.TextSource.Instance.GetText(txtConfirmReset, string.Empty);
            // The reset happens only if the player confirms the modal.
            AppManager.Instance.Modal.ShowModal(prompt, (doReset) => {
                if (doReset) 
                    AppManager.Instance.ResetApp();

            }, false);
        }

        public void ButtonAchievements() {
            ButtonSFX();

            Debug.Log("Show Achievements UI");
            var social = AppManager.Instance.Social;

            // A signed-in player sees the achievements at once. Otherwise a sign-in is started,
            // and the UI opens only if it succeeds.
            if (social.IsAuthenticated) {
                social.VerifyAchievements();
                Social.Active.ShowAchievementsUI();

            } else {
                social.Initialize()
                    .TakeUntilDestroy(this)
                    .Subscribe(isLoggedIn => {
                        if(isLoggedIn) Social.Active.ShowAchievementsUI();
                    });
            }
        }

        public void ButtonTutorial() {
            ButtonSFX();

            // Only when StartTutorial returns true is the settings panel closed and OnInitialize
            // raised again, so subscribers can react to the tutorial.
            if (AppManager.Instance.StartTutorial()) {
                uiRoot.PanelSettings.ShowPanel(false);
                if (OnInitialize != null) OnInitialize(this);
            }
        }

        public void ButtonRate() {
            ButtonSFX();
            ShowRateRequest();
        }

        public void ButtonSFX() {
            MasterAudio.PlaySound("UI_Button");
        }

        public void ButtonExit() {
            string prompt = TextSource.TextSource.Instance.GetText(txtConfirmExit, string.Empty);
            // Without prompt text, the exit button does nothing.
            if (string.IsNullOrEmpty(prompt)) return;

            AppManager.Instance.Modal.ShowModal(prompt, (doExit) => {
                if (doExit) Application.Quit();
            }, false);
        }

        void ShowRateRequest() {
            Debug.Log("Requesting rating");
            // The rating prompt is skipped in the editor. ratingAppleId and ratingGoogleId feed
            // the Apple ID and the Android URL.
            if (!Application.isEditor) {
                var title = TextSource.TextSource.Instance.GetText(txtRateTitle, string.Empty);
                var message = TextSource.TextSource.Instance.GetText(txtRateMessage, string.Empty);

                MobileNativeRateUs alert = new MobileNativeRateUs(title,message);
                alert.SetAppleId(ratingAppleId);
                alert.SetAndroidAppUrl(ratingGoogleId);

                alert.OnComplete = (result) => {
                    Debug.LogFormat("User response to prompt: {0}", result);
                };

                alert.Start();
            }
        }

        // Playlist starts at the ready of playlist
        void SetupPlaylist(PlaylistController controller, string playlist) {
            // Enables the controller, then checks every frame. TakeWhile completes the stream on
            // the first frame the controller is ready, and the completion callback starts the
            // named playlist.
            if (controller == null) return;

            controller.gameObject.SetActive(true);
            controller.startPlaylistOnAwake = true;
            
            Observable.EveryUpdate()
                .TakeUntilDestroy(this)
                .TakeWhile(l => !controller.ControllerIsReady) 
                .DoOnCompleted( () => {
                    controller.StartPlaylist(playlist);                    
                })
                .Subscribe();
        }

        /// <summary>
        /// Both volumes jump to `from` at once, then fade to `to` over fadeTime: 0 to 1 on
        /// entrance, 1 to 0 on exit.
        /// </summary>
        void FadePlaylists(float from, float to) {
            waves.PlaylistVolume = from;
            music.PlaylistVolume = from;

            waves.FadeToVolume(to, fadeTime);
            music.FadeToVolume(to, fadeTime);
        }

        /// <summary>
        /// Quits at once, with none of the confirmation that ButtonExit asks for.
        /// </summary>
        public void ExitGame() {
            Debug.Log("Request game exit");
            Application.Quit();
        }
    }
}
