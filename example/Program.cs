// The start: one run of the game on the engine stand-in, with the host doing Unity's part (scene,
// frames, touches): loading screen, start menu, Play, level 1 with its tutorial closed, shots at the
// wheel until the level is won or lost, the result screen.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program
{
    static GameObject root;

    static void Main()
    {
        root = Scene.Build();
        Host("loading screen, time server at " + NetTime.Url);
        var init = root.GetComponentInChildren<InitView>();
        int shown = 0;
        Until(() =>
        {
            int p = init != null ? (int)(init.progressSlider.value * 100) : 100;
            if (p >= shown + 25) Host("loading " + (shown = p / 25 * 25) + "%");
            return View<StartView>.Current != null;
        }, 15);
        Host("start menu open, " + View<StartView>.Current.beadContent.GetChild(0).childCount + " bubbles on its wheel; Play");
        View<StartView>.Current.Play();
        Until(() => TeachGameView.Current != null, 5);
        Host("level " + GameControl.LevelID + " open under its tutorial \"" + TeachGameView.Current.titleText.text + "\"");
        UnityStandIn.Run(2);
        Host("tutorial closed");
        TeachGameView.Current.Remove();
        var gc = GameControl.Instance;
        UnityStandIn.Step();
        Until(() => !gc.spinning, 5);
        Host("the wheel spun up: " + BeadWheel.Instance.beadCount + " bubbles, " + Cannon.Instance.beads.Count + " in the cannon");
        for (int n = 1; n <= 40 && !gc.gameOver; n++) Shoot(gc, n);
        Until(() => ViewRoot.Main.CurrentView != GameView.Current, 5);
        UnityStandIn.Run(5);
        var result = ViewRoot.Main.CurrentView;
        Host("result screen " + result.GetType().Name + ": " + string.Join(" | ", result.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).Where(t => t != "")));
        TimeServer.Stop();
    }

    /// <summary>
    /// One shot at the wheel bubble of the cannon's colour nearest the cannon (else the nearest of
    /// any), once the wheel has slowed; delivered as the EventSystem would: pointer down, hold, up,
    /// not while the touch block is up.
    /// </summary>
    static void Shoot(GameControl gc, int n)
    {
        var block = Scene.Find(root.transform, "ProtectImage");
        var spin = BeadWheel.Instance.rotateAnimation;
        Until(() => gc.gameOver || gc.shotReady && (block == null || !block.gameObject.activeSelf) && Mathf.Abs(spin.angularVelocity) < 20, 8);
        if (gc.gameOver || !gc.shotReady) return;
        var type = Cannon.Instance.beads[0].beadType;
        Vector3 c = Cannon.Instance.transform.position, w = BeadWheel.Instance.transform.position;
        var beads = BeadWheel.Instance.beadContent.GetComponentsInChildren<Bead>().Where(b => b.inWheel).OrderBy(b => (b.transform.position - c).magnitude).ToArray();
        var target = beads.FirstOrDefault(b => b.beadType == type) ?? beads[0];
        // Where the bubble will be when the shot (9 world units a second, Cannon.Shot) gets there.
        var p = target.transform.position;
        for (int i = 0; i < 2; i++) p = w + Quaternion.Euler(0, 0, spin.angularVelocity * (p - c).magnitude / 9) * (target.transform.position - w);
        var local = gc.transform.InverseTransformPoint(p);
        var px = new Vector2((local.x / ViewRoot.GameResolution.x + 0.5f) * Screen.width, (local.y / ViewRoot.GameResolution.y + 0.5f) * Screen.height);
        UnityStandIn.SetMouse(px, true);
        UnityStandIn.Step();
        gc.OnPointerDown(new PointerEventData());
        UnityStandIn.Run(0.2f);
        UnityStandIn.SetMouse(px, false);
        UnityStandIn.Step();
        gc.OnPointerUp(new PointerEventData());
        Until(() => gc.gameOver || !gc.isShot, 5);
        UnityStandIn.Run(1);
        Host("shot " + n + ": " + type + " aimed at (" + (int)local.x + ", " + (int)local.y + "); score " + gc.score + ", "
            + BeadWheel.Instance.beadCount + " bubbles left, progress " + gc.progress + "%, " + BeadWheel.Instance.StarCount + " star(s)");
    }

    static void Until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.02f) UnityStandIn.Step();
    }

    static void Host(string line)
    {
        Console.WriteLine("host: " + line);
    }
}
