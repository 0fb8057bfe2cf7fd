/*
 * Drives an AR robot on a Vuforia image target through an Animator integer parameter named
 * animate, with projectile-style cast effects. OnTrackableStateChanged sets targetFound, and
 * Update polls it each frame. On detection Update runs a one-time appearance block, then idle
 * behavior that cycles touch states on taps, then a fight branch while a card collider is in
 * contact. On loss it runs a teardown, with the once flag separating appearance from teardown.
 * Collision callbacks toggle idle and kinematic physics. Slot no, picked at appearance, selects
 * this robot's Image, slider and health bar, and the fight branch lowers the other slot's bar
 * every frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Vuforia;

public class modularRobot : MonoBehaviour, ITrackableEventHandler
{

    /// <summary>
    /// Only the position is used: idle facing turns content toward it on the vertical axis, and a
    /// launched Cast3 flies to it.
    /// </summary>
    public GameObject TargetUserCamera; // Prie camera yra
    public GameObject trackerNumberCheck;
    public GameObject lookat;

    /// <summary>
    /// Index no is this robot's own bar; the other of indices 0 and 1 is the bar it damages.
    /// </summary>
    public Slider[] healthSlider;
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// Slot index, 0 or 1, chosen at appearance.
    /// </summary>
    int no;
    bool death;
    bool deathOnce;
    public GameObject info;

    public GameObject imageTarget;
    TrackableBehaviour mTrackableBehaviour;

    public GameObject content;
    public GameObject appearanceEffect;
    public GameObject groundEffect;

    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    /// <summary>
    /// Cast and Cast2 are short-lived touch and fight effects that follow hold positions; Cast3 is
    /// the projectile launched toward the camera.
    /// </summary>
    GameObject Cast;
    GameObject Cast2;
    GameObject Cast3;
    GameObject fightEffect;

    public AudioClip startSound;

    public int Health;

    public float damage = 0.1f; // damage given
    public float minDamage = 0.03f; // minimum damage
    public float maxDamage = 0.3f; // maximum damage
    /// <summary>
    /// Cast3 moves boostingSpeed * moveSpeed * Time.deltaTime per frame, and boostingSpeed grows by
    /// one each frame of flight, so the projectile accelerates.
    /// </summary>
    public int moveSpeed = 20;
    public float boostingSpeed = 1f;
    private float dist;
    private float distThreshold;

    bool targetFound;
    bool touch;
    bool mdl;
    /// <summary>
    /// Cleared by OnCollisionEnter with a card, and set again by OnCollisionExit or when
    /// TargetAmount reports one target.
    /// </summary>
    public bool idle = true;
    public float delay = 0.5f;
    /// <summary>
    /// Next touch state, cycling from 1 to TouchAnimeAmount; state 0 is idle.
    /// </summary>
    int n = 1;
    bool once = true;

    /// <summary>
    /// Set by disabler after its wait; while true, Cast3 flies toward the camera instead of
    /// following its hold position.
    /// </summary>
    bool disable;

    /// <summary>
    /// Set in the Inspector, not counted from clips: touch states are 1 to TouchAnimeAmount, and
    /// the death state is TouchAnimeAmount + FightAnimeAmount.
    /// </summary>
    public int TouchAnimeAmount;
    public int FightAnimeAmount;
    int i;
    bool stopAnime;

    AudioSource sound;
    public AudioClip[] animationSound;
    public AudioClip[] castSound;
    bool go;

    void Start()
    {
        i = TouchAnimeAmount;
        // Registration makes Vuforia call OnTrackableStateChanged; without a TrackableBehaviour on
        // imageTarget the robot never appears.
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        sound = GetComponent<AudioSource>();

        content.SetActive(false);
    }

    void Update()
    {
        if (targetFound == true)
        {
            if (once == true)
            {
                // The first flight of this detection starts from zero, so its first frame moves at
                // boostingSpeed 1; after a hit boostingSpeed resets to 1 instead, so later flights
                // start one step faster.
                boostingSpeed = 0;
                disable = false;
                // An empty slot 0 is taken first; otherwise slot 1 is used whether or not its
                // sprite is set.
                if (Image[0].sprite == null)
                {
                    no = 0;
                    Image[no].sprite = sprite;
                }
                else
                {
                    no = 1;
                    Image[no].sprite = sprite;
                }

                info.SetActive(true);

                GameObject inst = Instantiate(appearanceEffect, gameObject.transform.position, appearanceEffect.transform.rotation);

                // The appearance effect is destroyed after the same delay that TimeDelay waits
                // before showing content.
                StartCoroutine(TimeDelay(delay));
                Destroy(inst, delay);
                content.GetComponent<Animator>().SetInteger("animate", 0);
                sound.clip = startSound;
                sound.Play();
                once = false;

                // Active touch effects left over from before are removed on each new appearance.
                if (Cast != null)
                {
                    if (Cast.activeSelf)
                    {
                        Destroy(Cast);
                    }
                }

                if (Cast2 != null)
                {
                    if (Cast2.activeSelf)
                    {
                        Destroy(Cast2);
                    }
                }

                imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
            }

            // Hidden each frame while found; the non-idle branch re-enables it in the same frame,
            // so the slider shows only during a fight.
            if (ImageSlider[no].activeSelf)
            {
                ImageSlider[no].SetActive(false);
            }

            if (idle == true)
            {
                // camera face
                Vector3 v_diff = TargetUserCamera.transform.position - content.transform.position;
                Quaternion targ = Quaternion.LookRotation(v_diff);
                content.transform.eulerAngles = new Vector3(0, targ.eulerAngles.y, 0);

                // GetMouseButtonUp is true only in the frame the button is released, so each tap
                // is handled once.
                touch = Input.GetMouseButtonUp(0);

                if (death == true)
                {
                    death = false;
                }

                if (deathOnce == true)
                {
                    deathOnce = false;
                }

                if (touch)
                {
                    RaycastHit hit;
                    bool isHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);

                    // The hit counts by collider name. The sound is stopped so that modelSound
                    // below, which waits for silence, can play.
                    if (isHit && hit.collider.name == content.name)
                    {
                        Debug.Log("TOUCHED");
                        mdl = true;

                        sound.Stop();
                    }
                }

                // animate is set back to 0 on every frame without a tap; how long a touch state
                // plays depends on the Animator's transitions.
                if (mdl == false)
                {
                    content.GetComponent<Animator>().SetInteger("animate", 0);
                }

                if (mdl == true)
                {
                    mdl = false;

                    content.GetComponent<Animator>().SetInteger("animate", n);

                    // Sound plays only for touch states 1 to 4.
                    if (n >= 1 && n <= 4 && sound.isPlaying == false)
                    {
                        modelSound(1);
                    }

                    // State 1 spawns Cast at holdCastPosition[1] and state 3 spawns Cast2 at
                    // holdCastPosition[0], each destroyed after 0.75 seconds; the null checks
                    // block duplicates while one is alive.
                    if (Cast == null && n == 1)
                    {
                        Cast = Instantiate(holdCastEffect[0], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                        Destroy(Cast, 0.75f);
                    }

                    if (Cast2 == null && n == 3)
                    {
                        Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                        Destroy(Cast2, 0.75f);
                    }

                    // States 2 and 4 spawn the Cast3 projectile at holdCastPosition[2]. disabler
                    // launches it 0.5 seconds later, and no new one spawns until it is destroyed.
                    if (Cast3 == null)
                    {
                        if (n == 2 || n == 4)
                        {
                            Cast3 = Instantiate(holdCastEffect[2], holdCastPosition[2].transform.position, holdCastPosition[2].transform.rotation);
                            StartCoroutine(disabler(0.5f));
                        }
                    }

                    n++;

                    // n wraps after reaching TouchAnimeAmount; with 4 touch states, taps request
                    // 1, 2, 3, 4 and then 1.
                    if (n == TouchAnimeAmount + 1)
                    {
                        n = 1;
                    }
                }
                Debug.Log("ANIMACIJA BAIGIASI?" + content.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Jump_simple"));
            }

            // Runs while found, in both idle and fight, so live effects track their hold points as
            // the model turns.
            if (Cast != null)
            {
                Cast.transform.position = holdCastPosition[1].transform.position;
            }
            if (Cast2 != null)
            {
                Cast2.transform.position = holdCastPosition[0].transform.position;
            }
            if (Cast3 != null)
            {
                if (!disable)
                {
                    Cast3.transform.position = holdCastPosition[2].transform.position;
                }

                if (disable)
                {
                    boostingSpeed++;
                    // Example with moveSpeed 20 and a 0.02-second frame: boostingSpeed 1, 2, 3
                    // gives steps of 0.4, 0.8 and 1.2 units. MoveTowards never overshoots, so the
                    // distance eventually drops below 0.1.
                    Cast3.transform.position = Vector3.MoveTowards(Cast3.transform.position, TargetUserCamera.transform.position, boostingSpeed * moveSpeed * Time.deltaTime);

                    float distance = Vector3.Distance(Cast3.transform.position, TargetUserCamera.transform.position);

                    Debug.Log(distance);

                    // On arrival, an impact effect from holdCastEffect[3] lives for one second,
                    // the projectile is destroyed, and boostingSpeed drops to 1.
                    if (distance < 0.1f)
                    {
                        disable = false;
                        boostingSpeed = 1;
                        GameObject inst = Instantiate(holdCastEffect[3], Cast3.transform.position, Cast3.transform.rotation);
                        Destroy(inst, 1);
                        Destroy(Cast3);
                    }
                }
            }

            // Fight mode, entered by OnCollisionEnter with a card.
            if (idle == false)
            {
                if (no == 0 && !ImageSlider[no].activeSelf)
                {
                    ImageSlider[no].SetActive(true);
                }

                if (no == 1 && !ImageSlider[no].activeSelf)
                {
                    ImageSlider[no].SetActive(true);
                }

                if (info.activeSelf)
                {
                    info.SetActive(false);
                }

                // This branch runs every frame until death rather than once per clip, so damage
                // scales with frame rate.
                if (death == false && deathOnce == false)
                {
                    if (healthSlider[0].value != 0 && healthSlider[1].value != 0)
                    {
                        // State 5 is the fight state and is requested every frame while both bars
                        // are above zero.
                        content.GetComponent<Animator>().SetInteger("animate", 5);

                        Debug.Log("First Fight" + 5);

                        if (sound.isPlaying == false)
                        {
                            castingSound(1);
                        }

                        // Cast2 is recreated after each one-second lifetime, so the fight effect
                        // repeats while the fight lasts. Cast and Cast2 are moved to
                        // holdCastPosition[0] here, after the earlier per-frame move, so that
                        // position wins during a fight.
                        if (content != null && Cast2 == null)
                        {
                            Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                            Destroy(Cast2, 1);
                        }

                        if (Cast != null)
                        {
                            Cast.transform.position = holdCastPosition[0].transform.position;
                        }

                        if (Cast2 != null)
                        {
                            Cast2.transform.position = holdCastPosition[0].transform.position;
                        }
                    }

                    // Float Random.Range includes both ends, so each frame removes 0.03 to 0.3. At
                    // about 0.165 on average and 60 frames per second, a bar of 100 empties in
                    // roughly ten seconds.
                    damage = Random.Range(minDamage, maxDamage);

                    // Slot 1 damages bar 0 and slot 0 damages bar 1; Slider clamps to its range,
                    // so with a minimum of 0 the float reaches exactly 0 and the equality checks
                    // fire.
                    if (no == 1)
                    {
                        healthSlider[0].value = healthSlider[0].value - damage;

                        if (healthSlider[0].value == 0)
                        {
                            content.GetComponent<Animator>().SetInteger("animate", 0);
                        }
                    }
                    if (no == 0)
                    {
                        healthSlider[1].value = healthSlider[1].value - damage;

                        if (healthSlider[1].value == 0)
                        {
                            content.GetComponent<Animator>().SetInteger("animate", 0);
                        }
                    }
                }

                // Death follows this robot's own bar, which the opposing robot lowers.
                if (death == false && healthSlider[no].value == 0)
                {
                    death = true;
                }

                if (death == true && deathOnce == false)
                {
                    Debug.Log("Modular DEATH");
                    // With 4 touch states and 2 fight states the death state is 6. Setting
                    // deathOnce stops the fight branch and keeps this state from being set again.
                    content.GetComponent<Animator>().SetInteger("animate", TouchAnimeAmount + FightAnimeAmount);
                    deathOnce = true;
                }

                // When TargetAmount reports exactly one image target, the robot leaves fight mode.
                if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
                {
                    imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
                    idle = true;
                }
            }
        }

        // The teardown runs once per loss because it sets once back to true; health is not
        // refilled here.
        if (targetFound == false && once == false)
        {
            disable = false;
            boostingSpeed = 0;
            Image[no].sprite = null;
            ImageSlider[no].SetActive(false);
            death = false;
            deathOnce = false;
            info.SetActive(false);
            once = true;
            idle = true;

            // Only active effects are destroyed.
            if (Cast != null)
            {
                if (Cast.activeSelf)
                {
                    Destroy(Cast);
                }
            }

            if (Cast2 != null)
            {
                if (Cast2.activeSelf)
                {
                    Destroy(Cast2);
                }
            }
            if (Cast3 != null)
            {
                if (Cast3.activeSelf)
                {
                    Destroy(Cast3);
                }
            }

            // Physics resumes and content stays hidden until the next detection replays the
            // appearance.
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.SetActive(false);
        }
    }

    /// <summary>
    /// Any collider tagged card starts a fight. Kinematic mode keeps physics from moving the robot
    /// during contact, and the ground effect spawns at most once per 0.75-second lifetime.
    /// </summary>
    void OnCollisionEnter(Collision info)
    {
        Debug.Log("ENTER");
        if (info.transform.tag == "card")
        {
            Debug.Log("ENTER 2");
            if (idle == true)
            {
                idle = false;
            }
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);

            if (fightEffect == null)
            {
                fightEffect = Instantiate(groundEffect, content.transform.position, groundEffect.transform.rotation);
                Destroy(fightEffect, 0.75f);
            }
        }
    }

    /// <summary>
    /// Keeps facing the card during contact, and attaches the ground effect to content so it
    /// follows the model.
    /// </summary>
    void OnCollisionStay(Collision info)
    {
        Debug.Log("STAY");
        if (info.transform.tag == "card")
        {
            Debug.Log("STAY 2");
            content.transform.LookAt(info.transform);
            if (fightEffect != null)
            {
                fightEffect.transform.parent = content.transform;
            }
        }
    }

    /// <summary>
    /// Leaving contact returns the robot to idle state 0, faces it toward lookat, restores physics
    /// and refills its own bar to 100.
    /// </summary>
    void OnCollisionExit(Collision info)
    {
        Debug.Log("EXIT");
        if (info.transform.tag == "card")
        {
            Debug.Log("EXIT 2");
            if (idle == false)
            {
                idle = true;
            }
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.GetComponent<Animator>().SetInteger("animate", 0);
            content.transform.LookAt(lookat.transform);

            healthSlider[no].value = 100;
        }
    }

    /// <summary>
    /// Revives this robot: clearing both death flags lets the fight branch run again, the Animator
    /// returns to state 0, and the own bar refills.
    /// </summary>
    public void reset()
    {
        death = false;
        deathOnce = false;
        content.GetComponent<Animator>().SetInteger("animate", 0);
        healthSlider[no].value = 100;
    }

    #region Delays

    /// <summary>
    /// Shows content after the delay only if the target is still found, so a card lost during the
    /// appearance stays hidden.
    /// </summary>
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        content.SetActive(targetFound);

        go = true;
    }

    IEnumerator TimeDelayCast(float time)
    {
        yield return new WaitForSeconds(time);
        Cast.SetActive(true);
    }


    /// <summary>
    /// Starts the Cast3 flight after the wait by setting disable.
    /// </summary>
    IEnumerator disabler(float time)
    {
        yield return new WaitForSeconds(time);
        disable = true;
    }

    /// <summary>
    /// Clears a pending tap after the wait.
    /// </summary>
    IEnumerator mdlDelayEffect(float time)
    {
        yield return new WaitForSeconds(time);
        mdl = false;
    }

    IEnumerator TimeDelaySound(float time)
    {
        yield return new WaitForSeconds(time);
        modelSound(1);
    }
    #endregion

    /// <summary>
    /// s is 1-based, and an empty clip slot leaves the current sound playing.
    /// </summary>
    void modelSound(int s)
    {
        if (animationSound[s - 1] != null)
        {
            sound.clip = animationSound[s - 1];
            sound.Play();
        }
    }

    /// <summary>
    /// Same 1-based lookup, over castSound.
    /// </summary>
    void castingSound(int s)
    {
        if (castSound[s - 1] != null)
        {
            sound.clip = castSound[s - 1];
            sound.Play();
        }
    }

    /// <summary>
    /// DETECTED, TRACKED and EXTENDED_TRACKED count as found; any other status triggers Update's
    /// teardown on the next frame.
    /// </summary>
    public void OnTrackableStateChanged(
                                TrackableBehaviour.Status previousStatus,
                                TrackableBehaviour.Status newStatus)
    {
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
