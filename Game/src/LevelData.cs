/*
 * Plain per-level data: lock state, bead types, layout, hazard probabilities, and the stars and
 * high score earned.
 */
using System.Collections.Generic;
public class LevelData {
    /// <summary>
    /// Found by a linear search of GameData.LevelDatas on each read, so it gives -1 for a level not
    /// in that list.
    /// </summary>
    public int id { get { return GameData.LevelDatas.IndexOf(this); } }
    /// <summary>
    /// Every new LevelData starts locked.
    /// </summary>
    public bool locked = true;
    public List<BeadType> typeList = new List<BeadType>();

    public int nTimes;
    public int numLayers;
    public int numColours;
    public int numPunishmentBubbles;
    public int punishmentUpperLimit;
    public List<int> startingNewBubbles = new List<int>();
    public Dictionary<string, int> layout = new Dictionary<string, int>();

    public float iceProbability;
    public float rockProbability;
    public float skullProbability;
    public float zombieProbability;
    public float spreadingIceProbability;
    public float bombProbability;
    public float blackHoleProbability;
    public float snowballProbability;
    public float gearProbability;
    public float meteorProbability;

    public bool lowFriction;
    public string gameLogic;

    public int startlevel;
    public int endlevel;
    public int limit;
    public int numStar;
    public int highScore;


}
