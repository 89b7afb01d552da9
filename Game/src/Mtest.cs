/// <summary>
/// The level's star markers: Star[0] shows the endless count, the others are the level's own.
/// </summary>
public class Mtest : EXMonoBehaviour
{
    public static Mtest Instance;

    public InfinityStar[] Star;

    public override void EXAwake()
    {
        base.EXAwake();
        Instance = this;
    }

    /// <summary>
    /// The markers play their effect when the level is won.
    /// </summary>
    public void SetSuccess()
    {
        foreach (var star in Star)
        {
            star.Ps.Play();
        }
    }
}
