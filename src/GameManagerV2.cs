/*
 * Runs one play of a level, from scene start to the return to the start menu. Start picks and
 * builds the level, sets the oil goal and wires the reactive properties, so caught oil raises
 * EnergyRatio and a ratio of 1 wins. Update then moves the player from touch input and tracks the
 * cave under the pipe each frame. DropPipe starts the Drill coroutine, which stops play, sprays
 * the cave's oil for the player to catch, and resumes play afterwards. Running out of energy leads
 * through Lose to a continue offer or to GameOver, while the ended and offering flags keep the win
 * and loss paths from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;
using DG.Tweening;
using Brinonor.OilHunt2.Tutorial;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Runs the game scene: builds the level, moves the player from touches, drills caves and sprays
    /// their oil, counts the oil caught and ends the game in a win (the balloon collects the player) or
    /// a loss (the continue offer, the oil flood and the game-over panel).
    /// </summary>
    public class GameManagerV2 : GameManagerBase
    {
        [SerializeField]
        protected Camera cam;
        [SerializeField]
        protected GameUI gameUI;
        [SerializeField]
        protected OilSpawner spawner;
        [SerializeField]
        protected LevelData defaultLevel;
        [SerializeField]
        protected float gameOverTime = 1.5f;

        public float LevelOilGoal { get; protected set; }
        public LevelController Level { get; protected set; }
        public PlayerCatcher Player { get; protected set; }
        public OilSpawner Spawner { get { return spawner; } }
        public List<OilCaveData> Caves { get; protected set; }
        public OilCaveData OverCave { get; protected set; }
        public bool IsDrilling { get; protected set; }
        public float GroundY { get; protected set; }

        private GameSettings settings;
        private AppManager app;
        /// <summary>
        /// Null forces UpdateCaves to raise OnOverCave on the next frame even if the answer has not
        /// changed.
        /// </summary>
        private bool? wasOverCave;
        private float touchStartTime;
        /// <summary>
        /// Set once a win or a game over begins; it stops Update, the resume after a drill, and
        /// further catches.
        /// </summary>
        private bool ended;
        /// <summary>
        /// True while the continue offer is open, so Update does not call Lose again.
        /// </summary>
        private bool offering;
        /// <summary>
        /// Oil that each caught particle is worth, set for each drill from the oil extracted and
        /// the particle count.
        /// </summary>
        private float oilPerParticle;
        /// <summary>
        /// Continues used in this play, counted separately for ads and tokens, each against its own
        /// party limit.
        /// </summary>
        private int adContinues;
        private int tokenContinues;

        void Start()
        {
            app = AppManager.Instance;
            settings = GameSettings.Instance;

            var level = defaultLevel;
            // The tutorial level takes priority over a player level, which takes priority over the
            // default.
            if (app.InTutorial)
            {
                level = TutorialSettings.Instance.tutorialLevel;
            }
            else if (app.GetParameter("UsePlayerLevel", false))
            {
                level = app.PlayerData.GetPlayLevel();
            }
            Level = LevelController.CreateLevelController(level, cam);
            Caves = LevelPanner.MainPanner.BlockQueue.SelectMany(b => b.OilCaves).ToList();

            // A flood fills the caves of the next level played.
            if (app.OilFloodPending)
            {
                // Cleared at once so the flood applies to one level only.
                app.OilFloodPending = false;
                float ratio = settings.party.floodFillRatio;
                foreach (var cave in Caves)
                {
                    cave.SetOilAmountLevel(cave.CaveAreaAmount * ratio, ratio, true);
                }
            }
            // The goal is a share of all the level's oil after any flood: caves of 40 and 60 with
            // winRatio 0.5 give a goal of 50.
            LevelOilGoal = Caves.Sum(c => c.Amount) * level.winRatio;

            GroundY = Level.Center.y;
            OilParticle.FloorReference = GroundY;
            Player = Instantiate(settings.prefabs.player, new Vector3(Level.Center.x, GroundY, 0f), Quaternion.identity);
            Player.Setup(this);
            Player.MoveLimits = LevelPanner.Limits;
            Player.SetAnim(0, Player.anims.idleNoPipe, true);
            Player.OnTrigger += HandleCatch;

            PlayerEnergy.Value = settings.movement.startingEnergy;
            // EnergyRatio is progress toward the goal, not energy: 25 oil against a goal of 50
            // gives 0.5.
            PlayerOilCollected.TakeUntilDestroy(this).Subscribe(oil => EnergyRatio.Value = oil / LevelOilGoal);
            // Take(1) makes Win fire once, on the first frame the ratio reaches 1.
            EnergyRatio.TakeUntilDestroy(this).Where(ratio => ratio >= 1f).Take(1).Subscribe(_ => Win());
            GamePaused.TakeUntilDestroy(this).Subscribe(paused => Time.timeScale = paused ? 0f : 1f);

            DigAllowed = true;
            gameUI.CaveRun.Setup(this);
            gameUI.PauseButton.onClick.AddListener(() => GamePaused.Value = true);
            app.Fade(0f, -1f);
        }

        protected override void OnDestroy()
        {
            // The time scale is global and outlives the scene, so a paused game would otherwise
            // leave the next scene frozen.
            Time.timeScale = 1f;
            base.OnDestroy();
        }

        void Update()
        {
            if (ended || Player == null || GamePaused.Value)
            {
                return;
            }

            MovePlayer();
            UpdateCaves();

            // Oil still spraying or a drill still under way can refill energy, so the loss waits
            // for both to finish; offering stops it from firing again while the offer is shown.
            if (PlayerEnergy.Value <= 0f && !IsDrilling && !offering && !spawner.Spawning)
            {
                Lose(true);
            }
        }

        /// <summary>
        /// A touch right or left of the screen centre (or of the player) runs that way, past the dead
        /// zone and once held minTapTime; without one the player brakes to a stop.
        /// </summary>
        void MovePlayer()
        {
            var m = settings.movement;
            // Only the first touch counts, and a touch in its Ended phase counts as none.
            bool touching = Input.touchCount > 0 && Input.GetTouch(0).phase != TouchPhase.Ended;
            if (touching && !IsTouching)
            {
                touchStartTime = Time.time;
                // Each new touch costs a fixed amount of energy, once, at its start.
                PlayerEnergy.Value -= m.inputStartEnergy;
            }
            IsTouching = touching;

            float direction = 0f;
            if (touching)
            {
                TouchLastTime = Time.time;
                var position = Input.GetTouch(0).position;
                // The depth passed is the camera's distance to the z = 0 plane, where the player
                // was placed, so the touch maps onto that plane.
                var world = cam.ScreenToWorldPoint(new Vector3(position.x, position.y, -cam.transform.position.z));
                float reference = m.refScreenCenter ? cam.transform.position.x : Player.transform.position.x;
                // Example: with reference 0, dead zone 0.5 and the touch held past minTapTime, a
                // touch at world x 2 gives direction +1 and a touch at 0.3 gives 0.
                if (Time.time - touchStartTime >= m.minTapTime && Mathf.Abs(world.x - reference) > m.movementDeadZone)
                {
                    direction = Mathf.Sign(world.x - reference);
                }
            }

            // At or below the exhaustion threshold, speed is scaled to exhaustionSpeed: with
            // exhaustionSpeed 2 and moveSpeed 5 the multiplier is 0.4.
            float multiplier = PlayerEnergy.Value <= m.exhaustionThreshold ? m.exhaustionSpeed / m.moveSpeed : 1f;
            Vector3 moved;
            if (direction != 0f && PlayerEnergy.Value > 0f)
            {
                moved = Player.Move(direction * m.accelerateSpeed, multiplier, false);
            }
            else
            {
                // The brake pushes against the current speed; a player already at rest gets no
                // push.
                float brake = Player.MoveSpeed == 0f ? 0f : -Mathf.Sign(Player.MoveSpeed) * m.decelerateSpeed;
                moved = Player.Move(brake, multiplier, true);
            }

            if (Player.MoveSpeed != 0f)
            {
                // Energy drains while the player is moving for any reason, braking included, and
                // never drops below 0.
                PlayerEnergy.Value = Mathf.Max(0f, PlayerEnergy.Value - m.energyRate * Time.deltaTime);
            }
            // The level pans the opposite way by the distance moved.
            LevelPanner.PanAll(-moved.x, cam);
        }

        /// <summary>
        /// The cave under the pipe that still holds oil; the drill buttons follow it.
        /// </summary>
        void UpdateCaves()
        {
            float pipeX = Player.PipeSpawn.position.x;
            // The first listed cave that still has oil and whose view spans the pipe's x; an
            // emptied cave is skipped.
            OverCave = Caves.FirstOrDefault(c => c != null && c.Amount > 0f
                && c.View.Bounds.min.x <= pipeX && pipeX <= c.View.Bounds.max.x);
            bool isOver = OverCave != null;
            if (wasOverCave != isOver)
            {
                wasOverCave = isOver;
                SetOverCave(isOver);
            }
        }

        public override void DropPipe()
        {
            // Drilling needs a cave under the pipe, and no drill, ending or stopped play already
            // under way.
            if (!DigAllowed || IsDrilling || ended || OverCave == null)
            {
                return;
            }

            IsDrilling = true;
            StopPlay();
            Player.IsAnimateMove = false;
            Player.SetAnim(0, Player.anims.pipeDrop, false);
            Observable.FromCoroutine(() => Drill(OverCave)).TakeUntilDestroy(this).Subscribe();
        }

        /// <summary>
        /// The pipe grows down from the player's hands to its full height, then drops into the ground
        /// with its top pipeFloorHeight above it; where its tip ends up decides the hit.
        /// </summary>
        IEnumerator Drill(OilCaveData cave)
        {
            var c = settings.caves;
            var spawn = Player.PipeSpawn.position;
            var pipe = Instantiate(settings.prefabs.pipe, spawn, Quaternion.identity);
            // The pipe lays out its sprites in Start.
            yield return null;
            pipe.SetHoleSettings(GroundY);
            // ExpandHeight returns true while the pipe is still growing; each frame the pipe is
            // moved down by its height so far, and the hole is updated to match.
            while (pipe.ExpandHeight(c.pipeExtendSpeed, c.pipeMaxHeight))
            {
                pipe.transform.position = spawn + Vector3.down * pipe.Height;
                pipe.HoleUpdate();
                yield return null;
            }

            float top = GroundY + c.pipeFloorHeight;
            // The drop is a DOTween move, polled each frame until it finishes so the hole keeps up
            // with it.
            var drop = pipe.transform.DOMoveY(top - pipe.Height, c.pipeFallTime).SetEase(c.pipeInsertCurve);
            while (drop.IsActive())
            {
                pipe.HoleUpdate();
                yield return null;
            }
            pipe.HoleUpdate();

            var tip = pipe.transform.position;
            // The oil level is read before ExtractOil changes it; the spray speed below uses this
            // earlier level.
            float fill = cave.OilLevel;
            float levelRatio, oil;
            bool bonus;
            if (!cave.ExtractOil(tip, pipe.GetFudgeVector(c.pipeFudgeFactor), out levelRatio, out bonus, out oil))
            {
                Player.ExecuteAnim(0, new[] { Player.anims.loseStart, Player.anims.loseLoop });
                yield return new WaitForSeconds(c.missPaddingTime);
            }
            else
            {
                // Drain time is oil divided by drain speed: 30 oil at 10 per second drains for 3
                // seconds.
                cave.View.AnimateOilLevel(tip, cave.OilLevel, oil / c.oilDrainSpeed, c);
                yield return new WaitForSeconds(c.drainTimeStartCatch);

                var catchSettings = settings.oilCatch;
                // Spray time grows with the oil: minimumTime 1, 30 oil and oilDurationUnit 10 give
                // 4 seconds.
                float duration = catchSettings.minimumTime + oil / catchSettings.oilDurationUnit;
                spawner.transform.position = new Vector3(tip.x, top, 0f);
                int count = spawner.SetParticleCeiling(duration);
                // Each particle is worth an equal share of the oil; with no particles the share is
                // 0, avoiding a division by zero.
                oilPerParticle = count > 0 ? oil / count : 0f;
                // Lerp clamps its fraction to the range 0 to 1, so any level at or above
                // oilRatioToMaxSpeed sprays at the top speed.
                float speed = Mathf.Lerp(catchSettings.spraySpeedMin, catchSettings.spraySpeedMax, fill / catchSettings.oilRatioToMaxSpeed);
                spawner.SpawnOil(duration, speed);

                // The player can move during the spray to catch the oil, while DigAllowed stays
                // false so no second drill starts.
                ResumePlayer();
                yield return null;
                while (spawner.Spawning)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(catchSettings.cooldown);
            }

            pipe.AnimateAlpha(0f, c.pipeFadeTime, true);
            IsDrilling = false;
            // A win reached by catching this spray has already ended the game, and play must not
            // resume.
            if (!ended)
            {
                ResumePlay();
            }
        }

        void ResumePlayer()
        {
            Player.CanMove = true;
            Player.IsAnimateMove = true;
            Player.ForceAnimRefresh = true;
        }

        /// <summary>
        /// The player moves again and the drill buttons follow the cave under the pipe.
        /// </summary>
        void ResumePlay()
        {
            ResumePlayer();
            DigAllowed = true;
            // Clearing this makes the next UpdateCaves raise OnOverCave again, so the drill
            // buttons that StopPlay hid can return.
            wasOverCave = null;
        }

        void HandleCatch(Collider2D other)
        {
            var oil = other.GetComponent<OilParticle>();
            // InPlayer marks a particle already caught, so each particle counts once; catches
            // after the end are ignored.
            if (oil == null || oil.InPlayer || ended)
            {
                return;
            }

            oil.InPlayer = true;
            oil.HideParticle(true);
            // A catch both restores energy, scaled by oilEnergyMultiplier, and adds to the
            // collected total that drives EnergyRatio and the win.
            PlayerEnergy.Value += oilPerParticle * settings.oilCatch.oilEnergyMultiplier;
            PlayerOilCollected.Value += oilPerParticle;
        }

        void StopPlay()
        {
            Player.CanMove = false;
            Player.MoveSpeed = 0f;
            DigAllowed = false;
            gameUI.CaveRun.ShowButtons(false);
        }

        void Win()
        {
            if (ended)
            {
                return;
            }
            ended = true;
            StopPlay();

            // Levels won is compared before and after, so no quest update is flagged in the
            // tutorial or if MarkLevelWin leaves the count unchanged.
            int levelsBefore = app.PlayerData.levelsWon.Value;
            // The tutorial level is not one of the player's levels.
            if (!app.InTutorial)
            {
                app.PlayerData.MarkLevelWin();
                app.DataSave();
            }
            bool questUpdate = app.PlayerData.levelsWon.Value != levelsBefore;

            Observable.FromCoroutine(WinSequence).TakeUntilDestroy(this).Subscribe(_ =>
            {
                if (questUpdate)
                {
                    app.SetParameter("QuestUpdate", true);
                }
                EndGame(false);
            });
        }

        /// <summary>
        /// The balloon lands by the player, takes in the player and the oil, and flies off.
        /// </summary>
        IEnumerator WinSequence()
        {
            var anim = OverworldSettings.Instance.animation;
            var playerT = Player.transform;
            float depth = -cam.transform.position.z;
            // The balloon starts shipStartOffset pixels above the top of the screen, converted to
            // a world height on the player's plane.
            float top = cam.ScreenToWorldPoint(new Vector3(0f, cam.pixelHeight + anim.shipStartOffset, depth)).y;
            var land = new Vector3(playerT.position.x + anim.shipPickupDistance, GroundY + anim.shipPadding, 0f);

            var ship = Instantiate(settings.prefabs.balloon, new Vector3(land.x, top, 0f), Quaternion.identity);
            ship.PlayIdle(false);
            Player.IsAnimateMove = false;
            Player.SetAnim(0, Player.anims.idleNoPipe, true);
            yield return null;

            ship.PlayBurnerSound(false, anim.shipLandTime);
            yield return Wait(ship.transform.DOMove(land, anim.shipLandTime).SetEase(anim.shipLandCurve));
            ship.PlayIdle(true);
            yield return new WaitForSeconds(anim.landPause);

            Player.FlipX = ship.PlayerAttachPosition.x < playerT.position.x;
            Player.SetAnim(0, Player.anims.walk, true);
            yield return Wait(playerT.DOMove(ship.PlayerAttachPosition, anim.walkShipTime));
            yield return new WaitForSeconds(anim.attachDelay);

            ship.AttachPlayer(playerT, true);
            ship.PlayAttachHose(true);
            Player.ExecuteAnim(0, new[] { Player.anims.grabHose, Player.anims.oilDepositIntro, Player.anims.oilDeposit });
            ship.PlayOilSuction(() => ship.AnimateOilFill(true, anim.fillTime));
            // The wait covers the longer of the suction time and the blow event, then the fill and
            // the detach delay: suctionTime 2, BlowOilEventTime 1.5, fillTime 1 and detachDelay
            // 0.5 give 3.5 seconds.
            yield return new WaitForSeconds(Mathf.Max(anim.suctionTime, ship.BlowOilEventTime) + anim.fillTime + anim.detachDelay);

            Player.SetAnim(0, Player.anims.balloonHang, true);
            ship.PlayMonsterRide(true);
            yield return new WaitForSeconds(ship.HoseRideTime);

            ship.PlayBurnerSound(true, anim.shipLaunchTime);
            yield return Wait(ship.transform.DOMoveY(top + anim.shipTakeOffPadding, anim.shipLaunchTime).SetEase(anim.shipLaunchCurve));
        }

        static IEnumerator Wait(Tween tween)
        {
            while (tween.IsActive())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Out of energy with no oil left to catch: a continue when the party settings allow one, else
        /// the game is over.
        /// </summary>
        void Lose(bool allowContinue)
        {
            // Set first, so Update stops calling Lose while the outcome is decided.
            offering = true;
            StopPlay();
            var party = settings.party;
            bool allowAd = adContinues < party.continueCount;
            bool allowToken = tokenContinues < party.continueCountCurrency;
            // A continue needs enough progress and a remaining use of either kind: with
            // continueCount 1 and one ad continue already used, only a token continue can still be
            // offered.
            if (allowContinue && EnergyRatio.Value >= party.continueRatio && (allowAd || allowToken))
            {
                gameUI.Continue.ShowContinue(allowAd, Continue, GameOver);
                return;
            }
            gameUI.Continue.ShowPanel(true);
            // With no offer, the panel still shows, its continue is cancelled and the game-over
            // path runs at once.
            gameUI.Continue.CancelContinue();
            GameOver();
        }

        void Continue(bool useCurrency)
        {
            if (useCurrency)
            {
                tokenContinues++;
            }
            else
            {
                adContinues++;
            }
            // Energy restarts at a share of the starting energy: 100 at startingRatio 0.5 gives
            // 50.
            PlayerEnergy.Value = settings.movement.startingEnergy * settings.movement.startingRatio;
            gameUI.Continue.ShowPanel(false);
            offering = false;
            ResumePlay();
        }

        /// <summary>
        /// The flood meter counts the loss (a full count floods the next level), then the game-over panel.
        /// </summary>
        void GameOver()
        {
            ended = true;
            bool flood = app.PlayerData.DecrementOilFloodCounter();
            // Combined with OR, so a flood already pending is not cleared by a loss that does not
            // fill the count.
            app.OilFloodPending |= flood;
            app.DataSave();
            gameUI.Continue.AnimateOilFlood(flood, () =>
            {
                gameUI.GameOver.ShowPanel(true);
                Observable.Timer(TimeSpan.FromSeconds(gameOverTime)).TakeUntilDestroy(this).Subscribe(_ => EndGame(true));
            });
        }

        void EndGame(bool didLose)
        {
            // The result goes through the app parameters, which outlive this scene, for the start
            // menu to read.
            app.SetParameter("DidPlayerLose", didLose);
            SceneManager.LoadScene("StartMenu");
        }

        public override void DebugEndGame(bool didLose)
        {
            // Ignored after the end or while a continue is offered; a debug loss skips the
            // continue offer.
            if (ended || offering)
            {
                return;
            }
            if (didLose)
            {
                Lose(false);
            }
            else
            {
                Win();
            }
        }
    }
}
