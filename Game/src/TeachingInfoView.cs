/*
 * Tutorial overlay that advances through a step counter. Awake runs the first step, which dims the
 * background and slides tipGO0 in. The next Next call slides the tip out, fades the background
 * clear, removes the current view and then calls endToDo if it is set.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TeachingInfoView : View<TeachingInfoView> {

    public Image bgImage;
    public GameObject tipGO0;
    public GameObject tipGO1;
    public GameObject tipGO2;

    public System.Action endToDo;

    public Sprite[] yds;
    public Image ydImg;

    int step;

    public override void EXAwake()
    {
        base.EXAwake();

        // Because Awake already uses step 1, the first outside call to Next reaches step 2 and
        // closes the overlay.
        Next();
    }

    public void ShowYDIndex(int index) {
        ydImg.sprite = yds[index];
    }

    public void Next() {
        
        step++;
        // Calls after the second match no case and do nothing.
        switch (step) {
            case 1:
                StartCoroutine(Step0());
                break;
            case 2:
                StartCoroutine(StepEnd(tipGO0));
                break;
        }
    }
    IEnumerator Step0() {
        // Moving the tip left by one screen width starts it off-screen, and after the 0.9 s fade
        // it slides in to x 0.
        tipGO0.transform.localPosition += Vector3.left * ViewRoot.GameResolution.x;
        bgImage.color = Color.clear;
        bgImage.DOColor(new Color(0, 0, 0, 0.5f), 0.9f);
        yield return new WaitForSeconds(0.9f);
        tipGO0.transform.DOLocalMoveX(0, 0.3f);
    }
    IEnumerator Step1()
    {
        tipGO1.transform.localPosition += Vector3.left * ViewRoot.GameResolution.x;
        tipGO2.transform.localPosition += Vector3.left * ViewRoot.GameResolution.x;
        bgImage.color = Color.clear;
        bgImage.DOColor(new Color(0, 0, 0, 0.5f), 0.9f);
        yield return new WaitForSeconds(0.9f);
        tipGO1.transform.DOLocalMoveX(0, 0.3f);
    }
    IEnumerator Step2()
    {
        tipGO1.transform.DOLocalMoveX(ViewRoot.GameResolution.x, 0.3f);
        yield return new WaitForSeconds(0.3f);
        tipGO2.transform.DOLocalMoveX(0, 0.3f);
    }
    IEnumerator Step3()
    {
        tipGO2.transform.DOLocalMoveX(ViewRoot.GameResolution.x, 0.3f);
        yield return 1;

        bgImage.DOColor(Color.clear, 0.9f).OnComplete(() =>
        {
            ViewRoot.Main.RemoveCurrentView();

            if (endToDo != null) {
                endToDo();
            }
        });
    }

    IEnumerator StepEnd(GameObject last)
    {
        last.transform.DOLocalMoveX(ViewRoot.GameResolution.x, 0.3f);
        // Waits one frame before the fade starts, and the slide-out tween keeps running alongside
        // it.
        yield return 1;

        bgImage.DOColor(Color.clear, 0.9f).OnComplete(() =>
        {
            // RemoveCurrentView runs first, so endToDo only runs after this view has been removed.
            ViewRoot.Main.RemoveCurrentView();
            if (endToDo != null)
            {
                endToDo();
            }
        });
    }

}
