/*
 * Drives a second card character with the same tracking, HUD-slot, idle, fight and hide flow, but
 * a tap cycles it through transformation clips. Each tap plays the next touch clip and replaces
 * the change effect shown at effectPlace. changeEffect[4] is the resting effect, shown after
 * appearing, after a fight and on reset. During a fight, both cast effects follow their anchors
 * whenever any clip plays. A new fight cannot start while either bar is empty, and reset is the
 * public way to refill this character's bar and clear its death state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using UnityEngine.UI;

public class titanRobot : MonoBehaviour, ITrackableEventHandler {
	public GameObject TargetUserCamera;
	public GameObject lookat;
	public GameObject trackerNumberCheck;
	public Slider[] healthSlider;
	public Image[] Image;
	public GameObject[] ImageSlider;
	public Sprite sprite;
	private int no;
	private bool death;
	private bool deathOnce;

	public GameObject info;

	public GameObject imageTarget;
	private TrackableBehaviour mTrackableBehaviour;

	public GameObject content;

	public GameObject appearanceEffect;
	public GameObject groundEffect;
	/// <summary>
	/// changeEffect[n - 1] pairs with touch clip n. changeEff holds the effect currently shown, so
	/// each new one replaces the old.
	/// </summary>
	public GameObject[] changeEffect;
	private GameObject changeEff;
	public GameObject effectPlace;

	public GameObject[] holdCastEffect;
	public GameObject[] holdCastPosition;

	private GameObject Cast;
	private GameObject Cast2;

	private GameObject fightEffect;
	public AudioClip startSound;

	public int Health;
	private float dist;
	private float distThreshold;
	private bool targetFound;
	public bool idle = true;
	private bool touch;
	private bool mdl;
	private bool go;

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
	/// Index of the next touch clip, cycling from 1 to TouchAnimeAmount - 1. With four touch clips,
	/// taps play 1, 2, 3, 1 with effects 0, 1, 2, 0.
	/// </summary>
	private int n = 1;
	private int i = 1;
	private bool once = true;



	void Start()
	{
		mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour)
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		TouchAnimeAmount = TouchAnimation.Length;
		FightAnimeAmount = FightAnimation.Length;
		sound = GetComponent<AudioSource>();
		content.SetActive(false);

	}

	// Update is called once per frame
	void Update()
	{
		
		if (targetFound)
		{
			if (once)
			{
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
			if (ImageSlider[no].activeSelf)
				ImageSlider[no].SetActive(false);
			if (idle){
				Vector3 dir = TargetUserCamera.transform.position - content.transform.position;
		        Quaternion lookrot = Quaternion.LookRotation(dir);
				content.transform.eulerAngles = new Vector3(0, lookrot.eulerAngles.y, 0);
				if (death)
					death = false;
				if (deathOnce)
					deathOnce = false;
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
				// Clearing mdl right away makes each tap start exactly one clip, even if that clip
				// cuts off the previous touch clip.
				if (mdl)
				{
					mdl = false;
					Debug.Log("Touch: " + TouchAnimation[n].name);
					content.GetComponent<Animation>()[TouchAnimation[n].name].speed = 1.0f;
					if (changeEff != null)
						Destroy(changeEff);
					changeEff = Instantiate(changeEffect[n - 1], effectPlace.transform.position, changeEffect[n - 1].transform.rotation);
					content.GetComponent<Animation>().Play(TouchAnimation[n].name);
					modelSound(1);
					n++;
					if (n == TouchAnimeAmount)
						n = 1;
				}

				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name) && Cast != null)
					if (Cast.activeSelf)
						Cast.SetActive(false);
				if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name) && Cast2 != null)
					if (Cast2.activeSelf)
						Cast2.SetActive(false);
			}
			if (!idle)
			{
				// The change effect is removed on every fight frame.
				if (changeEff != null)
					Destroy(changeEff);
				if (no == 0 && !ImageSlider[no].activeSelf)
					ImageSlider[no].SetActive(true);
				if (no == 1 && !ImageSlider[no].activeSelf)
					ImageSlider[no].SetActive(true);
				if (info.activeSelf)
					info.SetActive(false);

				// No attack starts once either bar is empty.
				if (!content.GetComponent<Animation>().isPlaying && !death && healthSlider[0].value != 0 && healthSlider[1].value != 0)
				{
					// Attacks run at 1.25x speed. Only clips 1 and 2 get a cast sound, so any
					// later fight clip is silent.
					content.GetComponent<Animation>()[FightAnimation[i].name].speed = 1.25f;
					content.GetComponent<Animation>().Play(FightAnimation[i].name);
					if (i == 1)
						castingSound(1);
					if (i == 2)
						castingSound(2);
					i++;
					if (i == FightAnimeAmount)
						i = 1;
					// Integer Random.Range excludes maxDamage, and slot 1 damages bar 0 while slot
					// 0 damages bar 1.
					damage = Random.Range(minDamage, maxDamage);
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
				// When this character's own bar reaches 0, the block below plays FightAnimation[0]
				// once.
				if (!death && healthSlider[no].value == 0)
				{
					content.GetComponent<Animation>().Stop();
					death = true;
				}
				if (death && !deathOnce)
				{
					Debug.Log("Mecha Robot DEATH");
					content.GetComponent<Animation>().Play(FightAnimation[0].name);
					deathOnce = true;
				}
				// Both cast effects are shown and follow their anchors whenever any clip plays
				// during the fight, including the death clip. The idle branch hides them once
				// clips 1 and 2 are no longer playing.
				if (content.GetComponent<Animation>().isPlaying)
				{
					if (Cast == null)
						Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
					if (Cast != null)
					{
						if (!Cast.activeSelf)
							Cast.SetActive(true);
						Cast.transform.position = holdCastPosition[0].transform.position;
					}
					if (Cast2 == null)
						Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
					if (Cast2 != null)
					{
						if (!Cast2.activeSelf)
							Cast2.SetActive(true);
						Cast2.transform.position = holdCastPosition[1].transform.position;
					}
				}
			}
			// Exactly one tracked image target forces the character back to idle.
			if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
			{
				imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
				idle = true;
			}
		}
		else if (!targetFound && !once)
		{
			// Runs once per loss, because once is set again below. It removes the change effect
			// and frees the HUD slot.
			if (changeEff != null)
				Destroy(changeEff);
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
			content.GetComponent<Animation>().Stop();

			this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
			content.SetActive(false);
		}
	}

	void OnCollisionEnter(Collision info)
	{
		// A contact while either bar is empty does not start a fight, so after a death the fight
		// resumes only once a bar has been refilled.
		if (info.transform.tag == "card" && healthSlider[0].value != 0 && healthSlider[1].value != 0)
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
	/// Ends the fight, refills this character's own bar to 100, and shows the resting effect unless
	/// a change effect is already on screen.
	/// </summary>
	void OnCollisionExit(Collision info)
	{
		if (info.transform.tag == "card")
		{
			if (!idle)
				idle = true;
			content.GetComponent<Animation>().Stop();
			content.transform.LookAt(lookat.transform);
			this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
			healthSlider[no].value = 100;
			if (changeEff == null)
				changeEff = Instantiate(changeEffect[4], effectPlace.transform.position, changeEffect[4].transform.rotation);
		}
	}
	/// <summary>
	/// Refills only this character's own bar and clears its death state. It leaves idle and the
	/// other bar unchanged.
	/// </summary>
	public void reset()
	{
		content.GetComponent<Animation>().Stop();
		death = false;
		deathOnce = false;
		healthSlider[no].value = 100;
		if (changeEff == null)
			changeEff = Instantiate(changeEffect[4], effectPlace.transform.position, changeEffect[4].transform.rotation);
	}
	private IEnumerator TimeDelay(float time)
	{
		yield return new WaitForSeconds(time);
		content.SetActive(targetFound);
		// changeEffect[4] appears together with the model, so changeEffect needs at least 5
		// entries. A card lost in the meantime shows neither, and an effect already shown stays.
		if (targetFound && changeEff == null)
			changeEff = Instantiate(changeEffect[4], effectPlace.transform.position, changeEffect[4].transform.rotation);
		go = true;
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
	/// Plays animationSound[3], so that array needs at least four entries.
	/// </summary>
	private IEnumerator TimeDelaySound(float time)
	{
		yield return new WaitForSeconds(time);
		modelSound(4);

	}

	/// <summary>
	/// The index s is 1-based, so s = 1 plays animationSound[0] on the single shared AudioSource.
	/// </summary>
	private void modelSound(int s)
	{
		sound.clip = animationSound[s - 1];
		sound.Play();
	}

	/// <summary>
	/// Also 1-based. A null entry skips the sound.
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
