/*
 * Drives one augmented-reality card character: Vuforia tracking callbacks set targetFound, and
 * Update turns that flag into appear, idle, fight and hide phases. On appearing, the character
 * takes HUD slot 0 or 1, shows its model after a delay, and loops an idle clip while turning
 * toward the camera. A tap on the model plays a two-clip touch combo. Contact with another object
 * tagged card starts a fight: each finished clip starts the next attack, which subtracts random
 * damage from the other slot's health bar until a bar empties. Losing the card frees the slot and
 * hides everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using UnityEngine.UI;

public class techTrooper : MonoBehaviour, ITrackableEventHandler {
	public GameObject TargetUserCamera;
	public GameObject lookat;
	public GameObject trackerNumberCheck;
	public Slider[] healthSlider;
	public Image[] Image;
	public GameObject[] ImageSlider;
	public Sprite sprite;
	/// <summary>
	/// HUD slot this character took, 0 or 1. Its own bar is healthSlider[no], and its attacks lower
	/// the bar at the other index.
	/// </summary>
	private int no;
	/// <summary>
	/// death marks an empty own bar. deathOnce makes the death clip start only once per death, and
	/// the idle branch clears both.
	/// </summary>
	private bool death;
	private bool deathOnce;
	public GameObject UltimateNova;
	/// <summary>
	/// True from the start of touch clip 1 until touch clip 2 starts in the tap combo.
	/// </summary>
	private bool next;

	public GameObject info;

	public GameObject imageTarget;
	private TrackableBehaviour mTrackableBehaviour;

	public GameObject content;

	public GameObject appearanceEffect;
	public GameObject groundEffect;
	public GameObject[] holdCastEffect;
	public GameObject[] holdCastPosition;

	private GameObject Cast;
	private GameObject Cast2;
	private GameObject Cast3;

	private GameObject fightEffect;
	public AudioClip startSound;

	public int Health;
	private float dist;
	private float distThreshold;
	private bool targetFound;
	private bool idle = true;
	private bool touch;
	private bool mdl;

	public AnimationClip[] TouchAnimation;
	public AnimationClip[] FightAnimation;
	private int TouchAnimeAmount;
	private int FightAnimeAmount;
	private AudioSource sound;
	public AudioClip[] animationSound;
	public AudioClip[] castSound;

	public int minDamage = 1;
	public int maxDamage = 5;
	public int damage = 10;

	public float delay = 0.5f;
	/// <summary>
	/// Index of the next fight clip. It starts at 1 because FightAnimation[0] is played as the
	/// death clip.
	/// </summary>
	private int i = 1;
	/// <summary>
	/// True while the character is not shown. The first found frame runs the appear setup and
	/// clears it, and the lost branch sets it again so the setup repeats on the next detection.
	/// </summary>
	private bool once = true;

	void Start()
	{
		// Registering makes OnTrackableStateChanged drive targetFound. If imageTarget has no
		// TrackableBehaviour, targetFound stays false and the character never appears.
		mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		TouchAnimeAmount = TouchAnimation.Length;
		FightAnimeAmount = FightAnimation.Length;
		sound = GetComponent<AudioSource>();
		// Stays hidden until the first detection. TimeDelay shows it.
		content.SetActive(false);

	}

	// Update is called once per frame
	void Update()
	{
		
		if (targetFound)
		{
			if (once)
			{
				// The first card to appear takes slot 0 while Image[0] has no sprite, and a later
				// card takes slot 1. The lost branch clears the sprite, which frees the slot.
				if (Image[0].sprite == null){
					no = 0;
					Image[no].sprite = sprite;
				}else{
					no = 1;
					Image[no].sprite = sprite;
				}
				info.SetActive(true);
				GameObject start = Instantiate(appearanceEffect, this.gameObject.transform.position, appearanceEffect.transform.rotation);
				StartCoroutine(TimeDelay(delay));
				Destroy(start, delay);
				content.GetComponent<Animation>().Play(TouchAnimation[0].name);
				sound.clip = startSound;
				sound.Play();
				once = false;
				imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);

			}
			// The bar is hidden at the start of every found frame and shown again by the fight
			// branch below, so it is visible only while fighting.
			if (ImageSlider[no].activeSelf)
				ImageSlider[no].SetActive(false);
			if (idle){
				// Only the yaw of the look rotation is used, so the model turns toward the camera
				// but stays upright.
				Vector3 dir = TargetUserCamera.transform.position - content.transform.position;
		        Quaternion lookrot = Quaternion.LookRotation(dir);
				content.transform.eulerAngles = new Vector3(0, lookrot.eulerAngles.y, 0);
				if (death)
					death = false;
				if (deathOnce)
					deathOnce = false;
				// A tap counts only on release, and only when the ray's first hit has the model's
				// name.
				touch = Input.GetMouseButtonUp(0);
				if (touch)
				{
					RaycastHit hit;
					bool ishit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);
					if (ishit && hit.collider.name == content.name)
						mdl = true;
				}
				if (!mdl && !content.GetComponent<Animation>().isPlaying)
					content.GetComponent<Animation>().Play(TouchAnimation[0].name);
				if (mdl)
				{
					// The first block plays touch clip 1 at 1.5x speed, with sound and an
					// UltimateNova effect that is destroyed after 1 s. Once clip 1 is no longer
					// playing, the second block plays clip 2 and clears both flags, so another
					// combo needs a new tap.
					if (!content.GetComponent<Animation>().IsPlaying(TouchAnimation[1].name) && !next)
					{
						content.GetComponent<Animation>()[TouchAnimation[1].name].speed = 1.5f;
						content.GetComponent<Animation>().Play(TouchAnimation[1].name);
						next = true;
						modelSound(1);
						Destroy(Instantiate(UltimateNova, content.transform.position, content.transform.rotation), 1.0f);
					}
					if (!content.GetComponent<Animation>().IsPlaying(TouchAnimation[1].name) && next)
					{
						content.GetComponent<Animation>()[TouchAnimation[2].name].speed = 1.5f;
						content.GetComponent<Animation>().Play(TouchAnimation[2].name);
						mdl = false;
						next = false;
					}
					
				}

				// Hides any cast effect whose fight clip has stopped, for example when the fight
				// ends partway through an attack.
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name) && Cast != null)
					if (Cast.activeSelf)
						Cast.SetActive(false);
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name) && Cast2 != null)
					if (Cast2.activeSelf)
						Cast2.SetActive(false);
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[3].name) && Cast3 != null)
					if (Cast3.activeSelf)
						Cast3.SetActive(false);
			}
			if (!idle)
			{
				if (no == 0 && !ImageSlider[no].activeSelf)
					ImageSlider[no].SetActive(true);
				if (no == 1 && !ImageSlider[no].activeSelf)
					ImageSlider[no].SetActive(true);
				if (info.activeSelf)
					info.SetActive(false);

				// A new attack starts only after the previous clip finishes, so turn length
				// follows clip length. After death, or once either bar is empty, no attack starts.
				if (!content.GetComponent<Animation>().isPlaying && !death && healthSlider[0].value != 0 && healthSlider[1].value != 0)
				{
					content.GetComponent<Animation>().Play(FightAnimation[i].name);
					castingSound(i);
					i++;
					if (i == FightAnimeAmount)
						i = 1;
					// The integer Random.Range excludes the maximum, so the defaults 1 and 5 give
					// damage from 1 to 4.
					damage = Random.Range(minDamage, maxDamage);
					// Slot 1 damages bar 0 and slot 0 damages bar 1. Slider clamps its value to
					// its range, so the equality test can pass only if the slider's minimum is 0.
					if (no == 1)
					{
						healthSlider[0].value = healthSlider[0].value - damage;
						if (healthSlider[0].value == 0)
							content.GetComponent<Animation>().Stop();
					}
					if (no == 0)
					{
						healthSlider[1].value = healthSlider[1].value - damage;
						if (healthSlider[1].value == 0)
							content.GetComponent<Animation>().Stop();
					}
				}
				// This character's own bar is lowered only from outside this instance. When it
				// reaches 0, the block below plays FightAnimation[0] once.
				if (!death && healthSlider[no].value == 0)
				{
					content.GetComponent<Animation>().Stop();
					death = true;
				}
				if (death && !deathOnce)
				{
					Debug.Log("TechTrooper DEATH");
					content.GetComponent<Animation>().Play(FightAnimation[0].name);
					deathOnce = true;
				}
				// While FightAnimation[1] plays, Cast is created on first use and follows
				// holdCastPosition[0] every frame. After that, this class only shows or hides it.
				// Cast2 and Cast3 pair with clips 2 and 3 in the same way.
				if (content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name))
				{
					if (Cast == null)
						Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
					if (Cast != null)
					{
						if (!Cast.activeSelf)
							Cast.SetActive(true);
						Cast.transform.position = holdCastPosition[0].transform.position;
					}
				}
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name) && Cast != null)
					if (Cast.activeSelf)
						Cast.SetActive(false);

				if (content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name))
				{
					if (Cast2 == null)
						Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
					if (Cast2 != null)
					{
						if (!Cast2.activeSelf)
							Cast2.SetActive(true);
						Cast2.transform.position = holdCastPosition[1].transform.position;
					}
				}
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name) && Cast2 != null)
					if (Cast2.activeSelf)
						Cast2.SetActive(false);

				if (content.GetComponent<Animation>().IsPlaying(FightAnimation[3].name))
				{
					if (Cast3 == null)
						Cast3 = Instantiate(holdCastEffect[2], holdCastPosition[2].transform.position, holdCastPosition[2].transform.rotation);
					if (Cast3 != null)
					{
						if (!Cast3.activeSelf)
							Cast3.SetActive(true);
						Cast3.transform.position = holdCastPosition[2].transform.position;
					}
				}
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[3].name) && Cast3 != null)
					if (Cast3.activeSelf)
						Cast3.SetActive(false);


			}
			// While TargetAmount reports exactly one image target, the character is forced back to
			// idle, so a fight needs another target in view.
			if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
			{
				imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
				idle = true;
			}
		}
		else if (!targetFound && !once)
		{
			// Runs once per loss, because once is set again below. Clearing the sprite lets the
			// next detection claim this slot.
			Image[no].sprite = null;
			ImageSlider[no].SetActive(false);
			death = false;
			deathOnce = false;
			info.SetActive(false);
			once = true;
			idle = true;
			if (Cast != null)
				if (Cast.activeSelf)
					Cast.SetActive(false);
			if (Cast2 != null)
				if (Cast2.activeSelf)
					Cast2.SetActive(false);
			if (Cast3 != null)
				if (Cast3.activeSelf)
					Cast3.SetActive(false);
			content.GetComponent<Animation>().Stop();

			// Undoes the kinematic lock set in OnCollisionEnter.
			this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
			content.SetActive(false);
		}
	}

	/// <summary>
	/// Contact with a card-tagged object starts the fight: the idle clip stops, the body becomes
	/// kinematic, and the model faces the opponent. A ground effect spawns only if none from an
	/// earlier contact is still alive, and it is destroyed after 0.75 s.
	/// </summary>
	void OnCollisionEnter(Collision info)
	{
		Debug.Log("Detected collision between " + content.name + " and name: " + info.collider.name);
		if (info.transform.tag == "card")
		{
			if (idle)
				idle = false;
			content.GetComponent<Animation>().Stop();
			this.gameObject.GetComponent<Rigidbody>().isKinematic = true;
			content.transform.LookAt(info.transform);
			if (fightEffect == null)
			{
				fightEffect = Instantiate(groundEffect, content.transform.position, groundEffect.transform.rotation);
				Destroy(fightEffect, 0.75f);
			}
		}
	}

	/// <summary>
	/// Keeps facing the opponent. Parenting the ground effect to the model makes it follow until it
	/// is destroyed.
	/// </summary>
	void OnCollisionStay(Collision info)
	{
		if (info.transform.tag == "card")
		{
			content.transform.LookAt(info.transform);
			if (fightEffect != null)
				fightEffect.transform.parent = content.transform;
		}
	}

	/// <summary>
	/// Leaving contact ends the fight and refills this character's own bar to 100, so the next
	/// fight starts with a full bar.
	/// </summary>
	void OnCollisionExit(Collision info)
	{
		if (info.transform.tag == "card")
		{
			content.GetComponent<Animation>().Stop();
			if (!idle)
				idle = true;
			this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
			content.transform.LookAt(lookat.transform);
			healthSlider[no].value = 100;

		}
	}

	private IEnumerator TimeDelay(float time)
	{
		yield return new WaitForSeconds(time);
		// The model is shown only after the appearance effect has played for the delay. That
		// effect is destroyed at the same moment. A card lost in the meantime keeps it hidden.
		content.SetActive(targetFound);
	}

	/// <summary>
	/// Shows Cast after the wait, so Cast must already exist by then.
	/// </summary>
	private IEnumerator TimeDelayCast(float time)
	{
		yield return new WaitForSeconds(time);
		Cast.SetActive(true);

	}

	/// <summary>
	/// Plays animationSound[3] after the wait, so that array needs at least four entries.
	/// </summary>
	private IEnumerator TimeDelaySound(float time)
	{
		yield return new WaitForSeconds(time);
		modelSound(4);

	}

	/// <summary>
	/// The index s is 1-based, so s = 1 plays animationSound[0]. All sounds share one AudioSource,
	/// so a new clip cuts off the one playing.
	/// </summary>
	private void modelSound(int s)
	{
		sound.clip = animationSound[s - 1];
		sound.Play();
	}

	/// <summary>
	/// Also 1-based. A null entry leaves that attack silent and lets any current sound go on.
	/// </summary>
	private void castingSound(int s)
	{
		if (castSound[s - 1] != null)
		{
			sound.clip = castSound[s - 1];
			sound.Play();
		}
	}

	//Implementation of the ITrackableEventHandler function called when the
	//tracking state changes.
	public void OnTrackableStateChanged(
			TrackableBehaviour.Status previousStatus,
			TrackableBehaviour.Status newStatus)
	{
		// DETECTED, TRACKED and EXTENDED_TRACKED count as found and every other status as lost.
		// Update acts on the flag.
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
				newStatus == TrackableBehaviour.Status.TRACKED ||
				newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			targetFound = true;

		}
		else
		{
			targetFound = false;

		}
	}
}
