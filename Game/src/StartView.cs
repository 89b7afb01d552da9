/*
 * Title screen. On first start it builds a decorative bead wheel and plays the title music if
 * sound is on. Play moves into the level map, going straight into level 1 for players who have
 * passed at most one level. InitBeadWheel fills rings 2 and 3 plus the duoyu points and their
 * opposites through AddBead, which places each bead with BeadWheel.Key2Pos.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class StartView : View<StartView>
{
    public GameObject beadPrefab;

    /// <summary>
    /// Extra wheel points beyond rings 2 and 3. Each is added together with the point returned by
    /// getOpposite.
    /// </summary>
    Point[] duoyu = new Point[] {
        new Point(-2,4),new Point(0,4),new Point (2,4),
        new Point(5,3),new Point(6,2),new Point(7,1),new Point(7,-1),new Point(6,-2),new Point(5,-3),
        new Point(-1,5),new Point(1,5),new Point(7,3),new Point(8,2),new Point(8,-2),new Point(7,-3),
        new Point(0,6),new Point(9,3),new Point(9,-3)
    };

    AudioSource AS;
    public RectTransform beadContent;
    public override void EXStart()
    {
        base.EXStart();
        // Beads remain under beadContent, so the wheel is built only when it is empty, a moment
        // after start.
        if (beadContent.childCount < 1)
        {
            Timer.DelayToDo(() =>
            {
                InitBeadWheel();
            }, 0.01f);
        }
        // The same AudioSource is reused when the view starts again.
        if (AS == null)
            AS = gameObject.AddComponent<AudioSource>();
        AS.clip = SoundManager.Load("new/peergynt.ogg");
        if(SoundManager.SoundState)
        {
        AS.Play();
        }
    }
    public override void OnCurrentViewESC()
    {
        TJAPP.Quit();
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            TJSDKBase.Instance.QuitGame();
        }
    }

    public void Play()
    {
        // Players with more than one level passed land on the map. Others start level 1 with
        // GameView opened on top of SelectLevelView.
        if (GameData.PassLevelCount > 1)
        {
            ViewTransition.Cover(() =>
            {
                ViewRoot.Main.IntoView(View<SelectLevelView>.Info);
            });
        }
        else
        {
            TJGA.HolaT07(1);
            GameControl.LevelID = 1;
            ViewTransition.Cover(() =>
            {
                ViewRoot.Main.IntoView(View<SelectLevelView>.Info);
                ViewRoot.Main.IntoView(View<GameView>.Info);
            });
        }
        TJGA.HolaT03();
        TJGA.Event("Z_JRYX");
        TJSDKBase.Instance.AnalyzeEvent("start");
    }


    public void InitBeadWheel()
    {
        // For k = 2, the first inner loop adds (±4, 0) and (±3, ±1), and the second adds (-2, ±2),
        // (0, ±2) and (2, ±2); k = 3 adds ring 3 the same way. Signs of i, j and k are flipped and
        // restored inside the loops, so any change must keep each restore.
        for (int k = 2; k < 4; k++)
        {

            for (int j = 0, i = k * 2; j < k; j++)
            {
                for (int n = (i != 0) ? 2 : 1, a = 0; a < n; a++)
                {
                    for (int m = (j != 0) ? 2 : 1, b = 0; b < m; b++)
                    {
                        AddBead(new Point(i, j));
                        j = -j;
                    }
                    j = Mathf.Abs(j);
                    i = -i;
                }
                i = Mathf.Abs(i);
                i--;
            }
            // The increment step resets k to positive before j < k + 1 is tested.
            for (int j = 0; j < k + 1; k = Mathf.Abs(k), j++)
            {
                for (int m = (k != 0) ? 2 : 1, a = 0; a < m; a++)
                {
                    AddBead(new Point(j * 2 - Mathf.Abs(k), k));
                    k = -k;
                }
            }
        }
        for (int i = 0; i < duoyu.Length; i++)
        {
            AddBead(duoyu[i]);
            AddBead(duoyu[i].getOpposite());
        }
    }

    public void AddBead(Point p, int n = 0)
    {
        var bead = Instantiate(beadPrefab);
        bead.transform.SetParent(beadContent, false);
        bead.transform.localPosition = BeadWheel.Key2Pos(p.key);

        var image = bead.GetComponent<Image>();
        // InitBeadWheel always passes n = 0, which gives a random sprite from bubble_1 to bubble_6
        // because Random.Range's int upper bound is exclusive.
        switch (n)
        {
            default:
                image.sprite = SpriteManager.Load("hlddd/day/bubble_" + UnityEngine.Random.Range(1, 7) + ".png");
                break;
            case 2:
                image.sprite = SpriteManager.Load("hlddd/day/bubble_4.png");
                break;
            case 3:
                image.sprite = SpriteManager.Load("hlddd/day/bubble_2.png");
                break;
            case 4:
                image.sprite = SpriteManager.Load("hlddd/day/bubble_1.png");
                break;
        }
        bead.SetActive(true);
    }
}
