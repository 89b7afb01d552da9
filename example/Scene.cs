// Unity's part: the loading scene and the prefabs the code loads, as object trees on the engine
// stand-in, registered where Resources, PrefabManager, View<T>.Info and PoolManager find them.
// Used by the example and the tests alike.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    // The layers the code names (Bead.isBeadWheel/Air/Ground/Punish, the walls' 29).
    public const int Wheel = 8, Air = 9, Ground = 10, Punish = 11, Walls = 29;

    // GameControl's local space is the 720 x 1280 screen, centred, with walls at x = -300 and 300
    // and top and bottom at the screen's edges; the cannon's new bubbles slide up from 300 below it
    // (Cannon.CheckPosition), off the screen. TouchPos: the teaching board's demo aim.
    public static readonly Vector2 WheelPos = new Vector2(0, 100), CannonPos = new Vector2(0, -360), TouchPos = new Vector2(-100, 65);
    const float WallX = 300, WallY = 640;

    static readonly Assembly game = typeof(BaseView).Assembly;

    /// <summary>
    /// A fresh engine with the prefabs registered, the loading scene made (ViewRoot, InitView, the
    /// banner; returns ViewRoot) and NetTime pointed at the local time server. prefsFile null: a
    /// wiped PlayerPrefs file in the temp folder (a new player).
    /// </summary>
    public static GameObject Build(string prefsFile = null)
    {
        UnityStandIn.Reset();
        UnityStandIn.PlayerPrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "Scene.PlayerPrefs." + Environment.ProcessId + ".json");
        if (prefsFile == null) PlayerPrefs.DeleteAll();
        EXMonoBehaviour.Preloading = false;
        GameControl.LevelID = 1;
        SelectLevelView.slidePosition = Vector2.zero;
        NetTime.Url = TimeServer.Start();
        Collisions();
        Prefabs();
        Views();
        var root = UnityEngine.Object.Instantiate(UnityStandIn.Prefab("Scene", LoadingScene));
        root.name = "ViewRoot";
        return root;
    }

    /// <summary>
    /// The collision matrix of the project settings: punishment bubbles fly in from outside the
    /// walls, the cannon's bubbles and the wheel's never meet each other or a shot.
    /// </summary>
    static void Collisions()
    {
        for (int a = 0; a < 32; a++)
            for (int b = 0; b < 32; b++)
                Physics2D.IgnoreLayerCollision(a, b, false);
        foreach (var (a, b) in new[] { (Punish, Walls), (Punish, Ground), (Punish, Air), (Punish, Punish), (Ground, Walls), (Ground, Ground), (Ground, Air), (Air, Air), (Wheel, Wheel) })
            Physics2D.IgnoreLayerCollision(a, b);
    }

    static void LoadingScene(GameObject g)
    {
        g.AddComponent<ViewRoot>();
        g.transform.localScale = Vector3.one / ViewRoot.WorldScale;
        var init = Add<InitView>(g, "InitView");
        Add<Image>(init.gameObject, "beadPrefab!");
        init.BeadSprites = Enumerable.Range(1, 6).Select(i => Resources.Load<Sprite>("hlddd/day/bubble_" + i)).ToArray();
        Bind(init, "bg!", "tjsdk!", "content", "beadContent", "progressSlider/progressText", "leftClouds0", "leftClouds1", "rightClouds0", "rightClouds1");
        Bind(Add<BannerControl>(g, "Banner"), "BannerCloseBtn!");
    }

    static void Prefabs()
    {
        UnityStandIn.Prefab("RM", g => { });
        P("Bead", g => BeadTree(g.AddComponent<Bead>(), "iceImage!", "warningImage!"));
        P("TeachBead", g => BeadTree(g.AddComponent<TeachBead>(), "iceImage!"));
        P("AnotherBead", g => Bind(g.AddComponent<AnotherBead>(), "iceImage!"));
        P("GameControl", g =>
        {
            g.AddComponent<Image>().color = Color.clear; // the touch surface
            Board(g, typeof(BeadWheel), typeof(Cannon), typeof(ArrowTip), typeof(LaserTip));
            for (int i = 0; i < 3; i++) Star(g, "Mtest/Star" + i, -150 + 150 * i, 560);
            for (int i = 0; i < 3; i++) Add<Image>(g, "starTargets/" + i + "!", -100 + 100 * i, 300);
            Bind(Add<Mtest>(g, "Mtest"));
            Bind(g.AddComponent<GameControl>(), "leftWall=left", "rightWall=right", "topWall=top", "BottomWall=bottom");
        });
        P("TeachGameControl", g =>
        {
            Board(g, typeof(TeachBeadWheel), typeof(TeachCannon), typeof(TeachArrowTip), typeof(TeachLaserTip));
            Bind(Add<TeachHand>(g, "touchPos", TouchPos.x, TouchPos.y));
            Bind(g.AddComponent<TeachGameControl>());
        });
        P("MenuPlate", g =>
        {
            Bind(g.AddComponent<MenuPlate>(), "Shop/shopTip");
            Bind(Add<SoundButton>(g, "SoundButton"));
        });
        P("LevelButton", g =>
        {
            g.AddComponent<CanvasGroup>();
            Bind(g.AddComponent<LevelButton>(), "starImage0!", "starImage1!", "starImage2!");
        });
        P("PropButton", g => Bind(g.AddComponent<PropButton>(), "lockGO!"));
        P("PromptBox", g => Bind(g.AddComponent<PromptBox>()));
        P("HandTip", g => Bind(g.AddComponent<HandTip>()));
        P("LaserLead", g => g.AddComponent<LaserLead>());
        P("SpinEffect", g =>
        {
            g.AddComponent<Rigidbody2D>().gravityScale = 0;
            g.AddComponent<CanvasGroup>();
            g.AddComponent<Image>();
            Bind(g.AddComponent<SpinEffect>());
        });
        P("ShakeClearEffect", g =>
        {
            g.AddComponent<CanvasGroup>().alpha = 0;
            Add<Image>(g, "prefab");
            Bind(g.AddComponent<ShakeClearEffect>());
        });
        P("GlassPiece", g =>
        {
            g.AddComponent<CanvasGroup>();
            for (int i = 0; i < 3; i++) Add<Image>(g, "types" + i).gameObject.AddComponent<Rigidbody2D>();
            Bind(g.AddComponent<GlassPiece>());
        });
        foreach (var n in new[] { "RangeClearEffect", "SkullEffect", "ScreenEffect", "ImpactSpark", "ScorePrompt", "LevelPathDot", "ClearBeadEffectImage" })
            P(n, g => g.AddComponent<Image>());
        // PoolManager's pool spawns by the name the code passes.
        UnityStandIn.Prefab("BeadPop2", g => { g.AddComponent<RectTransform>(); g.AddComponent<Image>(); g.AddComponent<ParticleSystem>(); });
    }

    static void BeadTree(Component b, params string[] children)
    {
        var g = b.gameObject;
        g.AddComponent<CanvasGroup>();
        g.AddComponent<Rigidbody2D>().gravityScale = 0;
        g.AddComponent<CircleCollider2D>().radius = Bead.CollisionRadius;
        foreach (var c in children.Prepend("beadImage")) Add<Image>(g, c);
        Bind(b);
    }

    /// <summary>
    /// The board GameControl and its teaching copy share: the walls (named as LaserTip reads
    /// them), the wheel with its turning content, the cannon, the arrow and the laser guide.
    /// </summary>
    static void Board(GameObject g, Type wheel, Type cannon, Type arrow, Type laser)
    {
        foreach (var (n, x, y) in new[] { ("left", -1, 0), ("right", 1, 0), ("top", 0, 1), ("bottom", 0, -1) })
        {
            var w = N(g, n, WallX * x, WallY * y);
            w.layer = Walls;
            w.AddComponent<Wall>();
            var box = w.AddComponent<BoxCollider2D>();
            box.size = x != 0 ? new Vector2(200, 4000) : new Vector2(4000, 200);
            box.offset = new Vector2(100 * x, 100 * y);
        }
        Bind(N(g, "BeadWheel", WheelPos.x, WheelPos.y).AddComponent(wheel), "beadContent", "rotateAnimation=beadContent");
        N(g, "Cannon", CannonPos.x, CannonPos.y).AddComponent(cannon);
        var a = N(g, "ArrowTip", CannonPos.x, CannonPos.y);
        a.AddComponent<CanvasGroup>().alpha = 0;
        Add<Image>(a, "bodyImage");
        Bind(a.AddComponent(arrow));
        var l = N(g, "LaserTip", CannonPos.x, CannonPos.y);
        l.AddComponent<CanvasGroup>().alpha = 0;
        for (int i = 0; i < 4; i++)
        {
            var p = N(l, "laserParts" + i);
            p.AddComponent<CanvasGroup>();
            Add<Image>(p, "partImage");
            Bind(p.AddComponent<LaserPart>());
        }
        Bind(l.AddComponent(laser));
        N(g, "flyPathContent");
    }

    static void Views()
    {
        V<StartView>(v =>
        {
            Add<Image>(v.gameObject, "beadPrefab!");
            N(v.gameObject, "beadContent", 0, 150);
            Bind(Add<SoundButton>(v.gameObject, "SoundButton"));
        });
        V<SelectLevelView>(v =>
        {
            var g = v.gameObject;
            var scroll = Add<ScrollRect>(g, "levelScrollRect");
            scroll.content = Add<RectTransform>(g, "levelScrollRect/scrollContext");
            scroll.viewport = scroll.GetComponent<RectTransform>();
            scroll.viewport.sizeDelta = new Vector2(720, 1280);
            for (int k = 0; k < 3; k++)
            {
                N(g, "levelScrollRect/scrollContext/backgrounds" + k, 0, 2000 * k);
                N(g, "levelScrollRect/scrollContext/clouds" + k, 0, 2000 * k + 1000);
                var e = Add<InfiniteLevelButton>(g, "levelContext/Endless" + (k + 1), -250, 2000 * k + 1850);
                e.id = -1 - k;
                e.gameObject.AddComponent<CanvasGroup>();
                Bind(e);
            }
            foreach (var t in new[] { InfoBar.BarType.star, InfoBar.BarType.laser, InfoBar.BarType.spin })
                Bind(Add<InfoBar>(g, "starBarGO/" + t, -240 + 120 * (int)t, 580)).barType = t;
            N(g, "Lottery", 280, 400);
            Add<Image>(g, "Lottery/lotteryTip");
            N(g, "newGiftIcon", 280, 250);
        }, "levelContext/unlockInfoGO/unlockInfoText", "Lottery/lotteryRotate", "Lottery/lotteryTimeText");
        V<GameView>(v =>
        {
            var g = v.gameObject;
            Add<Image>(g, "gameBGImage"); // child 0: the board goes right above it
            for (int i = 0; i < 2; i++) N(g, "gameBGImage/cloudAnimation/Cloud" + i, -200 + 400 * i, 450 + 100 * i);
            Add<AnotherBeadWheel>(g, "AnotherBeadWheel");
            Add<AnotherCamera>(g, "AnotherCamera");
            Add<Image>(g, "progressImage", 0, 600).fillAmount = 0;
            Add<CanvasGroup>(g, "laserModeCG").alpha = 0;
            for (int i = 0; i < 3; i++) N(g, "starPos" + i, -150 + 150 * i, 600);
            Star(g, "infinityStar!", 0, 600);
            N(g, "changeBeadGO", 120, -560);
            Bind(Add<PropButton>(g, "spinButton", -120, -560), "lockGO!").propType = PropType.Spin; // the Spin prop's button
        }, "laserModeCG/laserModeImage", "propContent", "BannerCloseBtn!");
        V<TeachGameView>(v => N(v.gameObject, "controlContent").transform.localScale = Vector3.one * TeachGameControl.ViewScale, "titleText", "clickGO/clickIconImage");
        V<TeachingInfoView>(v => v.yds = Enumerable.Range(0, 3).Select(i => Resources.Load<Sprite>("yd" + i)).ToArray(), "bgImage", "tipGO0", "tipGO1", "tipGO2", "ydImg");
        V<GameSettlementView>(v => Settlement(v, "settlementFoeward/timeReversalInfoText", "settlementFoeward/settlementTimeReversal"));
        V<GameSettlement2View>(v => Settlement(v, "settlementIcons/settlementAddPropImage"));
        V<GameFailedView>(null);
        V<LotteryView>(null, "bgImage", "titleGO", "wheelGO/luckWheel", "tipGO/timeText", "tipGO/timeUnitText", "tipGO/infoText", "tipGO/shopButtonGO", "tipGO/adButtonGO");
        V<ShopView>(v =>
        {
            foreach (TJIAP.PurchaseType t in Enum.GetValues(typeof(TJIAP.PurchaseType)))
            {
                if (t == TJIAP.PurchaseType._1个超级旋风) continue;
                Add<ShopProductItem>(v.gameObject, "buttonGO/" + t).purchaseType = t;
            }
        }, "bgImage", "dailyGiftTip");
        V<NewGiftView>(null);
    }

    static void Settlement(BaseView v, params string[] paths)
    {
        Add<RotateAnimation>(v.gameObject, "lightImage").gameObject.AddComponent<Image>();
        Bind(v, paths.Concat(new[] { "settlementTitle/settlementTitleText", "settlementScores/settlementProgressText", "settlementScores/settlementScoreText",
            "settlementScores/settlementHighScoreText", "settlementIcons/settlementAddStarText", "settlementIcons/settlementAddPropText", "settlementShare/settlementShareText" }).ToArray());
    }

    static InfinityStar Star(GameObject g, string path, float x, float y)
    {
        var s = Add<InfinityStar>(g, path, x, y);
        s.enabled = false; // it follows the wheel only once DoMove is called
        return Bind(s);
    }

    public static Transform Find(Transform t, string name)
    {
        if (t.name == name) return t;
        for (int i = 0; i < t.childCount; i++)
        {
            var f = Find(t.GetChild(i), name);
            if (f != null) return f;
        }
        return null;
    }

    static GameObject P(string name, Action<GameObject> build)
    {
        return UnityStandIn.Prefab("Prefab/" + name, g => { g.AddComponent<RectTransform>(); build(g); });
    }

    static void V<T>(Action<T> build, params string[] paths) where T : View<T>
    {
        UnityStandIn.Prefab(View<T>.Info.Path, g =>
        {
            g.AddComponent<RectTransform>();
            var v = g.AddComponent<T>();
            build?.Invoke(v);
            Bind(v, paths);
        });
    }

    /// <summary>
    /// The node at path under g, made when missing (a name ending in "!" is made inactive), placed
    /// at (x, y) when given.
    /// </summary>
    static GameObject N(GameObject g, string path, float x = 0, float y = 0)
    {
        foreach (var part in path.Split('/'))
        {
            var name = part.TrimEnd('!');
            var t = g.transform.Find(name);
            if (t == null)
            {
                var c = new GameObject(name);
                c.AddComponent<RectTransform>();
                c.transform.SetParent(g.transform, false);
                c.SetActive(name == part);
                t = c.transform;
            }
            g = t.gameObject;
        }
        if (x != 0 || y != 0) g.transform.localPosition = new Vector3(x, y);
        return g;
    }

    static T Add<T>(GameObject g, string path, float x = 0, float y = 0) where T : Component
    {
        var n = N(g, path, x, y);
        return n.GetComponent<T>() ?? n.AddComponent<T>();
    }

    /// <summary>
    /// Makes the paths, then fills c's unset serialized fields that reference objects: "field=path"
    /// takes the node at path; else the node named after the field (arrays and lists: field0,
    /// field1, ...); else c's own object when it has such a component; else a new child named after
    /// the field. A node lacking the field's component gets one; game components so made are bound
    /// in turn.
    /// </summary>
    static T Bind<T>(T c, params string[] paths) where T : Component
    {
        var g = c.gameObject;
        foreach (var p in paths.Where(p => !p.Contains('='))) N(g, p);
        foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var ft = f.FieldType;
            bool many = ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);
            var e = ft.IsArray ? ft.GetElementType() : many ? ft.GetGenericArguments()[0] : ft;
            var old = f.GetValue(c);
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || e != typeof(GameObject) && !typeof(Component).IsAssignableFrom(e)
                || old != null && !(old is ICollection l && l.Count == 0))
                continue;
            Func<GameObject, object> get = n => e == typeof(GameObject) ? n : typeof(Transform).IsAssignableFrom(e) ? n.transform : n.GetComponent(e) ?? Made(n.AddComponent(e));
            if (many)
            {
                var nodes = Enumerable.Range(0, 99).Select(i => Find(g.transform, f.Name + i)).TakeWhile(t => t != null).Select(t => get(t.gameObject)).ToArray();
                var list = (IList)(ft.IsArray ? Array.CreateInstance(e, nodes.Length) : Activator.CreateInstance(ft));
                for (int i = 0; i < nodes.Length; i++)
                    if (ft.IsArray) list[i] = nodes[i]; else list.Add(nodes[i]);
                f.SetValue(c, list);
                continue;
            }
            var at = paths.FirstOrDefault(p => p.StartsWith(f.Name + "="));
            var node = at != null ? N(g, at.Substring(f.Name.Length + 1)) : Find(g.transform, f.Name)?.gameObject;
            if (node == null)
                node = e != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(e) && g.GetComponent(e) != null ? g : N(g, f.Name);
            f.SetValue(c, get(node));
        }
        return c;
    }

    static Component Made(Component c)
    {
        if (c.GetType().Assembly == game) Bind(c);
        return c;
    }
}
