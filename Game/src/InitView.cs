/*
 * Drives the loading screen: a coroutine loads resources and sets up managers, raising
 * targetProgress after each step, while Update eases the slider toward that value. After one
 * second FixedUpdate tweens the slider to full and starts IntoGame. IntoGame waits until the
 * coroutine clears EXMonoBehaviour.Preloading, then switches to StartView. It hands over the
 * decorative bead wheel built by InitBeadWheel by reparenting it, so its beads and rotation carry
 * over, and then destroys this object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using BelviNia.TJAndroid.Ads;
using BelviNia.TJAndroid;
public class InitView : MonoBehaviour {
    public GameObject tjsdk;
    public GameObject bg;
    public Transform content;
    public Slider progressSlider;
    public Text progressText;
    public RectTransform[] leftClouds;
    public RectTransform[] rightClouds;

    const float cloudMoveTime = 0.35f;
    float targetProgress;
    public Sprite[] BeadSprites;
    /// <summary>
    /// Seconds of fixed time since start. It is set to -1 once one second has passed, which stops
    /// both the slider easing in Update and the counting in FixedUpdate.
    /// </summary>
    float time = 0;
    public GameObject beadPrefab;
    public RectTransform beadContent;
    /// <summary>
    /// Extra bead positions, each added together with its getOpposite counterpart after the two
    /// generated rings.
    /// </summary>
    Point[] duoyu = {
		new Point(-2, 4),
		new Point(0, 4),
		new Point(2, 4),
		new Point(5, 3),
		new Point(6, 2),
		new Point(7, 1),
		new Point(7, -1),
		new Point(6, -2),
		new Point(5, -3),
		new Point(-1, 5),
		new Point(1, 5),
		new Point(7, 3),
		new Point(8, 2),
		new Point(8, -2),
		new Point(7, -3),
		new Point(0, 6),
		new Point(9, 3),
		new Point(9, -3)
	};
    IEnumerator Start() {
        // Stays true until every prefab has been instantiated once; IntoGame polls it before
        // leaving.
        EXMonoBehaviour.Preloading = true;
        GameData.AppOpenCount++;
        targetProgress = 0.1f;
        bg.SetActive(true);

        // Yielding a non-null value waits one frame, so the screen can draw between steps.
        yield return 1;
        InitBeadWheel();
        var request = Resources.LoadAsync("RM");
        while(!request.isDone) {
            yield return null;
        }
        Instantiate(request.asset as GameObject, Vector3.zero, Quaternion.identity);
        targetProgress = 0.2f;

        yield return 1;
        SpriteManager.Instance.Init();
        PrefabManager.Instance.Init();
        SoundManager.Instance.Init();
        targetProgress = 0.3f;

        yield return 1;
        GameData.Init();
        targetProgress = 0.4f;

        yield return 1;
        tjsdk.SetActive(true);
        targetProgress = 0.5f;

        yield return 1;
        var gos = PrefabManager.GetAll();
        for (int i = 0; i < gos.Length; i++) {
            GameObject go = Instantiate(gos[i]);
            go.transform.SetParent(content, false);
            go.transform.localPosition = Vector3.zero;

            // Maps the prefab loop onto the 0.5 to 1 range. With 4 prefabs the first gives 0.5 +
            // 0.5 * 1 / 4 = 0.625 and the last gives 1.
            targetProgress = 0.5f + 0.5f * (i + 1) / gos.Length;
            yield return 1;
            Destroy(go);
        }

        EXMonoBehaviour.Preloading = false;
    }
    void Update() {
        if (time > 0) {
            // Moves 1% of the remaining gap per frame, so the bar approaches the target without
            // reaching it until the tween in FixedUpdate takes over.
            progressSlider.value = Mathf.Lerp(progressSlider.value, targetProgress, 0.01f);
        }
        // The cast truncates, so 0.456 shows as 45%.
        progressText.text = ( int ) ( progressSlider.value * 100 ) + "%";
    }
    void FixedUpdate() {
        if (time < 0) {
            return;
        }
        time += Time.fixedDeltaTime;
        if (time > 1) {
            time = -1;
            // Tweens to 1 over one second whatever the loading state; IntoGame does the actual
            // waiting.
            progressSlider.DOValue(1, 1).OnComplete(() => StartCoroutine(IntoGame()));
        }
    }
    IEnumerator IntoGame() {
        while (EXMonoBehaviour.Preloading) {
            yield return 1;
        }
        // Start has already incremented the count, so this event is sent only from the second app
        // open onward.
        if (GameData.AppOpenCount > 1) {
            TJGA.HolaT0P("game_in");
        }
        ViewRoot.Main.IntoView(View<StartView>.Info);
        beadContent.SetParent(View<StartView>.Current.beadContent, false);
        beadContent.localPosition = Vector3.zero;
        beadContent.localScale = Vector3.one;
        // Sets the wheel's world z angle to its own world z angle, read after reparenting, minus
        // the world z angle of StartView's bead container.
        beadContent.eulerAngles = new Vector3(0, 0, beadContent.eulerAngles.z - (View<StartView>.Current.beadContent.eulerAngles.z));
        // Destroy takes effect at the end of the frame, so the line after it still runs.
        Destroy(gameObject);
        TJGA.SetUserLevel(GameData.StarCount);
    }
    public void InitBeadWheel() {
        // Builds rings 2 and 3 in half-step coordinates. For y = 2 the first loop adds (±4,0) and
        // (±3,±1), and the second adds (-2,±2), (0,±2) and (2,±2), for 12 beads; y = 3 gives 18.
        for (int y = 2; y < 4; y++) {
            int py = 0;
            int px = y * 2;
            for (int j = 0; j < y; j++) {
                int xSigns = 1;
                if (px != 0) {
                    xSigns = 2;
                }
                for (int i1 = 0; i1 < xSigns; i1++) {
                    int ySigns = 1;
                    if (py != 0) {
                        ySigns = 2;
                    }
                    for (int i2 = 0; i2 < ySigns; i2++) {
                        AddBead(new Point(px, py));
                        // Flipping py places the mirror bead below the axis; beads on py = 0 get
                        // one pass only.
                        py = -py;
                    }
                    py = Mathf.Abs(py);
                    px = -px;
                }
                px = Mathf.Abs(px);
                py++;
                px--;
            }
            for (int i = 0; i < y + 1; i++) {
                // y is negated twice per pass, so it ends positive again and the outer loop
                // advances normally.
                y = Mathf.Abs(y);
                int ySigns = 1;
                if (y != 0) {
                    ySigns = 2;
                }
                for (int j = 0; j < ySigns; j++) {
                    AddBead(new Point(i * 2 - Mathf.Abs(y), y));
                    y = -y;
                }

            }
        }
        for (int i = 0; i < duoyu.Length; i++) {
            AddBead(duoyu[i]);
            AddBead(duoyu[i].getOpposite());
        }
    }
    /// <summary>
    /// n defaults to 0, which picks a random sprite from indices 0 to 5, so BeadSprites needs at
    /// least six entries; n of 2, 3 or 4 picks a fixed sprite.
    /// </summary>
    public void AddBead(Point p, int n = 0) {
        GameObject go = Instantiate(beadPrefab);
        go.transform.SetParent(beadContent, false);
        go.transform.localPosition = BeadWheel.Key2Pos(p.key);
        Image image = go.GetComponent<Image>();
        switch (n) {
            default:
                image.sprite = BeadSprites[UnityEngine.Random.Range(0, 6)];
                break;
            case 2:
                image.sprite = BeadSprites[3];
                break;
            case 3:
                image.sprite = BeadSprites[1];
                break;
            case 4:
                image.sprite = BeadSprites[0];
                break;
        }
        go.SetActive(true);
    }
}
