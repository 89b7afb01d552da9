/*
 * Holds one laser segment's fade group, image and full length.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LaserPart : EXMonoBehaviour {
    public CanvasGroup partCG;
    public RectTransform partImage;
    public float maxLength;
}
