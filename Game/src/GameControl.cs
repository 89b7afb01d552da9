/*
 * Runs one round of the bubble-shooting game. On wake it picks the level: a negative LevelID means
 * an endless round. It then fills the level's colour list and theme, and on start either lays out
 * the wheel or restores a saved snapshot; pointer input then becomes cannon shots. Each hit
 * reported to OnBeadCollideWheel attaches, clears or drops beads and ends in CheckState, which
 * recomputes stars, progress and cannon contents and checks the end conditions, while physics
 * updates measure danger beads against the wall rectangle. Restart, next level, time reversal and
 * endless rounds rebuild the controller, so static fields carry LevelID and the snapshot from one
 * instance to the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BelviNia.TJAndroid;

/// <summary>
/// EXAwake stores each new controller in the static Instance, and the rest of the game reaches the
/// current round through it.
/// </summary>
public class GameControl : EXMonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public static GameControl Instance;
    /// <summary>
    /// none stays set when the controller is destroyed before any end state is reached, and
    /// EXOnDestroy reports that case separately from wall, skull and success.
    /// </summary>
    public enum GameOverType { none, wall, skull, success }
    public LevelData selectLevel;
    public bool laserMode;
    /// <summary>
    /// Highest cleared percentage reached so far, 0 to 100. CheckProgress only ever raises it, and
    /// CheckState gives one star below 50 and two at or above it.
    /// </summary>
    public int progress;
    /// <summary>
    /// Bead count on the wheel right after layout, used as the denominator of progress; a time
    /// reversal restores it from LastBeadCount so progress keeps its original scale.
    /// </summary>
    private int totalBead;
    public int score;
    public RectTransform flyPathContent;
    public Transform starTargets;
    public static ThemeType themeType;
    public enum ThemeType { day, night }
    /// <summary>
    /// One-based index into GameData.LevelDatas. A negative value set before a new controller wakes
    /// selects an endless entry instead: -3 becomes 3 and loads GameData.Infinites[2].
    /// </summary>
    public static int LevelID = 1;

    private static int SuccessCount = 0;
    private static int FailCount = 0;
    private static int GameCount = 0;
    private static int GameOverShowAdCount = 0;
    private static int GameEndCount = 0;
    /// <summary>
    /// Unscaled time at wake; EXUpdate offers the extra laser button once 120 seconds have passed
    /// since this point.
    /// </summary>
    private float startTimePoint;
    private int startScore;
    public static int ADTimeReversalCount = 0;
    /// <summary>
    /// Holds Time.time at start, and EXOnDestroy turns it into the elapsed seconds of the round.
    /// </summary>
    private float gameTime = 0;

    public bool isShot;

    public bool isInfinity;

    public float wallCollisionRadius;

    public Transform leftWall;
    public Transform rightWall;
    public Transform topWall;
    public Transform BottomWall;
    /// <summary>
    /// Inner playing area set in EXAwake; a shot bead that attaches with its position outside it is
    /// dropped again and handed back to the cannon.
    /// </summary>
    public Rect unCollisionRect;

    /// <summary>
    /// DoRevive allows the ShowIncent revive only while this is below 1, so at most one per
    /// controller.
    /// </summary>
    public int adReviveCount = 0;

    public const float wallWidth = 1f;

    private bool hasADLaser = false;

    PropButton adLaser;

    /// <summary>
    /// A shot can start only when no bead is in flight and the cannon reports ready.
    /// </summary>
    public bool shotReady {
        get {
            return !isShot && Cannon.Instance.ready;
        }
    }
    
    /// <summary>
    /// Reports the outcome only for numbered levels. The static success and fail counters move only
    /// above level 5, while GameEnd counts from level 5 on.
    /// </summary>
    public override void EXOnDestroy()
    {
        base.EXOnDestroy();
        if (!isInfinity)
        {
            // 统计
            switch (gameOverType)
            {
                case GameOverType.none:
                    TJGA.FailLevel("level" + LevelID, "秒退");
                    break;
                case GameOverType.wall:
                    if (LevelID > 5)
                    {
                        FailCount++;
                        GameCount++;
                    }
                    GameData.GameFailCount = GameData.GameFailCount + 1;
                    TJGA.FailLevel("level" + LevelID, "撞墙");
                    break;
                case GameOverType.skull:
                    if (LevelID > 5)
                    {
                        FailCount++;
                        GameCount++;
                    }
                    GameData.GameFailCount = GameData.GameFailCount + 1;
                    TJGA.FailLevel("level" + LevelID, "撞鬼");
                    break;
                case GameOverType.success:
                    if (LevelID > 5)
                    {
                        SuccessCount++;
                        GameCount++;
                    }
                    TJGA.FinishLevel("level" + LevelID);
                    break;
            }
            // The first_lost event fires only in the teardown where the persistent fail count has
            // just become 1 through a wall or skull loss.
            if (GameData.GameFailCount == 1 && (gameOverType == GameOverType.wall || gameOverType == GameOverType.skull))
                TJGA.HolaT0O("first_lost");
            GameEnd();
            // Converts the start stamp into elapsed seconds, which the report below truncates to
            // an int; stars are reported as 0 unless the round succeeded.
            gameTime = Time.time - gameTime;
            TJGA.HolaT09(LevelID, gameOverType == GameOverType.success ? 1 : 0, gameOverType == GameOverType.success ? BeadWheel.Instance.StarCount : 0, score, (int)gameTime);
        }
    }
    /// <summary>
    /// Counts a finished round at level 5 or above for every end state except none; endless rounds
    /// are not counted.
    /// </summary>
    void GameEnd()
    {
        if (!isInfinity)
            switch (gameOverType)
            {
                case GameOverType.none:
                    break;
                case GameOverType.wall:
                    if(LevelID >= 5)
                        GameEndCount ++;
                    break;
                case GameOverType.skull:
                    if(LevelID >= 5)
                        GameEndCount ++;
                    break;
                case GameOverType.success:
                    if(LevelID >= 5)
                        GameEndCount ++;
                    break;
            }
    }

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
        startTimePoint = Time.unscaledTime;
        // Insets the walls by half of (CollisionRadius + 1) on each side. With walls at x = -300
        // and 300 and a radius of 40, x becomes -279.5 and the width 559.
        unCollisionRect = new Rect(
            leftWall.localPosition.x + (Bead.CollisionRadius + 1f) / 2f,
            BottomWall.localPosition.y + (Bead.CollisionRadius + 1f) / 2f, 
            (rightWall.localPosition.x - leftWall.localPosition.x - Bead.CollisionRadius -1f),
            (topWall.localPosition.y - BottomWall.localPosition.y - Bead.CollisionRadius -1f));
        // Half the inner width, 279.5 in the example above, is the reach limit toward the side
        // walls in EXFixedUpdate.
        wallCollisionRadius = unCollisionRect.width / 2f;
        // A negative LevelID marks an endless round; the sign is flipped back so the same number
        // indexes GameData.Infinites.
        if (LevelID < 0) {
            themeType = ThemeType.day;
            isInfinity = true;
            LevelID = -LevelID;
            selectLevel = GameData.Infinites[LevelID - 1];
        } else {
            // Themes repeat every 75 levels, and night is used when (LevelID + 2) % 75 is above
            // 30. Level 28 gives 30 and is day, level 29 gives 31 and is night, and level 73 gives
            // 0 and is day again.
            if ((LevelID + 2) % 75  > 30) {
                themeType = ThemeType.night;
            } else {
                themeType = ThemeType.day;
            }
            selectLevel = GameData.LevelDatas[LevelID - 1];
        }
        startScore = selectLevel.highScore;
        // The level's starting bubble types join the colour list first. The loop below then adds
        // the lowest unused types from 1 to 34 until numColours is reached, and adds nothing if
        // the list is already that long.
        foreach (var item in selectLevel.startingNewBubbles)
            if (!selectLevel.typeList.Contains((BeadType)item))
                selectLevel.typeList.Add((BeadType)item);
        for (int i = 1; i < 35; i++) {
            if (selectLevel.typeList.Count < selectLevel.numColours) {
                if (!selectLevel.typeList.Contains((BeadType)i))
                    selectLevel.typeList.Add((BeadType)i);
            } else {
                break;
            }
        }
        AnotherBeadWheel.Instance.Reset();
        // Level start is reported only for numbered levels, matching the reporting in EXOnDestroy.
        if(!isInfinity)
            TJGA.StartLevel("level" + LevelID);
    }

    /// <summary>
    /// Set by every end path (wall, skull, success, endless clear) and cleared only by ToRevive.
    /// While set, input, danger checks and new collisions are ignored.
    /// </summary>
    public bool gameOver = false;
    public GameOverType gameOverType;
    public int clearCount;
    /// <summary>
    /// True while BeadExhaust is dropping punishment beads; it blocks a second exhaust and makes
    /// DoSpin refuse.
    /// </summary>
    bool beadFilling = false;
    AudioSource laserAS;
    /// <summary>
    /// True during the intro spin and DoSpin. It stops danger checks, pointer input and game-over
    /// by collision, and beads that hit the wheel meanwhile drop off.
    /// </summary>
    public bool spinning;

    public override void EXStart()
    {
        base.EXStart();
        // Time reversal path: rebuilds the wheel and cannon from the static snapshot taken by
        // NearGameEnd, and clears the flag so the next controller starts fresh.
        if (isTimeReversal) {
            isTimeReversal = false;
            foreach (var item in LastBeads) {
                BeadWheel.Instance.AddBead(item.Key, item.Value);
            }
            BeadWheel.Instance.rotateAnimation.transform.rotation = LastRotation;
            BeadWheel.Instance.transform.localScale = Vector3.one;
            totalBead = LastBeadCount;

            int i = 0;
            // The first stored type is the bead passed to NearGameEnd, so it goes back into slot 0
            // ahead of the remaining cannon beads.
            foreach (var item in LastCannon) {
                Cannon.Instance.Load(i++, item);
            }
            Cannon.Instance.CheckState();
        } else {
            // A fixed layout is used when the level has one; otherwise numLayers random layers are
            // generated.
            if (selectLevel.layout.Count > 0) {
                foreach (var item in selectLevel.layout) {
                    BeadWheel.Instance.AddBead(new Point(item.Key), (BeadType)item.Value);
                }
            } else {
                BeadWheel.Instance.RandomLoad(selectLevel.numLayers);
            }
            // Only a fresh start goes through the tutorial or intro spin; the restored path skips
            // both and leaves spinning false.
            CheckTeaching();
            totalBead = BeadWheel.Instance.beadCount;
            Cannon.Instance.Init(selectLevel);
        }

        AnotherCamera.Instance.Draw();
        CheckState(true);
        // The first star display shows the endless clear count, or -1 on numbered levels.
        if (isInfinity) {
            Mtest.Instance.Star[0].SetNum(selectLevel.numStar);
        } else {
            Mtest.Instance.Star[0].SetNum(-1);
        }
        gameTime = Time.time;
        Debug.Log("---------GameControl------Start--------------");
    }

    /// <summary>
    /// Shows a tutorial on the listed level numbers of numbered rounds and keeps wheel collisions
    /// off until TeachingEnd turns them back on and starts the intro spin. Any other level starts
    /// the spin straight away.
    /// </summary>
    void CheckTeaching()
    {
        int teachId = 0;
        string title = null;
        PropType propType = PropType.None;
        if (!isInfinity) {
            switch (LevelID) {
                case 1:
                    teachId = 1;
                    title = "Click to launch";
                    break;
                case 3:
                    teachId = 2;
                    title = "Match 3 Bubble of the\nsame color to pop";
                    break;
                case 5:
                    teachId = 3;
                    title = "Rotation";
                    propType = PropType.Spin;
                    break;
                case 7:
                    teachId = 4;
                    title = "Refresh";
                    propType = PropType.刷新顺序;
                    break;
                case 9:
                    teachId = 5;
                    title = "Laser";
                    propType = PropType.Laser;
                    break;
                case 12:
                    teachId = 6;
                    title = "Bubble Bomb";
                    propType = PropType.炸弹消除;
                    break;
                case 15:
                    teachId = 7;
                    title = "Bubble Repellent";
                    propType = PropType.震荡消除;
                    break;
                case 23:
                    teachId = 8;
                    title = "Stone";
                    break;
                case 30:
                    teachId = 9;
                    title = "Break ice cubes";
                    break;
                case 53:
                    teachId = 10;
                    title = "Be careful";
                    break;
                case 93:
                    teachId = 11;
                    title = "Green ice cubes";
                    break;
                case 153:
                    teachId = 12;
                    title = "Zombie";
                    break;
                case 233:
                    teachId = 13;
                    title = "Bomb";
                    break;
                case 333:
                    teachId = 14;
                    title = "Black hole";
                    break;
                case 483:
                    teachId = 15;
                    title = "Snowball";
                    break;
                case 683:
                    teachId = 16;
                    title = "Gear";
                    break;
                case 933:
                    teachId = 17;
                    title = "Meteor";
                    break;
            }
        }
        if (teachId > 0) {
            BeadWheel.Instance.Collision = false;
            ViewRoot.Main.OpenView(View<TeachGameView>.Info);
            // The tutorial view takes a zero-based id, while 0 here means no tutorial.
            TeachGameView.Current.teachId = teachId - 1;
            TeachGameView.Current.propType = propType;
            TeachGameView.Current.titleText.text = LanguageManager.Get(title);
        } else {
            StartCoroutine(startSpin());
        }
    }
    public void TeachingEnd() {
        BeadWheel.Instance.Collision = true;
        StartCoroutine(startSpin());
    }

    /// <summary>
    /// Intro animation. The wheel shrinks to zero, waits 0.2 s, then grows back over 1.6 s while
    /// turning at -1220 degrees per second under drag 0.7. Collisions stay off and spinning stays
    /// true until the growth completes. ProtectImage.Add and Sub are called as a pair around the
    /// setup.
    /// </summary>
    IEnumerator startSpin() {
        ProtectImage.Add(false);
        spinning = true;
        BeadWheel.Instance.transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(0.2f);
        if (isInfinity) {
            GameView.Current.SetInfinityStar();
        }
        BeadWheel.Instance.transform.DOScale(Vector3.one, 1.6f).SetEase(Ease.InOutSine).OnComplete(() => {
            spinning = false;
            BeadWheel.Instance.Collision = true;
        });
        BeadWheel.Instance.rotateAnimation.angularDrag = .7f;
        BeadWheel.Instance.rotateAnimation.angularVelocity = -20 * 61;
        BeadWheel.Instance.Collision = false;
        ProtectImage.Sub();
    }
    
    /// <summary>
    /// While the pointer is held, the aim tip follows the vector from the cannon to the pointer.
    /// </summary>
    public override void EXUpdate() {
        base.EXUpdate();
        if (onPointer && Input.GetMouseButton(0) && shotReady && !gameOver) {
            // Maps mouse pixels to game units centred on the screen middle. On a 1080-pixel-wide
            // screen with GameResolution.x 720, mouse x 810 gives (0.75 - 0.5) * 720 = 180.
            Vector2 screenPos = new Vector2(
                (Input.mousePosition.x / Screen.width - 0.5f) * ViewRoot.GameResolution.x,
                (Input.mousePosition.y / Screen.height - 0.5f) * ViewRoot.GameResolution.y);
            Vector2 stickVector = screenPos - (Vector2)Cannon.Instance.transform.localPosition;
            if (laserMode)
                LaserTip.Instance.Set(stickVector);
            else
                ArrowTip.Instance.Set(stickVector);
        }

        // Checked only once, after 120 unscaled seconds. hasADLaser is set even when the button is
        // not added because level 13 is locked or laser mode is already on.
        if (Time.unscaledTime - startTimePoint > 120 && !hasADLaser) {
            hasADLaser = true;
            if (!GameData.IsLevelLocked(13) && !laserMode) {
                AddADLaser();
            }
        }
    }

    //游戏开始两分钟后，激光道具要展示广告赠送
    public void AddADLaser() {
        // Creates at most one extra laser button and places it among the prop buttons.
        if (adLaser == null) {
            adLaser = PrefabManager.New("PropButton.prefab").GetComponent<PropButton>();
            adLaser.transform.SetParent(GameView.Current.propContent, false);
            adLaser.propType = PropType.ADLaser;
        }
    }

    //取完激光道具后，把游戏开始两分钟出现的ADLaser销毁掉
    public void RemoveADLaser()
    {
        if (adLaser !=null)
        {
            Destroy(adLaser.gameObject);
        }
    }

    /// <summary>
    /// Measures how close each danger bead's outer edge is to the top wall and to the nearer side
    /// wall, stores the larger of the two values (clamped to 0..1) as dangerRatio, and ends the
    /// round at the first bead that reaches 1. Nothing is checked toward the bottom.
    /// </summary>
    public override void EXFixedUpdate()
    {
        base.EXFixedUpdate();
        if (spinning) return;
        if (gameOver) return;
        foreach (var item in BeadWheel.Instance.dangerBeads) {
            // trulyPos is treated as an offset from the wheel centre; CollideGameOver adds the
            // wheel position to it to place the spark.
            Vector3 pos = (Vector3)item.trulyPos;
            float angle = 0;
            float ratio = 0;
            Vector2 axis = Vector2.up;
            // The top check applies only to beads above the centre. The reach along the up axis is
            // divided by the distance to the top edge, corrected for the wheel's vertical offset.
            if (pos.y > 0) {
                angle = Vector2.Angle(axis, pos) * Mathf.Deg2Rad;
                ratio = Mathf.Clamp01(
                Mathf.Cos(angle)
                * (pos.magnitude + Bead.CollisionRadius / 2) / 
                (unCollisionRect.height / 2 - BeadWheel.Instance.transform.localPosition.y + Bead.CollisionRadius / 2)
                );
            }
            if (pos.x < 0)
                axis = Vector2.left;
            else
                axis = Vector2.right;
            // Side check example: a bead at (200, 0) with radius 40 and wallCollisionRadius 279.5
            // has angle 0 and ratio (200 + 20) / 279.5, about 0.79.
            angle = Vector2.Angle(axis, pos) * Mathf.Deg2Rad;
            ratio = Mathf.Max(ratio, Mathf.Clamp01(
                Mathf.Cos(angle)
                * (pos.magnitude + Bead.CollisionRadius / 2) / wallCollisionRadius
                ));
            item.dangerRatio = ratio;
            if (ratio >= 1) {
                CollideGameOver(item, pos);
                break;
            }
        }
    }

    /// <summary>
    /// Wall loss. It is ignored during spins or after the round has ended, shows the effects, and
    /// opens the failure view 2 s later, where the Sub pairs with the Add below.
    /// </summary>
    public void CollideGameOver(Bead b, Vector3 pos) {
        if (spinning) return;
        if (gameOver) return;
        ProtectImage.Add(false);
        gameOver = true;
        gameOverType = GameOverType.wall;

        var screenEffect = PrefabManager.New("ScreenEffect");
        screenEffect.transform.SetParent(ViewRoot.Main.transform, false);

        var impact = PrefabManager.New("ImpactSpark");
        impact.transform.SetParent(transform, false);
        // Vector3.back moves the spark one unit nearer the camera than the wheel.
        impact.transform.localPosition = BeadWheel.Instance.transform.localPosition + pos + Vector3.back;
        // Tilts the spark by quadrant: ±110 degrees above the centre and ±70 below, positive on
        // the right.
        if (pos.x > 0) {
            if (pos.y > 0)
                impact.transform.eulerAngles = new Vector3(0, 0, 110);
            else
                impact.transform.eulerAngles = new Vector3(0, 0, 70);
        } else {
            if (pos.y > 0)
                impact.transform.eulerAngles = new Vector3(0, 0, -110);
            else
                impact.transform.eulerAngles = new Vector3(0, 0, -70);
        }
        Destroy(impact, 5);

        b.DoDanger();
        DoGameOver();
        Timer.DelayToDo(this, () => {
            ViewRoot.Main.OpenView(View<GameFailedView>.Info);
            ProtectImage.Sub();
        }, 2);
        SoundManager.Play("new/gameover2.ogg");
        // DoRevive treats the value 1 here as the first failure and grants that revive for free.
        GameData.FailCount = GameData.FailCount + 1;
    }

    /// <summary>
    /// Shared by wall and skull losses and by a failed revive. It stops the wheel, hides the aim
    /// tip, and keeps the best score on the level data.
    /// </summary>
    public void DoGameOver() {
        BeadWheel.Instance.enable = false;
        if (laserMode)
            LaserTip.Instance.Set(Vector3.zero);
        else
            ArrowTip.Instance.Set(Vector3.zero);
        if (score > selectLevel.highScore)
            selectLevel.highScore = score;
    }

    /// <summary>
    /// Success. On numbered levels it stores any star improvement and unlocks the next level.
    /// LevelDatas[LevelID] is the next level because the current one sits at LevelID - 1: level 10
    /// is index 9 and unlocks index 10. Three stars opens a separate settlement view.
    /// </summary>
    public void OnGameSettlement() {
        gameOver = true;
        gameOverType = GameOverType.success;
        int newStar = 0;
        int starCount = BeadWheel.Instance.StarCount;
        if (!isInfinity)
        {
            if (selectLevel.numStar < starCount) {
                newStar = starCount - selectLevel.numStar;
                selectLevel.numStar = starCount;
            }
            if (LevelID < GameData.LevelDatas.Count && GameData.CanUnlockLevel(LevelID)) {
                 GameData.LevelDatas[LevelID].locked = false;
            }
            GameData.SaveLevelRecord();
        }
        Mtest.Instance.SetSuccess();
        Cannon.Instance.transform.DOLocalMoveY(Cannon.Instance.transform.localPosition.y - 500, .8f);
        if (starCount == 3) {
            ViewRoot.Main.OpenView(View<GameSettlement2View>.Info);
            GameSettlement2View.Current.Settlement(newStar);
        } else {
            ViewRoot.Main.OpenView(View<GameSettlementView>.Info);
            GameSettlementView.Current.Settlement(newStar);
            BeadWheel.Instance.DoStarUp();
        }
    }

    /// <summary>
    /// Ignored after the round ends or while a fill is already running.
    /// </summary>
    public void OnBeadExhaust() {
        if (gameOver) return;
        if (beadFilling) return;
        StartCoroutine(BeadExhaust());
    }

    /// <summary>
    /// Throws numPunishmentBubbles beads at the wheel from distinct angles in the upper half. With
    /// 3 beads there are 6 slots (0, 30, ..., 150 degrees), and each bead takes and removes a
    /// random one. Each starts 1000 units out and moves at 0.9 times its offset to the wheel, one
    /// bead per frame, and the cannon is refilled afterwards.
    /// </summary>
    IEnumerator BeadExhaust() {
        beadFilling = true;
        List<float> angles = new List<float>();
        int count = selectLevel.numPunishmentBubbles * 2;
        for (int i = 0; i < count; i++)
            angles.Add(180f / count * i);
        for (int i = 0; i < selectLevel.numPunishmentBubbles; i++) {
            var go = Bead.Create(BeadType.None);
            go.isBeadPunish = true;
            go.transform.SetParent(transform, false);
            int r = Random.Range(0, angles.Count);
            go.transform.localPosition = Quaternion.Euler(new Vector3(0, 0, angles[r])) * Vector3.right * 1000;
            go.rb2d.velocity = (Vector2)(BeadWheel.Instance.transform.position - go.transform.position) * .9f;
            angles.RemoveAt(r);
            yield return 1;
        }
        Cannon.Instance.FillDepot();
        Cannon.Instance.CheckState();
        beadFilling = false;
    }

    /// <summary>
    /// Returns false if the mode is already on. The hum source is created once, playing muted and
    /// looping; OnPointerDown raises its volume. Opening also removes the extra laser button.
    /// </summary>
    public bool OpenLaserMode() {
        if (laserMode) return false;
        laserMode = true;
        GameView.Current.OpenLaserMode();
        SoundManager.Play("laser_activate1.wav");
        if(laserAS == null) {
            laserAS = gameObject.AddComponent<AudioSource>();
            laserAS.clip = SoundManager.Load("laser_hum2.wav");
            laserAS.volume = 0;
            laserAS.loop = true;
            laserAS.Play();
        }
        RemoveADLaser();
        return true;
    }
    public void CloseLaserMode() {
        laserMode = false;
        GameView.Current.CloseLaserMode();
    }

    /// <summary>
    /// Opens laser mode only when the ShowIncent callback reports true; otherwise it shows a toast.
    /// </summary>
    public void ADLaserMode()
    {
        if (!laserMode)
        {
            TJSDKBase.Instance.ShowIncent((b) => {
                if (b)
                {
                   Debug.Log("激励曝光" );
                   OpenLaserMode();
                }
                else{
                   Debug.Log("无激励" );
                    TJSDKBase.Instance.toastText("暂无广告");
                }
            }, null);
        }
    }

    /// <summary>
    /// Refuses while punishment beads are filling or a spin is running, which lets ToRevive fall
    /// back to game over. Timeline: at 0.5 s the wheel runs SpinClear, at 1 s drag 0.5 starts
    /// slowing it from -1000 degrees per second, and at 2 s the effect ends and state is rechecked.
    /// The scale pulse (0.4 + 0.6 + 0.9 s) ends before that.
    /// </summary>
    public bool DoSpin() {
        if (beadFilling) {
            Debug.Log("beadFilling");
            return false;
        }
        if (spinning) {
            Debug.Log("spinning");
            return false;
        }
        spinning = true;
        var se = SpinEffect.Create();
        se.transform.SetParent(transform, false);
        se.transform.localPosition = BeadWheel.Instance.transform.localPosition;

        BeadWheel.Instance.rotateAnimation.angularDrag = .0f;
        BeadWheel.Instance.rotateAnimation.angularVelocity = -1000;
        Timer.DelayToDo(this, () => BeadWheel.Instance.SpinClear(), .5f);
        Timer.DelayToDo(this, () => BeadWheel.Instance.rotateAnimation.angularDrag = .5f, 1f);
        Timer.DelayToDo(this, () => {
            se.Remove();
            spinning = false;
            CheckState(true);
            OnClearEnd();
        }, 2f);
        DOTween.Sequence().Append(BeadWheel.Instance.transform.DOScale(Vector3.one * 1.3f, 0.4f)).AppendInterval(0.6f)
            .Append(BeadWheel.Instance.transform.DOScale(Vector3.one, 0.9f));
        SoundManager.Play("spin2.wav");
        return true;
    }

    /// <summary>
    /// Set only by a press that passed the guards in OnPointerDown, so a release without such a
    /// press does not shoot.
    /// </summary>
    bool onPointer = false;
    int fastShotCount = 0;
    public void OnPointerDown(PointerEventData eventData)
    {
        if (gameOver) return;
        if (spinning) return;
        onPointer = true;
        // The looping laser hum is created muted and is heard only while the pointer is held in
        // laser mode.
        if (laserAS != null && laserMode) laserAS.volume = SoundManager.SoundValue;
        // A prompt that allows touch closing is dismissed by the next press.
        if(PromptBox.Instance != null && PromptBox.Instance.touchClose)
            PromptBox.Instance.DoOut();
    }

    /// <summary>
    /// Fires only when the aim points more than 10 units above the cannon. In laser mode, a release
    /// before the tip reaches 95% of its length counts as a fast shot; after the third one a hint
    /// appears and the count starts over. The count is never reset otherwise, so fast shots add up
    /// over the round.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (spinning) return;
        if (!onPointer) return;
        Vector2 pos = new Vector2(
                (Input.mousePosition.x / Screen.width - 0.5f) * ViewRoot.GameResolution.x,
                (Input.mousePosition.y / Screen.height - 0.5f) * ViewRoot.GameResolution.y);
        if (shotReady) {
            Vector2 shotVector = pos - (Vector2)Cannon.Instance.transform.localPosition;
            if (laserMode) {
                if (LaserTip.Instance.currentLength / LaserTip.Instance.maxLength < .95f) {
                    fastShotCount ++;
                }
                LaserTip.Instance.Set(Vector3.zero);
            } else {
                ArrowTip.Instance.Set(Vector3.zero);
            }
            if (shotVector.y > 10) {
                Cannon.Instance.Shot(shotVector);
            }
            if (fastShotCount > 2) {
                fastShotCount = 0;
                PromptBox.Create(Instance.transform.position + (Vector3.up * 240 + Vector3.right * 165) / ViewRoot.WorldScale, LanguageManager.Get("Slide down to shoot"), null, "hlddd/未标题-2-恢复的_0005_图层-38.png", 1);
            }
        }
        onPointer = false;
        if (laserAS != null) laserAS.volume = 0;
    }

    /// <summary>
    /// Example: 80 starting beads with 30 left gives 100 * 30 / 80 = 37 after truncation, so p is
    /// 63. Extra beads such as punishment beads can push the count above the total, and p is then
    /// clamped to 0. The view shows the current p, not the stored maximum.
    /// </summary>
    void CheckProgress() {
        int p = (int)(100f * BeadWheel.Instance.beadCount / totalBead);
        p = Mathf.Clamp(100 - p, 0, 100);
        if (p > progress) progress = p;
        GameView.Current.SetProgress(p);
    }

    /// <summary>
    /// A one-shot callback: CheckState adds the clearing of detached groups, and OnClearEnd runs it
    /// once and then drops it.
    /// </summary>
    public System.Action onClearEnd;
    public void OnClearEnd() {
        if (onClearEnd != null) { onClearEnd(); onClearEnd = null; }
        CheckProgress();
    }

    /// <summary>
    /// Central recheck after each shot or spin. It queues detached groups for clearing, updates
    /// progress, stars or the endless finish, swaps cannon beads whose colour has left the wheel,
    /// triggers exhaust and the score prompt, and may call FindNextSpread.
    /// </summary>
    public void CheckState(bool isBeadShot = true) {
        if (isBeadShot) {
            var chips = BeadWheel.Instance.CheckChip();
            if (chips.Count > 0) {
                // clearCount is reset in CheckClear, so it sums the matched group and the detached
                // beads of the same shot.
                foreach (var li in chips)
                    clearCount += li.Count;
                onClearEnd += () => BeadWheel.Instance.ClearChip(chips);
            }
        }
        BeadWheel.Instance.CheckState();
        CheckProgress();

        if (isInfinity) {
            // While beads remain in an endless round, every star marker except the first is
            // removed.
            if (BeadWheel.Instance.beadCount > 0) {
                for (int i = 1; i < Mtest.Instance.Star.Length; i++) {
                    if (Mtest.Instance.Star[i] != null) {
                        Destroy(Mtest.Instance.Star[i].gameObject);
                    }
                }
            } else {
                // Endless clear: the clear count is saved, and the wheel spins up, shrinks away
                // and is replaced by a fresh controller. LevelID is negated again so the new one
                // wakes in endless mode on the same entry.
                gameOver = true;
                selectLevel.numStar++;
                GameData.SaveInfinityRecord();
                BeadWheel.Instance.enable = false;
                BeadWheel.Instance.rotateAnimation.angularVelocity *= 100;
                GameView.Current.infinityStar.DoMove();
                BeadWheel.Instance.transform.DOScale(Vector3.zero, .7f)
                .OnComplete(() => {
                    LevelID = -LevelID;
                    Destroy(this.gameObject);
                    var go = PrefabManager.New("GameControl");
                    go.transform.SetParent(GameView.Current.transform, false);
                    go.transform.SetSiblingIndex(1);
                    GameView.Current.CloseLaserMode();
                });
            }
        } else {
            // Star result for numbered levels: 1 below 50% progress, 2 at or above it, and 3 once
            // the wheel is empty.
            int result = 0;
            if (BeadWheel.Instance.beadCount > 0) {
                if (progress < 50)
                    result = 1;
                else
                    result = 2;
            } else {
                result = 3;
            }
            BeadWheel.Instance.SetStar(result);
        }

        // Any cannon bead whose colour no longer exists on the wheel is dropped and replaced by a
        // random colour that does; rangeClear beads are kept.
        if (BeadWheel.Instance.existNormalTypes.Count > 0) {
            for (int i = 0; i < Cannon.Instance.beads.Count; i++) {
                if (!BeadWheel.Instance.existNormalTypes.Contains(Cannon.Instance.beads[i].beadType) &&
                    Cannon.Instance.beads[i].beadType != BeadType.rangeClear) {
                    Cannon.Instance.beads[i].DropOut();
                    Cannon.Instance.Remove(i);
                    Cannon.Instance.Load(i, BeadWheel.Instance.RandomExistNormalTypes);
                }
            }
        }
        if (Cannon.Instance.beads.Count < 1) {
            OnBeadExhaust();
        }

        if (clearCount > 12) {
            PrefabManager.New("ScorePrompt");
        }

        // FindNextSpread runs only when the bead last recorded by OnBeadCollideWheel had layer 9.
        if (collideBeadLayer == 9) {
            BeadWheel.Instance.FindNextSpread();
        }
    }

    /// <summary>
    /// Resets clearCount, then finds the connected group sharing the bead's type. Three or more are
    /// removed, scored one point each, break nearby ice and pop. Two or fewer return false, and the
    /// caller installs the bead instead.
    /// </summary>
    public bool CheckClear(Bead go) {
        clearCount = 0;
        List<Bead> chips = BeadWheel.Instance.Points2Beads(BeadWheel.Instance.FindSame(go.point), false);
        clearCount += chips.Count;
        if (chips.Count > 2) {
            foreach (var chip in chips) {
                BeadWheel.Instance.RemoveBead(chip.point);
            }
            AddScore(chips.Count);
            BeadWheel.Instance.BreakNearIce();
            BeadWheel.Instance.PopClear(chips);
            return true;
        }
        return false;
    }

    public void AddScore(int s) {
        score += s;
    }

    bool showVideoFlag = false;
    public const float SkullTime = 4f;
    /// <summary>
    /// Revive order: the first failure is free; otherwise an owned Spin prop is spent; otherwise
    /// one ShowIncent revive is allowed while the location state is Open; otherwise a purchase is
    /// offered. showVideoFlag blocks a second request while one is pending.
    /// </summary>
    public void DoRevive() {
        if (GameData.FailCount == 1) {
            ToRevive(true);
        } else {
            if(Prop.GetCount(PropType.Spin) > 0) {
                ToRevive(false);
            }else{
                bool adToUse = adReviveCount < 1;
                if (TJSDKBase.Instance.GetAdLocState() == BelviNia.TJAndroid.Ads.AdLocation.AdLocState.Open) {
                } else {
                    adToUse = false;
                }

                if (adToUse && !showVideoFlag)
                {
                    showVideoFlag = true;
                    TJSDKBase.Instance.ShowIncent((b) => {
                        if (b)
                        {
                            Debug.Log("激励曝光" );
                            adReviveCount++;
                            ToRevive(true);
                            showVideoFlag = false;
                            TJSDKBase.Instance.AnalyzeEvent("restart_zq_ad", null);
                        }
                        else{
                            Debug.Log("无激励" );
                            TJSDKBase.Instance.toastText("暂无广告");
                            showVideoFlag = false;
                        }
                    }, null);
                    TJGA.HolaT0P("lost_ad");
                    TJGA.Event("JS_FH");
                }
                else
                {
                    ProtectImage.Add(true);
                    TJSDKBase.Instance.PayAndroid("1", "1个超级旋风", "1个超级旋风", (flag) => {
                        if (flag)
                        {
                            ProtectImage.Sub();
                            Prop.ChangeCount(PropType.Spin, 1);
                            ToRevive(false);
                            TJGA.T0H(TJIAP.GetPID(TJIAP.PurchaseType._1个超级旋风),PropType.Spin, 1, LevelID);
                            TJGA.Bonus("CJXZ-1B", 1, 1);
                            TJGA.Bonus("DJ_CJXF", 1, 1);
                            TJGA.Bonus("CJXZ_1", 1, 1);
                            GameData.TotalCharge += TJIAP.GetPrice(TJIAP.PurchaseType._1个超级旋风);
                            // Once total charges reach 2, NoAds is set a single time.
                            if (GameData.TotalCharge >= 2f && !GameData.NoAds)
                            {
                                GameData.NoAds = true;
                                TJAPP.ShowMessage("移除广告!");
                            }
                            TJSDKBase.Instance.AnalyzeEvent("CJXZ_ZQ", null);
                            TJSDKBase.Instance.AnalyzePay("1", "1个超级旋风",null);
                        }
                        else
                        {
                            ProtectImage.Sub();
                            TJAPP.ShowMessage("购买失败");
                        }
                    });
                    TJGA.T0D("Super Rotation+1", TJIAP.GetPrice(TJIAP.PurchaseType._1个超级旋风));
                }

            }
        }
    }

    /// <summary>
    /// Enables the wheel and cannon before DoSpin so the spin can run. A Spin prop is charged only
    /// when free is false and the spin actually started; if DoSpin refuses, the round ends again
    /// through DoGameOver.
    /// </summary>
    void ToRevive(bool free = false) {
        BeadWheel.Instance.enable = true;
        Cannon.Instance.ready = true;
        if (DoSpin()) {
            if (!free)
            {
                Prop.ChangeCount(PropType.Spin, -1);
                foreach (var b in GameView.Current.GetComponentsInChildren<PropButton>()) b.Refresh();
                TJGA.T0H("end_sr",PropType.Spin, -1, LevelID);
                TJSDKBase.Instance.AnalyzeEvent("CJXZ_1", null);
                TJSDKBase.Instance.AnalyzeEvent("restart_zq_CJXZ", null);
            }
            gameOver = false;
            Cannon.Instance.ready = false;
            ViewRoot.Main.RemoveCurrentView();
            Cannon.Instance.CheckState();
        } else {
            Debug.Log("!Cannon.Instance.ready = " + !Cannon.Instance.ready + "  beadFilling = " + beadFilling);
            DoGameOver();
        }
    }

    public void OnWallCollider() {
    }

    /// <summary>
    /// Skull loss. The effect grows eightfold, turns 270 degrees in a random direction (Range(0, 2)
    /// * 2 - 1 gives -1 or 1), fades over SkullTime and is then destroyed. The failure view opens
    /// after 2 s.
    /// </summary>
    public void OnSkullCollider(Bead b) {
        if (gameOver) return;
        gameOver = true;
        gameOverType = GameOverType.skull;
        var skullEffect = PrefabManager.New("SkullEffect");
        skullEffect.transform.SetParent(transform, false);
        skullEffect.transform.position = b.transform.position;
        skullEffect.transform.DOScale(Vector3.one * 8, SkullTime);
        skullEffect.transform.DORotateQuaternion(Quaternion.Euler(0, 0, 270 * (UnityEngine.Random.Range(0, 2) * 2 - 1)), SkullTime);
        skullEffect.AddComponent<CanvasGroup>().DOFade(0, SkullTime);
        Destroy(skullEffect, SkullTime);
        DoGameOver();
        ProtectImage.Add(false);
        Timer.DelayToDo(() => {
            ProtectImage.Sub();
        },2);
        Timer.DelayToDo(this, () => {
            ViewRoot.Main.OpenView(View<GameFailedView>.Info);
        }, 2);
        SoundManager.Play("gong.mp3");
        GameData.FailCount = GameData.FailCount + 1;
    }

    public void OnZombieCollider(Bead b) {
        b.beadType = BeadType.zombie;
        b.Refresh();
    }

    BeadType collideBeadType;
    int collideBeadLayer;
    /// <summary>
    /// Layer and type are recorded and isShot is cleared before the early returns, so even an
    /// ignored hit lets a new shot start. A hit on an occupied point or from a disabled bead does
    /// nothing more.
    /// </summary>
    public void OnBeadCollideWheel(Bead collideBead, Bead wheelBead) {
        isShot = false;
        collideBeadLayer = collideBead.layer;
        collideBeadType = collideBead.beadType;
        if (BeadWheel.Instance.HasBead(collideBead.point)) return;
        if (!collideBead.enable) return;
        
        if (spinning) {
            // During a spin, shot beads are knocked off, while beads already on the wheel are left
            // in place.
            if (!collideBead.isBeadGround) {
                collideBead.DropOut();
            }
        } else {
            if (collideBead.isBeadGround)
            {
                Cannon.Instance.StopMove();
                // Wheel beads touching something count as a wall loss. The impact offset points
                // from the wheel toward the midpoint of this controller and the bead, scaled by
                // this controller's local distance from its parent's origin.
                var v = ((Vector2)(transform.position + collideBead.transform.position)/2 - BeadWheel.Instance.transform.position);

                CollideGameOver(wheelBead, (v.normalized) * (transform.localPosition.magnitude));
            }
            else
            {
                bool isPunish = collideBead.isBeadPunish;
                if (gameOver)
                {
                    collideBead.DropOut();
                    return;
                }
                // A rangeClear shot clears around its own impact point, and a shot that strikes a
                // bomb clears around the bomb; in both cases the shot bead itself drops away.
                if (collideBead.beadType == BeadType.rangeClear)
                {
                    BeadWheel.Instance.RangeClear(BeadWheel.Instance.Pos2Point(collideBead.transform.position));
                    collideBead.DropOut();
                    var rangeClearEffect = PrefabManager.New("RangeClearEffect");
                    rangeClearEffect.transform.SetParent(transform, false);
                    rangeClearEffect.transform.position = collideBead.transform.position;
                }
                else if (wheelBead.beadType == BeadType.bomb)
                {
                    BeadWheel.Instance.RangeClear(BeadWheel.Instance.Pos2Point(wheelBead.transform.position));
                    collideBead.DropOut();
                    var rangeClearEffect = PrefabManager.New("RangeClearEffect");
                    rangeClearEffect.transform.SetParent(transform, false);
                    rangeClearEffect.transform.position = wheelBead.transform.position;
                }
                else if (wheelBead.beadType == BeadType.black_hole)
                {
                    collideBead.FadeTo(wheelBead.localPos);
                }
                else
                {
                    if (isPunish)
                    {
                        BeadWheel.Instance.PunishAppend(collideBead);
                    }
                    else
                        BeadWheel.Instance.ShotAppend(collideBead);
                    // A bead that attaches outside the inner area is dropped and returned to
                    // cannon slot 0. The early return skips CheckState and the hit sound.
                    if (!unCollisionRect.Contains(BeadWheel.Instance.transform.localPosition + (Vector3)collideBead.trulyPos))
                    {
                        BeadWheel.Instance.RemoveAndDrop(collideBead.point);
                        Cannon.Instance.Load(0, collideBead.beadType);
                        Cannon.Instance.CheckState();
                        return;
                    }
                    else
                    {
                        // Punishment beads are fixed in place without any match check; normal
                        // shots try to clear first and are installed only when no group of three
                        // forms.
                        if (isPunish)
                        {
                            collideBead.InstallIn();
                        }
                        else
                        {
                            if (CheckClear(collideBead))
                            {
                                Cannon.Instance.Load(-1, BeadType.None);
                                Cannon.Instance.CheckState();
                            }
                            else
                            {
                                collideBead.InstallIn();
                            }

                            // The struck bead's ice breaks, or a struck skull ends the round,
                            // after the shot has been placed or cleared.
                            if (wheelBead.ice)
                            {
                                wheelBead.BreakIce();
                            }
                            else if (wheelBead.beadType == BeadType.skull)
                            {
                                OnSkullCollider(wheelBead);
                            }
                        }
                        // A shot bead that is still on the wheel next to a zombie becomes a
                        // zombie.
                        if (wheelBead.beadType == BeadType.zombie && BeadWheel.Instance.HasBead(collideBead.point))
                            OnZombieCollider(collideBead);
                    }
                }
                // Punishment beads skip the detached-group check.
                CheckState(!isPunish);
                SoundManager.Play("thump2.wav");
            }
        }
    }

    /// <summary>
    /// Puts a rangeClear bead in the cannon's first slot.
    /// </summary>
    public void AddRangeClearBead() {
        Cannon.Instance.Load(0, BeadType.rangeClear);
        ProtectImage.Add(false);
        Timer.DelayToDo(() => {
            ProtectImage.Sub();
        }, .5f);
    }

    /// <summary>
    /// Drops every cannon bead and fills the depot again.
    /// </summary>
    public void ReloadCannon() {
        foreach (var item in Cannon.Instance.beads) {
            item.DropOut();
        }
        Cannon.Instance.beads.Clear();
        Cannon.Instance.FillDepot();
        ProtectImage.Add(false);
        Timer.DelayToDo(() => {
            ProtectImage.Sub();
        }, .5f);
    }
    /// <summary>
    /// 清除go按键
    /// </summary>
    public void ShakeClear() {
        if(BeadWheel.Instance.beadCount>0)
        {
            BeadWheel.Instance.ShakeClear();
            ProtectImage.Add(false);
            Timer.DelayToDo(() => {
                ProtectImage.Sub();
            }, 1.5f);
        }
    }

    /// <summary>
    /// Snapshot for time reversal, filled by NearGameEnd and consumed by EXStart on the next
    /// controller; it is static so it outlives this instance.
    /// </summary>
    static int LastBeadCount;
    static Quaternion LastRotation;
    static Dictionary<Point, BeadType> LastBeads;
    static List<BeadType> LastCannon;

    /// <summary>
    /// The given bead becomes the first cannon entry, followed by the current cannon beads in
    /// order.
    /// </summary>
    public void NearGameEnd(Dictionary<Point, BeadType> beads, BeadType cb) {
        LastBeads = beads;
        LastBeadCount = totalBead;
        LastRotation = BeadWheel.Instance.beadContent.rotation;
        LastCannon = new List<BeadType>();
        LastCannon.Add(cb);
        foreach (var item in Cannon.Instance.beads) {
            LastCannon.Add(item.trulyType);
        }
    }

    static bool isTimeReversal;
    /// <summary>
    /// The flag is set inside the cover callback, just before the game view is rebuilt, so the new
    /// controller's EXStart takes the restore path. Endless rounds have their LevelID negated
    /// again.
    /// </summary>
    public void TimeReversal() {
        ViewTransition.Cover(() =>
        {
            isTimeReversal = true;
            if (isInfinity) LevelID = -LevelID;
            ViewRoot.Main.ReturnTo(View<GameView>.Info);
            ViewRoot.Main.RefreshCurrentView();
        },0);
    }

    public void ChangeShotBead() {
        Cannon.Instance.ChangeTop();
    }

    /// <summary>
    /// LevelDatas[LevelID] is the next level, so it advances only when that level exists and is
    /// unlocked; otherwise it returns to level selection.
    /// </summary>
    public void NextLevel() {
        ViewTransition.Cover(() =>
        {
            if (LevelID < GameData.LevelDatas.Count && !GameData.LevelDatas[LevelID].locked)
            {
                LevelID++;
                ViewRoot.Main.ReturnTo(View<GameView>.Info);
                ViewRoot.Main.RefreshCurrentView();
                TJGA.HolaT0R("end_next");
            }
            else
            {
                ViewRoot.Main.ReturnTo(View<SelectLevelView>.Info);
                TJGA.HolaT0R("end_back");
            }
        },0);
    }

    public void RestartLevel() {
        ViewTransition.Cover(() =>
        {
            // Negative again, so an endless round restarts in endless mode (see EXAwake).
            if (isInfinity) LevelID = -LevelID;
            ViewRoot.Main.ReturnTo(View<GameView>.Info);
            ViewRoot.Main.RefreshCurrentView();
        },0);
        // This event is sent immediately, while the view rebuild waits for the cover callback.
        TJGA.HolaT0R("end_restrat");
    }

    public void QuitLevel() {
        ViewTransition.Cover(() =>
        {
            // Back to level selection after the cover transition; the report call below runs
            // immediately.
            ViewRoot.Main.ReturnTo(View<SelectLevelView>.Info);
        },0);
        TJGA.HolaT0R("end_back");
    }

    public void FBShare() {
      TJSDKBase.Instance.Share("分享", "分享一个好玩的", null, "http://app.mi.com/details?id=com.belvinia.hlddd.mi", null, null);
    }
}
