/*
 * Runs a scripted demonstration on the bead wheel and cannon: EXStart fills the wheel from
 * selectLevel's layout or random rings, loads the cannon, then starts one coroutine chosen by the
 * view's propType (spin, reload then shot, shake, or an aimed shot). OnBeadCollideWheel handles a
 * shot bead hitting a wheel bead by clearing a range, or by attaching it and popping a match of
 * three or more. CheckState then queues loose clusters on the one-shot onClearEnd callback, which
 * the clear coroutines fire when they finish, and swaps cannon beads whose type has left the
 * wheel.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TeachGameControl : EXMonoBehaviour
{
    public const float ViewScale = 0.7f;
    public static TeachGameControl Instance = null;

    public RectTransform flyPathContent;

    public LevelData selectLevel;
    public Transform touchPos;

    private BeadType collideBeadType;
    /// <summary>
    /// Holds the layer of the most recent collision, 0 until one happens; later CheckState calls
    /// from the spin and shake coroutines read the same stored value.
    /// </summary>
    private int collideBeadLayer;

    /// <summary>
    /// Handlers are combined with +=, and all of them run once on the next OnClearEnd, which then
    /// clears the field.
    /// </summary>
    public Action onClearEnd = null;

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public override void EXStart()
    {
        base.EXStart();

        //按选择的方式初始化控制器
        if (selectLevel.layout.Count > 0)
        {
            // Layout keys are parsed into Points and values cast to BeadType; an empty layout gets
            // numLayers rings from RandomLoad instead.
            foreach (KeyValuePair<string, int> kv in selectLevel.layout)
            {
                TeachBeadWheel.Instance.AddBead(new Point(kv.Key), (BeadType) kv.Value);
            }
        }
        else
        {
            TeachBeadWheel.Instance.RandomLoad(selectLevel.numLayers);
        }

        TeachCannon.Instance.Init(selectLevel);

        // The 暂无 and ADLaser cases start nothing; any value not listed, Laser included, falls to
        // the aimed-shot demo.
        switch (View<TeachGameView>.Current.propType)
        {
            case PropType.Spin:
                StartCoroutine(DoSpinAnim());
                break;
            case PropType.刷新顺序:
                StartCoroutine(DoReloadAnim());
                break;
            case PropType.震荡消除:
                StartCoroutine(DoShakeAnim());
                break;
            case PropType.暂无:
                break;
            case PropType.ADLaser:
                break;
            default:
                StartCoroutine(DoShotAnim());
                break;
        }
    }

    IEnumerator DoShakeAnim()
    {
        // Fixes the existing-type lists before ShakeClear picks a random type from them.
        CheckState();
        yield return new WaitForSeconds(1.2f);
        TeachBeadWheel.Instance.ShakeClear();
    }

    IEnumerator DoReloadAnim()
    {
        // The 0.5 s wait after reloading equals the cannon's 0.5 s layout tween, so the shot
        // starts once the new beads have slid into place.
        yield return new WaitForSeconds(0.9f);
        ReloadCannon();
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(DoShotAnim());
    }

    void ReloadCannon()
    {
        // bubble_3 is loaded first and so is fired first, since TeachCannon.Shot takes index 0.
        foreach (TeachBead b in TeachCannon.Instance.beads)
        {
            b.DropOut();
        }
        TeachCannon.Instance.beads.Clear();
        TeachCannon.Instance.Load(-1, BeadType.bubble_3);
        TeachCannon.Instance.Load(-1, BeadType.bubble_2);
    }

    IEnumerator DoSpinAnim()
    {
        yield return new WaitForSeconds(1.0f);
        DoSpin();
    }

    IEnumerator DoShotAnim()
    {
        yield return new WaitForSeconds(0.9f);
        // dir runs from the cannon to the touch point in local units; Shot normalises it, so only
        // its direction matters to the 6.3 launch speed.
        var laserMode = View<TeachGameView>.Current.propType == PropType.Laser;
        Vector2 dir = touchPos.transform.localPosition - TeachCannon.Instance.transform.localPosition;
        // The aim tip follows the demonstration touch point for 33 frames before the shot.
        for (int i = 0; i < 33; i++)
        {
            dir = touchPos.transform.localPosition - TeachCannon.Instance.transform.localPosition;
            if (laserMode)
            {
                TeachLaserTip.Instance.Set(dir);
            }
            else
            {
                TeachArrowTip.Instance.Set(dir);
            }
            yield return 1;
        }

        if (laserMode)
        {
            TeachLaserTip.Instance.Set(Vector2.zero);
        }
        else
        {
            TeachArrowTip.Instance.Set(Vector2.zero);
        }

        // Aims that do not point upward by more than 10 units are not fired.
        if (dir.y > 10f)
        {
            TeachCannon.Instance.Shot(dir);
        }
    }

    /// <summary>
    /// Gives the wheel -1000 angular velocity with no drag. The scale tween grows it to 1.3 over
    /// 0.4 s, holds 0.6 s and shrinks back over 0.9 s, ending at 1.9 s, just before the 2 s
    /// clean-up. That clean-up's CheckState resets drag to 0.75 through TeachBeadWheel.CheckState.
    /// The method always returns true.
    /// </summary>
    public bool DoSpin()
    {
        SpinEffect se = SpinEffect.Create();
        se.transform.SetParent(transform, false);
        se.transform.localPosition = TeachBeadWheel.Instance.transform.localPosition;

        TeachBeadWheel.Instance.rotateAnimation.angularDrag = 0;
        TeachBeadWheel.Instance.rotateAnimation.angularVelocity = -1000;
        // The staged delays time the spin: beads are cleared at 0.5 s, drag is restored at 1 s,
        // and the state settles at 2 s.
        Timer.DelayToDo(this, () =>
        {
            TeachBeadWheel.Instance.SpinClear();
        }, 0.5f);
        Timer.DelayToDo(this, () =>
        {
            TeachBeadWheel.Instance.rotateAnimation.angularDrag = 0.5f;
        }, 1f);
        Timer.DelayToDo(this, () =>
        {
            se.Remove();
            CheckState();
            OnClearEnd();
        }, 2f);
        DOTween.Sequence().Append(TeachBeadWheel.Instance.transform.DOScale(Vector3.one * 1.3f, 0.4f)).AppendInterval(0.6f).Append(TeachBeadWheel.Instance.transform.DOScale(Vector3.one, 0.9f));
        SoundManager.Play("spin2.wav", 1f);
        return true;
    }

    /// <summary>
    /// The layer and type are stored before the early return, so an ignored collision still updates
    /// them.
    /// </summary>
    public void OnBeadCollideWheel(TeachBead collideBead, TeachBead wheelBead)
    {
        // The layer is stored so that the later CheckState can decide whether spreading ice
        // advances.
        collideBeadLayer = collideBead.layer;
        collideBeadType = collideBead.beadType;
        //碰到边缘停一下再装上去要注意的（TeachBeadWheel.Points2Beads()方法）
        if (TeachBeadWheel.Instance.HasBead(collideBead.point) || !collideBead.enable)
        {
            return;
        }

        // A rangeClear shot clears around its own snapped cell and a bomb on the wheel clears
        // around the bomb; either way the shot bead is dropped rather than attached, and
        // RangeClear's coroutine later calls OnClearEnd.
        if (collideBead.beadType == BeadType.rangeClear)
        {
            TeachBeadWheel.Instance.RangeClear(TeachBeadWheel.Instance.Pos2Point(collideBead.transform.position));
            collideBead.DropOut();

            var re = PrefabManager.New("RangeClearEffect");
            re.transform.SetParent(transform, false);
            re.transform.position = collideBead.transform.position;
        }
        else if (wheelBead.beadType == BeadType.bomb)
        {
            TeachBeadWheel.Instance.RangeClear(TeachBeadWheel.Instance.Pos2Point(wheelBead.transform.position));
            collideBead.DropOut();
            var be = PrefabManager.New("RangeClearEffect");
            be.transform.SetParent(transform, false);
            be.transform.position = wheelBead.transform.position;
        }
        else
        {
            // When the wheel is enabled, ShotAppend sets collideBead.point to its landing cell,
            // which CheckClear and the zombie check below then use.
            TeachBeadWheel.Instance.ShotAppend(collideBead);
            // A successful match is paid for by loading one more cannon bead of the last type.
            if (CheckClear(collideBead))
            {
                TeachCannon.Instance.Load(-1, BeadType.None);
                TeachCannon.Instance.CheckState();
            }
            else
            {
                // InstallIn runs only for a bead that stays on the wheel, because a matched bead
                // has already gone to PopClear.
                collideBead.InstallIn();
            }

            // Ice on the hit bead comes first, so an iced skull loses its ice without the skull
            // effect.
            if (wheelBead.ice)
            {
                wheelBead.BreakIce();
            }
            else if (wheelBead.beadType == BeadType.skull)
            {
                OnSkullCollider(wheelBead);
            }

            // Only a bead still on the teaching wheel (not popped) turns into a zombie.
            if (wheelBead.beadType == BeadType.zombie && TeachBeadWheel.Instance.HasBead(collideBead.point))
            {
                OnZombieCollider(collideBead);
            }
        }
        // Runs after every branch except the early return, once the cleared beads are already off
        // the map.
        CheckState();

        SoundManager.Play("thump2.wav", 1f);
    }
    //清除池子内泡泡的状态刷新结束
    public void OnClearEnd()
    {
        if (onClearEnd != null)
        {
            onClearEnd();
            // The callback is cleared after it runs, so each registered action fires exactly once.
            onClearEnd = null;
        }
    }

    public void CheckState()
    {
        //方法调用完清除的泡泡还没掉落
        List<List<TeachBead>> chips = TeachBeadWheel.Instance.CheckChip();
        // CheckChip has already taken these beads off the map, so the type rebuild below ignores
        // them while they wait to drop.
        if (chips.Count > 0)
        {
            // Dropping the loose clusters waits until the current clear animation reports its end,
            // so they fall afterwards.
            onClearEnd += () =>
            {
                TeachBeadWheel.Instance.ClearChip(chips);
            };
        }

        TeachBeadWheel.Instance.CheckState();
        // Skipped when no normal type is left, because RandomExistNormalTypes would throw on an
        // empty list.
        if (TeachBeadWheel.Instance.existNormalTypes.Count > 0)
        {
            //检查炮台泡泡是否存在于池子
            for (int i = 0; i < TeachCannon.Instance.beads.Count; i++)
            {
                // Remove then Load at the same index keeps the queue length, so the loop goes on
                // to the next slot, and each Load restarts the cannon's layout tween. rangeClear
                // beads are kept whatever the wheel holds.
                if (!TeachBeadWheel.Instance.existNormalTypes.Contains(TeachCannon.Instance.beads[i].beadType) &&
                    TeachCannon.Instance.beads[i].beadType != BeadType.rangeClear)
                {
                    TeachCannon.Instance.beads[i].DropOut();
                    TeachCannon.Instance.Remove(i);
                    TeachCannon.Instance.Load(i, TeachBeadWheel.Instance.RandomExistNormalTypes);
                }
            }
        }

        // Because the layer is stored, later CheckState calls keep advancing spread ice as long as
        // the last collision had layer 9.
        if (collideBeadLayer == 9)
        {
            TeachBeadWheel.Instance.FindNextSpread();
        }
    }

    /// <summary>
    /// Random.Range(0, 2) gives 0 or 1, so the turn is -270° or +270°; the effect grows to 8 times
    /// its size, turns and fades to 0 over the same 4 s and is destroyed at 4 s.
    /// </summary>
    public void OnSkullCollider(TeachBead b)
    {
        var skullEffect = PrefabManager.New("SkullEffect");
        skullEffect.transform.SetParent(transform, false);
        skullEffect.transform.position = b.transform.position;
        skullEffect.transform.DOScale(Vector3.one * 8, 4f);
        skullEffect.transform.DORotateQuaternion(Quaternion.Euler(0, 0, 270 * (Random.Range(0, 2) * 2 - 1)), 4f);
        skullEffect.AddComponent<CanvasGroup>().DOFade(0, 4f);
        Destroy(skullEffect, 4f);
    }

    /// <summary>
    /// The attached shot bead changes type in place and stays in its cell.
    /// </summary>
    public void OnZombieCollider(TeachBead b)
    {
        b.beadType = BeadType.zombie;
        b.Refresh();
    }

    /// <summary>
    /// The match is looked up from the shot bead's cell. For example, the shot bead and two
    /// touching beads of its type give three, enough to clear, while a pair gives two and returns
    /// false with nothing removed. Beads leave the map before BreakNearIce and PopClear, so the
    /// following CheckState sees the gap when looking for loose clusters.
    /// </summary>
    public bool CheckClear(TeachBead go)
    {
        List<TeachBead> allInBeads = TeachBeadWheel.Instance.Points2Beads(TeachBeadWheel.Instance.FindSame(go.point));
        // Three or more connected beads of the same type are needed for a clear.
        if (allInBeads.Count > 2)
        {
            foreach (TeachBead b in allInBeads)
            {
                TeachBeadWheel.Instance.RemoveBead(b.point);
            }
            TeachBeadWheel.Instance.BreakNearIce();
            TeachBeadWheel.Instance.PopClear(allInBeads);
        }
        else
        {
            return false;
        }
        return true;
    }
}
