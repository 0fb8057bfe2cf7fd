/*
 * Drives an AR character that appears while a Vuforia image target is tracked. It faces the camera
 * and plays touch animations while idle, and fights any object tagged "card" it collides with.
 * OnTrackableStateChanged only sets targetFound, and Update reacts each frame: a one-time
 * appearance block guarded by once, then idle or fight logic chosen by idle. The collision
 * callbacks switch idle, toggle the Rigidbody's kinematic flag and refill health on exit. Losing
 * the target frees the UI slot, destroys live cast effects and hides content, so the next
 * detection replays the appearance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class droidGirl : MonoBehaviour, ITrackableEventHandler
{
    public GameObject TargetUserCamera;
    public GameObject lookat;
    public GameObject trackerNumberCheck;

    /// <summary>
    /// Slot index, 0 or 1, claimed on appearance. It selects Image and ImageSlider, and
    /// healthSlider[no] is this character's own health, while the other slider is the one it
    /// damages.
    /// </summary>
    int no;

    public Slider[] healthSlider;
    public Image[] Image;

    public GameObject[] ImageSlider;
    public Sprite sprite;

    /// <summary>
    /// death is set when own health reaches zero, and deathOnce makes the death animation trigger a
    /// single time; idle frames clear both.
    /// </summary>
    bool death, deathOnce = false;
    public GameObject info;

    public GameObject imageTarget;

    private TrackableBehaviour mTrackableBehaviour;
    public GameObject content;
    public GameObject appearanceEffect;

    public GameObject groundEffect;
    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    /// <summary>
    /// Handles to spawned effects; the null checks stop a second copy spawning while one is alive,
    /// and Unity reports a destroyed object as null once its timed Destroy runs.
    /// </summary>
    private GameObject Cast, Cast2;

    private GameObject fightEffect;

    public AudioClip startSound;

    [HideInInspector]
    public int Health;

    private float dist, distThreshold;

    private bool targetFound = false;
    private bool touch;
    private bool mdl = false;
    public int TouchAnimeAmount;
    public int FightAnimeAmount;
    private AudioSource sound;

    public AudioClip[] animationSound;
    public AudioClip[] castSound;


    public float minDamage = 0.03f;

    public float maxDamage = 0.3f;
    public float damage = 0.1f;

    private bool idle = true;
    public float delay = 0.5f;
    /// <summary>
    /// n cycles through touch animation indices 1..TouchAnimeAmount and i through
    /// 1..FightAnimeAmount, both wrapping back to 1.
    /// </summary>
    int n = 1;
    int i = 1;

    /// <summary>
    /// Stays true until the appearance block runs and is set back to true when the target is lost,
    /// so the appearance runs once per detection.
    /// </summary>
    private bool once = true;

    // Use this for initialization
    void Start()
    {
        // Registering this object as handler is what makes OnTrackableStateChanged, and so
        // targetFound, work.
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        sound = GetComponent<AudioSource>();

        // Content starts hidden; TimeDelay reveals it after the appearance effect.
        content.SetActive(false);
        imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
        content.transform.localPosition = new Vector3(0, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {
        if (targetFound)
        {
            if (once)
            {
                // The first character to appear takes slot 0 while that Image has no sprite;
                // otherwise it takes slot 1.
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
                GameObject appear = Instantiate(appearanceEffect, gameObject.transform.position, appearanceEffect.transform.rotation);
                // Content is shown, and the appearance effect destroyed, after the same delay, so
                // the effect covers the reveal.
                StartCoroutine(TimeDelay(delay));
                Destroy(appear, delay);

                content.GetComponent<Animator>().SetInteger("animate", 0);

                sound.clip = startSound;
                sound.Play();
                once = false;

                // Clears cast effects still alive from an earlier detection.
                if (Cast != null)
                {
                    if (Cast.activeSelf)
                        Destroy(Cast);
                }

                if (Cast2 != null)
                {
                    if (Cast2.activeSelf)
                        Destroy(Cast2);
                }
            }
            // The health slider is shown only during a fight.
            if (ImageSlider[no].activeSelf)
            {
                ImageSlider[no].SetActive(false);
            }
            if (idle)
            {
                content.transform.localPosition = new Vector3(0, 0, 0);
                Vector3 cameraPosition = TargetUserCamera.transform.position;
                Vector3 contentPos = content.transform.position;

                // Only the yaw of the look rotation is applied, so the character turns toward the
                // camera but stays upright even when the camera is above it.
                Vector3 dir = cameraPosition - contentPos;

                Quaternion lookAtQuat = Quaternion.LookRotation(dir);

                content.transform.eulerAngles = new Vector3(0, lookAtQuat.eulerAngles.y, 0);

                if (death)
                {
                    death = false;
                }
                if (deathOnce)
                    deathOnce = false;

                // A touch counts on mouse button release, and only when a raycast from the main
                // camera hits a collider whose name equals the content's name.
                touch = Input.GetMouseButtonUp(0);

                if (touch)
                {
                    RaycastHit touchOnPlayer;
                    var isHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out touchOnPlayer);
                    if (isHit && touchOnPlayer.collider.name == content.name)
                    {

                        Debug.Log("TOUCHED");
                        mdl = true;
                        sound.Stop();
                    }
                }
                if (!mdl)
                {
                    content.GetComponent<Animator>().SetInteger("animate", 0);
                }
                // mdl is consumed in the same frame. The current n is played, then advanced. For
                // example, with TouchAnimeAmount 3, n plays 1, 2, 3 and then wraps to 1.
                if (mdl)
                {
                    mdl = false;
                    content.GetComponent<Animator>().SetInteger("animate", n);
                    n++;

                    if (n == TouchAnimeAmount + 1)
                        n = 1;

                    // A sound starts only if nothing is playing, so it does not cut off the clip
                    // already in progress.
                    if (n >= 1 && n <= 3)
                    {
                        if (!sound.isPlaying)
                        {
                            modelSound(1);
                        }
                    }
                    // The hold effect lives 2 s, and a second effect at the same spot lives 1 s
                    // without being tracked.
                    if (Cast == null)
                    {
                        Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                        Destroy(Cast, 2f);
                        Destroy(Instantiate(holdCastEffect[2], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation), 1f);

                    }
                }

                // Keeps the live hold effect attached to its anchor each frame.
                if (Cast != null)
                {
                    Cast.transform.position = holdCastPosition[0].transform.position;
                }

                Debug.Log("ANIMACIJA BAIGIASI?" + content.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Jump_simple"));
            }

            if (!idle)
            {

                if (no == 0)
                {
                    if (!ImageSlider[no].activeSelf)
                    {
                        ImageSlider[no].SetActive(true);
                    }
                }

                if (no == 1)
                {
                    if (!ImageSlider[no].activeSelf)
                    {
                        ImageSlider[no].SetActive(true);
                    }
                }

                if (info.activeSelf)
                    info.SetActive(false);

                // The fight logic runs every frame until death is handled.
                if (!death && (!deathOnce))
                {
                    // The cast animation (4) and its effect run only while neither slider is
                    // empty.
                    if (healthSlider[0].value != 0f && healthSlider[1].value != 0f)
                    {
                        content.GetComponent<Animator>().SetInteger("animate", 4);
                        if (!sound.isPlaying)
                        {
                            castingSound(1);
                        }
                        if (content != null)
                        {
                            if (Cast2 == null)
                            {

                                Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                                Destroy(Cast2, 0.2f);
                            }

                        }
                        if (Cast2 != null)
                        {
                            Cast2.transform.position = holdCastPosition[1].transform.position;
                        }

                    }


                    i++;

                    if (i == FightAnimeAmount + 1)
                        i = 1;

                    // Damage is random each frame and is subtracted from the opponent's slider.
                    // For example, with no = 1, healthSlider[0] drops by 0.03 to 0.3. A Slider
                    // clamps to its range, so when its minimum is 0 the value can land exactly on
                    // 0.
                    damage = Random.Range(minDamage, maxDamage);

                    if (no == 1)
                    {
                        healthSlider[0].value -= damage;
                        if (healthSlider[0].value == 0)
                        {
                            content.GetComponent<Animator>().SetInteger("animate", 0);
                        }
                    }

                    if (no == 0)
                    {
                        healthSlider[1].value -= damage;
                        if (healthSlider[1].value == 0)
                        {
                            content.GetComponent<Animator>().SetInteger("animate", 0);
                        }
                    }
                }


                // Own health at exactly 0 starts death handling.
                if (!death && healthSlider[no].value == 0f)
                {
                    death = true;
                }

                if (death && !deathOnce)
                {
                    Debug.Log("Droid Girl DEATH");

                    // The death animation index comes after all touch and fight indices, for
                    // example 3 + 4 = 7.
                    content.GetComponent<Animator>().SetInteger("animate", TouchAnimeAmount + FightAnimeAmount);
                    deathOnce = true;
                }
            }

            // When TargetAmount reports a single image target, the fight is abandoned and the pose
            // reset, since no opponent card can be present.
            if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
            {
                imageTarget.transform.eulerAngles = new Vector3(0, 0, 0);
                content.transform.localPosition = new Vector3(0, 0, 0);
                idle = true;
            }
        }

        else if (!targetFound && !once)
        {
            // Runs once per loss because once is set back to true. Emptying the sprite frees the
            // slot for the next appearance.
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
                    Destroy(Cast);
            }

            if (Cast2 != null)
            {
                if (Cast2.activeSelf)
                    Destroy(Cast2);
            }


            // Restores physics that a collision with a card had frozen.
            GetComponent<Rigidbody>().isKinematic = false;
            content.SetActive(false);
        }
    }

    /// <summary>
    /// Only "card" collisions matter. Going kinematic stops physics from pushing the character
    /// during the fight, and the ground effect spawns only if none is alive, lasting 0.75 s.
    /// </summary>
    void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + gameObject.name + " and name: " + info.collider.name + " and tag: " + info.collider.tag);

        if (info.transform.tag == "card")
        {
            if (idle)
            {
                idle = false;
            }

            GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);

            if (fightEffect == null)
            {
                fightEffect = Instantiate(groundEffect, content.transform.position, groundEffect.transform.rotation);
                Destroy(fightEffect, 0.75f);
            }
        }
    }

    /// <summary>
    /// Keeps facing the card, and parents the ground effect so it moves with the content.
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
    /// Ending contact returns to idle, faces lookat and refills own health to 100; the Slider
    /// clamps this to its maximum.
    /// </summary>
    void OnCollisionExit(Collision info)
    {
        if (info.transform.tag == "card")
        {
            if (!idle)
            {
                idle = true;
            }

            GetComponent<Rigidbody>().isKinematic = false;
            content.GetComponent<Animator>().SetInteger("animate", 0);
            content.transform.LookAt(lookat.transform);
            healthSlider[no].value = 100f;
        }
    }

    /// <summary>
    /// Uses targetFound at the moment the wait ends, so content stays hidden if the target was lost
    /// during the delay.
    /// </summary>
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        content.SetActive(targetFound);
    }

    IEnumerator TimeDelayCast(float time)
    {
        yield return new WaitForSeconds(time);
        Cast.SetActive(true);
    }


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

    /// <summary>
    /// s is 1-based: modelSound(1) plays animationSound[0]. An empty entry plays nothing, and a
    /// valid one replaces the current clip.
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
    /// Same 1-based lookup as modelSound, but on castSound.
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
    /// DETECTED, TRACKED and EXTENDED_TRACKED count as found and any other status as lost; Update
    /// applies the change on its next frame.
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
