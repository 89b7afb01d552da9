/*
 * A bead in the teaching game. Create spawns one from a prefab, and CheckType turns icebox and
 * random types into the ice and spread flags plus a concrete colour. Refresh then picks the
 * sprite. Shot puts the bead on the air layer with a velocity and a smaller collider, and while
 * airborne each physics step leaves a trail of path dots. When a bead hits one already in the
 * wheel, TeachGameControl is told and InstallIn can snap it into its slot. Otherwise more than
 * four layer-29 hits drop the bead and reload the cannon. DropOut detaches the bead, lets it fall
 * and fade, and destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PathologicalGames;

public class TeachBead : EXMonoBehaviour
{
    /// <summary>
    /// Collider radius once installed; ShotRadius uses 60% of it (12) while flying.
    /// </summary>
    public static float CollisionRadius = 20;
    /// <summary>
    /// World distance between path dots: 56 screen units scaled by ViewRoot.WorldScale.
    /// </summary>
    private float maxFlyDelta = 56 / ViewRoot.WorldScale;

    /// <summary>
    /// Last bead to run EXAwake; Create reads it right after instantiating the prefab.
    /// </summary>
    static TeachBead Instance;

    public Point point;
    public CanvasGroup canvasGroup;
    public Image beadImage;
    public Image iceImage;

    public UnityEngine.Rigidbody2D rb2d;

    public UnityEngine.Collider2D c2d;

    public BeadType beadType;

    public UnityEngine.Vector2 lastVelocity;

    public bool ice = false;

    public bool spread = false;

    /// <summary>
    /// Distance flown since the last path dot; the remainder is kept, so spacing stays even.
    /// </summary>
    private float flyDelta = 0;

    private UnityEngine.Vector2 flyLastPos;
    private int dotCount;

    private static TweenCallback ip;

    /// <summary>
    /// Counts layer-29 collisions while not in the wheel.
    /// </summary>
    private int hitCount;

    /// <summary>
    /// Rebuilds the pre-CheckType type; spread wins over ice, then the concrete colour.
    /// </summary>
    public BeadType trulyType
    {
        get
        {
            if (spread)
                return BeadType.icebox_spread;
            else if (ice)
                return BeadType.icebox;
            else
                return beadType;
        }
    }

    public bool enable
    {
        get
        {
            return this.c2d.enabled;
        }
        set
        {
            this.c2d.enabled = value;
        }
    }

    public int layer
    {
        get
        {
            return this.gameObject.layer;
        }
        set
        {
            this.gameObject.layer = value;
            // GetComponentsInChildren includes this object, so the whole hierarchy moves to the
            // layer.
            foreach (Transform tf in this.GetComponentsInChildren<Transform>())
            {
                tf.gameObject.layer = value;
            }
        }
    }

    public bool isBeadWheel
    {
        get
        {
            return this.layer == 8;
        }
        // Setting false does nothing; only assigning true to another flag changes the layer.
        set
        {
            if (value)
                this.layer = 8;
        }
    }

    public bool isBeadAir
    {
        get
        {
            return this.layer == 9;
        }
        set
        {
            if (value)
                this.layer = 9;
        }
    }

    public bool isBeadGround
    {
        get
        {
            return this.layer == 10;
        }
        set
        {
            if (value)
                this.layer = 10;
        }
    }

    public bool isBeadPunish
    {
        get
        {
            return this.layer == 11;
        }
        set
        {
            if (value)
                this.layer = 11;
        }
    }

    public bool inWheel
    {
        get
        {
            return TeachBeadWheel.Instance.HasBead(this.point);
        }
    }

    public bool hasNormalType
    {
        get
        {
            switch (this.beadType)
            {
                case BeadType.bubble_1:
                case BeadType.bubble_2:
                case BeadType.bubble_3:
                case BeadType.bubble_4:
                case BeadType.bubble_5:
                case BeadType.bubble_6:
                    return true;

                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// True only for a plain colour bead with no ice or spread.
    /// </summary>
    public bool isNormalType
    {
        get
        {
            if (!this.hasNormalType)
            {
                return false;
            }
            if (this.ice || this.spread)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Called for a bead already registered at this.point in TeachBeadWheel. It switches to the
    /// wheel layer and restores the full collider. It also destroys the rigidbody so physics no
    /// longer moves the bead.
    /// </summary>
    public void InstallIn()
    {
        if (inWheel)
        {
            isBeadWheel = true;
            var target = localPos;
            (c2d as CircleCollider2D).radius = CollisionRadius;
            Destroy(rb2d);

            var delta = (this.transform.localPosition - (Vector3)target).magnitude;
            // The ease's extra argument grows with distance: a bead 40 units from its slot gets 2,
            // a bigger elastic swing.
            this.transform.DOLocalMove(target, 0.5f).SetEase(Ease.OutElastic, delta / 20f).OnComplete(() => { });
        }
        else
        {
            Debug.LogError("InstallIn Error = " + point);
        }      
    }

    public static float ShotRadius
    {
        get
        {
            return CollisionRadius * 0.6f;
        }
    }

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public override void EXStart()
    {
        base.EXStart();
        this.Refresh();
    }

    public override void EXFixedUpdate()
    {
        base.EXFixedUpdate();
        // Path dots are laid only while on the air layer, so installed or dropped beads leave
        // none.
        if (this.isBeadAir)
            CheckFlyWay(Time.fixedDeltaTime);
    }

    public void Refresh()
    {
        switch (this.beadType)
        {
            case BeadType.bubble_1:
            case BeadType.bubble_2:
            case BeadType.bubble_3:
            case BeadType.bubble_4:
            case BeadType.bubble_5:
            case BeadType.bubble_6:
                this.beadImage.sprite = SpriteManager.Load("hlddd/day/" + this.beadType + ".png");
                break;

            case BeadType.rock:
            case BeadType.skull:
            case BeadType.zombie:
                this.beadImage.sprite = SpriteManager.Load("gfx/" + this.beadType + ".png");
                break;

            case BeadType.rangeClear:
                this.beadImage.sprite = SpriteManager.Load("zhadan.png");
                break;

            case BeadType.bomb:
                this.beadImage.sprite = SpriteManager.Load("球/炸弹.png");
                break;

            case BeadType.black_hole:
                this.beadImage.sprite = SpriteManager.Load("球/黑洞.png");
                break;

            case BeadType.snowball:
                this.beadImage.sprite = SpriteManager.Load("球/雪球.png");
                break;

            case BeadType.gear:
                this.beadImage.sprite = SpriteManager.Load("球/齿轮.png");
                break;

            case BeadType.meteor:
                this.beadImage.sprite = SpriteManager.Load("球/流星.png");
                break;

            default:
                break;
        }

        if (this.spread)
        {
            this.iceImage.gameObject.SetActive(true);
            this.iceImage.sprite = SpriteManager.Load("gfx/icebox_spread.png");
        }
    }

    public void Shot(Vector2 dir)
    {
        isBeadAir = true;

        // lastVelocity keeps the launch velocity alongside the rigidbody's.
        this.lastVelocity = rb2d.velocity = dir;

        (c2d as CircleCollider2D).radius = ShotRadius;

        // Resets the trail origin, so the first dot is measured from the launch point.
        flyLastPos = transform.position;
    }

    public Vector2 localPos
    {
        get
        {
            return BeadWheel.Key2Pos(this.point.key);
        }
    }

    public Vector2 trulyPos
    {
        get
        {
            // The slot position rotated by the bead container's current z angle, that is, where
            // the slot sits once the wheel has turned.
            return Quaternion.Euler(new Vector3(0, 0, TeachBeadWheel.Instance.beadContent.transform.eulerAngles.z)) * (Vector3)BeadWheel.Key2Pos(this.point.key);
        }
    }

    /// <summary>
    /// The checks run in order and fall through. icebox_spread sets spread and becomes icebox.
    /// icebox sets ice, shows the ice image and becomes random. random becomes an enum value from 1
    /// to 6, since Range's integer upper bound is exclusive.
    /// </summary>
    private void CheckType()
    {
        if (this.beadType == BeadType.icebox_spread)
        {
            this.spread = true;
            this.beadType = BeadType.icebox;
        }
        if (this.beadType == BeadType.icebox)
        {
            this.ice = true;
            this.iceImage.gameObject.SetActive(true);
            this.beadType = BeadType.random;
        }
        if (this.beadType == BeadType.random)
        {
            this.beadType = (BeadType)(1 + UnityEngine.Random.Range(0, 6));
        }
    }

    private void CheckFlyWay(float dt)
    {
        if (this.enable)
        {
            flyDelta += Vector2.Distance(this.transform.position, flyLastPos);
            flyLastPos = this.transform.position;
            // Subtracting rather than zeroing carries the overshoot into the next dot's distance.
            if (flyDelta > maxFlyDelta)
            {
                flyDelta -= maxFlyDelta;

                var go = PrefabManager.New("LevelPathDot");
                go.transform.SetParent(TeachGameControl.Instance.flyPathContent, false);
                go.transform.position = this.transform.position;
                go.AddComponent<BeadFlyPath>().Fade();

                // Adds 0–2 each dot, so sizes vary. Remainder 1 gives 0.8 and 2 gives 1.1.
                // Remainder 0 resets the counter and gives 0.5.
                dotCount += UnityEngine.Random.Range(0, 3);
                switch (dotCount % 3)
                {
                    case 1:
                        go.transform.localScale = Vector3.one * 0.8f;
                        break;
                    case 2:
                        go.transform.localScale = Vector3.one * 1.1f;
                        break;
                    case 3:
                        go.transform.localScale = Vector3.one * 1.4f;
                        break;
                    case 4:
                        go.transform.localScale = Vector3.one * 1.7f;
                        break;
                    default:
                        dotCount = 0;
                        go.transform.localScale = Vector3.one * 0.5f;
                        break;
                }
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (this.inWheel)
        {

            // This bead sits in the wheel; only an incoming TeachBead is reported, as (incoming,
            // this).
            var bead = collision.gameObject.GetComponent<TeachBead>();
            if (bead != null)
                TeachGameControl.Instance.OnBeadCollideWheel(bead, this);
        }
        else if (collision.gameObject.layer == 29)
        {
            this.lastVelocity = this.rb2d.velocity;
            // The fifth such hit drops the bead and reloads the cannon with its colour.
            if (++this.hitCount > 4)
            {
                this.DropOut();
                TeachCannon.Instance.Load(0, this.beadType);
                TeachCannon.Instance.CheckState();
            }
            SoundManager.Play("thump2.wav", 1);
        }
    }

    public void BreakIce()
    {
        if (this.ice)
        {
            // Both flags clear, so trulyType falls back to the concrete colour. The image fades
            // over 0.5 s before hiding.
            this.ice = false;
            this.spread = false;
            this.iceImage.gameObject.SetActive(true);
            this.iceImage.DOColor(new Color(1, 1, 1, 0), 0.5f).OnComplete(() =>
            {
                this.iceImage.gameObject.SetActive(false);
            });
            SoundManager.Play("icebreaker2.wav", 1);
        }
    }

    public void DropOut()
    {
        // Clearing enable first makes later calls return at once, and beads still in the wheel are
        // never dropped.
        if (this.enable && !this.inWheel)
        {
            this.enable = false;
            Destroy(this.gameObject, 2.5f);
            // Stops any running install tween before the bead is reparented, keeping its world
            // position.
            this.transform.DOKill();
            this.transform.SetParent(TeachGameControl.Instance.transform, true);
            if (this.rb2d == null)
            {
                // InstallIn destroys the rigidbody, so one may need to be added back for the fall.
                this.rb2d = this.gameObject.AddComponent<UnityEngine.Rigidbody2D>();
            }
            this.rb2d.velocity = Vector3.zero;
            this.rb2d.gravityScale = 1.5f;
            // A quick 1.3× pop, then a 2-second fade and rescale, finishing before the 2.5-second
            // destroy.
            this.transform.DOScale(this.transform.localScale * 1.3f, 0.1f).SetEase(Ease.InBack)
                .OnComplete(() =>
                {
                    this.canvasGroup.DOFade(0, 2);
                    this.transform.DOScale(Vector3.one, 2);
                });

            // Random sideways kick of up to 1.5 either way and an upward one of 2.5–3.5.
            rb2d.AddForce(new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(2.5f, 3.5f)), ForceMode2D.Impulse);

            var go = PoolManager.Pools["Pool"].Spawn("BeadPop2");
            if (go != null)
            {
                go.SetParent(TeachGameControl.Instance.transform, false);
                go.position = this.transform.position + Vector3.back;
                go.SetParent(PoolManager.Pools["Pool"].transform);
                // The pop effect goes back to the pool after half a second.
                Timer.DelayToDo(() =>
                {
                    PoolManager.Pools["Pool"].Despawn(go);
                    go.SetParent(PoolManager.Pools["Pool"].transform);
                }, 0.5f);
            }
        }
    }

    public static TeachBead Create(BeadType bt)
    {
        // The new prefab's EXAwake has to set Instance before the next line runs.
        PrefabManager.New("TeachBead");
        Instance.beadType = bt;
        Instance.CheckType();
        return Instance;
    }

    public void CheckEffectImage(bool show)
    {
        if (show)
        {
            // Creates the highlight only once; it loops its alpha between 0.3 and 0.8, half a
            // second each way.
            if (this.effectImage == null)
            {
                this.effectImage = PrefabManager.New("ClearBeadEffectImage").GetComponent<Image>();
                this.effectImage.transform.SetParent(this.transform, false);
                var seq = DOTween.Sequence();
                seq
                .Append(this.effectImage.DOFade(0.3f, 0.5f))
                .Append(this.effectImage.DOFade(0.8f, 0.5f))
                .SetLoops(-1);
            }
        }
        else
        {
            if (this.effectImage != null)
            {
                Destroy(this.effectImage.gameObject);
            }
        }
    }

    private Image effectImage;
}
