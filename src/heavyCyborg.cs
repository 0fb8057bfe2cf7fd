/*
 * Drives one AR character on a Vuforia image target. OnTrackableStateChanged sets targetFound, and
 * Update acts on targetFound, once, idle and death each frame. On the first tracked frame it
 * claims one of two health-bar slots, plays an appearance effect and shows content after a delay.
 * While idle the model faces the camera and steps through touch clips on taps. Touching a
 * "card"-tagged collider switches it to fighting, where each finished fight clip subtracts random
 * damage from the other slot's slider until a bar reaches zero. Losing tracking clears the slot,
 * effects and flags, so the next detection runs the first-frame setup again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
/// <summary>
/// Implementing ITrackableEventHandler lets Vuforia call OnTrackableStateChanged once Start
/// registers this object with the target's TrackableBehaviour.
/// </summary>
public class heavyCyborg : MonoBehaviour, ITrackableEventHandler
{
    //Backstage
    public GameObject TargetUserCamera;
    public GameObject lookat;
    public GameObject trackerNumberCheck;
    //Health
    public Slider[] healthSlider;
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// Slot index, 0 or 1, into Image, ImageSlider and healthSlider; the other index is the slider
    /// this character drains while fighting.
    /// </summary>
    private int no;
    /// <summary>
    /// Integer Random.Range excludes its upper bound, so the defaults give damage from 1 to 4.
    /// </summary>
    public int minDamage = 1, maxDamage = 5;
    //Death settings
    private bool death;
    /// <summary>
    /// Lets the death clip start on only one frame after death is set, not on every later frame.
    /// </summary>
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
    private GameObject Cast, Cast2;
    private GameObject fightEffect;
    //Sound
    public AudioClip startSound;
    //Damage
    public int Health;
    public int damage = 10;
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
    public AnimationClip[] TouchAnimation;
    public AnimationClip[] FightAnimation;
    private int TouchAnimeAmount;
    private int FightAnimeAmount;
    /// <summary>
    /// TouchAnimation[0] is the idle loop and FightAnimation[0] the death clip, so n and i start at
    /// 1 and wrap back to 1, which keeps index 0 out of the tap and attack cycles.
    /// </summary>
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
        // If imageTarget has no TrackableBehaviour, no handler is registered, targetFound stays
        // false and Update never acts.
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        //jeigu neradome Parento, tiesiog nieko nedarom.
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        TouchAnimeAmount = TouchAnimation.Length;
        FightAnimeAmount = FightAnimation.Length;
        sound = GetComponent<AudioSource>();
        // Hidden until the TimeDelay coroutine shows it, and then only if the target is still
        // tracked.
        content.SetActive(false);
    }
    void Update()
    {
        if (targetFound)
        {
            if (once)
            {
                // The first character found while Image[0] is empty takes slot 0. A character that
                // finds Image[0] already holding a sprite takes slot 1.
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
                GameObject effect = Instantiate(appearanceEffect, this.gameObject.transform.position, appearanceEffect.transform.rotation);
                StartCoroutine(TimeDelay(delay));
                // The effect lasts exactly as long as the delay before content appears.
                Destroy(effect, delay);
                content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                sound.clip = startSound;
                sound.Play();
                once = false;
                imageTarget.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
            // The bar is hidden every frame here; the fight branch below shows it again on the
            // same frame when idle is false.
            if (ImageSlider[no].activeSelf == true)
            {
                ImageSlider[no].SetActive(false);
            }
            if (idle == true)
            {
                // Only the yaw of the look rotation is kept, so the model turns toward the camera
                // without tilting up or down.
                Vector3 targetDir = TargetUserCamera.transform.position - content.transform.position; //randa kryptį į kurią reikėtų žmogui žvilgtelėti, kad būtų žiūrima tiesiai į jį
                Quaternion q = Quaternion.LookRotation(targetDir);
                content.transform.eulerAngles = new Vector3(0, q.eulerAngles.y, 0);
                if (death == true) { death = false; }
                if (deathOnce == true) { deathOnce = false; }
                // True only on the frame the primary button is released, so each tap is counted
                // once.
                touch = Input.GetMouseButtonUp(0);
                if (touch == true)
                {
                    RaycastHit hit;
                    bool hitSomething = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);
                    // The tap counts when the first collider hit has the same name as content; the
                    // match is by name, not by object.
                    if ((hitSomething == true) && (hit.collider.name == content.name))
                    {
                        mdl = true;
                    }
                }
                // The idle clip restarts whenever nothing is playing and no tap is pending, so it
                // loops.
                if ((mdl == false) && (!content.GetComponent<Animation>().isPlaying))
                {
                    content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                }
                if (mdl == true)
                {
                    mdl = false;
                    content.GetComponent<Animation>().Play(TouchAnimation[n].name);
                    modelSound(n);
                    // After clip 4, TimeDelaySound plays animationSound[3] again 2.5 s later, on
                    // top of the sound modelSound(4) just started.
                    if (n == 4)
                    {
                        StartCoroutine(TimeDelaySound(2.5f));
                    }
                    n++;
                    // With 5 touch clips, n runs 1, 2, 3, 4 and then back to 1.
                    if (n == TouchAnimeAmount) { n = 1; }
                }
                // Hides cast effects that are still active after a fight ended mid-clip.
                if ((!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name)) && (Cast != null) && (Cast.activeSelf == true))
                {
                    Cast.SetActive(false);
                }
                if ((!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name)) && (Cast2 != null) && (Cast2.activeSelf == true))
                {
                    Cast2.SetActive(false);
                }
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
                //animacijos
                // No attack starts once either bar is empty.
                if ((!content.GetComponent<Animation>().isPlaying) && (!death) && (healthSlider[0].value != 0) && (healthSlider[1].value != 0))
                {
                    // Speed 0.75 makes each clip last 4/3 of its normal length; a 1.5 s clip takes
                    // 2 s.
                    content.GetComponent<Animation>()[FightAnimation[i].name].speed = 0.75f;
                    content.GetComponent<Animation>().Play(FightAnimation[i].name);
                    castingSound(i);
                    i++;
                    // With 3 fight clips, i alternates between 1 and 2.
                    if (i == FightAnimeAmount) { i = 1; }
                    // Example: with the opponent's bar at 10 and damage 3, the bar drops to 7. The
                    // Slider clamps to its range, so with a minimum of 0 an overshooting hit lands
                    // exactly on 0.
                    damage = Random.Range(minDamage, maxDamage);
                    // Slot 1 drains bar 0 and slot 0 drains bar 1, so each character only lowers
                    // the other's bar.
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
                // This character's own bar is lowered by the opponent; reaching 0 here starts the
                // death sequence.
                if ((!death) && (healthSlider[no].value == 0))
                {
                    content.GetComponent<Animation>().Stop(); //sustabdom animacijas ir pradedame mirties koda
                    death = true;
                }
                if (death && !deathOnce)
                {
                    Debug.Log("Heavy Cyborg DEATH");
                    // Because death stays true, the attack condition above stays false and no
                    // further fight clips start.
                    content.GetComponent<Animation>().Play(FightAnimation[0].name);
                    deathOnce = true;
                }
                //JEIGU KASTUKAS BEGA - REIKIA PAKABINTI CAST1 PRIE SAUJOS (BUNA PADALINTA KAI NUEINA ATAKA)
                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name))
                {
                    if (Cast == null)
                    {
                        // Created on the first frame clip 1 plays, then reused by toggling it
                        // active rather than by spawning it again.
                        Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                    }
                    if (Cast != null)
                    {
                        if (Cast.activeSelf == false) // tikrinti ar neaktyvus, jei taip - padarom kad aktyvi akimirka padarytu animacija
                        {
                            // Cast appears 0.3 s after its attack clip starts, if that clip still
                            // plays, while Cast2 appears at once.
                            StartCoroutine(TimeDelayCast(0.3f));
                        }
                        // Moved every frame so the effect follows holdCastPosition[0] while the
                        // clip moves it.
                        Cast.transform.position = holdCastPosition[0].transform.position;
                    }
                }
                //JEI ANIMACIJA BAIGESI IR CAST'UKAS IDALINUS KAI ANIMACIJA BAIGESI
                if ((!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name)) && (Cast != null) && (Cast.activeSelf == true))
                {
                    Cast.SetActive(false);
                }
                //JEIGU KASTUKAS BEGA - REIKIA PAKABINTI CAST2 PRIE SAUJOS (BUNA PADALINTA KAI NUEINA ATAKA)
                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name))
                {
                    if (Cast2 == null)
                    {
                        // Created lazily like Cast, but shown at once, without the delay Cast
                        // gets.
                        Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                    }
                    if (Cast2 != null)
                    {
                        if (Cast2.activeSelf == false) // tikrinti ar neaktyvus, jei taip - padarom kad aktyvi akimirka padarytu animacija
                        {
                            Cast2.SetActive(true);
                        }
                        Cast2.transform.position = holdCastPosition[1].transform.position;
                    }
                }
                //JEI ANIMACIJA BAIGESI IR CAST'UKAS IDALINUS KAI ANIMACIJA BAIGESI
                if ((!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name)) && (Cast2 != null) && (Cast2.activeSelf == true))
                {
                    Cast2.SetActive(false);
                }
            }
            // When the TargetAmount component reports numImageTargets equal to 1, the character is
            // forced back to idle even in the middle of a fight.
            if (trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
            {
                imageTarget.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                idle = true;
            }
            //IF TRIGGERIS JEIGU YRA ONCE == FALSE IR TARGET NEMATO - ifreinstuojam
        }
        else if ((!targetFound) && (!once))
        {
            // This branch runs once per loss of tracking, because it sets once back to true.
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
                Cast.SetActive(false);
            }
            if ((Cast2 != null) && (Cast2.activeSelf == true))
            {
                Cast2.SetActive(false);
            }
            content.GetComponent<Animation>().Stop();
            // Restores physics so a later collision with a card can be detected and pushed again.
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.SetActive(false);
        }
    }
    //---Functions---
    //--Collision--
    void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + content.name + " and name: " + info.collider.name);
        if (info.transform.tag == "card") // card turi visi projekte trackable objektai, naudojam, kad kastukas zinotu kur jam eiti
        {
            if (idle == true)
            {
                // Leaving idle sends the next Update into the fight branch.
                idle = false;
            }
            content.GetComponent<Animation>().Stop();
            // A kinematic body is no longer moved by physics forces, so the fighters stay in place
            // while they touch.
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);
            // Destroy after 0.75 s makes the field compare equal to null again, so a later contact
            // spawns a fresh ground effect.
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
                // Parenting makes the remaining ground effect follow the model.
                fightEffect.transform.parent = content.transform;
            }
        }
    }

    void OnCollisionExit(Collision info)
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
            // Refills this character's own bar when contact ends; the Slider clamps the value to
            // its maximum.
            healthSlider[no].value = 100;
        }
    }
    //--Coroutines--
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        // Uses targetFound at the moment the wait ends, so a target lost during the delay leaves
        // content hidden.
        content.SetActive(targetFound);
    }
    IEnumerator TimeDelayCast(float time)
    {
        yield return new WaitForSeconds(time);
        // If clip 1 ended during the wait, Cast stays hidden.
        Cast.SetActive(content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name));
    }
    IEnumerator TimeDelaySound(float time)
    {
        yield return new WaitForSeconds(time);
        modelSound(4);
    }
    void modelSound(int s)
    {
        // s is 1-based: s = 4 plays animationSound[3].
        sound.clip = animationSound[s - 1];
        sound.Play();
    }
    void castingSound(int s)
    {
        // A null entry skips the sound and leaves the current clip playing.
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
