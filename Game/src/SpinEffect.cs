/*
 * Spinning effect kept in one static Instance. Create spawns the prefab, whose EXAwake assigns
 * Instance, then spins that instance at -1500 angular velocity. Remove fades it out over 1 s and
 * destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class SpinEffect : EXMonoBehaviour {
    public static SpinEffect Instance = null;
    public Rigidbody2D rb2d;
    public CanvasGroup CG;

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    public override void EXFixedUpdate()
    {
        base.EXFixedUpdate();

    }

    void DoSpin()
    {
        rb2d.angularVelocity = -1500;
    }

    public void Remove()
    {
        CG.DOFade(0, 1).OnComplete(() =>
        {
            Destroy(this.gameObject);
        });
    }
    public static SpinEffect Create()
    {
        PrefabManager.New("SpinEffect");
        Instance.DoSpin();
        return Instance;
    }
}
