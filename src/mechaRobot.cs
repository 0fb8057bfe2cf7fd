/*
 * Drives one AR robot that appears on a Vuforia image target, idles facing the camera, cycles
 * touch animations when tapped, and fights another card on physical contact using legacy Animation
 * clips. OnTrackableStateChanged only sets targetFound, and Update polls it each frame. On
 * detection it runs a one-time appearance block, and on loss it runs a full teardown, with the
 * once flag separating the two. The collision callbacks switch idle off and on, and Update's fight
 * branch then plays fight clips and drains the opponent's health slider until one bar reaches
 * zero. Slot no, chosen at appearance, decides which Image, slider and health bar belong to this
 * robot.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Vuforia;

public class mechaRobot : MonoBehaviour, ITrackableEventHandler
{
    /// <summary>
    /// Only the position is used: the idle branch turns content toward it about the vertical axis.
    /// </summary>
    public GameObject TargetUserCamera; // Prie camera yra

    public GameObject lookat;
    public GameObject trackerNumberCheck;

    /// <summary>
    /// Indexed by slot: healthSlider[no] is this robot's own bar and the other of indices 0 and 1
    /// is the bar it damages.
    /// </summary>
    public Slider[] healthSlider;
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// Slot index, 0 or 1, picked when the target is first found; it selects the Image, ImageSlider
    /// and health bar this robot uses.
    /// </summary>
    int no;
    /// <summary>
    /// death marks an empty own bar during a fight, and deathOnce makes the death clip start only
    /// once; both are cleared on return to idle or on target loss.
    /// </summary>
    bool death;
    bool deathOnce;
    public GameObject info;

    public GameObject imageTarget;
    TrackableBehaviour mTrackableBehaviour;

    public GameObject content;
    public GameObject appearanceEffect;
    public GameObject groundEffect;

    // Change animation effects
    public GameObject[] changeEffect;
    /// <summary>
    /// Every spawn path destroys or checks the previous change effect first, so at most one exists
    /// at a time, parented to this object.
    /// </summary>
    GameObject changeEff;

    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    GameObject Cast;
    GameObject Cast2;
    GameObject fightEffect;

    public AudioClip startSound;

    public int Health;

    public int damage = 10; // damage given
    public int minDamage = 1; // minimum damage
    public int maxDamage = 5; // maximum damage
    private float dist;
    private float distThreshold;

    bool targetFound;
    bool touch;
    bool mdl;
    /// <summary>
    /// True while no card is touching; OnCollisionEnter clears it, and OnCollisionExit or a
    /// single-target count sets it again.
    /// </summary>
    bool idle = true;    
    public float delay = 0.5f;
    /// <summary>
    /// n is the next touch clip index, cycling from 1 to TouchAnimeAmount - 1 because clip 0 is the
    /// idle loop; i does the same over FightAnimation, whose clip 0 is the death clip.
    /// </summary>
    int n = 1;
    int i = 1;
    /// <summary>
    /// Stays true until the appearance block has run for the current detection; target loss sets it
    /// back, so the next detection replays the appearance.
    /// </summary>
    bool once = true;

    public AnimationClip[] TouchAnimation;
    public AnimationClip[] FightAnimation;

    int TouchAnimeAmount;
    int FightAnimeAmount;

    AudioSource sound;
    public AudioClip[] animationSound;
    public AudioClip[] castSound;

    void Start()
    {
        // Registration makes Vuforia call OnTrackableStateChanged; without a TrackableBehaviour on
        // imageTarget the robot never appears.
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        TouchAnimeAmount = TouchAnimation.Length;
        FightAnimeAmount = FightAnimation.Length;

        sound = GetComponent<AudioSource>();

        // Content stays hidden until TimeDelay shows it after the appearance effect.
        content.SetActive(false);
    }

    void Update()
    {
        if (targetFound == true)
        {
            if (once == true)
            {
                // An empty slot 0 is taken first; otherwise slot 1 is used whether or not its
                // sprite is already set.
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

                // The appearance effect and the delayed content reveal share the same delay, so
                // the effect is removed as the model is shown.
                GameObject inst = Instantiate(appearanceEffect, content.transform.position, appearanceEffect.transform.rotation);

                StartCoroutine(TimeDelay(delay));
                Destroy(inst, delay);
                content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                sound.clip = startSound;
                sound.Play();
                once = false;
                imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
            }

            // Hidden every frame while found; the non-idle branch below re-enables it in the same
            // frame, so the slider shows only during a fight.
            if (ImageSlider[no].activeSelf)
            {
                ImageSlider[no].SetActive(false);
            }

            if (idle == true)
            {
                // camera face
                Vector3 v_diff = TargetUserCamera.transform.position - content.transform.position;
                // Only the yaw of the look rotation is kept, so the model turns toward the camera
                // without tilting.
                Quaternion targ = Quaternion.LookRotation(v_diff);
                content.transform.eulerAngles = new Vector3(0, targ.eulerAngles.y, 0);

                if (death == true)
                {
                    death = false;
                }

                if (deathOnce == true)
                {
                    deathOnce = false;
                }

                touch = Input.GetMouseButtonUp(0);
                if (touch)
                {
                    RaycastHit hit;
                    // The hit counts by collider name, so any collider named like content triggers
                    // the touch response.
                    bool isHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);

                    if (isHit && hit.collider.name == content.name)
                    {
                        mdl = true;
                    }
                }

                if (mdl == false)
                {
                    // Replaying clip 0 whenever nothing plays makes it loop as the idle animation
                    // between touch clips.
                    if (content.GetComponent<Animation>().isPlaying == false)
                    {
                        content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                    }
                }

                if (mdl == true)
                {
                    mdl = false;
                    // Each tap plays clip n with changeEffect[n - 1]; with TouchAnimeAmount 4,
                    // taps play clips 1, 2, 3 and then wrap to 1, using changeEffect entries 0 to
                    // 2.
                    content.GetComponent<Animation>()[TouchAnimation[n].name].speed = 1f;

                    if (changeEff != null)
                    {
                        Destroy(changeEff);
                    }

                    changeEff = Instantiate(changeEffect[n-1], content.transform.position, changeEffect[n-1].transform.rotation);
                    changeEff.transform.parent = this.transform;

                    content.GetComponent<Animation>().Play(TouchAnimation[n].name);

                    modelSound(1);

                    n++;

                    if (n == TouchAnimeAmount)
                    {
                        n = 1;
                    }
                }

                // Cast effects are hidden once their fight clip has stopped; the fight branch
                // reactivates Cast2 whenever any clip is playing there.
                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name) == false)
                {
                    if (Cast != null)
                    {
                        if (Cast.activeSelf)
                        {
                            Cast.SetActive(false);
                        }
                    }
                }

                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name) == false)
                {
                    if (Cast2 != null)
                    {
                        if (Cast2.activeSelf)
                        {
                            Cast2.SetActive(false);
                        }
                    }
                }
            }

            // Fight mode, entered by OnCollisionEnter with a card.
            if (idle == false)
            {
                if (changeEff != null)
                {
                    Destroy(changeEff);
                }

                // Together these show the slider of this robot's slot for either slot value.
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

                // A new fight clip and a new hit start only after the previous clip ends, so clip
                // length sets the pace of damage, and only while neither bar is empty.
                if (content.GetComponent<Animation>().isPlaying == false)
                {
                    if (death == false && healthSlider[0].value != 0 && healthSlider[1].value != 0)
                    {
                        // Fight clips run at 1.25 speed, and a new one starts only when none is
                        // playing, so the gap between hits is the clip length divided by 1.25.
                        content.GetComponent<Animation>()[FightAnimation[i].name].speed = 1.25f;
                        content.GetComponent<Animation>().Play(FightAnimation[i].name);

                        if (i == 1)
                        {
                            castingSound(1);
                        }
                        if (i == 2)
                        {
                            castingSound(2);
                        }

                        i++;

                        // i wraps before reaching FightAnimeAmount; with three fight clips it
                        // plays 1, 2, 1, 2 and never index 0, which is kept for death.
                        if (i == FightAnimeAmount)
                        {
                            i = 1;
                        }

                        // Random.Range on ints excludes the maximum, so with the defaults 1 and 5
                        // each hit deals 1 to 4.
                        damage = Random.Range(minDamage, maxDamage);

                        // Slot 1 damages bar 0 and slot 0 damages bar 1; Slider clamps its value
                        // to its range, so with a minimum of 0 a hit that would go below zero
                        // lands on exactly 0 and the check fires.
                        if (no == 1)
                        {
                            healthSlider[0].value = healthSlider[0].value - damage;

                            if (healthSlider[0].value == 0)
                            {
                                content.GetComponent<Animation>().Stop();
                            }
                        }
                        if (no == 0)
                        {
                            healthSlider[1].value = healthSlider[1].value - damage;

                            if (healthSlider[1].value == 0)
                            {
                                content.GetComponent<Animation>().Stop();
                            }
                        }
                    }
                }

                // Death is decided by this robot's own bar, which the opposing robot lowers.
                if (death == false && healthSlider[no].value == 0)
                {
                    content.GetComponent<Animation>().Stop();
                    death = true;
                }
                
                // deathOnce keeps the death clip from restarting every frame; it clears when the
                // robot returns to idle.
                if (death == true && deathOnce == false)
                {
                    Debug.Log("Mecha Robot DEATH");
                    content.GetComponent<Animation>().Play(FightAnimation[0].name);
                    deathOnce = true;
                }

                // Cast2 is created once and then reused: later frames only reactivate it and keep
                // it at holdCastPosition[1].
                if (content.GetComponent<Animation>().isPlaying == true)
                {
                    if (Cast2 == null)
                    {
                        Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                    }
                    if (Cast2 != null)
                    {
                        if (!Cast2.activeSelf)
                        {
                            Cast2.SetActive(true);
                        }
                        Cast2.transform.position = holdCastPosition[1].transform.position;
                    }
                }
            }

            // When TargetAmount reports exactly one image target, the fight ends and the robot
            // returns to idle.
            if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
            {
                imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
                idle = true;
            }
        }

        // once being false means the appearance block ran; the teardown sets it back to true, so
        // it runs once per loss.
        if (targetFound == false && once == false)
        {
            if (changeEff != null)
            {
                Destroy(changeEff);
            }
            // Clearing the sprite frees slot no for the slot check at the next appearance.
            Image[no].sprite = null;
            ImageSlider[no].SetActive(false);
            death = false;
            deathOnce = false;
            info.SetActive(false);
            once = true;
            idle = true;

            if (Cast != null)
            {
                if (Cast.activeSelf)
                {
                    Cast.SetActive(false);
                }
            }
            if (Cast2 != null)
            {
                if (Cast2.activeSelf)
                {
                    Cast2.SetActive(false);
                }
            }
            content.GetComponent<Animation>().Stop();
            // Health is not refilled here; only OnCollisionExit sets the own bar back to 100.
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.SetActive(false);
        }
    }

    /// <summary>
    /// Any collider tagged card starts a fight. Stopping the animation lets the fight branch start
    /// a fight clip on the next frame, because that branch waits until no clip is playing.
    /// </summary>
    void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + content.name + " and name: " + info.collider.name);
        if (info.transform.tag == "card")
        {
            if (idle == true)
            {
                idle = false;
            }
            if (changeEff != null)
            {
                Destroy(changeEff);
            }

            content.GetComponent<Animation>().Stop();
            // A kinematic body is not moved by physics forces, so the contact does not push the
            // robot away.
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);

            // The null check stops duplicate ground effects; a destroyed effect compares as null,
            // so contact after 0.75 seconds can spawn another.
            if (fightEffect == null)
            {
                fightEffect = Instantiate(groundEffect, content.transform.position, groundEffect.transform.rotation);
                Destroy(fightEffect, 0.75f);
            }
        }
    }

    /// <summary>
    /// Keeps the robot facing the card while contact lasts, and attaches the ground effect to
    /// content so it follows the model.
    /// </summary>
    void OnCollisionStay (Collision info)
    {
        if (info.transform.tag == "card")
        {
            content.transform.LookAt(info.transform);
            if (fightEffect != null)
            {
                fightEffect.transform.parent = content.transform;
            }
        }
    }

    /// <summary>
    /// Leaving contact ends the fight: the robot faces lookat, physics resumes, its own bar refills
    /// to 100, and the change effect at index 4 returns if none exists.
    /// </summary>
    void OnCollisionExit (Collision info)
    {
        if (info.transform.tag == "card")
        {
            content.GetComponent<Animation>().Stop();
            if (idle == false)
            {
                idle = true;
            }
            content.transform.LookAt(lookat.transform);
            gameObject.GetComponent<Rigidbody>().isKinematic = false;

            healthSlider[no].value = 100;

            if (changeEff == null) {

                changeEff = Instantiate(changeEffect[4], content.transform.position, changeEffect[4].transform.rotation);
                changeEff.transform.parent = this.transform;
            }
        }
    }

    #region Delays

    /// <summary>
    /// Shows content after the delay and adds the change effect unless one already exists, both
    /// only while the card is still found.
    /// </summary>
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        content.SetActive(targetFound);

                if (changeEff == null && targetFound)
                {

                    changeEff = Instantiate(changeEffect[4], content.transform.position, changeEffect[4].transform.rotation);
                    changeEff.transform.parent = this.transform;
                }
    }

    IEnumerator TimeDelayCast(float time)
    {
        yield return new WaitForSeconds(time);
        Cast.SetActive(true);
    }

    /// <summary>
    /// Plays animationSound[3] after the wait, since modelSound takes a 1-based index.
    /// </summary>
    IEnumerator TimeDelaySound(float time)
    {
        yield return new WaitForSeconds(time);
        modelSound(4);
    }
    #endregion

    /// <summary>
    /// s is 1-based, so modelSound(1) plays animationSound[0], replacing whatever clip the shared
    /// AudioSource was playing.
    /// </summary>
    void modelSound(int s)
    {   
            sound.clip = animationSound[s - 1];
            sound.Play();
    }

    /// <summary>
    /// Skips empty slots, so a missing cast clip leaves the current sound playing.
    /// </summary>
    void castingSound (int s)
    {
        if (castSound[s - 1] != null)
        {
            sound.clip = castSound[s - 1];
            sound.Play();
        }
    }

    /// <summary>
    /// Only DETECTED, TRACKED and EXTENDED_TRACKED count as found; any other status hides the robot
    /// through Update's teardown on the next frame.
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
