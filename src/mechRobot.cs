/*
 * Drives an AR character on a Vuforia image target through an Animator integer parameter named
 * "animate", with Update acting on targetFound, once, idle and death. The first tracked frame
 * claims a health-bar slot, spawns an appearance effect that follows this object, and shows
 * content after a delay. While idle, taps on the model step animate through 1..TouchAnimeAmount
 * and flash short-lived effects at two hold positions. Contact with a "card"-tagged collider
 * switches it to fighting, where every frame sets animate to 6, keeps two cast effects placed, and
 * drains the other slot's slider by a random float. Losing tracking clears the slot, destroys
 * effects and rearms the first-frame setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Vuforia;

/// <summary>
/// Start registers this object with the image target's TrackableBehaviour so Vuforia calls
/// OnTrackableStateChanged.
/// </summary>
public class mechRobot : MonoBehaviour, ITrackableEventHandler
{
    //Pozicijos nustatymai
    public GameObject TargetUserCamera;
    public GameObject lookat;
    public GameObject trackerNumberCheck;
    //Health settings
    public Slider[] healthSlider;
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// Slot index, 0 or 1; the other index selects the slider this character drains.
    /// </summary>
    private int no;
    /// <summary>
    /// Float Random.Range includes both bounds. Damage is applied every fighting frame, so the
    /// drain depends on frame rate: the mean is 0.165 per frame, about 9.9 per second at 60 fps.
    /// </summary>
    public float minDamage = 0.03f, maxDamage = 0.3f;
    public float damage = 0.1f;
    //Death settings
    private bool death;
    private bool deathOnce;
    //Info
    public GameObject info;
    public GameObject imageTarget;
    private TrackableBehaviour mTrackableBehaviour; //Kintamasis Trackeriui
    //Character settings
    public GameObject content; //vaikas su kuriuo dirbsim
    public GameObject appearanceEffect;
    public GameObject groundEffect;
    //Anims
    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    /// <summary>
    /// Cast and Cast2 last for the whole fight; Cast3 and Cast4 are tap flashes destroyed after 0.1
    /// s.
    /// </summary>
    private GameObject Cast, Cast2, Cast3, Cast4;
    private GameObject fightEffect;
    //Sound
    public AudioClip startSound;
    //Damage
    public int Health;
    //Target settings
    private float dist;
    private float distThreshold;
    private bool targetFound;
    //Enybes check'as
    private bool idle = true;
    private bool touch;
    private bool mdl;
    //Animation and delay settings
    public float delay = 0.5f;
    /// <summary>
    /// Kept as a field so Update can move the appearance effect with this object until Destroy
    /// removes it.
    /// </summary>
    private GameObject effect;
    /// <summary>
    /// Set in the inspector; n wraps after TouchAnimeAmount, and the death value adds
    /// FightAnimeAmount to it, so both must match the Animator's states.
    /// </summary>
    public int TouchAnimeAmount;
    public int FightAnimeAmount;
    private int n = 1, i = 1;
    //Audio
    private AudioSource sound;
    public AudioClip[] animationSound;
    public AudioClip[] castSound;
    //PapildomoTikrinimai
    private bool once = true;
    //Pradedam

    void Start()
    {
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        //jeigu neradome Parento, tiesiog nieko nedarom.
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        sound = GetComponent<AudioSource>();
        content.SetActive(false);
        // Resets the target's rotation and the model's offset before the first detection.
        imageTarget.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        content.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
    }
    void Update()
    {
        if (targetFound)
        {
            if (once)
            {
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
                // The effect lasts exactly as long as the delay before content appears.
                effect = Instantiate(appearanceEffect, this.gameObject.transform.position, appearanceEffect.transform.rotation);
                StartCoroutine(TimeDelay(delay));
                Destroy(effect, delay);
                content.GetComponent<Animator>().SetInteger("animate", 0);
                sound.clip = startSound;
                sound.Play();
                once = false;
            }
            if (ImageSlider[no].activeSelf == true)
            {
                ImageSlider[no].SetActive(false);
            }
            // After Destroy runs, Unity's null comparison is true, so the effect stops being
            // moved.
            if (effect != null)
            {
                effect.transform.position = this.gameObject.transform.position;
            }
            if (idle == true)
            {
                // Pins the model to its parent's origin while it is idle.
                content.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                if (death == true) { death = false; }
                if (deathOnce == true) { deathOnce = false; }
                touch = Input.GetMouseButtonUp(0);
                if (touch == true)
                {
                    RaycastHit hit;
                    bool hitSomething = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);
                    if ((hitSomething == true) && (hit.collider.name == content.name))
                    {
                        Debug.Log("TOUCHED");
                        mdl = true;
                        // Stops current audio so castingSound(1) below, which needs a silent
                        // source, can play for this tap.
                        sound.Stop();
                    }
                }
                if (mdl == false)
                {
                    // The next frame without a tap sets animate back to 0, so a tap value is held
                    // for a single frame.
                    content.GetComponent<Animator>().SetInteger("animate", 0);
                    if ((Cast != null) && (Cast.activeSelf == true))
                    {
                        // Destroying the leftover fight effects makes the fight branch create new
                        // ones next time.
                        Destroy(Cast);
                    }
                    if ((Cast2 != null) && (Cast2.activeSelf == true))
                    {
                        Destroy(Cast2);
                    }
                }
                if (mdl == true)
                {
                    mdl = false;
                    Debug.Log("Amount:"+TouchAnimeAmount);
                    // The value sent is n before the increment; with TouchAnimeAmount 5, taps send
                    // 1, 2, 3, 4, 5, 1 and so on.
                    content.GetComponent<Animator>().SetInteger("animate", n);
                    n++;
                    if (n == TouchAnimeAmount+1) { n = 1; }
                    // n already holds the next tap's value here; castSound[0] plays only if n is 1
                    // to 5 and the source is silent.
                    if ((n >= 1) && (n <= 5) && (sound.isPlaying == false))
                    {
                        castingSound(1);
                    }
                    // Flashes spawn only while Cast or Cast2 is missing, using holdCastEffect[2]
                    // at hold positions 0 and 1.
                    if ((Cast == null) || (Cast2 == null))
                    {
                        Cast3 = Instantiate(holdCastEffect[2], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                        Cast4 = Instantiate(holdCastEffect[2], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                        Destroy(Cast3, 0.1f);
                        Destroy(Cast4, 0.1f);
                        Cast3.transform.position = holdCastPosition[0].transform.position;
                        Cast4.transform.position = holdCastPosition[1].transform.position;
                    }
                }
                Debug.Log("ANIMACIJA BAIGIASI?" + content.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Jump_simple"));
            }
            if (idle == false)
            {
                if (no == 0 && (ImageSlider[no].activeSelf == false))
                {
                    ImageSlider[no].SetActive(true);
                }
                if (no == 1 && (ImageSlider[no].activeSelf == false))
                {
                    ImageSlider[no].SetActive(true);
                }
                if (info.activeSelf == true)
                {
                    info.SetActive(false);
                }
                // Runs every frame until death, with no wait for a clip to end, so damage
                // accumulates per frame.
                if (!death && !deathOnce)
                {
                    //animacijos
                    if ((healthSlider[0].value != 0) && (healthSlider[1].value != 0))
                    {
                        content.GetComponent<Animator>().SetInteger("animate", 6);
                        if ((content != null) && (Cast == null))
                        {
                            // Cast is spawned at position 0 with position 2's rotation, then moved
                            // to position 2 below in the same frame; Cast2 does the same with
                            // positions 1 and 3.
                            Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[2].transform.rotation);
                        }
                        if ((content != null) && (Cast2 == null))
                        {
                            Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[3].transform.rotation);
                        }
                        if ((content != null) && (Cast != null))
                        {
                            Cast.transform.position = holdCastPosition[2].transform.position;
                        }
                        if ((content != null) && (Cast2 != null))
                        {
                            Cast2.transform.position = holdCastPosition[3].transform.position;
                        }
                        // Restarts castSound[1] whenever the source falls silent, so the cast
                        // sound keeps repeating through the fight.
                        if (sound.isPlaying == false)
                        {
                            castingSound(2);
                        }
                    }
                    else
                    {
                        // Once either bar is 0, the cast effects are removed while the damage step
                        // below still runs.
                        if (Cast != null)
                        {
                            Destroy(Cast);
                        }
                        if (Cast2 != null)
                        {
                            Destroy(Cast2);
                        }
                    }
                    i++;
                    // With FightAnimeAmount 2, i runs 1, 2 and then back to 1.
                    if (i == FightAnimeAmount+1) { i = 1; }
                    damage = Random.Range(minDamage, maxDamage);
                    if (no == 1)
                    {
                        // The Slider clamps to its range, so a float hit larger than what is left
                        // lands exactly on the minimum, and with a minimum of 0 the check below
                        // catches it.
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
                    Debug.Log(healthSlider[1].value + " ** " + healthSlider[0].value);
                }
                // This character's own bar is drained by the opponent; reaching 0 starts the death
                // sequence.
                if ((!death) && (healthSlider[no].value == 0))
                {
                    death = true;
                }
                if (death && !deathOnce)
                {
                    Debug.Log("MECHANICAL ROBOT DEATH");
                    // The death state number is TouchAnimeAmount + FightAnimeAmount; with 5 and 2,
                    // animate becomes 7. Since deathOnce is then true, the fight block above
                    // stops.
                    content.GetComponent<Animator>().SetInteger("animate", TouchAnimeAmount + FightAnimeAmount);
                    deathOnce = true;
                    if ((Cast != null))
                    {
                        Destroy(Cast);
                    }
                    if ((Cast2 != null))
                    {
                        Destroy(Cast2);
                    }
                }
            }
            // When the TargetAmount component reports numImageTargets equal to 1, the character is
            // forced back to idle and re-centred.
            if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
            {
                imageTarget.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                content.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                idle = true;
            }
            //IF TRIGGERIS JEIGU YRA ONCE == FALSE IR TARGET NEMATO - ifreinstuojam
        }
        else if ((!targetFound) && (!once))
        {
            // Faces lookat before hiding, so the model reappears with that orientation.
            content.transform.LookAt(lookat.transform);
            Image[no].sprite = null;
            ImageSlider[no].SetActive(false);
            death = false;
            deathOnce = false;
            info.SetActive(false);
            once = true;
            idle = true;
            //killinam horrible effektai jei tokie buvo
            if ((Cast != null) && (Cast.activeSelf == true))
            {
                Destroy(Cast);
            }
            if ((Cast2 != null) && (Cast2.activeSelf == true))
            {
                Destroy(Cast2);
            }
            // Restores physics so a later card collision registers again.
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.SetActive(false);
        }
    }
    //---Functions---
    //--Collision--
    void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + gameObject.name + " and name: " + info.collider.name + " and tag: " + info.collider.tag);
        if (info.transform.tag == "card") // card turi visi projekte trackable objektai, naudojam, kad kastukas zinotu kur jam eiti
        {
            if (idle == true)
            {
                idle = false;
            }
            // A kinematic body is not moved by physics forces, so the fighters stay in place while
            // touching.
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);
            // The 0.75 s Destroy makes this field compare equal to null again, so a later contact
            // spawns a new ground effect.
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
            {
                // Parenting makes the ground effect follow the model for the rest of its 0.75 s
                // life.
                fightEffect.transform.parent = content.transform;
            }
        }
    }

    void OnCollisionExit(Collision info)
    {
        if (info.transform.tag == "card")
        {
            if (idle == false)
            {
                idle = true;
            }
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.GetComponent<Animator>().SetInteger("animate", 0);
            content.transform.LookAt(lookat.transform);
            // Refills this character's own bar when contact ends; the Slider clamps to its
            // maximum.
            healthSlider[no].value = 100;
        }
    }
    //--Coroutines--
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        // A target lost during the wait leaves content hidden.
        content.SetActive(targetFound);
    }
    IEnumerator TimeDelayCast(float time)
    {
        yield return new WaitForSeconds(time);
        // Cast must still exist when the wait ends.
        Cast.SetActive(true);
    }
    IEnumerator mdlDelayEffect(float time)
    {
        yield return new WaitForSeconds(time);
        // Clears a pending tap after the wait.
        mdl = false;
    }
    IEnumerator TimeDelaySound(float time)
    {
        yield return new WaitForSeconds(time);
        modelSound(1);
    }
    void modelSound(int s)
    {
        // s is 1-based, and null entries are skipped without stopping the current clip.
        if (animationSound[s - 1] != null)
        {
            sound.clip = animationSound[s - 1];
            sound.Play();
        }
    }
    void castingSound(int s)
    {
        if (castSound[s - 1] != null)
        {
            sound.clip = castSound[s - 1];
            sound.Play();
        }
    }
    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED count as found; any other status counts as lost.
        if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            targetFound = true;
        }
        else
        {
            targetFound = false;
        }
    }
}
