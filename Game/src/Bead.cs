/*
 * Represents one bead from creation through shooting, installing into the wheel, and leaving by
 * dropping, fading or ice breaking. Its state is read from the physics layer (8 wheel, 9 air, 10
 * ground, 11 punish) and from whether BeadWheel holds its point. Installing animates it to its
 * slot and hands a copy to AnotherBeadWheel. In flight, fixed updates leave trail dots every set
 * distance, and repeated wall hits discard it and reload the cannon.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PathologicalGames;

public class Bead : EXMonoBehaviour {
	/// <summary>
	/// Set by each bead's EXAwake; Create reads it right after PrefabManager.New, so it names the
	/// new bead only if that call wakes the object at once.
	/// </summary>
	static Bead Instance;
	public Rigidbody2D rb2d = null;
	/// <summary>
	/// Shared by all beads; ShotRadius derives from it, so 20 gives 12 while flying.
	/// </summary>
	public static float CollisionRadius = 20;
	public BeadType beadType;
	public Point point;
	public CanvasGroup canvasGroup;
	public Image beadImage;
	public Image iceImage;
	public float dangerRatio;
	public Collider2D c2d;
	public bool ice;
	public bool spread;
	public string debug_layer;
	public string debug_key;
	public bool debug_inWheel = false;
	float warningTime;
	int hitCount = 0;
	public Vector2 lastVelocity;
	public Image warningImage;
	float warningValue = 100f;
	
	/// <summary>
	/// Spread outranks ice, and either hides the underlying colour type.
	/// </summary>
	public BeadType trulyType {
		get {
			if(spread) {
				return BeadType.icebox_spread;
			} else if(ice) {
				return BeadType.icebox;
			} else {
				return beadType;
			}
		}
	}
	
	public static float ShotRadius {
		get {
			return CollisionRadius * 0.6f;
		}
	}
	
	public bool enable {
		get {
			return this.c2d.enabled;
		}
		set {
			this.c2d.enabled = value;
		}
	}
	
	/// <summary>
	/// Setting the layer also sets it on every child transform so the whole bead collides as one.
	/// </summary>
	public int layer {
		get {
			return gameObject.layer;
		}
		
		set {
			gameObject.layer = value;
			Transform[] childs = GetComponentsInChildren<Transform>();
			foreach(var c in childs) {
				c.gameObject.layer = value;
			}
		}
	}

	/// <summary>
	/// These setters act only on true; assigning false leaves the layer as it is.
	/// </summary>
	public bool isBeadWheel {
		get {
			return layer == 8;
		}
		
		set {
			if(value) {
				layer = 8;
			}
		}
	}

	public bool isBeadAir {
		get {
			return layer == 9;
		}
		
		set {
			if(value) {
				layer = 9;
			}
		}
	}

	public bool isBeadGround {
		get {
			return layer == 10;
		}
		
		set {
			if(value) {
				layer = 10;
			}
		}
	}

	public bool isBeadPunish {
		get {
			return layer == 11;
		}
		
		set {
			if(value) {
				layer = 11;
			}
		}
	}
	
	/// <summary>
	/// Asks BeadWheel whether this point is registered, not this object's layer.
	/// </summary>
	public bool inWheel {
		get {
			return BeadWheel.Instance.HasBead(point);
		}
	}

	public bool hasNormalType {
		get {
			switch(beadType) {
			case BeadType.bubble_1:
			case BeadType.bubble_2:
			case BeadType.bubble_3:
			case BeadType.bubble_4:
			case BeadType.bubble_5:
			case BeadType.bubble_6:
				return true;
			default:
				return false;
			}
		}
	}
	
	/// <summary>
	/// A bubble type under ice or spread is not normal.
	/// </summary>
	public bool isNormalType {
		get {
			if(!hasNormalType) {
				return false;
			}
			
			if(ice || spread) {
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Requires the point to be already registered in BeadWheel. It restores the full collision
	/// radius, removes physics, and slides the bead to its slot; the ease's extra parameter grows
	/// with distance, so 100 units gives 5.
	/// </summary>
	public void InstallIn() {
		if(inWheel) {
			isBeadWheel = true;
			((CircleCollider2D)c2d).radius = CollisionRadius;
			
			GameObject.Destroy(rb2d);
			float distance = (transform.localPosition - (Vector3)localPos).magnitude;
			
            transform.DOLocalMove(localPos, 0.5f).SetEase(Ease.OutElastic, distance / 20).OnComplete( ()=> {
				// Rechecked because the bead may be disabled or removed during the half-second
				// move; only then is its own image hidden and the copy added.
				if(enabled && inWheel) {
					beadImage.gameObject.SetActive(false);
					AnotherBeadWheel.Instance.AddBead(point, this);
				}
            });
		} else {
			Debug.LogError("InstallIn Error = " + point);
		}
	}
	
	public void DropOut() {
		// Disabling the script first makes later calls return early, so the drop runs once.
		if(enabled && !inWheel) {
			this.enabled = false;
			enable = false;
			GameObject.Destroy(this.gameObject, 2.5f);
			// Stops any running move, such as the InstallIn slide, before physics takes over.
			transform.DOKill(false);
			transform.SetParent(GameControl.Instance.transform, true);
			
			// InstallIn destroys the rigidbody, so one is added back when missing.
			if(rb2d == null) {
				rb2d = gameObject.AddComponent<Rigidbody2D>();
			}
			rb2d.velocity = Vector3.zero;
			rb2d.gravityScale = 1.5f;
			transform.DOScale(transform.localScale * 1.3f, 0.1f).SetEase(Ease.InBack).OnComplete(() => {
				canvasGroup.DOFade(0f, 2f);
				this.transform.DOScale(Vector3.one, 2f);
			});
			
			rb2d.AddForce(new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(2.5f, 3.5f)), ForceMode2D.Impulse);
			
			// The pop effect is positioned in game space, then moved under the pool while keeping
			// its place, and despawned after half a second.
			Transform go = PoolManager.Pools["Pool"].Spawn("BeadPop2");
			if(go != null) {
				go.SetParent(GameControl.Instance.transform, false);
				go.position = transform.position + Vector3.back;
				go.SetParent(PoolManager.Pools["Pool"].transform);
				
				Timer.DelayToDo(() => {
					PoolManager.Pools["Pool"].Despawn(go);
					go.SetParent(PoolManager.Pools["Pool"].transform);
				}, 0.5f);
			}
		}
	}
	
	public void FadeOut() {
		if(enabled) {
			this.enabled = false;
			enable = false;
			transform.SetParent(GameControl.Instance.transform, true);
			transform.DOScale(Vector3.one * 5, 5);
			// Range(0, 2) yields 0 or 1, so the factor is -1 or 1 and the spin is 270 degrees
			// either way.
			transform.DORotateQuaternion(Quaternion.Euler(0, 0, 270 * (UnityEngine.Random.Range(0, 2) * 2 - 1)), 5f);
			canvasGroup.DOFade(0f, 5f);
			GameObject.Destroy(gameObject, 5f);
		}
	}
	
	public void FadeTo(Vector2 locPos) {
		if(enabled) {
			float duration = 2f;
			this.enabled = false;
			enable = false;
			// locPos is read in beadContent space, which is why the bead is reparented there
			// first.
			transform.SetParent(BeadWheel.Instance.beadContent, true);
			transform.DOLocalMove(locPos, duration);
			transform.DOScale(transform.localScale * 0.3f, duration);
			canvasGroup.DOFade(0f, duration);
			GameObject.Destroy(gameObject, duration);
		}
	}
	
	public Vector2 localPos {
		get {
			return BeadWheel.Key2Pos(point.key);
		}
	}
	
	/// <summary>
	/// Rotates the slot position by beadContent's current z angle to give where the slot now is.
	/// </summary>
	public Vector2 trulyPos {
		get {
			return Quaternion.Euler(new Vector3(0, 0, BeadWheel.Instance.beadContent.transform.eulerAngles.z)) * BeadWheel.Key2Pos(point.key);
		}
	}
	
	public override void EXAwake() {
		base.EXAwake();
		Instance = this;
	}

	public override void EXStart() {
		base.EXStart();
		Refresh();
	}
	
	public override void EXUpdate() {
		base.EXUpdate();
		
		debug_layer = "" + point.height;
		debug_key = "" + point.key;
		if(inWheel) {
			debug_inWheel = true;
		} else {
			debug_inWheel = false;
		}
	}
	
	/// <summary>
	/// Bubble sprites follow the theme; types not listed keep the prefab's sprite.
	/// </summary>
	public void Refresh() {
		switch(beadType) {
		case BeadType.bubble_1:
		case BeadType.bubble_2:
		case BeadType.bubble_3:
		case BeadType.bubble_4:
		case BeadType.bubble_5:
		case BeadType.bubble_6:
			switch (GameControl.themeType) {
			case GameControl.ThemeType.day:
				beadImage.sprite = SpriteManager.Load ("hlddd/day/" + beadType + ".png");
				break;
			case GameControl.ThemeType.night:
				beadImage.sprite = SpriteManager.Load ("hlddd/night/" + beadType + ".png");
				break;
			}
			break;
		case BeadType.rock:
		case BeadType.skull:
		case BeadType.zombie:
			beadImage.sprite = SpriteManager.Load("gfx/" + beadType + ".png");
			break;
		case BeadType.rangeClear:
			beadImage.sprite = SpriteManager.Load("zhadan.png");
			break;
		case BeadType.bomb:
			beadImage.sprite = SpriteManager.Load("球/炸弹.png");
			break;
		case BeadType.black_hole:
			beadImage.sprite = SpriteManager.Load("球/黑洞.png");
			break;
		case BeadType.snowball:
			beadImage.sprite = SpriteManager.Load("球/雪球.png");
			break;
		case BeadType.gear:
			beadImage.sprite = SpriteManager.Load("球/齿轮.png");
			break;
		case BeadType.meteor:
			beadImage.sprite = SpriteManager.Load("球/流星.png");
			break;
		}
		
		if(spread) {
			iceImage.sprite = SpriteManager.Load("gfx/icebox_spread.png");
		}
	}
	
	public override void EXFixedUpdate() {
		base.EXFixedUpdate();

		if(warningImage.gameObject.activeSelf) {
			warningTime += Time.fixedDeltaTime;
			// Alpha is -50 + 150 × dangerRatio plus a sine of 50 with a period near 1.67 s,
			// clamped; ratio 1 swings 50–150, ratio 0 stays 0.
			warningImage.color = new Color32(255, 255, 255, (byte)Mathf.Clamp(-50 + 150 * dangerRatio + 50 * Mathf.Sin(Mathf.PI * warningTime * 1.2f), 0, 255));
		}

		// Trail dots are left only while this bead is in the air and a shot is in progress.
		if(isBeadAir) {
			if(GameControl.Instance.isShot) {
				CheckFlyWay(Time.fixedDeltaTime);
			}
		}
	}
	
	void OnCollisionEnter2D(Collision2D collision) {
		// A wheel bead passes the Bead that struck it to GameControl.
		if(inWheel) {
			Bead other = collision.gameObject.GetComponent<Bead>();
			if(other != null) {
				GameControl.Instance.OnBeadCollideWheel(other, this);
			}
		} else {
			// Layer 29 hits are counted; the fifth drops this bead, reloads cannon slot 0 with its
			// type and ends the shot.
			if(collision.gameObject.layer == 29) {
				lastVelocity = rb2d.velocity;
				hitCount ++;
				if(hitCount > 4) {
					DropOut();
					Cannon.Instance.Load(0, beadType);
					Cannon.Instance.CheckState();
					GameControl.Instance.isShot = false;
				}
				SoundManager.Play("thump2.wav", 1);
			}
		}
	}
	
	/// <summary>
	/// Shrinks the collider to ShotRadius and resets the trail origin so the first step measures
	/// from here.
	/// </summary>
	public void Shot(Vector2 dir) {
		isBeadAir = true;
		rb2d.velocity = lastVelocity = dir;
		((CircleCollider2D)c2d).radius = ShotRadius;
		flyLastPos = this.transform.position;
	}
	
	/// <summary>
	/// A random type takes a weighted pick whose first weight is what the other weights leave; a
	/// result outside 1–10 keeps it random. Then icebox_spread sets spread and becomes icebox,
	/// icebox sets ice and becomes random, and random becomes an entry from the level's typeList,
	/// so a spreading ice bead ends with both flags and a colour.
	/// </summary>
	void CheckType() {
		if(beadType == BeadType.random) {
			switch(MyTool.MyRandom(new float[]{1 - GameControl.Instance.selectLevel.iceProbability - GameControl.Instance.selectLevel.rockProbability - GameControl.Instance.selectLevel.skullProbability - GameControl.Instance.selectLevel.zombieProbability - GameControl.Instance.selectLevel.spreadingIceProbability - GameControl.Instance.selectLevel.bombProbability - GameControl.Instance.selectLevel.blackHoleProbability - GameControl.Instance.selectLevel.snowballProbability - GameControl.Instance.selectLevel.gearProbability - GameControl.Instance.selectLevel.meteorProbability,
				GameControl.Instance.selectLevel.iceProbability,
				GameControl.Instance.selectLevel.rockProbability,
				GameControl.Instance.selectLevel.skullProbability,
				GameControl.Instance.selectLevel.zombieProbability,
				GameControl.Instance.selectLevel.spreadingIceProbability,
				GameControl.Instance.selectLevel.bombProbability,
				GameControl.Instance.selectLevel.blackHoleProbability,
				GameControl.Instance.selectLevel.snowballProbability,
				GameControl.Instance.selectLevel.gearProbability,
			    GameControl.Instance.selectLevel.meteorProbability
			})) {
			case 1:
				beadType = BeadType.icebox;
				break;
			case 2:
				beadType = BeadType.rock;
				break;
			case 3:
				beadType = BeadType.skull;
				break;
			case 4:
				beadType = BeadType.zombie;
				break;
			case 5:
				beadType = BeadType.icebox_spread;
				break;
			case 6:
				beadType = BeadType.bomb;
				break;
			case 7:
				beadType = BeadType.black_hole;
				break;
			case 8:
				beadType = BeadType.snowball;
				break;
			case 9:
				beadType = BeadType.gear;
				break;
			case 10:
				beadType = BeadType.meteor;
				break;
			}
		}
		
		if(beadType == BeadType.icebox_spread) {
			spread = true;
			beadType = BeadType.icebox;
		}
		if(beadType == BeadType.icebox) {
			ice = true;
			beadType = BeadType.random;
		}
		if(beadType == BeadType.random) {
			beadType = GameControl.Instance.selectLevel.typeList[UnityEngine.Random.Range(0, GameControl.Instance.selectLevel.typeList.Count)];
		}
	}
	
	/// <summary>
	/// A type above zero is used as given; otherwise a colour still in the wheel is picked, or the
	/// cannon's first bead type when none remain.
	/// </summary>
	public static Bead Create(BeadType bt = BeadType.None) {
		PrefabManager.New("Bead");
		
		if(bt > 0) {
			Instance.beadType = bt;
		} else {
			if(BeadWheel.Instance.existNormalTypes.Count > 0) {
				Instance.beadType = BeadWheel.Instance.existNormalTypes[UnityEngine.Random.Range(0, BeadWheel.Instance.existNormalTypes.Count)];
			} else {
				Instance.beadType = Cannon.Instance.beads[0].beadType;
			}
		}
		Instance.CheckType();
		return Instance;
	}
	
	public void DoWarning() {
		warningImage.gameObject.SetActive(true);
	}
	
	public void EndWarning() {
		warningImage.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Only swaps the sprite; DoWarning must show the image for it to appear.
	/// </summary>
	public void DoDanger() {
		warningImage.sprite = SpriteManager.Load("gfx/warning.png");
	}
	
	/// <summary>
	/// Acts only on iced beads, clearing spread too, fading the ice over 0.5 s, and mirroring the
	/// break in AnotherBeadWheel.
	/// </summary>
	public void BreakIce() {
		if(ice) {
			ice = false;
			spread = false;
			iceImage.gameObject.SetActive(true);
			iceImage.DOColor(new Color(1, 1, 1, 0), 0.5f).OnComplete(() => {
				iceImage.gameObject.SetActive(false);
			});
			SoundManager.Play("icebreaker2.wav", 1);
			AnotherBeadWheel.Instance.BreakIce(point);
			AnotherCamera.Instance.Draw();
		}
	}

	private float flyDelta;
	private Vector2 flyLastPos;
	private int dotCount = 0;
	/// <summary>
	/// Trail spacing of 56 screen units turned into world distance.
	/// </summary>
	float maxFlyDelta = 56 / ViewRoot.WorldScale;
	void CheckFlyWay(float dt) {
		if(enable) {
			// Travelled distance builds up; subtracting the step keeps the leftover, so 0.7 with a
			// step of 0.5 leaves one dot and carries 0.2. At most one dot is placed per step.
			flyDelta += Vector2.Distance(transform.position, flyLastPos);
			flyLastPos = transform.position;

			if(flyDelta > maxFlyDelta) {
				flyDelta -= maxFlyDelta;
				
				GameObject flyDot = PrefabManager.New("LevelPathDot");
				flyDot.transform.SetParent(GameControl.Instance.flyPathContent, false);
				flyDot.transform.position = transform.position;
				flyDot.AddComponent<BeadFlyPath>().Fade();
				
				// Adds 0 to 2; modulo 3 picks scales 0.5, 0.8 or 1.1, and a remainder of 0 also
				// resets the count.
				dotCount += UnityEngine.Random.Range(0, 3);
				switch(dotCount % 3) {
				default:
					dotCount = 0;
					flyDot.transform.localScale = Vector3.one * 0.5f;
					break;
				case 1:
					flyDot.transform.localScale = Vector3.one * 0.8f;
					break;
				case 2:
					flyDot.transform.localScale = Vector3.one * 1.1f;
					break;
				case 3:
					flyDot.transform.localScale = Vector3.one * 1.4f;
					break;
				case 4:
					flyDot.transform.localScale = Vector3.one * 1.7f;
					break;
				}
			}
		}
	}
	
	Image effectImage;
	/// <summary>
	/// Showing creates the image once with an endless 0.3 to 0.8 pulse; hiding destroys it.
	/// </summary>
	public void CheckEffectImage(bool show) {
		if(show) {
			if(effectImage == null) {
				effectImage = PrefabManager.New("ClearBeadEffectImage").GetComponent<Image>();
				effectImage.transform.SetParent(transform, false);
				DOTween.Sequence().Append(effectImage.DOFade(0.3f, 0.5f)).Append(effectImage.DOFade(0.8f, 0.5f)).SetLoops(-1);
			}
		} else {
			if(effectImage != null) {
				GameObject.Destroy(effectImage.gameObject);
			}
		}
	}
}
