/// <summary>
/// A/B parameters read through HolaAbtConfig; the field values are the defaults used when no
/// remote config answers. WinerGift is the percent chance of a bonus prop on a three-star win, the
/// _p fields are the draw weights of Laser, bubble bomb, refresh, repellent and spin.
/// </summary>
public class GameParamAbt
{
    public int WinerGift = 30;
    public float Laser_p = 0.2f;
    public float BubbleBomb_p = 0.2f;
    public float Refresh_p = 0.2f;
    public float BubbleRepellent_p = 0.2f;
    public float SuperRotation_p = 0.2f;
}
